//----------------------------------------
//  GameConstData: indexes of the game setting table and sound ids
//----------------------------------------
public class GameConstData
{
    // rows of the game setting table (Data/GameSetting)
    public enum GameSettingData
    {
        StoryMode_StarGold = 7,
        StoryMode_ContinueArrow = 8,
        InGame_AllowContinueCount = 9,
        InGame_FirstContinueGold = 10,
        InGame_NextMultipleOfContinueGold = 11,
        StoryMode_GoldField_MinDropGold = 12,
        StoryMode_GoldField_MaxDropGold = 13,
        Defence_firstArrow = 14,
    }

    // ids of the sound list (Data/SoundList)
    public enum SoundType
    {
        Battle_SpeedUpLevel = 11015,
    }
}
