/*
 * Bounces tagged colliders off the bumper by mirroring the contact's relative velocity across the
 * bumper's surface and scaling it by the multiplier. It can also turn the player to face the
 * direction of the new horizontal velocity.
 */
using DWTD4;
using System.Collections.Generic;
using UnityEngine;

public class Bumper : MonoBehaviour {
	public List<string> effectedTags = new List<string>(){ "Player" };
	public float multiplier = 1.5f;
	public bool bounce = true;
	public bool turnPlayer = true;

	private void OnCollisionEnter2D(Collision2D collision) {
		if(effectedTags.Contains(collision.gameObject.tag)) {
			AudioController.Play("Train_SpringButton");
			// Rotates the bumper's up axis onto world up, so in that frame the component along the
			// bumper's normal is plain y; negating y mirrors the velocity, and the inverse
			// rotation brings it back.
			Quaternion bumperToWorld = Quaternion.FromToRotation(transform.up, Quaternion.identity * Vector3.up);
			Vector3 worldSpaceVelocity = bumperToWorld * collision.contacts[0].relativeVelocity;
			worldSpaceVelocity.y = -worldSpaceVelocity.y;//reflect on bumper z plane
			Vector3 newVelocity = Quaternion.Inverse(bumperToWorld) * worldSpaceVelocity * multiplier;
			if(bounce) {
				collision.rigidbody.velocity = newVelocity;
			}
			if(collision.gameObject.tag == "Player" && turnPlayer) {
				// The sign of x picks the facing, and x of exactly zero counts as true.
				Game.PlayerInstance.SetDirection(newVelocity.x >= 0);
			}
		}
	}
}
