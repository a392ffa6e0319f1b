// Stand-in for NGUI's Localization: texts by key in the current language, read from Resources/Localization.txt (CSV: "KEY,English,..." then one row per key); the chosen language is kept in PlayerPrefs "Language".
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
	static bool mLoaded;
	static string[] mLanguages = new string[0];
	static Dictionary<string, string[]> mTexts = new Dictionary<string, string[]>();

	public static string[] knownLanguages { get { Load(); return mLanguages; } }

	// The stored language when the table has it, else the first column (English).
	public static string language
	{
		get
		{
			Load();
			string lang = PlayerPrefs.GetString("Language", "");
			return System.Array.IndexOf(mLanguages, lang) >= 0 || mLanguages.Length == 0 ? lang : mLanguages[0];
		}
		set
		{
			Load();
			if (System.Array.IndexOf(mLanguages, value) >= 0) PlayerPrefs.SetString("Language", value);
		}
	}

	// The current language's text for key; the key itself when the table lacks it.
	public static string Get(string key)
	{
		if (key == null) return null;
		Load();
		string[] texts;
		if (!mTexts.TryGetValue(key, out texts)) return key;
		int i = System.Array.IndexOf(mLanguages, language);
		return i >= 0 && i < texts.Length ? texts[i] : key;
	}

	static void Load()
	{
		if (mLoaded) return;
		TextAsset asset = Resources.Load("Localization", typeof(TextAsset)) as TextAsset;
		if (asset == null || string.IsNullOrEmpty(asset.text)) return;
		mLoaded = true;
		List<List<string>> rows = ReadCsv(asset.text.TrimStart('\uFEFF'));
		mLanguages = rows[0].GetRange(1, rows[0].Count - 1).ToArray();
		for (int r = 1; r < rows.Count; r++)
			if (rows[r][0].Length > 0)
				mTexts[rows[r][0]] = rows[r].GetRange(1, rows[r].Count - 1).ToArray();
	}

	// Splits CSV text into rows of fields; quoted fields may hold commas, line breaks and "" for a quote;
	// a literal \n in a field becomes a line break, as in NGUI.
	static List<List<string>> ReadCsv(string text)
	{
		List<List<string>> rows = new List<List<string>>();
		List<string> row = new List<string>();
		StringBuilder field = new StringBuilder();
		bool quoted = false;
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (quoted)
			{
				if (c != '"') field.Append(c);
				else if (i + 1 < text.Length && text[i + 1] == '"') field.Append(text[++i]);
				else quoted = false;
			}
			else if (c == '"' && field.Length == 0) quoted = true;
			else if (c == ',') row.Add(Take(field));
			else if (c == '\r' || c == '\n')
			{
				if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
				row.Add(Take(field));
				rows.Add(row);
				row = new List<string>();
			}
			else field.Append(c);
		}
		if (field.Length > 0 || row.Count > 0) { row.Add(Take(field)); rows.Add(row); }
		return rows;
	}

	static string Take(StringBuilder field)
	{
		string s = field.ToString().Replace("\\n", "\n");
		field.Length = 0;
		return s;
	}
}
