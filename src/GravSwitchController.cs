/*
 * Flips the level's gravity direction while the player overlaps this switch and presses toward it,
 * and plays a sound for each flip.
 */
using UnityEngine;

public class GravSwitchController : MonoBehaviour {    

	private PaneCoordinator paneCoordinator;
	private AudioController audioController;
	private bool lastUpButtonState;

	// Use this for initialization
	void Start () {
		GameObject paneCoordinatorObject = GameObject.FindWithTag("Level");
		paneCoordinator = paneCoordinatorObject.GetComponent<PaneCoordinator>();

		audioController = GameObject.Find("Audio Controller").GetComponent<AudioController>();
	}

    void OnTriggerStay2D(Collider2D other)
    {
        if (this.gameObject.activeInHierarchy && other.CompareTag("Player"))
        {
			// Orientations match
			if (this.transform.localScale.y *  other.transform.localScale.y > 0)
			{
				// A positive product of the two y scales means both are upright or both are
				// flipped. An upright switch responds to up input and a flipped one to down input.
				// Each flip negates GravDir on the PaneCoordinator found by the "Level" tag.
				if (this.transform.localScale.y > 0 && Input.GetAxisRaw("Vertical") > 0) {
					paneCoordinator.GravDir *= -1;
					audioController.PlayGravitySwitchSound();
				} else if (this.transform.localScale.y < 0 && Input.GetAxisRaw("Vertical") < 0) {
					paneCoordinator.GravDir *= -1;
					audioController.PlayGravitySwitchSound();
				}
			}
        }        
    }

	// Returns true if up is pushed on this frame, like unity's builtin getButtonDown method
	// except for axis inputs.
	private bool upPushed() {
		// lastUpButtonState holds the previous call's state, so only the first call with up held
		// returns true.
		bool pushed = false;

		if (Input.GetAxisRaw ("Vertical") > 0) {
			if (!lastUpButtonState) {
				pushed = true;
			}
			lastUpButtonState = true;
		}
		else {
			lastUpButtonState = false;
		}

		return pushed;
	}

}
