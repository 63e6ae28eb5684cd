// The start's stand-in for the engine's scene files and prefabs: each builder makes only the
// objects that the scripts look up, with the inspector values they need.
using System;
using System.IO;
using System.Linq;
using SimpleJSON;
using UnityEngine;

public static class Scenes
{
    /// <summary>
    /// Ground puts floors and ceilings on this layer, and PlayerPrefab turns it into the mask bit 1
    /// &lt;&lt; 8 = 256 that PlayerPhysics collides with.
    /// </summary>
    public const int CollisionLayer = 8;
    /// <summary>
    /// Kept apart from CollisionLayer, so the player is not in its own collision mask.
    /// </summary>
    public const int PlayerLayer = 9;

    /// <summary>Panes lie this far apart, so one pane's tracking copies don't touch another's platforms.</summary>
    public const float PaneSpacing = 100;

    /// <summary>
    /// Scenes and prefabs must be registered before Engine.Open builds the first scene.
    /// </summary>
    public static void Register()
    {
        Engine.AddScene("Start", Loader);
        Engine.AddScene("MenuScene", Menu);
        Engine.AddScene("Credits", CreditsScene);
        Engine.AddScene("Overworld", Overworld);
        foreach (string stage in StageIds())
        {
            // foreach gives each pass its own variable, so each closure builds its own stage
            // rather than the last one listed.
            Engine.AddScene(stage, () => Stage(stage));
        }
        PlayerPrefab<PlayerController>("Player");
        PlayerPrefab<SimplePlayerController>("SimplePlayer");
    }

    /// <summary>One stage per Resources/Configuration/StageN.json.</summary>
    public static string[] StageIds()
    {
        string folder = Path.Combine(AppContext.BaseDirectory, "Resources", "Configuration");
        // Ordering by length first puts Stage2 before Stage10, which plain string order would
        // reverse. Directory.GetFiles throws if the folder is missing.
        return Directory.GetFiles(folder, "Stage*.json").Select(Path.GetFileNameWithoutExtension).OrderBy(id => id.Length).ThenBy(id => id).ToArray();
    }

    /// <summary>
    /// PlayerPhysics and BoxCollider2D are read here without being added, so they must already be
    /// on the object once T is added. SimplePlayerController asks for PlayerPhysics through
    /// RequireComponent.
    /// </summary>
    static void PlayerPrefab<T>(string name) where T : Component
    {
        GameObject player = Engine.AddPrefab(name);
        player.tag = "Player";
        player.layer = PlayerLayer;
        player.AddComponent<SpriteRenderer>();
        player.AddComponent<T>();
        player.GetComponent<PlayerPhysics>().CollisionMask = 1 << CollisionLayer;
        // Both prefabs take the collider size from PlayerController's constants.
        player.GetComponent<BoxCollider2D>().size = new Vector2(PlayerController.PlayerWidth, PlayerController.PlayerHeight);
    }

