/*
 * Draws a rope as sagging line renderers running from anchor points on this object to one or two
 * jointed bodies. With two joints, it also shares the rope length between them. Awake creates or
 * reuses the renderers and records each side's slack. Update also runs in the editor; each frame
 * it smooths the slack and redraws each side as a catenary. When Simulate is set and both joints
 * exist, FixedUpdate shifts length toward the joint that pulls harder, scaled by ropeWeight, and
 * keeps the sum of the two distances unchanged.
 */
using UnityEngine;
using static EdUtils;

[ExecuteInEditMode]
public class Rope : MonoBehaviour
{
    /// <summary>
    /// Every catenary is drawn with exactly this many points, whatever the distance.
    /// </summary>
    const int NumRopeSectionsPerDistanceX = 10;
    const string ExtraTransformName = "Extra Rope Transform";

    public Material ropeMaterial;
    public DistanceJoint2D startJoint;
    public float startMinDist;
    public DistanceJoint2D endJoint;
    public float endMinDist;
    public float ropeWeight;
    public float ropeWidth = 0.1f;
    public float slackSmoothing = 0.3f;

    /// <summary>
    /// Body velocities from the last physics step, used to damp the opposite body when one side's
    /// distance is corrected.
    /// </summary>
    Vector2 prevStartVelocity;
    Vector2 prevEndVelocity;
    // Kept with the object, so a later Awake (entering play after the editor ran one) reuses them.
    [SerializeField, HideInInspector]
    LineRenderer lr;
    [SerializeField, HideInInspector]
    LineRenderer lr1;
    [SerializeField, HideInInspector]
    LineRenderer lr2;
    float prevStartSlack;
    float prevEndSlack;

    public bool Simulate { get; internal set; }

    void Awake()
    {
        // Without a start joint nothing can be drawn. The editor logs an error and play mode
        // removes the component, but edit mode keeps it, so Update has to check again.
        if (!startJoint)
        {
            if (Application.isEditor)
                Debug.LogError($"Rope script on [{name}] has no start joint!");
            if (Application.isPlaying)
                Destroy(this);
            return;
        }

        // Rotated is given the body's rotation, and adding the body position gives the joint's
        // world point. A renderer is only added when none is stored yet.
        Vector2 anchor = Rotated(startJoint.anchor, startJoint.attachedRigidbody.rotation);
        if (!lr1)
            lr1 = AddLineRenderer(startJoint.gameObject, new Vector3[]
            {
                startJoint.attachedRigidbody.position + anchor,
                startJoint.connectedAnchor
            });

        // Slack is the joint distance minus the current gap between the body's anchor and this
        // object's anchor point; a positive value means the rope hangs loose.
        prevStartSlack = startJoint.distance - (startJoint.attachedRigidbody.position + anchor - ((Vector2) transform.position + startJoint.connectedAnchor)).magnitude;

        if (endJoint)
        {
            anchor = Rotated(endJoint.anchor, endJoint.attachedRigidbody.rotation);
            if (!lr)
                lr = AddLineRenderer(gameObject, new Vector3[]
                {
                    startJoint.connectedAnchor,
                    endJoint.connectedAnchor
                });

            if (!lr2)
                lr2 = AddLineRenderer(endJoint.gameObject, new Vector3[]
                {
                    endJoint.attachedRigidbody.position + anchor,
                    endJoint.connectedAnchor
                });

            prevEndSlack =
                endJoint.distance - (endJoint.attachedRigidbody.position + anchor - ((Vector2) transform.position +
                                                                                    endJoint.connectedAnchor)).magnitude;
        }

        Simulate = false;
    }

