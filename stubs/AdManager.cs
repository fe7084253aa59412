// Stand-in for the game's ad component (banner and interstitial ads): records what is asked of it.
using UnityEngine;

public class AdManager : MonoBehaviour
{
	public void ShowBanner() {
		Engine.Report("ad", "banner shown");
	}

	public void HideBanner() {
		Engine.Report("ad", "banner hidden");
	}

	public void ShowInterstitial() {
		Engine.Report("ad", "interstitial shown");
	}

	public void OnResumed() {
		Engine.Report("ad", "resumed");
	}
}
