//----------------------------------------
//  DefenceLevel2BalanceInfo: the hard defence balance (Data/s_def2b): a row a data type, a column a value
//----------------------------------------
public struct DefenceLevel2BalanceInfo
{
    /// <summary>
    /// DataMgr.GetDef2BData casts a DataType to int to pick the row of dataInfo, so PhaseInfo is
    /// row 0 and GoldMobInfo row 7; reordering these members reads other rows.
    /// </summary>
    public enum DataType
    {
        PhaseInfo = 0,
        MobCountInfo,
        MobTypeInfo,
        MobSpeedInfo,
        MobPositionInfo,
        SpecialMobInfo,
        SpecialMobSpeedInfo,
        GoldMobInfo,
    }

    /// <summary>
    /// Each member below is a column of the PhaseInfo row, the idx passed to GetDef2BData.
    /// </summary>
    public enum PhaseInfo
    {
        PhaseDelay = 0,
        MobGenTime,
        BigWaveMinPhase,
        BigWaveRatio,
        BigWaveByPhaseHigh,
        BigWaveByPhaseHighProbability,
        BigWaveByMaxArrowCountLow,
        BigWaveByMaxArrowCountHigh,
        BigWaveByMaxArrowCountProbabilityLow,
    }

    public enum MobCountInfo
    {
        AddMinMobPhase = 0,
        AddRandomMobPhaseRange,
        AddMobProgress,
    }

    // the range, then pairs of (probability, mob type) from BaseProbability on
    public enum MobTypeInfo
    {
        /// <summary>
        /// BaseProbability is 1, so pair n sits at columns 1 + 2n (probability) and 2 + 2n (mob
        /// type).
        /// </summary>
        BaseRange = 0,
        BaseProbability,
    }

    public enum MobSpeedInfo
    {
        Speed = 0,
        RandomSpeed,
        SpeedMagnification,
        MaxSpeedMagnification,
        RandomYLenth,
        GenTimeOffset,
    }

    public enum MobPositionInfo
    {
        XLenth = 0,
        MinXStart,
        RandomXStartMin,
        RandomXStartMax,
        RandomOffsetWidthRatio,
    }

    // pairs of (probability, mob type) from LeaderResurrectionMonsterMinProbability on
    public enum SpecialMobInfo
    {
        SpecialMonsterProbabilityRange = 0,
        SpecialMobAppearPhaseRandomRange,
        SpecialMobAppearShapeProbability,
        /// <summary>
        /// This member is 3, so pair n sits at columns 3 + 2n (probability) and 4 + 2n (mob type).
        /// </summary>
        LeaderResurrectionMonsterMinProbability,
    }

    public enum SpecialMobSpeedInfo
    {
        MinSpeedMagnification = 0,
        MaxSpeedMagnification,
    }

    public enum GoldMobInfo
    {
        GenRangeRatio = 0,
        NormalGenMobGenRange,
        HaveGoldNomalGenMobGenRange,
        GenMobLimitRange,
        LeftRightGenRange,
        LeftRightMobSpeedRatio,
        MoveSpeed,
        RandomMoveSpeedLow,
        RandomMoveSpeedHigh,
        FirstPlayGenMobMoveSpeed,
    }

    /// <summary>
    /// Jagged: each row has its own length, which GetDef2bDataLenth reports; a column past a row's
    /// end throws IndexOutOfRangeException.
    /// </summary>
    public SInt[][] dataInfo;
}
