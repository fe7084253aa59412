using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test is a fresh run of the game: saved data in its own folder, the stage scene that example/ builds,
/// and the engine stepped as the player's time passes.
/// </summary>
public abstract class Play : IDisposable
{
	protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "stage-test-" + Guid.NewGuid().ToString("N"));

	protected Play()
	{
		Engine.Out = null;
		Define.DEBUG_MODE = false;
		Billing.answerPaid = false;
		Engine.Reset(dataPath, 1);
	}

	/// <summary>Saved data the run starts from, as an earlier session would have left it.</summary>
	protected void Saved(string key, object value)
	{
		if (value is int) PlayerPrefs.SetInt(key, (int)value); else PlayerPrefs.SetString(key, value.ToString());
		PlayerPrefs.Save();
	}

	/// <summary>Starts the stage scene; by default past the first-stage tutorial dialog and its intro.</summary>
	protected void Start(int seed = 1, bool skipTutorial = true)
	{
		if (skipTutorial) Saved("specialDialogResult_tutorial_fever", 2);
		StageScene.Start(dataPath, seed);
		Engine.Wait(3f);
	}

	protected static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

	protected static GameObject Named(string name) { return Engine.Objects.FirstOrDefault(go => go.name == name && go.activeInHierarchy); }

	protected static bool Reported(string line) { return Engine.Reports.Contains(line); }

	protected static void Click(string name)
	{
		Assert.True(Engine.Click(name), "no active button " + name);
		Engine.Step();
	}

	public void Dispose()
	{
		if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
	}
}
