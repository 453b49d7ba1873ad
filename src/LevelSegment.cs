/*
 * Drives one level: editor-time collection of its child components, per-attempt reset, timed
 * spawns and events, star scoring from lead used, and a looping animated hint. OnValidate fills
 * the serialized arrays, including rigidbody start poses by index. Init freezes physics, hides
 * hints, starts audio, resets every ResettableObject and assigns stencil values. SetPhysicsEnabled
 * and StartTimers then begin the run. The hint loop moves a pooled pencil along the hint line
 * renderers at a fixed speed, fades it out, waits, and repeats until hints are disabled.
 */
using DWTD4;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class LevelSegment : MonoBehaviour {
	public Environment environment;
	public bool staticLevel;
	public bool noDeathCountdown;
	public Vector3 playerSpawnPos;
	public Sprite screenshotSprite;
	public UnityEvent onReset;
	/// <summary>
	/// Infinity means the level never completes on a timer; StartTimers schedules completion only
	/// for finite values.
	/// </summary>
	public float completionTime = Mathf.Infinity;

	[Header("Stars")]
	[Range(0, 25.550001f)] public float leadFor3Stars;

	[Header("Events")]
	public SpawnSpec[] objectSpawns;
	public EventSpec[] events;

	[Header("Deaths")]
	public Rigidbody2D[] blockedCountdownOverrideRigidbodies = new Rigidbody2D[0];

	[Header("Hints")]
	public bool showTutorialHint;
	public int numDeathsForHint;

	[Header("Level Audio")]
	public string audioAmbience;
	public string audioMusic;
	public string audioObstacleLoop;
	public string audioObstacleLoop2;

	[Header("Auto-Filled Serializations")]
	public Rope[] ropes;
	public ScratchiePickup scratchiePickup;
	public Undrawable[] undrawables;
	public PhysicsButton[] buttons;
	public ResettableObject[] resettableObjects;
	public Cannon[] cannons;
	public ExplosiveTrigger[] explosiveTriggers;
	public LineRenderer[] hintLineRenderers;
	public Transform hintParent;
	public Rigidbody2D[] rigidbodies;
	/// <summary>
	/// Parallel to rigidbodies by index, so both must come from the same OnValidate pass for
	/// ResetRigidbodies to restore the right pose.
	/// </summary>
	public Vector3[] initRigidbodyPositions;
	public float[] initRigidbodyRotations;
	public List<SpriteRenderer> referenceOverrideRenderers;
	public float hintLength;

	private Pencil hintPencilInstance;
	private Color pulseColor = Color.black;
	private IEnumerator hintIe;

	[System.Serializable]
	public struct HintLineSpec {
		public Vector3[] lineVerts;
	}

	[System.Serializable]
	public struct SpawnSpec {
		public float delay;
		public GameObject prefab;
		public Vector3 position;
	}

	[System.Serializable]
	public struct EventSpec {
		public float delay;
		public UnityEvent unityEvent;
	}

	public CharacterArt CharacterArt { get { return Game.Inst.characterArtAssignments[(int)environment]; } }

	public Color BgColor { get { return Game.Inst.CurrentSeason.backgroundColorAssignments[(int)environment]; } }

	public float FullLeadDistance { get { return leadFor3Stars * Game.Inst.leadMultiplierFor3Stars; } }

	/// <summary>
	/// With leadFor3Stars 10 and a 2-star multiplier of 2, a lead of 10 gives 3 stars, 15 gives 2,
	/// and 25 gives 1.
	/// </summary>
	public int CurrentStarsAwarded {
		get {
			if (Game.LeadUsed <= leadFor3Stars) {
				return 3;
			} else if (Game.LeadUsed <= leadFor3Stars * Game.Inst.leadMultiplierFor2Stars) {
				return 2;
			} else {
				return 1;
			}
		}
	}

	public bool PhysicsEnabled { get; private set; }

	public bool BlockedCountdownOverrideRigidbodiesMoving
	{
		get
		{
			// True as soon as any listed body moves faster than the player's minimum speed; an
			// empty array gives false.
			for (int i = 0; i < blockedCountdownOverrideRigidbodies.Length; i++)
			{
				if (blockedCountdownOverrideRigidbodies[i].velocity.magnitude > Game.PlayerInstance.minMovementSpeed)
				{
					return true;
				}
			}
			return false;
		}
	}

	public bool Unlocked { get; set; }

	public void OnValidate() {
		ropes = GetComponentsInChildren<Rope>();
		scratchiePickup = GetComponentInChildren<ScratchiePickup>();
		undrawables = GetComponentsInChildren<Undrawable>();
		buttons = GetComponentsInChildren<PhysicsButton>();
		// Only resettable objects are gathered including inactive children; the other lookups see
		// active children only.
		resettableObjects = GetComponentsInChildren<ResettableObject>(true);
		cannons = GetComponentsInChildren<Cannon>();
		explosiveTriggers = GetComponentsInChildren<ExplosiveTrigger>();

		rigidbodies = GetComponentsInChildren<Rigidbody2D>();
		initRigidbodyPositions = new Vector3[rigidbodies.Length];
		for (int i = 0; i < rigidbodies.Length; i++) {
			initRigidbodyPositions[i] = rigidbodies[i].position;
		}

		initRigidbodyRotations = new float[rigidbodies.Length];
		for (int i = 0; i < rigidbodies.Length; i++) {
			initRigidbodyRotations[i] = rigidbodies[i].rotation;
		}

		referenceOverrideRenderers = new List<SpriteRenderer>();
		// Stencil renderers are ordered rigidbody sprites first, then StencilReferenceOverride
		// sprites, and Init uses this order to assign their values.
		for (int i = 0; i < rigidbodies.Length; i++) {
			SpriteRenderer renderer = rigidbodies[i].GetComponent<SpriteRenderer>();
			if (renderer) {
				referenceOverrideRenderers.Add(renderer);
			}
		}
		StencilReferenceOverride[] stencilOverrides = GetComponentsInChildren<StencilReferenceOverride>();
		for (int i = 0; i < stencilOverrides.Length; i++) {
			SpriteRenderer renderer = stencilOverrides[i].GetComponent<SpriteRenderer>();
			if(renderer) {
				referenceOverrideRenderers.Add(renderer);
			}
		}

		if (!hintParent) {
			hintParent = new GameObject("--Hints--").transform;
			hintParent.SetParent(transform);
		}
		// Any LineRenderer under the hint parent becomes part of the hint path, in hierarchy
		// order.
		hintLineRenderers = hintParent.GetComponentsInChildren<LineRenderer>();
		UpdateHintLength();
	}

	/// <summary>
	/// Sums segment lengths across all hint lines; points (0,0), (3,4), (3,10) give 5 + 6 = 11.
	/// </summary>
	private void UpdateHintLength() {
		// Don't bother updating the hint length when null, because we should hit this function again if hintLineRenderers changes at all.
		if (hintLineRenderers == null) {
			return;
		}

		hintLength = 0;
		for (int i = 0; i < hintLineRenderers.Length; i++) {
			if (hintLineRenderers[i].positionCount > 1) {
				for (int j = 1; j < hintLineRenderers[i].positionCount; j++) {
					hintLength += (hintLineRenderers[i].GetPosition(j - 1) - hintLineRenderers[i].GetPosition(j)).magnitude;
				}
			}
		}
	}

	/// <summary>
	/// Returns the lead distance available for the attempt; physics stays off until the caller
	/// enables it.
	/// </summary>
	public float Init() {
		SetPhysicsEnabled(false);
		SetHintsEnabled(false);
		// Don't interrupt audio when starting with a level segment
		if(!AudioController.IsPlaying(audioAmbience)) {
			AudioController.Play(audioAmbience);
		}
		if(!AudioController.IsPlaying(audioMusic)) {
			AudioController.Play(audioMusic);
		}
		if(!AudioController.IsPlaying(audioObstacleLoop)) {
			AudioController.Play(audioObstacleLoop);
		}
		if(!AudioController.IsPlaying(audioObstacleLoop2)) {
			AudioController.Play(audioObstacleLoop2);
		}

		// Init all the resettable objects
		for (int i = 0; i < resettableObjects.Length; i++) {
			if(resettableObjects[i]) {
				// Null checks skip entries whose objects were destroyed after OnValidate filled
				// the array.
				resettableObjects[i].Init(this);
			}
		}

		// Set override stencil values
		for(int i = 0; i < referenceOverrideRenderers.Count; i++) {
			if (referenceOverrideRenderers[i]) {
				// Values start at 2, so renderer i gets stencil value i + 2.
				referenceOverrideRenderers[i].material.SetInt("_StencilVal", i + 2);
			}
		}

		// Update on reset, but only after a physics loop!
		StartCoroutine(EdUtils.FixedUpdate(() => {
			onReset?.Invoke();
		}));

		return FullLeadDistance;
	}

	public void EnableScratchie(bool enable) {
		scratchiePickup.gameObject.SetActive(enable);
	}

	private void Update() {
		if(hintParent && hintParent.gameObject.activeSelf && hintLineRenderers != null) {
			// Sine divided by 4 plus 0.65 keeps the alpha pulsing between 0.4 and 0.9.
			pulseColor.a = Mathf.Sin(Time.time * Game.Inst.hintPulseSpeed) / 4 + 0.65f;
			for (int i = 0; i < hintLineRenderers.Length; i++) {
				hintLineRenderers[i].startColor = pulseColor;
				hintLineRenderers[i].endColor = pulseColor;
			}
		}
	}

	public void SetPhysicsEnabled(bool _enable) {
		int trapDoorLayer = LayerMask.NameToLayer("TrapDoor");
		for (int i = 0; i < rigidbodies.Length; i++) {
			// Only adjust non-trap doors
			if (rigidbodies[i].gameObject.layer != trapDoorLayer) {
				// Disabling makes bodies static, which freezes them in place.
				rigidbodies[i].bodyType = (_enable) ? RigidbodyType2D.Dynamic : RigidbodyType2D.Static;
			}
		}
		for (int i = 0; i < ropes.Length; i++) {
			ropes[i].Simulate = _enable;
		}
		PhysicsEnabled = _enable;
	}

	public void ResetRigidbodies() {
		for (int i = 0; i < rigidbodies.Length; i++) {
			rigidbodies[i].position = initRigidbodyPositions[i];
			rigidbodies[i].rotation = initRigidbodyRotations[i];
		}
	}

	public void StartTimers() {
		for (int i = 0; i < objectSpawns.Length; i++) {
			// The per-iteration copy of i keeps each delayed lambda bound to its own spawn rather
			// than to the loop's final value.
			int index = i;
			StartCoroutine(EdUtils.Delay(objectSpawns[index].delay, () => {
				Pooling.Spawn(objectSpawns[index].prefab, transform, objectSpawns[index].position);
			}));
		}
		for (int i = 0; i < events.Length; i++) {
			try {
				int index = i;
				// Only the first persistent listener is checked; if reading it throws, for example
				// on an empty event, the catch logs the level name and that event is not
				// scheduled.
				Cannon cannon = events[i].unityEvent.GetPersistentTarget(0) as Cannon;
				if (cannon && events[i].unityEvent.GetPersistentMethodName(0).Contains("Fire")) {
					// Starts the cannon's fire animation AnimationPreempt seconds ahead of the
					// event, matching the cannon's own timing.
					StartCoroutine(EdUtils.Delay(events[index].delay - Cannon.AnimationPreempt, cannon.StartFireAnim));
				}
				StartCoroutine(EdUtils.Delay(events[index].delay, () => {
					events[index].unityEvent.Invoke();
				}));
			} catch (System.Exception) {
				Debug.LogError("Dodgy events in level " + name + "! are they empty?");
			}
		}

		// Complete the level if a completion time is set
		if(!float.IsInfinity(completionTime)) {
			StartCoroutine(EdUtils.Delay(completionTime, () => {
				Game.Inst.SegmentTransition(true, false, false);
			}));
		}

		for (int i = 0; i < cannons.Length; i++) {
			int index = i;
			// Cannons flagged to fire from events are left to the event list above.
			if(!cannons[i].fireUsingEventsInstead) {
				StartCoroutine(EdUtils.Delay(cannons[index].initialFireDelay - Cannon.AnimationPreempt, cannons[index].StartFireAnim));
				StartCoroutine(EdUtils.Delay(cannons[index].initialFireDelay, cannons[index].Fire));
			}
		}
	}

	public void FlashUndrawable() {
		for (int i = 0; i < undrawables.Length; i++) {
			undrawables[i].Flash();
		}
	}

	public void SetHintsEnabled(bool _enable) {
		if (hintParent) {
			// Stops any running hint loop first, so enabling twice never runs two loops.
			if (hintIe != null) {
				StopCoroutine(hintIe);
				hintIe = null;
			}
			hintParent.gameObject.SetActive(_enable);
			if (_enable) {
				// Recomputes the length if it is still 0, so the draw duration is not zero.
				if (hintLength == 0)
					UpdateHintLength();
				StartHintCoroutine();
			} else {
				if (hintPencilInstance) {
					Pooling.Recycle(hintPencilInstance);
					hintPencilInstance = null;
				}
			}
		}
	}

	public bool HintEnabled
	{
		get
		{
			return hintParent.gameObject.activeSelf;
		}
	}

	/// <summary>
	/// A single pass lasts hintLength / hintDrawSpeed seconds, then the pencil fades, is recycled,
	/// and after hintReplayDelay this method runs again; the check at the top ends the cycle once
	/// hints are hidden.
	/// </summary>
	private void StartHintCoroutine() {
		if(!hintParent.gameObject.activeSelf) { // Don't keep going if the hints were cancelled
			return;
		}
		StartCoroutine(hintIe = EdUtils.TimerLoop(hintLength / Game.Inst.hintDrawSpeed, (float t) => {
			if(!hintPencilInstance) {
				hintPencilInstance = Pooling.Spawn(Game.Inst.CurrentPencilPrefab.gameObject) as Pencil;
				hintPencilInstance.Enable(true);
			}
			hintPencilInstance.transform.position = GetHintPosition(t);
		}, () => {
			var outgoingPencil = hintPencilInstance; // Pull out a reference to the pencil now so that StartHintCoroutine may not get called with the wrong instance while fading
			hintPencilInstance = null;
			outgoingPencil.FadeOut(() => {
				Pooling.Recycle(outgoingPencil);
				// Hack, HintEnabled should be true, and thus the hint hasn't been cancelled... but it is, and when we get here, we're null and crash
				// Check to make sure we're not null; if we are, the user has long left, and we can just drop out of this coroutine
				if(this) {
					StartCoroutine(hintIe = EdUtils.Delay(Game.Inst.hintReplayDelay, StartHintCoroutine));
				}
			}, false);
		}, false, true));
	}

	/// <summary>
	/// Maps a fraction of the total hint length to a point on the path. With hintLength 11 and t
	/// 0.5, 5.5 is consumed: 5 by the first segment, then 0.5/6 of the way along the second.
	/// </summary>
	public Vector3 GetHintPosition(float _t) {
		float lengthRemaining = hintLength * _t;
		for (int i = 0; i < hintLineRenderers.Length; i++) {
			if (hintLineRenderers[i].positionCount > 1) {
				for (int j = 1; j < hintLineRenderers[i].positionCount; j++) {
					// Get the difference in for this segment
					Vector3 segmentStart = hintLineRenderers[i].GetPosition(j - 1);
					Vector3 segmentEnd = hintLineRenderers[i].GetPosition(j);
					float segmentLength = (segmentStart - segmentEnd).magnitude;
					// If the length remaining is within this segment, return the lerped value
					if (lengthRemaining < segmentLength) {
						return Vector3.Lerp(segmentStart, segmentEnd, lengthRemaining / segmentLength);
					}
					lengthRemaining -= segmentLength;
				}
			}
		}
		// When t reaches 1, nothing is left inside any segment, so the path's last point is
		// returned.
		if (hintLineRenderers.Length != 0 && hintLineRenderers.Last().positionCount > 1) {
			return hintLineRenderers.Last().GetPosition(hintLineRenderers.Last().positionCount - 1); //always end on the last point
		} else {
			Debug.LogError("Hints not set up correctly for " + name + "!");
			return Vector3.zero;
		}
	}

	public void CheckForButtonReleases() {
		for (int i = 0; i < buttons.Length; i++) {
			buttons[i].CheckForRelease();
		}
	}

	private void OnDisable() {
		if (hintIe != null) {
			StopCoroutine(hintIe);
		}
		hintIe = null;
		// Recycles the pencil here because coroutines stop with the object, so the fade callback
		// that would recycle it never runs.
		if (hintPencilInstance && hintPencilInstance.InUse) {
			Pooling.Recycle(hintPencilInstance);
		}
	}

	private void OnDrawGizmos() {
		Gizmos.color = Color.green;
		// playerSpawnPos is an offset from the segment's position.
		Gizmos.DrawSphere(transform.position + playerSpawnPos, 0.5f);
	}
}
