/*
 * Drives a pop-up score display. Init lazily caches the child MyNumber and Animator, so SetNumber
 * works even if called before Awake. Reset rewinds the animator and subscribes to InGameMgr pause
 * notices. Off unsubscribes and hides the object, so each Reset pairs with an Off.
 */
using UnityEngine;

public class MobScoreCtrl : MonoBehaviour {
    private MyNumber _myNumber;
    private Animator _animator;
    private bool _isInit;
	// Use this for initialization
	void Awake () {
        Init();		
	}
    
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void Init()
    {
        // The flag makes repeated calls from Awake and SetNumber look up components only once.
        if (!_isInit) {
            _isInit = true;
            _myNumber = GetComponentInChildren<MyNumber>();
            _animator = GetComponentInChildren<Animator>();
        }
    }

    public void SetNumber(int number, int multiply = 0)
    {
        Init();
        _myNumber.SetNumber(number, multiply);
    }

    public void Reset()
    {
        _animator.playbackTime = 0;
        _animator.speed = 1.0f;
        InGameMgr.instance.AddNoticePause(InGamePause);
    }

    public void Off()
    {
        InGameMgr.instance.DeleteNoticePause(InGamePause);
        gameObject.SetActive(false);
    }

    public void InGamePause(bool pause)
    {
        if (pause) {
            // Speed 0 freezes the score animation in place while the game is paused.
            _animator.speed = 0; 
        }
        else {
            _animator.speed = 1.0f;
        }
    }
}
