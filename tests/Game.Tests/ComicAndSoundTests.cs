/*
 * Drives the running game to check the comic scene, the ending's credit scroll and the sound
 * manager. Each test boots the title, then loads or uses what it checks and runs frames or seconds
 * before asserting. Clicks go by handler name through GameHost.Click, which runs one frame after
 * the click, so state read right after a click already shows that frame.
 */
using UnityEngine;
using Xunit;

// The comic, the ending and the sound.
public class ComicAndSoundTests
{
    /// <summary>
    /// Restart empties the saves and clears the manager singletons, and five seconds on the title
    /// let it wake and run before the test moves on.
    /// </summary>
    static void BootTitle()
    {
        GameHost.Restart();
        Engine.LoadScene("scTitle");
        Engine.RunSeconds(5.0f);
    }

    [Fact]
    public void TheComicPlaysItsScenesInOrderPausesSkipsAndExitsToTheMainMenu()
    {
        BootTitle();
        Engine.LoadScene("scCartoon");
        Engine.RunFrame();
        CartoonMgr cartoon = GameHost.Find<CartoonMgr>();
        Assert.True(cartoon._sceneList[0].activeSelf);

        // the first scene's animation ends with its event
        cartoon._sceneList[0].GetComponent<CartoonSceneMgr>().EndAnimation();
        // The change from the first scene to the second shows only after this frame.
        Engine.RunFrame();
        Assert.False(cartoon._sceneList[0].activeSelf);
        Assert.True(cartoon._sceneList[1].activeSelf);

        // Pause is seen on the Animator of the scene now showing, and resume turns that same
        // Animator back on.
        GameHost.Click("OnClickPauseButton");
        Assert.False(cartoon._sceneList[1].GetComponent<Animator>().enabled);
        Assert.True(cartoon._resumeButton.activeSelf);
        GameHost.Click("OnClickResumeButton");
        Assert.True(cartoon._sceneList[1].GetComponent<Animator>().enabled);

        // The first skip moves from scene 1 to scene 2, and the second leaves the comic; two
        // seconds cover the change to the main menu.
        GameHost.Click("OnClickSkipButton");
        Assert.True(cartoon._sceneList[2].activeSelf);
        GameHost.Click("OnClickSkipButton");
        Engine.RunSeconds(2.0f);
        Assert.Equal("scMainMenu", Engine.currentScene);
    }

    [Fact]
    public void TheEndingScrollsTheCreditsAndGoesToTheMainMenu()
    {
        BootTitle();
        Engine.LoadScene("scEnding");
        Transform credits = GameHost.Find<EndingCtrl>()._movingPanel.transform;
        Engine.RunSeconds(1.0f);
        // The height is sampled after one second, and a rise of over 1000 in the next eight
        // seconds shows the panel keeps moving up rather than merely starting high.
        float y = credits.localPosition.y;
        Engine.RunSeconds(8.0f);
        Assert.True(credits.localPosition.y > y + 1000.0f);
        GameHost.Click("OnCheck");
        Engine.RunSeconds(2.5f);
        Assert.Equal("scMainMenu", Engine.currentScene);
    }

    [Fact]
    public void SoundPlaysFromTheSoundListAndFollowsTheOptions()
    {
        BootTitle();
        SoundMgr sound = SoundMgr.Instance;
        // Each sound is found by its clip name among the manager's child sources: the gold effect
        // must play with loop off, and music 20000 must loop.
        sound.PlayFX(SoundInfo.SFX.GOLD_GET);
        sound.PlayBGM(20000);
        Engine.RunFrame();
        AudioSource[] sources = sound.GetComponentsInChildren<AudioSource>();
        Assert.Contains(sources, s => s.isPlaying && s.clip != null && s.clip.name == "Sound/gold_get" && !s.loop);
        Assert.Contains(sources, s => s.isPlaying && s.clip != null && s.clip.name == "Sound/bgm_menu" && s.loop);
        // an effect ends after its clip, the music goes on
        Engine.RunSeconds(2.0f);
        Assert.DoesNotContain(sources, s => s.isPlaying && s.clip.name == "Sound/gold_get");
        Assert.Contains(sources, s => s.isPlaying && s.clip.name == "Sound/bgm_menu");

        // asking again for the music that plays, then stopping it, leaves it stopped
        sound.PlayBGM(20000);
        Engine.RunFrame();
        sound.StopBGM();
        Engine.RunFrame();
        Assert.DoesNotContain(sound.GetComponentsInChildren<AudioSource>(), s => s.isPlaying && s.clip.name == "Sound/bgm_menu");

        // With both option flags switched, no source may be playing once the button effect and
        // music 20001 are asked for; StopFX first silences any effect still sounding.
        DataMgr.Instance.SwitchFXFlag();
        DataMgr.Instance.SwitchBGMFlag();
        sound.StopFX();
        sound.PlayFX(SoundInfo.SFX.BUTTON);
        sound.PlayBGM(20001);
        Engine.RunFrame();
        Assert.DoesNotContain(sound.GetComponentsInChildren<AudioSource>(), s => s.isPlaying);
    }
}
