using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Recycling list. A pool of _screenButtonMaxCount buttons stands in for _buttonTotalCount
/// positions. The shown positions run from _buttonFirstIdx to _buttonLastIdx, and position p always
/// uses array slot p % _screenButtonMaxCount.
/// </summary>
public class ButtonScrollAreaMgr : MonoBehaviour
{
    public GameObject _buttonPrefab;            //버튼 프리팹

    public bool _centerStart;                   //센터에서 시작할 지, 한쪽 끄트머리에서 시작할지

    public int _upDownGab;                      //버튼과 버튼 영역 사이 위? 아래? 거리

    public int _buttonGab;                      //버튼과 버튼끼리의 거리

    public enum ScrollDirection
    {
        H,
        V
    }
    public ScrollDirection _direction;          //가로로 직진할지 세로로 직진할지

    public int _buttonTotalCount;               //버튼의 최대 갯수

    public GameObject _scrollRect;              //ScrollRect
    private ScrollRect _scrollRectCtrl;         //ScrollRect의 스크립트
    private RectTransform _scrollRectRT;        //ScrollRect의 RectTransform

    public GameObject _contentView;             //content
    private RectTransform _contentViewRT;      //content의 rectransform

    private bool _contentViewSet;           //content의 사이즈를 조정했는지 여부

    private Vector2 _buttonSize;            //버튼 하나의 사이즈

    private int _screenButtonMaxCount;      //화면에 최대 몇개의 버튼이 있을수 있는지

    //제일 중요한 버튼의 정보 저장하는 구조체    : 나중에 버튼에대한 정보가 더 필요해질 수 도있음
    public struct ButtonObjectInfo
    {
        public GameObject button;                   //버튼게임오브젝트
        public RectTransform rt;                    //버튼의 rt             
        public ButtonInScrollArea buttonCtrl;       //버튼에 들어있는 스크립트 중에서 ButtonScrollArea를 상속한 스크립트
    };

    private ButtonObjectInfo[] _buttonObjectInfo;   //여기에 버튼 정보를 담는다.

    private int _buttonFirstIdx;                    //현재 몇번째 버튼이 처음이고
    private int _buttonLastIdx;                     //몇번째 버튼이 최근이냐(0 -> _buttonTotalCount - 1)

    private Vector3 _beforeContentViewPos;          //이전 프레임에 Content가 어디에 있었나
    private Vector3 _contentViewMoveOffset = Vector3.zero;      //Content가 얼마나 이동했나(이전 프레임에 저장한 정보와 비교해서 구함)    

    public enum ButtonPositionInArea
    {
        Up,         //스크린영역 위에 있는버튼
        In,         //스크린 영역 안에 있는 버튼
        Down,       //스크린 영역 아래에 있는 버튼
    }

    void Awake()
    {
        //스크롤 방향에 따라 ScrollRect의 방향을 설정
        _scrollRectCtrl = _scrollRect.GetComponent<ScrollRect>();
        if(_direction == ScrollDirection.H)
        {
            _scrollRectCtrl.horizontal = true;
            _scrollRectCtrl.vertical = false;
        }
        else
        {
            _scrollRectCtrl.horizontal = false;
            _scrollRectCtrl.vertical = true;
        }
        _scrollRectRT = _scrollRect.GetComponent<RectTransform>();   
        _contentViewRT = _contentView.GetComponent<RectTransform>();
        
        //버튼의 사이즈를 구해놓는다.(프리팹을 보고)
        RectTransform rt = _buttonPrefab.GetComponent<RectTransform>();
        _buttonSize = new Vector2(rt.rect.width, rt.rect.height);      

        //스크린에 최대 몇개의 버튼이 있을수 있는가 구한다.
        _screenButtonMaxCount = GetButtonCountInPage() + 2;        
    }

