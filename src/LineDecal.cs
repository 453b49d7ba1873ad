/*
 * Line effect that, on each Init, also gives its sprite a random color from the gradient and a
 * random z rotation to each listed transform.
 */
using DWTD4;
using UnityEngine;

public class LineDecal : LineEffect {
	public SpriteRenderer spriteRenderer;
	public Gradient randomColorGradient;
	public Transform[] randomRotationTransforms;

	public override void Init() {
		base.Init();

		// Random.Range with float bounds can return either end, so the whole gradient from 0 to 1
		// is reachable.
		spriteRenderer.color = randomColorGradient.Evaluate(Random.Range(0f, 1f));
		for (int i = 0; i < randomRotationTransforms.Length; i++) {
			randomRotationTransforms[i].localRotation = Quaternion.Euler(0f, 0f, Random.Range(0f, 360f));
		}
	}
}
