/*
 * Drives the MainGame puzzle scene through the GameTest helpers and checks the state left in Map,
 * Player, ToPartner, Celestial and the per-pilot map models. Start opens a scene, and an optional
 * callback edits the starting save data first. Do feeds one scripted input such as a key, click,
 * scroll or drag, and Tile moves the active pilot to a cell. Played, Unlocked and Logged read back
 * sound plays, achievements and log lines. Engine.RunFrames and RunSeconds advance time so delayed
 * effects such as teleports, answer checks and prompt lifetimes can be observed.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PuzzleTests : GameTest
{
    /// <summary>
    /// Returns by ref, so assertions read the PilotData stored in Map in place rather than a copy
    /// made at call time.
    /// </summary>
    private static ref Map.PilotData Pilot(int id) => ref Map.instance.GetPilot(id);

    [Fact]
    public void StartingAStagePlacesBothPilotsMapsTheMinimapAndMusic()
    {
        Start("MainGame");

        // Twenty-five Tile children under Map, and MapView draws one Cover clone for each.
        Assert.Equal(25, Map.instance.transform.Cast<Transform>().Count(t => t.name.StartsWith("Tile")));
        Assert.Equal(25, Find<MapView>().transform.Cast<Transform>().Count(t => t.name == "Cover(Clone)"));
        Assert.Equal(new Vector3(4.5f, -3.6f, 0f), Player.Instance.transform.position);
        // Pilot 2 starts at (5,5) unrotated; stage 1 turns its map twice, so (3,3) in its view.
        Assert.Equal((3, 3), (ToPartner.instance.toPlayerRow, ToPartner.instance.toPlayerColumn));
        Assert.Equal(2, Pilot(2).rotation);
        Assert.True(StageContextManager.Instance.Pilot2MapData.Tiles[2, 6].IsAnswer);
        Assert.True(ToPartner.instance.miniMapCanvas.activeSelf);
        Assert.NotEmpty(ToPartner.instance.transform.Cast<Transform>());
        // Music is checked by play count: loading the stage starts GameBGM exactly once.
        Assert.Equal(1, Played("GameBGM"));
    }

    [Fact]
    public void MinimapIsHiddenFromStageSix()
    {
        Start("MainGame", d => { d.currentStage = 6; d.maxStage = 6; });
        Assert.False(ToPartner.instance.miniMapCanvas.activeSelf);
    }

    [Fact]
    public void ClickingATileTeleportsThePlayerAndIgnoresClicksMidTeleport()
    {
        Start("MainGame");
        // The second click lands while the first teleport is running and must be ignored. After
        // 1.5 s the player is at (3,4), not (5,5), and only one Teleport sound has played.
        Do("tile 3 4");
        Do("tile 5 5");
        Engine.RunSeconds(1.5f);

        Assert.Equal((3, 4), (Player.Instance.playerRow, Player.Instance.playerColumn));
        // Moving from the start cell (3,3) at x 4.5 to column 4 adds one 1.5-unit step, giving x
        // 6; the row and y are unchanged.
        Assert.Equal(new Vector3(6f, -3.6f, 0f), Player.Instance.transform.position);
        Assert.False(Player.Instance.isTeleporting);
        Assert.Equal(1, Played("Teleport"));
        // The clicked cell is also marked Preview in pilot 1's map model.
        Assert.Equal(DiscoverState.Preview, GameManager.Instance.GetMapModel(1).TileStates[3, 4].Discover);
    }

    [Fact]
    public void DiscoveringUncoversTheTileOnceAndWarnsAfter()
    {
        Start("MainGame");
        // R on the start cell (3,3) sets its discovered value to 2, counts one use, marks the
        // model Discovered and plays Record.
        Do("key R");
        Assert.Equal(2, Pilot(1).discovered[3, 3]);
        Assert.Equal(1, Pilot(1).discoverUse);
        Assert.Equal(DiscoverState.Discovered, GameManager.Instance.GetMapModel(1).TileStates[3, 3].Discover);
        Assert.True(Played("Record") > 0);

        // A second R on the already discovered cell only warns; discoverUse stays at 1.
        Do("key R");
        Assert.True(Played("Warning1") > 0);
        Assert.Equal(1, Pilot(1).discoverUse);
    }

    [Fact]
    public void DiscoveringDoesNothingOnTheHiddenStage()
    {
        // On stage 0, R plays neither sound and the cell reads 3 afterward, not the 2 that
        // discovery writes on stage 1.
        Start("MainGame", d => d.currentStage = 0);
        Do("key R");
        Assert.Equal(0, Played("Record") + Played("Warning1"));
        Assert.Equal(3, Pilot(1).discovered[3, 3]);
    }

    [Fact]
    public void CarvingTogglesMarksKeepsGivenOnesAndClearingRemovesOwnMarks()
    {
        Start("MainGame");
        // E on (3,3) sets carved to 1 and the model to Carved. One frame later a SunMark appears
        // in both Map and MapView at x 4.5, y -3.84, which is 0.24 below the player's y of -3.6.
        Do("key E");
        Assert.Equal(1, Pilot(1).carved[3, 3]);
        Assert.Equal(CarvedState.Carved, GameManager.Instance.GetMapModel(1).TileStates[3, 3].Carved);
        Engine.RunFrames(1);
        Assert.Contains(Map.instance.transform.Cast<Transform>(), t => t.name == "SunMark(Clone)" && t.position == new Vector3(4.5f, -3.84f, 0f));
        Assert.Contains(Find<MapView>().transform.Cast<Transform>(), t => t.name == "SunMark(Clone)" && t.position == new Vector3(4.5f, -3.84f, 0f));

        // A second E on the same cell toggles the pilot's own mark back to 0.
        Do("key E");
        Assert.Equal(0, Pilot(1).carved[3, 3]);

        // (4,4) holds a given mark with carved value 2; E there leaves it at 2 and only raises the
        // warning count.
        Tile(4, 4);
        int warnings = Played("Warning1");
        Do("key E");
        Assert.Equal(2, Pilot(1).carved[4, 4]);
        Assert.True(Played("Warning1") > warnings);

        // Stage 1 allows two marks besides the given one, and E on the given one spends neither:
        // both are held by Map and drawn beside the given mark; a third is refused with a warning.
        Tile(3, 4); Do("key E");
        Tile(3, 3); Do("key E");
        Engine.RunFrames(1);
        Assert.Equal((1, 1), (Pilot(1).carved[3, 4], Pilot(1).carved[3, 3]));
        Assert.Equal(3, Find<MapView>().transform.Cast<Transform>().Count(t => t.name == "SunMark(Clone)"));
        warnings = Played("Warning1");
        Tile(3, 2); Do("key E");
        Assert.Equal(0, Pilot(1).carved[3, 2]);
        Assert.Equal(CarvedState.None, GameManager.Instance.GetMapModel(1).TileStates[3, 2].Carved);
        Assert.Equal(3, Pilot(1).carveUse);
        Assert.True(Played("Warning1") > warnings);

        // F clears only the pilot's own marks. (3,4) returns to 0, the given mark at (4,4) stays 2
        // with AnswerGiven in the model, and carveUse drops from 3 to 1.
        Do("key F");
        Assert.Equal(0, Pilot(1).carved[3, 4]);
        Assert.Equal(2, Pilot(1).carved[4, 4]);
        Assert.Equal(CarvedState.AnswerGiven, GameManager.Instance.GetMapModel(1).TileStates[4, 4].Carved);
        Assert.Equal(1, Pilot(1).carveUse);
    }

    [Fact]
    public void TabSwitchesToTheOtherPilotAndTenQuickSwitchesMakeYouDizzy()
    {
        Start("MainGame");
        // A discover and a carve are made first so the switch can show that pilot 1's mark does
        // not carry into pilot 2's view, which is fully covered again with 25 covers.
        Do("key R");
        Do("key E");
        Do("key Tab");
        Engine.RunFrames(1);
        Assert.Equal(2, Player.Instance.pilot);
        Assert.Contains(Player.Instance.transform.Cast<Transform>(), t => t.name == "Inotera(Clone)");
        var view = Find<MapView>().transform.Cast<Transform>().ToList();
        Assert.DoesNotContain(view, t => t.name == "SunMark(Clone)");
        Assert.Equal(25, view.Count(t => t.name == "Cover(Clone)"));
        Assert.False(Unlocked("ACH_API_DIZZY"));

        // Nine more presses make ten Tab presses in this test; the achievement is checked two
        // frames later.
        for (int i = 0; i < 9; i++) Do("key Tab");
        Engine.RunFrames(2);
        Assert.True(Unlocked("ACH_API_DIZZY"));
    }

    [Fact]
    public void ResonanceGlowsWithinTwoTilesOfThePartner()
    {
        Start("MainGame");
        Assert.False(Player.Instance.isGlowing);
        // Glow is off at the start and on after the move to (4,5); Resonance is played once across
        // both moves.
        Tile(4, 4);
        Tile(4, 5);
        Assert.True(Player.Instance.isGlowing);
        Assert.Equal(1, Played("Resonance"));
    }

    [Fact]
    public void CelestialOverlayOpensMovesWithinBoundsRotatesResetsAndCloses()
    {
        Start("MainGame");
        // R before opening the overlay puts the discovered tile under Celestial, tagged
        // Player1Tile.
        Do("key R");
        Do("key C");
        var toggle = Find<CelestialCanvasToggle>();
        // With the overlay open, canvases[2] is enabled, canvases[0] is disabled and CelBGM
        // starts.
        Assert.True(toggle.canvases[2].enabled);
        Assert.False(toggle.canvases[0].enabled);
        Assert.Equal(1, Played("CelBGM"));
        var celestial = Celestial.instance;
        Assert.Contains(celestial.transform.Cast<Transform>(), t => t.CompareTag("Player1Tile"));

        // One D shifts the overlay offset by 1.5 on x. After ten more presses, origin x plus the
        // offset plus eight 1.5 steps must still be at most 53, so the movement stops at a bound.
        Do("key D");
        Assert.Equal(new Vector3(1.5f, 0f, 0f), celestial.celMove1);
        for (int i = 0; i < 10; i++) Do("key D");
        Assert.True(celestial.playerOrigin.x + celestial.celMove1.x + 8 * 1.5f <= 53f);

        int records = Played("Record");
        // R is blocked while the overlay is open, so the Record count is unchanged.
        Do("key R");
        Assert.Equal(records, Played("Record"));

        // mouse 1 followed by Q resets the overlay offset to zero.
        Do("mouse 1");
        Do("key Q");
        Assert.Equal(Vector3.zero, celestial.celMove1);

        // Closing starts GameBGM for the second time and, one frame later, removes both pilots'
        // tiles from the overlay.
        Do("key C");
        Engine.RunFrames(1);
        Assert.False(toggle.canvases[2].enabled);
        Assert.Equal(2, Played("GameBGM"));
        Assert.DoesNotContain(celestial.transform.Cast<Transform>(), t => t.CompareTag("Player1Tile"));
        Assert.DoesNotContain(celestial.transform.Cast<Transform>(), t => t.CompareTag("Player2Tile"));
    }

    [Fact]
    public void PartnerTilesSparkleWhereTheTypesMatch()
    {
        Start("MainGame");
        // The sun finds the 4 beside its start; one step left on the overlay it lies under the moon's known 4.
        Tile(3, 2);
        Do("key R");
        Do("key C");
        Assert.Contains(Celestial.instance.transform.Cast<Transform>(), t => t.name == "CelPartner4(Clone)");
        // After one step left with A, the overlay is closed and reopened to rebuild it. The single
        // moon tile is then expected at (36, -24.1) and drawn as Sparkle4.
        Do("key A");
        Do("key C");
        Engine.RunFrames(1);
        Do("key C");
        var partner = Celestial.instance.transform.Cast<Transform>().Where(t => t.CompareTag("Player2Tile"));
        Assert.Equal(new Vector3(36f, -24.1f, 0f), Assert.Single(partner).position);
        Assert.Equal("Sparkle4(Clone)", Assert.Single(partner).name);
    }

    [Fact]
    public void RightAnswersFromBothPilotsClearTheStageAndLeadToSuccess()
    {
        Start("MainGame");
        // Pilot 1 carves (2,2) and (6,6); after Tab, pilot 2 carves (6,2) and (2,6) and makes one
        // discover. The expected moon use ratio is 1/25 = 0.04, compared to 3 decimals.
        Tile(2, 2); Do("key E");
        Tile(6, 6); Do("key E");
        Do("key Tab");
        Tile(6, 2); Do("key E");
        Tile(2, 6); Do("key E");
        Do("key R");
        Do("click AnswerButton");
        // The answer check finishes within 2.2 s of the click.
        Engine.RunSeconds(2.2f);

        Assert.True(ToPartner.instance.correct);
        Assert.Equal(1f / 25f, DataManager.Instance.GetMoonUseRatio(), 3);
        Do("click SuccessButton");
        Assert.Equal("Success", Scene);
    }

    [Fact]
    public void TheFirstStageSixClearGoesOnceToTheHeartTutorial()
    {
        Start("MainGame", d => { d.currentStage = 6; d.maxStage = 6; });
        // correct is set directly to skip solving. On the first stage 6 clear the button leads to
        // HeartTuto and writes isHeart true into save.json.
        ToPartner.instance.correct = true;
        Do("click SuccessButton");
        Assert.Equal("HeartTuto", Scene);
        Assert.Contains("\"isHeart\":true", System.IO.File.ReadAllText(System.IO.Path.Combine(Application.persistentDataPath, "save.json")));

        // MainGame is reloaded with that flag saved, and the same click now leads to Success, so
        // the tutorial is shown only once.
        Engine.LoadNow("MainGame");
        Engine.RunFrames(1);
        ToPartner.instance.correct = true;
        Do("click SuccessButton");
        Assert.Equal("Success", Scene);
    }

    [Fact]
    public void WrongAnswersCostATryAfterTwoSecondsAndTheLastOpensTheFailureScreen()
    {
        Start("MainGame");
        // An answer with nothing carved is wrong. Tries drop from 3 to 2 between 3.9 s and 4.2 s
        // after the click, so the deduction lands about four seconds in.
        Do("click AnswerButton");
        Engine.RunSeconds(3.9f);
        Assert.Equal(3, ToPartner.instance.toAnswerLimit);
        Engine.RunSeconds(0.3f);
        Assert.Equal(2, ToPartner.instance.toAnswerLimit);
        // SuccessButton does nothing while the answer is not correct, and the scene stays
        // MainGame.
        Do("click SuccessButton");
        Assert.Equal("MainGame", Scene);

        Do("click AnswerButton");
        Engine.RunSeconds(4.2f);
        Assert.Equal("MainGame", Scene);
        // The third wrong answer uses the last try: gameover is set, the Fail scene opens, Fail
        // plays once and the beginner achievement unlocks. Retry then returns to MainGame.
        Do("click AnswerButton");
        Engine.RunSeconds(4.2f);
        Assert.True(ToPartner.instance.gameover);
        Assert.Equal("Fail", Scene);
        Assert.True(Unlocked("ACH_API_BEGINNER_STRUGGLE"));
        Assert.Equal(1, Played("Fail"));
        Do("click RetryButton");
        Assert.Equal("MainGame", Scene);
    }

    [Fact]
    public void ZoomStepsByScrollAndDragAndHoldingTheClosestUnlocks()
    {
        Start("MainGame");
        var camera = Find<MainFrameCam>().GetComponent<Camera>();
        // The size starts at 4. Scroll -1 widens it to 5.5, and drag 0 jumps to 2.5. Holding 2.5
        // unlocks the achievement between 4.5 s and 5.5 s, so after about five seconds.
        Assert.Equal(4f, camera.orthographicSize);
        Do("scroll -1");
        Assert.Equal(5.5f, camera.orthographicSize);
        Do("drag 0");
        Assert.Equal(2.5f, camera.orthographicSize);
        Engine.RunSeconds(4.5f);
        Assert.False(Unlocked("ACH_API_SUN_AND_MOON"));
        Engine.RunSeconds(1f);
        Assert.True(Unlocked("ACH_API_SUN_AND_MOON"));
    }

    [Fact]
    public void AnswerOnMapDrawsTheCombinedBoardASecondLater()
    {
        Start("MainGame");
        var board = Find<AnswerOnMap>();
        // The combined board is counted through its parent's children; nothing is added on the
        // click itself, only after about a second.
        int before = board.transform.parent.childCount;
        Do("click AnswerMapButton");
        Assert.Equal(before, board.transform.parent.childCount);
        Engine.RunSeconds(1.1f);
        Assert.True(board.transform.parent.childCount > before);
    }

    [Fact]
    public void KeyPromptsFollowThePlayerAndGoAfterTheirLifeTime()
    {
        Start("MainGame");
        Assert.NotNull(Player.Instance.PlayerKeyE);
        Assert.NotNull(Player.Instance.PlayerE);
        // The E prompt sits at the player position plus offset_PlayerKeyE. Both prompts are gone
        // by 3.1 s; Unity's == makes a destroyed object compare equal to null.
        Assert.Equal(Player.Instance.transform.position + Player.Instance.offset_PlayerKeyE, Player.Instance.PlayerKeyE.transform.position);
        Engine.RunSeconds(3.1f);
        Assert.True(Player.Instance.PlayerKeyE == null);
        Assert.True(Player.Instance.PlayerE == null);
    }
}
