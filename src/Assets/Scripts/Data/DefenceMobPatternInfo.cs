//----------------------------------------
//  DefenceMobPatternInfo: a mob pattern of the defence waves (Data/s_defenceMobPattern)
//----------------------------------------
public struct DefenceMobPatternInfo
{
    public DefenceMgr.DefenceMobType defenceMobType;
    public SFloat speedMin;
    public SFloat speedMax;
    public DefenceModeAreaInfo[] movingAreaList;
}
