/*
 * Lets the player move the skill buttons between slots, scale them, and pick a hold or touch
 * detail-button type, with DataMgr holding the stored values. Awake caches components and calls
 * SetFirstOpen, which clears the selection and calls SyncButtonSetting to copy the scale, slot
 * positions and detail type from DataMgr into the UI. Moving a button takes two clicks:
 * OnClickSkillButton records which button is picked and switches the guide, then OnClickSlot swaps
 * it with whatever button held the target slot. Slot IDs are two-digit codes that GetSlotReadIdx
 * turns into _skillSlot indices.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillButtonOptionCtrl : MonoBehaviour
{
    private enum GuideState
    {
        None, SkillSelect, SlotSelect,
    };

    /// <summary>
    /// Number of slot centers, and the size of each group of three in _skillSlot, which holds three
    /// such groups.
    /// </summary>
    private const int oneSideSlotCount = 3;
    /// <summary>
    /// Slider range bounds: slider value 0 maps to scale 0.7 and 1 maps to 1.5; the same 0.7 is
    /// also passed as the last StartMove argument in every call here.
    /// </summary>
    private const float buttonScaleMin = 0.7f;
    private const float buttonScaleMax = 1.5f;

    private RectTransform[] _slotCenterRT;
    private RectTransform[] _slotSkillButtonRT;

    public GameObject[] _slotCenter = new GameObject[oneSideSlotCount];
    public GameObject[] _slotSkillButton = new GameObject[6];

    public GameObject _selectCheck;
    private UIMovingCtrl _selectCheckCtrl;

    public GameObject _guideBG;
    private UIMovingCtrl _guideBGCtrl;

    public GameObject _guideTextSkill;
    public GameObject _guideTextSlot;

    public GameObject _guideUnderArrow;
    public GameObject _guideSideArrow;

    public GameObject _scaleNumber;
    private MyNumber _scaleNumberCtrl;

    public GameObject _scaleSlider;
    private Slider _scaleSliderCtrl;

    public GameObject _detaileTypeSelectCheck;
    private UIMovingCtrl _detaileTypeSelectCheckCtrl;

    public GameObject _detaileTypeHoldBG;
    private Animator _detaileTypeHoldBGAni;

    public GameObject _detaileTypeTouchBG;
    private Animator _detaileTypeTouchBGAni;


    /// <summary>
    /// Slot parents for the buttons, read through GetSlotReadIdx, so slot ID 12 reads index 5.
    /// </summary>
    public GameObject[] _skillSlot = new GameObject[oneSideSlotCount * 3];
    /// <summary>
    /// Index of the button picked for moving; -1 means none is picked.
    /// </summary>
    private int _currentSelectSkillIdx;

    private GuideState _guideState = GuideState.SkillSelect;

    private void Awake()
    {
        // Arrays are sized from the fields' actual lengths because the inspector can resize the
        // public arrays away from their initial sizes.
        _slotSkillButtonRT = new RectTransform[_slotSkillButton.Length];
        for (int i = 0; i < _slotSkillButton.Length; ++i)
        {
            _slotSkillButtonRT[i] = _slotSkillButton[i].GetComponent<RectTransform>();
        }

        _slotCenterRT = new RectTransform[_slotCenter.Length];
        for (int i = 0; i < _slotCenter.Length; ++i)
        {
            _slotCenterRT[i] = _slotCenter[i].GetComponent<RectTransform>();
        }


        _selectCheckCtrl = _selectCheck.GetComponent<UIMovingCtrl>();
        _guideBGCtrl = _guideBG.GetComponent<UIMovingCtrl>();
        _scaleNumberCtrl = _scaleNumber.GetComponent<MyNumber>();
        _scaleSliderCtrl = _scaleSlider.GetComponent<Slider>();
        _detaileTypeSelectCheckCtrl = _detaileTypeSelectCheck.GetComponent<UIMovingCtrl>();
        _detaileTypeHoldBGAni = _detaileTypeHoldBG.GetComponent<Animator>();
        _detaileTypeTouchBGAni = _detaileTypeTouchBG.GetComponent<Animator>();

        // Applies the saved settings right away so the panel shows them when first displayed.
        SetFirstOpen();
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }

    public void SetFirstOpen()
    {
        // -1 marks no selection, so the next OnClickSkillButton turns the hidden check marker back
        // on.
        _currentSelectSkillIdx = -1;
        _selectCheck.SetActive(false);
        _guideState = GuideState.SkillSelect;

        SyncButtonSetting();
    }

    private void SyncButtonSetting()
    {
        float scale = DataMgr.Instance.GetSkillButtonScale();
        SetSkillButtonScale(scale);
        SetSkillButtonScaleNumber(scale);

        // Inverse of the mapping in OnClickScaleSlide: a stored scale of 1.0 gives (1.0 - 0.7) /
        // 0.8 = 0.375.
        _scaleSliderCtrl.value = (scale - buttonScaleMin) / (buttonScaleMax - buttonScaleMin);

        // Each button has one stored slot ID and is reparented into that slot.
        for (int i = 0; i < _slotSkillButton.Length; ++i)
        {
            int position = DataMgr.Instance.GetSkillSelectSlot(i);
            SetSkillButtonPosition(i, position);
        }

        // Hold type puts the check at position 0 and selects the hold background, and touch type
        // uses position 1. Each animator's opposite trigger is reset first so a trigger still
        // pending from an earlier call cannot fire after the new one. SetPosition is used here,
        // where OnClickDetaileButtonType uses StartMove.
        if(DataMgr.Instance.GetDetaileButtonHold() == true)
        {
            _detaileTypeSelectCheckCtrl.SetPosition(0);
            _detaileTypeHoldBGAni.ResetTrigger("tNone");
            _detaileTypeHoldBGAni.SetTrigger("tSelected");
            _detaileTypeTouchBGAni.ResetTrigger("tSelected");
            _detaileTypeTouchBGAni.SetTrigger("tNone");
        }
        else
        {
            _detaileTypeSelectCheckCtrl.SetPosition(1);
            _detaileTypeHoldBGAni.ResetTrigger("tSelected");
            _detaileTypeHoldBGAni.SetTrigger("tNone");
            _detaileTypeTouchBGAni.ResetTrigger("tNone");
            _detaileTypeTouchBGAni.SetTrigger("tSelected");
        }
    }

    private void SetGuide(GuideState state)
    {
        // Compared against _guideState, which only SetFirstOpen assigns.
        if (state != _guideState)
        {
            switch (state)
            {
                case GuideState.None:
                    _guideBG.SetActive(false);
                    break;
                case GuideState.SkillSelect:
                    // Moves the guide background back to position 0 only when it is not already
                    // there.
                    if (_guideBGCtrl.GetCurrentPosition() != 0)
                    {
                        _guideBGCtrl.StartMove(0, 0f, 0.1f, buttonScaleMin);
                    }
                    _guideSideArrow.SetActive(false);
                    _guideTextSlot.SetActive(false);
                    _guideUnderArrow.SetActive(true);
                    _guideTextSkill.SetActive(true);
                    break;
                case GuideState.SlotSelect:
                    _guideBGCtrl.StartMove(1, 0f, 0.1f, buttonScaleMin);
                    _guideSideArrow.SetActive(true);
                    _guideTextSlot.SetActive(true);
                    _guideUnderArrow.SetActive(false);
                    _guideTextSkill.SetActive(false);
                    break;
            }
        }
    }

    private void SetSelectCheckPosition(int idx)
    {
        // Avoids restarting the move when the marker already sits at idx.
        if (idx != _selectCheckCtrl.GetCurrentPosition())
        {
            _selectCheckCtrl.StartMove(idx, 0f, 0.1f, buttonScaleMin);
        }
    }

    private int GetSlotReadIdx(int slotID)
    {
        // The tens digit picks a group of three and the ones digit the place in it: 12 gives 2 +
        // 1*3 = 5, and 21 gives 1 + 2*3 = 7. IDs whose digits are 0–2 cover indices 0–8.
        return (slotID % 10) + ((slotID / 10) * 3);
    }

    public void SetSkillButtonScale(float s)
    {
        // Scales only the slot centers; SetSkillButtonPosition keeps the buttons themselves at
        // local scale 1.
        for(int i = 0; i < _slotCenter.Length; ++i)
        {
            _slotCenterRT[i].localScale = Vector3.one*s;
        }
    }
    public void SetSkillButtonScaleNumber(float s)
    {
        // Splits the scale into whole and hundredths parts by truncation, so 1.25 gives 1 and 25.
        int decimalPoint = ((int)(s * 100))%100;
        _scaleNumberCtrl.SetNumber((int)s, decimalPoint);
    }

    public void SetSkillButtonPosition(int skillType, int position)
    {
        // Assigning transform.parent keeps the world transform, so local position and scale are
        // reset afterwards to snap the button onto the slot's origin at unit local scale.
        // skillType indexes _slotSkillButton, while position is a slot ID, not an array index.
        _slotSkillButton[skillType].transform.parent = _skillSlot[GetSlotReadIdx(position)].transform;
        _slotSkillButtonRT[skillType].localPosition = Vector3.zero;
        _slotSkillButtonRT[skillType].localScale = Vector3.one;
    }

    private void MoveBeforeSkilButton(int slotID, int newSkillBeforeSlotID)
    {
        // Finds the first button stored in slotID and moves it, both in the data and on screen, to
        // newSkillBeforeSlotID; if no button is there, nothing changes.
        for (int i = 0; i < _slotSkillButton.Length; ++i)
        {
            if(DataMgr.Instance.GetSkillSelectSlot(i) == slotID)
            {
                DataMgr.Instance.SetSkillSelectSlot(i, newSkillBeforeSlotID);
                SetSkillButtonPosition(i, newSkillBeforeSlotID);
                break;
            }
        }
    }
    public void OnClickScaleSlide()
    {
        float value = _scaleSliderCtrl.value;
        // Maps slider 0–1 onto 0.7–1.5, so 0.5 gives 0.7 + 0.8*0.5 = 1.1.
        value = buttonScaleMin + ((buttonScaleMax - buttonScaleMin)*value);
        
        DataMgr.Instance.SetSkillButtonScale(value);
        SetSkillButtonScale(value);
        SetSkillButtonScaleNumber(value);
    }

    public void OnClickSkillButton(int idx)
    {
        // Only the first pick after SetFirstOpen turns the check marker on; later picks just move
        // it. idx also serves as the marker position.
        if (_currentSelectSkillIdx == -1)
        {
            _selectCheck.SetActive(true);
        }
        _currentSelectSkillIdx = idx;
        SetSelectCheckPosition(_currentSelectSkillIdx);
        SetGuide(GuideState.SlotSelect);
    }

    public void OnClickSlot(int idx)
    {
        if (_currentSelectSkillIdx != -1)
        {
            // Must run before the selected button's slot is overwritten, because the displaced
            // button goes to the selected button's old slot, which makes this a swap. If it ran
            // afterwards, the search could find the selected button itself. If the selected button
            // already sits in idx, it finds itself and is set to the same slot.
            MoveBeforeSkilButton(idx, DataMgr.Instance.GetSkillSelectSlot(_currentSelectSkillIdx));
            DataMgr.Instance.SetSkillSelectSlot(_currentSelectSkillIdx, idx);

            SetSkillButtonPosition(_currentSelectSkillIdx, idx);
            // The selection index is kept, so another slot click moves the same button again
            // without picking it anew.
            SetGuide(GuideState.None);
        }
    }

    public void OnClickDefault()
    {
        // Clears the stored options, then redraws the whole panel from them.
        DataMgr.Instance.ResetSkillButtonOption();
        SyncButtonSetting();
    }

    public void OnClickDetaileButtonType(int type)  //type 0 - 홀드타입 , type 1 - 터치 타입
    {
        // Any type other than 0 is treated as touch.
        if(type == 0)
        {
            DataMgr.Instance.SetDetaileButtonHold(true);
            _detaileTypeSelectCheckCtrl.StartMove(0, 0f, 0.1f, buttonScaleMin);
            _detaileTypeHoldBGAni.ResetTrigger("tNone");
            _detaileTypeHoldBGAni.SetTrigger("tSelected");
            _detaileTypeTouchBGAni.ResetTrigger("tSelected");
            _detaileTypeTouchBGAni.SetTrigger("tNone");
        }
        else
        {
            DataMgr.Instance.SetDetaileButtonHold(false);
            _detaileTypeSelectCheckCtrl.StartMove(1, 0f, 0.1f, buttonScaleMin);
            _detaileTypeHoldBGAni.ResetTrigger("tSelected");
            _detaileTypeHoldBGAni.SetTrigger("tNone");
            _detaileTypeTouchBGAni.ResetTrigger("tNone");
            _detaileTypeTouchBGAni.SetTrigger("tSelected");
        }
        // Saves the option data through PluginMgr once the setting has changed.
        PluginMgr.Instance.SaveNPCloudData(PluginMgr.SaveCloudType.Option);
    }
}
