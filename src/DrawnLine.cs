using System;
using System.Collections;

using DWTD4;

using UnityEngine;

/// <summary>
/// Represents a user drawn line in the game
/// </summary>
public class DrawnLine : PooledObject
{
    /// <summary>
    /// Fixed capacity of the vertex buffer; the decal array holds one slot per decalInterval
    /// vertices of it, rounded up, so decalInterval must be non-zero when a decal prefab is set.
    /// </summary>
    public const int MaxVerts = 512;

    public bool editMode;

    [Header("Components")]
    public LineRenderer[] lineRenderers;
    public ParticleSystem[] particleSystems;
    public PolygonCollider2D polygonCollider;
    public Rigidbody2D rigidbody;

    [Header("FX")]
    public LineEffect startDecalPrefab;
    public LineEffect endDecalPrefab;
    public LineDecal decalPrefab;
    public int decalInterval;
    public LineEffect pingPongDecalPrefab;
    public float pingPongDecalSpeed;

    /// <summary>
    /// The time before the line gets removed if it's found to be invalid
    /// </summary>
    float invalidLineRemovalTime = 1f;
    /// <summary>
    /// The current list of points that make up the line
    /// </summary>
    PreallocList<Vector3> verts = new PreallocList<Vector3>(MaxVerts);
    /// <summary>
    /// The position, in world space, the line regards as it's "center". Used for calculating the torque value on the resulting rigidbody
    /// </summary>
    Vector2 centerOfMass = Vector2.zero;
    /// <summary>
    /// The number of time we've calculated the center of mass so far
    /// </summary>
    int centerOfMassCount = 0;

    /// <summary>
    /// The thickness of the line
    /// </summary>
    float lineWidth;
    /// <summary>
    /// The physics material to apply to the rigidbody of the line
    /// </summary>
    PhysicsMaterial2D physicsMaterial;
    /// <summary>
    /// Whether the mass of the rigidbody changes dynamically as you draw longer
    /// </summary>
    bool dynamicMass;
    /// <summary>
    /// The base mass of the rigidbody
    /// </summary>
    float massScale;

    /// <summary>
    /// Whether it's locked to move along with the rest of the pencil
    /// </summary>
    public bool LockedPosition { get; set; }
    /// <summary>
    /// How much of the line is exposed, in terms of pixel. If the pencil is using a line image, this is the Y value of the point in a 0-512 range that represents how much of the line is "used"
    /// </summary>
    public float LeadUsed { get; set; }
    /// <summary>
    /// The length of the line, derived from the number of points
    /// </summary>
    float Length => (verts.Count - 1) * 0.05f;

    int finishFrame;

    /// <summary>
    /// For updating in the editor, prior to finished drawing
    /// </summary>
    void OnValidate()
    {
        // Runs only in edit mode with at least one line renderer and particle system, since the
        // collider and particle mesh are rebuilt from the first renderer's positions.
        if (editMode && lineRenderers != null && lineRenderers.Length > 0 && particleSystems != null && particleSystems.Length > 0)
        {
            lineWidth = 0.05f;

            // HAX: For updating in the editor, prior to finished drawing
            var lineVerts = new Vector3[lineRenderers[0].positionCount];
            lineRenderers[0].GetPositions(lineVerts);
            UpdateCollider(new PreallocList<Vector3>(lineVerts), true);
        }
    }

