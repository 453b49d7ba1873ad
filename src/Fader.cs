using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A full-screen overlay that is active only while it fades or darkens.
/// </summary>
public class Fader : MonoBehaviour
{
    public static Fader Inst { get; private set; }

    public Image image;
    public float darkenAlpha = 0.6f;

    void Awake()
    {
        Inst = this;
        gameObject.SetActive(false);
    }

    void SetAlpha(float alpha)
    {
        Color color = image.color;
        color.a = alpha;
        image.color = color;
    }

    /// <summary>
    /// Darkens over half the time, calls atDark, clears over the other half, calls atEnd and hides.
    /// </summary>
    public void StartFade(float time, Action atDark, Action atEnd)
    {
        gameObject.SetActive(true);
        StopAllCoroutines();

        StartCoroutine(EdUtils.TimerLoop(time / 2, SetAlpha, () => {
            atDark?.Invoke();
            StartCoroutine(EdUtils.TimerLoop(time / 2, t => SetAlpha(1 - t), () => {
                atEnd?.Invoke();
                gameObject.SetActive(false);
            }));
        }));
    }

    public void Darken(bool darken)
    {
        if (darken)
        {
            gameObject.SetActive(true);
            SetAlpha(darkenAlpha);
        }
        else
        {
            SetAlpha(0);
            gameObject.SetActive(false);
        }
    }
}
