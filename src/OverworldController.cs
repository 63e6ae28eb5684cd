using UnityEngine;
using System;
using SimpleJSON;

/// <summary>
/// Overworld map driver: spawns the player at the last used door, follows it with the camera, fades
/// the stage detail overlay while a door is active and watches for the unlock key sequence.
/// </summary>
public class OverworldController : MonoBehaviour {

	private const float CameraFollowDistX = 10.0f;
	private const float CameraFollowDistY = 7.0f;

	private SimplePlayerController playerController;
	private GameObject overworldCamera;
	public OverworldDoorController activeDoor;
	public int activeMode;
	private float camCenterX;
	private int codeState;
	private GameObject overlay;
	private Sprite[] modeSprites; // Array to hold the mode icons.
	private Sprite[] medalSprites; // Array to hold the medal icons.
	
	// Use this for initialization
	void Start () {
		// Fallback spawn point, used when no door's target matches the last active door.
		Vector3 spawnPos = new Vector3(4, 2.1f, 0f);
	
		// Loop through all of the doors to unlock them and find the last active one.
		GameObject[] doors = GameObject.FindGameObjectsWithTag("Door");
		foreach (GameObject door in doors) {
			OverworldDoorController odc = door.GetComponent<OverworldDoorController>();
			if (GameController.Instance.GetStageState(odc.target).Unlocked) {
				odc.isOpen = true;
			}

			if (odc.target == GameController.Instance.GetGameState().LastActiveDoor) {
				spawnPos = odc.transform.localPosition;
			}

		}
		this.activeMode = GameController.Instance.GetGameState().LastActiveMode;

		// Create the player.
		GameObject playerObj = (GameObject) Instantiate(Resources.Load("SimplePlayer"), spawnPos, Quaternion.identity);
		this.playerController = playerObj.GetComponent<SimplePlayerController>();
		
		this.overworldCamera = GameObject.FindGameObjectWithTag("MainCamera");
		// Only x follows the spawn door; the camera keeps its scene y and z.
		spawnPos = new Vector3(spawnPos.x, this.overworldCamera.transform.localPosition.y, this.overworldCamera.transform.localPosition.z);
		this.overworldCamera.transform.localPosition = spawnPos;
		// Starting centred on the spawn door makes the camera ease onto it until the player walks
		// past a follow edge.
		this.camCenterX = spawnPos.x;

		this.overlay = GameObject.Find("Overlay");
		Color overColor = this.overlay.GetComponent<SpriteRenderer>().color;
		// The overlay starts fully transparent and fades in only once a door becomes active.
		overColor.a = 0;
		this.overlay.GetComponent<SpriteRenderer>().color = overColor;

		// Load our mode icons.
		this.modeSprites = Resources.LoadAll<Sprite>("GameModeSpriteSheet");

		// Load the medal icons.
		this.medalSprites = Resources.LoadAll<Sprite>("MedalSpriteSheet");
		
		Screen.showCursor = false;
	}
	
	// Update is called once per frame
	void Update () {
		this.playerController.UpdatePosition();
		this.SetCameraPosition();
		this.ApplyOverlay();

		this.CheckKeysPressed();
	}

	private void SetCameraPosition() {
		float camX = overworldCamera.transform.localPosition.x;
		float camY = overworldCamera.transform.localPosition.y;

		float playerX = this.playerController.transform.localPosition.x;
		float playerY = this.playerController.transform.localPosition.y;

		// Adjust the location of the Camera.
		if (this.activeDoor == null) {
			if (camX + CameraFollowDistX < playerX) {
				camX = playerX - CameraFollowDistX;
				// NaN marks "not centering"; it stays set until a door becomes active again, so
				// the camera stops easing back once it has had to follow the player.
				camCenterX = float.NaN;
			} else if (camX - CameraFollowDistX > playerX) {
				camX = playerX + CameraFollowDistX;
				camCenterX = float.NaN;
			}
			if (camY + CameraFollowDistY < playerY) {
				camY = playerY - CameraFollowDistY;
			} else if (camY - CameraFollowDistY > playerY) {
				camY = playerY + CameraFollowDistY;
			}
		} else {
			camCenterX = this.activeDoor.transform.localPosition.x;
		}

		// Check if we are centering on an active door
		if (!float.IsNaN(camCenterX)) {
			// Moves 5% of the remaining gap per frame, e.g. gap 10 gives 0.5 now and 0.475 next
			// frame, approaching without reaching it.
			camX = camX + ((camCenterX - camX) * 0.05f); // 5% easing.
		}

		overworldCamera.transform.localPosition = new Vector3(camX, camY, overworldCamera.transform.localPosition.z);
	}

