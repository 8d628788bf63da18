/*
 * Runs only in defence mode, as a pooled explosion. Each enable caches its references once,
 * replays the particles if they were reset before, and starts shrinking the ground decal from its
 * base scale to zero. Update advances that shrink with in-game delta time. When the shrink ends,
 * it clears the particles, restores the decal size and pushes the object back to InGameMgr so it
 * can be reused.
 */
using UnityEngine;

public class NPCExplosionCtrl : MonoBehaviour {
    public GameObject _decal;
    float _decalBaseScale;

    MyUtil.ChangeValueWithTimeRatioInfo _offAniInfo = new MyUtil.ChangeValueWithTimeRatioInfo();

    ParticleSystem _particleCtrl;	// 폭발 이펙트 컨트롤러

    /// <summary>
    /// Stays false until ResetParticles has run once, so the first enable does not call Play.
    /// </summary>
    bool _reset = false;
    bool _init = false;
    void Start () {
        if(InGameMgr.instance.NowDefenceMode())
        {
            InitCtrl();
        }
	}

	void OnEnable () {
        if (InGameMgr.instance.NowDefenceMode())
        {
            InitCtrl();
		    RestartParticles();
            // The decal shrinks from its cached full scale down to 0.
            MyUtil.InitValueWithTimeRatio(ref _offAniInfo, _decalBaseScale, 0, 2f, 5f);
        }
	}

    void InitCtrl()
    {
        // The _init guard reads the base scale only once, before any shrink has changed it. A
        // later read would capture an already shrunk decal.
        if(_init == false)
        {
            _decalBaseScale = _decal.transform.localScale.x;
            _particleCtrl = GetComponent<ParticleSystem>();
            _init = true;
        }
    }

	// Update is called once per frame
	void Update () {
        // 파티클 이펙트가 전부 끝나면 장판 없어짐.
        if (_offAniInfo._isChanging == true)
        {
            MyUtil.UpdateValueWithTimeRatio(ref _offAniInfo, InGameMgr.instance.GetInGameDeltaTime(), true);
            // X and Y follow the animated value while Z stays 0.
            _decal.transform.localScale = new Vector3(_offAniInfo._currentV, _offAniInfo._currentV, 0f);
            if (_offAniInfo._isChanging == false)
            {
                ResetParticles();
                // 여기서 재사용을 위해 InGameMgr로 보낸다
                InGameMgr.instance.PushExplosionObject(gameObject);
            }
        }
    }
    
    public void ResetParticles()
    {
        _particleCtrl.Clear();
        
        // Restores full size so the next enable starts the shrink from the base scale.
        _decal.transform.localScale = new Vector3(_decalBaseScale, _decalBaseScale, 0f);
        _reset = true;
    }
    public void RestartParticles()
    {
        if (_reset == true)
        {
            _particleCtrl.Play();
        }
    }
}
