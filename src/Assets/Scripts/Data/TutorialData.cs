//----------------------------------------
//  TutorialData: a row of the tutorial table (Data/tutorialList)
//----------------------------------------
public struct TutorialData
{
    public enum SceneType
    {
        InGame = 0,
    }

    public enum StartState
    {
        Start = 0,
        TutorialEnd,
    }

    public enum CompleteType
    {
        Control = 0,
        OKButton,
        ScreenTouch,
    }

    public int _nIdx;
    public SceneType _eSceneType;
    /// <summary>
    /// DataMgr.TutorialComplete indexes the level records with this: the tutorial counts as done
    /// once that level is cleared on either difficulty.
    /// </summary>
    public int _nLevelIdx;
    public StartState _eStartState;
    public int _nAniIdx;
    public bool _bUIBlock;
    public bool _bGamePause;
    public bool _bTouchGuide;
    public CompleteType _eCompleteType;
}
