/*
 * An Animator state behaviour: entering finds MainMenuPCCtrl in the parents; exiting resets the
 * tDraw trigger and clears that controller's draw flag.
 */
using UnityEngine;

public class MainMenuHero_OverDraw : StateMachineBehaviour
{
    MainMenuPCCtrl _pcCtrl;
    
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        _pcCtrl = animator.GetComponentInParent<MainMenuPCCtrl>();
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.ResetTrigger("tDraw");
        _pcCtrl.SetDrawFlag(false);
    }

}
