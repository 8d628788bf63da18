//----------------------------------------
//  LevelPlayDataHeadInfo: the head of the saved game data
//----------------------------------------
public struct LevelPlayDataHeadInfo
{
    public SInt _nLastClearLevel;
    public SInt _nLevelMaxCount;
    public SInt _nDefenceModeLevelCount;
    public SInt _nTargetRangeLevelCount;
}
