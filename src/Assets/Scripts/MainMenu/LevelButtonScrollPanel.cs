/*
 * Runs a horizontal strip of level buttons with drag, fling, edge braking and snap-to-button. Only
 * a small pool of buttons exists, and they are repositioned and relabeled as the strip moves. Each
 * frame, Update first advances the current motion in UpdateScroll and then reads input in
 * AnalysisInput. Input flows UpdateTouch → MoveScroll → SwapButton. Releasing a drag starts a
 * fling that friction slows; overshooting either end brakes the speed to zero; when idle and
 * untouched, the strip animates to the nearest button position via GoButtonPos.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class LevelButtonScrollPanel : MonoBehaviour
{
    /// <summary>
    /// State of a fling. _currentSpeed is in panel units per second and its sign gives the
    /// direction; Init returns it to stopped.
    /// </summary>
    public struct ScrollInfo
    {
        public bool _nowMoving;
        public float _lenth;
        public float _currentSpeed;
        public float _currentOffset;
        public float _friction;

        public void Init()
        {
            _nowMoving = false;
            _lenth = 0;
            _currentSpeed = 0;
            _currentOffset = 0;
            // Speed lost per second while flinging; a fling of 1000 units per second stops after
            // about half a second.
            _friction = 2000.0f;
        }
    }
    /// <summary>
    /// Limits which axes MoveScroll applies; the default is horizontal only.
    /// </summary>
    public enum MyScrollMoveType
    {
        V, H
        ,VH
    }

    RectTransform _touchAreaRT;
    public GameObject _scrollRectObject;
    RectTransform _scrollRectRT;
    public GameObject _buttonPrefab;
    public GameObject _firstButton;
    public float _buttonWGap;
    /// <summary>
    /// Panel width over screen width. Input positions are multiplied by it to convert screen pixels
    /// into panel units; for example, a 1280-wide panel on a 2560-pixel screen gives 0.5.
    /// </summary>
    float _screenWRatio = 1.0f;

    float _buttonW;
    /// <summary>
    /// The left and right indices give the range of levels currently bound to the pool;
    /// _endLevelIdx is the last valid level index.
    /// </summary>
    int _leftLevelIdx, _rightLevelIdx, _endLevelIdx;
    /// <summary>
    /// Pool slots are indexed by level % pool length, so a given level always uses the same slot.
    /// </summary>
    MainMenuLevelButton[] _buttonCtrList;
    public MyScrollMoveType _scrollMoveType = MyScrollMoveType.H;
    ScrollInfo _scrollInfo;
    /// <summary>
    /// Timed value animations: the limit one eases fling speed to zero over 0.1 s when out of
    /// bounds, and the auto one animates the panel x to a target.
    /// </summary>
    MyUtil.ChangeValueWithTimeRatioInfo _scrollLimitMoveInfo, _scrollAutoMoveInfo;
    MyUtil.MyTouchInfo _touchInfo;
    /// <summary>
    /// Set once a drag passes the 5-unit dead zone; reported by NowScrollMoving.
    /// </summary>
    bool _scrollMoveTouch;

    void Awake()
    {
        _touchAreaRT = GetComponent<RectTransform>();
        _scrollRectRT = _scrollRectObject.GetComponent<RectTransform>();
        // Computed once here, so it does not follow later screen or panel size changes.
        _screenWRatio = _scrollRectRT.rect.width / Screen.width;

        _scrollInfo.Init();

        _scrollLimitMoveInfo._isChanging = false;
        _scrollAutoMoveInfo._isChanging = false;

        _touchInfo.Init();

        // Used as the last valid index, so button x positions run from 0 to
        // GetButtonXPosInPanel(_endLevelIdx).
        _endLevelIdx = DataMgr.Instance.GetMaxLevel();

        InitScrollInfo();
        InitButtons();
    }

    // Use this for initialization
    void Start () {
		
	}

    void InitButtons()
    {
        _buttonW = _firstButton.GetComponent<RectTransform>().rect.width;

        // Pool size is the number of buttons that fit across plus two spares. For example, width
        // 1000 with a 180 button and a 20 gap gives 5 + 2 = 7.
        int drawLengh = (int)((_scrollRectRT.rect.width) / (_buttonW + _buttonWGap)) + 2;

        // The pool never exceeds the number of levels (_endLevelIdx + 1).
        if(_endLevelIdx + 1 < drawLengh)
        {
            drawLengh = _endLevelIdx + 1;
        }

        // 시작 level
        int currLevelIdx = DataMgr.Instance.GetCurrentLevel();

        // Shifts the panel left by the current level's x, so that level's button sits at the panel
        // origin.
        _scrollRectRT.anchoredPosition3D = new Vector3(-GetButtonXPosInPanel(currLevelIdx),
            _scrollRectRT.anchoredPosition3D.y, _scrollRectRT.anchoredPosition3D.z);

        int startLevel = 0;

        // Centers the pool window on the current level, clamped to both ends. For example, with a
        // pool of 7, end 30 and current 29, the check 29 > 27 gives start 24 and a window of
        // 24..30.
        if (currLevelIdx < drawLengh / 2)
        {
            startLevel = 0;
        }
        else if (currLevelIdx > (_endLevelIdx - (drawLengh / 2)))
        {
            startLevel = _endLevelIdx - drawLengh + 1;
        }
        else
        {
            startLevel = currLevelIdx - (drawLengh / 2);
        }

        _buttonCtrList = new MainMenuLevelButton[drawLengh];

        // 버튼
        for (int i = 0; i < drawLengh; i++)
        {
            GameObject go;
            // The first slot reuses the scene's existing button; the rest are cloned under the
            // scroll object.
            if (i.Equals(0))
            {
                go = _firstButton;
            }
            else
            {
                go = Instantiate(_buttonPrefab, _scrollRectObject.transform);
            }

            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchoredPosition3D = new Vector3(GetButtonXPosInPanel(startLevel + i), 0.0f, 0.0f);
            rt.localScale = new Vector3(1.0f, 1.0f, 1.0f);

            // Slot = level % pool length. In the example above, level 24 lands in slot 3, the
            // mapping SwapButton relies on.
            _buttonCtrList[(startLevel + i) % drawLengh] = go.GetComponent<MainMenuLevelButton>();
            _buttonCtrList[(startLevel + i) % drawLengh].SetLevelNumber(startLevel + i);
            _buttonCtrList[(startLevel + i) % drawLengh].SetScrollPanel(this);
        }

        _leftLevelIdx = startLevel;
        _rightLevelIdx = startLevel + _buttonCtrList.Length - 1;
    }

    // Update is called once per frame
    void Update () {

        UpdateScroll();
        AnalysisInput();
    }
    
    void InitScrollInfo()
    { 
    }
    
    float GetButtonXPosInPanel(int levelIndex)
    {
        return (_buttonW + _buttonWGap) * levelIndex;
    }

    /// <summary>
    /// Only the possibly zeroed moveX is passed to SwapButton, so vertical motion never recycles
    /// buttons.
    /// </summary>
    void MoveScroll(float moveX, float moveY)
    {
        switch (_scrollMoveType)
        {
            case MyScrollMoveType.V:
                moveX = 0.0f;
                break;
            case MyScrollMoveType.H:
                moveY = 0.0f;
                break;
            case MyScrollMoveType.VH:
                break;
        }

        _scrollRectRT.anchoredPosition3D = new Vector3(_scrollRectRT.anchoredPosition3D.x + moveX,
            _scrollRectRT.anchoredPosition3D.y + moveY, _scrollRectRT.anchoredPosition3D.z);

        SwapButton(moveX);
    }

    /// <summary>
    /// Recycles buttons as they leave one side. When moving left, buttons reporting Left are moved
    /// one at a time past the right end and relabeled; moving right mirrors this. Each loop stops
    /// at the first button still in view or at the level range limits.
    /// </summary>
    void SwapButton(float directionX)
    {
        if (directionX < 0.0f) // 왼쪽으로 이동시
        {
            int leftIdx = _leftLevelIdx;
            // Because slots follow level % length, the slot of _leftLevelIdx holds the leftmost
            // button, so checking starts there.
            for(int i = leftIdx; i < leftIdx + _buttonCtrList.Length; i++)
            {
                if(_rightLevelIdx >= _endLevelIdx)
                {
                    break;
                }

                if(_buttonCtrList[(i % _buttonCtrList.Length)].GetPositionInScreen()
                    == MainMenuLevelButton.PositionInScreen.Left)
                {
                    _rightLevelIdx++;
                    _leftLevelIdx++;

                    _buttonCtrList[(i % _buttonCtrList.Length)].SetRectTrPos(GetButtonXPosInPanel(_rightLevelIdx), 0.0f);
                    _buttonCtrList[(i % _buttonCtrList.Length)].SetLevelNumber(_rightLevelIdx);
                }
                else
                {
                    break;
                }
            }
        }
        else if(directionX > 0.0f) // 오른쪽으로 이동시
        {
            int rightIdx = _rightLevelIdx;
            // Walks down from the rightmost level; the modulo maps each level back to its slot.
            for (int i = rightIdx; i >= 0; i--)
            {
                if(_leftLevelIdx <= 0)
                {
                    break;
                }

                if (_buttonCtrList[(i % _buttonCtrList.Length)].GetPositionInScreen()
                    == MainMenuLevelButton.PositionInScreen.Right)
                {
                    _rightLevelIdx--;
                    _leftLevelIdx--;

                    _buttonCtrList[(i % _buttonCtrList.Length)].SetRectTrPos(GetButtonXPosInPanel(_leftLevelIdx), 0.0f);
                    _buttonCtrList[(i % _buttonCtrList.Length)].SetLevelNumber(_leftLevelIdx);
                }
                else
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Animates the panel x from its current value to the negative of the level's position, so that
    /// level sits at the origin.
    /// </summary>
    void GoButtonPos(int levelIndex, float moveTime = 0.2f)
    {
        MyUtil.InitValueWithTimeRatio(ref _scrollAutoMoveInfo, _scrollRectRT.anchoredPosition3D.x, 
            -GetButtonXPosInPanel(levelIndex), moveTime, 0,0, 0);
    }
    
    /// <summary>
    /// Runs one of three modes per frame: fling, auto-move animation, or, when idle with no touch
    /// held, snapping to the nearest button.
    /// </summary>
    void UpdateScroll()
    {
        if (_scrollInfo._nowMoving)
        {
            MoveScroll(_scrollInfo._currentSpeed * Time.deltaTime, 0.0f);

            // Valid panel x lies between -GetButtonXPosInPanel(_endLevelIdx) and 0.
            if (_scrollRectRT.anchoredPosition3D.x > 0.0f
                || _scrollRectRT.anchoredPosition3D.x < -GetButtonXPosInPanel(_endLevelIdx))
            {
                if (!_scrollLimitMoveInfo._isChanging)
                {
                    // The first out-of-bounds frame only starts the braking animation; later
                    // frames copy its eased value into the speed, and the fling stops when it
                    // finishes.
                    MyUtil.InitValueWithTimeRatio(ref _scrollLimitMoveInfo, _scrollInfo._currentSpeed, 0,
                        0.1f, 0, 0,0);
                }
                else
                {
                    MyUtil.UpdateValueWithTimeRatio(ref _scrollLimitMoveInfo, Time.deltaTime, true);

                    _scrollInfo._currentSpeed = _scrollLimitMoveInfo._currentV;

                    if (!_scrollLimitMoveInfo._isChanging)
                    {
                        _scrollInfo.Init();
                    }
                }
            }
            else
            {
                // Friction step for this frame. If the remaining speed is smaller than the step,
                // the fling stops instead of reversing direction.
                float delta = _scrollInfo._friction * MyUtil.GetNomalizeV(_scrollInfo._currentSpeed) * Time.deltaTime;

                if (Mathf.Abs(_scrollInfo._currentSpeed) < Mathf.Abs(delta))
                {
                    _scrollInfo.Init();
                }
                else
                {
                    _scrollInfo._currentSpeed -= delta;
                }
            }
        }
        else
        {
            if (_scrollAutoMoveInfo._isChanging)
            {
                MyUtil.UpdateValueWithTimeRatio(ref _scrollAutoMoveInfo, Time.deltaTime, true);

                // MoveScroll takes a delta, so the animated absolute x minus the current x becomes
                // this frame's step; this keeps SwapButton in step with the animation.
                MoveScroll(_scrollAutoMoveInfo._currentV - _scrollRectRT.anchoredPosition3D.x, 0.0f);

                if (!_scrollAutoMoveInfo._isChanging)
                {
                    _scrollInfo.Init();
                }
            }
            else if(_touchInfo._touchID == -1)
            {
                float delta = _buttonW + _buttonWGap;
                // For example, with a step of 200 and x of -530, the remainder is 130; that is
                // over half a step, so the strip snaps to level 3 (x -600). At x -450 the
                // remainder is 50, so it snaps to level 2.
                float subtract = Mathf.Abs(_scrollRectRT.anchoredPosition3D.x % delta);
                if(subtract > 0.05f && (subtract < delta - 0.05f // a remainder of nearly a whole step is a snapped position (float error)
                    || _scrollRectRT.anchoredPosition3D.x > 0.0f || _scrollRectRT.anchoredPosition3D.x < -GetButtonXPosInPanel(_endLevelIdx))) 
                {
                    float x = _scrollRectRT.anchoredPosition3D.x;
                    // The fling is stopped here, so GetFocusedLevel returns the truncated index
                    // rather than -1.
                    int index = GetFocusedLevel();

                    // Negative only when x is at least one full step past 0.
                    if (index < 0)
                    {
                        GoButtonPos(0);
                    }
                    else if (index >= _endLevelIdx)
                    {
                        GoButtonPos(_endLevelIdx);
                    }
                    else if(subtract < (delta * 0.5f) || x > 0.0f)
                    {
                        GoButtonPos(index, 0.1f);
                    }
                    else
                    {
                        GoButtonPos(index + 1, 0.1f);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Real touches are polled all at once; the mouse is only read when there are none, and both
    /// are converted into the same struct, scaled into panel units.
    /// </summary>
    void AnalysisInput()
    {
        MyUtil.ConvertTouchInfo curTouch = new MyUtil.ConvertTouchInfo();

        if (Input.touchCount > 0)
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch rawTouch = Input.GetTouch(i);

                curTouch._touchID = rawTouch.fingerId;
                curTouch._phase = rawTouch.phase;
                curTouch._deltaTime = rawTouch.deltaTime;
                curTouch._position = rawTouch.position * _screenWRatio;

                UpdateTouch(curTouch);
            }
        }
        else
        {
            if (Input.GetMouseButtonDown(0))
            {
                curTouch._touchID = 0;
                curTouch._phase = TouchPhase.Began;
                curTouch._position = Input.mousePosition * _screenWRatio;
                curTouch._deltaTime = Time.deltaTime;

                UpdateTouch(curTouch);
            }
            else if (Input.GetMouseButton(0))
            {
                curTouch._touchID = 0;
                curTouch._phase = TouchPhase.Moved;
                curTouch._position = Input.mousePosition * _screenWRatio;
                // A held mouse that has not moved is reported as Stationary, which restarts fling
                // speed sampling in UpdateTouch.
                if (_touchInfo._beforeX == curTouch._position.x && _touchInfo._beforeY == curTouch._position.y)
                {
                    curTouch._phase = TouchPhase.Stationary;
                }

                curTouch._deltaTime = Time.deltaTime;

                UpdateTouch(curTouch);
            }

            // A separate if, so a release in the same frame is still handled after the down or
            // hold branch.
            if (Input.GetMouseButtonUp(0))
            {
                curTouch._touchID = 0;
                curTouch._phase = TouchPhase.Ended;
                curTouch._position = Input.mousePosition * _screenWRatio;
                curTouch._deltaTime = Time.deltaTime;

                UpdateTouch(curTouch);
            }
        }
    }
    
    /// <summary>
    /// Tracks one pointer: the first Began inside the touch area. Other IDs are ignored, and an
    /// open popup drops tracking entirely.
    /// </summary>
    void UpdateTouch(MyUtil.ConvertTouchInfo convertedTouchInfo)
    {
        if (MainMenuMgr.instance.GetActivePopup())
        {
            _touchInfo.Init();
            return;
        }

        if (_touchInfo._currentTouchCount == 0
            && convertedTouchInfo._phase == TouchPhase.Began
            && RectTransformUtility.RectangleContainsScreenPoint(_touchAreaRT, convertedTouchInfo._position / _screenWRatio, MainMenuMgr.instance._uiCamera))
        {
            _touchInfo._currentTouchCount = 1;
            _touchInfo._touchID = convertedTouchInfo._touchID;
        }

        if (_touchInfo._currentTouchCount > 0 && _touchInfo._touchID == convertedTouchInfo._touchID)
        {
            switch (convertedTouchInfo._phase)
            {
                // A new touch stops any fling, braking or snap animation, so the strip holds still
                // under the finger.
                case TouchPhase.Began:
                    _scrollMoveTouch = false;
                    _scrollInfo.Init();
                    _scrollAutoMoveInfo._isChanging = false;
                    _scrollLimitMoveInfo._isChanging = false;
                    _touchInfo._startX = convertedTouchInfo._position.x;
                    _touchInfo._startY = convertedTouchInfo._position.y;
                    _touchInfo._beforeX = convertedTouchInfo._position.x;
                    _touchInfo._beforeY = convertedTouchInfo._position.y;
                    _touchInfo._speedFlag = true;
                    _touchInfo._speedStartPoint = convertedTouchInfo._position;
                    _touchInfo._speedStartTime = Time.realtimeSinceStartup;
                    _touchInfo._speedEndTime = _touchInfo._speedStartTime;
                    _touchInfo._speedBeforePoint = convertedTouchInfo._position;
                    MainMenuMgr.instance.SetActiveGPGSButton(false);
                    break;

                case TouchPhase.Moved:
                    // There is a 5-unit dead zone from the current speed start point; taps inside
                    // it never move the strip or set _scrollMoveTouch.
                    if(Mathf.Abs(convertedTouchInfo._position.x - _touchInfo._speedStartPoint.x) > 5.0f)
                    {
                        _scrollMoveTouch = true;
                        _touchInfo._deltaTime = convertedTouchInfo._deltaTime;

                        MoveScroll(convertedTouchInfo._position.x - _touchInfo._beforeX,
                            convertedTouchInfo._position.y - _touchInfo._beforeY);

                        _touchInfo._beforeX = convertedTouchInfo._position.x;
                        _touchInfo._beforeY = convertedTouchInfo._position.y;

                        // The fling sample window starts at Began or on the first move after a
                        // pause, and its end point advances with each move.
                        if (_touchInfo._speedFlag)
                        {
                            _touchInfo._speedBeforePoint = convertedTouchInfo._position;
                            _touchInfo._speedEndTime = Time.realtimeSinceStartup;
                        }
                        else
                        {
                            _touchInfo._speedFlag = true;
                            _touchInfo._speedStartPoint = convertedTouchInfo._position;
                            _touchInfo._speedStartTime = Time.realtimeSinceStartup;
                            _touchInfo._speedBeforePoint = convertedTouchInfo._position;
                        }
                    }
                    break;

                case TouchPhase.Stationary:
                    _touchInfo._beforeX = convertedTouchInfo._position.x;
                    _touchInfo._beforeY = convertedTouchInfo._position.y;
                    _touchInfo._deltaTime = convertedTouchInfo._deltaTime;
                    // A pause ends the sample window, so the fling speed reflects only the
                    // movement since the last pause.
                    _touchInfo._speedFlag = false;
                    break;

                case TouchPhase.Ended:
                    // Speed is sampled distance over sampled time, which must be nonzero. For
                    // example, 300 units in 0.15 s gives 2000 units per second, which friction
                    // stops in about one second. Speeds of 0.1 or less start no fling.
                    if (_touchInfo._speedFlag && _touchInfo._speedEndTime - _touchInfo._speedStartTime != 0.0f)
                    {
                        float speed = (_touchInfo._speedBeforePoint.x - _touchInfo._speedStartPoint.x)
                            / (_touchInfo._speedEndTime - _touchInfo._speedStartTime);

                        if (Mathf.Abs(speed) > 0.1f)
                        {
                            _scrollInfo._currentSpeed = speed;
                            _scrollInfo._nowMoving = true;
                        }
                    }
                    _scrollMoveTouch = false;
                    _touchInfo.Init();
                    break;

                // A cancelled touch also stops any fling, unlike Ended, which may start one.
                case TouchPhase.Canceled:
                    _scrollMoveTouch = false;
                    _scrollInfo.Init();
                    _touchInfo.Init();
                    break;
            }
        }
    }
    
    /// <summary>
    /// True during a fling, a snap animation, or a drag past the dead zone; edge braking happens
    /// only during a fling.
    /// </summary>
    public bool NowScrollMoving()
    {
        if(_scrollInfo._nowMoving || _scrollAutoMoveInfo._isChanging || _scrollMoveTouch)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns -1 during a fling; otherwise it returns the panel offset divided by the step,
    /// truncated toward zero.
    /// </summary>
    public int GetFocusedLevel()
    {
        if(!_scrollInfo._nowMoving)
        {
            return (int)((_scrollRectRT.anchoredPosition3D.x * -1.0f) / (_buttonW + _buttonWGap));
        }

        return -1;
    }

    /// <summary>
    /// UpdateScroll checks the auto-move animation before idle snapping, so this 0.3 s move runs to
    /// completion undisturbed.
    /// </summary>
    public void SetFocuseLevel(int level)
    {
        GoButtonPos(level, 0.3f);
    }

    public RectTransform GetRectTr()
    {
        return _scrollRectRT;
    }
}
