//----------------------------------------
//  DefenceModeArea: a rectangle of the defence field (Data/s_defenceAreaType)
//----------------------------------------
public struct DefenceModeArea
{
    public SInt startX;
    public SInt startY;
    public SInt endX;
    public SInt endY;
}
