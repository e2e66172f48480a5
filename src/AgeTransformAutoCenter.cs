using UnityEngine;

/// <summary>
/// Offsets only, from the current size, so margins never enter the calculation.
/// </summary>
public class AgeTransformAutoCenter : MonoBehaviour {
	// overly specific and simple, only centers on x and y axis without considering the margins (good enough for my use case)

	AgeTransform tfm;

	void Awake() {
		tfm = GetComponent<AgeTransform>();
	}

	/// <summary>
	/// Runs every frame because auto-resize can change the size at any time; a width of 200 gives
	/// an offset of -100.
	/// </summary>
	void Update() {
		if (tfm.AutoResizeWidth) {
			tfm.PixelOffsetLeft = -tfm.Width * 0.5f;
		}
		if (tfm.AutoResizeHeight) {
			tfm.PixelOffsetTop = -tfm.Height * 0.5f;
		}
	}
}
