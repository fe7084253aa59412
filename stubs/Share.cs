// Stand-in for the game's SNS share plug-in (LINE, Twitter): records what is shared; Twitter reports it done.
using UnityEngine;

public static class Share
{
	public static void Line(string text) {
		Engine.Report("share", "line " + text);
	}

	public static void LineImage(string text, string imagePath) {
		Engine.Report("share", "line image " + imagePath + " " + text);
	}

	public static void Twitter(string text, System.Action<bool> callback) {
		Engine.Report("share", "twitter " + text);
		if (callback != null) callback(true);
	}

	public static void TwitterWithImage(string text, string imagePath) {
		Engine.Report("share", "twitter image " + (imagePath ?? "(none)") + " " + text);
	}
}
