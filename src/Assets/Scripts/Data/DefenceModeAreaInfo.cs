//----------------------------------------
//  DefenceModeAreaInfo: where a defence mob pattern goes next
//----------------------------------------
public struct DefenceModeAreaInfo
{
    public enum AreaType
    {
        Empty = 0,
        Random,
        Center,
        WorldPosition,
    }

    public AreaType areaType;
    public SInt[] areaTypeIdx;
}
