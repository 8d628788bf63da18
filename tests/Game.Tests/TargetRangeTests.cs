using System.Linq;
using UnityEngine;
using Xunit;

// Target range: 30 arrows and 40 s; a board hit scores by its ring; the end saves the best and pays.
public class TargetRangeTests
{
    [Fact]
    public void ABoardHitScoresByRingAndTheEndSavesTheBestScore()
    {
        GameHost.StartToMainMenu();
        GameHost.Click("OnClickTargetRangeMode");
        Engine.RunSeconds(3.0f);
        Assert.Equal("scTarget_1", Engine.currentScene);
        InGameMgr range = InGameMgr.instance;
        TargetBoardCtrl board = GameHost.Find<TargetBoardCtrl>();
        // A new round starts with all 30 arrows.
        Assert.Equal(30, range.GetHaveArrowCount());

        ArrowCtrl arrow = LevelContent.Shoot(0, -1)[0];
        Engine.RunFrame();
        // the arrow has flown to the board, 0.3 beside its middle, when the physics engine reports it
        arrow.transform.position = new Vector3(0.3f, arrow.transform.position.y, 9.9f);
        Engine.TriggerEnter(board.gameObject, arrow.GetComponent<Collider>());
        // The expected value comes from the board's own ring lookup at 0.3, so the test holds
        // whatever the ring sizes are.
        Assert.Equal(board.GetScoreWithDistance(0.3f), range.GetModeScore());
        Assert.True(arrow.IsHold());
        // an arrow that passes the board ends at the wall behind
        Engine.TriggerEnter(GameHost.Find<WallCtrl>().gameObject, LevelContent.Shoot(0, -1)[0].GetComponent<Collider>());

        // Gold is read before the round ends, so the assertion below checks only the reward for
        // this round's score.
        int gold = PluginMgr.Instance.GetGoldSum();
        // Forty-five seconds is past the 40-second round, so the round ends here, and that ending
        // saves the best score and pays.
        Engine.RunSeconds(45.0f);
        Assert.Equal(range.GetModeScore(), DataMgr.Instance.GetTargetRangeScore(0));
        Assert.Equal(gold + DataMgr.Instance.GetDefenceReward(range.GetModeScore()), PluginMgr.Instance.GetGoldSum());
    }

    static GameObject Point(Vector3 position)
    {
        GameObject point = new GameObject("Point");
        point.transform.position = position;
        return point;
    }

    [Fact]
    public void TargetsMoveAlongTheirPointsAndCurvesAndRise()
    {
        GameHost.StartToMainMenu();
        TargetCtrl walker = null, flyer = null, stayer = null;
        // The callback is set before the mode starts, so the level builds these targets. The three
        // variables stay null if it never runs.
        SceneTable.levelContent = level =>
        {
            walker = new GameObject("Walker").AddComponent<TargetCtrl>();
            walker.transform.position = new Vector3(-3, 0, 12);
            walker._startUpDownState = TargetCtrl.UpDownState.Rise;
            walker._movingEnable = true;
            walker._movingInfo.pointArr = new[] { Point(new Vector3(-3, 0, 12)), Point(new Vector3(3, 0, 12)) };
            walker._movingInfo.speed = 2.0f;
            walker._movingInfo.repeat = true;
            // a repeating walk of one point goes there and stays
            stayer = new GameObject("Stayer").AddComponent<TargetCtrl>();
            stayer._movingEnable = true;
            stayer._movingInfo.pointArr = new[] { Point(new Vector3(5, 0, 12)) };
            // The stayer starts at the origin, about 13 units from its point. At speed 10 it gets
            // there in roughly 1.3 s, well inside the 3.5 s run.
            stayer._movingInfo.speed = 10.0f;
            stayer._movingInfo.repeat = true;

            flyer = new GameObject("Flyer").AddComponent<TargetCtrl>();
            GameObject curve = Point(new Vector3(0, 0, 15));
            // The curve points are offsets from the curve object at (0,0,15). The end point
            // (4,0,0) therefore lands at (4,0,15).
            curve.AddComponent<MyBezier>()._points = new[] { Vector3.zero, new Vector3(2, 0, 2), new Vector3(4, 0, 0) };
            flyer._curveEnable = true;
            flyer._curveInfo.bezierPointsArr = new[] { curve };
            flyer._curveInfo.moveTimeArr = new[] { 2.0f };
        };
        GameHost.Click("OnClickTargetRangeMode");
        Engine.RunSeconds(2.5f);
        Assert.Contains("tUp", walker._targetRodPivot.GetComponent<Animator>().triggers);
        // After 3.5 s in all, the walker at speed 2 has left its start at x = -3, and the 2-second
        // curve has finished.
        Engine.RunSeconds(1.0f);
        Assert.NotEqual(-3.0f, walker.transform.position.x);
        // the curve's target has flown its Bezier curve to the end in its time
        Assert.Equal(new Vector3(4, 0, 15), flyer.transform.position);
        Assert.Equal(new Vector3(5, 0, 12), stayer.transform.position);
    }
}
