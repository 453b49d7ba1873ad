/*
 * Claw that raycasts down each frame and, on seeing a tagged collider, lerps down to the hit point
 * and then back up. Anything tagged that sits inside its trigger volume when it reaches the bottom
 * is made kinematic and parented to it, so it is carried up. Before a grab the claw is tagged
 * "Kill". After a successful grab it becomes "Untagged" and stays triggered, so it moves only once
 * per Init.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Grabber : ResettableObject {
	public const float RaycastDist = 15;
	public List<string> effectedTags = new List<string>() { "Player", "OnDraw" };
	public LayerMask raycastLayers;
	public float downMovementTime;
	public AnimationCurve downMovementCurve;
	public float upMovementTime;
	public AnimationCurve upMovementCurve;

	private Vector2 targetPoint;
	private Vector2 initPos;
	private bool triggered, grabbed;
	private Collider2D collider;
	private List<Transform> transformsInGrabber = new List<Transform>();

	private void Awake() {
		initPos = transform.position;
		collider = GetComponent<Collider2D>();
	}

	public override void Init(LevelSegment ls) {
		tag = "Kill";
		StopAllCoroutines();
		transformsInGrabber.Clear();
		transform.position = initPos;
		triggered = false;
		grabbed = false;
	}

	private void Update() {
		// targetPoint keeps updating while the descent runs, and the lerp reads it each frame, so
		// the claw tracks a moving target.
		RaycastHit2D raycastHit = Physics2D.Raycast(transform.position, -transform.up, RaycastDist, raycastLayers);
		if (raycastHit.collider && effectedTags.Contains(raycastHit.collider.tag)) {
			targetPoint = raycastHit.point;
			if (!triggered) {
				StartCoroutine(TriggerMovement()); 
			}
		}
	}

	private IEnumerator TriggerMovement() {
		triggered = true;
		yield return StartCoroutine(EdUtils.TimerLoop(downMovementTime, (float t) => {
			transform.position = Vector2.Lerp(initPos, targetPoint, downMovementCurve.Evaluate(t));
		}));
		// Waits one extra frame after the descent before checking what is inside the trigger
		// volume.
		yield return null;
		Vector2 grabPoint = transform.position;
		
		// Attach the things to the grabber
		if(transformsInGrabber.Count > 0) {
			tag = "Untagged";
			grabbed = true;

			for (int i = 0; i < transformsInGrabber.Count; i++) {
				Rigidbody2D rb = transformsInGrabber[i].GetComponent<Rigidbody2D>();
				// Kinematic bodies with zeroed velocity stop simulating on their own and just
				// follow their new parent.
				rb.isKinematic = true;
				rb.velocity = Vector2.zero;
				rb.angularVelocity = 0;
				transformsInGrabber[i].SetParent(transform);
			}
		}

		yield return StartCoroutine(EdUtils.TimerLoop(upMovementTime, (float t) => {
			transform.position = Vector2.Lerp(grabPoint, initPos, upMovementCurve.Evaluate(t));
		}));

		// Untriger unless we grabbed successfully
		if(!grabbed) {
			triggered = false;
		}
	}

	private void OnTriggerEnter2D(Collider2D collision) {
		if(effectedTags.Contains(collision.tag)){
			// Filled and emptied by trigger enter and exit events; Init clears the list in case
			// exits never arrive after a reset.
			transformsInGrabber.Add(collision.transform);
		}
	}

	private void OnTriggerExit2D(Collider2D collision) {
		if (effectedTags.Contains(collision.tag)) {
			transformsInGrabber.Remove(collision.transform);
		}
	}
}
