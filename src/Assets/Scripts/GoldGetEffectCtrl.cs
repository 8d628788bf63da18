/*
 * Flies a row of gold icons from a start point to this object, one after another, and tells
 * listeners as icons land. Icons are made from the prefab only when first needed and are reused
 * after that. SetEffect scales the object, caps the icon count, gives each icon a growing delay
 * and starts it. Each icon reports its landing through NoticeFlyEnd, which calls every registered
 * listener.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//----------------------------------------
//  GoldGetEffectCtrl: gold icons fly one after another from a point to the gold counter
//----------------------------------------
public class GoldGetEffectCtrl : MonoBehaviour
{
    public GameObject _flyGoldIconPrefab;
    public int _maxIconCount = 10;
    public float _iconInterval = 0.05f;

    List<FlyGoldIconCtrl> _iconList = new List<FlyGoldIconCtrl>();
    Action _NoticeFlyGoldEvent;

    public void AddNoticeFlyGoldEvent(Action func)
    {
        _NoticeFlyGoldEvent += func;
    }

    /// <summary>
    /// Grows the list up to idx. Each new icon is registered for landing notices and starts hidden.
    /// </summary>
    FlyGoldIconCtrl GetIcon(int idx)
    {
        while (_iconList.Count <= idx)
        {
            FlyGoldIconCtrl icon = Instantiate(_flyGoldIconPrefab, transform).GetComponent<FlyGoldIconCtrl>();
            icon.AddNoticeFlyEnd(NoticeFlyEnd);
            icon.SetActiveObject(false);
            _iconList.Add(icon);
        }
        return _iconList[idx];
    }

    // when the last of the most icons lands
    public float GetFlyGoldIconEndTime()
    {
        // Forces icon 0 to exist. With a 0.05 interval and 10 icons, the last one lands 0.45 s
        // after a single icon's flight time.
        return GetIcon(0).GetFlyEndDelayTime() + (_maxIconCount - 1) * _iconInterval;
    }

    // startOffset: from the counter to where the gold comes from
    public void SetEffect(Vector3 startOffset, int goldCount, int iconCount, float scale)
    {
        // The count is capped at the max and is never below 1: 0 gives 1, and 25 gives 10.
        iconCount = Mathf.Max(1, iconCount < _maxIconCount ? iconCount : _maxIconCount);
        transform.localScale = Vector3.one * scale;
        for (int i = 0; i < iconCount; i++)
        {
            FlyGoldIconCtrl icon = GetIcon(i);
            icon.SetPosition(startOffset);
            icon.SetDelay(i * _iconInterval);
            icon.StartFly();
        }
    }

    void NoticeFlyEnd()
    {
        if (_NoticeFlyGoldEvent != null)
        {
            _NoticeFlyGoldEvent();
        }
    }
}
