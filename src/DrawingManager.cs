/*
 * Turns mouse input, read each frame through MainCam.Inst.cam, into presses, drags and releases. A
 * press either erases under the pointer or starts a stroke: outside preview, it first spawns an
 * unsimulated ball. Holding still past ballHoldTime grows that ball from Game.LeadLeft. Moving
 * first drops the ball and lays vertices every VertexSpacing, charging each to both Game.LeadLeft
 * and the line's LeadUsed. Release simulates a grown ball or finishes the line, and erasing
 * refunds the same amounts through Game.Inst.ResetLead. SpawnPencil must run before the first
 * press, because Press, Drag and Release move and fade PencilInstance.
 */
using System.Collections.Generic;
using DWTD4;
using UnityEngine;

/// <summary>
/// Turns the player's pointer into lines and balls, paid from the level's lead, and erases them.
/// </summary>
public class DrawingManager : MonoBehaviour
{
    /// <summary>
    /// Distance between vertices; DrawnLine.Length counts the same per vertex.
    /// </summary>
    const float VertexSpacing = 0.05f;

    /// <summary>
    /// Set in Awake, so the last instance to wake is the one other code reaches.
    /// </summary>
    public static DrawingManager Inst { get; private set; }
    public static bool CanDraw { get; set; } = true;
    /// <summary>
    /// While true, strokes make no ball, spend no lead, ignore undrawable areas and are written
    /// straight into the line's renderers.
    /// </summary>
    public static bool InPreviewMode { get; set; }

    [Header("Lines")]
    public DrawnLine defaultLinePrefab;
    public float lineWidth = 0.1f;
    public PhysicsMaterial2D material;
    public bool dynamicMass = true;
    public float massScale = 0.1f;
    public float gravityScale = 1f;
    public float massCenterPrecision = 10f;

    [Header("Balls")]
    public DrawnBall ballPrefab;
    public float ballHoldTime = 0.25f;
    public float ballGrowSpeed = 0.5f;
    public float ballMassMultiplier = 1f;

    [Header("Eraser FTUE")]
    public GameObject ftueEraserInstance;

    public List<DrawnLine> LineInstances { get; } = new List<DrawnLine>();
    public List<DrawnBall> BallInstances { get; } = new List<DrawnBall>();
    public Pencil PencilInstance { get; private set; }
    public bool LockedPosition { get; set; }
    public bool Erasing { get; set; }

    /// <summary>
    /// Vertices of the stroke in progress, cleared on each press and capped at DrawnLine.MaxVerts.
    /// </summary>
    PreallocList<Vector3> verts = new PreallocList<Vector3>(DrawnLine.MaxVerts);
    DrawnLine currentLine;
    DrawnBall currentBall;
    bool pressing;
    Vector3 pressPos;
    float pressTime;
    int linesDrawn;

    /// <summary>
    /// In preview the pencil picked in PNL_PencilSelect draws; otherwise the game's current pencil
    /// does.
    /// </summary>
    Pencil StrokePencil => InPreviewMode ? PNL_PencilSelect.Inst.SelectedPencil : Game.Inst.CurrentPencilPrefab;

    /// <summary>
    /// The pencil's own line, or the default one for pencils without.
    /// </summary>
    public DrawnLine LinePrefab(Pencil pencil) => pencil.linePrefab ? pencil.linePrefab : defaultLinePrefab;

    void Awake()
    {
        Inst = this;
        // Hidden at start; Scene must have assigned it, or this throws.
        ftueEraserInstance.SetActive(false);
    }

    public void SpawnPencil(Pencil prefab)
    {
        // A pencil previewed in the menu goes back to the pool as a game pencil.
        if (PencilInstance)
        {
            PencilInstance.SetUi(false);
            Pooling.Recycle(PencilInstance);
        }
        PencilInstance = Pooling.Spawn(prefab.gameObject) as Pencil;
        PencilInstance.Disable();
    }

    void Update()
    {
        Vector3 point = MainCam.Inst.cam.ScreenToWorldPoint(Input.mousePosition).SetZ(0);
        // The release check is separate from the press and drag checks, so a press and release in
        // the same frame both run. An erase never sets pressing, so it gets no drag or release.
        if (Input.GetMouseButtonDown(0))
            Press(point);
        else if (pressing && Input.GetMouseButton(0))
            Drag(point);
        if (pressing && Input.GetMouseButtonUp(0))
            Release();
    }

    bool OverUndrawable(Vector3 point)
    {
        // Each Undrawable needs a Collider2D; GetComponent returning null would throw on
        // OverlapPoint.
        if (InPreviewMode || !Game.Inst.CurrentLevelSegment)
            return false;
        foreach (Undrawable undrawable in Game.Inst.CurrentLevelSegment.undrawables)
        {
            Collider2D area = undrawable.GetComponent<Collider2D>();
            if (area.OverlapPoint(point))
                return true;
        }
        return false;
    }

    void Press(Vector3 point)
    {
        if (Erasing)
        {
            Erase(point);
            return;
        }

        pressing = true;
        pressPos = point;
        pressTime = Time.time;
        verts.Clear();
        // A press on an undrawable area still counts as pressing, but with no vertex, pencil or
        // ball; Drag adds the first vertex once the pointer leaves the area.
        if (OverUndrawable(point))
            return;
        verts.Add(point);

        PencilInstance.transform.position = point;
        PencilInstance.Enable();

        if (!InPreviewMode)
        {
            currentBall = Pooling.Spawn(ballPrefab.gameObject, null, point) as DrawnBall;
            currentBall.rigidbody.simulated = false;
            BallInstances.Add(currentBall);
        }
    }

