/*
 * Runs the stage scene from a text console. It takes the data folder and seed from the arguments
 * and builds and starts the scene through StageScene.Start. It then reads one command per line
 * from standard input and turns each into Engine calls, until "quit" or the end of input. The
 * click, resume, bare gui and tap commands call Engine.Step after acting. "screen" prints the
 * stage, loop, HP, money and time, then each active text, item and dialog.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays the stage scene as the Unity player would, reading the player's input from standard input, one
/// command a line: wait SECONDS | tap X Y | click NAME [N] | gui [LABEL] | pause | resume | screen | quit.
/// Options: --data DIR (saved data; default a folder under the temp dir), --seed N.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		string dataPath = Path.Combine(Path.GetTempPath(), "stage-save");
		int seed = Environment.TickCount;
		// A flag given as the last argument has no value and is ignored. A non-numeric seed makes
		// int.Parse throw before the scene is built. Without --seed the tick count is used, so
		// runs differ.
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "--data" && i + 1 < args.Length) dataPath = args[++i];
			if (args[i] == "--seed" && i + 1 < args.Length) seed = int.Parse(args[++i]);
		}
		Console.WriteLine("data: " + dataPath);
		StageScene.Start(dataPath, seed);
		Engine.Step();

		string line;
		while ((line = Console.ReadLine()) != null) {
			// Splitting at the first space only keeps the rest whole: "click Tab2 3" gives command
			// "click" and rest "Tab2 3". The click case then splits that again into name "Tab2"
			// and count 3.
			string[] words = line.Trim().Split(' ', 2);
			string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
			switch (words[0]) {
			case "":
				break;
			case "wait":
				// The invariant culture reads "." as the decimal point on any machine locale, so
				// "wait 0.5" parses the same everywhere.
				Engine.Wait(float.Parse(rest, CultureInfo.InvariantCulture));
				break;
			case "tap":
				string[] xy = rest.Split(' ');
				Tap(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
				break;
			case "click":
				string[] nameN = rest.Split(' ');
				if (!Engine.Click(nameN[0], nameN.Length > 1 ? int.Parse(nameN[1]) : 1)) Console.WriteLine("no active button: " + rest);
				Engine.Step();
				break;
			case "gui":
				if (rest == string.Empty) {
					Engine.Step();
					Console.WriteLine("gui labels: " + string.Join(" | ", Engine.GuiLabels));
				} else if (!Engine.PressGui(rest)) {
					Console.WriteLine("no gui button: " + rest);
				}
				break;
			case "pause":
				Engine.Pause(true);
				break;
			case "resume":
				Engine.Pause(false);
				Engine.Step();
				break;
			case "screen":
				PrintScreen();
				break;
			case "quit":
				return 0;
			default:
				Console.WriteLine("unknown command: " + line);
				break;
			}
		}
		return 0;
	}

	/// <summary>A touch at screen pixels (origin bottom-left), held for one frame.</summary>
	public static void Tap(float x, float y)
	{
		Engine.SetPointer(new Vector3(x, y, 0f), true);
		Engine.Step();
		Engine.SetPointer(new Vector3(x, y, 0f), false);
	}

	private static void PrintScreen()
	{
		LevelManager level = UnityEngine.Object.FindObjectOfType<LevelManager>();
		StageManager stage = UnityEngine.Object.FindObjectOfType<StageManager>();
		Console.WriteLine("-- stage " + (level.getCurrentLevelStage() + 1) + " loop " + level.getLoopCount() + " state " + stage.state
			+ " | hp " + UnityEngine.Object.FindObjectOfType<HpManager>().GetCurrentHp() + " | money " + GameMoney.Get()
			+ " | time " + Engine.time.ToString("F1") + "s");
		foreach (GameObject go in Engine.Objects) {
			if (!go.activeInHierarchy) continue;
			Text text = go.GetComponent<Text>();
			if (text != null && text.text != string.Empty) Console.WriteLine("  text " + go.name + ": " + text.text.Replace("\n", " / "));
			Item item = go.GetComponent<Item>();
			if (item != null) {
				// Item positions are turned into rounded screen pixels, the same
				// bottom-left-origin frame that tap takes, so the X Y printed for an item can be
				// passed straight to tap.
				Vector3 p = Camera.main.WorldToScreenPoint(go.transform.position);
				Console.WriteLine("  item " + item.itemId + " at " + Mathf.RoundToInt(p.x) + " " + Mathf.RoundToInt(p.y));
			}
			if (go.GetComponent<SpecialDialog>() != null || go.name == "Dialog") Console.WriteLine("  dialog " + go.name);
		}
	}
}
