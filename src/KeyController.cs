/*
 * When the player enters the trigger, the key object is deactivated and the key sound plays.
 */
using UnityEngine;

public class KeyController : MonoBehaviour {

	private AudioController audioController;

	// Use this for initialization
	void Start () {
		audioController = GameObject.Find("Audio Controller").GetComponent<AudioController>();
	}
	
    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            gameObject.SetActive(false);
			audioController.PlayKeySound();
        }
    }
}
