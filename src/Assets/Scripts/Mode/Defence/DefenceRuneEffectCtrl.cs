/*
 * Restarts a particle effect whenever DefenceMgr reports mob generation, using the reported int to
 * pick its color-over-lifetime gradient. Awake caches the ParticleSystem before Start subscribes
 * NoticeGenMob.
 */
using UnityEngine;

public class DefenceRuneEffectCtrl : MonoBehaviour {
    public Gradient[] _gradient;
    private ParticleSystem _ps;
	// Use this for initialization
	void Awake () {
        _ps = GetComponent<ParticleSystem>();		
	}

	// Use this for initialization
	void Start () {
        DefenceMgr.instance.AddNoticeGenMob(NoticeGenMob);
	}
        
    // Update is called once per frame
	void Update () {
    }

    public void NoticeGenMob(int count)
    {
        StartEffect(count);
    }

    public void StartEffect(int colorIdx)
    {
        SetColor(colorIdx);
        _ps.Clear();
        _ps.Play();
    }

    public void SetColor(int idx)
    {
        // An index past the array leaves the previous gradient in place, but the effect still
        // restarts.
        if (idx < _gradient.Length) {
            var col = _ps.colorOverLifetime;
            col.color = _gradient[idx];
        }
    }
}
