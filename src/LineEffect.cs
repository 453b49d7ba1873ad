/*
 * Pooled effect that moves itself and its renderers to the "UI" or "Default" layer and sorting
 * layer, depending on whether drawing preview mode is active.
 */
using DWTD4;
using UnityEngine;

public class LineEffect : PooledObject {
	/// <summary>
	/// Serialized and filled in the editor by OnValidate, so Init does not search children at
	/// runtime.
	/// </summary>
	[SerializeField, HideInInspector] UnityEngine.Renderer[] renderers;
	private bool isUi;

	private void OnValidate() {
		renderers = GetComponentsInChildren<UnityEngine.Renderer>();
	}

	public virtual void Init() {
		// isUi holds the mode applied last time, so the recursive layer change runs only when
		// preview mode flips.
		if (isUi != DrawingManager.InPreviewMode) {
			gameObject.SetLayerRecursive(LayerMask.NameToLayer(DrawingManager.InPreviewMode ? "UI" : "Default"));
			for (int i = 0; i < renderers.Length; i++) {
				renderers[i].sortingLayerName = (DrawingManager.InPreviewMode ? "UI" : "Default");
				renderers[i].sortingOrder = 20;
			}
			isUi = DrawingManager.InPreviewMode;
		}
	}
}