    /// <summary>
    /// Setup the line
    /// </summary>
    /// <param name="_num">The number of the line drawn in the level. Starting from 0</param>
    public DrawnLine Init (int _num)
    {
        // Renderers are cached once per pooled instance, and SetUi needs them before it runs at
        // the end of Init.
        if (this.renderers == null)
            this.renderers = GetComponentsInChildren<Renderer>();

        // Allocated once and reused across recycles; RemoveDecals clears the slots instead of
        // reallocating.
        if (decalPrefab && this.decalInsts == null)
            this.decalInsts = new LineDecal[(MaxVerts + decalInterval - 1) / decalInterval];

        // Reset some local values
        LeadUsed = 0;
        centerOfMassCount = 0;
        centerOfMass = Vector2.zero;

        // Get some values from the Drawing Manager
        lineWidth = DrawingManager.Inst.lineWidth;
        physicsMaterial = DrawingManager.Inst.material;
        dynamicMass = DrawingManager.Inst.dynamicMass;
        massScale = DrawingManager.Inst.massScale;

        // Setup the polygon rigidbody component
        polygonCollider = gameObject.GetComponent<PolygonCollider2D>();
        polygonCollider.sharedMaterial = physicsMaterial;
        // The collider stays off until UpdateCollider is called with enable set, so a fresh line
        // collides with nothing.
        polygonCollider.enabled = false;

        // Setup the rigidbody component
        rigidbody = gameObject.GetComponent<Rigidbody2D>();
        // Kinematic while drawing so gravity does not move it; UpdateLine switches it to Dynamic.
        rigidbody.bodyType = RigidbodyType2D.Kinematic;
        rigidbody.gravityScale = DrawingManager.Inst.gravityScale;

        // Reset the line transforms
        transform.position = new Vector3 (0, 0, 10);
        transform.rotation = Quaternion.identity;
        rigidbody.centerOfMass = Vector2.zero;

        var pencil = DrawingManager.InPreviewMode ? PNL_PencilSelect.Inst.SelectedPencil : Game.Inst.CurrentPencilPrefab;
        // Pencils with their own line prefab keep the prefab's width and colours.
        if (!pencil.linePrefab)
        {
            // Setup the line width and color for our line renderers
            foreach (var lineRenderer in lineRenderers)
            {
                lineRenderer.startWidth = lineWidth;
                lineRenderer.endWidth = lineWidth;
                lineRenderer.colorGradient = pencil.gradient;
            }
        }

        SetUi(DrawingManager.InPreviewMode);

        return this;
    }

    public void Finish ()
    {
        // Recorded so OnTriggerEnter2D can treat hits within two frames of finishing as an invalid
        // line.
        finishFrame = Time.frameCount;

        // Hax: stop the level from starting (which causes a bunch of problems)
        // if something was generated that you interact with, such as boulders
        polygonCollider.isTrigger = true;
        // The collider stays a trigger for three frames, so overlaps are reported through
        // OnTriggerEnter2D without pushing other bodies; the level starts only after that and only
        // if physics is still off.
        StartCoroutine(startLevelIe = EdUtils.DelayFrames(3, () =>
        {
            if (Game.Inst.CurrentLevelSegment && !Game.Inst.CurrentLevelSegment.PhysicsEnabled)
                Game.Inst.StartLevel();
            polygonCollider.isTrigger = false;
        }));
    }

    private void Update ()
    {
        // Runs only when the line is longer than one frame of travel, so the bounce logic below
        // never overshoots by more than the length.
        if (pingPongDecalPrefab && Length > pingPongDecalSpeed * Time.deltaTime)
        {
            if (!pingPongDecalInst)
            {
                pingPongDecalInst = Pooling.Spawn(pingPongDecalPrefab.gameObject, transform) as LineEffect;
                pingPongDecalPos = UnityEngine.Random.Range(0, Length);
                pingPongDecalMovingForward = UnityEngine.Random.Range(0, 2) == 0;
                pingPongDecalInst.Init();
            }

            pingPongDecalPos += (pingPongDecalMovingForward ? pingPongDecalSpeed : -pingPongDecalSpeed) * Time.deltaTime;
            if (pingPongDecalPos > Length)
            {
                // Reflects the overshoot: at length 2 and position 2.1 this gives 1.9, and the
                // direction flips.
                pingPongDecalPos -= 2 * (pingPongDecalPos - Length);
                pingPongDecalMovingForward = false;
            }
            if (pingPongDecalPos < 0)
            {
                pingPongDecalPos = -pingPongDecalPos;
                pingPongDecalMovingForward = true;
            }

            var subLength = 0.05f;
            // Clamped to Count - 2 so verts[i + 1] stays in range when the position equals the
            // full length.
            var i = Mathf.Min((int)(pingPongDecalPos / subLength), verts.Count - 2);
            // The remainder within the segment, as a fraction of it for Lerp.
            var pos = pingPongDecalPos % subLength / subLength;

            pingPongDecalInst.transform.position = transform.rotation * (Vector3.Lerp(verts[i], verts[i + 1], pos).SetZ(-1)) + transform.position;
            pingPongDecalInst.transform.rotation = Quaternion.identity;
        }
    }

