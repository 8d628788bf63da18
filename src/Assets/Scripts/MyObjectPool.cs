using System.Collections.Generic;
using UnityEngine;

//----------------------------------------
//  MyObjectPool: copies of a prefab kept under a parent, handed out and taken back
//----------------------------------------
public class MyObjectPool
{
    GameObject _prefab;
    Transform _parent;
    List<GameObject> _objectList = new List<GameObject>();

    public MyObjectPool(GameObject prefab, int count, Transform parent)
    {
        _prefab = prefab;
        _parent = parent;
        for (int i = 0; i < count; i++)
        {
            GameObject obj = Object.Instantiate(_prefab, _parent);
            obj.SetActive(false);
            _objectList.Add(obj);
        }
    }

    // an inactive one, switched on; a new copy when all are out
    public GameObject PopObject()
    {
        for (int i = 0; i < _objectList.Count; i++)
        {
            if (_objectList[i] != null && !_objectList[i].activeSelf)
            {
                _objectList[i].SetActive(true);
                return _objectList[i];
            }
        }
        GameObject obj = Object.Instantiate(_prefab, _parent);
        obj.SetActive(true);
        _objectList.Add(obj);
        return obj;
    }

    public void PushObject(GameObject obj)
    {
        obj.SetActive(false);
        obj.transform.SetParent(_parent);
        if (!_objectList.Contains(obj))
        {
            _objectList.Add(obj);
        }
    }
}
