/*
 * Pools a fixed number of lightning gem instances that are created once by Init. Slots are handed
 * out in order by GetNextJemObject, and SetParentJemCtrl attaches them under a transform. Each
 * instance's index matches its array slot, and DestroyJemObject relies on that.
 */
using UnityEngine;

public class LightningJemMgr : MonoBehaviour
{
    public GameObject _lightningJemCtrlPrefab;
    private GameObject[] _lightningJemCtrlObjectList;
    private LightningJemCtrl[] _lightningJemCtrlList;

    private int _currentIdx;
    private bool _isInit;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void Init(int count, float activeTime, float maxDistance)
    {
        // Init runs once; later calls with other counts or settings are ignored.
        if(!_isInit)
        {
            _isInit = true;
            _lightningJemCtrlObjectList = new GameObject[count];
            _lightningJemCtrlList = new LightningJemCtrl[count];
            _currentIdx = 0;
            for (int i = 0; i < count; i++)
            {
                _lightningJemCtrlObjectList[i] = Instantiate(_lightningJemCtrlPrefab);
                _lightningJemCtrlList[i] = _lightningJemCtrlObjectList[i].GetComponent<LightningJemCtrl>();

                _lightningJemCtrlList[i].SetIndex(i);
                _lightningJemCtrlList[i].SetMaxActiveTime(activeTime);
                _lightningJemCtrlList[i].SetMaxDistance(maxDistance);

                // Every gem starts inactive until something activates it.
                _lightningJemCtrlObjectList[i].SetActive(false);
            }
        }
    }

    public void SetParentJemCtrl(Transform parent, Vector3 localPos, bool next)
    {
        GameObject newObject = GetNextJemObject(next);

        newObject.transform.parent = parent;
        newObject.transform.localPosition = localPos;
    }

    /// <summary>
    /// With next true this takes the current slot and advances the cursor; with false it only
    /// returns that slot. Past the last slot it returns null. Example: with count 2, calls with
    /// true return slots 0 and 1, then null.
    /// </summary>
    public GameObject GetNextJemObject(bool next)
    {
        if (_currentIdx < _lightningJemCtrlObjectList.Length)
        {
            if (next)
            {
                return _lightningJemCtrlObjectList[_currentIdx++];
            }
            else
            {
                return _lightningJemCtrlObjectList[_currentIdx];
            }
        }
        else
        {
            return null;
        }
    }

    public void DestroyJemObject(int idx)
    {
        // Only the references are cleared. The cursor is not moved back, so a cleared slot that
        // has not been handed out yet later comes back as null.
        _lightningJemCtrlObjectList[idx] = null;
        _lightningJemCtrlList[idx] = null;
    }
}
