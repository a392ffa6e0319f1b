// Stands in for Kernys.Bson (SimpleBSON): BSON documents read through the MongoDB.Bson package.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace Kernys.Bson
{
	public class BSONValue
	{
		internal static readonly BSONValue None = new BSONValue(null, true);
		readonly object m_Value;
		readonly bool m_None;

		internal BSONValue(object value, bool none = false) { m_Value = value; m_None = none; }

		public virtual BSONValue this[string key] { get { return None; } }
		public virtual BSONValue this[int index] { get { return None; } }

		// A key that is not there reads as "none": no value, string null, numbers 0.
		public bool isNone { get { return m_None; } }
		public string stringValue { get { return m_Value == null ? null : Convert.ToString(m_Value, CultureInfo.InvariantCulture); } }
		public int int32Value { get { return m_Value is double ? (int)(double)m_Value : Convert.ToInt32(m_Value ?? 0, CultureInfo.InvariantCulture); } }
		public double doubleValue { get { return Convert.ToDouble(m_Value ?? 0, CultureInfo.InvariantCulture); } }
	}

	public class BSONObject : BSONValue
	{
		readonly Dictionary<string, BSONValue> m_Fields = new Dictionary<string, BSONValue>();

		internal BSONObject(BsonDocument doc) : base(null)
		{
			foreach (BsonElement e in doc) m_Fields[e.Name] = SimpleBSON.Wrap(e.Value);
		}

		public override BSONValue this[string key]
		{
			get { BSONValue v; return m_Fields.TryGetValue(key, out v) ? v : None; }
		}
		public int Count { get { return m_Fields.Count; } }
		public ICollection<string> Keys { get { return m_Fields.Keys; } }
		public bool ContainsKey(string key) { return m_Fields.ContainsKey(key); }
	}

	public class BSONArray : BSONValue, IEnumerable
	{
		readonly List<BSONValue> m_Items = new List<BSONValue>();

		internal BSONArray(BsonArray array) : base(null)
		{
			foreach (BsonValue v in array) m_Items.Add(SimpleBSON.Wrap(v));
		}

		public override BSONValue this[int index] { get { return m_Items[index]; } }
		public int Count { get { return m_Items.Count; } }
		public IEnumerator GetEnumerator() { return m_Items.GetEnumerator(); }
	}

	public static class SimpleBSON
	{
		public static BSONObject Load(byte[] buf)
		{
			return new BSONObject(BsonSerializer.Deserialize<BsonDocument>(buf));
		}

		internal static BSONValue Wrap(BsonValue v)
		{
			if (v.IsBsonDocument) return new BSONObject(v.AsBsonDocument);
			if (v.IsBsonArray) return new BSONArray(v.AsBsonArray);
			return new BSONValue(BsonTypeMapper.MapToDotNetValue(v));
		}
	}
}
