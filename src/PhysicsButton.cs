/*
 * Turns collisions into a press-and-release button that drives a MovingObject. A hit from a body
 * with a tag in effectedTags and any contact impulse of at least minImpactForce plays a press
 * sound, fires onPush and moves the button forward. While pushed is set, further presses are
 * ignored. Each collision exit queues a release check that waits until the movement is idle, then
 * fires onRelease and moves back only if no tagged collider still touches.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PhysicsButton : ResettableObject
{
    private const float MinTimeSinceLastMovement = 0.5f;

    public List<string> effectedTags = new List<string>() {"Player", "Drawn"};
    public MovingObject buttonMovement;
    public float minImpactForce;
    public UnityEvent onPush;
    public UnityEvent onRelease;
    bool pushed;

    // Contact checking
    Collider2D collider;
    Collider2D[] contacts = new Collider2D[100];
    IEnumerator releaseCheckIe;

    /// <summary>
    /// Example: for a move that ended at time 10, the check passes at 10.6 but not at 10.4.
    /// </summary>
    bool ReadyToMove => !buttonMovement.IsMoving && Time.time - buttonMovement.LastMovedTime > MinTimeSinceLastMovement;

    void Awake()
    {
        collider = GetComponent<Collider2D>();
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (!pushed && effectedTags.Contains(collision.rigidbody.tag))
        {
            for (var i = 0; i < collision.contacts.Length; i++)
            {
                if (collision.contacts[i].normalImpulse >= minImpactForce)
                {
                    AudioController.Play("Train_ButtonPress");
                    onPush?.Invoke();
                    buttonMovement.Move();
                    pushed = true;
                    break;
                }
            }
        }
    }

    void OnCollisionExit2D(Collision2D collision)
    {
        CheckForRelease();
    }

    public void CheckForRelease()
    {
        if (!pushed)
            return;

        if (releaseCheckIe != null)
        {
            StopCoroutine(releaseCheckIe);
            releaseCheckIe = null;
        }

        // Unity cannot start a coroutine on an inactive object, so the check is dropped here; the
        // stop above still cancels any pending check.
        if (!isActiveAndEnabled)
            return;

        StartCoroutine(releaseCheckIe = EdUtils.WaitForCondition(() => ReadyToMove, () =>
        {
            collider.GetContacts(contacts);
            // Scans the filled contacts up to the first empty slot; any enabled, tagged collider
            // that is still touching keeps the button pressed.
            for (int i = 0; i < contacts.Length; i++)
            {
                if (!contacts[i])
                    break;

                if (contacts[i].isActiveAndEnabled && effectedTags.Contains(contacts[i].tag) && collider.IsTouching(contacts[i]))
                {
                    return;
                }
            }

            onRelease?.Invoke();
            buttonMovement.MoveBack();
            pushed = false;
        }));
    }

    public override void Init(LevelSegment _segment)
    {
        pushed = false;
    }
}
