/*
 * Animates a bow-and-arrow icon over the on-screen joystick so that pulling the stick looks like
 * drawing a bow. Each frame while the joystick UI is on, it moves the icon group onto the joystick
 * base and places the arrow at the stick's offset. The bow and arrow are turned to point away from
 * the pull, and once the pull is long enough the strings are angled toward the arrow. Showing and
 * hiding follow CnInputManager's draw state through an alpha fade that SetBowAlpha applies to all
 * five images at once. SyncScale keeps the stick's travel range and the icon scale tied to the
 * configured joystick scale.
 */
using CnControls;
using UnityEngine;
using UnityEngine.UI;

public class ArrowJoystickCtrl : MonoBehaviour
{
	public GameObject _joysticPanel;
	public GameObject _joystickBase;
	public GameObject _joystick;

	SimpleJoystick _simplejoystickCtrl;


	RectTransform _josytickPanelRT;
	RectTransform _joytickBaseRT;
	RectTransform _joystickRT;

	public GameObject _arrowJoystick;
	public GameObject _bowLeft;
	public GameObject _bowLineLeft;
	public GameObject _bowRight;
    public GameObject _bowLineRight;
	public GameObject _arrow;

	RectTransform _arrowJoystickRT;
	RectTransform _bowLeftRT;
	RectTransform _bowLineLeftRT;
	RectTransform _bowRightRT;
    RectTransform _bowLineRightRT;
	RectTransform _arrowRT;

	Image _bowLeftImg;
	Image _bowRightImg;
	Image _arrowImg;
    Image _bowLineLeftImg;
    Image _bowLineRightImg;

	/// <summary>
	/// The left bow image's alpha as set up in the scene; it is the fade-in target whenever the bow
	/// is shown.
	/// </summary>
	float _firstAlpha;
	bool _bowVisible;

    /// <summary>
    /// Unscaled stick travel, overwritten in Awake with the SimpleJoystick's own range so that
    /// SyncScale can scale from it.
    /// </summary>
    float _baseMovementRange = 50.0f;
    float _movementRange;


    //前回の弓矢　矢軸移動中心からの移動角度,移動長さ
    float _beforeLenth;
    /// <summary>
    /// Last length and angle applied, so rotations are rebuilt only when the pull changes.
    /// </summary>
    float _beforeAngle;

    MyUtil.ChangeValueWithSpeedInfo _alphaEffect;



    // Use this for initialization
    void Awake () {
		_josytickPanelRT = _joysticPanel.GetComponent<RectTransform> ();
		_joytickBaseRT = _joystickBase.GetComponent<RectTransform> ();
		_joystickRT = _joystick.GetComponent<RectTransform> ();

		_bowLeftImg = _bowLeft.GetComponent<Image> ();
		_bowRightImg = _bowRight.GetComponent<Image> ();
		_arrowImg = _arrow.GetComponent<Image> ();
        _bowLineLeftImg = _bowLineLeft.GetComponent<Image>();
        _bowLineRightImg = _bowLineRight.GetComponent<Image>();
        _firstAlpha = _bowLeftImg.color.a;

		_simplejoystickCtrl = _joysticPanel.GetComponent<SimpleJoystick> ();

		_arrowJoystickRT = _arrowJoystick.GetComponent<RectTransform> ();
		_bowLeftRT = _bowLeft.GetComponent<RectTransform> ();
        _bowLineLeftRT = _bowLineLeft.GetComponent<RectTransform> ();
		_bowRightRT = _bowRight.GetComponent<RectTransform> ();
        _bowLineRightRT = _bowLineRight.GetComponent<RectTransform> ();
		_arrowRT = _arrow.GetComponent<RectTransform> ();

		_beforeLenth = 0;
		_beforeAngle = 0;

        _alphaEffect._isChanging = false;

        _bowVisible = false;

        // Must be read before SyncScale, which overwrites MovementRange with a scaled value;
        // reading it afterwards would compound the scale.
        _baseMovementRange = _simplejoystickCtrl.MovementRange;

        SyncScale();
    }

    // Use this for initialization
    void Start () {
		
	}