	private void ApplyOverlay() {
		SpriteRenderer spriteRenderer = overlay.GetComponent<SpriteRenderer>();
		Color origColor = spriteRenderer.color;
		if (this.activeDoor != null) {
			float camX = activeDoor.transform.localPosition.x;
			overlay.transform.localPosition = new Vector3(camX, 10.45f, 0f);

			Color overColor = spriteRenderer.color;
			// Rises by 0.08 a frame, so a full fade from 0 takes 13 frames; clamped at 1.
			overColor.a = Math.Min(overColor.a + 0.08f, 1.0f);
			spriteRenderer.color = overColor;
		} else {
			// Skip when already clear so the child recolouring below does not run every frame.
			if (spriteRenderer.color.a > 0.0f) {
				Color overColor = spriteRenderer.color;
				overColor.a = Math.Max(overColor.a - 0.08f, 0.0f);
				spriteRenderer.color = overColor;
			}
		}

		// Match the color with children.
		if (spriteRenderer.color != origColor) {
			// Apply the color to the children.
			SpriteRenderer[] childSpriteRenderers = overlay.GetComponentsInChildren<SpriteRenderer>();
			foreach (SpriteRenderer child in childSpriteRenderers) {
				if (child.gameObject.name == "BO-Icon" || child.gameObject.name == "BO-Medal") {
					// Stage1's Black Out icon and medal stay hidden; while fading out, a child
					// already at zero alpha is left hidden instead of reappearing.
					if ((this.activeDoor != null && this.activeDoor.target == "Stage1") || (this.activeDoor == null && child.color.a == 0.0f)) {
						child.color = new Color(0f, 0f, 0f, 0f);
						continue;
					}
				}

				child.color = spriteRenderer.color;
			}
			
			// Apply the color to the text fields.
			TextMesh[] textMeshes = overlay.GetComponentsInChildren<TextMesh>();
			foreach (TextMesh text in textMeshes) {
				Color textColor = text.color;
				textColor.a = spriteRenderer.color.a;
				text.color = textColor;
			}
		}
	}