    int lastUpdateFrame;

    /// <summary>
    /// Updates the line at some given vertices
    /// </summary>
    /// <param name="_verts">The list of vertices</param>
    public void UpdateLine (PreallocList<Vector3> _verts)
    {
        // Preview lines only show the renderer and never get physics.
        if (DrawingManager.InPreviewMode)
            return;

        lastUpdateFrame = Time.frameCount;

        UpdateCollider(_verts, true);

        this.gameObject.layer = LayerMask.NameToLayer("Drawing");

        // Resets centerOfMass and its count, which are used after the renderers are rebuilt.
        CalculatesPrevCenterOfMassAndMass (_verts);
        
        // Rebuild the line renderer with our calculated vertices
        for (int i = 0; i < lineRenderers.Length; i++)
        {
            lineRenderers[i].positionCount = _verts.Count;
            for (int j = 0; j < _verts.Count; j++)
                lineRenderers[i].SetPosition(j, _verts[j].SetZ(0));
        }

        // With dynamic mass, the per-vertex mass set in CalculatesPrevCenterOfMassAndMass is
        // scaled; otherwise the mass is a flat massScale.
        if (dynamicMass)
            rigidbody.mass *= massScale;
        else
            rigidbody.mass = massScale;

        // Divides the sum into an average; if fewer than three vertices were given the count stays
        // 0 and the result is not used below.
        centerOfMass /= centerOfMassCount;

        if (_verts.Count > 2 && lineWidth != 0)
        {
            rigidbody.centerOfMass = centerOfMass;
        }

        // Update the Rigidbody physics simulation properties
        rigidbody.bodyType = RigidbodyType2D.Dynamic;
        rigidbody.simulated = true;

        // Stored so anchoring and the invalid-line flash can snap the body back to where it was
        // drawn.
        initPos = transform.position;
        initRot = transform.rotation;
    }

    Vector3 initPos;
    Quaternion initRot;

    IEnumerator destroyIe;
    IEnumerator startLevelIe;

    public void UpdateDecals (PreallocList<Vector3> _verts, bool respawnDecals)
    {
        // The ping-pong decal in Update reads this copy, so it must be refreshed whenever the
        // shape changes.
        this.verts.CopyFrom(_verts);

        if (respawnDecals && decalPrefab)
            RemoveDecals();

        if (startDecalPrefab)
        {
            if (!startDecalInst)
                startDecalInst = Pooling.Spawn(startDecalPrefab.gameObject, transform) as LineEffect;
            startDecalInst.transform.position = transform.rotation * _verts[0].SetZ(-1) + transform.position;
            // Points the decal's up axis outward along the first segment; this needs at least two
            // vertices.
            startDecalInst.transform.rotation = transform.rotation * Quaternion.FromToRotation(Vector3.up, _verts[0] - _verts[1]);
            startDecalInst.Init();
        }
        if (endDecalPrefab)
        {
            if (!endDecalInst)
                endDecalInst = Pooling.Spawn(endDecalPrefab.gameObject, transform) as LineEffect;
            endDecalInst.transform.position = transform.rotation * _verts.Last.SetZ(-1) + transform.position;
            endDecalInst.transform.rotation = transform.rotation * Quaternion.FromToRotation(Vector3.up, _verts.Last - _verts.SecondLast);
            endDecalInst.Init();
        }
        if (decalPrefab)
        {
            // One decal per decalInterval vertices; for example, interval 8 and 20 vertices gives
            // slots 0, 1 and 2 at vertices 0, 8 and 16.
            for (int i = 0; i * decalInterval < _verts.Count; i++)
            {
                // If we haven't spawned the decal already, do so
                if (decalInsts[i] == null)
                {
                    // Spawn new decal
                    decalInsts[i] = Pooling.Spawn(decalPrefab.gameObject, transform, transform.rotation * _verts[i * decalInterval] + transform.position) as LineDecal;

                    // Update the decal's render queue and color
                    decalInsts[i].transform.localPosition = decalInsts[i].transform.localPosition.SetZ(-1);
                    decalInsts[i].Init();
                }
            }
        }
    }

