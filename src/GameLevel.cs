/*
 * Describes one level of a stage and builds the stage's levels from a JSON array, pairing each
 * entry with the scene object of the same name.
 */
using SimpleJSON;
using UnityEngine;
using System.Collections.Generic;

public class GameLevel
{
    public string Id;
    public int SpawnPane;
    public Vector2 SpawnPosition;
    public bool Shuffleable;    
    public string NextLevel;
    public GameObject LevelObject;
        
    public GameLevel(string id, int spawnPane, Vector2 spawnPosition, bool shuffleable, string nextLevel, GameObject gameObject)
    {
        Id = id;
        SpawnPosition = spawnPosition;
        SpawnPane = spawnPane;
        Shuffleable = shuffleable;      
        NextLevel = nextLevel;
        LevelObject = gameObject;
    }

    /// <summary>
    /// Each node carries id, nextLevel, shuffleable and a spawnPosition holding pane, x and y. A
    /// missing scene object is logged, but the level is still added with a null LevelObject. A
    /// repeated id makes Dictionary.Add throw.
    /// </summary>
    public static Dictionary<string, GameLevel> LoadGameLevelsFromConfig(JSONArray levelsNode)
    {
        Dictionary<string, GameLevel> gameLevels = new Dictionary<string, GameLevel>();

        foreach (JSONNode levelNode in levelsNode)
        {
            string name = levelNode["id"].Value;
            GameObject levelObject = GameObject.Find(name);
            if (levelObject == null)
            {
                Debug.LogError("Couldn't find game object for " + name);
            }
            string nextLevel = levelNode["nextLevel"].Value;
            bool shuffleable = levelNode["shuffleable"].AsBool;
            // Load spawn point
            JSONNode spawnPositionNode = levelNode["spawnPosition"];
            int spawnPane = spawnPositionNode["pane"].AsInt;
            Vector2 spawnPosition = new Vector2(spawnPositionNode["x"].AsFloat, spawnPositionNode["y"].AsFloat);

            gameLevels.Add(name, new GameLevel(name, spawnPane, spawnPosition, shuffleable, nextLevel, levelObject));
        }        
        return gameLevels;
    }

    /// <summary>
    /// An empty or absent nextLevel marks the last level.
    /// </summary>
    public bool IsFinalLevel()
    {
        return (NextLevel == null || NextLevel.Length == 0);
    }
}
