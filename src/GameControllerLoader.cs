/*
 * Adds a "Game Controller" object with a GameController component unless an active object with
 * that name already exists.
 */
using UnityEngine;

public class GameControllerLoader : MonoBehaviour {

	// Use this for initialization
	void Awake () {
        GameObject gameController = GameObject.Find("Game Controller");

        if (gameController == null)
        {
            Debug.Log("Creating game controller");
            // Create a new game controller
            gameController = new GameObject();
            gameController.name = "Game Controller";

            gameController.AddComponent<GameController>();
        }
	}
}