	/// <summary>
	/// Rebuilds overlay text and icons for the active door from its Configuration JSON and saved
	/// results. Requires activeDoor to be set; may force activeMode back to 0 when special modes
	/// are locked.
	/// </summary>
	public void ApplyOverlayData() {
		// Load the configuration.
		TextAsset txtConf = Resources.Load("Configuration/" + this.activeDoor.target) as TextAsset;
		JSONNode config = JSON.Parse(txtConf.text);

		// Create some Visual configuration.
		int currentModeImg = 0; // Default GameMode image.
		int perfectPathModeImg = 7;
		int blackoutModeImg = 4;

		// Mode details.
		string modeName = "Time Trial";
		string modeDesc = "Race to the finish!";

		// Track record info.
		int trackMedal = 0;
		string trackTitle = "-";

		// The conditions for the next medal
		string nextMedalText = "-";

		// Lets find some mode medal requirements.
		int medalTT = 0, medalBO = 0, medalPP = 0;
		GameStageState gss = GameController.Instance.GetStageState(this.activeDoor.target);
		// Locked stages have only Time Trial, so the next medal below is its own.
		if (!gss.SpecialModesUnlocked)
			this.activeMode = 0;

		// Check our 00 mode.
		if (gss.TimeTrialBestTime <= float.Parse((string)config["goldTT"])) {
			medalTT = 3;
		} else if (gss.TimeTrialBestTime <= float.Parse((string)config["silverTT"])) {
			medalTT = 2;

			// Set the next medal conditions.
			if (this.activeMode == 0)
				nextMedalText = (string)config["goldTT"] + " seconds";
		} else if (gss.TimeTrialBestTime < float.MaxValue) {
			medalTT = 1;

			// Set the next medal conditions.
			if (this.activeMode == 0)
				nextMedalText = (string)config["silverTT"] + " seconds";
		} else {
			if (this.activeMode == 0)
				nextMedalText = "Complete Time Trial Mode";
		}

		// Check our 01 mode.
		if (gss.PerfectPathBestResult <= int.Parse((string)config["goldPP"])) {
			medalPP = 3;
		} else if (gss.PerfectPathBestResult <= int.Parse((string)config["silverPP"])) {
			medalPP = 2;
		
			// Set the next medal conditions.
			if (this.activeMode == 1)
				nextMedalText = (string)config["goldPP"] + " transitions";
		} else if (gss.PerfectPathBestResult < int.MaxValue) {
			medalPP = 1;

			// Set the next medal conditions.
			if (this.activeMode == 1)
				nextMedalText = (string)config["silverPP"] + " transitions";
		} else {
			if (this.activeMode == 1)
				nextMedalText = "Complete Perfect Path Mode";
		}

		// Check our 10 mode.
		if (gss.BlackoutTimeTrialBestTime <= float.Parse((string)config["goldBO"])) {
			medalBO = 3;
		} else if (gss.BlackoutTimeTrialBestTime <= float.Parse((string)config["silverBO"])) {
			medalBO = 2;
			
			// Set the next medal conditions.
			if (this.activeMode == 2)
				nextMedalText = (string)config["goldBO"] + " seconds";
		} else if (gss.BlackoutTimeTrialBestTime < float.MaxValue) {
			medalBO = 1;

			// Set the next medal conditions.
			if (this.activeMode == 2)
				nextMedalText = (string)config["silverBO"] + " seconds";
		} else {
			if (this.activeMode == 2)
				nextMedalText = "Complete Black Out Mode";
		}

		// Check if the other modes have been unlocked.
		if (!GameController.Instance.GetStageState(this.activeDoor.target).SpecialModesUnlocked) {
			// The other modes haven't been unlocked.
			// Locked stages show only Time Trial; the other two icons switch to their locked
			// frames.
			currentModeImg = 0;
			perfectPathModeImg = 8;
			blackoutModeImg = 5;
		} else {
			if (this.activeMode == 1) {
				currentModeImg = 1;
				perfectPathModeImg = 6;
				blackoutModeImg = 4;
				modeName = "Perfect Path";
				modeDesc = "Find a path to the exit with as few transitions as possible.";
				trackMedal = medalPP;
				if (gss.PerfectPathBestResult < int.MaxValue)
					trackTitle = "" + gss.PerfectPathBestResult + " transitions";
			} else if (this.activeMode == 2) {
				currentModeImg = 1;
				perfectPathModeImg = 7;
				blackoutModeImg = 3;
				modeName = "Black Out";
				modeDesc = "Race to the finish with limited visibility.";
				trackMedal = medalBO;
				if (gss.BlackoutTimeTrialBestTime < float.MaxValue)
					trackTitle = "" + gss.BlackoutTimeTrialBestTime + " seconds";
			} else {
				trackMedal = medalTT;
				if (gss.TimeTrialBestTime < float.MaxValue)
					trackTitle = "" + gss.TimeTrialBestTime + " seconds";
			}
		}

		// Apply the details to our stage name.
		TextMesh[] textMeshes = overlay.GetComponentsInChildren<TextMesh>();
		foreach (TextMesh text in textMeshes) {
			if (text.gameObject.name == "Stage-Name") {
				string stageName = (string)config["name"];
				string paneCount = (string)config["paneCount"];
				if (paneCount == "1") {
					stageName += " - 1x1";
				} else if (paneCount == "2") {
					stageName += " - 2x1";
				} else if (paneCount == "4") {
					stageName += " - 2x2";
				} else {
					// Any paneCount other than 1, 2 or 4 is shown as 3x3.
					stageName += " - 3x3";
				}
				text.text = stageName;
			} else if (text.gameObject.name == "Mode-Name") {
				text.text = modeName;
			} else if (text.gameObject.name == "Mode-Description") {
				text.text = modeDesc;
			} else if (text.gameObject.name == "Next-Medal") {
				text.text = nextMedalText;
			} else if (text.gameObject.name == "Current-Best") {
				text.text = trackTitle;
			}
		}

		// Apply the mode icons.
		SpriteRenderer[] renderers = overlay.GetComponentsInChildren<SpriteRenderer>();
		foreach (SpriteRenderer sprite in renderers) {
			if (sprite.gameObject.name == "TT-Icon") {
				sprite.sprite = this.modeSprites[currentModeImg];
			} else if (sprite.gameObject.name == "BO-Icon") {
				sprite.sprite = this.modeSprites[blackoutModeImg];
			} else if (sprite.gameObject.name == "PP-Icon") {
				sprite.sprite = this.modeSprites[perfectPathModeImg];
			}

			else if (sprite.gameObject.name == "TT-Medal") {
				sprite.sprite = this.medalSprites[medalTT];
			} else if (sprite.gameObject.name == "PP-Medal") {
				sprite.sprite = this.medalSprites[medalPP];
			} else if (sprite.gameObject.name == "BO-Medal") {
				sprite.sprite = this.medalSprites[medalBO];
			}

			else if (sprite.gameObject.name == "Current-Medal") {
				// Medal index 0 to 3 doubles as the sprite index, 0 being no medal.
				sprite.sprite = this.medalSprites[trackMedal];
			}

		}
	}

