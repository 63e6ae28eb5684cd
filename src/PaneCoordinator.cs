using UnityEngine;

/// <summary>
/// Runs a multi-pane level: one primary player takes input, and tracking copies sit in the selected
/// pane; when a copy reaches centre it takes over and the pane change counts as a transition.
/// </summary>
public class PaneCoordinator : MonoBehaviour {

	public int PaneTransitionCount;

	public const float PaneWidth = 32;
	public const float PaneHeight = 18;
	
	public int PaneCount;
	public int StartPane;
	public Vector2 StartPosition;
	public string LevelId;

	public int GravDir = 1; // 1 if normal, -1 if inverted.

	// Can be from 0 to PaneCount-1.
	public int ActivePane;
	private int _selectedPane;
	public int SelectedPane {
		set {
			// Out of range values are logged and ignored; negative values are not checked.
			if (value >= PaneCount) {
				Debug.LogError("Invalid selected pane: " + value);
			}
			// Changes are refused while shift is held, during a player transition, or when nothing
			// changes, so tracking copies are not rebuilt needlessly.
			if (value < PaneCount &&
			    value != _selectedPane &&
			    !Input.GetKey(KeyCode.LeftShift) &&
			    !Input.GetKey(KeyCode.RightShift) &&
			    !primaryPlayer.GetComponent<PlayerController>().InTransition()) {

				// Only set it if we are not holding the shift key.
				_selectedPane = value;
				Debug.Log("Selected pane: " + _selectedPane);
				MoveTrackingPlayers();
			}
		}
		get {
			return _selectedPane;
		}
	}

	private GameObject[] paneCovers;
	private int lastActive = -1;
	private int lastSelected = -1;

	GameObject[] trackingPlayers = new GameObject[0];
	PlayerController[] trackingPlayerControllers = new PlayerController[0];

	// This is the player with user input.
	GameObject primaryPlayer;
	
	// Update occurs now on FixedUpdate instead of Update to make it predetermined.
	public void FixedUpdate () {
		// Detect if any tracking players have centered.
		bool changed = false;
		if (trackingPlayerControllers.Length != trackingPlayers.Length) {
			Debug.LogError("Tracking player controllers and players are out of sync!");
		}
		for (int i = 0; i < trackingPlayerControllers.Length; i++) {
			PlayerController controller = trackingPlayerControllers[i];
			if (controller.PlayerPosition() == PlayerController.Position.Center
			    && !controller.InTransition()) {
				// They've crossed over.
				GameObject newPrimaryPlayer = trackingPlayers[i];
				BecomePrimaryPlayer(newPrimaryPlayer);

				// Remove that tracking player.
				trackingPlayerControllers[i] = null;
				trackingPlayers[i] = null;
				changed = true;
				// Only one takeover per step; the array is rebuilt right after, so the nulled slot
				// is not seen again.
				break;
			}
		}
		if (changed) {
			MoveTrackingPlayers();
		}

		// Update the primary player.
		if (primaryPlayer == null) {
			Debug.LogError("UpdatePlayer is getting called before Start :S\t");
		}
		// Without a primary player this throws right after the error log.
		primaryPlayer.GetComponent<PlayerController>().UpdatePosition();
	}

	void UpdatePaneIndicator() {
		// Create the covers if they don't already exist.
		if (paneCovers == null) {
			paneCovers = new GameObject[PaneCount];
			for (int i = 0; i < PaneCount; i++) {
				GameObject paneCover = GameObject.Find(LevelId + "/Pane " + i + "/PaneCover");
				if (paneCover != null) {
					paneCovers[i] = paneCover;
				} else {
					// If any cover is missing none are used, and lookup is retried on the next
					// change.
					paneCovers = null;
					break;
				}
			}
		}

		// Update the pane covers visbility, if created.
		if (paneCovers != null) {
			for (int i = 0; i < PaneCount; i++) {
				// Both the active and selected panes stay uncovered; all others are dimmed.
				if (i == SelectedPane || i == ActivePane) {
					paneCovers[i].SetActive(false);
				} else {
					paneCovers[i].SetActive(true);
				}
			}
		}
	}

