//----------------------------------------
//  GameVersion: the app's version and the versions of its save files
//----------------------------------------
public static class GameVersion
{
    public static string _sVersion = "1.0.0";
    public static int _nVersionCode = 1;

    // the versions that FileSaveData reads whole: the cloud version of the game data (2), the
    // option data with the defence and item slots (7), the player data with the new skins (2)
    public static int _nGameDataFileVersion = 2;
    public static int _nOptionDataFileVersion = 7;
    public static int _nPlayerDataFileVersion = 2;
}
