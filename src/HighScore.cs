using UnityEngine;
using System.Globalization;

/// <summary>
/// The largest single damage dealt so far (the "max_damage" item condition reads it).
/// </summary>
public static class HighScore {

	private const string SAVE_KEY = "highScore";

	public static decimal Get()
	{
		decimal score;
		if (!decimal.TryParse(PlayerPrefs.GetString(SAVE_KEY, "0"), NumberStyles.Number, CultureInfo.InvariantCulture, out score)) {
			return 0;
		}
		return score;
	}

	/// <summary>
	/// Called with each damage; keeps it only when it beats the record.
	/// </summary>
	public static void Save(decimal damage)
	{
		if (damage <= Get()) {
			return;
		}
		PlayerPrefs.SetString(SAVE_KEY, damage.ToString(CultureInfo.InvariantCulture));
		PlayerPrefs.Save();
	}

	public static void DebugReset()
	{
		PlayerPrefs.DeleteKey(SAVE_KEY);
		PlayerPrefs.Save();
	}
}
