/*
 * Root controller that survives scene loads: it owns the save data and the audio and eye-tracker
 * controllers, and reacts to each loaded scene. LoadStage records a game mode, which
 * OnLevelWasLoaded applies to a new stage controller along with the stage's saved state before
 * handing that controller to the eye tracker and clearing the mode.
 */
using UnityEngine;

public class GameController : MonoBehaviour
{
    #region Properties
    public bool IsPaused;
    #endregion

    #region Private variables
    private StageController.GameMode gameMode = StageController.GameMode.Undefined;
    private AudioController audioController;
    private EyeTrackerController eyeTrackerController;    
    private SaveGameController saveGameController;
    private SaveGame gameState;    
    #endregion

    /// <summary>
    /// Set at the end of Awake; reads before then log an error and return null.
    /// </summary>
    private static GameController instance;
    public static GameController Instance {
        get {
            if (instance == null) Debug.LogError("Game Controller instance accessed before it was initialized");
            return instance;
        }
    }


    #region Unity methods

    void Start() {
    }

    // Use this for initialization
    void Awake()
    {
        saveGameController = new SaveGameController();

        // The controller and both subsystem objects are kept across loads, so one set serves every
        // scene.
        DontDestroyOnLoad(transform.gameObject);

        audioController = CreateAudioController();
        DontDestroyOnLoad(audioController.gameObject);

        eyeTrackerController = CreateEyeTrackerController();
        DontDestroyOnLoad(eyeTrackerController.gameObject);

        Debug.Log("Game controller is awake. Persistence folder: " + Application.persistentDataPath);

        LoadGame();


        // Runs the per-scene setup for the scene already open when Awake ran; the level argument
        // is not read.
        OnLevelWasLoaded(0);

        // A second instance only logs an error and then replaces the first.
        if (instance != null) { Debug.LogError("There are multiple Game Controller instances."); }
        instance = this;
    }
        
    /// <summary>
    /// The "Start" scene only forwards to the menu. A stage scene gets a new Stage Controller
    /// object whose State comes from the save by StageId and whose Mode is the one LoadStage
    /// stored. Any non-stage scene plays overworld music.
    /// </summary>
    void OnLevelWasLoaded(int level)
    {
        if (Application.loadedLevelName == "Start")
        {
            Application.LoadLevel("MenuScene");
        }
        else if (Application.loadedLevelName.StartsWith("Stage"))
        {
            if (gameMode == StageController.GameMode.Undefined)
            {
                Debug.LogError("Stage loaded without providing a game mode. YOU MUST USE GameController.LoadStage to load a stage!!!");
            }

            // Create a new controller for stage.
            GameObject stageControllerObject = new GameObject();
            stageControllerObject.name = "Stage Controller";

            StageController stageController = stageControllerObject.AddComponent<StageController>();
            stageController.State = gameState.StateForStage(stageController.StageId);
            stageController.Mode = gameMode;

            eyeTrackerController.StageController = stageController;
            Debug.Log("EyeTracker got a new stagecontroller!!!");
        }

        if (Application.loadedLevelName.StartsWith("Stage"))
        {
            audioController.PlayLevelMusic(Application.loadedLevelName);
        }
        else
        {
            audioController.PlayOverworldMusic();
        }

        // Cleared after every load, so a stage loaded without LoadStage arrives with Undefined
        // mode and logs the error above.
        gameMode = StageController.GameMode.Undefined;
    }
    void OnApplicationQuit()
    {
        Debug.Log("Shutting down, saving game");
        SaveGame();
    }
    #endregion

    #region Subsystems
    private AudioController CreateAudioController()
    {
        GameObject audioControllerObject = new GameObject();
        audioControllerObject.name = "Audio Controller";
        return audioControllerObject.AddComponent<AudioController>();
    }

    private EyeTrackerController CreateEyeTrackerController()
    {
        GameObject eyeTrackerControllerObject = new GameObject();
        eyeTrackerControllerObject.name = "Eye-Tracker Controller";
        return eyeTrackerControllerObject.AddComponent<EyeTrackerController>();
    }
    #endregion

    #region API

    public bool IsFirstGame()
    {
        return gameState.StageStates.Count == 0;
    }

    public void StartGame()
    {
        LoadOverworld();    
    }


    public void LoadOverworld()
    {
        Application.LoadLevel("Overworld");
    }

    /// <summary>
    /// OnLevelWasLoaded reads gameMode when the stage finishes loading, so it has to be set before
    /// that callback runs.
    /// </summary>
    public void LoadStage(string stageId, StageController.GameMode gameMode) {
        Application.LoadLevel(stageId);
        this.gameMode = gameMode;
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void ResetGame()
    {
        // Replaces all progress with a new save and writes it at once.
        gameState = new SaveGame();
        SaveGame();
    }

    public void LoadGame()
    {
        gameState = saveGameController.Load();
    }

    public void SaveGame()
    {       
        saveGameController.Save(gameState);
    }

    /// <summary>
    /// Reloads current stage, killing any unsaved progress. 
    /// </summary>
    public void ReloadStage()
    {
        // Finds the stage controller by object name, so this works only while a stage is loaded.
        // The stage reloads with its current mode.
        GameObject gameControllerObject = GameObject.Find("Stage Controller");
        StageController stageController = gameControllerObject.GetComponent<StageController>();

        LoadStage(Application.loadedLevelName, stageController.Mode);
    }

    #endregion

    #region Accessors 
    public GameStageState GetStageState(string stageId)
    {
        return gameState.StateForStage(stageId); 
    }

    public SaveGame GetGameState()
    {
        return gameState;
    }
    #endregion    
}
