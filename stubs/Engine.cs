/*
 * Plain stand-in for the Unity engine: the frame loop. Messages (Awake, OnEnable, Start,
 * FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, trigger messages) are found by reflection,
 * private ones too, the most derived declaration winning. One Step is one fixed step of 0.02 s
 * followed by one frame of the same length. Errors in a message are logged and the loop goes on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        public static float fixedDeltaTime => Engine.StepTime;
        public static float deltaTime => Engine.StepTime;
        public static float time { get; internal set; }
    }

    public static class Engine
    {
        public const float StepTime = 0.02f;
        public static readonly List<GameObject> Live = new();
        /// <summary>Every exception a message threw, for the example and the tests to read.</summary>
        public static List<Exception> Errors { get; } = new();
        private static readonly HashSet<Component> _awoken = new(), _enabled = new(), _started = new();
        private static readonly List<(float at, Object target)> _doomed = new();
        private static readonly List<Action> _endOfFrame = new();
        private static readonly Dictionary<(Type, string), MethodInfo> _messages = new();

        /// <summary>Runs once at the end of the current or next step (Unity defers scene loads and network events so).</summary>
        public static void AtEndOfFrame(Action action) => _endOfFrame.Add(action);

        /// <summary>Turns a built object into a prefab asset: kept out of the scene and the frame loop.</summary>
        public static GameObject MakePrefab(GameObject go) { go._asset = true; go._keep = true; Live.Remove(go); return go; }

        public static void Run(float seconds) => Step((int)MathF.Ceiling(seconds / StepTime - 1e-4f));
        public static void Step(int steps = 1)
        {
            for (int i = 0; i < steps; i++)
            {
                Time.time += StepTime;
                Phase("FixedUpdate");
                Physics.StepTriggers();
                Phase("Update");
                Phase("LateUpdate");
                EndFrame();
            }
        }

        /// <summary>Starts what has not started yet, then sends the message to what has (so Start comes before a first update).</summary>
        private static void Phase(string message)
        {
            foreach (Component c in Running()) if (_started.Add(c)) Send(c, "Start");
            foreach (Component c in Running()) if (_started.Contains(c)) Send(c, message);
        }

        private static void EndFrame()
        {
            foreach (var d in _doomed.Where(d => d.at <= Time.time).ToList()) { _doomed.Remove(d); DestroyNow(d.target); }
            List<Action> actions = _endOfFrame.ToList();
            _endOfFrame.Clear();
            foreach (Action a in actions) Guard(a);
        }

        private static List<Component> Running() => Live.Where(g => g.activeInHierarchy).SelectMany(g => g._components)
            .Where(c => c is not Behaviour b || b.enabled).Where(c => !c._destroyed).ToList();

        public static void Send(Component c, string message, params object[] args)
        {
            if (c._destroyed) return;
            Type type = c.GetType();
            if (!_messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                _messages[(type, message)] = method;
            }
            if (method != null) Guard(() => method.Invoke(c, args));
        }

        private static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e;
                Errors.Add(inner);
                Console.Error.WriteLine("exception: " + inner);
            }
        }

        /// <summary>Calls Awake, OnEnable and OnDisable for a hierarchy whose active or enabled state changed.</summary>
        // While a scene is built its objects get no messages: Awake comes once all fields are set.
        internal static bool Loading;

        internal static void Refresh(GameObject go)
        {
            if (go._asset || Loading) return;
            foreach (Transform child in go.transform._children.ToList()) Refresh(child.gameObject);
            foreach (Component c in go._components.ToList())
            {
                bool on = go.activeInHierarchy && !c._destroyed && (c is not Behaviour b || b.enabled);
                if (go.activeInHierarchy && _awoken.Add(c)) Send(c, "Awake");
                if (on && _enabled.Add(c)) Send(c, "OnEnable");
                else if (!on && _enabled.Remove(c)) Send(c, "OnDisable");
            }
        }

        internal static Transform RootOf(Object o) => (o is GameObject g ? g.transform : ((Component)o).transform).root;

        internal static void Destroy(Object o, float delay)
        {
            if (o is null) return;
            _doomed.Add((Time.time + delay, o));
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o._destroyed) return;
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform._children.ToList()) DestroyNow(child.gameObject);
                foreach (Component c in go._components.Where(c => c is not Transform).ToList()) DestroyNow(c);
                go.transform.parent?._children.Remove(go.transform);
                go._destroyed = go.transform._destroyed = true;
                Live.Remove(go);
            }
            else if (o is Transform t) DestroyNow(t.gameObject);
            else if (o is Component c)
            {
                if (_enabled.Remove(c)) Send(c, "OnDisable");
                if (_awoken.Remove(c)) Send(c, "OnDestroy");
                c._destroyed = true;
                c.gameObject._components.Remove(c);
                _started.Remove(c);
            }
            else o._destroyed = true;
        }

        /// <summary>Destroys every scene object that is not kept across loads.</summary>
        internal static void ClearScene()
        {
            foreach (GameObject go in Live.Where(g => g.transform.parent == null && !g._keep).ToList()) DestroyNow(go);
        }

        /// <summary>Forgets every object, for a test that starts from nothing.</summary>
        public static void Reset()
        {
            foreach (GameObject go in Live.ToList()) DestroyNow(go);
            Live.Clear(); _doomed.Clear(); _endOfFrame.Clear(); Errors.Clear();
            _awoken.Clear(); _enabled.Clear(); _started.Clear();
        }

        // Instantiate: a new object for each object of the original hierarchy, then the serialized
        // fields copied, with references into the hierarchy pointed at the copies.
        internal static T Clone<T>(T original, Transform parent, (Vector3 pos, Quaternion rot)? pose) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CloneObject(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component && p.Key is not Transform).ToList())
                CopyFields(pair.Key, pair.Value, map);
            if (parent != null) copy.transform.SetParent(parent, false);
            if (pose != null) copy.transform.SetPositionAndRotation(pose.Value.pos, pose.Value.rot);
            Refresh(copy);
            return (T)map[original];
        }

        private static GameObject CloneObject(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject go = new(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]) { layer = source.layer };
            go._active = source._active;
            go._asset = true; // no messages until the whole copy is built
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            if (source.transform is RectTransform r) ((RectTransform)go.transform).sizeDelta = r.sizeDelta;
            foreach (Component c in source._components.Where(c => c is not Transform))
            {
                Component made = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(made);
                map[c] = made;
            }
            foreach (Transform child in source.transform._children)
                CloneObject(child.gameObject, map).transform.SetParent(go.transform, false);
            go._asset = false;
            return go;
        }

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField)) || t.Assembly == typeof(Engine).Assembly))
                        yield return f;
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string or Delegate: return value;
                case Array a:
                    Array arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList list when value.GetType().IsGenericType:
                    IList newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) newList.Add(CopyValue(item, map));
                    return newList;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum) return value;
            if (type.IsValueType || type.IsDefined(typeof(SerializableAttribute)))
            {
                object copy = type.IsValueType ? value : Activator.CreateInstance(type, true);
                foreach (FieldInfo f in SerializedFields(type)) f.SetValue(copy, CopyValue(f.GetValue(value), map));
                return copy;
            }
            return value;
        }
    }
}
