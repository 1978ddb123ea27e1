// Replacement for the SimpleJSON library: the JSON nodes the game scripts read and write; parsing by System.Text.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace SimpleJSON
{
	public static class JSON
	{
		// Invalid JSON throws a JsonException.
		public static JSONNode Parse(string text)
		{
			using (var doc = JsonDocument.Parse(text))
				return From(doc.RootElement);
		}

		static JSONNode From(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					var o = new JSONClass();
					foreach (var p in e.EnumerateObject()) o[p.Name] = From(p.Value);
					return o;
				case JsonValueKind.Array:
					var a = new JSONArray();
					foreach (var i in e.EnumerateArray()) a.Add(From(i));
					return a;
				case JsonValueKind.String: return new JSONData(e.GetString());
				case JsonValueKind.Number: return new JSONData(e.GetRawText(), JSONData.Number);
				case JsonValueKind.True:
				case JsonValueKind.False: return new JSONData(e.GetRawText(), JSONData.Bool);
				default: return new JSONData(null, JSONData.Null);
			}
		}
	}

	public class JSONNode
	{
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		public virtual JSONNode this[string key] { get { return new JSONLazy(this, key); } set { } }
		public virtual JSONNode this[int index] { get { return new JSONLazy(null, null); } }
		public virtual string Value { get { return ""; } set { } }
		public virtual int Count { get { return 0; } }
		public virtual IEnumerable<JSONNode> Childs { get { return Enumerable.Empty<JSONNode>(); } }
		public virtual JSONNode Remove(string key) { return null; }
		public JSONClass AsObject { get { return this as JSONClass; } }

		// A missing key or a JSON null equals null.
		internal virtual bool IsNull { get { return false; } }
		// Stores a number or bool (written unquoted by ToString).
		internal virtual void SetRaw(string text, int kind) { }

		public double AsDouble
		{
			get { double d; return double.TryParse(Value, NumberStyles.Float, Inv, out d) ? d : 0; }
			set { SetRaw(value.ToString("R", Inv), JSONData.Number); }
		}
		public float AsFloat { get { return (float)AsDouble; } set { AsDouble = value; } }
		public long AsLong
		{
			get { long l; return long.TryParse(Value, NumberStyles.Integer, Inv, out l) ? l : (long)AsDouble; }
			set { SetRaw(value.ToString(Inv), JSONData.Number); }
		}
		public int AsInt { get { return (int)AsLong; } set { AsLong = value; } }
		public bool AsBool
		{
			// Text that is neither true nor false is read as a number, so "yes" gives false here,
			// while SimpleJSON gives true for any non-empty text.
			get { bool b; return bool.TryParse(Value, out b) ? b : AsDouble != 0; }
			set { SetRaw(value ? "true" : "false", JSONData.Bool); }
		}

		public static implicit operator string(JSONNode n) { return n is null ? null : n.Value; }
		public static implicit operator JSONNode(string s) { return new JSONData(s); }

		public static bool operator ==(JSONNode a, object b)
		{
			if (b is null) return a is null || a.IsNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(JSONNode a, object b) { return !(a == b); }
		public override bool Equals(object obj) { return this == obj; }
		public override int GetHashCode() { return base.GetHashCode(); }

		internal static string Quote(string s)
		{
			var sb = new System.Text.StringBuilder("\"");
			foreach (char c in s)
			{
				if (c == '"' || c == '\\') sb.Append('\\').Append(c);
				else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
				else sb.Append(c);
			}
			return sb.Append('"').ToString();
		}
	}

	public class JSONClass : JSONNode
	{
		readonly OrderedDictionary<string, JSONNode> items = new OrderedDictionary<string, JSONNode>();

		public override JSONNode this[string key]
		{
			get { JSONNode n; return items.TryGetValue(key, out n) ? n : new JSONLazy(this, key); }
			set { items[key] = value ?? new JSONData(null, JSONData.Null); }
		}
		public override JSONNode this[int index]
		{
			get { return index >= 0 && index < items.Count ? items.GetAt(index).Value : new JSONLazy(null, null); }
		}
		public override int Count { get { return items.Count; } }
		public override IEnumerable<JSONNode> Childs { get { return items.Values.ToList(); } }
		public IEnumerable<string> Keys { get { return items.Keys.ToList(); } }
		public void Add(string key, JSONNode item) { this[key] = item; }
		public override JSONNode Remove(string key)
		{
			JSONNode n;
			return items.Remove(key, out n) ? n : null;
		}
		public override string ToString()
		{
			return "{" + string.Join(",", items.Select(p => Quote(p.Key) + ":" + p.Value.ToString())) + "}";
		}
	}

	public class JSONArray : JSONNode
	{
		readonly List<JSONNode> items = new List<JSONNode>();

		public override JSONNode this[int index]
		{
			get { return index >= 0 && index < items.Count ? items[index] : new JSONLazy(null, null); }
		}
		public override int Count { get { return items.Count; } }
		public override IEnumerable<JSONNode> Childs { get { return items.ToList(); } }
		public void Add(JSONNode item) { items.Add(item); }
		public override string ToString() { return "[" + string.Join(",", items.Select(i => i.ToString())) + "]"; }
	}

	public class JSONData : JSONNode
	{
		internal const int Text = 0, Number = 1, Bool = 2, Null = 3;
		string value;
		int kind;

		public JSONData(string value) : this(value, Text) { }
		internal JSONData(string value, int kind) { this.value = value; this.kind = kind; }

		public override string Value { get { return value ?? ""; } set { this.value = value; kind = Text; } }
		internal override bool IsNull { get { return kind == Null; } }
		internal override void SetRaw(string text, int kind) { value = text; this.kind = kind; }
		public override string ToString() { return kind == Null ? "null" : kind == Text ? Quote(Value) : value; }
	}

	// A missing key: equals null, reads empty, and joins its parent once a value is set on it.
	class JSONLazy : JSONNode
	{
		readonly JSONNode parent;
		readonly string key;

		public JSONLazy(JSONNode parent, string key) { this.parent = parent; this.key = key; }

		internal override bool IsNull { get { return true; } }
		public override string Value { get { return ""; } set { Attach(new JSONData(value)); } }
		internal override void SetRaw(string text, int kind) { Attach(new JSONData(text, kind)); }
		public override JSONNode this[string k]
		{
			get { return new JSONLazy(this, k); }
			set { var o = new JSONClass(); o[k] = value; Attach(o); }
		}
		void Attach(JSONNode node) { if (parent is object) parent[key] = node; }
		public override string ToString() { return "null"; }
	}
}