	/// <summary>
	/// Runs once per frame. codeState counts correct keys of the unlock sequence (0 to 10); any
	/// other key press sends it back to 0, and reaching 11 unlocks everything.
	/// </summary>
	private void CheckKeysPressed() {
		// This checks to see if the player has done the code!
		// up, up, down, down, left, right, left, right, B, A, enter
		if ((Input.GetKeyDown(KeyCode.UpArrow) && (this.codeState == 0 || this.codeState == 1)) ||
			(Input.GetKeyDown(KeyCode.DownArrow) && (this.codeState == 2 || this.codeState == 3)) ||
			(Input.GetKeyDown(KeyCode.LeftArrow) && (this.codeState == 4 || this.codeState == 6)) ||
			(Input.GetKeyDown(KeyCode.RightArrow) && (this.codeState == 5 || this.codeState == 7)) ||
			(Input.GetKeyDown(KeyCode.B) && this.codeState == 8) ||
			(Input.GetKeyDown(KeyCode.A) && this.codeState == 9) ||
			(Input.GetKeyDown(KeyCode.Return) && this.codeState == 10)) {
			// If they pressed the correct key, increment the state.
			this.codeState = this.codeState + 1;
		} else {
			// Reset the code state if the user enters a wrong key.
			if (Input.anyKeyDown)
				this.codeState = 0;
		}

		// Check if the user completed the code.
		if (this.codeState == 11) {
			// Unlock all doors and modes! Also update the GameState!
			GameObject[] doors = GameObject.FindGameObjectsWithTag("Door");
			foreach (GameObject door in doors) {
				door.GetComponent<OverworldDoorController>().isOpen = true;
				OverworldDoorController odc = door.GetComponent<OverworldDoorController>();
				// Writes through to saved stage state, so the unlock persists beyond this scene.
				GameController.Instance.GetStageState(odc.target).Unlocked = true;
				GameController.Instance.GetStageState(odc.target).SpecialModesUnlocked = true;

				// If we are at an active door, we need to update the door info.
				if (this.activeDoor != null) {
					// Runs once per door while a door is active; each call rebuilds the same
					// overlay.
					this.ApplyOverlayData();
				}
			}

			// Reset the code state.
			this.codeState = 0;
		}

		// Check for changing our mode.
		if (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift)) {
			if (this.activeDoor != null && GameController.Instance.GetStageState(this.activeDoor.target).SpecialModesUnlocked) {
				activeMode++;
				// Modes cycle 0, 1, 2 back to 0; Stage1 has no Black Out mode, so it cycles 0, 1.
				if (activeMode > 2 || (this.activeDoor.target == "Stage1" && activeMode > 1))
					activeMode = 0;

				// Update the UI.
				this.ApplyOverlayData();
			}
		}
	}
}
