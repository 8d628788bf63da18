/*
 * Holds inspector-assigned sprites for skin abilities and items: one background each, plus an icon
 * array indexed directly by the given id, which must be a valid index.
 */
using UnityEngine;

public class SpecialEffectIconListCtrl : MonoBehaviour {
    public Sprite _skinAbilityBG;
    public Sprite[] _skinAbilityIconList;
    public Sprite _itemBG;
    public Sprite[] _itemIconList;

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public Sprite GetAbilityBG() {
        return _skinAbilityBG;
    }

    public Sprite GetItemBG() {
        return _itemBG;
    }

    public Sprite GetAbilityIcon(int iconID) {
        return _skinAbilityIconList[iconID];
    }

    public Sprite GetItemIcon(int iconID) {
        return _itemIconList[iconID];
    }
}