    void RemoveDecals ()
    {
        if (startDecalInst)
        {
            Pooling.Recycle(startDecalInst);
            startDecalInst = null;
        }

        if (endDecalInst)
        {
            Pooling.Recycle(endDecalInst);
            endDecalInst = null;
        }

        if (decalInsts != null)
            for (int i = 0; i < decalInsts.Length; i++)
            {
                // Slots are filled from index 0 without gaps, so the first empty slot ends the
                // used range.
                if (!decalInsts[i])
                    break;
                Pooling.Recycle(decalInsts[i]);
                decalInsts[i] = null;
            }

        if (pingPongDecalInst)
        {
            Pooling.Recycle(pingPongDecalInst);
            pingPongDecalInst = null;
        }
    }
    LineEffect startDecalInst;
    LineEffect endDecalInst;
    LineDecal[] decalInsts;
    LineEffect pingPongDecalInst;
    Mesh particleMesh;
    float pingPongDecalPos;
    bool pingPongDecalMovingForward;

    /// <summary>
    /// Calculates a physically-accurate polygon collider that follows the bounds of the mesh, and applies it to the rigidbody
    /// 
    /// Gets the points for the collider
    /// </summary>
    /// <param name="_verts">The list of points defining the line</param>
    public void UpdateCollider (PreallocList<Vector3> _verts, bool enable)
    {
        var count = _verts.Count;
        // Two outline points per vertex plus one closing point that repeats poly[0].
        var poly = new Vector2[count * 2 + 1];

        /* For each point, calculate the points of the rectangular outline of the line */
        for (int i = 0; i < count; i++)
        {
            float angle = 0;
            if (i < count - 1)
            {
                angle = Mathf.Atan2(_verts[i].y - _verts[i + 1].y, _verts[i].x - _verts[i + 1].x);
                angle += Mathf.PI / 2;
            }

            float perpendicularAngleX = Mathf.Cos(angle),
                  perpendicularAngleY = Mathf.Sin(angle);

            if (i < count - 1)
            {
                // One side is written backwards from the middle and the other forwards, so the
                // array walks down one edge and back up the other as a single loop.
                poly[count - 1 - i] = new Vector2(_verts[i].x - (lineWidth / 2) * perpendicularAngleX,
                                                    _verts[i].y - (lineWidth / 2) * perpendicularAngleY);
                poly[i + count] = new Vector2(_verts[i].x + (lineWidth / 2) * perpendicularAngleX,
                                                    _verts[i].y + (lineWidth / 2) * perpendicularAngleY);
            }
            else
            {
                // The last vertex has angle 0, and its sides are swapped, so the end cap is built
                // from a horizontal offset rather than the line direction.
                poly[i + count] = new Vector2(_verts[i].x - (lineWidth / 2) * perpendicularAngleX,
                                                    _verts[i].y - (lineWidth / 2) * perpendicularAngleY);
                poly[count - 1 - i] = new Vector2(_verts[i].x + (lineWidth / 2) * perpendicularAngleX,
                                                    _verts[i].y + (lineWidth / 2) * perpendicularAngleY);
            }
        }

        /* The second list of points filled out, we repeat the first index so that our polygon collider wraps around */
        poly[count * 2] = poly[0];
        
        // Update the polygon collider
        if (enable)
        {
            polygonCollider.points = poly;
            polygonCollider.enabled = true;
        }

        if (particleSystems != null && particleSystems.Length > 0)
        {
            // The true drawn length, used to scale the particle emission rate.
            float len = 0;
            for (int i = 0; i < _verts.Count - 1; i++)
                len += (_verts[i] - _verts[i + 1]).magnitude;
            
            UpdateMesh(poly, len);
        }
    }

