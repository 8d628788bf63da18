using System;
using System.IO;
using System.Linq;
using Xunit;

// The start: the example runs the title through to the main menu; its lines press one object each.
public class StartTests
{
    static string Run(params string[] lines)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            Assert.Equal(0, Program.Play(lines));
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    [Fact]
    public void TheStartRunsTheTitleThroughToTheMainMenu()
    {
        GameHost.Restart();
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        Console.SetIn(new StringReader(""));
        int code;
        try
        {
            code = Program.Main(new string[0]);
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Equal(0, code);
        Assert.Contains("== scene scCartoon", output.ToString());
        Assert.Contains("== scene scMainMenu", output.ToString());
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
        UnityEngine.Engine.RunSeconds(6.0f);
        Assert.Contains(UnityEngine.Engine.FindAll<NPCCtrl>(), n => !n._isDead);
    }
}
