// Stand-in for the Unity engine (not Unity itself): the player loop that calls the scripts' messages
// (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy), coroutines, Invoke,
// Destroy at the end of the frame, Instantiate and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour owner, string method, double due)> s_Invokes = new List<(MonoBehaviour, string, double)>();
        private static readonly List<(Object obj, double due)> s_Destroys = new List<(Object, double)>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly List<(string name, Action build)> s_Scenes = new List<(string, Action)>();
        internal static Scene s_ActiveScene;
        internal static int s_Loading;
        internal static int s_FixedStep;
        private static double s_FixedAccumulator;
        private static string s_PendingScene;

        internal static IEnumerable<GameObject> SceneObjects() => s_Objects.ToArray().Where(go => go.InScene);

        internal static void Register(GameObject go) => s_Objects.Add(go);

        internal static void Attach(GameObject go, Component c)
        {
            c.m_GameObject = go;
            if (c is Transform t) { go.m_Transform = t; if (!go.m_Components.Contains(t)) go.m_Components.Insert(0, t); return; }
            go.m_Components.Add(c);
            if (c is MonoBehaviour mb) s_Behaviours.Add(mb);
        }

        internal static void OnComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb) Refresh(mb);
        }

        /// <summary>Sends Awake, OnEnable or OnDisable as the behaviour's object has just become live or not.</summary>
        internal static void Refresh(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || (s_Loading > 0 && !mb.m_Awoken)) return;
            GameObject go = mb.gameObject;
            bool active = go.InScene && go.activeInHierarchy;
            if (active && !mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Call(mb, "Awake");
                if (mb.m_Destroyed) return;
            }
            bool enable = active && mb.enabled;
            if (enable && !mb.m_OnEnableSent)
            {
                mb.m_OnEnableSent = true;
                Call(mb, "OnEnable");
                if (!mb.m_Started) s_PendingStart.Add(mb);
            }
            else if (!enable && mb.m_OnEnableSent)
            {
                mb.m_OnEnableSent = false;
                Call(mb, "OnDisable");
            }
            if (!active) foreach (Coroutine co in s_Coroutines) if (co.m_Owner == mb) co.m_Done = true;
        }

        internal static void ChangeActivation(GameObject go, Action change)
        {
            change();
            foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true)) Refresh(mb);
        }

        internal static void MakeRectTransform(GameObject go)
        {
            Transform old = go.m_Transform;
            var rt = new RectTransform();
            rt.m_LocalPosition = old.m_LocalPosition;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.m_Parent = old.m_Parent;
            rt.m_Children.AddRange(old.m_Children);
            foreach (Transform child in rt.m_Children) child.m_Parent = rt;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            go.m_Components.Remove(old);
            old.m_Destroyed = true;
            Attach(go, rt);
        }

        // ─── messages ───

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (s_Methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsAbstract);
                if (found != null) break;
            }
            s_Methods[(type, name)] = found;
            return found;
        }

        internal static void Call(MonoBehaviour mb, string name) => Send(mb, name, null);

        internal static void Send(MonoBehaviour mb, string name, object arg)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m == null || mb.m_Destroyed) return;
            try
            {
                object result = m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg });
                if (result is IEnumerator routine) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        private static void CallAll(string name)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (!mb.m_Destroyed && mb.m_Started && mb.m_OnEnableSent && mb.gameObject.InScene && mb.gameObject.activeInHierarchy)
                    Call(mb, name);
        }

        private static void RunStarts()
        {
            while (s_PendingStart.Count > 0)
            {
                MonoBehaviour[] batch = s_PendingStart.ToArray();
                s_PendingStart.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    if (mb.m_Destroyed || mb.m_Started || !mb.m_OnEnableSent) continue;
                    mb.m_Started = true;
                    Call(mb, "Start");
                }
            }
        }

        // ─── coroutines and Invoke ───

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { m_Owner = owner, m_Routine = routine };
            s_Coroutines.Add(co);
            Advance(co);
            return co;
        }

        private static void Advance(Coroutine co)
        {
            try
            {
                if (!co.m_Routine.MoveNext()) { co.m_Done = true; return; }
            }
            catch (Exception e)
            {
                co.m_Done = true;
                Debug.LogException(e);
                return;
            }
            co.m_Wait = co.m_Routine.Current;
            co.m_YieldFrame = Time.frameCount;
            co.m_YieldTime = Time.time;
            co.m_YieldFixedStep = s_FixedStep;
        }

        private static void ResumeCoroutines(bool fixedStep)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done || co.m_Owner == null || !co.m_Owner.gameObject.activeInHierarchy) { co.m_Done = true; continue; }
                bool ready;
                // In this stub, only WaitForFixedUpdate, WaitForSeconds and WaitUntil are waited
                // on. Any other yielded value, including a Coroutine from StartCoroutine, resumes
                // on the next frame, whereas Unity holds a routine that yields a Coroutine until
                // that one finishes.
                if (fixedStep) ready = co.m_Wait is WaitForFixedUpdate && s_FixedStep > co.m_YieldFixedStep;
                else if (co.m_Wait is WaitForFixedUpdate) ready = false;
                else if (co.m_Wait is WaitForSeconds w) ready = Time.time >= co.m_YieldTime + w.m_Seconds - 1e-5f;
                else if (co.m_Wait is WaitUntil u) ready = Time.frameCount > co.m_YieldFrame && u.m_Predicate();
                else ready = Time.frameCount > co.m_YieldFrame;
                if (ready) Advance(co);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        internal static void Invoke(MonoBehaviour owner, string method, float delay) => s_Invokes.Add((owner, method, Time.s_Time + delay));

        private static void RunInvokes()
        {
            foreach (var inv in s_Invokes.ToArray())
            {
                if (inv.due > Time.s_Time + 1e-6) continue;
                s_Invokes.Remove(inv);
                // An Invoke naming a method the type does not have silently does nothing here,
                // while Unity logs an error that the method could not be called.
                if (inv.owner != null) Call(inv.owner, inv.method);
            }
        }

        // ─── Destroy and Instantiate ───

        internal static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            s_Destroys.Add((obj, t > 0f ? Time.s_Time + t : -1));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            // Destroying a Transform here removes its whole GameObject and children; Unity refuses
            // to destroy a Transform component and only logs an error.
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.m_Children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.m_Components.ToArray()) DestroyComponent(c);
                go.m_Destroyed = true;
                go.transform.m_Parent?.m_Children.Remove(go.transform);
                s_Objects.Remove(go);
            }
            else if (obj is Transform tr) DestroyNow(tr.gameObject);
            else if (obj is Component c) DestroyComponent(c);
            else obj.m_Destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.m_OnEnableSent) { mb.m_OnEnableSent = false; Call(mb, "OnDisable"); }
                if (mb.m_Awoken) Call(mb, "OnDestroy");
                s_Behaviours.Remove(mb);
            }
            c.m_Destroyed = true;
            if (!(c is Transform)) c.gameObject.m_Components.Remove(c);
        }

        private static void ProcessDestroys()
        {
            foreach (var d in s_Destroys.ToArray())
            {
                if (d.due >= 0 && d.due > Time.s_Time + 1e-6) continue;
                s_Destroys.Remove(d);
                DestroyNow(d.obj);
            }
        }

        internal static T Instantiate<T>(T original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            s_Loading++;
            GameObject clone = CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
            if (parent != null) clone.transform.SetParent(parent, worldPositionStays);
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            s_Loading--;
            if (s_Loading == 0)
                foreach (MonoBehaviour mb in clone.GetComponentsInChildren<MonoBehaviour>(true)) Refresh(mb);
            return original is GameObject ? (T)(Object)clone : (T)map[original];
        }

        private static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { layer = src.layer, tag = src.tag };
            go.m_ActiveSelf = src.m_ActiveSelf;
            if (src.transform is RectTransform srt)
            {
                MakeRectTransform(go);
                var rt = (RectTransform)go.transform;
                rt.anchorMin = srt.anchorMin; rt.anchorMax = srt.anchorMax;
                rt.anchoredPosition = srt.anchoredPosition; rt.sizeDelta = srt.sizeDelta;
            }
            go.transform.m_LocalPosition = src.transform.m_LocalPosition;
            go.transform.m_LocalRotation = src.transform.m_LocalRotation;
            go.transform.m_LocalScale = src.transform.m_LocalScale;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (Component c in src.m_Components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                Attach(go, copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.m_Children)
            {
                GameObject cc = CloneTree(child.gameObject, map);
                cc.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(cc.transform);
            }
            return go;
        }

        /// <summary>Copies what a scene file keeps of a component: serialized fields of scripts, the state of engine components.</summary>
        private static void CopyFields(Object src, Object dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    // For scripts, any public field is copied even if it is readonly or marked
                    // NonSerialized; Unity's Instantiate would leave such fields at the clone's
                    // initial value.
                    bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField));
                    if (!engineType && !serialized) continue;
                    object value = f.GetValue(src);
                    if (engineType && (f.IsInitOnly || (value is ICollection && !(value is Array)))) continue;
                    // Values other than engine objects and arrays of them are passed by reference,
                    // so a cloned script shares lists and Serializable class instances with its
                    // source. Unity gives the clone its own copies of serialized lists, arrays and
                    // such classes.
                    f.SetValue(dst, Remap(value, map));
                }
            }
            if (src is Behaviour b) ((Behaviour)dst).enabled = b.enabled;
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o: return map.TryGetValue(o, out Object m) ? m : o;
                case Events.UnityEventBase e: return e.Copy();
                case Array a when typeof(Object).IsAssignableFrom(a.GetType().GetElementType()):
                    var arr = (Array)a.Clone();
                    for (int i = 0; i < arr.Length; i++) arr.SetValue(Remap(arr.GetValue(i), map), i);
                    return arr;
                default: return value;
            }
        }

        // ─── frames and scenes ───

        internal static void Step()
        {
            Time.frameCount++;
            // Every frame advances time by the same preset frame length times timeScale. Unity
            // instead sets deltaTime from the real time each frame took.
            Time.s_Delta = Time.s_FrameTime * Time.timeScale;
            Time.s_Time += Time.s_Delta;
            InputSystem.InputSystem.Flush();
            RunStarts();
            s_FixedAccumulator += Time.s_Delta;
            while (s_FixedAccumulator >= Time.fixedDeltaTime - 1e-6)
            {
                s_FixedAccumulator -= Time.fixedDeltaTime;
                CallAll("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                s_FixedStep++;
                ResumeCoroutines(true);
                RunStarts();
            }
            CallAll("Update");
            ResumeCoroutines(false);
            RunInvokes();
            CallAll("LateUpdate");
            ProcessDestroys();
            if (s_PendingScene != null)
            {
                string scene = s_PendingScene;
                s_PendingScene = null;
                LoadNow(scene);
            }
        }

        internal static void RequestLoad(string name) => s_PendingScene = name;

        internal static void LoadNow(string name)
        {
            int index = s_Scenes.FindIndex(s => s.name == name);
            if (index < 0) { Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings"); return; }
            foreach (GameObject go in SceneObjects().ToArray())
                if (go.transform.parent == null && !go.m_DontDestroyOnLoad) DestroyNow(go);
            s_ActiveScene = new Scene(name);
            s_Loading++;
            try { s_Scenes[index].build(); }
            finally { s_Loading--; }
            foreach (MonoBehaviour mb in s_Behaviours.ToArray()) Refresh(mb);
            SceneManager.RaiseSceneLoaded(s_ActiveScene);
        }

        internal static void Clear()
        {
            foreach (GameObject go in s_Objects.ToArray()) DestroyNow(go);
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_PendingStart.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_Destroys.Clear();
            s_FixedAccumulator = 0;
            s_FixedStep = 0;
            s_PendingScene = null;
            s_ActiveScene = default;
            s_Loading = 0;
        }
    }
}
