/*
 * Checks the geometry and value-change helpers in MyUtil and the game clock in MyTime. Test
 * parallelization is turned off for the whole assembly because the tests drive shared static
 * state: Engine's world and frames, and the manager singletons that the host resets.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The rules that aiming, hits and animations rest on.
public class CoreTests
{
    [Fact]
    public void LinesCrossAndMeetOnTheGround()
    {
        // The segment runs along z at height 1 from -5 to 5. The first ground segment crosses it
        // at z=0, but the second lies at z=6, past its end, so there is no cross.
        Vector3 start = new Vector3(0, 1, -5), end = new Vector3(0, 1, 5);
        Assert.True(MyUtil.GetCross(new Vector3(-1, 0, 0), new Vector3(1, 0, 0), start, end));
        Assert.False(MyUtil.GetCross(new Vector3(-1, 0, 6), new Vector3(1, 0, 6), start, end));
        // The lines meet even though x only spans 3 to 4, so they count as unbounded. The result
        // takes its height from start and end: x=0 at z=2 gives (0,1,2).
        Vector3 hit = MyUtil.GetIntersection(start, end, new Vector3(3, 0, 2), new Vector3(4, 0, 2));
        Assert.Equal(new Vector3(0, 1, 2), hit);
        // (2,1,3) dropped onto the z-axis line lands at (0,1,3).
        Assert.Equal(new Vector3(0, 1, 3), MyUtil.GetCrossIntersectionPoint(start, end, new Vector3(2, 1, 3)));
        // The points are 0.05 apart in x but 9 apart in y. Within 0.1 they count as arrived only
        // with the last flag true, so that flag leaves the y gap out.
        Assert.True(MyUtil.CheckArrive(new Vector3(0, 9, 0), new Vector3(0.05f, 0, 0), 0.1f, true));
        Assert.False(MyUtil.CheckArrive(new Vector3(0, 9, 0), new Vector3(0.05f, 0, 0), 0.1f, false));
    }

    [Fact]
    public void ValueChangesReachTheirTargets()
    {
        MyUtil.ChangeValueWithTimeRatioInfo info = new MyUtil.ChangeValueWithTimeRatioInfo();
        MyUtil.InitValueWithTimeRatio(ref info, 0.0f, 10.0f, 1.0f, 0.5f);
        MyUtil.UpdateValueWithTimeRatio(ref info, 0.4f);
        Assert.Equal(0.0f, info._currentV);
        MyUtil.UpdateValueWithTimeRatio(ref info, 0.6f);
        Assert.Equal(5.0f, info._currentV, 3);
        // The last update lands exactly on 10 with no tolerance and clears _isChanging.
        MyUtil.UpdateValueWithTimeRatio(ref info, 1.0f);
        Assert.False(info._isChanging);
        Assert.Equal(10.0f, info._currentV);

        // an elastic change overshoots before it settles
        MyUtil.InitValueWithTimeRatio(ref info, 0.0f, 10.0f, 1.0f, 0.0f, 0.1f, 0.7f);
        MyUtil.UpdateValueWithTimeRatio(ref info, 0.7f);
        Assert.Equal(11.0f, info._currentV, 3);

        MyUtil.ChangeValueWithSpeedInfo speed = new MyUtil.ChangeValueWithSpeedInfo();
        // Worked example from 1 toward 0 at speed 7: after 0.1 the value is 1 - 0.7 = 0.3. The
        // next 0.1 would pass 0, so it stops at exactly 0 and ends the change.
        MyUtil.InitValueWithSpeed(ref speed, 1.0f, 0.0f, 7.0f);
        MyUtil.UpdateValueWithSpeed(ref speed, 0.1f);
        Assert.Equal(0.3f, speed._currentV, 3);
        MyUtil.UpdateValueWithSpeed(ref speed, 0.1f);
        Assert.False(speed._isChanging);
        Assert.Equal(0.0f, speed._currentV);
    }

    [Fact]
    public void GameTimeStopsWhenPausedAndSlowsWithTheTimeScale()
    {
        // Engine.Reset and RestMyTime start both clocks at zero, so one second reads 1.0.
        Engine.Reset();
        MyTime.Instance.RestMyTime();
        Engine.RunSeconds(1.0f);
        Assert.Equal(1.0f, MyTime.Instance.GetGameTime(), 1);
        // At half scale the next second adds 0.5, giving 1.5, while GetDeltaTime(true) stays the
        // engine's unscaled delta.
        MyTime.Instance.SetTimeScale(0.5f);
        Assert.Equal(Time.deltaTime * 0.5f, MyTime.Instance.GetDeltaTime(), 5);
        Assert.Equal(Time.deltaTime, MyTime.Instance.GetDeltaTime(true), 5);
        Engine.RunSeconds(1.0f);
        Assert.Equal(1.5f, MyTime.Instance.GetGameTime(), 1);
        // While paused, game time holds at 1.5 and even the unscaled delta is 0.
        MyTime.Instance.SetPause(true);
        Engine.RunSeconds(1.0f);
        Assert.Equal(1.5f, MyTime.Instance.GetGameTime(), 1);
        Assert.Equal(0.0f, MyTime.Instance.GetDeltaTime(true));
    }
}
