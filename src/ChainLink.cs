/*
 * Holds the hinge joint and sprite that ChainSpawner sets up for each link.
 */
using UnityEngine;

public class ChainLink : MonoBehaviour {
	public HingeJoint2D hingeJoint;
	public SpriteRenderer sprite;
}
