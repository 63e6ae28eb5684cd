/*
 * Checks the game's rules and error paths by building objects directly or by starting a Play run,
 * then asserting on returned values, scene objects, overlay text and captured console output.
 * Tests that only need components call Engine.Reset and build their own objects; those that need
 * the loaded game open a Play and dispose it, which deletes its temporary save folder. The
 * eye-tracker test starts its server before the Play and restores the server and screen size in a
 * finally block.
 */
using System;
using System.IO;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using Xunit;
using Mode = StageController.GameMode;

/// <summary>The rules, branches and error paths that the game's uses rest on.</summary>
public class RuleTests
{
    [Fact]
    public void StageState_KeepsTheBestResultAndStillRecordsAZero()
    {
        // A fresh state records whatever comes first and then keeps the lower result: 12 then 15
        // keeps 12, and 30 then 20 keeps 20.
        GameStageState state = new GameStageState();
        state.AddTimeTrialResult(12);
        state.AddTimeTrialResult(15);
        Assert.Equal(12, state.TimeTrialBestTime);
        state.AddPerfectPathResult(5);
        // A 0 must replace the earlier 5, so the comparison cannot treat zero as "no result yet".
        state.AddPerfectPathResult(0);
        Assert.Equal(0, state.PerfectPathBestResult);
        state.AddBlackoutTimeTrialResult(30);
        state.AddBlackoutTimeTrialResult(20);
        Assert.Equal(20, state.BlackoutTimeTrialBestTime);
    }

    [Fact]
    public void SaveGame_ReplacesANullStageEntry()
    {
        SaveGame game = new SaveGame();
        // A null stored under the key counts as missing: StateForStage stores a new state there
        // and returns that same object, so later edits reach the saved game.
        game.StageStates["Stage1"] = null;
        GameStageState state = game.StateForStage("Stage1");
        Assert.NotNull(state);
        Assert.Same(state, game.StageStates["Stage1"]);
    }

    [Fact]
    public void SaveFile_MissingStartsFreshQuietlyCorruptLogsAnErrorAndARoundTripKeepsProgress()
    {
        using (Play play = new Play())
        {
            // The controller is created after the Play, so it reads the Play's empty temporary
            // folder; with no file there, Load gives an empty game and logs nothing.
            SaveGameController controller = new SaveGameController();
            Assert.DoesNotContain("[error]", play.Output);
            Assert.Empty(controller.Load().StageStates);

            // Unparseable content also gives an empty game, but it logs the error line followed by
            // more text, which the \S requires.
            File.WriteAllText(play.SaveFile, "{ not json");
            Assert.Empty(controller.Load().StageStates);
            Assert.Matches(@"\[error\] Error loading save game file\. Starting fresh\. \S", play.Output);

            SaveGame game = new SaveGame();
            game.StateForStage("Stage2").BlackoutTimeTrialBestTime = 42.5f;
            game.LastActiveDoor = "Stage2";
            // Saving leaves the earlier file's content in the ".bak" copy, so the corrupt text is
            // still there, and reloading keeps both the float time and the last active door.
            controller.Save(game);
            Assert.Equal("{ not json", File.ReadAllText(play.SaveFile + ".bak"));
            SaveGame loaded = controller.Load();
            Assert.Equal(42.5f, loaded.StageStates["Stage2"].BlackoutTimeTrialBestTime);
            Assert.Equal("Stage2", loaded.LastActiveDoor);
        }
    }

    [Fact]
    public void Binder_ResolvesAStoredTypeNameAgainstTheRunningAssembly()
    {
        VersionDeserializationBinder binder = new VersionDeserializationBinder();
        // An assembly name that carries a version string still resolves "SaveGame" to the running
        // type; an empty assembly name yields null.
        Assert.Equal(typeof(SaveGame), binder.BindToType("Assembly-CSharp, Version=0.0.0.0", "SaveGame"));
        Assert.Null(binder.BindToType("", "SaveGame"));
    }

