/*
 * A lazily created game clock. GetGameTime adds the real time since the last Tick, times the time
 * scale, and leaves out paused spans. SetPause and SetTimeScale Tick first, so time before a
 * change counts at the old setting. GetDeltaTime uses Unity's frame delta instead of this clock.
 */
using UnityEngine;

//----------------------------------------
//  MyTime: the game's clock, with pause and time scale (slow motion)
//----------------------------------------
public class MyTime
{
    static MyTime _instance;

    float _timeScale;
    bool _pause;
    float _gameTime;
    float _lastRealTime;

    public static MyTime Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new MyTime();
                _instance.InitMyTime();
            }
            return _instance;
        }
    }

    public void InitMyTime()
    {
        RestMyTime();
    }

    public void RestMyTime()
    {
        _timeScale = 1.0f;
        _pause = false;
        _gameTime = 0.0f;
        _lastRealTime = Time.realtimeSinceStartup;
    }

    // this frame's delta: nothing while paused; pure ignores the time scale
    public float GetDeltaTime(bool isPure = false)
    {
        if (_pause)
        {
            return 0.0f;
        }
        // When paused, the result is 0 even with isPure set.
        return isPure ? Time.deltaTime : Time.deltaTime * _timeScale;
    }

    public float GetGameTime()
    {
        Tick();
        return _gameTime;
    }

    public void SetPause(bool pause)
    {
        Tick();
        _pause = pause;
    }

    public void SetTimeScale(float scale)
    {
        Tick();
        _timeScale = scale;
    }

    void Tick()
    {
        float now = Time.realtimeSinceStartup;
        if (!_pause)
        {
            // At scale 0.5, two real seconds add one game second.
            _gameTime += (now - _lastRealTime) * _timeScale;
        }
        _lastRealTime = now;
    }
}