    void Drag(Vector3 point)
    {
        PencilInstance.transform.position = point;

        if (currentBall)
        {
            // Example with ballHoldTime 0.25: a press at time 1.0 held within 0.05 units until
            // 1.25 or later starts growing. Once the radius is above 0, every later drag keeps
            // growing, however far the pointer moves.
            if (currentBall.Radius > 0 || ((point - pressPos).magnitude < VertexSpacing && Time.time - pressTime >= ballHoldTime))
            {
                GrowBall();
                return;
            }
            if ((point - pressPos).magnitude >= VertexSpacing)
            {
                // Moving before the ball grew makes this press a line.
                currentBall.Radius = 0;
                currentBall = null;
            }
        }

        if (verts.Count == 0)
        {
            if (!OverUndrawable(point))
                verts.Add(point);
            return;
        }

        float spent = 0;
        Vector3 last = verts.Last;
        // Example: last vertex at x 0 and pointer at x 0.12 adds vertices at 0.05 and 0.10 and
        // leaves 0.02 for later. With LeadLeft 0.08, the second step fails, because 0.08 - 0.05 is
        // below 0.049, so only 0.05 is spent. The 0.001 allows for float rounding.
        while ((point - last).magnitude >= VertexSpacing && verts.Count < DrawnLine.MaxVerts)
        {
            Vector3 next = last + (point - last).normalized * VertexSpacing;
            if (OverUndrawable(next) || (!InPreviewMode && Game.LeadLeft - spent < VertexSpacing - 0.001f))
                break;
            verts.Add(next);
            last = next;
            spent += VertexSpacing;
        }
        if (spent == 0)
            return;

        if (!currentLine)
        {
            // The line is spawned only once a first segment is laid, so a tap makes no line. Init
            // gets a running number that DestroyLines resets.
            currentLine = Pooling.Spawn(LinePrefab(StrokePencil).gameObject).As<DrawnLine>().Init(linesDrawn++);
            LineInstances.Add(currentLine);
        }

        if (InPreviewMode)
        {
            foreach (LineRenderer lineRenderer in currentLine.lineRenderers)
            {
                lineRenderer.positionCount = verts.Count;
                for (int i = 0; i < verts.Count; i++)
                    lineRenderer.SetPosition(i, verts[i]);
            }
        }
        else
        {
            Game.LeadLeft -= spent;
            currentLine.LeadUsed += spent;
        }
        currentLine.UpdateLine(verts);
        currentLine.UpdateDecals(verts, false);
    }

    void GrowBall()
    {
        // At ballGrowSpeed 0.5 and a 0.02 s frame, the ball gains 0.01 a frame until the lead runs
        // out.
        float weight = Mathf.Min(Game.LeadLeft, ballGrowSpeed * Time.deltaTime);
        if (weight <= 0)
            return;
        Game.LeadLeft -= weight;
        currentBall.Weight += weight;
    }

    void Release()
    {
        pressing = false;

        if (currentBall)
        {
            if (currentBall.Radius > 0)
            {
                currentBall.rigidbody.simulated = true;
                // Three frames after the ball becomes simulated, the level starts if its physics
                // is still off.
                StartCoroutine(EdUtils.DelayFrames(3, StartLevelIfIdle));
            }
            else
                currentBall.Radius = 0;
        }
        else if (currentLine && !InPreviewMode)
            currentLine.Finish();

        currentBall = null;
        currentLine = null;
        PencilInstance.FadeOut();
    }

    void StartLevelIfIdle()
    {
        if (Game.Inst.CurrentLevelSegment && !Game.Inst.CurrentLevelSegment.PhysicsEnabled)
            Game.Inst.StartLevel();
    }

    void Erase(Vector3 point)
    {
        DrawnLine line = LineInstances.Find(l => l.polygonCollider.OverlapPoint(point));
        // Lines are checked first, so a point over both a line and a ball erases the line.
        DrawnBall ball = line ? null : BallInstances.Find(b => b.collider.OverlapPoint(point));
        if (line)
        {
            LineInstances.Remove(line);
            Game.Inst.ResetLead(line.LeadUsed);
        }
        else if (ball)
        {
            BallInstances.Remove(ball);
            Game.Inst.ResetLead(ball.Weight);
        }
        else
            return;

        // The cast gives both branches of the conditional the common type PooledObject.
        Pooling.Recycle(line ? (PooledObject)line : ball);
        AudioController.Play("Line_Erase");
    }

    /// <summary>
    /// Ends a stroke in progress: discardStroke drops it, finishStroke finishes it as a release would
    /// (a segment change passes neither and leaves it as drawn), and the pencil fades out or hides at once.
    /// </summary>
    public void FinishDrawing(bool discardStroke, bool finishStroke, bool hidePencilImmediately)
    {
        if (currentBall && (discardStroke || currentBall.Radius <= 0))
            currentBall.Radius = 0;
        else if (currentBall && finishStroke)
            currentBall.rigidbody.simulated = true;

        if (currentLine && discardStroke)
        {
            LineInstances.Remove(currentLine);
            Pooling.Recycle(currentLine);
        }
        else if (currentLine && finishStroke)
            currentLine.Finish();

        currentBall = null;
        currentLine = null;
        pressing = false;

        if (PencilInstance && PencilInstance.gameObject.activeSelf)
            PencilInstance.FadeOut(null, hidePencilImmediately);
    }

    public void DestroyLines()
    {
        // Iterates over copies, then clears both lists and resets the line counter.
        foreach (DrawnLine line in LineInstances.ToArray())
            Pooling.Recycle(line);
        foreach (DrawnBall ball in BallInstances.ToArray())
            Pooling.Recycle(ball);
        LineInstances.Clear();
        BallInstances.Clear();
        linesDrawn = 0;
    }
}
