/*
 * Floor that breaks in two stages on contact with tagged objects. The first contact swaps in the
 * cracked sprite and plays a pooled effect. A later contact, arriving more than TriggerCooldown
 * seconds after the first, deactivates the floor. Init reactivates it and restores the sprite
 * saved in Awake.
 */
using DWTD4;
using System.Collections.Generic;
using UnityEngine;

public class FragileFloor : ResettableObject {
	const float TriggerCooldown = 0.1f;
	public List<string> effectedTags = new List<string>() { "Player" };

	public SpriteRenderer spriteRenderer;
	public Sprite triggerSprite;
	public TimedDestroy triggerPfx;
	public TimedDestroy destructionPfx;

	private bool triggered;
	private float triggerTime;
	private Sprite initialSprite;

	private void Awake() {
		initialSprite = spriteRenderer.sprite;
	}

	public override void Init(LevelSegment ls) {
		gameObject.SetActive(true);
		triggered = false;
		spriteRenderer.sprite = initialSprite;
	}

	private void OnCollisionEnter2D(Collision2D collision) {
		if (effectedTags.Contains(collision.gameObject.tag)) {
			if (triggered) {
				// Gracefully allow trigger saw blade and wind rotator to kill without destroying
				if (Time.time - triggerTime > TriggerCooldown) {
					if (destructionPfx) {
						(Pooling.Spawn(destructionPfx.gameObject) as TimedDestroy).Destroy(3);
					}
					gameObject.SetActive(false);
				}
			} else {
				if (triggerPfx) {
					(Pooling.Spawn(triggerPfx.gameObject) as TimedDestroy).Destroy(3);
				}
				// The cracked sprite stays until Init puts back initialSprite, which was captured
				// before any swap.
				spriteRenderer.sprite = triggerSprite;
				triggered = true;
				triggerTime = Time.time;
			}
		}
	}
}
