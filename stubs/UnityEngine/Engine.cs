// Stands in for the engine's player loop: the host drives frames through this class, which calls
// the scripts' lifecycle methods, runs coroutines, physics and animators, and destroys objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static List<GameObject> objects = new List<GameObject>();
        static List<Component> all = new List<Component>();
        static List<Coroutine> coroutines = new List<Coroutine>();
        static List<Object> pendingDestroy = new List<Object>();
        static List<KeyValuePair<double, Object>> timedDestroy = new List<KeyValuePair<double, Object>>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static double fixedAccumulator;
        static int constructing;
        static List<Component> constructed = new List<Component>();

        /// <summary>Set by Application.Quit unless an OnApplicationQuit handler cancelled it.</summary>
        public static bool QuitRequested { get; set; }
        internal static bool quitCancelled;

        /// <summary>Runs one frame of deltaTime unscaled seconds.</summary>
        public static void Frame(float deltaTime)
        {
            Time.BeginFrame(deltaTime);
            RunStarts();
            fixedAccumulator += deltaTime * Time.timeScale;
            float step = Time.fixedDeltaTime;
            // There is no cap on fixed steps per frame, so a long deltaTime runs every step it
            // covers, whereas Unity limits this catch-up with Time.maximumDeltaTime.
            while (step > 0 && fixedAccumulator >= step * 0.9999)
            {
                fixedAccumulator -= step;
                Time.BeginFixed();
                Call("FixedUpdate");
                Physics2D.Step(step);
                Time.EndFixed();
            }
            RunStarts();
            Call("Update");
            ResumeCoroutines(false);
            foreach (var c in Snapshot()) if (c is Animator a && Live(a)) a.Tick(Time.deltaTime);
            Call("LateUpdate");
            ResumeCoroutines(true);
            for (int i = timedDestroy.Count - 1; i >= 0; i--)
                if (timedDestroy[i].Key <= Time.timeAsDouble) { pendingDestroy.Add(timedDestroy[i].Value); timedDestroy.RemoveAt(i); }
            var destroys = pendingDestroy.ToArray();
            pendingDestroy.Clear();
            foreach (var o in destroys) DestroyNow(o);
            all.RemoveAll(c => c.destroyed);
            coroutines.RemoveAll(c => c.done);
            Input.EndFrame();
        }

        /// <summary>Destroys every object and puts the engine's static state back to its start.</summary>
        public static void Reset()
        {
            foreach (var g in objects.ToArray()) if (g.tr.parentT == null) DestroyNow(g);
            objects.Clear(); all.Clear(); coroutines.Clear(); pendingDestroy.Clear(); timedDestroy.Clear();
            constructing = 0; constructed.Clear(); fixedAccumulator = 0;
            QuitRequested = false; quitCancelled = false;
            Time.Reset(); Input.Reset(); PlayerPrefs.Reset(); Random.InitState(Environment.TickCount);
            Screen.Reset(); QualitySettings.Reset(); LayerMask.Reset(); Physics2D.Reset(); Resources.Reset();
            AudioListener.volume = 1f;
        }

        internal static void Quit()
        {
            quitCancelled = false;
            foreach (var c in Snapshot()) if (c is MonoBehaviour mb && mb.go.activeInHierarchy) Send(mb, "OnApplicationQuit");
            if (!quitCancelled) QuitRequested = true;
        }

        // ---- registry ----

        internal static void Register(GameObject g)
        {
            objects.Add(g);
            g.pending = constructing > 0;
        }

        internal static IEnumerable<GameObject> LiveObjects() { return objects.Where(g => !g.destroyed).ToArray(); }

        static Component[] Snapshot() { return all.ToArray(); }

        static bool Live(Component c) { return !c.destroyed && c.enabledCalled && c.go.activeInHierarchy; }

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            if (type == typeof(GameObject)) return LiveObjects().Where(g => g.activeInHierarchy);
            return all.Where(c => !c.destroyed && type.IsInstanceOfType(c) && c.go.activeInHierarchy).ToArray();
        }

        internal static IEnumerable<T> Active<T>() where T : Component
        {
            foreach (var c in all) if (c is T t && !c.destroyed && c.IsEnabled && c.go.activeInHierarchy) yield return t;
        }

        // ---- lifecycle ----

        internal static void ComponentAdded(Component c)
        {
            all.Add(c);
            if (c.go.pending) { constructed.Add(c); return; }
            if (c.go.activeInHierarchy) Wake(c);
        }

        static void Wake(Component c)
        {
            if (c.destroyed || !c.go.activeInHierarchy) return;
            if (!c.awoken) { c.awoken = true; c.EngineAwake(); }
            if (!c.destroyed && c.IsEnabled && !c.enabledCalled && c.go.activeInHierarchy) { c.enabledCalled = true; c.EngineEnable(); }
        }

        static void Sleep(Component c)
        {
            if (!c.enabledCalled) return;
            c.enabledCalled = false;
            c.EngineDisable();
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.go == null || b.go.pending || b.destroyed || !b.go.activeInHierarchy) return;
            if (b.enabled) Wake(b); else Sleep(b);
        }

        internal static void ActiveChanged(GameObject g, bool wasActive)
        {
            if (g.pending || g.destroyed || g.isAsset) return;
            bool now = g.activeInHierarchy;
            if (now == wasActive) return;
            if (now) Activate(g); else Deactivate(g);
        }

        static void Activate(GameObject g)
        {
            if (!g.activeInHierarchy) return;
            foreach (var c in g.components.ToArray()) Wake(c);
            foreach (var t in g.tr.children.ToArray()) Activate(t.go);
        }

        static void Deactivate(GameObject g)
        {
            foreach (var c in g.components.ToArray())
            {
                Sleep(c);
                if (c is MonoBehaviour mb) StopCoroutines(mb, x => true);
            }
            foreach (var t in g.tr.children.ToArray()) Deactivate(t.go);
        }

        static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (var c in Snapshot())
                {
                    if (c.started || !c.awoken || !Live(c) || !(c is MonoBehaviour mb)) continue;
                    c.started = true;
                    any = true;
                    var m = Find(mb.GetType(), "Start", 0);
                    if (m == null) continue;
                    var r = Invoke(mb, m, null);
                    if (r is IEnumerator e) mb.StartCoroutine(e);
                }
            }
        }

        static void Call(string method)
        {
            foreach (var c in Snapshot())
                if (c is MonoBehaviour mb && Live(c) && c.started) Send(mb, method);
        }

        /// <summary>Calls a script method by name (public or not, most-derived override); false if there is none.</summary>
        internal static bool Send(MonoBehaviour mb, string name, params object[] args)
        {
            var m = Find(mb.GetType(), name, args.Length);
            if (m == null) return false;
            Invoke(mb, m, args.Length == 0 ? null : args);
            return true;
        }

        static MethodInfo Find(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (methods.TryGetValue(key, out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition);
                if (found != null) break;
            }
            methods[key] = found;
            return found;
        }

        static object Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try { return m.Invoke(mb, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object o, float t)
        {
            if ((object)o == null) return;
            if (t > 0) timedDestroy.Add(new KeyValuePair<double, Object>(Time.timeAsDouble + t, o));
            else if (!pendingDestroy.Contains(o)) pendingDestroy.Add(o);
        }

        internal static void DestroyNow(Object o)
        {
            if ((object)o == null || o.destroyed) return;
            if (o is GameObject g)
            {
                // An asset is only marked destroyed here, where Unity refuses to destroy assets
                // through Destroy and logs an error.
                if (g.isAsset) { g.destroyed = true; return; }
                if (g.activeInHierarchy) Deactivate(g);
                DestroyTree(g);
                if (g.tr.parentT != null) g.tr.parentT.children.Remove(g.tr);
                g.tr.parentT = null;
            }
            else if (o is Component c)
            {
                if (c is Transform) { DestroyNow(c.go); return; }
                Sleep(c);
                if (c is MonoBehaviour mb) StopCoroutines(mb, x => true);
                if (c.awoken) c.EngineDestroy();
                c.destroyed = true;
                c.go.components.Remove(c);
            }
            else o.destroyed = true;
        }

        static void DestroyTree(GameObject g)
        {
            foreach (var c in g.components.ToArray())
            {
                if (c is MonoBehaviour mb) StopCoroutines(mb, x => true);
                if (c.awoken) c.EngineDestroy();
                c.destroyed = true;
            }
            foreach (var t in g.tr.children.ToArray()) DestroyTree(t.go);
            g.destroyed = true;
            objects.Remove(g);
        }

        // ---- instantiate ----

        internal static Object Instantiate(Object original, Transform parent)
        {
            GameObject source = original as GameObject ?? (original as Component)?.go;
            if (source == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject clone;
            constructing++;
            try
            {
                if (source.builder != null) clone = source.builder();
                else clone = Clone(source, original, out original);
                if (parent != null) clone.tr.SetParent(parent, false);
            }
            finally { constructing--; }
            if (constructing == 0)
            {
                var woken = constructed.ToArray();
                constructed.Clear();
                foreach (var c in woken) c.go.pending = false;
                foreach (var c in woken) Wake(c);
            }
            return source.builder != null ? clone : original;
        }

        /// <summary>Deep-copies the hierarchy; references to objects inside it point to their copies.</summary>
        static GameObject Clone(GameObject source, Object wanted, out Object wantedCopy)
        {
            var map = new Dictionary<Object, Object>();
            var root = CopyTree(source, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            wantedCopy = map[wanted];
            return root;
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var g = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            map[source] = g;
            foreach (var c in source.components)
            {
                if (c is Transform t)
                {
                    var nt = g.AddComponent(t.GetType()) as Transform;
                    nt.localPosition = t.localPosition; nt.localRotation = t.localRotation; nt.localScale = t.localScale;
                    if (t is RectTransform rt) { ((RectTransform)nt).sizeDelta = rt.sizeDelta; ((RectTransform)nt).pivot = rt.pivot; }
                    map[t] = nt;
                }
                else map[c] = g.AddComponent(c.GetType());
            }
            foreach (var child in source.tr.children)
            {
                var cg = CopyTree(child.go, map);
                cg.tr.SetParent(g.tr, false);
            }
            if (!source.activeSelf) g.SetActive(false);
            return g;
        }

        /// <summary>Copies what the engine would serialize: public fields of scripts and the engine components' own state.</summary>
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
            for (var t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    // Non-public fields of scripts from other assemblies are never copied, even
                    // with SerializeField, which Unity would serialize and so copy on Instantiate.
                    if (!f.IsPublic && t.Assembly != typeof(Engine).Assembly) continue;
                    var value = f.GetValue(from);
                    // The copy gets a new empty event of the same type, so persistent listeners
                    // are lost, unlike Unity, which copies an event's persistent listeners.
                    if (value is UnityEngine.Events.UnityEventBase) value = Activator.CreateInstance(value.GetType());
                    f.SetValue(to, Remap(value, map));
                }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var copy) ? copy : o;
            if (value is Array arr)
            {
                var na = (Array)arr.Clone();
                for (int i = 0; i < na.Length; i++) na.SetValue(Remap(na.GetValue(i), map), i);
                return na;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) nl.Add(Remap(item, map));
                return nl;
            }
            // Any other reference, such as an instance of a plain serializable class, is shared by
            // the original and the copy, where Unity gives the copy its own deep copy.
            return value;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.destroyed || !owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines) if (c.owner == (object)owner && !c.done && which(c)) c.done = true;
        }

        static void Step(Coroutine c)
        {
            while (true)
            {
                c.waitingFor = null;
                if (c.owner.destroyed) c.done = true;
                if (c.done) return;
                bool more;
                try { more = c.routine.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; }
                if (c.done) return;
                if (!more)
                {
                    c.done = true;
                    var waiters = c.waiters.ToArray();
                    c.waiters.Clear();
                    foreach (var w in waiters) Step(w);
                    return;
                }
                object y = c.routine.Current;
                if (y is IEnumerator e2) y = c.owner.StartCoroutine(e2);
                if (y is Coroutine child)
                {
                    if (child.done) continue;
                    c.waitingFor = child;
                    child.waiters.Add(c);
                    return;
                }
                c.waitingFor = y;
                c.yieldFrame = Time.frameCount;
                if (y is WaitForSeconds w2) c.resumeAt = Time.timeAsDouble + w2.seconds;
                return;
            }
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done || c.waitingFor is Coroutine) continue;
                if (endOfFrame != c.waitingFor is WaitForEndOfFrame) continue;
                if (!endOfFrame && c.yieldFrame >= Time.frameCount) continue;
                if (c.waitingFor is WaitForSeconds && Time.timeAsDouble < c.resumeAt - 1e-5) continue;
                Step(c);
            }
        }
    }
}
