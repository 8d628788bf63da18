//----------------------------------------
//  DailyRewardInfo: a day's reward (Data/s_DailyReward)
//----------------------------------------
public struct DailyRewardInfo
{
    public SInt type;
    public SInt typeIdx;
    public SInt count;
}
