using UnityEngine;

public class GoldBuyItemIconArr : MonoBehaviour
{
    public Sprite[] _skinIconArr;
    public Sprite[] _goldIconArr;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public Sprite GetSkinIcon(int skinIdx)
    {
        if(_skinIconArr.Length > skinIdx)
        {
            return _skinIconArr[skinIdx];
        }
        else
        {
            return null;
        }
    }

    public Sprite GetGoldIcon(int goldIconGrade)
    {
        if(_goldIconArr.Length > goldIconGrade)
        {
            return _goldIconArr[goldIconGrade];
        }
        else
        {
            return null;
        }        
    }
}
