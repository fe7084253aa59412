// Stand-in for the Google Analytics plug-in: a scene component whose screen titles are recorded.
using UnityEngine;

public class GoogleAnalytics : MonoBehaviour
{
	// Null unless one is in the scene; false as a bool once that one is destroyed.
	public static GoogleAnalytics instance;

	void Awake() {
		instance = this;
	}

	public void SendScreenTitle(string title) {
		Engine.Report("analytics", title);
	}
}
