using UnityEngine;

/// <summary>
/// The game is laid out for 640x1136. The camera keeps that aspect on any screen, with bars on
/// the sides of a wider screen and above and below a taller one.
/// </summary>
public class AspectCamera : MonoBehaviour {

	private const float BASE_WIDTH = 640f;
	private const float BASE_HEIGHT = 1136f;

	/// <summary>
	/// The viewport rect (0-1) of the 640:1136 area centred on the screen. 640x1136 gives (0,0,1,1);
	/// 1136x1136 gives x about 0.22, width about 0.56.
	/// </summary>
	public Rect GetCameraRect() {
		float targetAspect = BASE_WIDTH / BASE_HEIGHT;
		float screenAspect = (float)Screen.width / (float)Screen.height;

		if (screenAspect > targetAspect) {
			// 横長：左右に帯
			float width = targetAspect / screenAspect;
			return new Rect((1f - width) / 2f, 0f, width, 1f);
		} else {
			// 縦長：上下に帯
			float height = screenAspect / targetAspect;
			return new Rect(0f, (1f - height) / 2f, 1f, height);
		}
	}
}
