// Stand-in for the Unity engine: Resources (JSON prefabs and settings, WAV clips, PNG textures read
// from Resources/ beside the program) and the serialized-field copy that Instantiate does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        /// <summary>
        /// In this stub, assets are read from .json, .wav or .png files in a Resources folder
        /// beside the program, tried in that order, and each path and type pair is cached, a null
        /// result included.
        /// </summary>
        public static Object Load(string path, Type type)
        {
            if (loaded.TryGetValue((path, type), out var cached)) return cached;
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            Object asset = null;
            if (File.Exists(file + ".json"))
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(file + ".json"));
                var root = doc.RootElement;
                if (root.TryGetProperty("components", out _)) asset = Prefabs.Build(root, null);
                else if (typeof(ScriptableObject).IsAssignableFrom(type))
                {
                    asset = (Object)Activator.CreateInstance(type, true);
                    asset.name = Path.GetFileName(path);
                    Prefabs.SetMembers(asset, root);
                    (asset as ISerializationCallbackReceiver)?.OnAfterDeserialize();
                }
            }
            else if (File.Exists(file + ".wav")) asset = AudioClip.From(Path.GetFileName(path), File.ReadAllBytes(file + ".wav"));
            else if (File.Exists(file + ".png"))
            {
                var tex = new Texture2D(0, 0) { name = Path.GetFileName(path) };
                tex.LoadImage(File.ReadAllBytes(file + ".png"));
                asset = tex;
            }
            if (asset != null && !type.IsInstanceOfType(asset)) asset = null;
            return loaded[(path, type)] = asset;
        }
    }

    internal static class Prefabs
    {
        // A prefab template: no messages until Instantiate clones it into the scene.
        internal static GameObject Build(JsonElement node, Transform parent)
        {
            var go = new GameObject(node.GetProperty("name").GetString(), true, true);
            if (node.TryGetProperty("active", out var active)) go.active = active.GetBoolean();
            if (parent != null) go.transform.SetParent(parent, false);
            if (node.TryGetProperty("components", out var comps))
                foreach (var c in comps.EnumerateArray())
                {
                    var typeName = c.GetProperty("type").GetString();
                    var type = Types.Find(typeName) ?? throw new Exception("Unknown component type " + typeName);
                    var comp = go.AddComponent(type);
                    SetMembers(comp, c);
                    (comp as ISerializationCallbackReceiver)?.OnAfterDeserialize();
                }
            if (node.TryGetProperty("children", out var children))
                foreach (var child in children.EnumerateArray()) Build(child, go.transform);
            return go;
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField))) yield return f;
        }

        internal static void SetMembers(object target, JsonElement json)
        {
            var type = target.GetType();
            foreach (var p in json.EnumerateObject())
            {
                if (p.Name == "type") continue;
                var field = Fields(type).FirstOrDefault(f => f.Name == p.Name);
                if (field != null) { field.SetValue(target, Convert(p.Value, field.FieldType)); continue; }
                var prop = type.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public);
                if (prop != null && prop.CanWrite) prop.SetValue(target, Convert(p.Value, prop.PropertyType));
            }
        }

        static object Convert(JsonElement v, Type t)
        {
            if (v.ValueKind == JsonValueKind.Null) return null;
            if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ToString();
            if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString()) : Enum.ToObject(t, v.GetInt32());
            if (t.IsPrimitive) return System.Convert.ChangeType(v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False ? v.GetBoolean() : v.GetDouble(), t);
            if (typeof(Object).IsAssignableFrom(t)) return Resources.Load(v.GetString(), t);
            if (t.IsArray)
            {
                var items = v.EnumerateArray().Select(e => Convert(e, t.GetElementType())).ToArray();
                var array = Array.CreateInstance(t.GetElementType(), items.Length);
                Array.Copy(items, array, items.Length);
                return array;
            }
            if (typeof(IList).IsAssignableFrom(t))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var e in v.EnumerateArray()) list.Add(Convert(e, t.GetGenericArguments()[0]));
                return list;
            }
            var obj = Activator.CreateInstance(t, true);
            SetMembers(obj, v);
            return obj;
        }

        // Copies a hierarchy with its components' serialized fields (references inside it remapped).
        internal static GameObject Clone(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            var copy = CloneTree(source, null, map);
            foreach (var t in copy.transform.Subtree())
            {
                foreach (var c in t.gameObject.comps)
                {
                    var original = (Component)map.First(kv => kv.Value == c).Key;
                    foreach (var f in Fields(c.GetType()).Where(f => Serializable(f.FieldType)))
                        f.SetValue(c, Copy(f.GetValue(original), map));
                    (c as ISerializationCallbackReceiver)?.OnAfterDeserialize();
                }
            }
            foreach (var t in copy.transform.Subtree())
            {
                t.gameObject.template = false;
                Engine.objects.Add(t.gameObject);
            }
            if (parent != null) copy.transform.SetParent(parent, false);
            return copy;
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name, source.transform is RectTransform, true) { active = source.active };
            map[source] = go;
            map[source.transform] = go.transform;
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (var c in source.comps.Where(c => !(c is Transform)))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.comps.Add(copy);
                map[c] = copy;
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
            }
            foreach (var child in source.transform.children) CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        static bool Serializable(Type t) =>
            !typeof(Delegate).IsAssignableFrom(t) && (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
            || t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) || t.IsDefined(typeof(SerializableAttribute), false));

        /// <summary>
        /// Arrays and lists are copied shallowly here, so any references they hold to objects
        /// inside the cloned hierarchy still point at the originals, and an instance of a
        /// Serializable class is shared by the original and the clone; Unity serializes such
        /// values, remapping those references and giving the clone its own copy.
        /// </summary>
        static object Copy(object value, Dictionary<object, object> map)
        {
            if (value is Object o && map.TryGetValue(o, out var mapped)) return mapped;
            if (value is Array a) return a.Clone();
            if (value is IList list && value.GetType().IsGenericType)
            {
                var l = (IList)Activator.CreateInstance(value.GetType());
                foreach (var e in list) l.Add(e);
                return l;
            }
            return value;
        }
    }
}
