//----------------------------------------
//  InventoryItemInfo: rows of the item table (Data/ItemTable)
//----------------------------------------
public class InventoryItemInfo
{
    public enum InventoryItemValue
    {
        DefenseArrowGenPlus = 2,
    }
}
