using UnityEngine;

/// <summary>
/// Waits on effect animations.
/// </summary>
public static class AnimationExtensions {

	public static bool IsAnimationEnd(this Animation animation)
	{
		return !animation.isPlaying;
	}

	/// <summary>
	/// The animation has played through its length once, so the next one may start.
	/// </summary>
	public static bool IsCanPlayNextAnimaiton(this Animation animation)
	{
		return animation.time >= animation.length;
	}
}
