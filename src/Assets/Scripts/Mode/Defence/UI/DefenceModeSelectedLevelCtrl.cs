/*
 * Shows only the image for the selected level and reports whether the selection changed.
 */
using UnityEngine;

public class DefenceModeSelectedLevelCtrl : MonoBehaviour
{
    public GameObject[] _levelImageArr;
    /// <summary>
    /// Starting at -1 makes any first level count as a change.
    /// </summary>
    private int _currentLevel = -1;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public bool SetLevel(int idx)
    {
        if(_currentLevel != idx)
        {
            _currentLevel = idx;
            for (int i = 0; i < _levelImageArr.Length; i++)
            {
                // An index outside the array hides every image but is still stored.
                if (i == idx)
                {
                    _levelImageArr[i].SetActive(true);
                }
                else
                {
                    _levelImageArr[i].SetActive(false);
                }
            }
            return true;
        }



        return false;
    }
}
