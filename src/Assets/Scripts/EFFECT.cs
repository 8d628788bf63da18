//----------------------------------------
//  EFFECT: ids of the sound list (Data/SoundList)
//----------------------------------------
public static class EFFECT
{
    public const int UI_BUTTON_CLICK = 0;
}
