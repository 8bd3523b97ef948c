// Stand-in for the Unity engine: the object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform, RectTransform), messages by name and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType;
        public RuntimeInitializeOnLoadMethodAttribute() : this(RuntimeInitializeLoadType.AfterSceneLoad) { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public class Object
    {
        internal bool destroyed;
        string _name = "";

        public virtual string name { get => _name; set => _name = value; }

        static bool IsNull(Object o) => (object)o == null || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object x ? this == x : o == null && IsNull(this);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        /// <summary>
        /// Only a GameObject or a Component can be cloned in this stub, because any other Object
        /// fails the cast to Component; Unity also clones other Objects, such as ScriptableObjects.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var go = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<object, object>();
            var clone = Prefabs.Clone(go, parent, map);
            clone.name = go.name + "(Clone)";
            Engine.Sync(clone);
            return (T)map[original];
        }

        /// <summary>
        /// In this stub, Destroy acts at once: OnDisable and OnDestroy run and the object is
        /// flagged before the call returns, whereas Unity defers destruction to the end of the
        /// current frame. A Transform passed here is simply flagged destroyed, while Unity refuses
        /// to destroy a Transform.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (IsNull(o)) return;
            if (o is GameObject go) Engine.DestroyObject(go);
            else if (o is Component c && !(c is Transform)) Engine.DestroyComponent(c);
            else o.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object o)
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.dontDestroy = true;
        }

        public static T FindObjectOfType<T>() where T : Object =>
            Engine.Live().Where(g => g.activeInHierarchy).SelectMany(g => g.comps).OfType<T>().FirstOrDefault();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool active = true, template, dontDestroy;

        public Transform transform { get; private set; }

        public GameObject(string name, params Type[] components) : this(name, components.Contains(typeof(RectTransform)), false)
        {
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, bool rect, bool template)
        {
            this.name = name;
            this.template = template;
            transform = rect ? new RectTransform() : new Transform();
            transform.gameObject = this;
            comps.Add(transform);
            if (!template) Engine.objects.Add(this);
        }

        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => !destroyed && !template && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Engine.Sync(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type t)
        {
            if (typeof(Transform).IsAssignableFrom(t)) return transform;
            var c = (Component)Activator.CreateInstance(t, true);
            c.gameObject = this;
            comps.Add(c);
            if (activeInHierarchy) Engine.Sync(this);
            return c;
        }

        public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
    }

    public class Behaviour : Component
    {
        internal bool awoken, enableCalled, started;
        bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set { _enabled = value; Engine.Sync(gameObject); }
        }

        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = this };
            co.stack.Push(routine);
            Engine.coroutines.Add(co);
            Engine.Step(co);
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (var co in Engine.coroutines.Where(c => c.owner == this)) co.done = true;
        }
    }

    public class ScriptableObject : Object { }

    public class Transform : Component, IEnumerable
    {
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 localEulerAngles;

        public Transform parent { get => _parent; set => SetParent(value); }
        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public int GetSiblingIndex() => _parent == null ? 0 : _parent.children.IndexOf(this);
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetAsLastSibling()
        {
            if (_parent == null) return;
            _parent.children.Remove(this);
            _parent.children.Add(this);
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            var world = position;
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
            if (worldPositionStays) position = world;
            Engine.Sync(gameObject);
        }

        public Vector3 position
        {
            // In this stub, world position is just the parent's world position plus this local
            // position, so the parents' rotation and scale are ignored; Unity applies them.
            get => _parent == null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent == null ? value : value - _parent.position;
        }

        /// <summary>
        /// In this stub, eulerAngles and rotation read and write the local angles; in Unity both
        /// are in world space and combine the parents' rotations.
        /// </summary>
        public Vector3 eulerAngles { get => localEulerAngles; set => localEulerAngles = value; }
        public Quaternion rotation { get => Quaternion.Euler(localEulerAngles); set => localEulerAngles = value.eulerAngles; }

        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        internal IEnumerable<Transform> Subtree() => new[] { this }.Concat(children.ToList().SelectMany(c => c.Subtree()));
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        /// <summary>
        /// In this stub, anchoredPosition is just localPosition's x and y, with no anchors or
        /// pivot; Unity measures it from the anchors' reference point to the pivot.
        /// </summary>
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        /// <summary>
        /// The rect is always centred, as if the pivot were in the middle, so a sizeDelta of (100,
        /// 40) gives (-50, -20, 100, 40); Unity offsets the rect by the actual pivot.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        public virtual bool isDone => done;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        internal object wait;
        internal float until;
        internal int frame, phase;
        internal bool done;
    }

    // The engine's object registry, message dispatch and coroutine scheduler.
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int phase;
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal static IEnumerable<GameObject> Live() => objects.Where(o => !o.destroyed).ToList();

        static MethodInfo Message(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(Component); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == (name == "OnApplicationFocus" ? 1 : 0));
            return messages[(type, name)] = m;
        }

        internal static void Send(Behaviour b, string name, params object[] args)
        {
            var m = Message(b.GetType(), name);
            if (m == null) return;
            try { m.Invoke(b, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        // Brings every behaviour under go to the state its activation asks for (Awake, OnEnable, OnDisable).
        internal static void Sync(GameObject go)
        {
            if (go.template) return;
            foreach (var t in go.transform.Subtree().ToList())
            {
                foreach (var b in t.gameObject.comps.OfType<Behaviour>().ToList())
                {
                    if (b.destroyed) continue;
                    if (!b.awoken && b.gameObject.activeInHierarchy)
                    {
                        b.awoken = true;
                        Send(b, "Awake");
                    }
                    bool on = b.awoken && b.isActiveAndEnabled && !b.destroyed;
                    if (on && !b.enableCalled)
                    {
                        b.enableCalled = true;
                        Send(b, "OnEnable");
                    }
                    else if (!on && b.enableCalled)
                    {
                        b.enableCalled = false;
                        Send(b, "OnDisable");
                    }
                    if (!b.gameObject.activeInHierarchy)
                        foreach (var co in coroutines.Where(c => c.owner == b)) co.done = true;
                }
            }
        }

        internal static void DestroyObject(GameObject go)
        {
            var all = go.transform.Subtree().Select(t => t.gameObject).ToList();
            go.active = false;
            Sync(go);
            foreach (var o in all)
            {
                foreach (var b in o.comps.OfType<Behaviour>().Where(b => b.awoken)) Send(b, "OnDestroy");
                foreach (var c in o.comps) c.destroyed = true;
                o.destroyed = true;
                objects.Remove(o);
            }
            go.transform.parent?.children.Remove(go.transform);
        }

        internal static void DestroyComponent(Component c)
        {
            if (c is Behaviour b && b.enableCalled) { b.enableCalled = false; Send(b, "OnDisable"); }
            if (c is Behaviour a && a.awoken) Send(a, "OnDestroy");
            foreach (var co in coroutines.Where(x => x.owner == c)) co.done = true;
            c.gameObject.comps.Remove(c);
            c.destroyed = true;
        }

        internal static void Step(Coroutine co)
        {
            while (!co.done)
            {
                if (co.stack.Count == 0) { co.done = true; return; }
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; return; }
                if (!moved) { co.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.wait = y;
                co.frame = Time.frameCount;
                co.phase = phase;
                if (y is WaitForSeconds w) co.until = Time.time + w.seconds;
                return;
            }
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            if (co.wait is WaitForEndOfFrame) return endOfFrame && co.phase < phase;
            if (endOfFrame || co.frame >= Time.frameCount) return false;
            switch (co.wait)
            {
                case WaitForSeconds _: return Time.time >= co.until;
                case AsyncOperation op: return op.isDone;
                case Coroutine other: return other.done;
                default: return true;
            }
        }

        internal static void RunCoroutines(bool endOfFrame)
        {
            phase++;
            foreach (var co in coroutines.ToList())
                if (!co.done && Ready(co, endOfFrame)) Step(co);
            coroutines.RemoveAll(c => c.done);
        }

        internal static void Broadcast(string name, params object[] args)
        {
            foreach (var b in Live().SelectMany(o => o.comps).OfType<Behaviour>().ToList())
            {
                if (b.destroyed || !b.isActiveAndEnabled) continue;
                if (name == "Update" && !b.started)
                {
                    b.started = true;
                    Send(b, "Start");
                }
                if (b.isActiveAndEnabled) Send(b, name, args);
            }
        }
    }
}
