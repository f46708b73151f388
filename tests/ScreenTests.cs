/*
 * Checks the scenes around the puzzle: the Success results, the answer boards drawn there and in
 * MainGame, the Stage map with its progress lines, pages and buttons, and the LobbyScene title
 * flow. Each test seeds the save data through Start, then reads text, fill amounts, child counts,
 * sprite names, camera height and the current Scene. One test runs from a temporary copy of the
 * resource folder with one stage-data value changed. It restores Resources.Root and deletes the
 * copy afterward.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ScreenTests : GameTest
{
    [Fact]
    public void ResultsMarkTheStageClearedShowItsTitleAndKeepTheBestLight()
    {
        // Clearing stage 12 while it is the max raises the max to 13, records the clear and a 100%
        // light, and plays Correct once. The title and light texts are compared verbatim.
        Start("Success", d => { d.currentStage = 12; d.maxStage = 12; });
        Assert.True(DataManager.Instance.GetIsStageClear(12));
        Assert.Equal(13, DataManager.Instance.GetMaxStage());
        Assert.Equal("12. 여황제", Find<TMPro.TMP_Text>("StageNumText").text);
        Assert.Equal("헬리안의 별의 밝기 : 100%", Find<TMPro.TMP_Text>("SunLightText").text);
        Assert.Equal(100f, DataManager.Instance.GetThirdStageLight(12));
        Assert.True(Unlocked("ACH_API_TEACHER_SMILE"));
        Assert.Equal(1, Played("Correct"));

        Do("click StageButton");
        Assert.Equal("Stage", Scene);
    }

    [Fact]
    public void ChapterEndsUnlockTheirAchievementAndTheStoryButtonOpensTheStory()
    {
        Start("Success", d => { d.currentStage = 5; d.maxStage = 5; });
        Assert.True(Unlocked("ACH_API_CHAPTER_1_CLEAR"));
        Assert.Equal("5. 세계", Find<TMPro.TMP_Text>("StageNumText").text);
        Do("click StoryButton");
        Assert.Equal("Dialogue", Scene);
    }

    [Fact]
    public void AnswerOfPuzzleDrawsBothBoardsAndTheCombinedOneAtStart()
    {
        Start("Success");
        var canvas = Find<AnswerOfPuzzle>().transform.parent;
        // Stage 1 draws the 4x4 boards: 5 tiles each with one mark, and the 9x9 combined board.
        Assert.Equal(5, canvas.Find("Pilot1").childCount);
        Assert.Equal(5, canvas.Find("Pilot2").childCount);
        Assert.NotNull(canvas.Find("Overlap"));
    }

    [Fact]
    public void CombinedBoardsTakeTheMoonsTileWhereTheSunsValueDrawsNone()
    {
        // A copy of the stage data where the sun's first stage-1 tile holds 6, which draws no tile.
        string resources = Resources.Root, copy = Path.Combine(Path.GetTempPath(), "res-" + System.Guid.NewGuid().ToString("N"));
        // Each file keeps its relative path. For a root R and a file R/a/b.txt,
        // Substring(R.Length) gives /a/b.txt, so the copy goes to copy/a/b.txt.
        foreach (var file in Directory.GetFiles(resources, "*", SearchOption.AllDirectories))
        {
            string to = copy + file.Substring(resources.Length);
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(file, to);
        }
        string[] lines = File.ReadAllLines(Path.Combine(copy, "Pilot1.txt"));
        string[] fields = lines[1].Split(' '), cells = fields[9].Split(',');
        cells[20] = "6";
        fields[9] = string.Join(",", cells);
        lines[1] = string.Join(" ", fields);
        File.WriteAllLines(Path.Combine(copy, "Pilot1.txt"), lines);
        // Resources.Root is global, so the finally restores it before the copy is deleted.
        Resources.Root = copy;
        try
        {
            Start("Success");
            // With the sun's tile drawing nothing, the combined board still has 25 children, one
            // per cell. The MainGame board gives the same count after its one-second delay.
            Assert.Equal(25, Find<AnswerOfPuzzle>().transform.parent.Find("Overlap").childCount);

            Engine.LoadNow("MainGame");
            Engine.RunFrames(1);
            Do("click AnswerMapButton");
            Engine.RunSeconds(1.1f);
            Assert.Equal(25, Find<AnswerOnMap>().transform.parent.Find("Overlap").childCount);
        }
        finally
        {
            Resources.Root = resources;
            Directory.Delete(copy, true);
        }
    }

    [Fact]
    public void StageMapFillsReachedLinesAndRevealsTheNewestOnce()
    {
        Start("Stage", d => { d.maxStage = 3; d.isDrawLine = true; });
        var lines = Find<FilledLine>().targetImage;
        Assert.Equal(1f, lines[0].fillAmount);
        Assert.True(lines[1].fillAmount < 1f);
        Engine.RunSeconds(1f);
        Assert.Equal(1f, lines[1].fillAmount);
        Assert.Equal(0f, lines[2].fillAmount);
        Assert.False(DataManager.Instance.GetIsDrawLine());

        // Page 1 is shown fully opaque, page 2 is inactive, and the background is Main1.
        Assert.True(Find<CanvasGroup>("Page1").gameObject.activeSelf);
        Assert.Equal(1f, Find<CanvasGroup>("Page1").alpha);
        Assert.False(Find<CanvasGroup>("Page2").gameObject.activeSelf);
        Assert.Equal("Main1", Find<ChangeBackgroundScreen>().backgroundImage.sprite.name);
    }

    [Fact]
    public void StageMapBackgroundFollowsProgress()
    {
        // With max 21 and stage 21 cleared, the background becomes Main3.
        Start("Stage", d => { d.maxStage = 21; d.isStageClear[21] = true; });
        Assert.Equal("Main3", Find<ChangeBackgroundScreen>().backgroundImage.sprite.name);
    }

    [Fact]
    public void TheMapOpensOnTheCurrentStagesPageAndAStageButtonStartsThatStage()
    {
        // Current stage 6 opens page 2 after 0.6 s. With max 7, only the first right arrow is
        // shown.
        Start("Stage", d => { d.maxStage = 7; d.currentStage = 6; });
        Engine.RunSeconds(0.6f);
        Assert.Equal(1f, Find<CanvasGroup>("Page2").alpha);
        Assert.False(Find<CanvasGroup>("Page1").gameObject.activeSelf);
        Assert.True(Find<Button>("FirstRightArrow").gameObject.activeSelf);
        Assert.False(Find<Button>("SecondRightArrow").gameObject.activeSelf);

        // The Stage7 button sets the current stage to 7 and opens MainGame with its full 25-tile
        // board.
        Do("click Stage7");
        Engine.RunFrames(1);
        Assert.Equal("MainGame", Scene);
        Assert.Equal(7, DataManager.Instance.GetCurrentStage());
        Assert.Equal(25, Map.instance.transform.Cast<Transform>().Count(t => t.name.StartsWith("Tile")));
    }

    [Fact]
    public void StageMapOpensTutorialsAndThePrologue()
    {
        Start("Stage");
        // The second tutorial button sets the current stage to 6 and the tutorial-clear flag, then
        // loads TutorialKey.
        Do("click SecondTutorialButton");
        Assert.Equal("TutorialKey", Scene);
        Assert.Equal(6, DataManager.Instance.GetCurrentStage());
        Assert.True(DataManager.Instance.isSecondTutoClear);

        Engine.LoadNow("Stage");
        Engine.RunFrames(1);
        Do("click PrologueButton");
        Engine.RunFrames(1);
        Assert.Equal("Dialogue", Scene);
        Assert.False(DataManager.Instance.nowPlayer.isPrologue); // the story cleared it on start
    }

    [Fact]
    public void TitleGoesToTheStoryWhileThePrologueIsPending()
    {
        // With the prologue pending, single play clears isMulti and reaches Dialogue after about a
        // second.
        Start("LobbyScene", d => d.isPrologue = true);
        Do("click SinglePlayButton");
        Assert.False(DataManager.Instance.isMulti);
        Engine.RunSeconds(1.1f);
        Assert.Equal("Dialogue", Scene);
    }

    [Fact]
    public void TitleRisesToTheSkyThenOpensTheStageMapAndKeepsOneMusicManager()
    {
        Start("LobbyScene");
        Do("click MultiPlayButton");
        Assert.True(DataManager.Instance.isMulti);
        // Multi play sets isMulti. Sky plays within 2 s, the camera is between y 10 and 19.9 at
        // 3.5 s while the scene is still LobbyScene, and Stage opens by 4.2 s.
        Engine.RunSeconds(2f);
        Assert.Equal(1, Played("Sky"));
        var camera = Camera.main.transform;
        Engine.RunSeconds(1.5f);
        Assert.Equal("LobbyScene", Scene);
        Assert.InRange(camera.position.y, 10f, 19.9f);
        Engine.RunSeconds(0.7f);
        Assert.Equal("Stage", Scene);

        // Reloading the lobby leaves a single LobbySoundManager, and LobbyBGM counts only one play
        // over the whole test.
        Engine.LoadNow("LobbyScene");
        Engine.RunFrames(1);
        Assert.Single(Object.FindObjectsByType<LobbySoundManager>(FindObjectsSortMode.None));
        Assert.Equal(1, Played("LobbyBGM"));
    }
}
