/*
 * Returns the popup, which is the animator's parent, to the score pool when the animation state
 * exits.
 */
using UnityEngine;

public class TargetScoreUp : StateMachineBehaviour
{
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        GameObject myObject = animator.transform.parent.gameObject;
        TargetRangeMgr.instance.DeleteScore(myObject);
    }
}
