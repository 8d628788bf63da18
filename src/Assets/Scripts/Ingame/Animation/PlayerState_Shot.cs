/*
 * Drives the bow release while the shot animation state runs. On entry it clears the draw and shot
 * animator flags and the shot trigger. On update it marks the hand empty, fires the arrow through
 * PlayerCtrl and resets the waiting-shot flag, once per entry.
 */
using UnityEngine;

public class PlayerState_Shot : StateMachineBehaviour
{
    PlayerCtrl _pcCtrl;

    float _shotDelay;

    bool _shot;

    const string DRAW_PACTH = "bDraw";
    const string SHOT_PATCH = "bShot";
    const string SHOT_TRIGGER_PATCH = "tShot";

    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetBool(DRAW_PACTH, false);
        animator.SetBool(SHOT_PATCH, false);
        animator.ResetTrigger(SHOT_TRIGGER_PATCH);

        _pcCtrl = animator.GetComponentInParent<PlayerCtrl>();
        _shot = false;
        _shotDelay = 0.0f;
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // _shotDelay starts at 0, so with a non-negative delta the first update drops it to 0 or
        // below and fires; _shot then blocks further shots until the next entry.
        if (_shotDelay >= 0.0f && _shot == false)
        {
            _shotDelay -= InGameMgr.instance.GetInGameDeltaTime(true);
            if (_shotDelay <= 0.0f)
            {
                _shot = true;
                _pcCtrl.SetHandEmptyFlag(true);
                _pcCtrl.ShotArrow();
				_pcCtrl.ResetWaitShotFlag();
            }
        }
    }
}
