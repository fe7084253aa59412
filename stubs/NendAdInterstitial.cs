// Stand-in for the nend ad plug-in's interstitial: records a dismiss.
using UnityEngine;

namespace NendUnityPlugin.AD
{
	public class NendAdInterstitial
	{
		private static NendAdInterstitial instance;
		public static NendAdInterstitial Instance {
			get {
				if (instance == null) instance = new NendAdInterstitial();
				return instance;
			}
		}

		public void Dismiss() {
			Engine.Report("ad", "nend interstitial dismissed");
		}
	}
}