	void Update() {
		// Check to update the PaneCover visibility.
		// Update the visual indicator.
		if (ActivePane != lastActive || SelectedPane != lastSelected) {
			UpdatePaneIndicator();
		}
		lastActive = ActivePane;
		lastSelected = SelectedPane;
	}

	void BecomePrimaryPlayer(GameObject trackingPlayer) {
		GameObject oldPrimaryPlayer = primaryPlayer;

		// Copy details to the new primary player.
		Debug.Log("Switching control to tracking player");
		primaryPlayer = trackingPlayer;
		primaryPlayer.name = "Primary player";
		PlayerController trackingPlayerController = trackingPlayer.GetComponent<PlayerController>();
		trackingPlayerController.PlayerState = PlayerController.State.Primary;
		// Copies the old primary's state before destroying it, so nothing is lost across the
		// switch.
		trackingPlayerController.CopyStateFrom(oldPrimaryPlayer.GetComponent<PlayerController>());

		// Delete the old primary player.
		Destroy(oldPrimaryPlayer);

		// The active pane is now the selected pane
		ActivePane = SelectedPane;

		// Count this as a pane transition.
		PaneTransitionCount++;
	}
	
	void Start() {
		ActivePane = StartPane;

		primaryPlayer = PlayerObjectForPositionInPane(this.StartPosition, this.StartPane);
		primaryPlayer.name = "Primary player";
		PlayerController controller = primaryPlayer.GetComponent<PlayerController>();
		controller.PlayerState = PlayerController.State.Primary;
		AddTrackingPlayers();
	}

	void AddTrackingPlayers() {
		// Only do this if there are no tracking players
		if (trackingPlayers.Length == 0) {
			PlayerController controller = primaryPlayer.GetComponent<PlayerController>();
			Vector2[] positions = controller.PositionsInNeighbourPane();
			GameObject[] newTrackingPlayers = new GameObject[positions.Length];
			PlayerController[] newTrackingPlayerControllers = new PlayerController[positions.Length];
			// Det the position of the tracking players
			for (int i = 0; i < positions.Length; i++) {
				Vector2 startPos = positions[i];
				// Copies are always placed in the selected pane, at positions worked out by the
				// primary's controller.
				GameObject paneTrackingPlayer = PlayerObjectForPositionInPane(startPos, this.SelectedPane);
				paneTrackingPlayer.name = "Tracking player";
				PlayerController trackingController = paneTrackingPlayer.GetComponent<PlayerController>();
				trackingController.PlayerState = PlayerController.State.Tracking;
				newTrackingPlayers[i] = paneTrackingPlayer;
				newTrackingPlayerControllers[i] = trackingController;
			}
			this.trackingPlayers = newTrackingPlayers;
			this.trackingPlayerControllers = newTrackingPlayerControllers;

			// Connect it to the primary player
			controller.SetTrackingPlayers(newTrackingPlayers);
		}
	}

	void RemoveTrackingPlayers() {
		// Only do this if there are any tracking players
		if (trackingPlayers.Length > 0) {
			foreach(GameObject player in trackingPlayers) {
				if (player != null) {
					Destroy(player);
				}
			}
			trackingPlayers = new GameObject[0];
			trackingPlayerControllers = new PlayerController[0];
			PlayerController controller = primaryPlayer.GetComponent<PlayerController>();
			controller.SetTrackingPlayers(trackingPlayers);
		}
	}

	public void MoveTrackingPlayers() {
		RemoveTrackingPlayers();
		AddTrackingPlayers();
	}

	GameObject PlayerObjectForPositionInPane(Vector2 position, int pane) {
		GameObject player = (GameObject)Instantiate(Resources.Load("Player"), new Vector3(0, 0, 0), Quaternion.identity);
		string paneString = LevelId + "/Pane " + pane;
		GameObject paneObject = GameObject.Find(paneString);
		if (paneObject == null) {
			Debug.LogError("Couldn't find the specified pane object: " + paneString);
		}
		// Position is local to the pane, so the same coordinates work in any pane.
		player.transform.parent = paneObject.transform;
		player.transform.localPosition = position;
		return player;
	}
}