	// Update is called once per frame
	void Update () {
        if (CnInputManager.isJoystickUIOn)
        {
            UpdateBowAlpha();

            SetBowIconActive(CnInputManager.isJoystickUIOn);


            // A fade starts only when the draw state flips, not on every frame, so a running fade
            // is not restarted.
            if (CnInputManager.GetDrawOn() != _bowVisible)
            {
                if (CnInputManager.GetDrawOn())
                {
                    _bowVisible = true;
                    ChangeBowAlpha(_firstAlpha);
                }
                else
                {
                    _bowVisible = false;
                    ChangeBowAlpha(0.0f);
                }
            }

            // The container follows the joystick base, so the arrow offset below is measured from
            // the base.
            _arrowJoystickRT.anchoredPosition3D = _joytickBaseRT.anchoredPosition3D;

            //ジョイスティック中心 矢軸姿勢 3DposViewPos
            float arrowX = _joystickRT.anchoredPosition3D.x + _josytickPanelRT.rect.width * 0.5f - _arrowJoystickRT.anchoredPosition3D.x;
            float arrowY = _joystickRT.anchoredPosition3D.y + _josytickPanelRT.rect.height * 0.5f - _arrowJoystickRT.anchoredPosition3D.y;

            // The container is scaled by the joystick scale in SyncScale, so the offset is divided
            // by it to keep the arrow under the stick on screen.
            _arrowRT.anchoredPosition3D = new Vector3(arrowX, arrowY, 0.0f) / DataMgr.Instance.GetJoystickScale();


            float arrowLenth = new Vector2(arrowX, arrowY).magnitude;

            // Below this length the pull has no usable direction, so the previous rotations are
            // kept.
            if (arrowLenth > 0.05f)
            {
                float angle = 180.0f - MyUtil.Get2DAngleFromVector(_arrowRT.anchoredPosition3D);

                if (_beforeLenth != arrowLenth || _beforeAngle != angle)
                {
                    _beforeLenth = arrowLenth;
                    _beforeAngle = angle;

                    Quaternion angleQ = Quaternion.Euler(0, 0, angle);
                    _arrowRT.rotation = angleQ;
                    _bowLeftRT.rotation = angleQ;
                    _bowRightRT.rotation = angleQ;

                    // Short pulls keep the strings straight; the threshold grows with the joystick
                    // scale, for example 68·1.5 = 102 at scale 1.5.
                    if (arrowLenth < 68.0f * DataMgr.Instance.GetJoystickScale())
                    {
                        _bowLineLeftRT.localRotation = Quaternion.Euler(0, 0, 0f);
                        _bowLineRightRT.localRotation = Quaternion.Euler(0, 0, 0f);
                    }
                    else
                    {
                        // Each string's direction is taken from its offset from the bow's far
                        // corner, rotated with the bow and then measured against the arrow
                        // position, so the strings point at the pulled arrow.
                        Vector3 lineV = new Vector3(_bowLineLeftRT.anchoredPosition3D.x - _bowLeftRT.rect.width, _bowLineLeftRT.anchoredPosition3D.y - _bowLeftRT.rect.height, 0);
                        lineV = MyUtil.RotateVectorYAngle_2D(lineV, angle);
                        float angleL = 90.0f - MyUtil.Get2DAngleFromVector(lineV, _arrowRT.anchoredPosition3D);
                        Quaternion angleQL = Quaternion.Euler(0, 0, angleL);
                        _bowLineLeftRT.rotation = angleQL;


                        lineV = new Vector3(_bowLineRightRT.anchoredPosition3D.x + _bowRightRT.rect.width, _bowLineRightRT.anchoredPosition3D.y - _bowRightRT.rect.height, 0);
                        lineV = MyUtil.RotateVectorYAngle_2D(lineV, angle);

                        // The right string is measured from the opposite corner and offset by −90
                        // instead of 90, which mirrors the left side.
                        float angleR = -90.0f - MyUtil.Get2DAngleFromVector(lineV, _arrowRT.anchoredPosition3D);

                        Quaternion angleQR = Quaternion.Euler(0, 0, angleR);
                        _bowLineRightRT.rotation = angleQR;
                    }
                }
            }

        }
        else if(gameObject.activeSelf)
        {
            // Hides the icons when the joystick UI is turned off.
            SetBowIconActive(CnInputManager.isJoystickUIOn);
        }


		
	}

    /// <summary>
    /// Stick travel and visuals are scaled by the same factor, so the knob's reach matches the
    /// enlarged graphics.
    /// </summary>
    public void SyncScale()
    {
        Vector3 scale = Vector3.one * DataMgr.Instance.GetJoystickScale();
        _simplejoystickCtrl.MovementRange = _baseMovementRange * DataMgr.Instance.GetJoystickScale();
        _joytickBaseRT.localScale = scale;
        _joystickRT.localScale = scale;
        _arrowJoystickRT.localScale = scale;
    }

	/// <summary>
	/// Acts only on a real change of state. Resetting _bowVisible lets the next Update see the draw
	/// state as new and start a fade.
	/// </summary>
	public void SetBowIconActive(bool active)
	{
		if (_bowLeft.activeSelf != active) 
		{
			_bowVisible = false;

			// Icons that are being switched on start fully transparent, so they fade in rather
			// than pop up.
			if (!_bowLeft.activeSelf) {
				SetBowAlpha (0.0f);
			}

            // The length of 0 cannot match any pull that passes the 0.05 check, so the next Update
            // is sure to rebuild all rotations.
            _beforeAngle = -1.0f;
            _beforeLenth = 0;

			_bowLeft.SetActive (active);
			_bowRight.SetActive (active);
			_arrow.SetActive (active);
			
		}
	}

    public void UpdateBowAlpha()
    {
        if (_bowLeft.activeSelf && _alphaEffect._isChanging)
        {
            // Uses real frame time rather than in-game time, so the fade runs at the same rate
            // whatever the game speed.
            MyUtil.UpdateValueWithSpeed(ref _alphaEffect, Time.deltaTime);


            SetBowAlpha(_alphaEffect._currentV);
        }
    }

    public void ChangeBowAlpha(float alpha)
    {

        if(_bowLeftImg.color.a != alpha)
        {

            // Starts a fade from the current alpha to the target at a rate of 7; equal values
            // start nothing, which leaves any running fade as it is.
            MyUtil.InitValueWithSpeed(ref _alphaEffect, _bowLeftImg.color.a, alpha, 7.0f);
        }

    }

    public void SetBowAlpha(float alpha)
    {


        // The other four images copy the left bow's colour, so they all take on its RGB as well as
        // the new alpha.
        _bowLeftImg.color = new Color(_bowLeftImg.color.r, _bowLeftImg.color.g, _bowLeftImg.color.b, alpha);
        _bowRightImg.color = _bowLeftImg.color;
        _arrowImg.color = _bowLeftImg.color;
        _bowLineLeftImg.color = _bowLeftImg.color;
        _bowLineRightImg.color = _bowLeftImg.color;


    }
}
