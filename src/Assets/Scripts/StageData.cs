//----------------------------------------
//  StageData: the namespace of the stage data (ArrowCtrl imports it)
//----------------------------------------
namespace StageData
{
    public static class StageDataInfo
    {
    }
}
