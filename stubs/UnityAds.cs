// Stand-in for the game's video ad wrapper: always ready, and every video counts as watched to the end.
using UnityEngine;

public static class UnityAds
{
	public static bool IsReady() {
		return true;
	}

	public static void Show(System.Action<bool> callback) {
		Engine.Report("ad", "video shown, watched");
		if (callback != null) callback(true);
	}
}
