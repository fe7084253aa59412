using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Texts by key from Resources Master/String (CSV: key,text). [p1], [p2]... are replaced by the
/// args, and the two characters \n become a line break. An unknown key gives the key itself.
/// </summary>
public class StringManager {

	private static readonly string FilePath = "Master/String";

	private static StringManager instance;
	public static StringManager Instance {
		get {
			if (instance == null) {
				instance = new StringManager();
				instance.Load();
			}
			return instance;
		}
	}

	private Dictionary<string, string> textDic = new Dictionary<string, string>();

	private void Load()
	{
		TextAsset textAsset = Resources.Load<TextAsset>(FilePath);
		string[] lines = textAsset.text.TrimStart('\uFEFF').Replace("\r", "").Split('\n');
		// 1行目は見出し
		for (int i = 1; i < lines.Length; i++) {
			int index = lines[i].IndexOf(',');
			if (index <= 0) {
				continue;
			}
			this.textDic[lines[i].Substring(0, index)] = lines[i].Substring(index + 1).Replace("\\n", "\n");
		}
	}

	public string Get(string key, params string[] args)
	{
		string text;
		if (!this.textDic.TryGetValue(key, out text)) {
			return key;
		}

		for (int i = 0; i < args.Length; i++) {
			text = text.Replace("[p" + (i + 1).ToString() + "]", args[i]);
		}
		return text;
	}
}
