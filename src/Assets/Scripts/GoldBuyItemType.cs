//----------------------------------------
//  GoldBuyItemType: what gold buys
//----------------------------------------
public enum GoldBuyItemType
{
    InGameItem = 0,
    Skin,
}