    [Fact]
    public void GameLevel_ThrowsOnADuplicateIdAndLogsAMissingLevelObject()
    {
        using (Play play = new Play())
        {
            // The object named "Level A" has to exist before parsing so the entry finds its
            // LevelObject; only x and y of spawnPosition appear in the Vector2.
            new GameObject("Level A");
            string level = "{\"id\":\"Level A\",\"nextLevel\":\"\",\"shuffleable\":true,\"spawnPosition\":{\"pane\":1,\"x\":2.5,\"y\":3}}";
            GameLevel loaded = GameLevel.LoadGameLevelsFromConfig(JSON.Parse("[" + level + "]").AsArray)["Level A"];
            Assert.Equal(new Vector2(2.5f, 3), loaded.SpawnPosition);
            // An empty nextLevel makes the level final.
            Assert.True(loaded.Shuffleable && loaded.IsFinalLevel());
            // The same id listed twice throws instead of one entry replacing the other.
            Assert.Throws<ArgumentException>(() => GameLevel.LoadGameLevelsFromConfig(JSON.Parse("[" + level + "," + level + "]").AsArray));

            // With no object called "Nowhere", parsing still returns the level, with a null
            // LevelObject and a logged error, and it is not final because it names a next level.
            GameLevel missing = GameLevel.LoadGameLevelsFromConfig(JSON.Parse("[{\"id\":\"Nowhere\",\"nextLevel\":\"Level A\"}]").AsArray)["Nowhere"];
            Assert.Null(missing.LevelObject);
            Assert.False(missing.IsFinalLevel());
            Assert.Contains("[error] Couldn't find game object for Nowhere", play.Output);
        }
    }

    [Fact]
    public void PlayerPhysics_StopsAtTheNearestHitOfAnyRayOnUnevenGroundAndWalls()
    {
        Engine.Reset();
        PlayerPhysics body = new GameObject("Body").AddComponent<PlayerPhysics>();
        body.CollisionMask = 1 << Scenes.CollisionLayer;
        // One frame passes so the new component is updated once before any block exists.
        Engine.Step(1);
        // The blocks are 0.2 wide and 1 tall. The two below have tops at y -1.5 and -0.6 and sit
        // off-centre at x -0.5 and 0.5. The two to the right have left edges at x 1.9 and 1.0, one
        // below and one above the body's centre. The expected distances stop at the nearer block,
        // to three decimal places.
        foreach (Vector2 place in new[] { new Vector2(-0.5f, -2), new Vector2(0.5f, -1.1f), new Vector2(2, -0.5f), new Vector2(1.1f, 0.5f) })
        {
            GameObject block = new GameObject("Block");
            block.layer = Scenes.CollisionLayer;
            block.AddComponent<BoxCollider2D>().size = new Vector2(0.2f, 1);
            block.transform.localPosition = place;
        }
        Assert.Equal(-0.095f, body.PerformVerticalHitTest(-2), 3);
        Assert.Equal(0.495f, body.PerformHorizontalHitTest(2), 3);
    }

    [Fact]
    public void PaneShuffler_MovesEveryPaneMapsBothWaysAndUnshuffles()
    {
        Engine.Reset();
        Rect[] rects = new Rect[4];
        for (int i = 0; i < 4; i++)
        {
            // i % 2 picks the column (x 0 or 0.5) and i < 2 picks the upper row (y 0.5), so the
            // four rects tile the viewport.
            rects[i] = new Rect(i % 2 * 0.5f, i < 2 ? 0.5f : 0, 0.5f, 0.5f);
            new GameObject("Camera " + i).AddComponent<Camera>().rect = rects[i];
        }
        PaneShuffler shuffler = new PaneShuffler(4);
        shuffler.ShufflePanes();
        for (int real = 0; real < 4; real++)
        {
            int screen = shuffler.RealPaneToScreenPane(real);
            // No pane may stay in place, the two mappings must invert each other, and each real
            // camera takes the rect of its screen slot.
            Assert.NotEqual(real, screen);
            Assert.Equal(real, shuffler.ScreenPaneToRealPane(screen));
            Assert.Equal(rects[screen], GameObject.Find("Camera " + real).camera.rect);
        }
        shuffler.UnshufflePanes();
        for (int i = 0; i < 4; i++)
        {
            Assert.Equal(i, shuffler.ScreenPaneToRealPane(i));
            Assert.Equal(rects[i], GameObject.Find("Camera " + i).camera.rect);
        }
    }

    [Fact]
    public void FourPanes_MouseSelectsTheQuarterAndOnlyOtherPanesAreCovered()
    {
        using (Play play = new Play())
        {
            play.EnterStage("Stage2", Mode.TimeTrial);
            // On the 1280 by 720 screen that the eye-tracker test restores, (960, 540) lies past
            // both halves, which selects screen pane 3.
            Engine.Mouse(960, 540);
            Assert.Equal(3, play.Stage.SelectedScreenPane);
            int selected = play.Level.SelectedPane;
            // After one frame, exactly the panes that are neither selected nor active carry a
            // PaneCover child.
            Engine.Step(1);
            for (int i = 0; i < 4; i++)
            {
                bool covered = GameObject.Find("Stage2-Level1/Pane " + i + "/PaneCover") != null;
                Assert.Equal(i != selected && i != play.Level.ActivePane, covered);
            }
        }
    }

