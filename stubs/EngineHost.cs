// A plain stand-in for the Unity engine that lets the game's scripts run here: the one static world
// (loaded scenes, frames, input, destroy queue, coroutines) and the host's side of it, which the
// example and the tests drive: run a frame, press a key, register a scene builder, keep a prefab
// out of the scenes, reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        public readonly string name;
        public readonly List<GameObject> roots = new List<GameObject>();
        public SceneData(string name) { this.name = name; }
    }

    public static class EngineHost
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static SceneData activeScene, persistentScene;
        static string pendingLoad;
        static bool building;
        static List<GameObject> destroyQueue;
        static List<Coroutine> coroutines;
        static List<(MonoBehaviour owner, string method, float at)> invokes;
        static HashSet<KeyCode> pressed, down;
        internal static List<Video.VideoPlayer> videoPlayers;
        internal static int frame;
        internal static double realTime;

        /// <summary>Set by Application.Quit: the host ends.</summary>
        public static bool QuitRequested { get; internal set; }

        static EngineHost() { Reset(); }

        /// <summary>Empties the world: no scenes, no time passed, no keys, saved prefs read anew.</summary>
        public static void Reset()
        {
            if (activeScene != null)
                foreach (var root in Roots()) DestroyNow(root);
            activeScene = new SceneData("");
            persistentScene = new SceneData("DontDestroyOnLoad");
            pendingLoad = null;
            building = false;
            destroyQueue = new List<GameObject>();
            coroutines = new List<Coroutine>();
            invokes = new List<(MonoBehaviour, string, float)>();
            pressed = new HashSet<KeyCode>();
            down = new HashSet<KeyCode>();
            videoPlayers = new List<Video.VideoPlayer>();
            frame = 0;
            realTime = 0;
            QuitRequested = false;
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.timeScale = 1f;
            Application.targetFrameRate = -1;
            Random.state = new System.Random(1);
            PlayerPrefs.Unload();
        }

        public static void Register(string sceneName, Action build) => builders[sceneName] = build;
        public static bool HasScene(string sceneName) => builders.ContainsKey(sceneName);

        /// <summary>The key reads as pressed (Input.GetKeyDown) in the next frame.</summary>
        public static void Press(KeyCode key) => pressed.Add(key);

        /// <summary>Takes a built object out of every scene: it gets no lifecycle until it is instantiated.</summary>
        public static GameObject KeepAsPrefab(GameObject go)
        {
            if (go.transform.parent != null) go.transform.SetParent(null, false);
            go.sceneData?.roots.Remove(go);
            go.sceneData = null;
            go.isPrefab = true;
            return go;
        }

        /// <summary>Roots of the loaded scenes: the active scene's, then the persistent scene's.</summary>
        public static List<GameObject> Roots()
        {
            var all = new List<GameObject>(activeScene.roots);
            all.AddRange(persistentScene.roots);
            return all;
        }

        internal static bool KeyDown(KeyCode key) => down.Contains(key);
        internal static SceneData ActiveScene => activeScene;
        internal static void RequestLoad(string sceneName)
        {
            if (builders.ContainsKey(sceneName)) pendingLoad = sceneName;
            else Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
        }

        /// <summary>The length of one frame: 1 / Application.targetFrameRate, or 1/60 s when it is unset.</summary>
        public static float FrameTime => Application.targetFrameRate > 0 ? 1f / Application.targetFrameRate : 1f / 60f;

        /// <summary>Runs one frame: a pending scene load, Start, Update, coroutines, Invoke, the video clocks, then Destroy.</summary>
        public static void Frame()
        {
            if (pendingLoad != null) Load();
            frame++;
            float dt = FrameTime;
            realTime += dt;
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;
            down = pressed;
            pressed = new HashSet<KeyCode>();

            foreach (var b in Behaviours()) if (b.running && !b.started) { b.started = true; Call(b, "Start"); }
            foreach (var b in Behaviours()) if (b.running && b.started && b) Call(b, "Update");

            foreach (var c in coroutines.ToArray())
            {
                if (!c.owner) c.done = true;
                if (!c.done && c.yieldedFrame < frame && Time.time >= c.resumeAt) Step(c);
            }
            coroutines.RemoveAll(c => c.done);

            foreach (var inv in invokes.ToArray())
            {
                if (Time.time < inv.at || !invokes.Remove(inv)) continue;
                if (inv.owner) Call(inv.owner, inv.method);
            }

            foreach (var vp in videoPlayers.ToArray()) vp.Tick();
            videoPlayers.RemoveAll(vp => !vp);

            var dying = destroyQueue;
            destroyQueue = new List<GameObject>();
            foreach (var go in dying) DestroyNow(go);
        }

        static void Load()
        {
            string sceneName = pendingLoad;
            pendingLoad = null;
            foreach (var root in activeScene.roots.ToArray()) DestroyNow(root);
            activeScene = new SceneData(sceneName);
            building = true;
            try { builders[sceneName](); }
            finally { building = false; }
            foreach (var root in activeScene.roots.ToArray()) if (root.activeInHierarchy) Activate(root);
        }

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var root in Roots()) root.transform.GetComponentsInChildren(false, list);
            return list;
        }

        internal static bool IsLive(GameObject go) => !building && !go.destroyed && go.Root().sceneData != null;

        internal static void PlaceRoot(GameObject go, SceneData scene)
        {
            go.sceneData = scene ?? activeScene;
            go.sceneData.roots.Add(go);
        }

        static void Call(Behaviour b, string method)
        {
            var type = b.GetType();
            if (!methods.TryGetValue((type, method), out var info))
            {
                for (var t = type; info == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                    info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[(type, method)] = info;
            }
            if (info == null) return;
            try { info.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        /// <summary>Awake (once) and OnEnable for a component of an active object.</summary>
        internal static void Wake(Behaviour b)
        {
            if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
            if (b.enabled && !b.running && b.gameObject.activeInHierarchy && !b.destroyed)
            {
                b.running = true;
                Call(b, "OnEnable");
            }
        }

        internal static void Sleep(Behaviour b)
        {
            if (!b.running) return;
            b.running = false;
            Call(b, "OnDisable");
        }

        internal static void Activate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is Behaviour b && go.activeInHierarchy && !go.destroyed) Wake(b);
            foreach (Transform child in go.transform)
                if (child.gameObject.activeInHierarchy) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is Behaviour b) { Sleep(b); StopCoroutines(b); }
            foreach (Transform child in go.transform)
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        }

        static void StopCoroutines(Behaviour b)
        {
            foreach (var c in coroutines) if (c.owner == (object)b) c.done = true;
        }

        internal static void MakeRect(GameObject go)
        {
            var old = go.transform;
            var rt = new RectTransform { localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale };
            rt.parentTransform = old.parentTransform;
            rt.children = old.children;
            foreach (var child in rt.children) child.parentTransform = rt;
            if (rt.parentTransform != null) rt.parentTransform.children[rt.parentTransform.children.IndexOf(old)] = rt;
            rt.owner = go;
            go.components[go.components.IndexOf(old)] = rt;
            go.transform = rt;
            old.destroyed = true;
        }

        internal static void Destroy(Object obj)
        {
            // Anything but a GameObject, such as a component, is ignored here; Unity's Destroy
            // removes a component from its object.
            if (obj is GameObject go && !destroyQueue.Contains(go)) destroyQueue.Add(go);
        }

        static void DestroyNow(GameObject go)
        {
            if (go.destroyed) return;
            if (go.activeInHierarchy && IsLive(go)) Deactivate(go);
            var parts = new List<Component>();
            go.transform.GetComponentsInChildren(true, parts);
            foreach (var p in parts) if (p is Behaviour b && b.awoken) Call(b, "OnDestroy");
            foreach (var p in parts) { p.destroyed = true; p.gameObject.destroyed = true; }
            if (go.transform.parentTransform != null) go.transform.parentTransform.children.Remove(go.transform);
            else go.sceneData?.roots.Remove(go);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target is Component c ? c.gameObject : target as GameObject;
            // A child object, or one in no scene, is skipped silently; Unity instead logs a
            // warning that DontDestroyOnLoad only works for root objects.
            if (go == null || go.transform.parent != null || go.sceneData == null) return;
            go.sceneData.roots.Remove(go);
            PlaceRoot(go, persistentScene);
        }

        internal static T Find<T>() where T : Object
        {
            foreach (var root in Roots())
            {
                var found = root.transform.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return null;
        }

        // --- Instantiate: clones the object with its children and components ---

        internal static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var copy = CloneTree(source, map);
            foreach (var pair in map)
                if (pair.Key is Component from) CopyFields(from, pair.Value, from.GetType(), map);
            copy.name = source.name + "(Clone)";
            if (parent != null) copy.transform.SetParent(parent, false);
            else PlaceRoot(copy, null);
            if (IsLive(copy) && copy.activeInHierarchy) Activate(copy);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name, false);
            copy.components.Clear();
            map[source] = copy;
            if (!source.activeSelf) copy.SetActive(false);
            foreach (var c in source.components)
            {
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(clone);
                map[c] = clone;
            }
            foreach (Transform child in source.transform)
            {
                var childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.parentTransform = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
        {
            // Every instance field except NonSerialized and readonly ones is copied, private ones
            // included. Unity's Instantiate copies only serialized fields, so there a private
            // field without SerializeField starts from its initializer, while here it keeps the
            // original's value.
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly) f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                // UnityEvents come back empty, so listeners set on the original are lost; Unity's
                // Instantiate keeps the persistent listeners.
                case Events.UnityEventBase e: return Activator.CreateInstance(e.GetType());
                case Delegate _: return null;
                case string _: return value;
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(CopyValue(a.GetValue(i), map), i);
                    return array;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(CopyValue(item, map));
                    return newList;
            }
            var type = value.GetType();
            if (type.IsClass && type.IsDefined(typeof(SerializableAttribute)))
            {
                var copy = Activator.CreateInstance(type, true);
                CopyFields(value, copy, type, map);
                return copy;
            }
            return value;
        }

        // --- Coroutines and Invoke ---

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more) { c.done = true; return; }
            c.yieldedFrame = frame;
            // Any yielded value other than WaitForSeconds, including a nested coroutine, waits
            // exactly one frame; Unity makes a yielded coroutine wait until that coroutine
            // finishes.
            c.resumeAt = c.routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0f;
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay) => invokes.Add((owner, method, Time.time + delay));
        internal static void CancelInvoke(MonoBehaviour owner, string method) => invokes.RemoveAll(i => i.owner == (object)owner && i.method == method);
    }
}
