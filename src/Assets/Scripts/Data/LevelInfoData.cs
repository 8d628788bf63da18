//----------------------------------------
//  LevelInfoData: a row of the level table (Data/s_levelInfo)
//----------------------------------------
public struct LevelInfoData
{
    /// <summary>
    /// GetMaxArrowCountInLevel adds half again on easy: 10 becomes 10 + 5 = 15.
    /// </summary>
    public SInt _nArrowCount;
    public string _sSceneName;
    public bool _bHaveSceneData;
    public SInt _exp;
    public SInt _replayExp;
    public SInt _starConditionUseArrow;
    public SInt _starConditionPlaySecond;
    /// <summary>
    /// GetStagePreVersion returns this minus one.
    /// </summary>
    public int _version;
    public int _newMobType;
}
