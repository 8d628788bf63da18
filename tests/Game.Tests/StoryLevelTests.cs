using System.Linq;
using UnityEngine;
using Xunit;

// Story level: a level scene with its NPCs placed as the level would hold them.
public class StoryLevelTests
{
    [Fact]
    public void Probe()
    {
        GameHost.StartToMainMenu();
        Engine.errors.Clear();
        DataMgr.Instance.SetCurrentLevel(0);
        Engine.LoadScene("scStage_1");
        Engine.RunSeconds(3.0f);
        GameHost.NoErrors();
    }
}
