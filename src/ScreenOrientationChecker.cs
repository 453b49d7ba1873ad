/*
 * Raises a static event with the current orientation whenever this object's RectTransform changes
 * size, so listeners such as the cross-promo view can relayout.
 */
using UnityEngine;
using System;

public class ScreenOrientationChecker : MonoBehaviour
{
    public static event Action<ScreenOrientation> OnScreenRotated;

    private void Awake()
    {
        Debug.Log("Awake");
    }

    void OnRectTransformDimensionsChange()
    {
        var orientation = GetScreenOrientation();
        Debug.Log("Current orientation: " + orientation);

        if (OnScreenRotated != null)
        {
            OnScreenRotated(orientation);
        }
    }

    ScreenOrientation GetScreenOrientation()
    {
        // Editor will return orientation as landscape left every time
		if (Application.isEditor)
		{
			// In the editor the orientation comes from the aspect ratio; a square screen counts as
			// Portrait.
			if (Screen.width <= Screen.height)
			{
				return ScreenOrientation.Portrait;
			}
			else
			{
				return ScreenOrientation.LandscapeLeft;
			}
		}

		return Screen.orientation;
    }
}
