using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Numbers for display. Below 10000 the whole number; from 10000 the top two Japanese four-digit
/// units, e.g. 123456789 -> 1億2345万, 100000001 -> 1億 (a zero lower unit is left out).
/// Fractions are cut off.
/// </summary>
public static class NumStringConverter {

	private static readonly string[] UNIT_NAMES = { "", "万", "億", "兆", "京", "垓", "𥝱", "穣" };

	public static string NumConvertToDispString(decimal num)
	{
		string sign = (num <= -1) ? "-" : "";
		decimal value = decimal.Truncate(System.Math.Abs(num));
		if (value < 10000) {
			return sign + value.ToString("0", CultureInfo.InvariantCulture);
		}

		// 4桁ずつ下から分ける
		List<int> unitNums = new List<int>();
		while (value > 0) {
			unitNums.Add((int)(value % 10000));
			value = decimal.Truncate(value / 10000);
		}

		int top = unitNums.Count - 1;
		string text = sign + unitNums[top].ToString() + UNIT_NAMES[top];
		if (unitNums[top - 1] > 0) {
			text += unitNums[top - 1].ToString() + UNIT_NAMES[top - 1];
		}
		return text;
	}

	/// <summary>
	/// ゾロ目: the integer part has two or more digits, all the same (11, 777, 5555).
	/// </summary>
	public static bool IsZorome(decimal num)
	{
		string digits = GetIntDigits(num);
		if (digits.Length < 2) {
			return false;
		}
		foreach (char c in digits) {
			if (c != digits[0]) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The digit sum of the integer part equals sum, e.g. 1234 for 10.
	/// </summary>
	public static bool IsNumSumEqual(decimal num, int sum)
	{
		int digitSum = 0;
		foreach (char c in GetIntDigits(num)) {
			digitSum += c - '0';
		}
		return digitSum == sum;
	}

	private static string GetIntDigits(decimal num)
	{
		return decimal.Truncate(System.Math.Abs(num)).ToString("0", CultureInfo.InvariantCulture);
	}
}
