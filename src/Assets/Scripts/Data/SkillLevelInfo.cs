//----------------------------------------
//  SkillLevelInfo: one level of a skill (Data/s_skillInfo)
//----------------------------------------
public struct SkillLevelInfo
{
    public SInt openClearLevel;
    public SInt attribute;
    public SInt coolTime;
    public string iconName;
}
