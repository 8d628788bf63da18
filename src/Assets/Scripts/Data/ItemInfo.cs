//----------------------------------------
//  ItemInfo: an item bought with gold (Data/s_ItemTable)
//----------------------------------------
public struct ItemInfo
{
    public SInt abilityIdx;
    public SInt goldPrice;
}
