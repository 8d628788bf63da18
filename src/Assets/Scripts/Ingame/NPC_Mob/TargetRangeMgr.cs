/*
 * Keeps a stack pool of floating score popups under this object, which is also published as the
 * static instance. Awake fills the pool with 30 inactive popups. CreateScore pops one, or makes a
 * new one when the pool is empty, and places and shows it. DeleteScore turns a popup off and
 * pushes it back, so the pool can grow past 30.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TargetRangeMgr : MonoBehaviour
{
    public GameObject _targetScorePrefab;
    private Stack<GameObject> _targetScorePool;
    private static int _objectMax = 30;

    public static TargetRangeMgr instance;
    private void Awake()
    {
        instance = this;
        _targetScorePool = new Stack<GameObject>();
        for (int i = 0; i< _objectMax; i++)
        {
            _targetScorePool.Push(CreateScoreObject());
        }

    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void CreateScore(Vector3 pos, int number, int multiply)
    {
        GameObject newObject;
        if (_targetScorePool.Count == 0)
        {
            // 새로 생성해서 넣기
            newObject = CreateScoreObject();
        }
        else
        {
            newObject = _targetScorePool.Pop();
        }

        newObject.transform.position = pos;
        MobScoreCtrl temp = newObject.GetComponent<MobScoreCtrl>();
        // Multipliers below 2 are passed as 0.
        if (multiply < 2) multiply = 0;
        temp.SetNumber(number, multiply);
        temp.Reset();

        newObject.SetActive(true);
    }

    public void DeleteScore(GameObject obj)
    {
        MobScoreCtrl temp = obj.GetComponent<MobScoreCtrl>();
        temp.Off();


        _targetScorePool.Push(obj);
    }

    /// <summary>
    /// New popups are parented here and start inactive; CreateScore activates them.
    /// </summary>
    public GameObject CreateScoreObject()
    {
        GameObject newObject = Instantiate(_targetScorePrefab);
        newObject.transform.parent = this.gameObject.transform;
        newObject.SetActive(false);

        return newObject;
    }
}
