using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;
using Xunit.Sdk;

[assembly: GameHost.NoGameErrors]

// The host's part for the tests: a fresh game on an empty save folder, scenes from the start's scene
// table, frames, clicks. The save folders are this test run's own; each test starts them empty.
public static class GameHost
{
    /// <summary>
    /// The process id in the folder name keeps test processes running at the same time from sharing
    /// or deleting each other's saves.
    /// </summary>
    public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "archery-tests-" + Environment.ProcessId);

    /// <summary>
    /// A module initializer runs before any other code of this assembly, so both variables are set
    /// before the first test reads a save path.
    /// </summary>
    [ModuleInitializer]
    internal static void SetFolders()
    {
        Environment.SetEnvironmentVariable("ARCHERY_DATA_PATH", Path.Combine(DataPath, "data"));
        Environment.SetEnvironmentVariable("ARCHERY_CACHE_PATH", Path.Combine(DataPath, "cache"));
    }

    // a new start of the game: the managers are made anew; the saves are kept only when asked
    public static void Restart(bool keepSaves = false)
    {
        Engine.Reset();
        if (!keepSaves)
        {
            foreach (string dir in new[] { Application.persistentDataPath, Application.temporaryCachePath })
            {
                // Directory.Delete throws when the folder is missing, so both folders must exist
                // before the first Restart.
                Directory.Delete(dir, true);
                Directory.CreateDirectory(dir);
            }
        }
        // Each listed type must keep a private static field named _instance: GetField returns null
        // otherwise, and SetValue then throws.
        foreach (Type type in new[] { typeof(DataMgr), typeof(PluginMgr), typeof(MyGameCenterMgr), typeof(MyTime) })
        {
            type.GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }
        Application.quitRequested = false;
        SIS.IAPManager.Reset();
        SceneTable.Install();
        SceneTable.levelContent = null;
    }

    // a fresh game through the title to the main menu
    public static void StartToMainMenu(bool keepSaves = false)
    {
        Restart(keepSaves);
        Engine.LoadScene("scTitle");
        Engine.RunSeconds(5.0f);
        Click("OnTouchScreen");
        // A save kept from an earlier start is no longer a first run, so the blood effect popup
        // comes up only on a fresh save.
        if (DataMgr.Instance.GetIsFirstRun())
        {
            Click("OnClickBloodEffectClose");
        }
        Engine.RunSeconds(4.0f);
        // The cartoon scene does not come up on every start; it is left only when it is the
        // current scene.
        if (Engine.currentScene == "scCartoon")
        {
            Click("OnClickExitButton");
            Engine.RunSeconds(4.0f);
        }
        Assert.Equal("scMainMenu", Engine.currentScene);
    }

    public static void Click(string handler, params object[] args)
    {
        // A handler name that reaches no receiver fails here instead of clicking nothing and
        // passing.
        Assert.True(Engine.Click(handler, args) > 0, handler + " reached nothing");
        // One frame lets the click take effect before the next step reads state.
        Engine.RunFrame();
    }

    // levels 0 to lastLevel cleared with three stars, their skills unlocked, saved
    public static void ClearLevels(int lastLevel)
    {
        for (int i = 0; i <= lastLevel; i++)
        {
            DataMgr.Instance.SetClearLevelData(i, 3, 20.0f, 0);
        }
        DataMgr.Instance.CheckSkillLevel();
        DataMgr.Instance.SaveAllGameData();
    }

    // the scene loaded anew, with what the test sets in it before it wakes (as its scene file would hold it)
    public static void LoadScene(string scene, Action setUp)
    {
        Action<string> build = Engine.sceneBuilder;
        // The earlier builder still builds every scene; setUp runs only for this scene name, after
        // its regular build.
        Engine.sceneBuilder = name =>
        {
            build(name);
            if (name == scene)
            {
                setUp();
            }
        };
        Engine.LoadScene(scene);
        Engine.RunSeconds(2.0f);
    }

    public static T Find<T>() where T : Component
    {
        // First() throws when no such component exists, so the test fails at the lookup.
        return Engine.FindAll<T>().First();
    }

    public static System.Collections.Generic.List<T> FindAll<T>() where T : Component
    {
        return Engine.FindAll<T>();
    }

    // every test fails when the game logged an error while it ran
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class NoGameErrors : BeforeAfterTestAttribute
    {
        public override void Before(MethodInfo test)
        {
            // Errors are cleared before each test so one test's errors never fail the next one.
            Engine.errors.Clear();
        }

        public override void After(MethodInfo test)
        {
            Assert.Empty(Engine.errors);
        }
    }
}
