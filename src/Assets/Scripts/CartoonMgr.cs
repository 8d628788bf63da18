/*
 * Plays the cartoon as a series of scene objects, showing one at a time and moving to the next
 * when a scene reports that it has ended. After the last scene, or on exit or the Escape key, it
 * fades to black and loads the main menu. Other scripts reach it through the static instance to
 * end a scene or start a fade. A black overlay image fades over time while playback runs. Pausing
 * stops the current scene's Animator and the background music.
 */
using UnityEngine;
using UnityEngine.UI;

public class CartoonMgr : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so scene scripts can call in before any Start runs. It holds only the most
    /// recently awakened manager.
    /// </summary>
    public static CartoonMgr instance = null;

    public struct CartoonPlayInfo
    {
        public int currentScene;
        public bool currentSceneEnd;

        public bool allEnd;

        public bool goMainMenu;

        public void Init()
        {
            // A value of -1 means no scene is active yet. The first Update sees it and shows scene
            // 0.
            currentScene = -1;
            currentSceneEnd = false;

            allEnd = false;

            goMainMenu = false;
        }
    }

    /// <summary>
    /// Once goMainMenu is set, Update stops advancing scenes and fades, so the menu load is
    /// requested only once.
    /// </summary>
    CartoonPlayInfo _playInfo;

    private Animator[] _sceneAnimatorList;

    public GameObject[] _sceneList;
    public GameObject _pauseButton;
    public GameObject _resumeButton;

    public GameObject _fadeImageObject;
    private Image _fadeImage;

    public enum FadeState
    {
        None,
        In,
        Out,
    }
    private MyUtil.ChangeValueWithTimeRatioInfo _fadeAniInfo;

    private void Awake()
    {
        instance = this;
    }
    // Use this for initialization
    void Start ()
    {
        _fadeImage = _fadeImageObject.GetComponent<Image>();

        _fadeAniInfo._isChanging = false;

        _playInfo.Init();

        // Animators are cached at the same index as their scene, so pause and resume can switch
        // the current one. Every scene stays hidden until Update shows it.
        _sceneAnimatorList = new Animator[_sceneList.Length];
        for (int i = 0; i < _sceneList.Length; i++)
        {
            _sceneAnimatorList[i] = _sceneList[i].GetComponent<Animator>();
            _sceneList[i].SetActive(false);
        }

        _pauseButton.SetActive(true);
        _resumeButton.SetActive(false);

        Fader.Instance.SetColor(Color.black);
        Fader.Instance.FadeOut(1.0f);

        _fadeImageObject.SetActive(true);
        // The overlay starts fully opaque and covers the screen until a scene starts a timed fade
        // out.
        SetFadeImage(1.0f);

        SoundMgr.Instance.StopBGM();
    }
	
	// Update is called once per frame
	void Update ()
    {
        if (!_playInfo.goMainMenu)
        {
            UpdateFade();

            if (_playInfo.currentScene == -1)
            {
                _playInfo.currentScene = 0;
                _sceneList[0].SetActive(true);
            }
            else if (_playInfo.currentSceneEnd)
            {
                _playInfo.currentSceneEnd = false;
                // With three scenes, ending scene 2 sets allEnd instead of moving to index 3, and
                // the last scene stays visible during the fade.
                if (_playInfo.currentScene == _sceneList.Length-1)
                {
                    _playInfo.allEnd = true;
                }
                else
                {
                    _sceneList[_playInfo.currentScene].SetActive(false);

                    _playInfo.currentScene += 1;
                    _sceneList[_playInfo.currentScene].SetActive(true);
                }
            }


            if (_playInfo.allEnd)
            {
                _playInfo.goMainMenu = true;
                SoundMgr.Instance.StopFX();
                Fader.Instance.SetColor(Color.black);
                Fader.Instance.FadeIn().LoadLevel("scMainMenu");
            }
        }

        // This runs even after goMainMenu is set, but allEnd is no longer read then.
        UpdateAndroidBackButton();
    }

    private void UpdateAndroidBackButton()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            _playInfo.allEnd = true;
        }
    }

    public void EndSceneAnimation()
    {
        _playInfo.currentSceneEnd = true;
    }

    public void SetFadeImage(float alpha)
    {
        _fadeImage.color = new Color(0.0f, 0.0f, 0.0f, alpha);
    }

    private void UpdateFade()
    {
        if (_fadeAniInfo._isChanging)
        {
            // The struct is passed by ref, so the helper moves the stored fade value forward. The
            // overlay alpha follows it every frame.
            MyUtil.UpdateValueWithTimeRatio(ref _fadeAniInfo, Time.deltaTime);
            SetFadeImage(_fadeAniInfo._currentV);
        }
    }

    public void SetFadeIn(float time)
    {
        // A time of zero or less sets the alpha at once. Otherwise the overlay animates from clear
        // (0) to opaque black (1) over that many seconds.
        if (time <= 0)
        {
            SetFadeImage(1.0f);
        }
        else
        {
            MyUtil.InitValueWithTimeRatio(ref _fadeAniInfo, 0.0f, 1.0f, time, 0.0f, 0, 0);
        }
    }

    public void SetFadeOut(float time)
    {
        if (time <= 0)
        {
            SetFadeImage(0.0f);
        }
        else
        {
            MyUtil.InitValueWithTimeRatio(ref _fadeAniInfo, 1.0f, 0.0f, time, 0.0f, 0, 0);
        }
    }

    public void OnClickPauseButton()
    {
        // Disabling the Animator freezes the current scene's animation where it is.
        _sceneAnimatorList[_playInfo.currentScene].enabled = false;

        _pauseButton.SetActive(false);
        _resumeButton.SetActive(true);

        SoundMgr.Instance.PauseBGM();
    }

    public void OnClickResumeButton()
    {
        _sceneAnimatorList[_playInfo.currentScene].enabled = true;

        _pauseButton.SetActive(true);
        _resumeButton.SetActive(false);

        SoundMgr.Instance.ResumeBGM();
    }

    public void OnClickExitButton()
    {
        // Pausing first freezes the scene and music. Setting allEnd then triggers the fade and
        // menu load on the next Update.
        OnClickPauseButton();
        _playInfo.allEnd = true;
    }

    public void OnClickSkipButton()
    {
        EndSceneAnimation();
    }

    void OnApplicationPause(bool pause)
    {
        // Only going into the background is handled. On return the resume button is still shown,
        // so the user resumes by hand.
        if (pause)
        {
            OnClickPauseButton();
        }
    }
}
