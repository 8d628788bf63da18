//----------------------------------------
//  AbilityInfo: an ability of a skin or an item (Data/s_ability)
//----------------------------------------
public struct AbilityInfo
{
    public SpecialEffectUseType useType;
    public SpecialEffectType effectType;
    public int iconID;
    public int nameTextID;
    public int infoTextID;
    public SInt value1;
    public SInt value2;
    public SInt count;
    public SInt coolTime;
    public float effectTime;
    public int soundID;
}
