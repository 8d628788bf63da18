using UnityEngine;

//----------------------------------------
//  PCSkinListMgr: the in-game hero prefab of each skin
//----------------------------------------
public class PCSkinListMgr : MonoBehaviour
{
    public GameObject[] _pcSkinPrefabArr;

    public GameObject GetInGamePCSkinPrefab(int skinIdx)
    {
        // An index at or past the array length falls back to the first skin.
        return _pcSkinPrefabArr[skinIdx < _pcSkinPrefabArr.Length ? skinIdx : 0];
    }
}
