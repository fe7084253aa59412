// Stand-in for the game's audio plug-in: records the BGM and sound effects asked for.
using System.Globalization;
using UnityEngine;

public class AudioManager
{
	private static AudioManager instance;
	public static AudioManager Instance {
		get {
			if (instance == null) instance = new AudioManager();
			return instance;
		}
	}

	// BGM now playing (null when stopped).
	public string currentBgm;

	public void PlaySe(string seName, float volume = 1f) {
		Engine.Report("audio", "se " + seName + " volume " + volume.ToString(CultureInfo.InvariantCulture));
	}

	public void LoadBgm(string bgmName) {
		Engine.Report("audio", "load bgm " + bgmName);
	}

	public void PlayBgm(string bgmName) {
		this.currentBgm = bgmName;
		Engine.Report("audio", "play bgm " + bgmName);
	}

	public void PlayBgmCrossFade(string bgmName) {
		this.currentBgm = bgmName;
		Engine.Report("audio", "cross-fade bgm " + bgmName);
	}

	public void StopBgm() {
		Engine.Report("audio", "stop bgm " + (this.currentBgm ?? "(none)"));
		this.currentBgm = null;
	}

	public void StopBgmImmediately() {
		Engine.Report("audio", "stop bgm immediately " + (this.currentBgm ?? "(none)"));
		this.currentBgm = null;
	}
}
