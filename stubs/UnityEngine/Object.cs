// Stand-in for the game engine, written for this project: engine objects, game objects, components, behaviours and
// their lifetime (instance ids, "== null" once destroyed, Destroy at the end of the frame, Instantiate copying a hierarchy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

    public partial class Object
    {
        static int nextId;
        static readonly Dictionary<int, WeakReference<Object>> byId = new Dictionary<int, WeakReference<Object>>();
        readonly int id;
        internal bool destroyed;
        string objName = "";

        public Object() { id = ++nextId; byId[id] = new WeakReference<Object>(this); }

        public virtual string name { get => objName; set => objName = value; }
        internal int GetInstanceID() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        internal static Object FromId(int id) => byId.TryGetValue(id, out var w) && w.TryGetTarget(out var o) && o ? o : null;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => id;

        public static void Destroy(Object obj)
        {
            if (obj && !Engine.toDestroy.Contains(obj)) Engine.toDestroy.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // The flag is set for a game object anywhere in a hierarchy, while Unity keeps only
            // root game objects (or components on them) across loads and warns for any other.
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go) go.dontDestroy = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Copy(original);
        public static Object Instantiate(Object original) => Copy(original);

        /// <summary>Copies the whole hierarchy with its components; references inside the copy point into the copy.</summary>
        static Object Copy(Object original)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            // An original that is neither a GameObject nor a Component fails this cast with an
            // InvalidCastException here, while Unity also copies other objects such as a
            // ScriptableObject.
            var srcRoot = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component, Component)>();
            var root = CopyObject(srcRoot, map, pairs);
            root.name = srcRoot.name + "(Clone)";
            foreach (var (s, d) in pairs) Serial.CopyFields(s, d, map);
            if (root.activeInHierarchy && !Engine.building) Engine.ActiveChanged(root);
            return map[original];
        }

        static GameObject CopyObject(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var dst = new GameObject(src.name) { active = src.active };
            map[src] = dst;
            foreach (var c in src.components)
            {
                var d = c is Transform ? dst.transform : dst.Attach((Component)Activator.CreateInstance(c.GetType(), true));
                map[c] = d;
                pairs.Add((c, d));
            }
            foreach (var child in src.transform.children)
                CopyObject(child.gameObject, map, pairs).transform.Attach(dst.transform);
            return dst;
        }
    }

    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, prefab, dontDestroy;
        readonly Transform tr;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            tr = (Transform)Attach(new RectTransform());
            Engine.objects.Add(this);
        }

        public Transform transform => tr;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (tr.parent == null || tr.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == active) return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) Engine.ActiveChanged(this);
        }

        internal Component Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour b) Engine.behaviours.Add(b);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = Attach((Component)Activator.CreateInstance(type, true));
            Serial.Defaults(c, 0);
            if (c is MonoBehaviour b && !prefab && !Engine.building && activeInHierarchy) Engine.Wake(b);
            return c;
        }

        /// <summary>Built-in UI parts the scene would have had are added by the first GetComponent that asks.</summary>
        static readonly HashSet<Type> parts = new HashSet<Type> {
            typeof(CanvasGroup), typeof(UI.Image), typeof(UI.RawImage), typeof(UI.Text), typeof(UI.Button), typeof(UI.Toggle),
            typeof(UI.InputField), typeof(UI.ScrollRect), typeof(Animator), typeof(AudioSource) };

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            var c = components.FirstOrDefault(x => type.IsInstanceOfType(x) && !x.destroyed);
            // Unity's GetComponent never adds anything and answers null when the part is absent;
            // here one of the listed types is created on the spot, with its default field values.
            if (c == null && parts.Contains(type)) c = AddComponent(type);
            return c;
        }

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
    }

    public partial class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
    }

    public partial class Behaviour : Component
    {
        bool on = true;
        public bool enabled
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                if (this is MonoBehaviour b && b.awoken && go.activeInHierarchy)
                {
                    if (value) Engine.Enable(b);
                    else if (!value && b.isEnabledNow) { b.isEnabledNow = false; Engine.Send(b, "OnDisable"); }
                }
            }
        }
        internal bool isActiveAndEnabled => on && go.activeInHierarchy;
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, isEnabledNow;

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine) => Begin(routine, null);

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Engine.Find(GetType(), methodName);
            if (m == null) { Engine.Log("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var e = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            return Begin(e, methodName);
        }

        public void StopCoroutine(string methodName)
        {
            foreach (var c in Engine.coroutines) if (c.owner == this && c.name == methodName) c.done = true;
        }

        Coroutine Begin(IEnumerator routine, string name)
        {
            if (!go.activeInHierarchy)
            {
                Engine.Log("Coroutine couldn't be started because the the game object '" + go.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = this, name = name };
            c.stack.Push(routine);
            Engine.coroutines.Add(c);
            c.Step();
            return c;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>A running coroutine: a stack of nested enumerators and what the top one waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string name;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        int waitFrame;
        double waitUntil;
        WWW www;
        Coroutine inner;

        internal bool Ready()
        {
            if (!owner) { done = true; return false; }
            if (Engine.frame < waitFrame || Engine.now < waitUntil - 1e-6) return false;
            if (inner != null && !inner.done) return false;
            if (www != null) www.Finish();
            return true;
        }

        internal void Step()
        {
            www = null; inner = null; waitUntil = 0;
            waitFrame = Engine.frame + 1;
            while (!done)
            {
                var top = stack.Peek();
                bool more = false;
                if (!Engine.Guard(() => more = top.MoveNext())) { done = true; return; }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                switch (top.Current)
                {
                    case WaitForSeconds w: waitUntil = Engine.now + w.seconds; return;
                    case WWW w: www = w; return;
                    case Coroutine c: inner = c; return;
                    case IEnumerator e: stack.Push(e); continue;
                    default: return;
                }
            }
        }
    }
}
