/*
 * Checks the option panel, resolution handling, hover icons, new game and quit, the real-end rule
 * on the final clear, and the achievement helpers, mostly through LobbyScene and scripted UI
 * input. Values set in the panel are read back from DataManager, and again after Engine.Reset and
 * a reload.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingsTests : GameTest
{
    [Fact]
    public void SettingsChangeVolumeResolutionAndLanguageAndSurviveARestart()
    {
        Start("LobbyScene");
        Do("click OptionButton");
        // Opening the panel disables its own button until BackButton closes it.
        Assert.False(Find<Button>("OptionButton").interactable);

        // Music volume reaches both the settings source and the lobby's music source; the SFX
        // value reaches the settings' sfx source.
        Do("slider MusicSlider 0.3");
        Do("slider SfxSlider 0.6");
        Assert.Equal(0.3f, Find<SettingManager>().musicSource.volume);
        Assert.Equal(0.3f, LobbySoundManager.Instance.musicSource.volume);
        Assert.Equal(0.6f, Find<SettingManager>().sfxSource.volume);

        // Index 0 of ResolutionDropdown applies 1366x768 and stores resolution type 1, while index
        // 0 of the other dropdown stores type 2.
        Do("dropdown ResolutionDropdown 0");
        Assert.Equal((1366, 768), (Screen.width, Screen.height));
        Assert.Equal(1, DataManager.Instance.GetTypeOfResolution());

        // Language 1 switches the tip images to their EN sprites.
        Do("dropdown LanguageDropdown 1");
        Assert.Equal(1, DataManager.Instance.GetLanguageNum());
        Assert.Equal("Tip_EN_1", Find<Image>("TipImage0").sprite.name);

        Do("click BackButton");
        Assert.True(Find<Button>("OptionButton").interactable);

        // 다시 시작해도 저장된 값이 그대로다
        Engine.Reset();
        Engine.LoadNow("LobbyScene");
        Engine.RunFrames(2);
        Assert.Equal((1366, 768), (Screen.width, Screen.height));
        Assert.Equal(0.3f, DataManager.Instance.nowPlayer.musicSound);
        Assert.Equal(0.6f, DataManager.Instance.nowPlayer.sfxSound);
        Assert.Equal(1, DataManager.Instance.GetTypeOfResolution());
        Assert.Equal(1, DataManager.Instance.GetLanguageNum());
    }

    [Fact]
    public void ResolutionOptionsApplyTheSizeAndLetterboxTheCamera()
    {
        Start("LobbyScene");
        Do("click OptionButton");
        var options = Find<ResolutionOptionsUI_Instant>();
        Do("dropdown ResolutionOptionsDropdown 0");
        // The screen width comes from entry 0 of the camera controller's list, and the settings
        // canvas scales against its fixed reference resolution.
        Assert.Equal(options.mainCameraCtrl.resolutions[0].width, Screen.width);
        Assert.Equal(options.mainCameraCtrl.fixedReferenceResolution, Find<CanvasScaler>("SettingCanvas").referenceResolution);
        Assert.Equal(2, DataManager.Instance.GetTypeOfResolution());
    }

    [Fact]
    public void HoverIconsShowOnlyWhileTheOptionPanelIsClosed()
    {
        Start("LobbyScene");
        var icon = Find<ButtonHoverIcon>().hoverIcon;
        Do("hover OptionButton");
        Assert.True(icon.activeSelf);
        Do("hover OptionButton off");
        Assert.False(icon.activeSelf);
        // Opening the panel is the only change before the second hover, and this time the icon
        // stays hidden.
        Do("click OptionButton");
        Do("hover OptionButton");
        Assert.False(icon.activeSelf);

        Do("hover CelestialIcon");
        Assert.True(Find<Animator>("CelestialIcon").GetBool("IsHovering"));
    }

    [Fact]
    public void QuitSavesAndInitializeStartsANewGame()
    {
        // Initialize resets progress to stage 1 with the prologue pending but keeps the seeded
        // musicSound 0 and language 1.
        Start("LobbyScene", d => { d.maxStage = 9; d.currentStage = 4; d.languageNum = 1; d.musicSound = 0f; });
        Do("click OptionButton");
        Do("click InitializeButton");
        Assert.Equal(1, DataManager.Instance.GetMaxStage());
        Assert.Equal(0f, DataManager.Instance.nowPlayer.musicSound);
        Assert.True(DataManager.Instance.nowPlayer.isPrologue);
        Assert.Equal(1, DataManager.Instance.GetLanguageNum());

        // Quit requests an engine quit and writes the reset save, with maxStage 1, to save.json.
        Do("click QuitButton");
        Assert.True(Engine.QuitRequested);
        Assert.Contains("\"maxStage\":1", File.ReadAllText(Path.Combine(Application.persistentDataPath, "save.json")));
    }

    [Theory]
    [InlineData(50f, true)]
    [InlineData(0f, false)]
    public void TheLastClearOpensTheRealEndOnlyWithEveryThirdChapterLightLit(float light20, bool realEnd)
    {
        // Lights 0 to 7 are 50 and index 8 takes the theory value: 50 opens the real end and 0
        // does not. In both cases the max stays 21.
        Start("Success", d => { d.currentStage = 21; d.maxStage = 21; for (int i = 0; i < 8; i++) d.thirdStageLight[i] = 50f; d.thirdStageLight[8] = light20; });
        Assert.Equal(21, DataManager.Instance.GetMaxStage());
        Assert.Equal(realEnd, DataManager.Instance.nowPlayer.isRealEnd);
    }

    [Fact]
    public void AchievementsReachTheSteamStandIn()
    {
        Start("MainGame");
        // OnStageStart is called directly, and 27.1 s of idle time then unlocks the AFK
        // achievement; progress reads 1 of 15.
        AchievementManager.Instance.OnStageStart();
        Engine.RunSeconds(27.1f);
        Assert.True(Unlocked("ACH_API_AFK"));
        Assert.Equal((1, 15), SteamAchievementHelper.GetProgress());
    }

    [Fact]
    public void TheAchievementListShowsProgressAndTheDummyBackendOnlyLogs()
    {
        Start("LobbyScene");
        // After DIZZY is unlocked, reloading the list logs progress 1/15 and a line for Dizzy.
        SteamAchievementHelper.UnlockAchievement("ACH_API_DIZZY");
        Find<AchievementUI>().LoadAndDisplayAchievements();
        Assert.True(Logged("진행도: 1/15"));
        Assert.True(Logged("✅ Dizzy"));

        // DummyAchievementBackend only writes a log line; AFK is still not unlocked.
        new DummyAchievementBackend().Unlock("ACH_API_AFK");
        Assert.True(Logged("[ACH] UNLOCK: ACH_API_AFK"));
        Assert.False(Unlocked("ACH_API_AFK"));
    }
}