    [Fact]
    public void AudioToggles_EffectsMusicAndMuteFollowTheirFlags()
    {
        using (Play play = new Play())
        {
            AudioController audio = Play.Find<AudioController>("Audio Controller");
            // With effects off, the jump prints nothing, and mute stays false while music plays.
            // Switching music off alone counts as mute, and ToggleMute stops both, then restores
            // effects.
            audio.ToggleSoundEffects();
            audio.PlayJumpSound();
            Assert.DoesNotContain("effect jump", play.Output);
            Assert.False(audio.isMute());
            audio.ToggleBackgroundMusic();
            Assert.True(audio.isMute());
            audio.ToggleBackgroundMusic();
            Assert.False(audio.isMute());
            Assert.True(audio.isBackgroundMusicPlaying());
            audio.ToggleMute();
            Assert.True(audio.isMute() && !audio.isSoundEffectsPlaying() && !audio.isBackgroundMusicPlaying());
            audio.ToggleMute();
            Assert.True(audio.isSoundEffectsPlaying());
        }
    }

    [Fact]
    public void Overlay_MedalThresholdsNextMedalTextAndLockedModes()
    {
        using (Play play = new Play())
        {
            play.Click("Start game");
            Engine.Step(2);
            OverworldController overworld = Play.Find<OverworldController>("Overworld Controller");
            overworld.activeDoor = Play.Find<OverworldDoorController>("Door Stage2");
            GameStageState state = GameController.Instance.GetStageState("Stage2");
            Func<string, string> text = name => Play.Find<TextMesh>("Overlay/" + name).text;

            // A best of 45 shows medal sprite 2 and 30 seconds as the next target. A best of 61
            // shows sprite 1 and 60 seconds.
            state.TimeTrialBestTime = 45;
            overworld.ApplyOverlayData();
            Assert.Equal("30 seconds", text("Next-Medal"));
            Assert.Equal("MedalSpriteSheet_2", Play.Find<SpriteRenderer>("Overlay/TT-Medal").sprite.name);

            state.TimeTrialBestTime = 61;
            // With activeMode 1, the perfect-path icon shows sprite 8.
            overworld.activeMode = 1;
            overworld.ApplyOverlayData();
            Assert.Equal("60 seconds", text("Next-Medal"));
            Assert.Equal("MedalSpriteSheet_1", Play.Find<SpriteRenderer>("Overlay/TT-Medal").sprite.name);
            Assert.Equal("GameModeSpriteSheet_8", Play.Find<SpriteRenderer>("Overlay/PP-Icon").sprite.name);

            // Once special modes are unlocked, mode 2 is named "Black Out"; a best of 40 shows
            // medal sprite 3, and the next-medal text is "-".
            state.SpecialModesUnlocked = true;
            state.BlackoutTimeTrialBestTime = 40;
            overworld.activeMode = 2;
            overworld.ApplyOverlayData();
            Assert.Equal("Black Out", text("Mode-Name"));
            Assert.Equal("-", text("Next-Medal"));
            Assert.Equal("40 seconds", text("Current-Best"));
            Assert.Equal("MedalSpriteSheet_3", Play.Find<SpriteRenderer>("Overlay/Current-Medal").sprite.name);
        }
    }

    [Fact]
    public void EyeTracker_InvalidFixationsKeepTheSelectionAndFourPaneGazeMapsToItsQuarter()
    {
        // The server runs before the Play opens, and the finally block stops it and resets the
        // shared static screen size even when an assertion fails.
        EyeTrackerServer server = new EyeTrackerServer();
        server.Start();
        try
        {
            using (Play play = new Play())
            {
                play.EnterStage("Stage2", Mode.TimeTrial);
                // Before any gaze arrives, screen pane 0 is selected. Each change gets 20 frames
                // to take effect. Gaze (0.9, 0.9) selects pane 3 and (0.1, 0.9) selects pane 2,
                // and a null gaze leaves pane 2 selected.
                Assert.Equal(0, play.Stage.SelectedScreenPane);
                server.Gaze = "0.9 0.9";
                Engine.Step(20);
                Assert.Equal(3, play.Stage.SelectedScreenPane);
                server.Gaze = "0.1 0.9";
                Engine.Step(20);
                Assert.Equal(2, play.Stage.SelectedScreenPane);
                server.Gaze = null;
                Engine.Step(20);
                Assert.Equal(2, play.Stage.SelectedScreenPane);

                // After the screen shrinks to 640 by 360, a gaze at (0.3, 0.3) still maps to a
                // quarter, pane 0.
                Screen.width = 640;
                Screen.height = 360;
                server.Gaze = "0.3 0.3";
                Engine.Step(20);
                Assert.Equal(0, play.Stage.SelectedScreenPane);
            }
        }
        finally
        {
            Screen.width = 1280;
            Screen.height = 720;
            server.Stop();
        }
    }
}
