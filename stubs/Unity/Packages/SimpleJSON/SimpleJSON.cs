// Stand-in for the SimpleJSON library (Unity package, not available here); parsing is done by System.Text.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text) => JSONNode.Parse(text);
    }

    public abstract class JSONNode
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public virtual JSONNode this[string key] => new JSONMissing();
        public virtual JSONNode this[int index] => new JSONMissing();
        public virtual int Count => 0;
        public virtual bool HasKey(string key) => false;
        public virtual string Value => "";
        /// <summary>
        /// A non-empty string that is neither "true"/"false" nor a nonzero number, such as "yes",
        /// gives false here. SimpleJSON's AsBool returns true for any non-empty value that does not
        /// parse as a bool.
        /// </summary>
        public virtual bool AsBool => bool.TryParse(Value, out var b) ? b : Number != 0;

        internal virtual bool IsNull => false;
        internal virtual bool IsLeaf => true;
        internal virtual double Number => double.TryParse(Value, NumberStyles.Float, Inv, out var d) ? d : 0;
        internal long Long => long.TryParse(Value, NumberStyles.Integer, Inv, out var l) ? l : (long)Number;
        internal abstract void Write(StringBuilder sb);

        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        // Text that is not JSON becomes a string node, as a lenient parser would read it.
        public static JSONNode Parse(string text)
        {
            try
            {
                using var doc = JsonDocument.Parse(text ?? "");
                return From(doc.RootElement);
            }
            catch (JsonException)
            {
                return new JSONString((text ?? "").Trim());
            }
        }

        static JSONNode From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var o = new JSONObject();
                    foreach (var p in e.EnumerateObject()) o.Add(p.Name, From(p.Value));
                    return o;
                case JsonValueKind.Array:
                    var a = new JSONArray();
                    foreach (var item in e.EnumerateArray()) a.items.Add(From(item));
                    return a;
                case JsonValueKind.String: return new JSONString(e.GetString());
                case JsonValueKind.Number: return new JSONNumber(e.GetDouble());
                case JsonValueKind.True: return new JSONBool(true);
                case JsonValueKind.False: return new JSONBool(false);
                default: return new JSONNull();
            }
        }

        internal static void Quote(StringBuilder sb, string s)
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
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        static bool IsNullNode(object o) => o is null || o is JSONNode n && n.IsNull;

        // Leaves compare by value: "5" == 5, 1 == "1", true == true; containers by reference.
        public override bool Equals(object other)
        {
            if (ReferenceEquals(this, other)) return true;
            if (IsNull || IsNullNode(other)) return IsNull && IsNullNode(other);
            if (!IsLeaf) return false;
            switch (other)
            {
                case JSONNode n:
                    if (!n.IsLeaf) return false;
                    if (this is JSONBool || n is JSONBool) return AsBool == n.AsBool;
                    if (this is JSONNumber || n is JSONNumber) return IsNumeric && n.IsNumeric && Number == n.Number;
                    return Value == n.Value;
                case string s: return Value == s;
                case bool b: return (this is JSONBool || bool.TryParse(Value, out _)) && AsBool == b;
                // A string node that holds a number, such as "5", equals the plain number 5 here.
                // In SimpleJSON a string node equals only the same text, and only number nodes
                // compare equal to plain numbers.
                case IConvertible c when other is byte or sbyte or short or ushort or int or uint or long or ulong or float or double or decimal:
                    return IsNumeric && Number == c.ToDouble(Inv);
                default: return false;
            }
        }

        bool IsNumeric => this is JSONNumber || double.TryParse(Value, NumberStyles.Float, Inv, out _);

        public override int GetHashCode() => base.GetHashCode();

        public static bool operator ==(JSONNode a, object b) => a is null ? IsNullNode(b) : a.Equals(b);
        public static bool operator !=(JSONNode a, object b) => !(a == b);

        public static implicit operator string(JSONNode n) => IsNullNode(n) ? null : n.Value;
        public static implicit operator int(JSONNode n) => n is null ? 0 : (int)n.Long;
        public static implicit operator long(JSONNode n) => n is null ? 0 : n.Long;
        public static implicit operator float(JSONNode n) => n is null ? 0 : (float)n.Number;
        public static implicit operator double(JSONNode n) => n is null ? 0 : n.Number;
        public static implicit operator bool(JSONNode n) => n is not null && n.AsBool;

        public static implicit operator JSONNode(string s) => s is null ? new JSONNull() : new JSONString(s);
        public static implicit operator JSONNode(int v) => new JSONNumber(v);
        public static implicit operator JSONNode(bool v) => new JSONBool(v);
    }

    public class JSONObject : JSONNode
    {
        readonly List<string> keys = new List<string>();
        readonly Dictionary<string, JSONNode> values = new Dictionary<string, JSONNode>();

        public override JSONNode this[string key] => key != null && values.TryGetValue(key, out var v) ? v : new JSONMissing();
        public override JSONNode this[int index] => index >= 0 && index < keys.Count ? values[keys[index]] : new JSONMissing();
        public override int Count => keys.Count;
        public override bool HasKey(string key) => key != null && values.ContainsKey(key);
        public override bool AsBool => true;
        internal override bool IsLeaf => false;

        public void Add(string key, JSONNode value)
        {
            // A null key makes the Dictionary throw ArgumentNullException here. SimpleJSON's Add
            // instead stores a value with a null key under a newly generated GUID key.
            if (!values.ContainsKey(key)) keys.Add(key);
            values[key] = value ?? new JSONNull();
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            for (int i = 0; i < keys.Count; i++)
            {
                if (i > 0) sb.Append(',');
                Quote(sb, keys[i]);
                sb.Append(':');
                values[keys[i]].Write(sb);
            }
            sb.Append('}');
        }
    }

    public class JSONArray : JSONNode
    {
        internal readonly List<JSONNode> items = new List<JSONNode>();

        public override JSONNode this[int index] => index >= 0 && index < items.Count ? items[index] : new JSONMissing();
        public override int Count => items.Count;
        public override bool AsBool => true;
        internal override bool IsLeaf => false;

        internal override void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0) sb.Append(',');
                items[i].Write(sb);
            }
            sb.Append(']');
        }
    }

    public class JSONString : JSONNode
    {
        readonly string data;
        public JSONString(string data) { this.data = data ?? ""; }
        public override string Value => data;
        internal override void Write(StringBuilder sb) => Quote(sb, data);
    }

    public class JSONNumber : JSONNode
    {
        readonly double data;
        public JSONNumber(double data) { this.data = data; }
        public override string Value => data.ToString("R", CultureInfo.InvariantCulture);
        public override bool AsBool => data != 0;
        internal override double Number => data;
        internal override void Write(StringBuilder sb) => sb.Append(Value);
    }

    public class JSONBool : JSONNode
    {
        readonly bool data;
        public JSONBool(bool data) { this.data = data; }
        public override string Value => data ? "true" : "false";
        public override bool AsBool => data;
        internal override double Number => data ? 1 : 0;
        internal override void Write(StringBuilder sb) => sb.Append(Value);
    }

    public class JSONNull : JSONNode
    {
        /// <summary>
        /// Value is inherited here, so a null node's Value is "". SimpleJSON's JSONNull returns
        /// "null" from Value, although both convert to a null string through the implicit operator.
        /// </summary>
        public override bool AsBool => false;
        internal override bool IsNull => true;
        internal override void Write(StringBuilder sb) => sb.Append("null");
    }

    // What reading a missing key or index gives: equal to null, converts to null / 0 / false, prints as "".
    class JSONMissing : JSONNull
    {
        internal override void Write(StringBuilder sb) { }
    }
}
