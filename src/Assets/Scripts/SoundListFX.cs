//----------------------------------------
//  SoundListFX: ids of the sound list (Data/SoundList)
//----------------------------------------
public enum SoundListFX
{
    ButtonClick = 0,
    UseMedicine = 8,
    ArrowBreak = 11005,
}
