//----------------------------------------
//  IAPItem: a product of the shop (Data/s_SII)
//----------------------------------------
public struct IAPItem
{
    public int itemType;
    public string ingameProductID;
    public string marketID;
    public string price;
    public int nameTextID;
    public int eventTextID;
    public int eventOption1;
    public SInt eventOption2;
}