    void Update()
    {
        // Awake leaves a rope without a start joint in place in the editor.
        if (!startJoint)
            return;

        Vector2 anchor = Rotated(startJoint.anchor, startJoint.attachedRigidbody.rotation);
        float slack = startJoint.distance - (startJoint.attachedRigidbody.position + anchor - ((Vector2) transform.position + startJoint.connectedAnchor)).magnitude;
        // Only slackSmoothing of the change is applied per frame: going from 0 toward 1 with 0.3
        // gives 0.3, then 0.51.
        float smoothedSlack = Mathf.Lerp(prevStartSlack, slack, slackSmoothing);
        Vector3[] p = GetCatenaryPoints(startJoint.attachedRigidbody.position + anchor, transform.position + (Vector3) startJoint.connectedAnchor, smoothedSlack);
        // The renderer was created with two positions, so the count is set to the catenary's point
        // count each frame.
        lr1.positionCount = p.Length;
        lr1.SetPositions(p);
        prevStartSlack = smoothedSlack;

        if (endJoint)
        {
            lr.SetPositions(new[]
            {
                transform.position + ( Vector3 ) startJoint.connectedAnchor,
                transform.position + (Vector3) endJoint.connectedAnchor
            });

            anchor = Rotated(endJoint.anchor, endJoint.attachedRigidbody.rotation);
            slack = endJoint.distance - (endJoint.attachedRigidbody.position + anchor
                                         - ((Vector2) transform.position + endJoint.connectedAnchor)).magnitude;
            smoothedSlack = Mathf.Lerp(prevEndSlack, slack, slackSmoothing);
            p = GetCatenaryPoints(endJoint.attachedRigidbody.position + anchor, transform.position + (Vector3) endJoint.connectedAnchor,
                                  smoothedSlack);
            lr2.positionCount = p.Length;
            lr2.SetPositions(p);
            prevEndSlack = smoothedSlack;
        }
    }

    void FixedUpdate()
    {
        if (!Simulate || !endJoint)
            return;

        Vector2 startJointAnchor = Rotated(startJoint.anchor, startJoint.attachedRigidbody.rotation);
        Vector2 vecToStart = startJoint.attachedRigidbody.position + startJointAnchor - ((Vector2) transform.position + startJoint.connectedAnchor);
        // Only the part of each reaction force along the rope counts toward the comparison.
        float startForceMag = Vector3.Project(startJoint.reactionForce, vecToStart).magnitude;

        Vector2 endJointAnchor = Rotated(endJoint.anchor, endJoint.attachedRigidbody.rotation);
        Vector2 vecToEnd = endJoint.attachedRigidbody.position + endJointAnchor - ((Vector2) transform.position + endJoint.connectedAnchor);
        float endForceMag = Vector3.Project(endJoint.reactionForce, vecToEnd).magnitude;

        float forceDif = startForceMag - endForceMag;
        // The clamp keeps both distances at or above their minimums. Start grows by e times dt and
        // end shrinks by the same amount, so the sum is kept. Example: forceDif 2, ropeWeight 0.5
        // and dt 0.02 move 0.02 of length from end to start.
        float secondaryJointExtrusion = Mathf.Clamp(forceDif * ropeWeight, -(startJoint.distance - startMinDist) / Time.deltaTime, (endJoint.distance - endMinDist) / Time.deltaTime);

        startJoint.distance += secondaryJointExtrusion * Time.deltaTime;
        endJoint.distance -= secondaryJointExtrusion * Time.deltaTime;

        // If the side that lost length is now shorter than its actual gap, its body is pulled
        // toward the anchor and the gap becomes its new distance, with the other side giving up
        // the same amount. The opposite body's velocity is then scaled by its share of the total
        // mass: masses 1 and 3 give 0.25.
        if (forceDif > 0)
        {
            if (endJoint.distance < vecToEnd.magnitude)
            {
                endJoint.attachedRigidbody.AddForce(-vecToEnd.normalized * forceDif * Time.deltaTime);

                //Make physics more stable by transferring the difference in distance (caused by physics error) to the other joint's distance
                var dist = vecToEnd.magnitude - endJoint.distance;
                endJoint.distance += dist;
                startJoint.distance -= dist;

                startJoint.attachedRigidbody.velocity = prevStartVelocity * (startJoint.attachedRigidbody.mass / (startJoint.attachedRigidbody.mass + endJoint.attachedRigidbody.mass));
            }
        }
        else
        {
            if (startJoint.distance < vecToStart.magnitude)
            {
                startJoint.attachedRigidbody.AddForce(-vecToStart.normalized * -forceDif * Time.deltaTime);

                //Make physics more stable by transferring the difference in distance (caused by physics error) to the other joint's distance
                var dist = vecToStart.magnitude - startJoint.distance;
                endJoint.distance -= dist;
                startJoint.distance += dist;

                endJoint.attachedRigidbody.velocity = prevEndVelocity * (endJoint.attachedRigidbody.mass / (startJoint.attachedRigidbody.mass + endJoint.attachedRigidbody.mass));
            }
        }

        prevStartVelocity = startJoint.attachedRigidbody.velocity;
        prevEndVelocity = endJoint.attachedRigidbody.velocity;
    }

