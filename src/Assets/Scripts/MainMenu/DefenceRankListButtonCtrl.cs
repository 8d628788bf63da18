using UnityEngine;

//----------------------------------------
//  DefenceRankListButtonCtrl: a row of the defence rank list: a rank's medal and the score that
//  reaches it, for the list's difficulty
//----------------------------------------
public class DefenceRankListButtonCtrl : ButtonInScrollArea
{
    public GameObject _medalIcon;
    public GameObject _scoreNumber;

    public override void Reset(int idx)
    {
        _buttonIdx = idx;
        int difficulty = MainMenuMgr.instance.GetCurrentDefenceRankIconListPopupDifficulty();
        _medalIcon.GetComponent<ModeMedalCtrl>().SetIconImg(idx, difficulty);
        _scoreNumber.GetComponent<MyNumber>().SetNumber(DataMgr.Instance.GetDefenceRankScore(idx, difficulty));
    }
}
