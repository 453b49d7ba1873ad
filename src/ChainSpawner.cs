/*
 * Builds a physics chain along the polyline in verts by cloning the link prefab end to end. Each
 * link is hinged to the one before it, and the first link to startAnchoredObject. Start lays out
 * the links, attaches endAnchoredObject to the last link and leaves simulation off until
 * SetActive(true) is called. Links are parented to this object's parent and placed in its local
 * space.
 */
using System.Collections.Generic;
using DWTD4;
using UnityEngine;

public class ChainSpawner : MonoBehaviour {
	public ChainLink linkPrefab;
	public Rigidbody2D startAnchoredObject;
#pragma warning disable 649
	public HingeJoint2D endAnchoredObject;
#pragma warning restore 649

	public Vector2[] verts;
	private float spriteWidth;
	List<ChainLink> links = new List<ChainLink>();

	// Use this for initialization
	void Start () {
		spriteWidth = linkPrefab.sprite.bounds.size.x;

		int i = 0;
		float lengthCount = 0f;
		// lengthCount is the distance already covered on the current segment and endToCover is
		// that segment's length; at least two verts are needed.
		float endToCover = (verts[1] - verts[0]).magnitude;
		while (i < verts.Length - 1 ) {
			Vector3 startPoint = Vector2.MoveTowards(verts[i], verts[i + 1], lengthCount);
			// When a full link no longer fits, the segment ends here. On the last segment the
			// leftover gap stays uncovered and the loop exits.
			if (lengthCount + spriteWidth > endToCover)
			{
				if (i < verts.Length - 2)
				{
					float bSideAngle = Vector2.Angle(verts[i] - verts[i + 1], verts[i + 2] - verts[i + 1]) * Mathf.Deg2Rad;
					// Law of sines: the link is the side opposite the corner's angle and the leftover
					// length is one side, giving the angle opposite the leftover.
					float aSideAngle = Mathf.Asin((endToCover - lengthCount) * Mathf.Sin(bSideAngle) / spriteWidth);
					float cSideAngle = Mathf.PI - bSideAngle - aSideAngle;
					
					// Gives the distance along the next segment where the link ends. Example: a
					// right-angle corner with 0.6 left and width 1 gives A = asin(0.6) ≈ 36.87°
					// and C ≈ 53.13°, so 1·0.8/1 = 0.8, and the link spans sqrt(0.36+0.64) = 1.
					lengthCount = spriteWidth * Mathf.Sin(cSideAngle) / Mathf.Sin(bSideAngle);
					Vector2 endPoint = Vector2.MoveTowards(verts[i + 1], verts[i + 2], lengthCount);
					SpawnLink(startPoint, endPoint);

					endToCover = (verts[i + 2] - verts[i + 1]).magnitude;
				}
				i++;
			}
			else
			{
				Vector3 endPoint = Vector2.MoveTowards(verts[i], verts[i + 1], lengthCount + spriteWidth);
				SpawnLink(startPoint, endPoint);
				lengthCount += spriteWidth;
			}
		}

		endAnchoredObject.connectedBody = links.Last().hingeJoint.attachedRigidbody;
		SetActive(false);
	}

	private void SpawnLink(Vector2 startPoint, Vector2 endPoint) {
		Quaternion boneSpawnRotation = Quaternion.FromToRotation(Vector3.right, endPoint - startPoint);
		// Only the z angle is kept, so the link rotates in the 2D plane.
		float angle = boneSpawnRotation.eulerAngles.z;

		links.Add(Instantiate(linkPrefab, transform.parent));
		links.Last().transform.localPosition = Vector2.Lerp(startPoint, endPoint, .5f);
		links.Last().transform.rotation = Quaternion.Euler(0f, 0f, angle);
		if(links.Count > 1)
			links.Last().hingeJoint.connectedBody = links[links.Count - 2].hingeJoint.attachedRigidbody;
		else
			links[0].hingeJoint.connectedBody = startAnchoredObject;
		// Moves the hinge to the link's start end (its local left), where it meets the previous
		// link's far end.
		links.Last().hingeJoint.anchor = -(Vector2.right * (spriteWidth / 2));
	}

	public void SetActive(bool _active) {
		for (int i = 0; i < links.Count; i++) {
			links[i].hingeJoint.attachedRigidbody.simulated = _active;
		}
	}

	private void OnDrawGizmos()
	{
		if (verts == null)
			return;
		Gizmos.color = Color.magenta;
		for (int i = 0; i < verts.Length - 1; i++) {
			Gizmos.DrawLine(verts[i], verts[i + 1]);
		}
	}
}