    void Start()
    {

        //만약 스크린에 보여지는 버튼의 최대 갯수보다 버튼의 최대갯수가 작다면 그 갯수만큼만 _screenButtonMaxCount = _buttonTotalCount;
        {
            // The pool never exceeds the total. With a total of 0, no buttons are made and
            // _buttonLastIdx is -1.
            if(_screenButtonMaxCount > _buttonTotalCount)
            {
                _screenButtonMaxCount = _buttonTotalCount;
            }        
        }

        _buttonFirstIdx = 0;
        _buttonLastIdx = _screenButtonMaxCount - 1;


        //버튼의 정보 구하기
        bool newGen = false;                                //새로 만들었는가?
        // If the array already exists, its buttons are reused and only repositioned and reset.
        if(_buttonObjectInfo == null)
        {
            newGen = true;
            _buttonObjectInfo = new ButtonObjectInfo[_screenButtonMaxCount];    //배열 생성
        }
        else
        {
            newGen = false;
        }

        //ContentView 설정
        SetContentVewSize();

        for (int i = 0; i < _screenButtonMaxCount; i++)
        {
            //버튼새로 생성할지 그냥 가져올지 결정
            if (newGen)
            {
                _buttonObjectInfo[i].button = GameObject.Instantiate(_buttonPrefab, _contentView.transform);        //생성                
                _buttonObjectInfo[i].rt = _buttonObjectInfo[i].button.GetComponent<RectTransform>();                //rt 가져오고
                _buttonObjectInfo[i].buttonCtrl = _buttonObjectInfo[i].button.GetComponent<ButtonInScrollArea>(); //스크립트 가져오기
            }

            //위치 조정 및 Reset함수 호출
            _buttonObjectInfo[i].rt.anchoredPosition3D = GetButtonPositionInScrollArea(i);
            _buttonObjectInfo[i].buttonCtrl.Reset(i);
        }

        
        // Baseline for the movement check in Update.
        _beforeContentViewPos = _contentViewRT.anchoredPosition3D; //이전 ContentView 위치 저장
    }

    public void Refresh()
    {
        //Content
        if (_contentViewRT != null)
        {
            //Content가 움직였다는 것을 무조건 들어오게 한다.(구버젼으로 만들어 놓는다)
            for (int i = 0; i < _screenButtonMaxCount; i++)
            {
                // Resets each button at its current position index, so it redraws without moving.
                _buttonObjectInfo[i].buttonCtrl.Reset(_buttonObjectInfo[i].buttonCtrl.GetButtonPositionIdx());
            }
        }
    }

    void Update()
    {
        //ContentView의 사이즈를 조정(미리해놨으면, 실제 버튼 총 개수보다 적으면 실제 버튼개수로 만들어준다.
        SetContentVewSize();

        //Content(Scroll Rect의 Content)가 움직였는지 체크
        //MoveOffset에 이동한 만큼 설정된다.
        {
            CheckContentViewMove();
        }

        //Content가 움직였다면 버튼들의 정보를 업데이트 해야한다.
        UpdateButtonPosition();
    }

    //이 함수는 현재 프레임에 Content(=ContentView)가 이전프레임과 비교했을때 얼마나 움직였나 체크하는 함수
    void CheckContentViewMove()
    {
        // Moves under 1 unit are ignored, and the baseline is left where it was. Slow drags
        // therefore build up until they pass 1 unit.
        _contentViewMoveOffset = _contentViewRT.anchoredPosition3D - _beforeContentViewPos;

        if(_direction == ScrollDirection.H)
        {
            if (Mathf.Abs(_contentViewMoveOffset.x) < 1.0f)
            {
                _contentViewMoveOffset = Vector3.zero;
            }
            else
            {
                _beforeContentViewPos = _contentViewRT.anchoredPosition3D; //이전 ContentView 위치 저장
            }
        }
        else
        {
            if (Mathf.Abs(_contentViewMoveOffset.y) < 1.0f)
            {
                _contentViewMoveOffset = Vector3.zero;
            }
            else
            {
                _beforeContentViewPos = _contentViewRT.anchoredPosition3D; //이전 ContentView 위치 저장
            }
        }
    }

