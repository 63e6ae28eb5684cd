/*
 * Moves and animates a player sprite inside one pane of a multi-pane level. A Primary controller
 * reads input in UpdatePosition and builds a per-second velocity in AmountToMove. It passes that,
 * times deltaTime, to PlayerPhysics.Move, which also tests and moves the copies registered by
 * SetTrackingPlayers. Update picks the sprite and flips the scale; a Tracking controller instead
 * copies sprite and scale from the object named "Primary player" and zeroes its own motion.
 */
using UnityEngine;

[RequireComponent(typeof(PlayerPhysics))]
public class PlayerController : MonoBehaviour {
	
	const double EdgeDetectionThreshold = 1.99;
	public const float PlayerWidth = 0.95f; // box size for primary player
	public const float PlayerHeight = 1.9f;
	public const int MaxFallSpeed = 25;
	/// <summary>
	/// The walk frame advances once walkCount exceeds 5, that is every sixth Update call while
	/// walking.
	/// </summary>
	const int WALK_DELAY = 5;
	
	// Public variables
	public float Gravity = 40;
	public float Speed = 10;
	public float Acceleration = 60;
	public float JumpHeight = 16;
	public Vector2 AmountToMove;
	public float TargetSpeed;
	public State PlayerState = State.Primary;
	
	public int moveDir = 1;
	
	// Private variables
	private float currentSpeed;
	private PlayerPhysics playerPhysics;
	private PlayerController primaryPlayer;
	private PaneCoordinator paneCoordinator;
	private StageController stageController;
	private AudioController audioController;
	
	// Regular player sprites
	private Sprite[] idleSprites;
	private Sprite[] walkSprites;
	private SpriteRenderer spriteRenderer;
	public Sprite activeSprite;
	private int walkCount = 0;
	private int walkIndex = 0;

	public enum Position { Left, Right, Top, Bottom, Center };

	public enum State {Primary, Tracking};
	
	void Awake()
	{
		// Fetched in Awake so SetTrackingPlayers can use it even before Start has run.
		playerPhysics = GetComponent<PlayerPhysics>();
	}
	
	public void SetTrackingPlayers(GameObject[] trackingPlayers)
	{
		PlayerPhysics[] trackingPhysics = new PlayerPhysics[trackingPlayers.Length];
		for (int i = 0; i < trackingPlayers.Length; i++)
		{
			// Once registered, these copies are included by Move and by the Grounded and
			// MovementStopped getters, so a hit on any copy limits the primary.
			trackingPhysics[i] = trackingPlayers[i].GetComponent<PlayerPhysics>();
		}
		playerPhysics.TrackingPlayersPhysics = trackingPhysics;	
	}
	
	public Position PlayerPosition()
	{
		Vector2 pos = transform.localPosition;
		// Horizontal edges sit ±0.475 from the centre (0.9/2 plus 0.025), while vertical edges use
		// PlayerWidth, ±0.95. A side is reported only when the whole box is past it: x = -0.5
		// gives rightPos -0.025, so Left. Horizontal checks come first, so a box past both a side
		// and the top or bottom reports the side.
		float rightPos = pos.x + 0.9f/2 + 0.025f;
		float leftPos = pos.x - 0.9f/2 - 0.025f;
		float topPos = pos.y + PlayerWidth;
		float bottomPos = pos.y - PlayerWidth;
			
		
		if (rightPos <= 0) 
		{
			return Position.Left;
		} 
		else if (leftPos >= PaneCoordinator.PaneWidth) {
			return Position.Right;
		} 
		else if (topPos <= 0) {
			// A box below the pane reports Bottom and one above reports Top. Center means part of
			// the box still overlaps the pane.
			return Position.Bottom;
		} 
		else if (bottomPos >= PaneCoordinator.PaneHeight) {
			return Position.Top;
		} 
		else {
			return Position.Center;
		}
	}

