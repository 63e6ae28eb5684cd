/*
 * Runs the whole game headlessly under xUnit. Each test opens a Play in a using block, feeds keys,
 * clicks and mouse positions through Engine, and advances frames with Engine.Step. It then checks
 * the loaded scene, the menu buttons, objects found by name or by hierarchy path, the save file
 * and the printed output. Application.LoadLevel only takes effect at the end of a frame, so most
 * actions are followed by a Step. A Play given a JSON string starts from that save, so two Plays
 * in one test check what survives a restart.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;
using Mode = StageController.GameMode;

/// <summary>One test for each thing the game does, through the start's scenes and typed-style input.</summary>
public class JobTests
{
    /// <summary>
    /// Reads the text of a TextMesh whose object has the given name and a parent named Overlay, the
    /// overlay shown at an overworld door.
    /// </summary>
    static string Text(string name) { return Play.Find<TextMesh>("Overlay/" + name).text; }

    [Fact]
    public void Start_CreatesOneGameControllerAndMovesOnToTheMenu()
    {
        using (Play play = new Play())
        {
            // A fresh Play is expected to be on the menu already, with the audio and eye-tracker
            // controllers in place.
            Assert.Equal("MenuScene", Application.loadedLevelName);
            Assert.NotNull(GameObject.Find("Audio Controller"));
            Assert.NotNull(GameObject.Find("Eye-Tracker Controller"));
            play.Click("Credits");
            // Two frames are stepped because LoadLevel only records the level, and the switch
            // happens at the end of a frame.
            Engine.Step(2);
            Assert.Equal("Credits", Application.loadedLevelName);
            // Exactly one Game Controller is active after the scene changes, so reloading scenes
            // has not added a second one.
            Assert.Single(Engine.Active(), go => go.name == "Game Controller");
        }
    }

    [Fact]
    public void Menu_StartsContinuesAsksBeforeANewGameAndQuitSaves()
    {
        using (Play play = new Play())
        {
            // With no save yet the first button reads Start game; after a visit to the overworld
            // it reads Continue game instead.
            Assert.Equal(new[] { "Start game", "New game", "Credits", "Quit game" }, play.Buttons);
            play.Click("New game");
            Engine.Step(1);
            // New game asks for confirmation first, and No goes back to the menu buttons.
            Assert.Equal(new[] { "No", "Yes" }, play.Buttons);
            play.Click("No");
            Engine.Step(1);
            play.Click("Start game");
            Engine.Step(1);
            Assert.Equal("Overworld", Application.loadedLevelName);
            Application.LoadLevel("MenuScene");
            Engine.Step(2);
            Assert.Equal("Continue game", play.Buttons[0]);
            play.Click("Quit game");
            // Application.Quit sends OnApplicationQuit before it sets HasQuit, so the save is
            // expected on disk right away, with no frame stepped.
            Assert.True(Engine.HasQuit);
            Assert.Contains("\"Stage1\"", File.ReadAllText(play.SaveFile));
        }
        using (Play play = new Play("{\"StageStates\":{\"Stage1\":{\"Unlocked\":true}}}"))
        {
            play.Click("New game");
            Engine.Step(1);
            play.Click("Yes");
            // Yes replaces the stored save, which had Stage1 unlocked, with an empty one: no stage
            // states, a null door and mode 0.
            Assert.Equal("{\"StageStates\":{},\"LastActiveDoor\":null,\"LastActiveMode\":0}", File.ReadAllText(play.SaveFile));
            Assert.Equal("Overworld", Application.loadedLevelName);
        }
    }

    [Fact]
    public void Credits_DrawsTheRowsAndEscapeOrAClickReturns()
    {
        using (Play play = new Play())
        {
            play.Click("Credits");
            Engine.Step(1);
            Assert.Contains("label \"Developers\"", string.Join("\n", Engine.Drawn));
            Assert.Contains("label \"Artist Alpha\"", string.Join("\n", Engine.Drawn));
            // Escape and, on a second visit, a click at (10, 10) each lead back to the menu.
            Engine.Press(KeyCode.Escape);
            Assert.Equal("MenuScene", Application.loadedLevelName);
            Engine.Step(1);
            play.Click("Credits");
            Engine.Step(1);
            Engine.Click(10, 10);
            Assert.Equal("MenuScene", Application.loadedLevelName);
        }
    }

    [Fact]
    public void Save_IsWrittenOnQuitAndReadAtTheNextStart()
    {
        string saved;
        using (Play play = new Play())
        {
            // This changes the value in memory only; quitting writes it, and the second Play must
            // read 7 back.
            GameController.Instance.GetStageState("Stage2").PerfectPathBestResult = 7;
            play.Click("Quit game");
            saved = File.ReadAllText(play.SaveFile);
        }
        using (Play play = new Play(saved))
        {
            Assert.Equal(7, GameController.Instance.GetStageState("Stage2").PerfectPathBestResult);
            Assert.Equal("Continue game", play.Buttons[0]);
        }
    }

    [Fact]
    public void Overworld_WalksToADoorShowsItsOverlayEntersAndRemembersIt()
    {
        using (Play play = new Play())
        {
            play.EnterStage1ThroughItsDoor();
            Assert.Equal("Stage1", Application.loadedLevelName);
            Assert.Equal(Mode.TimeTrial, play.Stage.Mode);
            // Back in the overworld the player is expected at Stage1's door, x 10, and Stage2's
            // door stays shut because Stage1 is not finished.
            GameController.Instance.LoadOverworld();
            Engine.Step(20);
            Transform player = GameObject.Find("SimplePlayer(Clone)").transform;
            Assert.Equal(10, player.position.x);
            Assert.False(Play.Find<OverworldDoorController>("Door Stage2").isOpen);
            Engine.Press(KeyCode.UpArrow);
            // The overlay opened with UpArrow is checked after 15 frames, at full alpha 1, with
            // the stage, mode and next medal filled in.
            Engine.Step(15);
            Assert.Equal("Stage 1 - 2x1", Text("Stage-Name"));
            Assert.Equal("Time Trial", Text("Mode-Name"));
            Assert.Equal("Complete Time Trial Mode", Text("Next-Medal"));
            Assert.Equal(1, Play.Find<SpriteRenderer>("Overlay").color.a);
            play.Walk(KeyCode.RightArrow, 300);
            // Precision 1 rounds both values to one decimal place before comparing; it is not a
            // tolerance of 1. For example, a player at x 310 needs a camera at 300.0.
            Assert.Equal(player.position.x - 10, GameObject.FindWithTag("MainCamera").transform.position.x, 1);
        }
    }

    [Fact]
    public void UnlockCode_OpensEveryDoorAndModeAndShiftCyclesTheModes()
    {
        using (Play play = new Play())
        {
            play.Click("Start game");
            Engine.Step(2);
            // After the whole eleven-key sequence ending with Return, Stage2's door is open
            // without Stage1 having been played.
            KeyCode[] code = { KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow,
                KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.B, KeyCode.A, KeyCode.Return };
            foreach (KeyCode key in code) Engine.Press(key);
            Assert.True(Play.Find<OverworldDoorController>("Door Stage2").isOpen);
            play.Walk(KeyCode.RightArrow, 25);
            Engine.Step(30);
            Engine.Press(KeyCode.UpArrow);
            // On the door overlay, the first LeftShift shows Perfect Path and the second shows
            // Time Trial again.
            Engine.Press(KeyCode.LeftShift);
            Assert.Equal("Perfect Path", Text("Mode-Name"));
            Engine.Press(KeyCode.LeftShift);
            Assert.Equal("Time Trial", Text("Mode-Name"));
            Application.Quit();
            // Counts the flag in the raw JSON: exactly two stage states must carry
            // SpecialModesUnlocked true.
            Assert.Equal(2, Regex.Matches(File.ReadAllText(play.SaveFile), "\"SpecialModesUnlocked\":true").Count);
        }
    }

    [Fact]
    public void Stage_SpawnsJumpsAndWalksIntoTheSelectedPane()
    {
        using (Play play = new Play())
        {
            play.EnterStage("Stage1", Mode.TimeTrial);
            // The player spawns in Pane 0 at local x 16. A jump lifts it above y 2 within 5
            // frames, and 60 more frames land it.
            Assert.Equal("Pane 0", play.Player.transform.parent.name);
            Assert.Equal(16, play.Player.transform.localPosition.x);
            Engine.Press(KeyCode.Space);
            Engine.Step(5);
            Assert.True(play.Player.transform.localPosition.y > 2);
            Engine.Step(60);
            Assert.True(play.Player.GetComponent<PlayerPhysics>().Grounded);
            // Looking at pane 1 selects it. In Time Trial both cameras stay on, unlike Blackout
            // below.
            play.Look(1);
            Assert.Equal(1, play.Level.SelectedPane);
            Assert.True(Play.Find<Camera>("Camera 0").enabled && Play.Find<Camera>("Camera 1").enabled);
            Assert.Contains(Engine.Active(), go => go.name == "Tracking player");
            Assert.All(Engine.Active().Where(go => go.name == "Tracking player"), copy => Assert.Equal("Pane 1", copy.transform.parent.name));
            Assert.Equal("player-idle_5", play.Player.GetComponent<SpriteRenderer>().sprite.name);
            // Walking 125 frames to the right carries the player across into Pane 1, counted as
            // one transition.
            play.Walk(KeyCode.RightArrow, 125);
            Assert.Equal("Pane 1", play.Player.transform.parent.name);
            Assert.Equal(1, play.Level.PaneTransitionCount);
        }
    }

    [Fact]
    public void Key_OpensTheDoorWhichLeadsToTheNextLevel()
    {
        using (Play play = new Play())
        {
            play.EnterStage("Stage1", Mode.TimeTrial);
            // A Find path matches names up the parents, so this is the door in Pane 0 of Level1.
            DoorController door = Play.Find<DoorController>("Stage1-Level1/Pane 0/Door");
            Assert.False(door.isOpen);
            play.Look(1);
            play.Walk(KeyCode.RightArrow, 125);
            // Picking up the key in Pane 1 removes the key and opens the door in Pane 0.
            Assert.Null(GameObject.Find("Stage1-Level1/Pane 1/Key"));
            Assert.True(door.isOpen);
            play.Look(0);
            play.Walk(KeyCode.RightArrow, 230);
            Engine.Press(KeyCode.UpArrow);
            // Entering the open door removes Level1 and places the Primary player in Level2's Pane
            // 0.
            Assert.Null(GameObject.Find("Stage1-Level1"));
            Assert.NotNull(GameObject.Find("Stage1-Level2/Pane 0/Primary player"));
        }
    }

    [Fact]
    public void GravitySwitch_ReversesGravityAndTurnsThePlayerOver()
    {
        using (Play play = new Play())
        {
            play.EnterStage("Stage1", Mode.TimeTrial);
            // The gravity switch lies to the left of the spawn. Once used, gravity points up
            // (GravDir -1), the player rises above local y 16, and its y scale turns negative.
            play.Walk(KeyCode.LeftArrow, 60);
            Engine.Step(10);
            Engine.Press(KeyCode.UpArrow);
            Engine.Step(60);
            Assert.Equal(-1, play.Level.GravDir);
            Assert.True(play.Player.transform.localPosition.y > 16);
            Assert.True(play.Player.transform.localScale.y < 0);
        }
    }

    [Fact]
    public void TimeTrial_RecordsTheTimeUnlocksSavesAndTheOverlayShowsTheMedal()
    {
        using (Play play = new Play())
        {
            play.EnterStage1ThroughItsDoor();
            // Two RunLevel calls play the stage's two levels and end back in the overworld.
            play.RunLevel();
            play.RunLevel();
            Assert.Equal("Overworld", Application.loadedLevelName);
            GameStageState state = GameController.Instance.GetStageState("Stage1");
            // The best time must be between 5 and 20 seconds. The save must hold the same float
            // written with the invariant culture, so a comma decimal separator in the current
            // culture cannot break the Contains check.
            Assert.InRange(state.TimeTrialBestTime, 5, 20);
            Assert.True(state.SpecialModesUnlocked);
            Assert.True(GameController.Instance.GetStageState("Stage2").Unlocked);
            Assert.Contains("\"TimeTrialBestTime\":" + state.TimeTrialBestTime.ToString(System.Globalization.CultureInfo.InvariantCulture), File.ReadAllText(play.SaveFile));
            Engine.Step(10);
            Engine.Press(KeyCode.UpArrow);
            // Reopening Stage1's overlay shows medal sprite 3 and the best time in seconds.
            Assert.Equal("MedalSpriteSheet_3", Play.Find<SpriteRenderer>("Overlay/Current-Medal").sprite.name);
            Assert.EndsWith(" seconds", Text("Current-Best"));
        }
    }

    [Fact]
    public void PerfectPathCountsTransitionsAndBlackOutShowsOnlyTheLookedAtPane()
    {
        using (Play play = new Play())
        {
            play.EnterStage("Stage1", Mode.PerfectPath);
            play.RunLevel();
            play.RunLevel();
            // Perfect Path keeps the number of pane transitions over both levels, here 4.
            Assert.Equal(4, GameController.Instance.GetStageState("Stage1").PerfectPathBestResult);
        }
        using (Play play = new Play())
        {
            play.EnterStage("Stage1", Mode.Blackout);
            play.Look(1);
            // In Blackout only the camera of the looked-at pane is on.
            Assert.False(Play.Find<Camera>("Camera 0").enabled);
            Assert.True(Play.Find<Camera>("Camera 1").enabled);
            play.RunLevel();
            play.RunLevel();
            Assert.InRange(GameController.Instance.GetStageState("Stage1").BlackoutTimeTrialBestTime, 5, 20);
        }
    }

    [Fact]
    public void Shuffle_AShuffleableLevelSwapsThePanesAndAPlainOneDoesNot()
    {
        using (Play play = new Play())
        {
            play.EnterStage("Stage1", Mode.TimeTrial);
            // Level1 starts unshuffled: camera 0's viewport starts at x 0, and screen pane 0 shows
            // pane 0.
            Assert.Equal(0, Play.Find<Camera>("Camera 0").rect.x);
            Assert.Equal(0, play.Stage.GetScreenPane(0));
            play.RunLevel();
            // After Level1 the next level is shuffled: camera 0 moves to x 0.5 and camera 1 to x
            // 0, so screen pane 0 now shows pane 1.
            Assert.Equal(0.5f, Play.Find<Camera>("Camera 0").rect.x);
            Assert.Equal(0, Play.Find<Camera>("Camera 1").rect.x);
            Assert.Equal(1, play.Stage.GetScreenPane(0));
        }
    }

    [Fact]
    public void PauseMenu_StopsTimeAndOffersItsPanelsInAStageAndTheOverworld()
    {
        using (Play play = new Play())
        {
            play.EnterStage("Stage1", Mode.TimeTrial);
            Engine.Press(KeyCode.Escape);
            // Pausing sets timeScale to 0 and pauses the stage music. The stage menu offers Reset
            // Stage, and behind Quit it offers Stage Select; the overworld menu lacks both.
            Assert.Equal(0, Time.timeScale);
            Assert.Contains("[audio] pause maintheme", play.Output);
            Assert.Equal(new[] { "Continue Game", "Reset Stage", "Calibrate Eye-Tracker", "Settings", "Quit" }, play.Buttons);
            play.Click("Settings");
            Engine.Step(1);
            Assert.Equal(new[] { "Sound effects: ON", "Background music: ON", "Mute: OFF", "EyeTracker Connected: NO", "Back" }, play.Buttons);
            play.Click("Back");
            Engine.Step(1);
            play.Click("Quit");
            Engine.Step(1);
            Assert.Equal(new[] { "Back", "Stage Select", "Main Menu", "Quit Game" }, play.Buttons);
            play.Click("Stage Select");
            Engine.Step(1);
            // Leaving through Stage Select restores timeScale 1.
            Assert.Equal("Overworld", Application.loadedLevelName);
            Assert.Equal(1, Time.timeScale);
            Engine.Press(KeyCode.Escape);
            Assert.Equal(new[] { "Continue Game", "Calibrate Eye-Tracker", "Settings", "Quit" }, play.Buttons);
            play.Click("Quit");
            Engine.Step(1);
            Assert.Equal(new[] { "Back", "Main Menu", "Quit Game" }, play.Buttons);
        }
    }

    [Fact]
    public void PauseMenu_ResetStageReloadsItAndContinueResumes()
    {
        using (Play play = new Play())
        {
            play.EnterStage("Stage1", Mode.TimeTrial);
            play.Walk(KeyCode.RightArrow, 20);
            Engine.Press(KeyCode.Escape);
            play.Click("Reset Stage");
            Engine.Step(5);
            // Reset Stage puts the player back at x 16 after it had walked away, and time runs
            // again.
            Assert.Equal(16, play.Player.transform.localPosition.x);
            Assert.Equal(1, Time.timeScale);
            Engine.Press(KeyCode.Escape);
            play.Click("Continue Game");
            Assert.Equal(1, Time.timeScale);
            // Continue must resume the stage music, and that must be the last audio line printed.
            Assert.EndsWith("[audio] play maintheme", play.Output.Trim());
        }
    }

    [Fact]
    public void Audio_StageMusicOneOverworldThemeEffectsAndMute()
    {
        using (Play play = new Play())
        {
            play.Click("Credits");
            Engine.Step(1);
            Engine.Press(KeyCode.Escape);
            Engine.Step(1);
            play.Click("Start game");
            Engine.Step(1);
            // Going to Credits and back before Start game still leaves a single play of the
            // overworld theme.
            Assert.Single(Regex.Matches(play.Output, "play overworldtheme"));
            play.EnterStage("Stage2", Mode.TimeTrial);
            Assert.Contains("[audio] play DST-Raiser", play.Output);
            Engine.Press(KeyCode.Space);
            Assert.Single(Regex.Matches(play.Output, "effect jump"));
            // Sixty frames land the first jump. After M mutes the sound, a second jump adds no
            // jump effect line.
            Engine.Step(60);
            Engine.Press(KeyCode.M);
            Engine.Press(KeyCode.Space);
            Assert.Single(Regex.Matches(play.Output, "effect jump"));
        }
    }

    [Fact]
    public void EyeTracker_GazeAutoPauseCalibrationImageAndFallBackToTheMouse()
    {
        EyeTrackerServer server = new EyeTrackerServer();
        // Gaze is sent as two fractions; at x 0.8 the game is expected to select pane 1 once the
        // stage starts.
        server.Gaze = "0.8 0.5";
        server.Start();
        try
        {
            using (Play play = new Play())
            {
                EyeTrackerController tracker = Play.Find<EyeTrackerController>("Eye-Tracker Controller");
                Assert.True(tracker.usingEyeTracker);
                play.EnterStage("Stage1", Mode.TimeTrial);
                Assert.Equal(1, play.Level.SelectedPane);
                server.Gaze = null;
                // With no gaze, 260 frames bring up the auto-pause message about the eyes.
                Engine.Step(260);
                Assert.Contains("cannot see your eyes", string.Join("\n", Engine.Drawn));
                play.Click("Continue Game");
                Engine.Step(1);
                Engine.Press(KeyCode.Escape);
                play.Click("Calibrate Eye-Tracker");
                // The sleeps let wall-clock time pass, along with the server's traffic, between
                // the stepped frames.
                Thread.Sleep(2100);
                Engine.Step(15);
                play.Click("End calibration");
                Thread.Sleep(100);
                string commands = string.Join("\n", server.Commands);
                // These are the commands the game must have sent: show and start calibration, hide
                // it at the end, and switch on image sending.
                foreach (string command in new[] { "CALIBRATE_SHOW\" STATE=\"1", "CALIBRATE_START\" STATE=\"1", "CALIBRATE_SHOW\" STATE=\"0", "ENABLE_SEND_IMAGE\" STATE=\"1" })
                    Assert.Contains(command, commands);
                // The picture received through image sending is expected to be 4 pixels wide.
                Assert.Equal(4, Play.Find<PauseMenu>("Pause Menu").eyeTrackerPicture.width);
                // Stopping the server drops the connection, and two frames later the game falls
                // back to the mouse. A mouse at (100, 100), measured from the bottom left of the
                // 1280-wide screen, then selects pane 0.
                server.Stop();
                Engine.Step(2);
                Assert.False(tracker.usingEyeTracker);
                Engine.Press(KeyCode.Escape);
                Engine.Mouse(100, 100);
                Assert.Equal(0, play.Level.SelectedPane);

                // A listener on the tracker port accepts the game's new connection and closes it
                // at once.
                TcpListener closing = new TcpListener(IPAddress.Any, EyeTrackerServer.Port);
                closing.Start();
                tracker.CreateEyeTrackerConnection();
                closing.AcceptTcpClient().Close();
                closing.Stop();
                // Stepping runs on another task, so a read that blocks on the closed connection
                // fails this assert after 5 seconds instead of hanging the run. The game must then
                // report no tracker.
                Assert.True(Task.Run(() => Engine.Step(2)).Wait(5000), "a cleanly closed connection hangs the game");
                Assert.False(tracker.usingEyeTracker);
            }
        }
        finally
        {
            // Stops the server even when an assert fails, so the port is not left held for other
            // tests.
            server.Stop();
        }
    }
}