    //ButtonScrollArea에서 버튼 하나가 있는 버튼의 위치를 판단하는 함수
    ButtonPositionInArea GetButtonPosition(int idx)
    {
        if(_direction == ScrollDirection.H)
        {
            //위쪽에 있나?
            {
                // Up means the button's trailing edge has passed the viewport's leading edge
                // (below 0). Down means its leading edge lies beyond the viewport width.
                if (_buttonObjectInfo[idx].rt.anchoredPosition3D.x +
                    _buttonObjectInfo[idx].rt.rect.width * 0.5f +           //버튼의 앞쪽 모서리를 기준으로 얼마나 떨어져 있는지
                    _contentViewRT.rect.width * 0.5f +                      //ContentView의 센터를 기준으로 판단하기 때문에 0.5f 
                    _contentViewRT.anchoredPosition3D.x < 0)                //ContentView의 이동에 따른 버튼의 위치 판단을 정확하게 하기 위해
                {
                    return ButtonPositionInArea.Up;
                }
            }

            //아래쪽에 있나?
            {
                if (_buttonObjectInfo[idx].rt.anchoredPosition3D.x -
                    _buttonObjectInfo[idx].rt.rect.width * 0.5f +           //버튼의 뒤쪽 모서리를 기준으로 얼마나 떨어져 있는지
                    _contentViewRT.rect.width * 0.5f +                      //ContentView의 센터를 기준으로 판단하기 때문에 0.5f 
                    _contentViewRT.anchoredPosition3D.x > _scrollRectRT.rect.width) //ContentView의 이동에 따른 버튼의 위치 판단을 정확하게 하기 위해
                {
                    return ButtonPositionInArea.Down;
                }
            }            
        }
        else
        {
            //위쪽에 있나?
            if (_buttonObjectInfo[idx].rt.anchoredPosition3D.y -
                _buttonObjectInfo[idx].rt.rect.height * 0.5f +  //버튼의 뒤쪽 모서리를 기준으로 얼마나 떨어져 있는지
                _contentViewRT.anchoredPosition3D.y > 0)        //ContentView의 이동에 따른 버튼의 위치 판단을 정확하게 하기 위해
            {
                return ButtonPositionInArea.Up;
            }

            //아래쪽에 있나?
            if (-(_buttonObjectInfo[idx].rt.anchoredPosition3D.y +
                _buttonObjectInfo[idx].rt.rect.height * 0.5f +  //버튼의 뒤쪽 모서리를 기준으로 얼마나 떨어져 있는지
                _contentViewRT.anchoredPosition3D.y) > _scrollRectRT.rect.height)        //ContentView의 이동에 따른 버튼의 위치 판단을 정확하게 하기 위해
            {
                return ButtonPositionInArea.Down;
            }

        }
        
        return ButtonPositionInArea.In;
    }


    //버튼들의 위치 업데이트
    //각각의 버튼마다 스스로가 어떤곳에 위치해있는지 판단하게 해서 알아서 다른위치로 갈지 판단하게 한다.
    void UpdateButtonPosition()
    {
        //만약 움직이지 않으면 그냥 리턴한다.
        if (_contentViewMoveOffset == Vector3.zero)
        {
            return;
        }

        // Content moving left (horizontal) or up (vertical) shows later positions and takes the
        // !moveDown branch.
        bool moveDown = false;     //버튼의 이동방향, moveDown => -, up = => +

        if (_direction == ScrollDirection.H)
        {
            //방향 설정
            if (_contentViewMoveOffset.x != 0)
            {
                if (_contentViewMoveOffset.x < 0)
                {
                    moveDown = false;
                }
                else
                {
                    moveDown = true;
                }
            }
        }
        else
        {
            if (_contentViewMoveOffset.y != 0)
            {
                if (_contentViewMoveOffset.y > 0)
                {
                    moveDown = false;
                }
                else
                {
                    moveDown = true;
                }
            }
        }
                
        //모든 버튼의 위치가 현재 스크린센터로부터 얼마나 떨어져있는지 계산
        for (int i = 0; i < _buttonObjectInfo.Length; i++)
        {
            // Every pooled button gets its distance from the viewport centre on each frame the
            // content moves.
            _buttonObjectInfo[i].buttonCtrl.UpdatePositionFromScreenCenter(GetButtonPositionFromScreenCenter(i));
        }

        //아래 방향에서 벗어났는가?        
        if (!moveDown)
        {
            // Starts at the first shown position. Each button that left the leading edge goes
            // after the last one, so a fast scroll can wrap several buttons in one frame.
            for (int i = _buttonFirstIdx; i < _buttonFirstIdx + _screenButtonMaxCount; i++)     //맨 위에서부터 체크한다.
            {
                // With a pool of 7, position 9 uses slot 2.
                int buttonArrIdx = i % _screenButtonMaxCount;       //실제 버튼 배열의 인덱스(0 ~ _screenButtonMaxCount - 1)
                
                //이미 마지막 버튼을 실행했었다면 체크할 필요없으니깐 브레이크
                if (_buttonLastIdx >= _buttonTotalCount - 1)
                {
                    break;
                }

                if(GetButtonPosition(buttonArrIdx) == ButtonPositionInArea.Up)              //만약 나와있다면 
                {
                    _buttonLastIdx++;
                    _buttonFirstIdx++;
                    // The old first position and the new last one differ by exactly the pool size,
                    // so they share a slot. With a pool of 7, position 2 moves to 9, and both use
                    // slot 2.
                    ChangeButtonPosition(buttonArrIdx, _buttonLastIdx);                     //그 버튼을 가장 아래에 위치할 수 있게 인덱스를 바꿔준다.                        
                }
                else
                {
                    break;      //처음이 벗어나지 않았으면 그 이하로는 벗어나지 않을 확률이 높기때문에 탈출한다.
                }
            }            
        }
        else                //위에서 벗어났는가?      
        {
            // Each wrap lowers _buttonLastIdx by one, so i always names the current last position.
            for (int i = _buttonLastIdx; i >= 0 ; i--)     //맨 마지막쪽에서부터 체크한다.
            {
                int buttonArrIdx = i % _screenButtonMaxCount;       //실제 버튼 배열의 인덱스(0 ~ _screenButtonMaxCount - 1)

                //1보다 작으면 바꿀 필요가 없으니 브레이크
                //버튼 번호가 0일때는 상의할 필요없이 빠져나가면 된다.
                if (_buttonFirstIdx <= 0)
                {
                    break;
                }

                if (GetButtonPosition(buttonArrIdx) == ButtonPositionInArea.Down)              //만약 나와있다면 
                {
                    _buttonLastIdx--;
                    _buttonFirstIdx--;
                    // The old last position and the new first one differ by the pool size, so the
                    // slot stays consistent.
                    ChangeButtonPosition(buttonArrIdx, _buttonFirstIdx);
                }
                else
                {
                    break;      //마지막번쨰가 벗어나지 않았으면 그 이전으로는 벗어나지 않을 확률이 높기때문에 탈출한다.
                }
            }
        }
    }

