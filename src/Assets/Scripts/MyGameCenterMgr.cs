/*
 * A lazily created singleton over Unity's Social API. InitMyGameCenterMgr loads the achievement
 * table, and CheckAchievementType needs that table loaded first. Login starts authentication.
 * FirstSetGameCenter then sends this device's stored scores to both leaderboards. Every score or
 * achievement report is skipped unless the local user is authenticated, so calls made before login
 * finishes send nothing.
 */
using UnityEngine;

//----------------------------------------
//  MyGameCenterMgr: leaderboards and achievements through the game centre (Unity's Social)
//----------------------------------------
public class MyGameCenterMgr
{
    const string _storyLeaderBoardID = "STORY_LEADERBOARD_ID";
    const string _survivalLeaderBoardID = "SURVIVAL_LEADERBOARD_ID";

    static MyGameCenterMgr _instance;

    AchievementData[] _arrAchievement;

    public static MyGameCenterMgr Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new MyGameCenterMgr();
            }
            return _instance;
        }
    }

    public void InitMyGameCenterMgr()
    {
        ResourceTableData.LoadAcievementData(ref _arrAchievement);
    }

    public void Login()
    {
        if (!Social.localUser.authenticated)
        {
            // The null callback means the result is not observed here. Later calls only check the
            // authenticated flag.
            Social.localUser.Authenticate(null);
        }
    }

    // the boards get the records this device already holds
    public void FirstSetGameCenter()
    {
        if (!Social.localUser.authenticated)
        {
            // Not logged in yet: nothing is sent.
            return;
        }
        RecordLeaderBoard(_storyLeaderBoardID, DataMgr.Instance.GetTotalScore(0));
        RecordLeaderBoard(_survivalLeaderBoardID, DataMgr.Instance.GetDefenceLevelScore(-1));
    }

    public void RecordLeaderBoard(string leaderBoardID, int score)
    {
        if (Social.localUser.authenticated)
        {
            Social.ReportScore(score, leaderBoardID, null);
        }
    }

    // reports each achievement of the type whose condition the values meet:
    // a level cleared within arrows or seconds, kills at once or with one arrow, a kill's distance, a mode's medal
    public void CheckAchievementType(AchievementData.AchieveType type, int value1, int value2)
    {
        for (int i = 0; i < _arrAchievement.Length; i++)
        {
            AchievementData data = _arrAchievement[i];
            // Only entries of the requested type are checked. Several of them can pass in one
            // call, and each one is reported.
            if (data.type != type)
            {
                continue;
            }
            bool achieved = false;
            switch (type)
            {
                case AchievementData.AchieveType.LevelClear_Arrow:
                case AchievementData.AchieveType.LevelClear_Time:
                    // value1 must match the table exactly, and value2 must be at most the table's
                    // limit. With a table entry of 5 and 30, clearing 5 with 28 qualifies, but 31
                    // does not.
                    achieved = value1 == data.value1.GetValue() && value2 <= data.value2.GetValue();
                    break;
                case AchievementData.AchieveType.KillMob_OneShot:
                case AchievementData.AchieveType.KillMob_OneArrow:
                case AchievementData.AchieveType.KillMob_Distance:
                    // value1 must reach at least the table's value. value2 is ignored here.
                    achieved = value1 >= data.value1.GetValue();
                    break;
                case AchievementData.AchieveType.ModeGrade:
                    // value1 must match the table, and value2 must be at least the table's value.
                    achieved = value1 == data.value1.GetValue() && value2 >= data.value2.GetValue();
                    break;
            }
            if (achieved && Social.localUser.authenticated)
            {
                // Reports full completion with no callback. A repeat call sends the report again.
                Social.ReportProgress(data.sID, 100.0, null);
            }
        }
    }

    public void ShowLeaderBoardView()
    {
        Social.ShowLeaderboardUI();
    }

    public void ShowAchievementView()
    {
        Social.ShowAchievementsUI();
    }
}
