//----------------------------------------
//  AchievementData: a row of the achievement table (Data/s_achievement)
//----------------------------------------
public struct AchievementData
{
    /// <summary>
    /// The members count from 0 in declaration order, so inserting or reordering one shifts the
    /// number of each later member.
    /// </summary>
    public enum AchieveType
    {
        LevelClear_Arrow = 0,
        LevelClear_Time,
        KillMob_OneShot,
        KillMob_OneArrow,
        KillMob_Distance,
        ModeGrade,
    }

    public AchieveType type;
    public SInt value1;
    public SInt value2;
    public string sID;
}