    public void ChangeButtonPosition(int buttonIdx, int positionIdx)
    {
        // Callers must keep positionIdx % _screenButtonMaxCount == buttonIdx, or later slot
        // lookups reach the wrong button.
        _buttonObjectInfo[buttonIdx].rt.anchoredPosition3D = GetButtonPositionInScrollArea(positionIdx);
        _buttonObjectInfo[buttonIdx].buttonCtrl.Reset(positionIdx);
    }

    //Content뷰 영역 기준으로 버튼의 위치를 계산합니다.
    public Vector3 GetButtonPositionInScrollArea(int idx)
    {
        // Horizontal x is measured from the content centre. With content 1000, _upDownGab 20,
        // button 100, _buttonGab 10 and idx 2, x = -500 + 20 + 50 + 220 = -210.
        if (_direction == ScrollDirection.H)
        {
            // Centre start shifts everything by half the viewport minus half a button, so position
            // 0 begins near the viewport centre.
            if (_centerStart)
            {
                return new Vector3(_scrollRectRT.rect.width * 0.5f - _buttonSize.x * 0.5f - _contentViewRT.rect.width * 0.5f + _upDownGab +
                                        _buttonSize.x * 0.5f + (_buttonSize.x + _buttonGab) * idx, 0.0f);
            }

            return new Vector3(-_contentViewRT.rect.width * 0.5f + _upDownGab +
                                _buttonSize.x * 0.5f + (_buttonSize.x + _buttonGab) * idx, 0.0f);
        }
        else
        {
            if (_centerStart)
            {
                return new Vector3(0.0f, -(_scrollRectRT.rect.height * 0.5f - _buttonSize.y * 0.5f + _upDownGab + _buttonSize.y * 0.5f + (_buttonSize.y + _buttonGab) * idx));
            }

            // Vertical y runs negative downward from the content top.
            return new Vector3(0.0f, -(_upDownGab + _buttonSize.y * 0.5f + (_buttonSize.y + _buttonGab) * idx));
        }        
    }

