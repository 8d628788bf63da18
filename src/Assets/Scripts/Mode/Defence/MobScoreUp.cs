/*
 * On leaving its animator state, hands the animator's parent object to DefenceMgr.DeleteScore.
 */
using UnityEngine;

public class MobScoreUp : StateMachineBehaviour {
	public override void OnStateExit (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		GameObject go = animator.transform.parent.gameObject;
		DefenceMgr.instance.DeleteScore (go);
	}
}
