// Stands in for the JSONObject library for Unity (float build): a JSON value with its own parser and printer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

	public Type type = Type.NULL;
	public List<JSONObject> list = new List<JSONObject>();
	public List<string> keys = new List<string>();
	public string str;
	public float n;
	public bool b;

	public JSONObject() { }
	public JSONObject(Type t) { type = t; }

	// maxDepth < 0: no limit; deeper values become their raw text (storeExcessLevels) or null.
	// strict: malformed text throws FormatException; otherwise the whole value is null.
	public JSONObject(string text, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
	{
		Parser p = new Parser { s = text ?? "", maxDepth = maxDepth, storeExcess = storeExcessLevels };
		try
		{
			p.Value(this, 0);
			p.Space();
			if (p.i < p.s.Length) throw p.Error("trailing characters");
		}
		catch (FormatException)
		{
			if (strict) throw;
			Clear(Type.NULL);
		}
	}

	public static JSONObject arr { get { return new JSONObject(Type.ARRAY); } }
	public static JSONObject nullJO { get { return new JSONObject(); } }
	public static JSONObject Create(string text) { return new JSONObject(text); }

	public float f { get { return n; } set { n = value; } }
	public int Count { get { return list.Count; } }
	public bool IsNull { get { return type == Type.NULL; } }

	// A missing key (or a value that is not an object) gives null.
	public JSONObject this[string key]
	{
		get { int i = type == Type.OBJECT ? keys.IndexOf(key) : -1; return i < 0 ? null : list[i]; }
	}
	public JSONObject this[int index] { get { return list[index]; } }

	// True for a present, non-null value.
	public static implicit operator bool(JSONObject o) { return o != null && o.type != Type.NULL; }

	public bool HasField(string key) { return type == Type.OBJECT && keys.Contains(key); }

	// A null value becomes an object; an existing key gets the new value in its place.
	public void AddField(string key, JSONObject value)
	{
		if (type == Type.NULL) Clear(Type.OBJECT);
		if (type != Type.OBJECT) throw new InvalidOperationException("AddField on a JSON " + type);
		if (value == null) value = new JSONObject();
		// The library's AddField does not look the key up and appends a duplicate entry; only its
		// SetField replaces one, so here AddField and SetField behave alike.
		int i = keys.IndexOf(key);
		if (i >= 0) list[i] = value;
		else { keys.Add(key); list.Add(value); }
	}
	public void AddField(string key, string value) { AddField(key, Str(value)); }
	public void AddField(string key, int value) { AddField(key, Num(value)); }
	public void AddField(string key, bool value) { AddField(key, new JSONObject(Type.BOOL) { b = value }); }
	public void SetField(string key, int value) { AddField(key, Num(value)); }

	// A null value becomes an array.
	public void Add(JSONObject value)
	{
		if (type == Type.NULL) Clear(Type.ARRAY);
		if (type != Type.ARRAY) throw new InvalidOperationException("Add on a JSON " + type);
		list.Add(value ?? new JSONObject());
	}
	public void Add(int value) { Add(Num(value)); }

	public override string ToString()
	{
		StringBuilder sb = new StringBuilder();
		Print(sb);
		return sb.ToString();
	}

	void Print(StringBuilder sb)
	{
		switch (type)
		{
			case Type.STRING: Quote(sb, str); break;
			case Type.BOOL: sb.Append(b ? "true" : "false"); break;
			case Type.NUMBER:
				if (float.IsNaN(n) || float.IsInfinity(n)) sb.Append("null");
				else if (n == Math.Floor(n) && Math.Abs(n) < 1e15) sb.Append(((long)n).ToString(CultureInfo.InvariantCulture));
				else sb.Append(n.ToString("R", CultureInfo.InvariantCulture));
				break;
			case Type.OBJECT:
			case Type.ARRAY:
				sb.Append(type == Type.OBJECT ? '{' : '[');
				for (int i = 0; i < list.Count; i++)
				{
					if (i > 0) sb.Append(',');
					if (type == Type.OBJECT) { Quote(sb, keys[i]); sb.Append(':'); }
					list[i].Print(sb);
				}
				sb.Append(type == Type.OBJECT ? '}' : ']');
				break;
			default: sb.Append("null"); break;
		}
	}

	static void Quote(StringBuilder sb, string s)
	{
		sb.Append('"');
		foreach (char c in s)
		{
			switch (c)
			{
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				case '\b': sb.Append("\\b"); break;
				case '\f': sb.Append("\\f"); break;
				default:
					if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
					else sb.Append(c);
					break;
			}
		}
		sb.Append('"');
	}

	void Clear(Type t) { type = t; list.Clear(); keys.Clear(); str = null; n = 0; b = false; }
	static JSONObject Str(string s) { return s == null ? new JSONObject() : new JSONObject(Type.STRING) { str = s }; }
	static JSONObject Num(float v) { return new JSONObject(Type.NUMBER) { n = v }; }

	class Parser
	{
		public string s;
		public int i, maxDepth;
		public bool storeExcess;

		public FormatException Error(string what) { return new FormatException("JSON: " + what + " at " + i); }

		public void Space() { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

		char Next()
		{
			Space();
			if (i >= s.Length) throw Error("unexpected end");
			return s[i];
		}

		void Expect(char c)
		{
			if (Next() != c) throw Error("expected '" + c + "'");
			i++;
		}

		public void Value(JSONObject o, int depth)
		{
			char c = Next();
			int start = i;
			if (c == '{' || c == '[')
			{
				o.type = c == '{' ? Type.OBJECT : Type.ARRAY;
				i++;
				char end = c == '{' ? '}' : ']';
				if (Next() == end) { i++; }
				else
				{
					while (true)
					{
						if (c == '{') { Expect('"'); o.keys.Add(String()); Expect(':'); }
						JSONObject child = new JSONObject();
						Value(child, depth + 1);
						o.list.Add(child);
						char d = Next();
						i++;
						if (d == end) break;
						if (d != ',') { i--; throw Error("expected ',' or '" + end + "'"); }
					}
				}
			}
			else if (c == '"') { i++; o.type = Type.STRING; o.str = String(); }
			else if (Word("true")) { o.type = Type.BOOL; o.b = true; }
			else if (Word("false")) { o.type = Type.BOOL; }
			else if (Word("null")) { }
			else
			{
				while (i < s.Length && "+-.eE0123456789".IndexOf(s[i]) >= 0) i++;
				double d;
				if (!double.TryParse(s.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
				{
					i = start;
					throw Error("unexpected character");
				}
				o.type = Type.NUMBER;
				o.n = (float)d;
			}
			if (maxDepth >= 0 && depth > maxDepth)
			{
				string raw = s.Substring(start, i - start);
				o.Clear(Type.NULL);
				if (storeExcess) { o.type = Type.STRING; o.str = raw; }
			}
		}

		bool Word(string w)
		{
			if (string.CompareOrdinal(s, i, w, 0, w.Length) != 0) return false;
			i += w.Length;
			return true;
		}

		// Reads a string body; the opening quote is already consumed.
		string String()
		{
			StringBuilder sb = new StringBuilder();
			while (true)
			{
				if (i >= s.Length) throw Error("unterminated string");
				char c = s[i++];
				if (c == '"') return sb.ToString();
				if (c != '\\') { sb.Append(c); continue; }
				if (i >= s.Length) throw Error("unterminated string");
				char e = s[i++];
				switch (e)
				{
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'u':
						int code;
						if (i + 4 > s.Length || !int.TryParse(s.Substring(i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
							throw Error("bad \\u escape");
						sb.Append((char)code);
						i += 4;
						break;
					default: sb.Append(e); break;
				}
			}
		}
	}
}
