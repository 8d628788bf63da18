// Stand-in for the DOTween tweening asset (DG.Tweening): imported by ArrowCtrl, nothing of it used.
namespace DG.Tweening
{
    public static class DOTween
    {
    }
}
