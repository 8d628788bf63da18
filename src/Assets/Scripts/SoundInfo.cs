//----------------------------------------
//  SoundInfo: ids of the sound list (Data/SoundList)
//----------------------------------------
public class SoundInfo
{
    /// <summary>
    /// Constants cover ids 0, 1, 2, 4, 6 and 7 only; 3 and 5 have no name here.
    /// </summary>
    public static class SFX
    {
        public const int BUTTON = 0;
        public const int GOLD_COUNTING = 1;
        public const int GOLD_GET = 2;
        public const int POPUP_ON = 4;
        public const int LOGO1 = 6;
        public const int LOGO2 = 7;
    }
}
