/*
 * Tracks one horn on an NPC through a small state machine and breaks it when an arrow hits it. A
 * trigger hit from a non-held arrow breaks the horn unless the arrow is behind the NPC and crosses
 * neither side line. Breaking disables the collider, hides the model and shows the broken effect.
 * Update advances in-game time so that Broken turns into Recorver after 2 seconds, and Recorver
 * regrows the model from scale 0 to 1 over 0.4 seconds before returning to Normal. Resurrection
 * restores everything at once, and Dead stops the timed cycle.
 */
using UnityEngine;

public class HornCtrl : MonoBehaviour
{
    public GameObject _npcObject;
    /// <summary>
    /// The four points form line segments: left to right is the forward line, and right to rightF
    /// and left to leftF are the two side lines.
    /// </summary>
    public GameObject _leftPoint;
    public GameObject _rightPoint;
    public GameObject _leftFPoint;
    public GameObject _rightFPoint;
    public GameObject _hornModel;
    public GameObject _brokenEffect;   

    //--------------------------------------//

    private NPCCtrl _npcCtrl;   
    private Transform _hornTR;
    private HornState _state;
    /// <summary>
    /// Seconds spent in the current state; SetState resets it to 0, and only Broken and Recorver
    /// advance it.
    /// </summary>
    private float _stateTime;
    /// <summary>
    /// ID of the arrow that broke the horn; Recorver and Resurrection reset it to -1.
    /// </summary>
    private int _brokenArrowID;

    private const float _recoverDelay = 2.0f;
    private const float _recoveringTime = 0.4f;

    public enum HornState
    {
        Normal,
        Broken,
        Recorver,
        Dead,
    }

    private SphereCollider _collider;

    //--------------------------------------//

    void Awake()
    {
        _npcCtrl = _npcObject.GetComponent<NPCCtrl>();
        _hornTR = _hornModel.transform;   
        _collider = GetComponent<SphereCollider>();
    }

    void Start()
    {        
    }

    void Update()
    {
        switch (_state)
        {
            case HornState.Normal:
                break;

            case HornState.Broken:
                if (_stateTime < _recoverDelay)
                {
                    _stateTime += InGameMgr.instance.GetInGameDeltaTime();                    
                    
                    // Because of the outer guard, this transition fires only once, on the frame
                    // the timer reaches 2.0.
                    if (_stateTime >= _recoverDelay)
                    {
                        SetState(HornState.Recorver);
                    }
                }
                break;

            case HornState.Recorver:
                if (_stateTime < _recoveringTime)
                {
                    _stateTime += InGameMgr.instance.GetInGameDeltaTime();
                    // Example: at 0.2 s the scale is 0.5; a last frame at 0.45 s gives 1.125, but
                    // SetState(Normal) resets it to exactly 1 in the same frame.
                    float scaleF = _stateTime / _recoveringTime;
                    SetHornScale(scaleF);

                    if (_stateTime >= _recoveringTime)
                    {
                        SetState(HornState.Normal);
                    }
                }
                break;

            case HornState.Dead:
                break;
        }        
    }

    /// <summary>
    /// Runs the entry actions for the new state, then resets the timer and stores the state.
    /// </summary>
    private void SetState(HornState state)
    {
        switch (state)
        {
            case HornState.Normal:               
                SetHornScale(1f);
                break;

            case HornState.Broken:
                SoundMgr.Instance.PlayFX(SoundInGameIDType.NPC_BROKEN, 1f);
                _collider.enabled = false;
                _hornModel.SetActive(false);
                _brokenEffect.SetActive(true);                
                break;

            case HornState.Recorver:
                _collider.enabled = true;
                _brokenArrowID = -1;
                _brokenEffect.SetActive(false);
                // The model reappears at zero size and Update grows it.
                SetHornScale(0f);
                _hornModel.SetActive(true);
                break;

            case HornState.Dead:
                
                break;
        }

        _stateTime = 0;
        _state = state;
    }

    public HornState GetState()
    {
        return _state;
    }

    private void SetHornScale(float s) { 
        _hornTR.localScale = new Vector3(s, s, s);
    }

    public void BreakHorn(int arrowID)
    {
        // The ID is stored before the state change so GetBrokenArrowID reports it while the horn
        // is broken.
        _brokenArrowID = arrowID;
        SetState(HornState.Broken);
    }

    public void Resurrection()
    {
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.Euler(Vector3.zero);

        // Works from any state, including Broken, and applies full scale directly instead of
        // regrowing the model.
        SetState(HornState.Normal);
        _collider.enabled = true;
        _brokenArrowID = -1;
        _brokenEffect.SetActive(false);
        SetHornScale(1f);
        _hornModel.SetActive(true);
    }

    public void Dead()
    {
        SetState(HornState.Dead);
    }

    public int GetBrokenArrowID()
    {
        return _brokenArrowID;
    }

    public bool GetArrowInForwardHornLine(ArrowCtrl arrowCtrl)
    {        
        // The crossing test itself is done by ArrowCtrl.GetCrossLine.
        return arrowCtrl.GetCrossLine(_rightPoint.transform.position, _leftPoint.transform.position);
    }

    public bool GetArrowInSideHornLine(ArrowCtrl arrowCtrl)
    {        
        // A crossing on either side line counts.
        if(arrowCtrl.GetCrossLine(_rightPoint.transform.position, _rightFPoint.transform.position))
        {
            return true;
        }

        if (arrowCtrl.GetCrossLine(_leftPoint.transform.position, _leftFPoint.transform.position))
        {
            return true;
        }

        return false;
    }


    void OnTriggerEnter(Collider coll)
    {
        // Only Broken is excluded, so a horn that is still regrowing can be broken again, which
        // restarts the 2 second delay.
        if (_state == HornState.Broken)
        {
            return;
        }

        if (coll.gameObject.tag.Equals("ARROW"))
        {
            ArrowCtrl arrowCtrl = coll.gameObject.GetComponent<ArrowCtrl>();

            if (arrowCtrl.IsHold())
            {
                return;
            }

            // An arrow not behind the NPC breaks the horn on any contact; an arrow from behind
            // breaks it only if it crosses a side line.
            if (!_npcCtrl.GetArrowInBack(arrowCtrl))
            {              
                BreakHorn(arrowCtrl.GetID());
                arrowCtrl.Bounce(-7.0f);
                SoundMgr.Instance.PlayFX(SoundInGameIDType.HORN_CLASH, 1f);
                _npcCtrl.SetDamagePause(true, 0.2f);
            }
            else
            {
                if (GetArrowInSideHornLine(arrowCtrl))
                {
                    BreakHorn(arrowCtrl.GetID());
                    arrowCtrl.Bounce(-7.0f);
                    SoundMgr.Instance.PlayFX(SoundInGameIDType.HORN_CLASH, 1f);
                    _npcCtrl.SetDamagePause(true, 0.2f);
                }
            }
        }
    }
}
