// Stand-in for NGUI's NGUIText: the markup stripping the game uses.
using System;
using System.Text;

public static class NGUIText
{
	static readonly string[] mTags = { "-", "b", "/b", "i", "/i", "u", "/u", "s", "/s", "sub", "/sub", "sup", "/sup", "c", "/c", "/url" };

	// Removes NGUI markup: [rrggbb] and [rrggbbaa] colours, [-], [b] [i] [u] [s] [sub] [sup] [c] and their
	// closing tags, [url=...] and [/url]. Other bracketed text stays.
	public static string StripSymbols(string text)
	{
		if (text == null) return null;
		StringBuilder sb = new StringBuilder(text.Length);
		for (int i = 0; i < text.Length; )
		{
			int n = text[i] == '[' ? SymbolLength(text, i) : 0;
			if (n > 0) i += n;
			else sb.Append(text[i++]);
		}
		return sb.ToString();
	}

	static int SymbolLength(string text, int start)
	{
		int close = text.IndexOf(']', start);
		if (close < 0) return 0;
		string s = text.Substring(start + 1, close - start - 1);
		bool symbol = Array.IndexOf(mTags, s) >= 0 || s.StartsWith("url=");
		if (!symbol && (s.Length == 6 || s.Length == 8))
		{
			symbol = true;
			foreach (char c in s) if (!Uri.IsHexDigit(c)) symbol = false;
		}
		return symbol ? close - start + 1 : 0;
	}
}
