using UnityEngine;

public class DoorController : MonoBehaviour {

	private const int CLOSED = 0, OPEN = 3;
	public bool isOpen;
	
	private bool lastUpButtonState;
	private StageController stageController;
	private AudioController audioController;
	private SpriteRenderer spriteRenderer;
	private Sprite[] doorSprites;
	private int spriteIndex;

	
	// Use this for initialization
	void Start () {
		GameObject stageControllerObj = GameObject.Find("Stage Controller");
		stageController = stageControllerObj.GetComponent<StageController>();
		
		spriteRenderer = renderer.GetComponent<SpriteRenderer>();
		doorSprites = Resources.LoadAll <Sprite>("doorSprite");

		audioController = GameObject.Find ("Audio Controller").GetComponent<AudioController> ();
	}
	
	// Update is called once per frame
	void Update () {
		if (gameObject.activeInHierarchy) {
			gameObject.GetComponent<DoorController> ().checkKeys ();
		}

		// The sprite steps one frame per Update between CLOSED and OPEN, so doorSprites needs at
		// least four entries.
		if(isOpen && spriteIndex < OPEN) {
			spriteIndex++;
		} else if (!isOpen && spriteIndex > CLOSED) {
			spriteIndex--;
		}
		
		spriteRenderer.sprite = doorSprites[spriteIndex];
	}

	//The following function compares the sign of the moving player and the door.
	//if the sign is the same on the y axis, then the player and door are aligned 
	//and can transition to the next level
	void OnTriggerStay2D(Collider2D other) {
		if (gameObject.activeInHierarchy) {
				if (other.CompareTag ("Player") && upPushed () && isOpen) {
						// A positive product means both y scales have the same sign: both upright
						// or both flipped.
						if (transform.localScale.y * other.transform.localScale.y > 0f) {
								stageController.TransitionToNextLevel ();
								audioController.PlayDoorSound ();
						}
				}
		}
	}
	
	public void checkKeys () {
		GameObject[] keys = GameObject.FindGameObjectsWithTag("Key");
		
		int size = 0;
		foreach(GameObject key in keys) {
			if(key.activeInHierarchy) {
				size++;
			}
		}

		// Runs every frame. The door opens only when no Key is active, and the open sound plays
		// once because of the isOpen guard.
		if(size <= 0){
			if (!isOpen) {
				openDoor ();
			}
		} else {
			closeDoor ();
		}
		
	}
	public void openDoor () {
		isOpen = true;
		audioController.PlayOpenDoorSound ();
	}
	
	public void closeDoor () {
		isOpen = false;
	}
	
	/// <summary>
	/// Returns true only on the frame the vertical axis first goes positive. Holding up does not
	/// repeat the transition.
	/// </summary>
	private bool upPushed() {
		bool pushed = false;
		if(Input.GetAxisRaw("Vertical") > 0) {
			if(!lastUpButtonState) {
				pushed = true;
			}
			lastUpButtonState = true;
		} else {
			lastUpButtonState = false;
		}
		return pushed;
	}
}
