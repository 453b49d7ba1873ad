using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared helpers: coroutine timers and small vector, layer and random utilities. The trailing bool
/// flags of the timers mean the same in every helper: the first runs t backwards (from the start value
/// down to 0), the second counts unscaled time, so the timer runs while Time.timeScale is 0.
/// </summary>
public static class EdUtils
{
	public static IEnumerator Delay(float seconds, Action action) {
		yield return new WaitForSeconds(seconds);
		action();
	}

	public static IEnumerator DelayFrames(int frames, Action action) {
		for (int i = 0; i < frames; i++)
			yield return null;
		action();
	}

	public static IEnumerator NextFrame(Action action) => DelayFrames(1, action);

	public static IEnumerator FixedUpdate(Action action) {
		yield return new WaitForFixedUpdate();
		action();
	}

	/// <summary>Calls update with t from 0 to 1 over the duration, one call a frame, then finish.</summary>
	public static IEnumerator TimerLoop(float duration, Action<float> update, Action finish, bool backwards = false, bool unscaled = false) =>
		TimerLoopWithUpdateCondition(duration, t => { update(t); return true; }, finish, backwards, unscaled, backwards ? 1 : 0);

	public static IEnumerator TimerLoop(float duration, Action<float> update, bool backwards = false, bool unscaled = false) =>
		TimerLoop(duration, update, null, backwards, unscaled);

	/// <summary>
	/// As TimerLoop, from startT; a frame whose update returns false holds time still.
	/// </summary>
	public static IEnumerator TimerLoopWithUpdateCondition(float duration, Func<float, bool> update, Action finish, bool backwards, bool unscaled, float startT) {
		float end = backwards ? 0 : 1;
		float t = startT;
		while (true) {
			yield return null;
			float step = duration > 0 ? (unscaled ? Time.unscaledDeltaTime : Time.deltaTime) / duration : 1;
			float next = backwards ? Mathf.Max(end, t - step) : Mathf.Min(end, t + step);
			if (update(next))
				t = next;
			if (t == end)
				break;
		}
		finish?.Invoke();
	}

	/// <summary>As TimerLoop, ended early by cancelCondition, which calls cancel instead of finish.</summary>
	public static IEnumerator TimerLoopCancellable(float duration, Func<bool> cancelCondition, Action<float> update, Action finish, Action cancel, bool backwards = false, bool unscaled = false) {
		bool cancelled = false;
		IEnumerator timer = TimerLoopWithUpdateCondition(duration, t => {
			if (cancelled || (cancelled = cancelCondition()))
				return false;
			update(t);
			return true;
		}, finish, backwards, unscaled, backwards ? 1 : 0);
		while (timer.MoveNext()) {
			if (cancelled) {
				cancel?.Invoke();
				yield break;
			}
			yield return timer.Current;
		}
	}

	public static IEnumerator WaitForCondition(Func<bool> condition, Action action) {
		while (!condition())
			yield return null;
		action();
	}

	/// <summary>Waits until the condition has held without a break for the duration; cancelCondition ends the wait without the action.</summary>
	public static IEnumerator WaitForConditionForDurationCancellable(Func<bool> condition, float duration, Func<bool> cancelCondition, Action action) {
		float heldFor = 0;
		while (heldFor < duration) {
			yield return null;
			if (cancelCondition())
				yield break;
			heldFor = condition() ? heldFor + Time.deltaTime : 0;
		}
		action();
	}

	/// <summary>Plays the state now if the animator's object is active, else once it is next enabled.</summary>
	public static void PlayWhenEnabled(Animator animator, string state, MonoBehaviour runner, int layer, float time) {
		if (animator.gameObject.activeInHierarchy)
			animator.Play(state, layer, time);
		else
			runner.StartCoroutine(WaitForCondition(() => !animator || animator.gameObject.activeInHierarchy, () => {
				if (animator)
					animator.Play(state, layer, time);
			}));
	}

	public static Vector3 SetX(this Vector3 v, float x) => new Vector3(x, v.y, v.z);
	public static Vector3 SetZ(Vector3 v, float z) => new Vector3(v.x, v.y, z);
	public static Color SetAlpha(this Color c, float a) => new Color(c.r, c.g, c.b, a);
	public static Vector3 InverseScale(Vector3 v, Vector3 scale) => new Vector3(v.x / scale.x, v.y / scale.y, v.z / scale.z);

	public static void SetLayerRecursive(this GameObject gameObject, int layer) {
		foreach (Transform t in gameObject.GetComponentsInChildren<Transform>(true))
			t.gameObject.layer = layer;
	}

	public static T GetRandom<T>(T[] array) => array[UnityEngine.Random.Range(0, array.Length)];

	public static T GetWeightedRandomItem<T>(IList<T> items) where T : IProbabilityItem {
		float total = 0;
		foreach (T item in items)
			total += item.Probability;
		float pick = UnityEngine.Random.Range(0f, total);
		foreach (T item in items) {
			if (pick < item.Probability)
				return item;
			pick -= item.Probability;
		}
		return items[items.Count - 1];
	}

	public static Vector2 Rotated(Vector2 v, float degrees) => Quaternion.Euler(0, 0, degrees) * v;

	public static float MatchRevolution(float target, float current) {
		while (target - current > 180)
			target -= 360;
		while (target - current < -180)
			target += 360;
		return target;
	}

	/// <summary>True when a line from one collider to the other meets no other collider.</summary>
	public static bool CanSee(Collider2D from, Collider2D to) {
		foreach (RaycastHit2D hit in Physics2D.LinecastAll(from.bounds.center, to.bounds.center))
			if (hit.collider != from && hit.collider != to && !hit.collider.isTrigger)
				return false;
		return true;
	}

	public static bool IsInLayerMask(int layer, LayerMask mask) => (mask.value & (1 << layer)) != 0;
}
