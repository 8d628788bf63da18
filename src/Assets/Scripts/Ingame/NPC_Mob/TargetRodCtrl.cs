/*
 * Raises and lowers a target rod with Animator triggers on two countdowns that use the in-game
 * delta time. InUpIdle starts the up timer, and when it ends the tDown trigger fires. InDownIdle
 * starts the down timer, and when it ends the tUp trigger fires. Without repeat, the first
 * lowering marks the rod complete, so the down timer never restarts and the rod stays down.
 */
using UnityEngine;

public class TargetRodCtrl : MonoBehaviour
{
    private bool _repeat = false;
    private bool _complete = false;
    private float _upTime;
    private float _currentUpTime;
    private float _downTime;
    private float _currentDownTime;
    private Animator _animator;
    // Start is called before the first frame update
    private void Awake()
    {
        _animator = this.gameObject.GetComponent<Animator>();
    }
    /// <summary>
    /// Start zeroes both timers, so a down countdown set by Init survives only if Init runs after
    /// Start.
    /// </summary>
    void Start()
    {
        _currentUpTime = 0f;
        _currentDownTime = 0f;
    }

    public void Init(bool repeat, float upTime, float downTime)
    {
        _repeat = repeat;
        _upTime = upTime;
        _downTime = downTime;
        // Starting with the down timer makes the rod rise once downTime has passed. Example:
        // downTime 3 and upTime 2 give rising at 3 seconds and lowering 2 seconds after InUpIdle.
        _currentDownTime = downTime;
    }



    // Update is called once per frame
    void Update()
    {
        // The up timer is checked first, so only one countdown advances per frame.
        if(_currentUpTime > 0)
        {
            _currentUpTime -= InGameMgr.instance.GetInGameDeltaTime(false);
            if(_currentUpTime <= 0)
            {
                _currentUpTime = 0f;
                _animator.SetTrigger("tDown");
                if(!_repeat)
                {
                    _complete = true;
                }
            }
        }
        else if(_currentDownTime > 0)
        {
            _currentDownTime -= InGameMgr.instance.GetInGameDeltaTime(false);
            if (_currentDownTime <= 0)
            {
                _currentDownTime = 0f;
                _animator.SetTrigger("tUp");
            }
        }
    }

    public void InUpIdle()
    {
        _currentUpTime = _upTime;
    }
    public void InDownIdle()
    {
        if(!_complete)
        {
            _currentDownTime = _downTime;
        }
    }
}
