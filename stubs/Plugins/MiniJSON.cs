// Replaces MiniJSON (MiniJSON.Json.Deserialize), with System.Text.Json underneath.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                using var d = JsonDocument.Parse(json);
                return V(d.RootElement);
            }
            catch (JsonException) { return null; }
        }

        static object V(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var d = new Dictionary<string, object>();
                    foreach (var p in e.EnumerateObject()) d[p.Name] = V(p.Value);
                    return d;
                case JsonValueKind.Array: return e.EnumerateArray().Select(V).ToList();
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.TryGetInt64(out var l) ? (object)l : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }
}
