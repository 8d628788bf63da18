//----------------------------------------
//  Setting: defence rows of the game setting table (Data/GameSetting)
//----------------------------------------
public enum Setting
{
    Setting_NightArrowCount = 15,
    Setting_DefenceModePhaseTimeRatio = 16,
    Setting_DefenceModeArrowGenCount = 17,
}