    //스크린 센터 기준으로의 버튼 위치를 계산합니다.
    public float GetButtonPositionFromScreenCenter(int buttonArrIdx)
    {
        if (_direction == ScrollDirection.H)
        {
            // Gives 0 when the button centre is at the viewport centre.
            float x = _buttonObjectInfo[buttonArrIdx].rt.anchoredPosition3D.x;
            x += _contentViewRT.rect.width * 0.5f;              //ContentView가 센터 기준으로 판단하기 때문
            x += _contentViewRT.anchoredPosition3D.x;
            x -= _scrollRectRT.rect.width * 0.5f;               //ScrollRect가 화면에 보여지는 영역

            return x;
        }
        else
        {
            float y = _buttonObjectInfo[buttonArrIdx].rt.anchoredPosition3D.y;
            y += _contentViewRT.anchoredPosition3D.y;
            y += _scrollRectRT.rect.height * 0.5f;               //ScrollRect가 화면에 보여지는 영역

            return y;
        }
        
    }

    //화면에 보여지는 버튼수 계산하는 함수
    public int GetButtonCountInPage()
    {
        float buttonOffset = 0.0f;  //버튼끼리의 거리
        float displaySize = 0.0f;   //현재 화면 영역 파악
        int count = 0;

        if (_direction == ScrollDirection.H)
        {
            buttonOffset = _buttonSize.x + _buttonGab;
            displaySize = _scrollRectRT.rect.width;
        }
        else
        {
            buttonOffset = _buttonSize.y + _buttonGab;
            displaySize = _scrollRectRT.rect.height;
        }
        
        // A 450 viewport with 100 buttons and a gap of 10 gives 4 + 1 = 5.
        count = (int)(displaySize / buttonOffset) + 1;       //화면안에 잘려진 버튼도 체크할 수 있으므로 +1을 해준다.
        return count;
    }

    //ContentView의 사이즈 조정하는 함수
    public void SetContentVewSize()
    {
        if (!_contentViewSet)
        {
            //버튼끼리의 거리        
            //버튼 틈이 2개니깐 _upDownGab이 0.5f     
            float buttonSizeOffset;
            if (_direction == ScrollDirection.H)
            {
                buttonSizeOffset = _buttonSize.x;
            }
            else
            {
                buttonSizeOffset = _buttonSize.y;
            }

            // Edge gaps, inner gaps and buttons: 20 buttons of 100, gap 10 and _upDownGab 20 give
            // 40 + 190 + 2000 = 2230.
            float allOffset = _upDownGab * 2 +
                                _buttonGab * (_buttonTotalCount - 1) + 
                                buttonSizeOffset * _buttonTotalCount;

            if (_centerStart)
            {
                // Adds a viewport minus one button, so the first and last buttons can both reach
                // the centre.
                allOffset += (_direction == ScrollDirection.H ? _scrollRectRT.rect.width : _scrollRectRT.rect.height) - buttonSizeOffset;
            }

            if (_direction == ScrollDirection.H)
            {
                // The content only grows here; a larger existing size is kept.
                if (_contentViewRT.rect.width < allOffset)       //최대 버튼 개수의 사이즈가 Content의 크기(화면 밖의 포함된 것을 포함한 것)보다 적으면
                {
                    _contentViewRT.sizeDelta = new Vector2(allOffset, _contentViewRT.rect.height);
                }
            }
            else
            {
                if (_contentViewRT.rect.height < allOffset)       //최대 버튼 개수의 사이즈가 Content의 크기(화면 밖의 포함된 것을 포함한 것)보다 적으면
                {
                    _contentViewRT.sizeDelta = new Vector2(_contentViewRT.rect.width, allOffset);
                }
            }
            
            _contentViewSet = true;
        }        
    }

    public void SetButtonTotalCount(int count)
    {
        // The same count does nothing. A new count destroys the pool and runs Start again. Before
        // the first Start only the count changes, and Start picks it up later.
        if(_buttonTotalCount != count)
        {
            _buttonTotalCount = count;
            _contentViewSet = false;

            //buttons already made: make them again for the new count
            if (_buttonObjectInfo != null)
            {
                for (int i = 0; i < _buttonObjectInfo.Length; i++)
                {
                    Destroy(_buttonObjectInfo[i].button);
                }
                _buttonObjectInfo = null;
                // Recomputed at full page size before Start clamps it to the new total.
                _screenButtonMaxCount = GetButtonCountInPage() + 2;
                Start();
            }
        }
        
    }
    
}
