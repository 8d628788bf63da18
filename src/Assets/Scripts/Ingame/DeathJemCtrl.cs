/*
 * Plays a gem effect built from three particle objects: a charge effect, a shock wave and a
 * glowing center. Init caches the particle systems and hides all three once. Every entry point
 * except EndExplosion calls Init, so they work even before Awake. StartExplosion shows the shock
 * wave, plays a sound, hides the center and shakes the camera. A coroutine then applies a world
 * explosion force at the player 0.3 s later, with a stronger shake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DeathJemCtrl : MonoBehaviour
{
	public GameObject _chargeEffect;
	private ParticleSystem _chargeEffectPS;

	public GameObject _shockWave;
	private ParticleSystem _shockWavePS;

	public GameObject _jemCenter;
	private ParticleSystem _jemCenterPS;

	private bool _isInit;

	private void Awake()
	{
		Init();
	}

	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}

	public void Init()
	{
		if (!_isInit)
		{
			_isInit = true;

			_chargeEffectPS = _chargeEffect.GetComponent<ParticleSystem>();
			_shockWavePS = _shockWave.GetComponent<ParticleSystem>();
			_jemCenterPS = _jemCenter.GetComponent<ParticleSystem>();

			_chargeEffect.SetActive(false);
			_shockWave.SetActive(false);
			_jemCenter.SetActive(false);
		}
	}

	public void StartChargeEffect()
	{
		Init();

		_chargeEffect.SetActive(true);
		// Clear before Play restarts the effect from empty instead of continuing leftover
		// particles.
		_chargeEffectPS.Clear();
		_chargeEffectPS.Play();
	}

	public void SetPosition(Vector3 postion)
	{
	}

	public void StartExplosion()
	{
		Init();

		_shockWave.SetActive(true);
		_shockWavePS.Clear();
		_shockWavePS.Play();

		SoundMgr.Instance.PlayFX(10, 1f);

        SetActiveCenter(false);

		InGameMgr.instance._cameraMgr.SetShake(0.3f, 15, 0.008f, CameraMgr.ShakePattern.Mix, CameraMgr.ShakeDecreaseType.Linear);

		StartCoroutine(GameWolrdExplosion());
	}

	private IEnumerator GameWolrdExplosion()
	{
		yield return new WaitForSeconds(0.3f);

		InGameMgr.instance.AddExplosionForce(5000f, InGameMgr.instance.GetPlayerTransform().position, 1000f, -2, true);
        InGameMgr.instance._cameraMgr.SetShake(1f, 20, 0.02f, CameraMgr.ShakePattern.Mix, CameraMgr.ShakeDecreaseType.Sin);
	}

	public void EndExplosion()
	{
		_shockWave.SetActive(false);
	}

    public void SetActiveCenter(bool active)
    {
		Init();

		if (active)
		{
			// Checking activeSelf keeps a center that is already showing from restarting when this
			// is called again.
			if (!_jemCenter.activeSelf)
			{
				_jemCenter.SetActive(true);
				_jemCenterPS.Clear();
				_jemCenterPS.Play();
			}
		}
        else
        {
            _jemCenterPS.Stop();
			_jemCenter.SetActive(false);
		}
    }
}
