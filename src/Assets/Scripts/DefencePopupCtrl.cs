/*
 * Drives the defence-mode start popup: a difficulty selector, a grid of item buttons built from a
 * prefab, an item info popup and a row of equip slots. Awake caches components, builds the item
 * list and then fills slot icons and empty-count shadows from DataMgr, in that order, because the
 * slot loop reads icons from _itemCtrlArr. Clicking a slot switches _state to SelectedSlot and
 * records _currentSelectSlot. After that, item clicks reach NoticeItemClicked, which equips the
 * item, opens a gold purchase popup when its count is zero, or, in Normal state, toggles the info
 * popup. Slots 0 and 1 take only items that are not Use or ChargingUse, and later slots take only
 * those.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Text;

public class DefencePopupCtrl : MonoBehaviour {

    /// <summary>
    /// In Normal, an item click shows its info. In SelectedSlot, a slot is chosen and an item click
    /// tries to equip into it.
    /// </summary>
    public enum DefencePopupItemBGState {Normal, SelectedSlot};

    // 난이도
    public GameObject[] _difficultySelectButtons;
    /// <summary>
    /// One Shadow per difficulty button; only the one matching the saved difficulty is enabled,
    /// which marks the selection.
    /// </summary>
    private Shadow[] _difficultySelectButtonShadowCtrlArr;
    public GameObject _difficultySelectRect;
    private UIMovingCtrl _difficultySelectRectCtrl;
    public GameObject _difficultyInfoPopup;
    private UIMovingCtrl _difficultyInfoPopupCtrl;

    // 아이템리스트
    public GameObject _itemListCenter;
    public GameObject _itemPrefab;
    public GameObject _itemInfoPopupCenter;
    private UIMovingCtrl _itemInfoPopupCenterMovingCtrl;
    public GameObject _itemInfoPopupTextObject;
    private Text _itemInfoPopupText;
    /// <summary>
    /// Scaled size of the first instantiated item, used by GetItemPosition for the grid layout; it
    /// stays zero until CreateItemList runs.
    /// </summary>
    private Vector2 _itemSize;
    /// <summary>
    /// Indexed by item index, the same number DataMgr stores as a slot's content.
    /// </summary>
    private DefencePopupItemCtrl[] _itemCtrlArr;

    // 장착슬롯
    public GameObject[] _itemSlots;
    private UIMovingCtrl[] _itemSlotCtrlArr;
    /// <summary>
    /// Taken from slot 0's image in Awake before any icon is swapped, so it holds the scene's
    /// default sprite for an empty slot.
    /// </summary>
    private Sprite _itemSlotEmptyIconSprite;
    private Image[] _itemSlotIconImageArr;
    public GameObject[] _itemSlotCancelButtons;
    /// <summary>
    /// Shown over a slot whose equipped item has a count of zero or less.
    /// </summary>
    public GameObject[] _itemSlotEmptyCountShadows;

    // 장착슬롯 방향 표시
    public GameObject _selectItemTypeArrowCenter;
    private UIMovingCtrl _selectItemTypeArrowCtrl;

    DefencePopupItemBGState _state;
    /// <summary>
    /// -1 while no slot is selected; meaningful only while _state is SelectedSlot.
    /// </summary>
    private int _currentSelectSlot = -1;

    /// <summary>
    /// Reused by CreateItemInfoString so each call does not allocate a new builder.
    /// </summary>
    StringBuilder _uiTextBuilder = new StringBuilder();

	// Use this for initialization
	void Awake () {

        // 초기화
        // 난이도 : 버튼의 그림자 컴포넌트들
        _difficultySelectButtonShadowCtrlArr = new Shadow[_difficultySelectButtons.Length];
        for (int i = 0; i < _difficultySelectButtonShadowCtrlArr.Length; i++)
        {
            _difficultySelectButtonShadowCtrlArr[i] = _difficultySelectButtons[i].GetComponent<Shadow>();
        }
        _difficultySelectRectCtrl = _difficultySelectRect.GetComponent<UIMovingCtrl>();
        _difficultyInfoPopupCtrl = _difficultyInfoPopup.GetComponent<UIMovingCtrl>();

        // 아이템리스트
        _itemInfoPopupCenterMovingCtrl = _itemInfoPopupCenter.GetComponent<UIMovingCtrl>();
        _itemInfoPopupText = _itemInfoPopupTextObject.GetComponent<Text>();
        _itemInfoPopupText.font = DataMgr.Instance._multiLangMgr.GetFont();

        // 화살표 움직임 컴포넌트 얻음
        _selectItemTypeArrowCtrl = _selectItemTypeArrowCenter.GetComponent<UIMovingCtrl>();

        _itemInfoPopupCenter.SetActive(false);
        _difficultyInfoPopup.SetActive(false);
        _selectItemTypeArrowCenter.SetActive(false);

        // 맨 처음 난이도를 현재 난이도로 맞춤
        _difficultySelectRectCtrl.SetPosition(DataMgr.Instance.GetDefenceDifficulty());
        SyncDifficultyInfo();

        // Must precede the arrow setup below, since GetItemPosition depends on _itemSize, and the
        // slot loop, which reads icons from _itemCtrlArr.
        CreateItemList();
        // Arrow target 0 sits at the height of item 0 (first grid row) and target 1 at item 3
        // (second row). SetSelectItemArrowPosition uses 0 for slots 0–1 and 1 for the rest.
        Vector3 pos = GetItemPosition(0);
        _selectItemTypeArrowCtrl.SetTargetPosition(0,new Vector3(0.0f,pos.y,0.0f));
        pos = GetItemPosition(3);
        _selectItemTypeArrowCtrl.SetTargetPosition(1, new Vector3(0.0f, pos.y, 0.0f));


        _itemSlotCtrlArr = new UIMovingCtrl[_itemSlots.Length];
        _itemSlotIconImageArr = new Image[_itemSlots.Length];

        for( int i = 0; i < _itemSlots.Length; i++)
        {
            _itemSlotCtrlArr[i] = _itemSlots[i].GetComponent<UIMovingCtrl>();
            _itemSlotIconImageArr[i] = _itemSlots[i].GetComponent<Image>();

            // Read once, from the first slot only.
            if (i == 0)
            {
                _itemSlotEmptyIconSprite    = _itemSlotIconImageArr[i].sprite;
            }

            // 장착시킨 아이템이 없으면 빈슬롯으로 변경
            if (DataMgr.Instance.GetItemSlotInfo(i) == -1)
            {
                // A slot value of -1 means nothing is equipped there.
                _itemSlotIconImageArr[i].sprite = _itemSlotEmptyIconSprite;
                _itemSlotEmptyCountShadows[i].SetActive(false);
            }
            // 슬롯에 아이템 있으면 해당 아이콘으로 변경
            else
            {                
                // The stored slot value is used directly as an index into _itemCtrlArr, so it must
                // be below the item type count.
                _itemSlotIconImageArr[i].sprite             = _itemCtrlArr[DataMgr.Instance.GetItemSlotInfo(i)].GetIconSprite();
                // 아이템 남은 개수 없으면
                if (PluginMgr.Instance.GetItemCountSum(DataMgr.Instance.GetItemSlotInfo(i)) <= 0 )
                {
                    _itemSlotEmptyCountShadows[i].SetActive(true);
                }
                else
                {
                    _itemSlotEmptyCountShadows[i].SetActive(false);
                }
            }

            _itemSlotCancelButtons[i].SetActive(false);
        }
    }

    // Use this for initialization
    void Start () {
    }

    void Update () {
    }
	
    /// <summary>
    /// Re-applies saved state when the popup is shown again: difficulty snaps without animation,
    /// then item counts and slot shadows are refreshed.
    /// </summary>
    public void Reflesh()
    {
        SyncDifficultyInfo(true);

        RefleshItemCount();

        RefleshItemSlotEmptyShadowState();
    }

    /// <summary>
    /// Same shadow rule as in Awake, without touching the slot icons.
    /// </summary>
    public void RefleshItemSlotEmptyShadowState()
    {
        for (int i = 0; i < _itemSlots.Length; i++)
        {
            // 장착시킨 아이템이 없으면 빈그림자 Active False
            if (DataMgr.Instance.GetItemSlotInfo(i) == -1)
            {
                _itemSlotEmptyCountShadows[i].SetActive(false);
            }
            // 슬롯에 아이템 있으면 빈수량이면 그림자 Active
            else
            {
                // 아이템 남은 개수 없으면
                if (PluginMgr.Instance.GetItemCountSum(DataMgr.Instance.GetItemSlotInfo(i)) <= 0)
                {
                    _itemSlotEmptyCountShadows[i].SetActive(true);
                }
                else
                {
                    _itemSlotEmptyCountShadows[i].SetActive(false);
                }
            }
        }
    }

    public void RefleshItemCount()
    {
        // 카운트 숫자를 갱신
        for (int i = 0; i < _itemCtrlArr.Length; i++)
        {
            _itemCtrlArr[i].RefleshCountNumber();
        }
    }

    /// <summary>
    /// Creates one prefab instance per item type under _itemListCenter and subscribes
    /// NoticeItemClicked to each. Each item is placed at its grid cell, and info popup target i is
    /// set to the same point so StartMove(i) can carry the popup to item i.
    /// </summary>
    private void CreateItemList()
    {
        int count                   = DataMgr.Instance.GetItemTypeCount();
        _itemCtrlArr                = new DefencePopupItemCtrl[count];
        for (int i = 0; i < count; i++)
        {
            GameObject temp         = GameObject.Instantiate(_itemPrefab, _itemListCenter.transform);
            // Only the first item is measured; every item is laid out with that size.
            if (i == 0)
            {
                RectTransform rt    = temp.GetComponent<RectTransform>();
                _itemSize           = new Vector2(rt.rect.width * rt.localScale.x, rt.rect.height * rt.localScale.y);
            }
            _itemCtrlArr[i]         = temp.GetComponent<DefencePopupItemCtrl>();
            _itemCtrlArr[i].AddNoticeClickedItem(new DefencePopupItemCtrl.NoticeClickedItem(NoticeItemClicked));
            _itemCtrlArr[i].Reset(i);


            _itemCtrlArr[i].SetPosition(GetItemPosition(i));
            _itemInfoPopupCenterMovingCtrl.SetTargetPosition(i, GetItemPosition(i));
        }
    }

    /// <summary>
    /// Formats the item's text with value1, adding value2 as a second argument only when value2 is
    /// nonzero. The text's own placeholders decide what appears.
    /// </summary>
    public string CreateItemInfoString(int itemIdx)
    {
        // Clears what the previous call left in the shared builder.
        _uiTextBuilder.Remove(0, _uiTextBuilder.Length);
        if (DataMgr.Instance.GetItemInfoValue2(itemIdx) != 0)            
        {                
            _uiTextBuilder.AppendFormat(DataMgr.Instance.GetItemInfoText(itemIdx), DataMgr.Instance.GetItemInfoValue1(itemIdx), DataMgr.Instance.GetItemInfoValue2(itemIdx));
        }
        else
        {
            _uiTextBuilder.AppendFormat(DataMgr.Instance.GetItemInfoText(itemIdx), DataMgr.Instance.GetItemInfoValue1(itemIdx));
        }
        return _uiTextBuilder.ToString();
    }

    /// <summary>
    /// Lays items out in 3 columns and 2 rows. For example, with _itemSize (100, 80): temp1 =
    /// -(2*0.5*60 + 3*0.5*100) + 50 = -160, and temp2 = 60 + (19 + 80) - 40 = 99. Item 4 (column 1,
    /// row 1) lands at (-160 + 160, 99 - 118) = (0, -19).
    /// </summary>
    public Vector3 GetItemPosition(int idx)
    {
        int x = 3;      // 가로 : 3 고정
        float horizontalOffsetVal = 60.0f;
        float verticalOffsetVal = 38.0f;

        // X of the first column; columns step by width plus 60, so the three sit symmetric around
        // 0.
        float temp1 = -(((float)x - 1.0f) * 0.5f * horizontalOffsetVal + (float)x * 0.5f * _itemSize.x) + _itemSize.x * 0.5f;
        float y = 2.0f;     // 세로 : 2 고정
        float temp2 = 60.0f + ((y - 1.0f) * 0.5f * verticalOffsetVal + y * 0.5f * _itemSize.y) - _itemSize.y * 0.5f;
        // idx%3 picks the column and idx/3 the row; rows go downward by height plus 38.
        Vector2 pos = new Vector2(temp1 + (float)(idx%x) * (_itemSize.x + horizontalOffsetVal)
            , temp2 - (float)(idx/x) * (_itemSize.y + verticalOffsetVal));
        return (Vector3)pos;
    }

    /// <summary>
    /// Moves the marker only when its position differs from the saved difficulty: a snap when
    /// directMove is true, otherwise an animated move.
    /// </summary>
    public void SyncDifficultyInfo(bool directMove = false)
    {
        if (_difficultySelectRectCtrl.GetCurrentPosition() != DataMgr.Instance.GetDefenceDifficulty())
        {
            if (directMove == true)
            {
                _difficultySelectRectCtrl.SetPosition(DataMgr.Instance.GetDefenceDifficulty());
            }
            else
            {
                _difficultySelectRectCtrl.StartMove(DataMgr.Instance.GetDefenceDifficulty());
            }
        }

        // Only the button matching the saved difficulty keeps its shadow enabled.
        for (int i = 0; i < _difficultySelectButtonShadowCtrlArr.Length; i++)
        {                
            if (i == DataMgr.Instance.GetDefenceDifficulty())
            {
                _difficultySelectButtonShadowCtrlArr[i].enabled = true;
            }
            else
            {
                _difficultySelectButtonShadowCtrlArr[i].enabled = false;
            }
        }
    }   
    

    /// <summary>
    /// Single-item refresh that also plays the item's count-added effect.
    /// </summary>
    public void RefleshItemCount(int idx)
    {
        _itemCtrlArr[idx].RefleshCountNumber();
        _itemCtrlArr[idx].CountAddEffect();
    }

    public void NoticeItemClicked(int idx)
    {
        switch (_state)
        {
            case DefencePopupItemBGState.Normal:
                SetActiveItemInfoPopup(idx);
                break;

            case DefencePopupItemBGState.SelectedSlot:                
                // 장착가능하면
                if (PossibleEquip(_currentSelectSlot, idx) == true)
                {
                    // A count of zero or less opens the gold purchase popup for this item instead
                    // of equipping it.
                    int count = PluginMgr.Instance.GetItemCountSum(idx);
                    // 아이템 개수 없으면 사도록
                    if (count <= 0)
                    {
                        MainMenuMgr.instance.OpenCheckGoldUsePopup(GoldBuyItemType.InGameItem, idx);
                    }
                    // 있으면 장착
                    else
                    {
                        EquipSlot(_currentSelectSlot, idx);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Slots 0 and 1 reject Use and ChargingUse items; other slots accept only those. For example,
    /// a ChargingUse item gives false for slot 1 and true for slot 2.
    /// </summary>
    bool PossibleEquip(int slotIdx, int itemIdx)
    {
		// 패시브 슬롯
        if( slotIdx < 2)
        {
            if (DataMgr.Instance.GetItemUseType(itemIdx) == SpecialEffectUseType.Use
                || DataMgr.Instance.GetItemUseType(itemIdx) == SpecialEffectUseType.ChargingUse)
            {
                return false;
            }
            return true;
        }
		// 액티브 슬롯
		else
        {
            if (DataMgr.Instance.GetItemUseType(itemIdx) == SpecialEffectUseType.Use
                || DataMgr.Instance.GetItemUseType(itemIdx) == SpecialEffectUseType.ChargingUse)
            {
                return true;
            }
            return false;
        }
    }

    // 아이템 정보 창을 보여줌
    void SetActiveItemInfoPopup(int idx)
    {
        // 이미 켜져 있으면
        if (_itemInfoPopupCenter.activeSelf == true)
        {
            // 누른 대상이 이전 대상이면 창 닫도록
            if (_itemInfoPopupCenterMovingCtrl.GetCurrentPosition() == idx)
            {                
                // Clicking the item the popup already shows closes it.
                CloseItemInfoPopup();
            }
            // 대상 다르면 위치 옮김
            else
            {
                _itemInfoPopupText.text = CreateItemInfoString(idx);
                // Moves to the index-based target set in CreateItemList.
                _itemInfoPopupCenterMovingCtrl.StartMove(idx);
            }
        }
        // 꺼져있으면
        else
        {
            // 창 내용 설정하고 활성화
            _itemInfoPopupText.text = CreateItemInfoString(idx);

            // 활성화 시키면서 위치 바로 옮김
            _itemInfoPopupCenterMovingCtrl.SetPosition(idx);

            // Starts at scale zero and grows, so the popup opens with a pop-in animation.
            _itemInfoPopupCenterMovingCtrl.SetScale(0);
            _itemInfoPopupCenterMovingCtrl.StartScale(1, 0.0f, 0.03f);
            // Activated last, after text, position and scale are set.
            _itemInfoPopupCenter.SetActive(true);
        }
    }

    void CloseItemInfoPopup()
    {
        // Closes by a shrink animation rather than deactivating the object here.
        _itemInfoPopupCenterMovingCtrl.StartScale(0,0.0f,-0.03f,0.4f,true);
    }        

    /// <summary>
    /// Saves options first so the chosen difficulty persists when the mode starts.
    /// </summary>
    public void OnClickStart()
    {
        DataMgr.Instance.SaveOption();

        MainMenuMgr.instance.StartDefenceMode();
    }

    public void OnClickClose()
    {
        // Saves options on close too, so a changed difficulty is kept without starting.
        DataMgr.Instance.SaveOption();

        MainMenuMgr.instance.CloseDefenceModeStartPopup();
    }

    public void OnClickDifficultyInfo()
    {
        // Toggles the difficulty info popup: it grows in from scale zero when hidden, otherwise it
        // shrinks.
        if (_difficultyInfoPopup.activeSelf == false)
        {
            _difficultyInfoPopupCtrl.SetScale(0);
            _difficultyInfoPopupCtrl.StartScale(1);
            _difficultyInfoPopup.SetActive(true);
        }
        else
        {
            _difficultyInfoPopupCtrl.StartScale(0,0.0f,-0.04f,0.3f,true);
        }
    }

    public void OnClickDifficulty(int idx)
    {
        // Clicking the current difficulty does nothing, so there is no save call or animation.
        if (DataMgr.Instance.GetDefenceDifficulty() != idx)
        {
            DataMgr.Instance.SetDefenceDifficulty(idx);
            SyncDifficultyInfo();
        }
    }

    public void FocusSlot(bool focus, int idx)
    {
        if (focus == true)
        {
            // Focus enlarges the slot and shows its cancel button; unfocus shrinks it and hides
            // the button.
            _itemSlotCtrlArr[idx].StartScale(1);
        }
        else
        {
            _itemSlotCtrlArr[idx].StartScale(0,0.0f, -0.04f, 0.4f);            
        }

        _itemSlotCancelButtons[idx].SetActive(focus);
    }

    public void EquipSlot(int slotIdx, int itemIdx)
    {
        // 슬롯 아이콘 교체
        // 비우는 경우
        if (itemIdx == -1)
        {
            _itemSlotIconImageArr[slotIdx].sprite = _itemSlotEmptyIconSprite;
        }
        // 장착
        else
        {
            // 만일 장착하는 위치를 이미 가진 슬롯이 있으면
            int prevEquipSlotIdx = DataMgr.Instance.GetItemSlotIdxWithItem(itemIdx);
            // Removes the item from any other slot first, so an item is equipped in at most one
            // slot. If that slot is slotIdx itself, the write below overwrites the -1.
            if (prevEquipSlotIdx != -1)
            {
                _itemSlotIconImageArr[prevEquipSlotIdx].sprite  = _itemSlotEmptyIconSprite;
                DataMgr.Instance.SetItemSlotInfo(prevEquipSlotIdx, -1);
            }

            _itemSlotIconImageArr[slotIdx].sprite               = _itemCtrlArr[itemIdx].GetIconSprite();

            // From NoticeItemClicked, slotIdx is the selected slot, so OnClickSlot treats this as
            // a repeat click and leaves selection mode.
            OnClickSlot(slotIdx);
        }

        // Written after the previous slot is cleared; -1 empties the slot.
        DataMgr.Instance.SetItemSlotInfo(slotIdx, itemIdx);

        // 부족 그림자 보여짐 활성화
        RefleshItemSlotEmptyShadowState();
    }



    /// <summary>
    /// Maps slots 0–1 to arrow position 0 and the rest to 1. The first showing snaps; later calls
    /// animate only when the row changes.
    /// </summary>
    private void SetSelectItemArrowPosition(int slotIdx)
    {
        int idx = 0;

        if (slotIdx < 2)
        {
            idx = 0;
        }
        else
        {
            idx = 1;
        }

        // 처음에 비활성화였으면
        if (_selectItemTypeArrowCenter.activeSelf == false)
        {                
            _selectItemTypeArrowCenter.SetActive(true);
            _selectItemTypeArrowCtrl.SetPosition(idx);            
        }
        // 활성화 였으면
        else
        {
            if (idx != _selectItemTypeArrowCtrl.GetCurrentPosition())
            {
                _selectItemTypeArrowCtrl.StartMove(idx);
            }
        }
            
    }

    /// <summary>
    /// With allReset, every item returns to normal size. Otherwise Use/ChargingUse items get focus
    /// activeItem and the rest get the opposite, so true highlights the items that fit slots 2 and
    /// up.
    /// </summary>
    public void SetFocusItems(bool activeItem, bool allReset = false)
    {        
        if (allReset == false)
        {
            for (int i = 0; i < _itemCtrlArr.Length; i++)
            {
                if ( DataMgr.Instance.GetItemUseType(i) == SpecialEffectUseType.Use || DataMgr.Instance.GetItemUseType(i) == SpecialEffectUseType.ChargingUse)
                {
                    _itemCtrlArr[i].SetFocus(activeItem);                
                }
                else
                {
                    _itemCtrlArr[i].SetFocus(!activeItem);
                }
            }
        }
        else
        {
            for (int i = 0; i < _itemCtrlArr.Length; i++)
            {                    
                _itemCtrlArr[i].SetNomalSize();
            }
        }            
    }

    public void OnClickSlot(int idx)
    {
        if (_state == DefencePopupItemBGState.SelectedSlot)
        {
            // 자기 자신 누르면 종료 취급
            if (_currentSelectSlot == idx)
            {                
                // Clicking the selected slot again leaves selection mode: the arrow hides, items
                // reset and the slot shrinks back.
                _state                           = DefencePopupItemBGState.Normal;
                _selectItemTypeArrowCenter.SetActive(false);
                SetFocusItems(true, true);

                // 크게 했던것 원상 복귀
                FocusSlot(false, _currentSelectSlot);

                _currentSelectSlot                  = -1;
            }
            else
            {
                // 아이템 리스트에서 선택된 이미지 제거
                FocusSlot(false, _currentSelectSlot);

                // Switching slots unfocuses the old one, then moves the arrow and item highlights
                // to the new one.
                _currentSelectSlot                  = idx;
                SetSelectItemArrowPosition(_currentSelectSlot);                    
                SetFocusItems(_currentSelectSlot >= 2 ? true : false );

                // 리스트 이미지 선택된거 보여짐                    
                FocusSlot(true, _currentSelectSlot);
            }
        }
        else
        {
            // First selection enters SelectedSlot state.
            _state = DefencePopupItemBGState.SelectedSlot;
            _currentSelectSlot = idx;
            SetSelectItemArrowPosition(_currentSelectSlot);
            SetFocusItems(_currentSelectSlot >= 2 ? true : false);

            // 리스트 이미지 선택된거 보여짐
            FocusSlot(true, _currentSelectSlot);

            // The info popup is closed because item clicks now equip instead of showing info.
            CloseItemInfoPopup();
        }

        // The click sound plays in every branch.
        SoundMgr.Instance.PlayFX( (int)SoundListFX.ButtonClick);
    }

    public void OnClickSlotCancel( int idx)
    {
        // Passing -1 empties the slot and refreshes its shadow.
        EquipSlot(idx, -1);

        SoundMgr.Instance.PlayFX( (int)SoundListFX.ArrowBreak);
    }
}
