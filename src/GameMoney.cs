using UnityEngine;
using System.Globalization;

/// <summary>
/// The player's money, kept in PlayerPrefs as a string because it outgrows int.
/// </summary>
public static class GameMoney {

	private const string SAVE_KEY = "gameMoney";

	public static decimal Get()
	{
		decimal money;
		if (!decimal.TryParse(PlayerPrefs.GetString(SAVE_KEY, "0"), NumberStyles.Number, CultureInfo.InvariantCulture, out money)) {
			return 0;
		}
		return money;
	}

	public static void Add(decimal money)
	{
		Save(Get() + money);
	}

	public static void Use(decimal money)
	{
		// 呼び出し側で所持金を確認済み。念のため0未満にはしない
		Save(System.Math.Max(0, Get() - money));
	}

	private static void Save(decimal money)
	{
		PlayerPrefs.SetString(SAVE_KEY, money.ToString(CultureInfo.InvariantCulture));
		PlayerPrefs.Save();
	}
}
