using UnityEngine;

//----------------------------------------
//  ReplayListButtonCtrl: a row of the replay page: the Best (even rows) or New (odd rows) replay of a
//  level for the page's difficulty, played by its button
//----------------------------------------
public class ReplayListButtonCtrl : ButtonInScrollArea
{
    public GameObject _levelNumber;
    public GameObject _bestIcon;
    public GameObject _newIcon;
    public GameObject[] _starArr = new GameObject[3];
    public GameObject _recordObject;        // arrows and time, shown when the replay exists
    public GameObject _arrowNumber;
    public GameObject _timeMinNumber;
    public GameObject _timeSecNumber;
    public GameObject _emptyObject;         // shown when there is none yet

    ReplayDataMgr.ReplayDataInfo _info;

    public override void Reset(int idx)
    {
        _buttonIdx = idx;
        _info = DataMgr.Instance._replayDataMgr.GetReplayDataInfoWithRealIdx(idx, MainMenuMgr.instance.GetReplayPageDifficulty());

        _levelNumber.GetComponent<MyNumber>().SetNumber(idx / 2 + 1);
        _bestIcon.SetActive(GetSaveType() == ReplayDataMgr.SaveType.Best);
        _newIcon.SetActive(GetSaveType() == ReplayDataMgr.SaveType.New);
        for (int i = 0; i < _starArr.Length; i++)
        {
            _starArr[i].SetActive(i < _info.starCount);
        }

        _recordObject.SetActive(HasReplay());
        _emptyObject.SetActive(!HasReplay());
        _arrowNumber.GetComponent<MyNumber>().SetNumber(_info.maxArrow - _info.haveArrow);
        _timeMinNumber.GetComponent<MyNumber>().SetNumber((int)_info.clearTime / 60);
        _timeSecNumber.GetComponent<MyNumber>().SetNumber((int)_info.clearTime % 60);
    }

    ReplayDataMgr.SaveType GetSaveType()
    {
        return _buttonIdx % 2 == 0 ? ReplayDataMgr.SaveType.Best : ReplayDataMgr.SaveType.New;
    }

    // a replay saved by this version or an earlier one
    bool HasReplay()
    {
        return _info.clientVersion > 0;
    }

    public void OnClick()
    {
        if (HasReplay())
        {
            MainMenuMgr.instance.GoInGame(_buttonIdx / 2, true, GetSaveType());
        }
    }
}
