using System;
using System.IO;
using Xunit;

// The start: the example runs the title through to the main menu; its lines press one object each.
public class StartTests
{
    // what the start prints; it exits 0, the game having logged no error
    static string Output(Func<int> start)
    {
        // The console is swapped only for the run and restored in finally, so a failing assert
        // cannot leave later tests writing into this StringWriter.
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            // A nonzero exit fails here, inside the try, so the console is still put back.
            Assert.Equal(0, start());
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    static string Run(params string[] lines)
    {
        return Output(() => Program.Play(lines));
    }

    [Fact]
    public void TheStartRunsTheTitleThroughToTheMainMenu()
    {
        // The game keeps its state in static singletons, so each test restarts it before running.
        GameHost.Restart();
        // Empty input makes Main read end of input at once instead of waiting on a console.
        Console.SetIn(new StringReader(""));
        string output = Output(() => Program.Main(new string[0]));
        Assert.Contains("== scene scCartoon", output);
        Assert.Contains("== scene scMainMenu", output);
    }

    [Fact]
    public void ALinePressesTheObjectItNamesAndADisabledButtonTakesNoClick()
    {
        GameHost.Restart();
        string output = Run("OnTouchScreen", "OnClickBloodEffectClose", "OnClickExitButton",
            "_itemCtrPrefab0: OnClick", "_itemCtrPrefab1: OnClick", "OnClickResultPopupCheckButton", "_dailyRewardPopup: OnClickClose",
            "OpenStoryModeLevelList", "LevelButton0: OnClickButton");
        // today's reward cell pays one day; tomorrow's is not pressable yet
        Assert.Contains("> _itemCtrPrefab1: OnClick (nothing took it)", output);
        // Gold counts from the restart, so 200 is everything these presses paid.
        Assert.Equal(200, PluginMgr.Instance.GetGoldSum());
        // the level is entered and holds its default NPC: it is not cleared by itself
        Assert.Contains("== scene scStage_1", output);
        Assert.Equal(InGameMgr.InGameState.Play, InGameMgr.instance.GetInGameState());
        Assert.Equal(0, DataMgr.Instance.GetStageStarCount(0, -1));
    }

    [Fact]
    public void ADefenceSceneStartedFromTheMenuSendsItsMobs()
    {
        GameHost.StartToMainMenu();
        GameHost.ClearLevels(2);
        Assert.Contains("== scene scDefence_", Run("OnTouchScreen", "OnClickDefenceMode", "OnClickStart"));
        // Six seconds of game time give the scene time to send its first mobs; one live NPC is
        // enough.
        UnityEngine.Engine.RunSeconds(6.0f);
        Assert.Contains(UnityEngine.Engine.FindAll<NPCCtrl>(), n => !n._isDead);
    }
}
