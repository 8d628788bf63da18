/*
 * Runs a teleport in phases. First, the model shrinks from 1 to 0 over the clip length. Next, the
 * look-type effect shrinks and hides while a short wait counts down. Then the NPC jumps to the
 * action controller's target position and angle and grows back from 0 to 1. Every unpaused frame
 * also calls Teleporting on the action controller.
 */
using UnityEngine;

public class NPCState_Teleport : StateMachineBehaviour {
	NPCCtrl _npcCtrl;
	// 순간이동 사라질 때까지 시간.
    float _aniTime;
	// 다른 애니메이션으로 바뀔 때까지 남은 시간.
	float _delayTime;
    MyUtil.ChangeValueWithTimeRatioInfo _scaleAniInfo = new MyUtil.ChangeValueWithTimeRatioInfo();
    MyUtil.ChangeValueWithTimeRatioInfo _effectScaleAniInfo = new MyUtil.ChangeValueWithTimeRatioInfo();

    /// <summary>
    /// With the value 1, the effect shrinks over 0.3 seconds and the wait lasts 0.5 seconds.
    /// </summary>
    float _teleportDelay = 1f;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        _npcCtrl = animator.GetComponentInParent<NPCCtrl>();
		_aniTime = stateInfo.length;
        MyUtil.InitValueWithTimeRatio(ref _scaleAniInfo, 1f, 0f, _aniTime);

        // Clears the effect animation left over from an earlier teleport, so the delay phase does
        // not resume it.
        _effectScaleAniInfo._isChanging = false;
		_delayTime = 0f;
        SoundMgr.Instance.PlayFX(11013, 1f);
	}

	// OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
	override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        if (_npcCtrl.IsPause() == false)
        {
            if (_scaleAniInfo._isChanging == true)
            {
                MyUtil.UpdateValueWithTimeRatio(ref _scaleAniInfo, InGameMgr.instance.GetInGameDeltaTime(), true);
                _npcCtrl.SetModelScale(_scaleAniInfo._currentV);

                // Checking the target of 0 separates the end of the shrink from the end of the
                // regrow. When the regrow (target 1) finishes, this branch does nothing.
                if (_scaleAniInfo._isChanging == false && _scaleAniInfo._targetV == 0f)
                {
                    // The inline assignment passes 0.3 seconds as the effect shrink duration. The
                    // next line then sets the wait to 0.5 seconds.
                    MyUtil.InitValueWithTimeRatio(ref _effectScaleAniInfo, 1f, 0f, _delayTime = _teleportDelay*0.3f);
					_delayTime = _teleportDelay * 0.5f;
				}
            }
            else if (_delayTime > 0f)
            {
                // The effect shrink can finish before the wait does. The effect is then hidden,
                // and only the countdown continues.
                if (_effectScaleAniInfo._isChanging == true)
                {
                    MyUtil.UpdateValueWithTimeRatio(ref _effectScaleAniInfo, InGameMgr.instance.GetInGameDeltaTime(), true);
                    _npcCtrl.SetLookTypeEffectScale(_effectScaleAniInfo._currentV);

                    if (_effectScaleAniInfo._isChanging == false)
                    {
                        _npcCtrl.SetActiveLookTypeEffect(false);
                    }
                }
                _delayTime -= InGameMgr.instance.GetInGameDeltaTime();
                if (_delayTime <= 0)
                {
                    // Setting the wait to 0 ends the delay phase. The branch is not re-entered
                    // until a new shrink finishes.
                    _delayTime = 0f;
                    // Restores the effect scale before showing the effect again at the new spot.
                    _npcCtrl.SetLookTypeEffectScale(1f);
                    _npcCtrl.SetPositionAndRotation(_npcCtrl._actionCtrl.GetCurrentTargetPosition(), _npcCtrl._actionCtrl.GetCurrentTargetAngle());
                    _npcCtrl.SetActiveLookTypeEffect(true);

                    // Starts the regrow from 0 to 1 over the clip length, passing half the
                    // teleport delay as the fifth argument.
                    MyUtil.InitValueWithTimeRatio(ref _scaleAniInfo, 0f, 1f, _aniTime, _teleportDelay * 0.5f);
                    SoundMgr.Instance.PlayFX(11013, 1f);
                }
            }

            _npcCtrl._actionCtrl.Teleporting();

        }
	}
	//// OnStateExit is called before OnStateExit is called on any state inside this state machine
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
	}
}
