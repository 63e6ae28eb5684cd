// The start: does the host's part for the game's scripts. It registers the scenes and prefabs with
// the UnityEngine stand-in, opens "Start", then applies one typed command a line and steps frames.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// Applies the host side of each command to the Engine and prints the result: the menu and GUI
/// after every line, and objects on demand.
/// </summary>
public static class Program
{
    const string Help = "commands: press KEY..., hold KEY, release KEY, mouse X Y, click X Y, wait N, show, quit";

    public static void Main()
    {
        Scenes.Register();
        Engine.Open("Start");
        // One frame loads the menu, one draws it.
        Engine.Step(2);
        // PrintDrawn shows only what the last OnGUI pass drew, so the two frames above must run
        // before it has anything to list.
        PrintDrawn();
        string line;
        // HasQuit is checked before reading, so a quit command ends the loop without waiting for
        // another line; end of input (null) ends it too.
        while (!Engine.HasQuit && (line = Console.ReadLine()) != null)
        {
            try
            {
                // Split drops empty entries, so extra spaces are harmless and a blank line gives
                // no words, which Run ignores. A missing argument, a bad number or an unknown word
                // or key throws one of the caught exceptions and prints Help instead.
                Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                Console.WriteLine("? " + Help);
            }
            PrintDrawn();
        }
        // When input ends without a quit command, Application.Quit is still called, just as the
        // quit command calls it.
        if (!Engine.HasQuit) Application.Quit();
    }

    static void Run(string[] words)
    {
        if (words.Length == 0) return;
        switch (words[0])
        {
            // Each key named after press gets its own down frame and then its own up frame, in the
            // order given. A bare press does nothing.
            case "press": foreach (string key in words.Skip(1)) Engine.Press(Key(key)); break;
            case "hold": Engine.Hold(Key(words[1])); break;
            case "release": Engine.Release(Key(words[1])); break;
            case "mouse": Engine.Mouse(Number(words[1]), Number(words[2])); break;
            case "click": Engine.Click(Number(words[1]), Number(words[2])); break;
            case "wait": Engine.Step(int.Parse(words[1])); break;
            case "show": Show(); break;
            case "quit": Application.Quit(); break;
            default: throw new ArgumentException(words[0]);
        }
    }

    /// <summary>A KeyCode name; up, down, left and right name the arrows.</summary>
    static KeyCode Key(string name)
    {
        // The arrow form is tried first and case is ignored, so "up" gives UpArrow. Any other name
        // goes to Enum.Parse, which throws ArgumentException for an unknown name.
        if (Enum.TryParse(name + "Arrow", true, out KeyCode arrow)) return arrow;
        return Enum.Parse<KeyCode>(name, true);
    }

    /// <summary>
    /// Invariant culture makes "1.5" parse the same under any system locale.
    /// </summary>
    static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }

    static void PrintDrawn()
    {
        // A timeScale of 0 is what marks the game as paused.
        Console.WriteLine("== " + Application.loadedLevelName + (Time.timeScale == 0 ? " (paused)" : ""));
        foreach (string item in Engine.Drawn) Console.WriteLine("gui " + item);
    }

    static void Show()
    {
        // Only active objects are listed, and one object may print up to three lines: sprite, text
        // and camera.
        foreach (GameObject go in Engine.Active())
        {
            string where = go.name + " at " + go.transform.position;
            SpriteRenderer sprite = go.GetComponent<SpriteRenderer>();
            TextMesh text = go.GetComponent<TextMesh>();
            Camera camera = go.GetComponent<Camera>();
            if (sprite != null) Console.WriteLine("sprite " + where + " scale " + go.transform.localScale + " " + (sprite.sprite == null ? "-" : sprite.sprite.name) + " alpha " + sprite.color.a.ToString("0.00", CultureInfo.InvariantCulture));
            if (text != null) Console.WriteLine("text " + where + " \"" + text.text + "\" alpha " + text.color.a.ToString("0.00", CultureInfo.InvariantCulture));
            if (camera != null) Console.WriteLine("camera " + go.name + " " + camera.rect + " " + (camera.enabled ? "on" : "off"));
        }
    }
}
