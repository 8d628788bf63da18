//----------------------------------------
//  DefenceModePhaseInfo: a phase of the defence waves (Data/s_defencePhaseInfo)
//----------------------------------------
public struct DefenceModePhaseInfo
{
    /// <summary>
    /// Counts from 0 in declaration order, as do the other enums here.
    /// </summary>
    public enum MobGenDelayType
    {
        Fix = 0,
        Random,
        All,
    }

    public enum MobGenSubMobType
    {
        None = 0,
        Left,
        LR,
    }

    /// <summary>
    /// Kept apart from the array position: GetDefenceModePhaseInfo picks a row by position modulo
    /// the phase count, not by this field.
    /// </summary>
    public int phaseIdx;
    public SFloat delayTime;
    public MobGenDelayType mobGenDelayType;
    public MobGenSubMobType mobGenSubMobType;
    public SFloat mobGenDelayTime;
    public SFloat mobGenDelayTimeMin;
    public SInt mobLevel;
    public SInt[] mobPatternIDList;
}
