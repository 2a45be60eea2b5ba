// Stand-in for MiniJSON (the Prime31/Umeng MiniJSON and MiniJsonExtensions plug-in, absent here), on System.Text.Json.
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.Json;

public class MiniJSON
{
    // Objects become Hashtable, arrays ArrayList, numbers double; a failed parse gives null.
    public static object jsonDecode(string json)
    {
        if (json == null) return null;
        try {
            using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
                return Convert(doc.RootElement);
        } catch (JsonException) {
            return null;
        }
    }

    static object Convert(JsonElement e)
    {
        switch (e.ValueKind) {
            case JsonValueKind.Object:
                Hashtable ht = new Hashtable();
                foreach (JsonProperty p in e.EnumerateObject()) ht[p.Name] = Convert(p.Value);
                return ht;
            case JsonValueKind.Array:
                ArrayList list = new ArrayList();
                foreach (JsonElement item in e.EnumerateArray()) list.Add(Convert(item));
                return list;
            case JsonValueKind.String: return e.GetString();
            case JsonValueKind.Number: return e.GetDouble();
            case JsonValueKind.True: return true;
            case JsonValueKind.False: return false;
            default: return null;
        }
    }

    internal static void Write(StringBuilder sb, object v)
    {
        if (v == null) { sb.Append("null"); return; }
        if (v is string s) { WriteString(sb, s); return; }
        if (v is bool b) { sb.Append(b ? "true" : "false"); return; }
        if (v is IDictionary d) {
            sb.Append('{');
            bool first = true;
            foreach (DictionaryEntry kv in d) {
                if (!first) sb.Append(',');
                first = false;
                WriteString(sb, kv.Key.ToString());
                sb.Append(':');
                Write(sb, kv.Value);
            }
            sb.Append('}');
            return;
        }
        if (v is IList l) {
            sb.Append('[');
            for (int i = 0; i < l.Count; i++) { if (i > 0) sb.Append(','); Write(sb, l[i]); }
            sb.Append(']');
            return;
        }
        if (v is IConvertible && !(v is char) && !(v is Enum)) {
            // As the real one: via double, invariant culture, so 3 is "3" and 0.5 is "0.5".
            sb.Append(System.Convert.ToDouble(v, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture));
            return;
        }
        WriteString(sb, v.ToString());
    }

    static void WriteString(StringBuilder sb, string s)
    {
        sb.Append('"');
        foreach (char c in s) {
            switch (c) {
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
}

public static class MiniJsonExtensions
{
    public static ArrayList arrayListFromJson(this string json) { return MiniJSON.jsonDecode(json) as ArrayList; }

    public static Hashtable hashtableFromJson(this string json) { return MiniJSON.jsonDecode(json) as Hashtable; }

    public static string toJson(this Hashtable obj)
    {
        StringBuilder sb = new StringBuilder();
        MiniJSON.Write(sb, obj);
        return sb.ToString();
    }
}
