using UnityEngine;

/// <summary>
/// One stage door on the map: draws open or closed, and on a fresh up press either selects itself
/// (showing the overlay) or, when already selected, enters its stage.
/// </summary>
public class OverworldDoorController : MonoBehaviour {

	public bool isOpen;
	public string target = string.Empty;
	private SpriteRenderer spriteRenderer;
	private Sprite[] doorSprites;
	private OverworldController owController;
	private bool lastUpButtonState = false;

	// Use this for initialization
	void Start () {
		this.owController = GameObject.Find("Overworld Controller").GetComponent<OverworldController>();
		this.spriteRenderer = this.renderer.GetComponent<SpriteRenderer>();
		this.doorSprites = Resources.LoadAll<Sprite>("doorSprite");
	}
	
	// Update is called once per frame
	void Update () {
		// The sprite is reapplied every frame from isOpen, so setting the flag alone is enough
		// elsewhere.
		if (isOpen)
			openDoor();
		else
			closeDoor();
	}
	
	void OnTriggerStay2D(Collider2D other) {
		if(other.CompareTag("Player")) {
			if (upPushed()) {
				if (isOpen) {
					// A first up press only selects the door; a second one on the same door loads
					// the stage.
					if (this.owController.activeDoor == this) {
						// If this door is already active, accept the click!
						
						// Update the Game State
						GameController.Instance.GetGameState().LastActiveDoor = target;
						// Saved so the next map visit spawns the player here in the same mode.
						GameController.Instance.GetGameState().LastActiveMode = this.owController.activeMode;

						// Load a new stage!
						StageController.GameMode mode = StageController.GameMode.TimeTrial;
						if (this.owController.activeMode == 1)
							mode = StageController.GameMode.PerfectPath;
						else if (this.owController.activeMode == 2)
							mode = StageController.GameMode.Blackout;
						GameController.Instance.LoadStage(target, mode);
					} else {
						// Simply set this as the active door.
						this.owController.activeDoor = this;

						// Check if this door has the special modes unlocked.
						if (!GameController.Instance.GetStageState(target).SpecialModesUnlocked
						    || (target == "Stage1" && this.owController.activeMode == 2))
							this.owController.activeMode = 0;

						this.owController.ApplyOverlayData();
					} 
				}
			}
		}
	}

	void OnTriggerExit2D(Collider2D other) {
		if(other.CompareTag("Player")) {
			// Reset the active door.
			this.owController.activeDoor = null;
		}
	}

	public void openDoor() {
		isOpen = true;
		spriteRenderer.sprite = doorSprites[3];
	}

	public void closeDoor() {
		isOpen = false;
		spriteRenderer.sprite = doorSprites[0];
	}

	/// <summary>
	/// Edge detection: true only on the frame the vertical axis turns positive, so holding up does
	/// not repeat.
	/// </summary>
	private bool upPushed() {
		bool pushed = false;
		float curVertAxis = Input.GetAxisRaw("Vertical");
		if (curVertAxis > 0.0f) {
			if (!this.lastUpButtonState)
				pushed = true;
			this.lastUpButtonState = true;
		} else {
			this.lastUpButtonState = false;
		}

		return pushed;
	}

}
