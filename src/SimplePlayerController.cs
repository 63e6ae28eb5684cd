/*
 * Moves the overworld player one step per call. The horizontal speed eases toward the input times
 * Speed, jumping and gravity change a stored velocity, falling is capped at
 * PlayerController.MaxFallSpeed, and velocity times deltaTime goes to PlayerPhysics.Move. Start
 * needs an object named "Audio Controller" in the scene.
 */
using UnityEngine;

/// <summary>
/// The overworld walker: moves like PlayerController's primary player, without panes, tracking
/// copies or gravity switching. OverworldController calls UpdatePosition every frame.
/// </summary>
[RequireComponent(typeof(PlayerPhysics))]
public class SimplePlayerController : MonoBehaviour {

	public float Gravity = 40;
	public float Speed = 10;
	public float Acceleration = 60;
	public float JumpHeight = 16;
	public Vector2 AmountToMove;

	private float currentSpeed;
	private PlayerPhysics playerPhysics;
	private AudioController audioController;

	void Awake()
	{
		playerPhysics = GetComponent<PlayerPhysics>();
	}

	void Start () {
		audioController = GameObject.Find ("Audio Controller").GetComponent<AudioController>();
	}

	public void UpdatePosition()
	{
		// A stop reported by PlayerPhysics zeroes the speed, so walking builds up again from rest.
		if (playerPhysics.MovementStopped)
		{
			currentSpeed = 0;
		}

		if (playerPhysics.Grounded)
		{
			// AmountToMove.y <= 0 keeps a held Jump from restarting a jump that is still rising.
			if (Input.GetButton("Jump") && AmountToMove.y <= 0)
			{
				audioController.PlayJumpSound ();
				AmountToMove.y = JumpHeight;
			}
			else
			{
				AmountToMove.y = 0;
			}
		}

		currentSpeed = PlayerController.IncrementTowards (currentSpeed, Input.GetAxisRaw("Horizontal") * Speed, Acceleration);
		AmountToMove.x = currentSpeed;
		// Gravity 40 with a deltaTime of 0.02 takes 0.8 off each frame, so a jump of 16 rises for
		// 20 frames.
		AmountToMove.y -= Gravity * Time.deltaTime;

		// Limit the fall speed
		if (AmountToMove.y < -PlayerController.MaxFallSpeed)
			AmountToMove.y = -PlayerController.MaxFallSpeed;

		playerPhysics.Move (AmountToMove * Time.deltaTime);

		// Face the way it walks
		if (AmountToMove.x < 0 && transform.localScale.x > 0 || AmountToMove.x > 0 && transform.localScale.x < 0)
			transform.localScale = new Vector3(transform.localScale.x * -1, transform.localScale.y, transform.localScale.z);
	}
}