	public void UpdatePosition()
	{
		// Re-fetched if missing, so this method works even when called before Start.
		if (!paneCoordinator) {
			paneCoordinator = GameObject.FindGameObjectWithTag("Level").GetComponent<PaneCoordinator>();
		}

        if (PlayerState == State.Primary)
        {
			// Movement happens only while the player overlaps the pane. Once the player is fully
			// outside, AmountToMove is left unchanged.
			if (PlayerPosition() == Position.Center)
			{
				if (playerPhysics.MovementStopped)
				{	
					// After hitting a wall, the speed restarts from 0, so acceleration begins
					// again.
					TargetSpeed = 0;
					currentSpeed = 0;
				}
				
				if (playerPhysics.Grounded)
				{
                    // Mathf.Sign returns 1 for 0. With GravDir 1 and grounded, the last frame set
                    // y to 0 and gravity then made it -0.64 (40 × 0.016). Sign -1 ≠ 1, so Jump
                    // sets y to 16. While rising the signs match, so holding Jump does not jump
                    // again.
                    if (Input.GetButton("Jump") && Mathf.Sign(AmountToMove.y) != Mathf.Sign(paneCoordinator.GravDir))
                    {
						audioController.PlayJumpSound ();
                        AmountToMove.y = JumpHeight * paneCoordinator.GravDir;
                    }
					else
					{
						AmountToMove.y = 0;
					}
				}
				
				TargetSpeed = Input.GetAxisRaw("Horizontal") * Speed;
				currentSpeed = IncrementTowards (currentSpeed, TargetSpeed, Acceleration);	
				AmountToMove.x = currentSpeed;
                // Gravity acts against GravDir, so a GravDir of -1 makes jumps go down and falls
                // go up.
                AmountToMove.y -= Gravity * Time.deltaTime * paneCoordinator.GravDir;
				
				// Limit y amount to move
				if (AmountToMove.y > MaxFallSpeed)
					AmountToMove.y = MaxFallSpeed;
				else if (AmountToMove.y < -MaxFallSpeed)
					AmountToMove.y = -MaxFallSpeed;
				
				// AmountToMove is per second, so multiplying by deltaTime gives this frame's step:
				// a speed of 10 at 0.02 s moves 0.2 units.
				playerPhysics.Move (AmountToMove * Time.deltaTime);
			}
		}
		else {
			TargetSpeed = 0;
			currentSpeed = 0;
			// Tracking copies never move themselves; Move on the primary translates them.
			AmountToMove = new Vector2(0, 0);
		}
		
	}
	

	void Start () {
		// idleSprites needs at least nine entries, since GetIdleSprite indexes 0 to 8. Index 4 is
		// used when the selected pane is the player's own.
		idleSprites = Resources.LoadAll<Sprite>("player-idle");
		walkSprites = Resources.LoadAll<Sprite>("player-walk");
		spriteRenderer = renderer.GetComponent<SpriteRenderer>();
		activeSprite = idleSprites[4];

		paneCoordinator = GameObject.FindGameObjectWithTag("Level").GetComponent<PaneCoordinator>();
		stageController = GameObject.Find ("Stage Controller").GetComponent<StageController>();
		audioController = GameObject.Find ("Audio Controller").GetComponent<AudioController>();
	}
	
	void Update () {

		if (!primaryPlayer || primaryPlayer.PlayerState != State.Primary) {
			// Looked up by name again whenever the cached reference is missing or no longer
			// Primary.
			primaryPlayer = GameObject.Find ("Primary player").GetComponent<PlayerController>();
		}
		
		if (PlayerState == State.Primary)
		{
			if (AmountToMove.x == 0)
			{
				walkCount = 0;
				// Standing still shows the idle sprite that points toward the selected pane and
				// restarts the walk timer.
				spriteRenderer.sprite = GetIdleSprite ();
			}
			else if (!playerPhysics.Grounded || playerPhysics.MovementStopped)
			{
				// While airborne or blocked, one fixed walk frame is shown instead of cycling.
				spriteRenderer.sprite = walkSprites[1];
			}
			else {
				
				walkCount ++;
				if (walkCount > WALK_DELAY) {
					walkCount = 0;
					walkIndex ++;
				}
				if (walkIndex >= walkSprites.Length)
				{
					walkIndex = 0;
				}
				spriteRenderer.sprite = walkSprites[walkIndex];
			}
			activeSprite = spriteRenderer.sprite;
			
			
			// Horizontal direction change
			if (AmountToMove.x < 0 && transform.localScale.x > 0 || AmountToMove.x >= 0 && transform.localScale.x < 0)
				transform.localScale = new Vector3(transform.localScale.x * -1, transform.localScale.y, transform.localScale.z);
			
			// Vertical direction change
			if (paneCoordinator.GravDir < 0 && transform.localScale.y > 0 || paneCoordinator.GravDir > 0 && transform.localScale.y < 0)
			    transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y * -1, transform.localScale.z);
		}
		
