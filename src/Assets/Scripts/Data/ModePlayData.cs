//----------------------------------------
//  ModePlayData: the saved record of a defence or target range level
//----------------------------------------
public struct ModePlayData
{
    public SInt _nStageState;
    public SInt _nScore;
}
