/*
 * Tests the story scenes by driving them through the GameTest helpers. Start opens a scene after
 * the lambda edits the player data, and Do sends clicks and key presses. Each test then checks
 * shown text, sprite names, counts from Played, unlocked achievements or the current scene name.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StoryTests : GameTest
{
    /// <summary>
    /// Reads the text of the TMP_Text component found under the given object name.
    /// </summary>
    private static string Text(string name) => Find<TMPro.TMP_Text>(name).text;

    [Fact]
    public void PrologueShowsItsLinesInTheSavedLanguageOnePerClickThenLeavesForTheStageMap()
    {
        // Setting languageNum to 1 gives the English lines asserted below.
        Start("Dialogue", d => { d.isPrologue = true; d.languageNum = 1; });
        Assert.Equal("There was a time when two stars crossed the night sky.", Text("DialogueText"));
        Assert.Equal("", Text("CharactorText"));
        Assert.Equal("bg0", Find<PrologueDialogue>().backgroundPanel.sprite.name);
        Assert.Equal("prologue_1", Find<PrologueDialogue>().panelImage.sprite.name);
        // The prologue flag is already cleared once the scene has opened, before any click.
        Assert.False(DataManager.Instance.nowPlayer.isPrologue);

        Do("click NextButton");
        Do("click NextButton");
        Assert.Equal("Helian", Text("UICharactorText"));
        Assert.True(Find<CharacterManager>().characters[0].activeSelf);
        // After two clicks the third line shows, with a speaker name and the first character
        // visible.
        Assert.Equal(1, Played("2"));

        Do("click ScriptLogButton");
        // The log is counted after one frame has run; three entries match the three lines read so
        // far.
        Engine.RunFrames(1);
        Assert.Equal(3, Find<PrologueDialogue>().contentContainer.childCount);
        Do("click ScriptBackButton");

        Do("click NextButton");
        Do("click NextButton");
        Assert.Equal("Stage", Scene);
    }

    [Fact]
    public void AStageStoryPlaysInKoreanAndTheHiddenStageEndsInTheCredits()
    {
        // languageNum is left unset here, so the Korean line is expected.
        Start("Dialogue", d => d.currentStage = 0);
        Assert.Equal("아무도 모르는 별이 빛났다.", Text("DialogueText"));
        Assert.True(Unlocked("ACH_API_HIDDEN_ENDING"));
        Do("click NextButton");
        Assert.Equal("Credit", Scene);
    }

    [Fact]
    public void TheStoryAfterAMiddleStageShowsItsLine()
    {
        Start("Dialogue", d => d.currentStage = 7);
        Assert.Equal("이 별들은 더 보기 어려워.", Text("UIDialogueText"));
    }

    [Fact]
    public void SkippingTheLastStageStoryUnlocksTheNormalEnding()
    {
        // The normal ending is unlocked as soon as the scene opens, before the skip.
        Start("Dialogue", d => d.currentStage = 21);
        Assert.True(Unlocked("ACH_API_NORMAL_ENDING"));
        Assert.Equal("ending_1", Find<PrologueDialogue>().panelImage.sprite.name);
        Assert.True(Find<PrologueDialogue>().panelImage.gameObject.activeSelf);
        Do("click SkipButton");
        Assert.Equal("Stage", Scene);
    }

    [Fact]
    public void UIOffHidesAndShowsTheDialogue()
    {
        Start("Dialogue", d => d.currentStage = 1);
        var ui = Find<UIOffScript>();
        // The UI is forced on first, so the first click hides it and the second brings the next
        // button back.
        ui.UI.SetActive(true);
        Do("click UIOffButton");
        Assert.False(ui.UI.activeSelf);
        Assert.False(ui.nextButton.gameObject.activeSelf);
        Do("click UIOffButton");
        Assert.True(ui.nextButton.gameObject.activeSelf);
    }

    /// <summary>Plays a tutorial as a player: reads on, presses the keys asked for, clicks what shows.</summary>
    private static void PlayThrough(params string[] buttons)
    {
        // 400 rounds of 0.5 seconds cap the walk at 200 simulated seconds, and it stops once the
        // Stage scene loads.
        for (int i = 0; i < 400 && Scene != "Stage"; i++)
        {
            foreach (var name in buttons)
            {
                // Each button is looked up again every round, since buttons appear and vanish as
                // the tutorial moves on.
                var button = Object.FindObjectsByType<UnityEngine.UI.Button>(FindObjectsSortMode.None).FirstOrDefault(b => b.name == name);
                // A next tile is stepped on only while the cover asks for it.
                bool asked = !name.StartsWith("NextTile") || Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Any(t => t.name == "Cover");
                if (button != null && button.interactable && asked) Do("click " + name);
            }
            // These keys are pressed every round, whether or not the tutorial asks for them.
            Do("key R"); Do("key E"); Do("key Tab");
            Engine.RunSeconds(0.5f);
        }
    }

    [Fact]
    public void KeyTutorialWalksEveryActToTheStageMap()
    {
        Start("TutorialKey", d => d.languageNum = 1);
        PlayThrough("DialogueWindow", "LinkButton", "NextTileUp", "NextTile");
        Assert.Equal("Stage", Scene);
        Assert.Equal(1, Played("Record"));
        Assert.Equal(2, Played("Mark"));
        Assert.Equal(1, Played("Connect"));
        Assert.Equal(1, Played("Clear"));
    }

    [Fact]
    public void ComponentTutorialWalksEveryActToTheStageMap()
    {
        Start("TutorialComponents");
        PlayThrough("ClickDialogue", "LinkButton");
        Assert.Equal("Stage", Scene);
        // Only lower bounds are checked here, unlike the exact counts in the key tutorial.
        Assert.True(Played("Mark") >= 2 && Played("Connect") > 0);
    }
}
