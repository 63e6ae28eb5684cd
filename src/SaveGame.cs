/*
 * Holds per-stage progress keyed by stage id, plus the last door and mode. StateForStage returns a
 * stage's state, creating and storing a new one when the id is missing.
 */
using System;
using System.Collections.Generic;

public class SaveGame
{
    public Dictionary<string, GameStageState> StageStates;
    public String LastActiveDoor;
    public int LastActiveMode;

    public SaveGame ()
    {
        StageStates = new Dictionary<string, GameStageState>();
    }

    public GameStageState StateForStage (string stageId)
    {
        GameStageState stageState = null;

        if (StageStates.ContainsKey(stageId))
        {
            stageState = StageStates[stageId];
        }
        // A key stored with a null value is also replaced.
        if (stageState == null)
        {
            stageState = new GameStageState();
            StageStates[stageId] = stageState;
        }

        return stageState;
    }
}
