using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class PlayerPhysics : MonoBehaviour {
	/// <summary>
	/// Rays start at the box edge, and each step stops this far short of a hit so the box never
	/// rests inside a collider.
	/// </summary>
	const float skin = 0.005f;
	BoxCollider2D boxCollider;
	Vector3 size;
	Vector3 center;

	public PlayerPhysics[] TrackingPlayersPhysics;
	public LayerMask CollisionMask;

	bool _grounded;
	bool _movementStopped;

	[HideInInspector]
	public bool Grounded {
		// Reports true if this body or any tracking body touched.
		get {
			if (TrackingPlayersPhysics == null) {
				return _grounded;
			}
			else {
				bool result = _grounded;
				foreach (PlayerPhysics p in TrackingPlayersPhysics) {
					result = result || p.Grounded;
				}
				return result;
			}
		}
		set {
			_grounded = value;
		}
	}
	
	[HideInInspector]
	public bool MovementStopped {
		get {
			if (TrackingPlayersPhysics == null) {
				return _movementStopped;
			}
			else {
				bool result = _movementStopped;
				foreach (PlayerPhysics p in TrackingPlayersPhysics) {
					result = result || p.MovementStopped;
				}
				return result;
			}
		}
		set {
			_movementStopped = value;
		}
	}
	
	void Start () {
		boxCollider = GetComponent<BoxCollider2D>();
		// Size is captured once with the scale at Start. Later scale changes are not reflected,
		// and center is not scaled.
		Vector2 scale = gameObject.transform.localScale;
		size = boxCollider.size;
		center = boxCollider.center;
		size.x *= scale.x;
		size.y *= scale.y;
	}

	public float PerformVerticalHitTest (float deltaY) {
		
		Vector2 realPos = transform.position;
		Grounded = false;
		
		// Rays run along the leading edge at its start, middle and end. For a width of 0.95 the
		// offsets are -0.475, 0 and +0.475.
		for (int i = 0; i < 3; i ++) {
			// Mathf.Sign(0) is 1, so a zero move still casts a skin-length ray upward.
			float dir = Mathf.Sign(deltaY);
			float x = realPos.x + center.x - size.x/2 + size.x/2 * i; // X center of the box + bottom left corner + crawling along the bottom
			float y = realPos.y + center.y + size.y/2 * dir; // Y center of the box + top or bottom edge
			
			Vector2 rayOrigin = new Vector2(x, y);
			Vector2 rayDirection = new Vector2(0, dir);
			
			if (Debug.isDebugBuild) {
				Debug.DrawRay(rayOrigin, rayDirection);
			}
			RaycastHit2D hit = Physics2D.Raycast(rayOrigin, rayDirection, Mathf.Abs(deltaY) + skin, CollisionMask);
			// A fraction of 0 counts as no hit. That is also true of a hit exactly at the ray
			// origin.
			if (hit.fraction != 0) {
				float distToHit = Vector2.Distance (rayOrigin, hit.point);
				
				if (distToHit > skin) {
					// Make sure we are not inside a platform
					deltaY = distToHit * dir - skin * dir;
				}
				else {
					deltaY = 0;
				}
								
				// Any vertical hit sets the flag, including a ceiling hit while rising. The next rays
				// reach only as far as this shortened move, so a nearer hit shortens it again.
				Grounded = true;
			}
			
		}
		return deltaY;
	}
	
	public float PerformHorizontalHitTest (float deltaX) {
		
		Vector2 realPos = transform.position;
		MovementStopped = false;
		
		for (int i = 0; i < 3; i ++) {
			float dir = Mathf.Sign(deltaX);
			float x = realPos.x + center.x + size.x/2 * dir; // X center of the box + side
			float y = realPos.y + center.y - size.y/2 + size.y/2 * i; // Y center of the box + bottom + crawling along the side
			
			Vector2 rayOrigin = new Vector2(x, y);
			Vector2 rayDirection = new Vector2(dir, 0);
			
			if (Debug.isDebugBuild) {
				Debug.DrawRay(rayOrigin, rayDirection);
			}
			RaycastHit2D hit = Physics2D.Raycast(rayOrigin, rayDirection, Mathf.Abs(deltaX) + skin, CollisionMask);
			if (hit.fraction != 0) {
				float distToHit = Vector2.Distance (rayOrigin, hit.point);
				
				if (distToHit > skin) {
					// Make sure we are not inside a platform
					deltaX = distToHit * dir - skin * dir;
				}
				else {
					deltaX = 0;
				}
				
				MovementStopped = true;
			}
		}

		return deltaX;
	}

	public Vector2 Move (Vector2 moveAmount) {
		// Horizontal movement is resolved and applied first, so the vertical rays are cast from
		// the new X.
		float deltaX = PerformHorizontalHitTest (moveAmount.x);
		if (TrackingPlayersPhysics != null) {
			foreach (PlayerPhysics p in TrackingPlayersPhysics) {
				float newX = p.PerformHorizontalHitTest (moveAmount.x);
				// The smallest magnitude wins, so no copy enters a wall.
				if (Mathf.Abs (newX) < Mathf.Abs (deltaX)) {
					deltaX = newX;
				}
			}
		}
		
		Vector2 translateX = new Vector2(deltaX, 0);
		transform.Translate (translateX);
		
		// move tracking player physics
		if (TrackingPlayersPhysics != null) {
			foreach (PlayerPhysics p in TrackingPlayersPhysics) {
				// Every copy is shifted by the same amount, which keeps their relative offsets
				// fixed.
				p.transform.Translate (translateX);
			}
		}
		
		float deltaY = PerformVerticalHitTest (moveAmount.y);
		if (TrackingPlayersPhysics != null) {
			foreach (PlayerPhysics p in TrackingPlayersPhysics) {
				float newY = p.PerformVerticalHitTest (moveAmount.y);
				if (Mathf.Abs (newY) < Mathf.Abs (deltaY)) {
					deltaY = newY;
				}
			}
		}
		
		Vector2 translateY = new Vector2(0, deltaY);
		transform.Translate (translateY);
		
		// move tracking player physics
		if (TrackingPlayersPhysics != null) {
			foreach (PlayerPhysics p in TrackingPlayersPhysics) {
				p.transform.Translate (translateY);
			}
		}
		return new Vector2(deltaX, deltaY);
	}
	
}
