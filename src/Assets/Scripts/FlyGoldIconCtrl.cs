/*
 * Animates one gold icon through three phases driven by UIMovingCtrl callbacks. The icon grows in
 * place after an optional delay, flies from the start offset to position 1, then shrinks and hides
 * itself. The fly-end notice fires when the flight lands, before the shrink. Public methods call
 * Init, so they also work on an object whose Awake has not run yet.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlyGoldIconCtrl : MonoBehaviour
{
    RectTransform _rt;
    Image _imageCtrl;

    UIMovingCtrl _movingCtrl;
    bool isInit = false;

    public delegate void NoticeFlyEnd();

    NoticeFlyEnd _NoticeFlyEnd = null;

    float _delayTime = 0.0f;

    void Awake()
    {
        Init();
    }

    void Start()
    {
    }

    public void Init()
    {
        if (!isInit)
        {
            _movingCtrl = gameObject.GetComponent<UIMovingCtrl>();
            _movingCtrl.AddNoticeMovingEnd(NoticeMovingEnd);
            _movingCtrl.AddNoticeScaleEnd(NoticeScaleEnd);

            _imageCtrl = gameObject.GetComponent<Image>();
            _rt = gameObject.GetComponent<RectTransform>();
            isInit = true;
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    public float GetFlyEndDelayTime()
    {
        Init();
        // Sum of the scale and move phase times, which callers can use as the time until the icon
        // lands.
        return _movingCtrl.GetScaleTime() + _movingCtrl.GetMovingTime();
    }

    public void AddNoticeFlyEnd(NoticeFlyEnd func)
    {
        _NoticeFlyEnd += func;
    }

    public void SetActiveObject(bool active) {
        Init();
        gameObject.SetActive(active);
    }

    public void SetDelay(float time)
    {
        _delayTime = time;
    }

    // startPosOffset : 알까기 코인 현재 위치에서 떨어진 만큼 시작해서 날아옴
    public void SetPosition(Vector3 startPosOffset)
    {
        Init();
        // Target 1 is the zero vector, so the flight always ends at zero offset.
        _movingCtrl.SetTargetPosition(0, startPosOffset);
        _movingCtrl.SetTargetPosition(1, Vector3.zero);
    }
    // 이동시간
    public void SetMovingTime(float time)
    {
    }

    public void NoticeMovingEnd()
    {
        // Only arrival at position 1 starts the shrink and fires the fly-end notice.
        if (_movingCtrl.GetCurrentPosition() == 1)
        {
            _movingCtrl.StartScale(0, 0.0f, 0.03f, 0.3f, false);

            if (_NoticeFlyEnd != null)
            {
                _NoticeFlyEnd();
            }
        }
    }

    public void NoticeScaleEnd()
    {
        // Reaching scale index 1 means the grow phase finished, so the flight starts. Reaching
        // scale 0 after the shrink hides the object.
        if(_movingCtrl.GetCurrentScaleIdx() == 1)
        {
            _movingCtrl.StartMove(1, 0.0f, -0.05f, 0.2f, false);
        }
        else
        {            
            SetActiveObject(false);
        }
    }

    public void StartFly()
    {
        Init();
        // Position and scale are reset to index 0 first, so a reused icon restarts from the offset
        // at zero size.
        _movingCtrl.SetPosition(0);
        _movingCtrl.SetScale(0);
        _movingCtrl.StartScale(1, _delayTime, 0.05f, 0.6f, false);
        SetActiveObject(true);
        _imageCtrl.enabled = true;
    }
}
