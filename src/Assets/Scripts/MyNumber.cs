/*
 * Shows an integer, with an optional multiplier, on a Text. SetChangeTargetNumber starts a count
 * toward a target. Update waits out any delay, then steps the value with MyUtil's speed-based
 * change and fires the end listeners when the target is reached. SetNumber stops any count at
 * once. Pausing holds the count until the next SetChangeTargetNumber or SetNumber.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

//----------------------------------------
//  MyNumber: shows a number (and a multiplier after it), and counts toward a target
//----------------------------------------
public class MyNumber : MonoBehaviour
{
    public Text _text;

    int _number;
    int _multiply;
    bool _changing;
    bool _pause;
    float _delay;
    MyUtil.ChangeValueWithSpeedInfo _countInfo;
    Action _NoticeNumberChangeEnd;

    public int GetNumber()
    {
        return _number;
    }

    public int GetMultiplyNumber()
    {
        return _multiply;
    }

    public void AddNoticeNumberChangeEnd(Action func)
    {
        _NoticeNumberChangeEnd += func;
    }

    public void SetNumber(int number, int multiply = 0)
    {
        _changing = false;
        _number = number;
        _multiply = multiply;
        Show();
    }

    void Show()
    {
        if (_text != null)
        {
            // A multiplier of 0 is hidden. Number 12 with multiplier 3 shows "12 x3".
            _text.text = _multiply != 0 ? _number + " x" + _multiply : _number.ToString();
        }
    }

    // counts toward the target at a speed (numbers a second), within the max time when one is given
    public void SetChangeTargetNumber(int target, float speed, float maxTime = 0.0f, float delay = 0.0f)
    {
        // A new target set mid-count continues from the in-flight value, so the display does not
        // jump.
        float current = _changing ? _countInfo._currentV : _number;
        speed = Mathf.Abs(speed);
        if (maxTime > 0.0f)
        {
            // maxTime raises the speed when needed. From 0 to 1000 at speed 100 with maxTime 2,
            // the speed becomes 500 and the count ends in 2 s.
            speed = Math.Max(speed, Mathf.Abs(target - current) / maxTime);
        }
        MyUtil.InitValueWithSpeed(ref _countInfo, current, target, speed);
        _delay = delay;
        _pause = false;
        _changing = true;
    }

    public bool ChangingNumber()
    {
        return _changing && !_pause;
    }

    public void PauseChangingNumber()
    {
        _pause = true;
    }

    void Update()
    {
        if (!_changing || _pause)
        {
            return;
        }
        if (_delay > 0.0f)
        {
            // The frame that uses up the delay does not step the value.
            _delay -= Time.deltaTime;
            return;
        }
        MyUtil.UpdateValueWithSpeed(ref _countInfo, Time.deltaTime);
        _changing = _countInfo._isChanging;
        float value = _countInfo._currentV;
        // Rounds toward the start value, so the shown number reaches the target only on the final
        // step: counting up 3.7 shows 3, counting down 3.3 shows 4.
        _number = _countInfo._targetV > value ? (int)Math.Floor(value) : (int)Math.Ceiling(value);
        Show();
        if (!_changing && _NoticeNumberChangeEnd != null)
        {
            _NoticeNumberChangeEnd();
        }
    }
}
