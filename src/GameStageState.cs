/*
 * Holds one stage's unlock flags and best results; for all three result kinds, lower is better.
 */
using UnityEngine;

public class GameStageState
{
    #region Properties

    public bool Unlocked;
    public bool SpecialModesUnlocked;

    /// <summary>
    /// MaxValue means no result yet, so any first result below it becomes the best.
    /// </summary>
    public float TimeTrialBestTime = float.MaxValue;
    public int PerfectPathBestResult = int.MaxValue;
    public float BlackoutTimeTrialBestTime = float.MaxValue;

    #endregion

    #region Mutators
    public void AddTimeTrialResult(float time)
    {
        // A zero time is logged as an error yet still recorded, and since it is below any earlier
        // best, it becomes the best.
        if (time == 0)
        {
            Debug.LogError("Time trial result of 0s logged..");

        }
        else
        {
            Debug.Log("Adding time trial result: " + time);
        }

        //Allow for equality, since there might be good reasons to replay (refactoring etc).
        if (time < TimeTrialBestTime)
        {
            // Only a strictly smaller time replaces the best; an equal time leaves it unchanged.
            TimeTrialBestTime = time;
        }
    }

    public void AddPerfectPathResult(int perfectPathResult)
    {
        if (perfectPathResult == 0)
        {
            Debug.LogError("Perfect path result of 0s logged..");
    
        }
        else
        {
            Debug.Log("Adding perfect path result: " + perfectPathResult);
        }

        // Perfect-path results follow the same rule, keeping the smallest count.
        if (perfectPathResult < PerfectPathBestResult)
        {
            PerfectPathBestResult = perfectPathResult;
        }
    }

    public void AddBlackoutTimeTrialResult(float time)
    {
        if (time == 0)
        {
            Debug.LogError("Blackout time trial result of 0s logged..");

        }
        else
        {
            Debug.Log("Adding blackout time trial result: " + time);
        }

        //Allow for equality, since there might be good reasons to replay (refactoring etc).
        if (time < BlackoutTimeTrialBestTime)
        {
            BlackoutTimeTrialBestTime = time;
        }
    }

    #endregion
}
