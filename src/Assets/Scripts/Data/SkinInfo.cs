//----------------------------------------
//  SkinInfo: a skin of the hero (Data/s_SkinTable)
//----------------------------------------
public struct SkinInfo
{
    public SInt grade;
    public int modelArrIdx;
    public int nameTextID;
    public int speedUI;
    public SFloat movingSpeed;
    public int reloadUI;
    public SFloat reloadSpeed;
    public SFloat shotSpeed;
    /// <summary>
    /// GetSkinAbilityCount returns its length and GetSkinAbility reads an entry by position, so an
    /// index at or past the length throws.
    /// </summary>
    public SInt[] skillList;
    public SInt goldPrice;
}
