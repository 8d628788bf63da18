//----------------------------------------
//  LevelPlayData: the saved record of a story level
//----------------------------------------
public struct LevelPlayData
{
    public SInt _nStageState;
    public SInt _nUseArrowCount;
    public SFloat _fClearTime;
    public SInt _nStarCount;
    public SInt _nFailCount;
    public SInt _nCancelCount;
    public SInt _nFailCancelCountSum;
}
