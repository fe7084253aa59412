using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

/// <summary>
/// Loads a master CSV from Resources: the first line holds the property names, then one row a line.
/// Cells are split on ',' (the data never holds one); an empty cell gives 0 or string.Empty.
/// </summary>
public class MasterTableBase<T> where T : MasterBase, new() {

	public List<T> All { get; private set; }

	protected void Load(string filePath)
	{
		this.All = new List<T>();

		TextAsset textAsset = Resources.Load<TextAsset>(filePath);
		string[] lines = textAsset.text.TrimStart('\uFEFF').Replace("\r", "").Split('\n');
		string[] keys = lines[0].Split(',');
		PropertyInfo[] properties = new PropertyInfo[keys.Length];
		for (int i = 0; i < keys.Length; i++) {
			properties[i] = typeof(T).GetProperty(keys[i].Trim());
		}

		for (int row = 1; row < lines.Length; row++) {
			if (lines[row].Trim() == string.Empty) {
				continue;
			}

			string[] cells = lines[row].Split(',');
			T data = new T();
			for (int i = 0; i < properties.Length; i++) {
				// 知らない列は読み飛ばす
				if (properties[i] == null) {
					continue;
				}
				string cell = (i < cells.Length) ? cells[i].Trim() : string.Empty;
				properties[i].SetValue(data, ConvertCell(cell, properties[i].PropertyType));
			}
			this.All.Add(data);
		}
	}

	private static object ConvertCell(string cell, System.Type type)
	{
		if (type == typeof(int)) {
			return (cell == string.Empty) ? 0 : int.Parse(cell, CultureInfo.InvariantCulture);
		}
		if (type == typeof(decimal)) {
			return (cell == string.Empty) ? 0m : decimal.Parse(cell, NumberStyles.Float, CultureInfo.InvariantCulture);
		}
		return cell;
	}
}
