//----------------------------------------
//  GameVersion: the app's version and the versions of its save files
//----------------------------------------
public static class GameVersion
{
    public static string _sVersion = "1.0.0";
    public static int _nVersionCode = 1;

    public static int _nGameDataFileVersion = 1;
    public static int _nOptionDataFileVersion = 1;
    public static int _nPlayerDataFileVersion = 1;
}
