using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Every test drives the one engine stand-in, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One run of the game through the start's scenes and prefabs, with its own persistent data path
/// and its console output captured.
/// </summary>
public sealed class Play : IDisposable
{
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "play-" + Guid.NewGuid().ToString("N"));
    readonly StringWriter output = new StringWriter();
    readonly TextWriter console = Console.Out;

    public Play(string save = null)
    {
        Console.SetOut(output);
        Engine.Reset();
        Application.persistentDataPath = Folder;
        if (save != null) File.WriteAllText(SaveFile, save);
        Scenes.Register();
        Engine.Open("Start");
        Engine.Step(2);
    }

    public string SaveFile { get { return Path.Combine(Application.persistentDataPath, "SaveGame.focalpoint"); } }
    public string Output { get { return output.ToString(); } }
    public string[] Buttons { get { return Engine.Drawn.Where(d => d.StartsWith("button")).Select(d => d.Split('"')[1]).ToArray(); } }
    public StageController Stage { get { return GameObject.Find("Stage Controller").GetComponent<StageController>(); } }
    public PaneCoordinator Level { get { return GameObject.FindWithTag("Level").GetComponent<PaneCoordinator>(); } }
    public GameObject Player { get { return GameObject.Find("Primary player"); } }

    public static T Find<T>(string path) where T : class { return GameObject.Find(path).GetComponent<T>(); }

    /// <summary>Clicks the middle of the button with this label in the last GUI pass.</summary>
    public void Click(string label)
    {
        string item = Engine.Drawn.First(d => d.StartsWith("button \"" + label + "\""));
        float[] rect = item.Substring(item.LastIndexOf('[') + 1).TrimEnd(']').Split(' ').Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
        Engine.Click(rect[0] + rect[2] / 2, rect[1] + rect[3] / 2);
    }

    public void Walk(KeyCode key, int frames)
    {
        Engine.Hold(key);
        Engine.Step(frames);
        Engine.Release(key);
    }

    /// <summary>Points the mouse at the screen place that shows this real pane of a two-pane stage.</summary>
    public void Look(int realPane)
    {
        Engine.Mouse((Stage.GetScreenPane(realPane) + 0.5f) * Screen.width / 2, Screen.height / 2);
    }

    public void EnterStage(string stage, StageController.GameMode mode)
    {
        GameController.Instance.LoadStage(stage, mode);
        Engine.Step(10);
    }

    /// <summary>From the menu to the first door, whose overlay it opens, then into Stage1.</summary>
    public void EnterStage1ThroughItsDoor()
    {
        Click("Start game");
        Engine.Step(2);
        Walk(KeyCode.RightArrow, 25);
        Engine.Step(30);
        Engine.Press(KeyCode.UpArrow);
        Engine.Step(20);
        Engine.Press(KeyCode.UpArrow);
        Engine.Step(10);
    }

    /// <summary>A Stage1 level: into pane 1 for its key, back into pane 0 to its door, and up.</summary>
    public void RunLevel()
    {
        Look(1);
        Walk(KeyCode.RightArrow, 125);
        Look(0);
        Walk(KeyCode.RightArrow, 230);
        Engine.Press(KeyCode.UpArrow);
    }

    public void Dispose()
    {
        if (!Engine.HasQuit) Application.Quit();
        Console.SetOut(console);
        Directory.Delete(Folder, true);
    }
}
