/*
 * Blows rigidbodies across a box trigger using evenly spaced raycasts. Start resets the occupant
 * count, computes the ray layout once from the box collider and transform, and plays a wind sound.
 * FixedUpdate then casts and pushes only while the count of entered minus exited colliders, on any
 * layer, is above zero.
 */
using UnityEngine;

public class WindArea : MonoBehaviour
{
    public const int NumRaycasts = 10;

    public LayerMask affectedLayers;
    public float windForce;
    public BoxCollider2D boxCollider;

    Vector2[, ] bounds = new Vector2[2, 2];
    Vector2 rcDir;
    float rcLen;
    Vector2[] rcOrigins = new Vector2[NumRaycasts];
    RaycastHit2D[] rcHits = new RaycastHit2D[NumRaycasts];
    int numAffectedRigidbodies;

    void OnValidate()
    {
        if (!boxCollider)
            boxCollider = GetComponent<BoxCollider2D>();
    }

    void Start()
    {
        numAffectedRigidbodies = 0;

        CalculateBounds();

        AudioController.Play("Space_Whoosh_Lp");
    }

    void FixedUpdate()
    {
        if (numAffectedRigidbodies <= 0) return;

        CastRays();

        ApplyForces();
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        numAffectedRigidbodies++;
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        numAffectedRigidbodies--;
    }

    void CalculateBounds()
    {
        for (int x = 0; x < 2; x++)
        {
            for (int y = 0; y < 2; y++)
            {
                Vector2 halfSizeMult = new Vector2(transform.lossyScale.x * (x - 0.5f), transform.lossyScale.y * (y - 0.5f));
                // x and y pick a -0.5 or +0.5 half-size multiple, so bounds[0,0], [0,1] and [1,0]
                // are three corners of the box in world space. The rays start spread along the
                // [0,0] to [0,1] edge and point toward the [1,0] side.
                bounds[x, y] = transform.position + transform.rotation * (Vector2.Scale(halfSizeMult, boxCollider.size) +
                                                                  Vector2.Scale(boxCollider.offset, transform.lossyScale));
            }
        }

        for (int i = 0; i < NumRaycasts; i++)
        {
            rcOrigins[i] = Vector2.Lerp(bounds[0, 0], bounds[0, 1], i / ((float)rcOrigins.Length - 1));
        }

        rcDir = bounds[1, 0] - bounds[0, 0];
        // The layout is not recomputed, so rays stay where the area was at Start.
        rcLen = transform.lossyScale.x * boxCollider.size.x;
    }

    void CastRays()
    {
        for (int i = 0; i < NumRaycasts; i++)
        {
            rcHits[i] = Physics2D.Raycast(rcOrigins[i], rcDir, rcLen, affectedLayers);
        }
    }

    void ApplyForces()
    {
        for (int i = 0; i < NumRaycasts; i++)
        {
            if (rcHits[i].collider && rcHits[i].collider.attachedRigidbody)
            {
                // Each ray adds a tenth of the force, so a body hit by 5 of the 10 rays gets half.
                // With windForce 100 and a 0.02 step, each ray gives 0.2, for 1 in total.
                rcHits[i].collider.attachedRigidbody.AddForce(transform.right * windForce * Time.deltaTime / NumRaycasts);
            }
        }
    }
}
