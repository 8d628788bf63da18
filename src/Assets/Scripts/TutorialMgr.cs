/*
 * Runs at most one tutorial step at a time from _arrTutorialData. InitTutorialMgr loads the table,
 * creates the TutorialUI prefab and subscribes NoticeUIClosed to its close notice.
 * CheckStartInGame starts the first uncompleted in-game entry that matches, and StartTutorial
 * pauses the game if the entry asks and sets up the UI. A click ends the step only when it matches
 * the entry's complete type. The step then either plays the UI close animation, whose end comes
 * back through NoticeUIClosed, or shuts down at once. OffTutorial clears the step, unpauses, hides
 * the UI and can chain to a follow-up entry.
 */
using UnityEngine;

public class TutorialMgr : Singleton<TutorialMgr>
{
    private bool _isInit;
    private GameObject _uiObject;
    private TutorialUI _tutorialUI;
    /// <summary>
    /// -1 means no step is running; InProgress tests for this.
    /// </summary>
    private int _currentIdx = -1;
    private bool _nowPause;

    public TutorialData[] _arrTutorialData;

    public static TutorialMgr Instance
    {
        get { return mInstance; }
        set { mInstance = value; }
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public  void InitTutorialMgr()
    {
        if(!_isInit)
        {
            // Set before loading, so a later call does nothing even if the UI prefab could not be
            // created.
            _isInit = true;
            LoadTutorialData();

            _uiObject = Instantiate(Resources.Load("Prefab/TutorialUI") as GameObject, transform);
            if (_uiObject == null)
            {
                Debug.Log(" tutorial UI not Find");
                return;
            }

            _tutorialUI = _uiObject.GetComponent<TutorialUI>();
            _tutorialUI.AddNoticeClosed(NoticeUIClosed);
        }
    }

    public  void LoadTutorialData()
    {
        ResourceTableData.LoadTutorialData(ref _arrTutorialData);
    }

    public  void CheckStartInGame(int levelIdx, TutorialData.StartState eState)
    {
        // A running step blocks starting another.
        if(InProgress())
        {
            return;
        }

        // Scans in array order and starts only the first match. Completion is looked up by array
        // position, not by any field of the entry.
        for (int i = 0; i < _arrTutorialData.Length; i++)
        {
            if (DataMgr.Instance.TutorialComplete(i))
            {
                continue;
            }
            if (_arrTutorialData[i]._eSceneType != TutorialData.SceneType.InGame)
            {
                continue;
            }
            if (_arrTutorialData[i]._nLevelIdx != levelIdx)
            {
                continue;
            }
            if (_arrTutorialData[i]._eStartState != eState)
            {
                continue;
            }

            StartTutorial(i);
            break;
        }
    }

    public  void StartTutorial(int idx)
    {
        _currentIdx = idx;
        SetPause(_arrTutorialData[_currentIdx]._bGamePause);
        _uiObject.SetActive(true);
        // An _nAniIdx of -1 means no animation: the panel, animation centre and OK button are
        // hidden, so at most the touch guide shows.
        if (_arrTutorialData[_currentIdx]._nAniIdx > -1)
        {
            _tutorialUI.AddAnimation(_arrTutorialData[_currentIdx]._nAniIdx);
            _tutorialUI.SetActivePanel(true);
            _tutorialUI.SetActiveOkButton(true);
        }
        else
        {
            _tutorialUI.SetActivePanel(false);
            _tutorialUI.SetActiveAniCenter(false);
            _tutorialUI.SetActiveOkButton(false);
        }

        if (_arrTutorialData[_currentIdx]._bTouchGuide)
        {
            _tutorialUI.SetActiveTouchGuide(true);
        }
        else
        {
            _tutorialUI.SetActiveTouchGuide(false);
        }
    }

    public  void NoticeUIClosed()
    {
        OffTutorial(true);
    }

    public  bool WaitOkButton()
    {
        if(InProgress() && _arrTutorialData[_currentIdx]._eCompleteType == TutorialData.CompleteType.OKButton)
        {
            return true;
        }

        return false;
    }

    public  void EndTutorial(TutorialData.CompleteType eType)
    {
        if(InProgress() && _arrTutorialData[_currentIdx]._eCompleteType == eType)
        {
            // StartClose returns false when the panel is hidden, as in steps without animation, so
            // the step ends now; otherwise NoticeUIClosed ends it once the animation finishes.
            if (!_tutorialUI.StartClose())
            {
                OffTutorial(true);
            }
        }
    }

    public  void OffTutorial(bool checkNext = false)
    {
        if(_currentIdx == -1)
        {
            return;
        }

        // The index is cleared before chaining so InProgress is false when CheckStartInGame runs.
        // The finished entry's index is passed as the level argument, so the follow-up is found by
        // matching _nLevelIdx to it with the TutorialEnd start state.
        int startIdx = _currentIdx;
        _currentIdx = -1;

        SetPause(false);

        _tutorialUI.OffAll();

        if(checkNext)
        {
            CheckStartInGame(startIdx, TutorialData.StartState.TutorialEnd);
        }
    }

    public  bool InProgress()
    {
        if (_currentIdx > -1)
        {
            return true;
        }

        return false;
    }

    public  void SetPause(bool pause)
    {
        _nowPause = pause;
        // The flag is kept here for Pause() and also forwarded to InGameMgr.
        InGameMgr.instance.SetPause(_nowPause);
    }

    public  bool Pause()
    {
        return _nowPause;
    }

    public  void OnClickScreen()
    {
        EndTutorial(TutorialData.CompleteType.ScreenTouch);
    }

    public  void OnClickOkButton()
    {
        EndTutorial(TutorialData.CompleteType.OKButton);
    }
}
