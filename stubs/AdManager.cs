// Stand-in for the game's ad component (banner and interstitial ads): records what is asked of it.
using UnityEngine;

public class AdManager : MonoBehaviour
{
	public bool isBannerShowing;

	public void ShowBanner() {
		this.isBannerShowing = true;
		Engine.Report("ad", "banner shown");
	}

	public void HideBanner() {
		this.isBannerShowing = false;
		Engine.Report("ad", "banner hidden");
	}

	public void ShowInterstitial() {
		Engine.Report("ad", "interstitial shown");
	}

	public void OnResumed() {
		Engine.Report("ad", "resumed");
	}
}
