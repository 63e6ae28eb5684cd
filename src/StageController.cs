using SimpleJSON;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Runs one stage: reads its configuration, shows one level at a time, maps screen panes to real
/// panes through a PaneShuffler and records the result in the stage's state after the last level.
/// </summary>
public class StageController : MonoBehaviour
{
    public enum GameMode { Undefined, TimeTrial, PerfectPath, Blackout };

    public GameStageState State;
    public GameMode Mode;
    public int PaneCount;

    private Dictionary<string, GameLevel> levels;
    private GameLevel currentLevel;
    private PaneShuffler paneShuffler;
    private int selectedScreenPane;
    private int transitionCount;
    private float startTime;

    /// <summary>
    /// The loaded scene's name, so it is known right after AddComponent.
    /// </summary>
    public string StageId
    {
        get { return Application.loadedLevelName; }
    }

    public int SelectedScreenPane
    {
        get { return selectedScreenPane; }
        set
        {
            selectedScreenPane = value;
            currentLevel.LevelObject.GetComponent<PaneCoordinator>().SelectedPane = paneShuffler.ScreenPaneToRealPane(value);
            UpdateCameras();
        }
    }

    // Runs when GameController adds this, before any object of the stage starts.
    void Awake()
    {
        TextAsset configText = Resources.Load("Configuration/" + StageId) as TextAsset;
        JSONNode config = JSON.Parse(configText.text);
        PaneCount = config["paneCount"].AsInt;

        // Every level object is still active here, so GameLevel can find them all.
        levels = GameLevel.LoadGameLevelsFromConfig(config["levels"].AsArray);
        paneShuffler = new PaneShuffler(PaneCount);
        foreach (GameLevel level in levels.Values)
        {
            level.LevelObject.SetActive(false);
        }
        // The first level listed is where the stage begins.
        ActivateLevel(levels[config["levels"][0]["id"].Value]);
    }

    void Start()
    {
        // Time.time stops while paused, so pauses don't count.
        startTime = Time.time;
        UpdateCameras();
    }

    void ActivateLevel(GameLevel level)
    {
        currentLevel = level;
        PaneCoordinator paneCoordinator = level.LevelObject.GetComponent<PaneCoordinator>();
        paneCoordinator.PaneCount = PaneCount;
        paneCoordinator.StartPane = level.SpawnPane;
        paneCoordinator.StartPosition = level.SpawnPosition;
        paneCoordinator.LevelId = level.Id;

        if (level.Shuffleable)
        {
            paneShuffler.ShufflePanes();
        }
        else
        {
            paneShuffler.UnshufflePanes();
        }
        level.LevelObject.SetActive(true);
    }

    /// <summary>
    /// Black Out shows only the pane at the selected screen place; the other modes show every pane.
    /// </summary>
    void UpdateCameras()
    {
        int visiblePane = paneShuffler.ScreenPaneToRealPane(selectedScreenPane);
        for (int i = 0; i < PaneCount; i++)
        {
            GameObject.Find("Camera " + i).camera.enabled = (Mode != GameMode.Blackout || i == visiblePane);
        }
    }

    public int GetScreenPane(int realPane)
    {
        return paneShuffler.RealPaneToScreenPane(realPane);
    }

    public void TransitionToNextLevel()
    {
        transitionCount += currentLevel.LevelObject.GetComponent<PaneCoordinator>().PaneTransitionCount;

        if (currentLevel.IsFinalLevel())
        {
            FinishStage();
        }
        else
        {
            currentLevel.LevelObject.SetActive(false);
            ActivateLevel(levels[currentLevel.NextLevel]);
        }
    }

    void FinishStage()
    {
        float time = Time.time - startTime;
        if (Mode == GameMode.TimeTrial)
        {
            State.AddTimeTrialResult(time);
        }
        else if (Mode == GameMode.PerfectPath)
        {
            State.AddPerfectPathResult(transitionCount);
        }
        else if (Mode == GameMode.Blackout)
        {
            State.AddBlackoutTimeTrialResult(time);
        }

        // Finishing opens the special modes here and the stage whose number follows.
        State.SpecialModesUnlocked = true;
        int stageNumber = int.Parse(StageId.Substring("Stage".Length));
        GameController.Instance.GetStageState("Stage" + (stageNumber + 1)).Unlocked = true;

        GameController.Instance.SaveGame();
        GameController.Instance.LoadOverworld();
    }
}
