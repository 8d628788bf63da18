/*
 * Plays the death sound, then shrinks the NPC model's X and Z scale from 1 to 0 and sinks it from
 * Y 0 to −1, both over 0.5 seconds. A separate one-second timer then removes the look-type effect
 * and deactivates the NPC. For the last half second, the model holds its shrunk, sunk pose.
 */
using UnityEngine;

public class NPCState_Die : StateMachineBehaviour {
    NPCCtrl _npcCtrl;
    MyUtil.ChangeValueWithTimeRatioInfo _scaleAniInfo = new MyUtil.ChangeValueWithTimeRatioInfo();
    MyUtil.ChangeValueWithTimeRatioInfo _yUpAniInfo = new MyUtil.ChangeValueWithTimeRatioInfo();
    float endTime;
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        _npcCtrl = animator.GetComponentInParent<NPCCtrl>();
        MyUtil.InitValueWithTimeRatio(ref _scaleAniInfo, 1f, 0f, 0.5f);
        MyUtil.InitValueWithTimeRatio(ref _yUpAniInfo, 0f, -1f, 0.5f);
        endTime = 1f;

        SoundMgr.Instance.PlayFX(11017, 1f);
    }
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if(_scaleAniInfo._isChanging == true)
		{
            MyUtil.UpdateValueWithTimeRatio(ref _scaleAniInfo, InGameMgr.instance.GetInGameDeltaTime(), false);
            _npcCtrl.SetModelScaleXZ(_scaleAniInfo._currentV);
			// The look-type effect shrinks in step with the model.
			_npcCtrl.SetLookTypeEffectScale(_scaleAniInfo._currentV);
		}

		if(_yUpAniInfo._isChanging == true)
		{
            MyUtil.UpdateValueWithTimeRatio(ref _yUpAniInfo, InGameMgr.instance.GetInGameDeltaTime(), false);
            _npcCtrl.SetModelPositionY(_yUpAniInfo._currentV);
        }

		// The endTime > 0 guard makes the deactivation run once. After it fires, endTime stays at
		// or below 0.
		if(endTime > 0)
		{
			endTime -= InGameMgr.instance.GetInGameDeltaTime();
			if(endTime <= 0f)
			{
                _npcCtrl.LookTypeEffectDie();
				_npcCtrl.gameObject.SetActive(false);
			}
		}
    }
}