    static GameObject Make(string name, GameObject parent, float x, float y)
    {
        GameObject go = new GameObject(name);
        // The parent is set before localPosition, so x and y are offsets from the parent. A floor
        // at local x 16 in the pane at x 200 lands at world x 216.
        if (parent != null) go.transform.parent = parent.transform;
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    /// <summary>
    /// A collider that only raises trigger messages, with a renderer for its picture.
    /// </summary>
    static GameObject Trigger(string name, GameObject parent, float x, float y, float width, float height)
    {
        GameObject go = Make(name, parent, x, y);
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        box.isTrigger = true;
        go.AddComponent<SpriteRenderer>();
        return go;
    }

    /// <summary>
    /// A solid, non-trigger collider on CollisionLayer with no renderer.
    /// </summary>
    static void Ground(string name, GameObject parent, float x, float y, float width, float height)
    {
        GameObject go = Make(name, parent, x, y);
        go.layer = CollisionLayer;
        go.AddComponent<BoxCollider2D>().size = new Vector2(width, height);
    }

    static Texture Picture(string name)
    {
        return new Texture { name = name };
    }

    /// <summary>
    /// Each scene builder starts with this object.
    /// </summary>
    static void Loader()
    {
        Make("Game Controller Loader", null, 0, 0).AddComponent<GameControllerLoader>();
    }

    static void Menu()
    {
        Loader();
        MenuController menu = Make("Menu", null, 0, 0).AddComponent<MenuController>();
        menu.backgroundTexture = Picture("menu-background");
        menu.gazeptLogo = Picture("logo");
        menu.menuSkin = new GUISkin();
    }

    static void CreditsScene()
    {
        Loader();
        Make("Credits", null, 0, 0).AddComponent<Credits>().background = Picture("credits-background");
    }

    static void PauseMenu()
    {
        PauseMenu pause = Make("Pause Menu", null, 0, 0).AddComponent<PauseMenu>();
        pause.menuSkin = new GUISkin();
        pause.pauseBackground = Picture("pause-background");
        pause.priveriaLogo = Picture("logo");
    }

    static void Overworld()
    {
        Loader();
        Make("Overworld Controller", null, 0, 0).AddComponent<OverworldController>();
        string[] stages = StageIds();
        for (int i = 0; i < stages.Length; i++)
        {
            // Doors stand at x = 10, 20, 30, and so on. With y 2 and height 4, each door's bottom
            // rests at y 0.
            GameObject door = Trigger("Door " + stages[i], null, 10 * (i + 1), 2, 2, 4);
            door.tag = "Door";
            OverworldDoorController doorController = door.AddComponent<OverworldDoorController>();
            doorController.target = stages[i];
            // The first stage is open from the start.
            doorController.isOpen = (i == 0);
        }
        // Centred at x 30 with width 100, the ground spans x -20 to 80, and its top is at y 0.
        Ground("Ground", null, 30, -0.5f, 100, 1);
        GameObject camera = Make("Main Camera", null, 0, 5);
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();

        GameObject overlay = Make("Overlay", null, 0, 10.45f);
        overlay.AddComponent<SpriteRenderer>();
        foreach (string text in new[] { "Stage-Name", "Mode-Name", "Mode-Description", "Next-Medal", "Current-Best" })
        {
            Make(text, overlay, 0, 0).AddComponent<TextMesh>();
        }
        foreach (string icon in new[] { "TT-Icon", "PP-Icon", "BO-Icon", "TT-Medal", "PP-Medal", "BO-Medal", "Current-Medal" })
        {
            Make(icon, overlay, 0, 0).AddComponent<SpriteRenderer>();
        }
        PauseMenu();
    }

    /// <summary>
    /// Per level: a root named by its id with a PaneCoordinator, its panes (cover, floor, ceiling),
    /// a key in the last pane and a door in the first; a gravity switch in the first level. Then a
    /// camera per pane. StageController fills in each coordinator's start and counts.
    /// </summary>
    static void Stage(string stage)
    {
        Loader();
        // Resources.Load gives null for a missing file, so .text would throw. The id comes from
        // StageIds, which finds the file.
        JSONNode config = JSON.Parse(Resources.Load<TextAsset>("Configuration/" + stage).text);
        int paneCount = config["paneCount"].AsInt;
        bool firstLevel = true;
        // The flag puts the gravity switch only in the first level of the configuration's order.
        foreach (JSONNode level in config["levels"].AsArray)
        {
            GameObject root = Make(level["id"].Value, null, 0, 0);
            root.tag = "Level";
            root.AddComponent<PaneCoordinator>();
            GameObject[] panes = new GameObject[paneCount];
            for (int i = 0; i < paneCount; i++)
            {
                // Pane i lies at x = i * 100.
                panes[i] = Make("Pane " + i, root, i * PaneSpacing, 0);
                Make("PaneCover", panes[i], PaneCoordinator.PaneWidth / 2, PaneCoordinator.PaneHeight / 2).AddComponent<SpriteRenderer>();
                // Floor and ceiling are a pane deep, so a copy a pane above or below stays inside them.
                Ground("Floor", panes[i], 16, -9, 32, 18);
                Ground("Ceiling", panes[i], 16, 27, 32, 18);
            }
            // With one pane, the key and the door share it. A paneCount of 0 makes this index -1
            // and throws.
            GameObject key = Trigger("Key", panes[paneCount - 1], 8, 1.5f, 1, 1);
            key.tag = "Key";
            key.AddComponent<KeyController>();
            Trigger("Door", panes[0], 24, 2, 2, 4).AddComponent<DoorController>();
            if (firstLevel)
            {
                Trigger("Gravity Switch", panes[0], 4, 1.5f, 1, 1).AddComponent<GravSwitchController>();
            }
            firstLevel = false;
        }

        // Screen pane 0 is top-left; two panes lie side by side.
        int columns = paneCount == 2 ? 2 : (int)Math.Sqrt(paneCount);
        int rows = paneCount / columns;
        for (int i = 0; i < paneCount; i++)
        {
            // Each camera sits at the middle of its pane's 32 by 18 room, which spans x 0 to 32
            // and y 0 to 18 between floor and ceiling.
            Camera camera = Make("Camera " + i, null, i * PaneSpacing + 16, 9).AddComponent<Camera>();
            // Rect y counts from the bottom. With four panes, pane 0 gets (0, 0.5, 0.5, 0.5) at
            // the top-left. Pane 3 gets (0.5, 0, 0.5, 0.5) at the bottom-right.
            camera.rect = new Rect((float)(i % columns) / columns, 1 - (float)(i / columns + 1) / rows, 1f / columns, 1f / rows);
        }
        PauseMenu();
    }
}
