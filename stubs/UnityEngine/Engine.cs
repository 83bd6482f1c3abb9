// Stand-in for the Unity player loop (UnityEngine): the host API that the player and tests drive (scenes, prefabs, frames on simulated time, input, reset).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<string, Func<GameObject>> _prefabs = new Dictionary<string, Func<GameObject>>();
        private static readonly Dictionary<string, GameObject> _prefabAssets = new Dictionary<string, GameObject>();
        private static readonly List<Action> _resetHooks = new List<Action>();
        private static readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();
        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> _startQueue = new List<MonoBehaviour>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour Owner, string Method, double At)> _invokes = new List<(MonoBehaviour, string, double)>();
        private static readonly List<(Object Target, double At)> _destroys = new List<(Object, double)>();
        private static readonly List<Action> _updaters = new List<Action>();
        private static int _building;
        private static int _suspended;
        private static long _serial;
        private static string _pendingScene;
        internal static double _time;
        internal static long _frame;
        internal static int AssetDepth;

        public static int DeviceFrameRate { get; set; }
        public static string ActiveScene { get; private set; }
        public static bool Quitted { get; internal set; }
        public static List<string> OpenedUrls { get; } = new List<string>();
        public static List<Exception> Exceptions { get; } = new List<Exception>();
        public static List<GameObject> Objects => _objects.Where(o => !o._dying).ToList();

        public static void OnReset(Action hook) => _resetHooks.Add(hook);
        public static void RegisterScene(string name, Action build) => _scenes[name] = build;
        public static void RegisterPrefab(string name, Func<GameObject> build) => _prefabs[name] = build;
        public static void AddUpdater(Action updater) => _updaters.Add(updater);
        public static void SetMouse(bool down, Vector3 position) => Input.Set(down, position);
        public static void PressKey(KeyCode key) => Input.Press(key);
        public static void LoadFirstScene(string name) => LoadNow(name);
        internal static void RequestScene(string name) => _pendingScene = name;

        public static GameObject BuildAsset(Func<GameObject> build)
        {
            AssetDepth++;
            try
            {
                return build();
            }
            finally
            {
                AssetDepth--;
            }
        }

        internal static GameObject LoadPrefab(string name)
        {
            if (!_prefabAssets.TryGetValue(name, out GameObject asset) && _prefabs.TryGetValue(name, out Func<GameObject> build))
            {
                asset = _prefabAssets[name] = BuildAsset(build);
            }
            return asset;
        }

        // A fresh app start: objects are dropped without callbacks, as when the process ends.
        public static void Reset(string dataFolder)
        {
            foreach (GameObject go in _objects)
            {
                go._destroyed = true;
                go._components.ForEach(c => c._destroyed = true);
            }
            _objects.Clear();
            _prefabAssets.Clear();
            _startQueue.Clear();
            _coroutines.Clear();
            _invokes.Clear();
            _destroys.Clear();
            _updaters.Clear();
            OpenedUrls.Clear();
            Exceptions.Clear();
            _pendingScene = ActiveScene = null;
            _building = _suspended = 0;
            _time = _frame = 0;
            Time.deltaTime = 0;
            Quitted = false;
            Directory.CreateDirectory(dataFolder);
            Application.persistentDataPath = dataFolder;
            Application.targetFrameRate = -1;
            PlayerPrefs.Load();
            Input.Clear();
            _resetHooks.ToList().ForEach(hook => hook());
            string[] names = { "Assembly-CSharp", "Stubs", "Player" };
            foreach (Type type in AppDomain.CurrentDomain.GetAssemblies().Where(a => names.Contains(a.GetName().Name)).SelectMany(a => a.GetTypes()))
            {
                if (type == typeof(Engine) || type.ContainsGenericParameters)
                {
                    continue;
                }
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Delegate).IsAssignableFrom(field.FieldType) && !field.IsInitOnly && !field.IsLiteral)
                    {
                        field.SetValue(null, null);
                    }
                }
            }
        }

        internal static void Register(GameObject go)
        {
            go._serial = ++_serial;
            if (!go._isAsset)
            {
                _objects.Add(go);
            }
        }

        private static void LoadNow(string name)
        {
            if (!_scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError("Scene '" + name + "' is not registered");
                return;
            }
            _objects.Where(o => o.transform.parent == null && !o._keep).ToList().ForEach(DestroyNow);
            ActiveScene = name;
            long first = _serial;
            _building++;
            try
            {
                build();
            }
            finally
            {
                _building--;
            }
            foreach (GameObject go in _objects.Where(o => o._serial > first).ToList())
            {
                go._components.OfType<MonoBehaviour>().ToList().ForEach(UpdateState);
            }
        }

        // Lifecycle

        internal static void Refresh(GameObject go, bool recursive = true)
        {
            if (_building > 0 || _suspended > 0 || !go.IsLive)
            {
                return;
            }
            go._components.OfType<MonoBehaviour>().ToList().ForEach(UpdateState);
            if (recursive)
            {
                go.transform._children.ToList().ForEach(child => Refresh(child.gameObject));
            }
        }

        private static void UpdateState(MonoBehaviour b)
        {
            GameObject go = b._gameObject;
            if (!go.IsLive || _building > 0 || _suspended > 0)
            {
                return;
            }
            if (!b._awoken && go.activeInHierarchy && !go._dying)
            {
                b._awoken = true;
                Call(b, "Awake");
            }
            bool on = !b._destroyed && b.enabled && go.activeInHierarchy && !go._dying;
            if (on && !b._onEnabled)
            {
                b._onEnabled = true;
                if (!b._startQueued)
                {
                    b._startQueued = true;
                    _startQueue.Add(b);
                }
                Call(b, "OnEnable");
            }
            else if (!on && b._onEnabled)
            {
                b._onEnabled = false;
                Call(b, "OnDisable");
            }
            if (!go.activeInHierarchy || b._destroyed)
            {
                StopCoroutines(b, null);
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            string key = type.FullName + ":" + name + ":" + args;
            if (!_methods.TryGetValue(key, out MethodInfo found))
            {
                for (Type t = type; t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args);
                }
                _methods[key] = found;
            }
            return found;
        }

        private static void Call(MonoBehaviour b, string name, params object[] args)
        {
            MethodInfo m = FindMethod(b.GetType(), name, args.Length);
            object result = null;
            if (m != null && Guard(() => result = m.Invoke(b, args)) && result is IEnumerator routine && b._gameObject.activeInHierarchy)
            {
                StartCoroutine(b, routine, name);
            }
        }

        // Like Unity, an exception in game code is logged and the frame goes on; Exceptions keeps them.
        internal static bool Guard(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception e)
            {
                e = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Exceptions.Add(e);
                Debug.LogException(e);
                return false;
            }
        }

        private static List<MonoBehaviour> Behaviours() => _objects.ToList().SelectMany(o => o._components.OfType<MonoBehaviour>()).ToList();

        private static void CallRunning(string name)
        {
            foreach (MonoBehaviour b in Behaviours().Where(b => b._started))
            {
                if (b._onEnabled && !b._destroyed)
                {
                    Call(b, name);
                }
            }
        }

        public static void SetPaused(bool paused)
        {
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b._awoken && !b._destroyed && b._gameObject.activeInHierarchy)
                {
                    Call(b, "OnApplicationPause", paused);
                }
            }
        }

        // Frames

        public static void Run(float seconds)
        {
            double end = _time + seconds - 1e-6;
            while (_time < end)
            {
                Frame();
            }
        }

        public static void Frame()
        {
            // Unlike Unity, where Time.deltaTime measures the real frame time and a
            // targetFrameRate of -1 means the platform's default, every frame here lasts exactly
            // 1/rate seconds of simulated time. With no target the rate is 60, and a lower
            // DeviceFrameRate caps it: with a target of 60 and a DeviceFrameRate of 30, deltaTime
            // is always 1/30.
            int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
            if (DeviceFrameRate > 0 && DeviceFrameRate < rate)
            {
                rate = DeviceFrameRate;
            }
            Time.deltaTime = 1f / rate;
            _time += 1.0 / rate;
            _frame++;
            Input.BeginFrame();
            for (bool any = true; any;)
            {
                any = false;
                foreach (MonoBehaviour b in _startQueue.ToList())
                {
                    if (b._destroyed || !b._gameObject.IsLive || b._onEnabled)
                    {
                        _startQueue.Remove(b);
                    }
                    if (!b._destroyed && b._onEnabled)
                    {
                        b._started = any = true;
                        Call(b, "Start");
                    }
                }
            }
            // Unlike Unity, only Update and OnGUI are sent to running behaviours each frame in
            // this stub; FixedUpdate and LateUpdate are never called.
            CallRunning("Update");
            StepCoroutines(false);
            foreach (var invoke in _invokes.ToList())
            {
                if (_time >= invoke.At - 1e-6 && _invokes.Remove(invoke) && !invoke.Owner._destroyed)
                {
                    Call(invoke.Owner, invoke.Method);
                }
            }
            _updaters.ToList().ForEach(updater => Guard(updater));
            // OnGUI is called once per frame here, while Unity calls it once for each GUI event,
            // so at least a layout and a repaint pass each frame.
            CallRunning("OnGUI");
            StepCoroutines(true);
            foreach (var d in _destroys.ToList().Where(d => _time >= d.At - 1e-6))
            {
                _destroys.Remove(d);
                DestroyNow(d.Target);
            }
            Input.EndFrame();
            if (_pendingScene != null)
            {
                string scene = _pendingScene;
                _pendingScene = null;
                LoadNow(scene);
            }
        }

        // Coroutines and Invoke

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (routine == null)
            {
                return null;
            }
            if (!owner._gameObject.IsLive || !owner._gameObject.activeInHierarchy)
            {
                Debug.LogWarning("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            // As in Unity, only a coroutine started by its method's name can be stopped by that name.
            Coroutine co = new Coroutine { _owner = owner, _method = method };
            co._stack.Push(routine);
            _coroutines.Add(co);
            Step(co);
            return co;
        }

        // Runs a coroutine to its next wait; a yielded IEnumerator runs nested, to its end first.
        private static void Step(Coroutine co)
        {
            while (!co._done)
            {
                IEnumerator top = co._stack.Peek();
                bool more = false;
                if (!Guard(() => more = top.MoveNext()))
                {
                    co._done = true;
                }
                else if (!more)
                {
                    co._stack.Pop();
                    co._done = co._stack.Count == 0;
                }
                else if (top.Current is IEnumerator nested)
                {
                    co._stack.Push(nested);
                }
                else if (!(top.Current is Coroutine other && other._done))
                {
                    co._wait = top.Current;
                    co._frame = _frame;
                    co._resumeAt = _time + (top.Current is WaitForSeconds w ? w._seconds : 0);
                    break;
                }
            }
            if (co._done)
            {
                _coroutines.Remove(co);
                _coroutines.Where(c => c._wait == co).ToList().ForEach(Step);
            }
        }

        private static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in _coroutines.ToList())
            {
                GameObject go = co._owner._gameObject;
                if (co._done || co._owner._destroyed || !go.IsLive || !go.activeInHierarchy)
                {
                    co._done = true;
                    _coroutines.Remove(co);
                }
                else if (endOfFrame ? co._wait is WaitForEndOfFrame
                    : co._wait is Coroutine other ? other._done
                    : !(co._wait is WaitForEndOfFrame) && co._frame < _frame && _time >= co._resumeAt - 1e-6)
                {
                    Step(co);
                }
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, string method)
        {
            foreach (Coroutine co in _coroutines.Where(c => c._owner == owner && (method == null || c._method == method)).ToList())
            {
                co._done = true;
                _coroutines.Remove(co);
            }
        }

        internal static void Invoke(MonoBehaviour owner, string method, float delay) => _invokes.Add((owner, method, _time + delay));
        internal static void CancelInvoke(MonoBehaviour owner, string method) => _invokes.RemoveAll(i => i.Owner == owner && (method == null || i.Method == method));

        // Find, Destroy, Instantiate

        internal static List<Object> Find(Type type)
        {
            return _objects.Where(go => !go._dying && go.activeInHierarchy)
                .SelectMany(go => new Object[] { go }.Concat(go._components))
                .Where(type.IsInstanceOfType).ToList();
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (!Object.IsNull(obj))
            {
                if (obj is GameObject go && delay <= 0)
                {
                    MarkDying(go);
                }
                _destroys.Add((obj, _time + delay));
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj))
            {
                return;
            }
            if (obj is GameObject go)
            {
                MarkDying(go);
                List<MonoBehaviour> behaviours = go.GetComponentsInChildren<MonoBehaviour>(true).ToList();
                behaviours.ForEach(UpdateState);
                behaviours.Where(b => b._awoken).ToList().ForEach(b => Call(b, "OnDestroy"));
                go.transform._parent?._children.Remove(go.transform);
                go.transform._parent = null;
                MarkDestroyed(go);
            }
            else if (obj is Component c && !(c is Transform))
            {
                c._gameObject._components.Remove(c);
                c._destroyed = true;
                if (c is MonoBehaviour b)
                {
                    UpdateState(b);
                    if (b._awoken)
                    {
                        Call(b, "OnDestroy");
                    }
                }
            }
            else
            {
                obj._destroyed = true;
            }
        }

        private static void MarkDying(GameObject go)
        {
            go._dying = true;
            go.transform._children.ForEach(child => MarkDying(child.gameObject));
        }

        private static void MarkDestroyed(GameObject go)
        {
            go._destroyed = true;
            _objects.Remove(go);
            foreach (Component c in go._components)
            {
                c._destroyed = true;
                if (c is MonoBehaviour b)
                {
                    StopCoroutines(b, null);
                }
            }
            go.transform._children.ForEach(child => MarkDestroyed(child.gameObject));
        }

        internal static T Instantiate<T>(T original, Transform parent, bool worldSpace) where T : Object
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                return (T)original.CloneShallow();
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone;
            _suspended++;
            try
            {
                clone = CloneTree(source, map);
                clone.name = source.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> pair in map.ToList())
                {
                    if (pair.Key is Component c && !(c is Transform))
                    {
                        CopyFields(c, (Component)pair.Value, map);
                    }
                }
                clone.transform.SetParent(parent, worldSpace);
            }
            finally
            {
                _suspended--;
            }
            Refresh(clone);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject clone = new GameObject(source.name) { _activeSelf = source._activeSelf, tag = source.tag };
            map[source] = clone;
            foreach (Component c in source._components)
            {
                map[c] = c.GetType() == typeof(Transform) ? clone.transform : clone.Add((Component)Activator.CreateInstance(c.GetType(), true));
            }
            Transform t = clone.transform;
            t.localPosition = source.transform.localPosition;
            t.localRotation = source.transform.localRotation;
            t.localScale = source.transform.localScale;
            if (t is RectTransform rect)
            {
                rect.sizeDelta = ((RectTransform)source.transform).sizeDelta;
            }
            foreach (Transform child in source.transform._children)
            {
                Transform childClone = CloneTree(child.gameObject, map).transform;
                childClone._parent = t;
                t._children.Add(childClone);
            }
            return clone;
        }

        // Copies every field below the engine's own base classes; references into the source hierarchy
        // point at the clone's parts; events are not copied.
        private static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
        {
            // Unity's Instantiate copies only serialized fields and leaves other fields at their
            // defaults; this stub also copies private, non-serialized fields of any type except
            // delegates.
            for (Type type = source.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        field.SetValue(target, Remap(field.GetValue(source), map));
                    }
                }
            }
            if (source is Behaviour b)
            {
                ((Behaviour)target).enabled = b.enabled;
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case Array array:
                    Array copy = (Array)array.Clone();
                    for (int i = 0; i < copy.Length; i++)
                    {
                        copy.SetValue(Remap(copy.GetValue(i), map), i);
                    }
                    return copy;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    IList listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        listCopy.Add(Remap(item, map));
                    }
                    return listCopy;
                case Events.UnityEventBase unityEvent:
                    return unityEvent.CloneFor(map);
                default:
                    return value;
            }
        }
    }
}
