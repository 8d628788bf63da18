//----------------------------------------
//  SoundInGameIDType: in-game ids of the sound list (Data/SoundList)
//----------------------------------------
public static class SoundInGameIDType
{
    public const int HORN_CLASH = 11006;
    public const int NPC_BROKEN = 11007;
}
