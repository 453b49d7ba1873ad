/*
 * Moves this object's local position and rotation between a start pose and that pose offset by
 * target and turned to targetRotation, shaping progress with travelCurve over travelTime. Init
 * places the object at initCurvePos and may start moving. Move and MoveBack both go through
 * Move(bool), which stops the previous run and then starts MovementCr as a coroutine owned by the
 * LevelSegment; each run resumes from currentPos. In DontCross mode a step that would sweep into a
 * collider tagged Drawn is skipped, and bump and loop sounds are handled. When a run finishes it
 * either restarts if loop is set, or clears IsMoving and fires the matching completion event.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class MovingObject : ResettableObject
{
    public enum InteractionWithLine
    {
        Push,
        DontCross
    }

    public InteractionWithLine interactionWithLine;
    public Vector3 target;
    public Vector3 targetRotation;
    public float travelTime;
    public AnimationCurve travelCurve;
    public float initCurvePos;
    public float currentPos;
    public bool loop = true;
    public bool startOnAwake = true;
    public string sfxLoop;
    public string sfxBump;
    public UnityEvent onCompleteMove;
    public UnityEvent onCompleteMoveBack;
    /// <summary>
    /// Start pose is copied from the transform whenever the inspector validates and is serialized,
    /// so play mode uses the pose set in the editor rather than wherever the object has since
    /// moved.
    /// </summary>
    [SerializeField, HideInInspector]
    Vector3 initPos;
    [SerializeField, HideInInspector]
    Quaternion initRot;

    // Private
    LevelSegment segment;
    Collider2D collider;
    /// <summary>
    /// Buffer for collider.Cast, so at most ten hits are reported per step.
    /// </summary>
    RaycastHit2D[] hits = new RaycastHit2D[10];
    IEnumerator movementIe;
    /// <summary>
    /// Set while a step is held back by a Drawn collider, so the bump sound plays once per blocked
    /// spell rather than on every step.
    /// </summary>
    bool blocked;
    bool audioPlaying;
    public bool IsMoving { get; private set; }
    public float LastMovedTime { get; private set; }

    void OnValidate()
    {
        initPos = transform.localPosition;
        initRot = transform.localRotation;
    }

    public override void Init(LevelSegment _segment)
    {
        // Stops a run left over from before a reset; this must happen before segment is
        // reassigned, while it still refers to the segment that started the run.
        if (movementIe != null)
        {
            segment.StopCoroutine(movementIe);
            movementIe = null;
        }

        segment = _segment;

        collider = GetComponent<Collider2D>();
        // Example: with a linear curve and initCurvePos 0.5, the object starts halfway to initPos
        // + target and is turned halfway.
        transform.localPosition = Vector3.Lerp(initPos, initPos + target, travelCurve.Evaluate(initCurvePos));
        transform.localRotation = Quaternion.Lerp(initRot, Quaternion.Euler(
                                                      targetRotation), travelCurve.Evaluate(initCurvePos));
        currentPos = initCurvePos;
        blocked = false;

        if (startOnAwake)
        {
            Move();
        }
    }

    public void Move()
    {
        Move(false);
    }

    public void MoveBack()
    {
        Move(true);
    }

    public void Move(bool _backwards)
    {
        if (movementIe != null)
        {
            segment.StopCoroutine(movementIe);
            movementIe = null;
        }

        // Run on the segment so it is not tied to this object's own coroutine list; it is stopped
        // there too, as StopCoroutine only stops coroutines started by the same object.
        segment.StartCoroutine(movementIe = MovementCr(currentPos, _backwards));
    }

    IEnumerator MovementCr(float _initCurvePos, bool _backWards)
    {
        IsMoving = true;
        float lastT = 0f;
        // The last arguments pass the direction flag, a false flag and the start position; the
        // first callback handles each step and the second runs when the timer ends.
        return EdUtils.TimerLoopWithUpdateCondition(travelTime, t =>
        {
            lastT = t;

            // currentPos stores the curve input, which Move feeds back as the next start time.
            Vector3 localPos = Vector3.Lerp(initPos, initPos + target, travelCurve.Evaluate(currentPos = t));
            Quaternion localRot = Quaternion.Lerp(initRot, Quaternion.Euler(targetRotation),
                                                  travelCurve.Evaluate(t));

            // Casts the collider along the move this step would make. If any hit is tagged Drawn,
            // the transform is left unchanged and the step returns false, although currentPos
            // already holds t.
            if (interactionWithLine == InteractionWithLine.DontCross)
            {
                Vector3 dir = localPos - transform.localPosition;
                int numHits = collider.Cast(dir.normalized, hits, dir.magnitude);
                for (int i = 0; i < numHits; i++)
                {
                    if (hits[i].collider.tag == "Drawn")
                    {
                        if (!string.IsNullOrEmpty(sfxLoop) && audioPlaying)
                        {
                            AudioController.Stop(sfxLoop);
                            audioPlaying = false;
                        }
                        if (!blocked && !string.IsNullOrEmpty(sfxBump))
                        {
                            AudioController.Play(sfxBump);
                        }
                        blocked = true;
                        return false;
                    }
                }
            }

            blocked = false;
            transform.localPosition = localPos;
            transform.localRotation = localRot;

            if (!string.IsNullOrEmpty(sfxLoop) && !audioPlaying)
            {
                AudioController.Play(sfxLoop);
                audioPlaying = true;
            }

            return true;
        }, () =>
        {
            // Looping restarts in the same direction: from 0 when the last step reached 1,
            // otherwise from the last step's t. IsMoving stays true and no completion event fires.
            if (loop)
            {
                segment.StartCoroutine(movementIe = MovementCr(lastT >= 1f ? 0f : lastT, _backWards));
                return;
            }

            IsMoving = false;
            // Stamped so callers can wait after a move ends; PhysicsButton waits 0.5 seconds.
            LastMovedTime = Time.time;
            if (!string.IsNullOrEmpty(sfxLoop) && audioPlaying)
            {
                AudioController.Stop(sfxLoop);
                audioPlaying = false;
            }
            if (_backWards)
            {
                onCompleteMoveBack?.Invoke();
            }
            else
            {
                onCompleteMove?.Invoke();
            }
        }, _backWards, false, _initCurvePos);
    }

    /// <summary>
    /// The movement coroutine runs on the segment and keeps going after this object is disabled, so
    /// only the loop sound is stopped here.
    /// </summary>
    void OnDisable()
    {
        if (!string.IsNullOrEmpty(sfxLoop) && audioPlaying)
        {
            AudioController.Stop(sfxLoop);
            audioPlaying = false;
        }
    }

    /// <summary>
    /// Green marks the start point for initCurvePos and red marks the end; both are measured from
    /// the current world position.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        if (travelCurve != null)
        {
            Gizmos.DrawSphere(Vector3.Lerp(transform.position, transform.position + target, travelCurve.Evaluate(
                                               initCurvePos)), 0.05f);
        }
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(transform.position + target, 0.05f);
    }
}
