// Stand-in for Unity's assets and Resources (not Unity itself): files in the Resources folder beside
// the program (.json as TextAssets, .wav as AudioClips, PNG sheets cut into square
// sprites of their height) and the prefabs the host registers.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text;
    }

    public class AudioClip : Object { }

    public class Sprite : Object { }

    public class Texture : Object
    {
        public int width;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
        }

        /// <summary>Takes the size from a PNG's header; false for anything else.</summary>
        public bool LoadImage(byte[] data)
        {
            return PngSize(data, out width, out int height);
        }

        internal static bool PngSize(byte[] data, out int width, out int height)
        {
            width = height = 0;
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(signature)) return false;
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    public class GUISkin : Object
    {
        public GUIStyle label = new GUIStyle();
        public GUIStyle button = new GUIStyle();
    }

    public enum FontStyle { Normal, Bold }

    public enum TextAnchor { MiddleLeft, MiddleCenter }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
        }
    }

    /// <summary>Records what a pass draws; a pending click inside a button's rect makes it return true once.</summary>
    public static class GUI
    {
        public static GUISkin skin = new GUISkin();

        public static void Label(Rect position, string text) { Engine.drawing.Add("label \"" + text + "\" " + position); }
        public static void Label(Rect position, string text, GUIStyle style) { Label(position, text); }
        public static void DrawTexture(Rect position, Texture image) { Engine.drawing.Add("texture " + (image == null ? "(none)" : image.name) + " " + position); }

        public static bool Button(Rect position, string text)
        {
            Engine.drawing.Add("button \"" + text + "\" " + position);
            if (Input.click.HasValue && position.Contains(Input.click.Value))
            {
                Input.click = null;
                return true;
            }
            return false;
        }
    }

    public static class Resources
    {
        static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static Object Load(string path)
        {
            if (Engine.prefabs.TryGetValue(path, out GameObject prefab)) return prefab;
            string file = Path.Combine(Folder, path);
            if (File.Exists(file + ".json")) return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file + ".json") };
            if (File.Exists(file + ".wav")) return new AudioClip { name = Path.GetFileName(path) };
            return null;
        }

        public static T Load<T>(string path) where T : Object { return Load(path) as T; }

        /// <summary>Sprites: a PNG sheet cut into square frames of its height.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string file = Path.Combine(Folder, path + ".png");
            if (typeof(T) != typeof(Sprite) || !File.Exists(file) || !Texture2D.PngSize(File.ReadAllBytes(file), out int width, out int height)) return new T[0];
            return Enumerable.Range(0, width / height).Select(i => (T)(Object)new Sprite { name = path + "_" + i }).ToArray();
        }
    }
}
