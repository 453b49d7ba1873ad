/*
 * Launches pooled projectiles from a spawn locator, either on its own timer or from level events.
 * It can detonate them after a delay and refire on a loop. LevelSegment calls Init to recycle live
 * projectiles and cancel pending timers, and StartTimers to schedule the first shot. Live
 * projectiles are kept in launch order so each detonation takes the oldest. In the editor, a gizmo
 * traces the expected flight path.
 */
using DWTD4;
using System.Collections.Generic;
using UnityEngine;

public class Cannon : ResettableObject {
	/// <summary>
	/// Lead time in seconds by which the fire animation is started ahead of each shot, so the
	/// animation lines up with the launch.
	/// </summary>
	public const float AnimationPreempt = 0.41666666f;
	public Projectile projectilePrefab;
	public float projectileForce = 1000;
	public Transform projectileSpawnLocator;
	public Animator anim;
	[Header("Firing")]
	public bool fireUsingEventsInstead = false;
	public float initialFireDelay;
	public float detonationDelay;
	[Tooltip("Leave as zero to not loop")]
	public float loopInterval;

	/// <summary>
	/// Used as a queue: Fire appends and Detonate removes index 0, so detonations pair with shots
	/// oldest first.
	/// </summary>
	private List<Projectile> projectileInstances = new List<Projectile>(10);
	private LevelSegment levelSegment;

	public override void Init(LevelSegment _segment) {
		if(!anim) {
			anim = GetComponentInChildren<Animator>();
		}

		// Cancels the delayed Fire, StartFireAnim and Detonate calls from the previous run, so a
		// reset cannon does not keep firing on an old schedule.
		StopAllCoroutines();
		levelSegment = _segment;
		for(int i = 0; i < projectileInstances.Count; i++) {
			if(projectileInstances[i] && projectileInstances[i].InUse) {
				projectileInstances[i].Recycle();
			}
		}
		projectileInstances.Clear();
	}

	public void Fire() {
		if(!Game.LevelStarted) {
			return;
		}

		AudioController.Play("Obstacle_Firework_Shoot");
		Pooling.Spawn(Game.Inst.cannonPfx.gameObject, null, projectileSpawnLocator.position, null, null, Pooling.OverflowAction.GrowPool).As<TimedDestroy>().Destroy(2);
		projectileInstances.Add(Pooling.Spawn(projectilePrefab.gameObject, levelSegment.transform, projectileSpawnLocator.position, projectileSpawnLocator.rotation, null, Pooling.OverflowAction.GrowPool).As<Projectile>());
		projectileInstances.Last().rb.velocity = projectileSpawnLocator.up * projectileForce;
		if(detonationDelay > 0) {
			StartCoroutine(EdUtils.Delay(detonationDelay, Detonate));
		}
		if(loopInterval > 0) {
			// With loopInterval 2, the animation restarts at about 1.583 s and the next Fire runs
			// at 2 s; each Fire schedules the next one, which keeps the loop going.
			StartCoroutine(EdUtils.Delay(loopInterval - AnimationPreempt, StartFireAnim));
			StartCoroutine(EdUtils.Delay(loopInterval, Fire));
		}
	}

	public void StartFireAnim() {
		anim.Play("Fire", 0, 0);
	}

	public void Detonate() {
		if(projectileInstances.Count > 0 && projectileInstances[0] && projectileInstances[0].InUse) {
			AudioController.Play("Obstacle_Firework_Explode");
			projectileInstances[0].Detonate();
			projectileInstances.RemoveAt(0);
		}
	}

	private void OnDrawGizmos() {
		if (!projectileSpawnLocator) {
			return;
		}
		
		Gizmos.color = Color.yellow;
		Vector3 startPos = projectileSpawnLocator.position;
		Vector3 velocity = projectileSpawnLocator.up * projectileForce;
		// Steps the flight in fixed-timestep increments for detonationDelay seconds; for example,
		// 1 s at 0.02 s per step gives 50 segments.
		for (int i = 0; i < detonationDelay / Time.fixedDeltaTime; i++) {
			velocity += Physics.gravity * projectilePrefab.rb.gravityScale * Time.fixedDeltaTime;
			Vector3 newPos = velocity * Time.fixedDeltaTime;
			RaycastHit2D raycastHit = Physics2D.Linecast(startPos, startPos + newPos, Physics2D.GetLayerCollisionMask(projectilePrefab.gameObject.layer));
			if (raycastHit.collider && !raycastHit.collider.isTrigger) {
				Gizmos.DrawLine(startPos, raycastHit.point);
				startPos = raycastHit.point;
				// Mirrors the velocity off the hit surface and scales it by the projectile's
				// bounce multiplier, then continues tracing from the hit point.
				velocity = Vector2.Reflect(velocity, raycastHit.normal) * projectilePrefab.bounceMultiplier;
			} else {
				Gizmos.DrawLine(startPos, startPos + newPos);
				startPos += newPos;
			}
		}
	}
}