    public void UpdateMesh (Vector2[] colliderVerts, float len)
    {
        if (!gameObject.activeSelf)
            return;

        if (particleSystems != null && particleSystems.Length > 0)
        {
            /* Generates our mesh */
            int[] triangles = new int[(colliderVerts.Length - 3) * 3];
            // Integer division of 2n+1 gives n, the number of line vertices.
            int count = colliderVerts.Length / 2;
            for (int i = 0; i < count - 1; i++)
            {
                // First triangle
                triangles[i * 6] = colliderVerts.Length - 2 - i;
                triangles[i * 6 + 1] = i + 1;
                triangles[i * 6 + 2] = i;

                // Second triangle
                triangles[i * 6 + 3] = i + 1;
                triangles[i * 6 + 4] = colliderVerts.Length - 2 - i;
                triangles[i * 6 + 5] = colliderVerts.Length - 3 - i;
            }

            // Setup the mesh for the particle system; in play the one it replaces is destroyed
            if (particleMesh && Application.isPlaying)
                Destroy(particleMesh);
            Mesh mesh = particleMesh = new Mesh();
            // The trailing duplicate point is dropped, because the triangles only reference the
            // first 2n points.
            Vector3[] meshVerts = new Vector3[colliderVerts.Length - 1];
            for (int i = 0; i < meshVerts.Length; i++)
                meshVerts[i] = colliderVerts[i];
            mesh.vertices = meshVerts;
            mesh.triangles = triangles;
            mesh.RecalculateBounds();

            // Update the length of the particle system
            var origPencil = DrawingManager.InPreviewMode ? PNL_PencilSelect.Inst.SelectedPencilLine : Game.Inst.CurrentPencilPrefab.linePrefab;
            var origLen = 0f;
            if (Application.isPlaying)
            {
                var origLine = origPencil.lineRenderers[0];
                for (int i = 0; i < origLine.positionCount - 1; i++)
                    origLen += (origLine.GetPosition(i) - origLine.GetPosition(i + 1)).magnitude;
            }

            // Loop through the particle systems
            for (int i = 0; i < particleSystems.Length; i++)
            {
                if (Application.isPlaying)
                {
                    var emission = particleSystems[i].emission;
                    float rateOverTime = origPencil.particleSystems[i].emission.rateOverTime.constant;
                    // Keeps particle density per unit length equal to the pencil's original line.
                    // For example, a rate of 50 over a length of 5 with len 2 gives 20.
                    float particlesPerLength = rateOverTime / origLen;
                    emission.rateOverTime = new ParticleSystem.MinMaxCurve(particlesPerLength * len);
                }

                // Setup the blueprint mesh for particle emission
                var shape = particleSystems[i].shape;
                shape.shapeType = ParticleSystemShapeType.Mesh;
                shape.mesh = mesh;

                // Play the drawing particle system
                if (!particleSystems[i].isPlaying)
                    particleSystems[i].Play();
            }
        }
    }

    /// <summary>
    /// Calculate the center of mass of the rigidbody
    /// </summary>
    /// <param name="verts">The list of points defining the line</param>
    void CalculatesPrevCenterOfMassAndMass (PreallocList<Vector3> verts)
    {
        centerOfMass = Vector2.zero;
        centerOfMassCount = 0;

        // The final segment is skipped. Each segment adds its midpoint about distance × precision
        // + 1 times, so longer segments weigh more.
        for (int i = 0; i <= verts.Count - 3; i++)
        {
            float distance = Vector2.Distance(verts[i], verts[i + 1]) * DrawingManager.Inst.massCenterPrecision;

            for (int j = 0; j <= distance; j++)
            {
                centerOfMass += Vector2.Lerp(verts[i], verts[i + 1], 0.5f);
                centerOfMassCount++;
            }
        }

        if (DrawingManager.Inst.dynamicMass && verts.Count > 2)
            rigidbody.mass = verts.Count - 1;
    }

