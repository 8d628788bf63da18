/*
 * Passes calls made on a scene object to the shared CartoonMgr instance and to SoundMgr.
 * EndAnimation is the call that lets CartoonMgr move to the next scene or finish the cartoon.
 */
using UnityEngine;

public class CartoonSceneMgr : MonoBehaviour
{

    // Use this for initialization
    void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    public void EndAnimation()
    {
        CartoonMgr.instance.EndSceneAnimation();
    }

    public void PlaySound(int soundID)
    {
        SoundMgr.Instance.PlayFX(soundID);
    }

    public void StopSound(int soundID)
    {
        SoundMgr.Instance.StopFX(soundID);
    }

    public void PlayBGM(int bgmID)
    {
        SoundMgr.Instance.PlayBGM(bgmID);
    }

    public void StopBGM()
    {
        SoundMgr.Instance.StopBGM();
    }

    public void SetFadeIn(float time)
    {
        CartoonMgr.instance.SetFadeIn(time);
    }

    public void SetFadeOut(float time)
    {
        CartoonMgr.instance.SetFadeOut(time);
    }
}
