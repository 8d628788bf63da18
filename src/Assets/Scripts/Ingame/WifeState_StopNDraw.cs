/*
 * Fires the wife's arrow when the draw state exits, using the WifeCtrl cached on entry.
 */
using UnityEngine;

public class WifeState_StopNDraw : StateMachineBehaviour
{
    private WifeCtrl _wifeCtrl;
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        _wifeCtrl = animator.GetComponentInParent<WifeCtrl>();
    }
    /// <summary>
    /// Relies on OnStateEnter having run first to set the cached controller.
    /// </summary>
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        _wifeCtrl.ShotArrow();
    }
}