    private void OnTriggerEnter2D (Collider2D collision)
    {
        CheckForAnchor(collision);

        // Only a hit by a rigidbody other than a wall within two frames of Finish counts as
        // invalid; later contacts are normal physics.
        if (collision.GetComponent<Rigidbody2D>() && collision.gameObject.layer != LayerMask.NameToLayer("Wall") && Time.frameCount - this.finishFrame <= 2)
        {
            // Removed from the active list at once, so undo and counting ignore the line while it
            // fades.
            DrawingManager.Inst.LineInstances.Remove(this);

            if (startLevelIe != null) StopCoroutine(startLevelIe);
            startLevelIe = null;

            // Destroy the line if it collides with another line
            if (destroyIe == null)
            {
                // Hax: if you collide with a line during an undo, you don't get your lead back
                // Also refund any balloon fuel, etc
                Game.Inst.ResetLead(LeadUsed);
                rigidbody.simulated = false;
                polygonCollider.enabled = false;
                transform.position = initPos;
                transform.rotation = initRot;

                // Cache our line render's colors
                Color[] prevStartColor = new Color[lineRenderers.Length];
                Color[] prevEndColor = new Color[lineRenderers.Length];
                for (int i = 0; i < lineRenderers.Length; i++)
                {
                    prevStartColor[i] = lineRenderers[i].startColor;
                    prevEndColor[i] = lineRenderers[i].endColor;
                }

                // Recycle the destroyed line on next update, flashing it an obvious red color
                Game.Inst.StartCoroutine(destroyIe = EdUtils.TimerLoop(invalidLineRemovalTime, (float t) =>
                {
                    for (int i = 0; i < lineRenderers.Length; i++)
                    {
                        if (lineRenderers[i])
                        {
                            lineRenderers[i].startColor = Color.Lerp(Color.red, Color.clear, t);
                            lineRenderers[i].endColor = Color.Lerp(Color.red, Color.clear, t);
                        }
                    }
                }, () =>
                {
                    // The line may have been destroyed during the fade.
                    if (!this)
                        return;

                    for (int i = 0; i < lineRenderers.Length; i++)
                    {
                        if (lineRenderers[i])
                        {
                            lineRenderers[i].startColor = prevStartColor[i];
                            lineRenderers[i].endColor = prevEndColor[i];
                        }
                    }
                            
                    // Lets re-enable our line collider we just turned off
                    if (polygonCollider)
                        polygonCollider.enabled = true;

                    Pooling.Recycle(this);
                    destroyIe = null;
                }));
            }
        }
    }

    /// <summary>
    /// Locks the position of the rigidbody to any anchor points we collide with
    /// </summary>
    private void OnTriggerStay2D(Collider2D collision)
    {
        CheckForAnchor(collision);
    }

    private void CheckForAnchor (Collider2D collision)
    {
        // Check if the collider is an anchor we can attach to
        if (Time.frameCount - lastUpdateFrame <= 2 && rigidbody.bodyType == RigidbodyType2D.Dynamic && collision.tag == "Anchor")
        {
            AnchorLine();
        }
    }

    private void AnchorLine ()
    {
        // Static pins the line in place; the transform is restored because physics may have moved
        // it slightly in the meantime.
        rigidbody.bodyType = RigidbodyType2D.Static;
        transform.position = initPos;
        transform.rotation = initRot;
    }

    Renderer[] renderers;
    bool isUi;
    public void SetUi (bool ui)
    {
        EdUtils.SetLayerRecursive(this.gameObject, LayerMask.NameToLayer(ui ? "UI" : "Default"));

        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].sortingLayerName = ui ? "UI" : "Default";
            // A fixed order of 20 keeps all parts of the line above other sorting at the same
            // layer.
            renderers[i].sortingOrder = 20;
        }
        
        isUi = ui;
    }

    public override void OnRecycle()
    {
        // Remove decals when line is undone
        RemoveDecals();

        base.OnRecycle();

        // We need to check for buttons on a line undo, since that line could've just held down a button
        if (Game.Inst.CurrentLevelSegment)
            Game.Inst.CurrentLevelSegment.CheckForButtonReleases();
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawSphere(rigidbody.worldCenterOfMass, 0.05f);

        Gizmos.color = Color.cyan;
        foreach (var line in lineRenderers)
            for (int i = 0; i < line.positionCount; i++)
                Gizmos.DrawSphere(transform.TransformPoint(line.GetPosition(i)), 0.005f);
    }
}