		if (PlayerState == State.Tracking) {
			// Tracking copies mirror the primary's current sprite and its full scale, flips
			// included.
			spriteRenderer.sprite = primaryPlayer.activeSprite;
			transform.localScale = primaryPlayer.transform.localScale;
		}
	}
	
	/// <summary>
	/// Moves n toward target by a × deltaTime and snaps to target when the step would pass it. With
	/// n 0, target 10, a 60 and deltaTime 0.02, the result is 1.2. From 9.5 the step reaches 10.7,
	/// the sign of target − n flips, and 10 is returned.
	/// </summary>
	public static float IncrementTowards (float n, float target, float a) {
		if (n == target) {
			return n;
		}
		else {
			float dir = Mathf.Sign (target - n);
			n += a * Time.deltaTime * dir;
			return (dir == Mathf.Sign(target - n))? n : target;
		}
	}
	
	public bool InTransition () {
		// returns whether the player's position is "expanding" beyond the active pane limits
		// i.e. whether the player is in the middle of transitioning
		Vector2 pos = transform.localPosition;
		// True as soon as any part of the full 0.95 by 1.9 box crosses a pane edge, unlike
		// PlayerPosition, which needs the whole box outside.
		if (pos.x - (PlayerWidth/2) < 0 || pos.x + (PlayerWidth/2) > PaneCoordinator.PaneWidth
			|| pos.y - (PlayerHeight/2) < 0 || pos.y + (PlayerHeight/2) > PaneCoordinator.PaneHeight) {
			return true;	
		}
		else {
			return false;
		}
	}
	
	public void CopyStateFrom (PlayerController otherController) {
		// Copies the velocity and speed state, so the receiving controller carries on with the
		// same motion.
		AmountToMove = otherController.AmountToMove;
		currentSpeed = otherController.currentSpeed;
		TargetSpeed = otherController.TargetSpeed;
	}
	
	public Vector2[] PositionsInNeighbourPane () {
		// The order is up, down, left, right: the current position shifted by one pane height or
		// width.
		Vector2[] result = new Vector2[4];
		Vector2 posUp = transform.localPosition;
		posUp.y += PaneCoordinator.PaneHeight;
		result[0] = posUp;
		Vector2 posDown = transform.localPosition;
		posDown.y -= PaneCoordinator.PaneHeight;
		result[1] = posDown;
		Vector2 posLeft = transform.localPosition;
		posLeft.x -= PaneCoordinator.PaneWidth;
		result[2] = posLeft;
		Vector2 posRight = transform.localPosition;
		posRight.x += PaneCoordinator.PaneWidth;
		result[3] = posRight;
		
		return result;
	}
	
	public bool IsColliding() {
		return playerPhysics.Grounded || playerPhysics.MovementStopped;
	}
	
	
	private Sprite GetIdleSprite () {
		int fromPane = stageController.GetScreenPane (paneCoordinator.ActivePane);
		int toPane = stageController.GetScreenPane(paneCoordinator.SelectedPane);
		
		int fromPaneX = 0;
		int fromPaneY = 0;
		int toPaneX = 0;
		int toPaneY = 0;
		
		// Maps pane indices to grid cells (x column, y row) for 2, 4 or 9 panes. Any other count
		// leaves all four values at 0, which gives the centre sprite.
		switch (paneCoordinator.PaneCount) {
			case 2:
				Vector2[] paneArrangement2 = {new Vector2(0, 0), new Vector2(1, 0)};
				fromPaneX = (int)paneArrangement2[fromPane].x;
				fromPaneY = (int)paneArrangement2[fromPane].y;
				toPaneX = (int)paneArrangement2[toPane].x;
				toPaneY = (int)paneArrangement2[toPane].y;
				break;
			case 4:
				Vector2[] paneArrangement4 = {new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1)};
				fromPaneX = (int)paneArrangement4[fromPane].x;
				fromPaneY = (int)paneArrangement4[fromPane].y;
				toPaneX = (int)paneArrangement4[toPane].x;
				toPaneY = (int)paneArrangement4[toPane].y;
				break;
			case 9:
				Vector2[] paneArrangement9 = {new Vector2(0, 0), new Vector2(1, 0), new Vector2(2, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(2, 1), new Vector2(0, 2), new Vector2(1, 2), new Vector2(2, 2)};
				fromPaneX = (int)paneArrangement9[fromPane].x;
				fromPaneY = (int)paneArrangement9[fromPane].y;
				toPaneX = (int)paneArrangement9[toPane].x;
				toPaneY = (int)paneArrangement9[toPane].y;
				break;
		}
		
		if (paneCoordinator.GravDir < 0)
		{
			fromPaneY *= -1;
			toPaneY	*= -1;
		}

		// The nine idle sprites form a 3×3 grid indexed 3 × row + column. The column is 0 when the
		// selected pane has a smaller x and 2 when it is larger; the row follows y the same way.
		// For 4 panes with active (1,1) and selected (0,0) the result is idleSprites[0]. With
		// GravDir negative, the ys become -1 and 0, giving idleSprites[6].
		Sprite result = idleSprites[4];
		
		if (fromPaneX > toPaneX)
		{
			//current pane is to the right of the selected pane
			if (fromPaneY > toPaneY)
			{
				//current pane is below selected pane
				result = idleSprites[0];
			}
			else if (fromPaneY < toPaneY)
			{
				//current pane is above selected pane
				result = idleSprites[6];
			}
			else
			{
				//current and selected panes are horizontally in line
				result = idleSprites[3];
			}
		}
		else if (fromPaneX < toPaneX)
		{
			//current pane is to the left of the selected pane
			if (fromPaneY > toPaneY)
			{
				//current pane is below selected pane
				result = idleSprites[2];
			}
			else if (fromPaneY < toPaneY)
			{
				//current pane is above selected pane
				result = idleSprites[8];
			}
			else if (fromPaneY == toPaneY)
			{
				//current and selected panes are horizontally in line
				result = idleSprites[5];
			}
		}
		else
		{
			if (fromPaneY > toPaneY)
			{
				//current pane is below selected pane
				result = idleSprites[1];
			}
			else if (fromPaneY < toPaneY)
			{
				//current pane is above selected pane
				result = idleSprites[7];
			}
			else if (fromPaneY == toPaneY)
			{
				//current and selected panes are the same
				result = idleSprites[4];
			}
		}
		
		return result;
	}
}
