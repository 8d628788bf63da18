/*
 * Drives one lightning gem: while its active timer runs, it strikes the nearest normal NPC that
 * InGameMgr finds within range, then waits out a cooldown before striking again. ActiveJem arms
 * the timers and restarts the center particle effect, and Update counts both timers down with the
 * in-game delta time. Each strike points the LightningBoltScript from this object to the target
 * and keeps the hit effect on that target. When the active time runs out, the bolt is hidden and
 * the whole gem object is deactivated.
 */
using UnityEngine;

public class LightningJemCtrl : MonoBehaviour
{
    public GameObject _centerEffect;
    private ParticleSystem _centerEffectPS;
    public GameObject _lightningEffect;
    private DigitalRuby.LightningBolt.LightningBoltScript _lightningBoltScript;
    public GameObject _targetHitLightning;

    private int _idx;
    private float _activeTime;
    private float _attackCoolTime;
    /// <summary>
    /// Length of one activation in seconds. With the default of 1 and the 1.5 second strike
    /// cooldown, at most one strike fires per activation.
    /// </summary>
    private float _maxActiveTime = 1f;
    private float _maxDistance;
    private bool _isInit;


    private void Awake()
    {
        Init();
    }
    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void SetIndex(int idx)
    {
        _idx = idx;
    }

    public void SetMaxActiveTime(float time)
    {
        _maxActiveTime = time;
    }

    public void SetMaxDistance(float maxDistance)
    {
        _maxDistance = maxDistance;
    }
    /// <summary>
    /// Caches the particle and bolt components once. ActiveJem calls this again so they exist even
    /// if Awake has not run yet, and the flag makes repeat calls do nothing.
    /// </summary>
    public void Init()
    {
        if(!_isInit)
        {
            _isInit = true;
            _centerEffectPS = _centerEffect.GetComponent<ParticleSystem>();

            _lightningBoltScript = _lightningEffect.GetComponent<DigitalRuby.LightningBolt.LightningBoltScript>();

            _centerEffect.SetActive(true);
            _lightningEffect.SetActive(true);
            _targetHitLightning.SetActive(false);
        }
    }
    // Update is called once per frame
    void Update()
    {
        if (_attackCoolTime > 0)
        {
            _attackCoolTime -= InGameMgr.instance.GetInGameDeltaTime(false);
        }

        if (_activeTime > 0)
        {
            _activeTime -= InGameMgr.instance.GetInGameDeltaTime(false);
            // The target may move, so the hit effect is moved to the bolt's end object every frame
            // while it has one.
            if (_lightningBoltScript.EndObject != null)
            {
                SetHitLightningPosition(_lightningBoltScript.EndObject.transform.position);
            }

            if (_activeTime <= 0)
            {
                _lightningEffect.SetActive(false);
                OffJem();
            }
            else
            {
                if (_attackCoolTime <= 0)
                {
                    FindTargetNPC();
                }
            }
        }
    }

    public void ActiveJem()
    {
        Init();
        _activeTime = _maxActiveTime;

        _centerEffect.transform.localScale = Vector3.one * 2;
        // A zero cooldown lets the first active frame search for a target at once.
        _attackCoolTime = 0f;
        _centerEffectPS.Clear();
        _centerEffectPS.time = 0;
        _centerEffectPS.Play(true);
    }
    /// <summary>
    /// Passes the index given by SetIndex to InGameMgr, so it must match this gem's slot in the
    /// manager.
    /// </summary>
    public void DistroyJem()
    {
        InGameMgr.instance.DestroyLightningJem(_idx);
    }
    public void OffJem()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Reparents this whole gem object, not the center effect, under the given object.
    /// </summary>
    public void SetCenterEffectObject(GameObject to)
    {
        gameObject.transform.parent = to.transform;
    }

    public void FindTargetNPC()
    {
        // A found target resets the cooldown to 1.5 seconds. With no target, the bolt and hit
        // effect are hidden, and the search repeats on every frame until a target appears or time
        // runs out.
        GameObject targetObject = InGameMgr.instance.AttackNormalNpcNearestCenter(InGameMgr.AttackType.Lightning, gameObject.transform.position, _maxDistance);
        if(targetObject != null)
        {
            _attackCoolTime = 1.5f;
            ActiveLightningBolt(targetObject);
        }
        else
        {
            OffLightningBolt();
        }        
    }

    public void OffLightningBolt()
    {
        _lightningEffect.SetActive(false);
        _targetHitLightning.SetActive(false);
        // Clearing EndObject stops Update from moving the hit effect.
        _lightningBoltScript.EndObject = null;
    }

    public void ActiveLightningBolt(GameObject to)
    {
        _lightningEffect.SetActive(true);
        _targetHitLightning.SetActive(true);
        SetTarget(to);
        _lightningBoltScript.Trigger();
        SoundMgr.Instance.PlayFX(13005, 1.0f);
    }

    public void SetTarget(GameObject to)
    {
        _lightningBoltScript.StartObject = gameObject;
        _lightningBoltScript.EndObject = to;
        SetHitLightningPosition(to.transform.position);
    }

    public void SetHitLightningPosition(Vector3 pos)
    {
        _targetHitLightning.transform.position = pos;
    }
}
