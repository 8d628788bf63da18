/*
 * Checks the table loaders in ResourceTableData against the row counts of the tables.json they
 * read, and the rules DataMgr applies to clear records, ranks, experience and skills. Rows parses
 * the json file from the source tree, so the counts follow the data rather than fixed numbers.
 * Each DataMgr test restarts on empty saves and calls InitDataMgr first, so its answers rest on
 * the tables and that test's own calls. The UI component tests build bare game objects and run
 * engine seconds until their changes finish.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;
using Xunit;

// The tables and the rules DataMgr answers from them and from the saves.
public class DataTests
{
    static int Rows(string table)
    {
        // The path climbs five folders from the test output folder to src, so it holds only at
        // that build depth.
        string source = Path.Combine(System.AppContext.BaseDirectory, "../../../../../src/Assets/Resources/Data/tables.json");
        using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(source));
        // Each table is a property of the root whose "rows" array is counted.
        return doc.RootElement.GetProperty(table).GetProperty("rows").GetArrayLength();
    }

    [Fact]
    public void EveryTableLoadsTheRowsItsFileHolds()
    {
        LevelInfoData[] levels = null;
        // The level loader returns its count, which is one fewer than the file's rows.
        Assert.Equal(Rows("s_levelInfo") - 1, ResourceTableData.LoadLevelInfoData(ref levels));
        SInt[] exp = null, settings = null;
        ResourceTableData.LoadLevelExpData(ref exp);
        ResourceTableData.LoadGameSettingData(ref settings);
        Assert.Equal(Rows("s_pcLevelExp"), exp.Length);
        Assert.Equal(Rows("s_gameSetting"), settings.Length);
        Dictionary<int, SoundListData> sounds = null;
        ResourceTableData.LoadSoundListData(ref sounds);
        Assert.Equal(Rows("soundList"), sounds.Count);
        SkillLevelInfo[][] skills = null;
        // Loaded with 5 and reporting success, the first entry holds one item per table row.
        Assert.True(ResourceTableData.LoadSkillInfoData(ref skills, 5));
        Assert.Equal(Rows("s_skillInfo"), skills[0].Length);
        Dictionary<int, DefenceMobPatternInfo> patterns = null;
        ResourceTableData.LoadDefenceModePatternInfo(ref patterns);
        Assert.Equal(Rows("s_defenceMobPattern"), patterns.Count);
        // a pattern's areas end at its first empty one
        Assert.Single(patterns[0].movingAreaList);
        DefenceLevel2BalanceInfo balance = new DefenceLevel2BalanceInfo();
        ResourceTableData.LoadDefenceLevel2Balance(ref balance);
        Assert.Equal(Rows("s_def2b"), balance.dataInfo.Length);
        IAPItem[] products = null;
        ResourceTableData.LoadShotItemInfo(ref products);
        Assert.Equal(Rows("s_SII"), products.Length);
        AbilityInfo[] abilities = null;
        ResourceTableData.LoadAbilityTable(ref abilities);
        // The ability count is a fixed 13, not a row count.
        Assert.Equal(13, abilities.Length);
        Dictionary<int, string> strings = null;
        // The string table is loaded by resource path, and each row gives one key.
        ResourceTableData.LoadStringTable(ref strings, "Data/string_ko");
        Assert.Equal(Rows("string_ko"), strings.Count);
    }

    [Fact]
    public void AClearKeepsTheBetterRecordAndSaysWhatGotBetter()
    {
        GameHost.Restart();
        DataMgr data = DataMgr.Instance;
        data.InitDataMgr();
        // Worked sequence as (arrows, seconds): (5,40) gives New with 1 star; (3,50) has fewer
        // arrows but is slower, so Arrow with 2 stars; (4,20) is faster only, so Time; (2,10) is
        // better at both, so All; (9,90) is better at neither, so NoRecord. The best of each field
        // is kept: 3 stars and 2 arrows.
        Assert.Equal(DataMgr.ClearLevelNewRecordType.New, data.SetClearLevelData(0, 5, 40.0f));
        Assert.Equal(1, data.GetStageStarCount(0, 0));
        Assert.Equal(DataMgr.ClearLevelNewRecordType.Arrow, data.SetClearLevelData(0, 3, 50.0f));
        Assert.Equal(2, data.GetStageStarCount(0, 0));
        Assert.Equal(DataMgr.ClearLevelNewRecordType.Time, data.SetClearLevelData(0, 4, 20.0f));
        Assert.Equal(DataMgr.ClearLevelNewRecordType.All, data.SetClearLevelData(0, 2, 10.0f));
        Assert.Equal(DataMgr.ClearLevelNewRecordType.NoRecord, data.SetClearLevelData(0, 9, 90.0f));
        Assert.Equal(3, data.GetStageStarCount(0, 0));
        Assert.Equal(2, data.GetUseArrow(0, 0));
    }

    [Fact]
    public void RanksFollowTheScoreTablesAndExpCarriesIntoTheNextLevel()
    {
        GameHost.Restart();
        DataMgr data = DataMgr.Instance;
        data.InitDataMgr();
        // The story rank steps up at exactly 3000, and a very large score stops at the last rank.
        Assert.Equal(0, data.GetStoryRank(2999));
        Assert.Equal(1, data.GetStoryRank(3000));
        Assert.Equal(data.GetStoryRankCount() - 1, data.GetStoryRank(100000));
        // The second argument picks the difficulty's table: 1000 at 0 and 800 at 1 both give rank
        // 2.
        Assert.Equal(2, data.GetDefenceRank(1000, 0));
        Assert.Equal(2, data.GetDefenceRank(800, 1));
        // The exp beyond the level step carries over: adding 250 leaves level 1 with 150.
        data.AddExp(250);
        Assert.Equal(1, data.GetPCLevel());
        Assert.Equal(150, data.GetPCExp());
    }

    [Fact]
    public void SkillsOpenAtTheirClearLevelsAndAChoiceOpensOnlyTheChosenOne()
    {
        GameHost.Restart();
        DataMgr data = DataMgr.Instance;
        data.InitDataMgr();
        Assert.False(data.GetSkillEnable(InGameMgr.SkillType.DetailedAngle));
        // Clearing levels 0 to 4 with 3 arrows and calling CheckSkillLevel leaves MultiShot at 0
        // with a choice pending. Choosing it at clear level 4 raises only MultiShot and makes it
        // fire 3.
        for (int i = 0; i <= 4; i++)
        {
            data.SetClearLevelData(i, 3, 20.0f);
        }
        data.CheckSkillLevel();
        Assert.Equal(0, data.GetSkillLevel(InGameMgr.SkillType.MultiShot));
        Assert.True(data.CheckNoSelectSkill());
        data.ChangeSelectSkillInClearLevel((int)InGameMgr.SkillType.MultiShot, 4, true);
        Assert.Equal(1, data.GetSkillLevel(InGameMgr.SkillType.MultiShot));
        Assert.Equal(0, data.GetSkillLevel(InGameMgr.SkillType.Penetrate));
        Assert.False(data.CheckNoSelectSkill());
        Assert.Equal(3, data.GetSkillMultiShotCount());
    }
}

// The UI components' changes reach their targets and say so.
public class UIComponentTests
{
    [Fact]
    public void AMoveAndAScaleEndAtTheirTargetsAndNotify()
    {
        GameHost.Restart();
        // The move goes to stored position 1 and the scale then goes to 0. After both, each notice
        // has fired exactly once and the object is inactive.
        GameObject g = new GameObject("Popup");
        UIMovingCtrl moving = g.AddComponent<UIMovingCtrl>();
        moving.SetTargetPosition(1, new Vector3(100, 50, 0));
        int moved = 0, scaled = 0;
        moving.AddNoticeMovingEnd(() => moved++);
        moving.AddNoticeScaleEnd(() => scaled++);
        moving.StartMove(1, 0.1f, 0.1f, 0.7f);
        Engine.RunSeconds(1.0f);
        // The scale is set to 1 before StartScale so the change starts from a known size.
        moving.SetScale(1);
        moving.StartScale(0, 0.0f, -0.05f, 0.4f, true);
        Engine.RunSeconds(1.0f);
        Assert.Equal(new Vector3(100, 50, 0), g.transform.localPosition);
        Assert.Equal(1, moving.GetCurrentPosition());
        Assert.Equal(0.0f, g.transform.localScale.x);
        Assert.Equal(1, moved);
        Assert.Equal(1, scaled);
        Assert.False(g.activeSelf);
    }

    [Fact]
    public void ANumberCountsToItsTargetPausesAndNotifies()
    {
        GameHost.Restart();
        MyNumber number = new GameObject("Number").AddComponent<MyNumber>();
        int ended = 0;
        number.AddNoticeNumberChangeEnd(() => ended++);
        // From 10 toward 0 with 1.0 the number reads 7 after three seconds, and the pause holds 7
        // for three more. The new target 100 then arrives within a second, and the single notice
        // shows the paused change never reported an end.
        number.SetNumber(10);
        number.SetChangeTargetNumber(0, 1.0f);
        Engine.RunSeconds(3.0f);
        Assert.Equal(7, number.GetNumber());
        number.PauseChangingNumber();
        Engine.RunSeconds(3.0f);
        Assert.Equal(7, number.GetNumber());
        number.SetChangeTargetNumber(100, 10.0f, 0.5f);
        Engine.RunSeconds(1.0f);
        Assert.Equal(100, number.GetNumber());
        Assert.Equal(1, ended);
    }
}