    Vector3[] GetCatenaryPoints(Vector3 p1, Vector3 p2, float slack)
    {
        // Clamped so the target length is never shorter than the gap.
        slack = Mathf.Max(slack, 0);

        // Calculate distance between 2 points
        float dist = (p1 - p2).magnitude;

        // Calculate our desired catenary length
        float length = dist + slack;

        // Our threshold for point generation
        const float iterationQ = 0.001f;

        // Our starting point for a length check
        float lengthCheckX = 1f;
        float lengthCheckY = 1f;

        // Lets find a minY and maxY where our catenary length will actually fit!
        float minY;
        float maxY;

        //Find Min Y
        do
        {
            // The lower parameter bound shrinks tenfold until GetCatenaryLength reaches the
            // target, because that length grows as the parameter falls. The upper bound grows
            // tenfold until the length drops to the target or below.
            minY = dist;
            lengthCheckX = lengthCheckX / 10f;
        }
        while (GetCatenaryLength(minY, lengthCheckX) < length);

        //Find Max Y
        do
        {
            maxY = dist;
            lengthCheckY = lengthCheckY * 10f;
        }
        while (GetCatenaryLength(maxY, lengthCheckY) > length);

        // Binary search to find a sufficently good Y a the rope point
        float currentY;
        float tempLength;
        do
        {
            // Binary search, oh yeah! :D
            currentY = Mathf.Lerp(lengthCheckX, lengthCheckY, 0.5f);
            // Bisection: a length below the target means the parameter is too large, so the upper
            // bound moves down. The search stops once the length is within 0.1 percent of the
            // target.
            tempLength = GetCatenaryLength(dist, currentY);

            // Update our bounds
            if (tempLength < length)
                lengthCheckY = currentY;
            else
                lengthCheckX = currentY;
        }
        // Keep going until we match our threshold
        while (Mathf.Abs((tempLength / length) - 1) > iterationQ);

        int numPoints = NumRopeSectionsPerDistanceX;
        Vector3[] points = new Vector3[numPoints];

        // We have our Y value! Create the points!
        float zeroPointY = 0f;
        for (int step = 0; step < numPoints; step++)
        {
            // Progress along the line
            float t = step / (numPoints - 1f);

            // Calculate our local point
            float yPos = GetCatenaryPoint(t, dist, currentY);

            // Shift our catenary point to start and end on the right spot
            if (step == 0)
                zeroPointY = yPos;

            // Each point lies on the straight line between the ends and is raised by its cosh
            // value minus the first point's. The curve is symmetric, so both ends get zero offset,
            // and the middle, where cosh is lowest, drops below the line.
            var currentAnchor = Vector3.Lerp(p1, p2, t);
            Vector3 localPoint = currentAnchor - Vector3.down * (yPos - zeroPointY);

            points[step] = SetZ(localPoint, -1);
        }

        return points;
    }

    float GetCatenaryLength(float dist, float a)
    {
        return ( float ) ( a * System.Math.Sinh(dist / a) );
    }

    float GetCatenaryPoint(float t, float dist, float a)
    {
        float x = t * dist - dist / 2f;
        return ( float ) ( a * System.Math.Cosh(x / a) );
    }

    LineRenderer AddLineRenderer(GameObject go, Vector3[] positions)
    {
        // When the object already has a LineRenderer, the new renderer goes on a new child named
        // ExtraTransformName, so the existing one is never reused.
        if (go.GetComponent<LineRenderer>())
        {
            var newGO = new GameObject(ExtraTransformName);
            newGO.transform.SetParent(go.transform);
            newGO.transform.localPosition = Vector3.zero;
            go = newGO;
        }
        var lr = go.AddComponent<LineRenderer>();
        lr.positionCount = positions.Length;
        lr.startWidth = ropeWidth;
        lr.endWidth = ropeWidth;
        lr.material = ropeMaterial != null ? ropeMaterial : DWTD4.Game.Inst.defaultRopeMaterial;
        lr.SetPositions(positions);

        return lr;
    }
}
