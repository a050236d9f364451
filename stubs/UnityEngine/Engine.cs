// Stand-in for Unity's engine: the player loop (lifecycle messages, coroutines, Destroy, scenes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The player: runs frames, sends the lifecycle messages and loads registered scenes.</summary>
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<float, Object>> destroyQueue = new List<KeyValuePair<float, Object>>();
        static readonly Dictionary<int, Func<IEnumerable<GameObject>>> scenes = new Dictionary<int, Func<IEnumerable<GameObject>>>();
        static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
        static List<Component> pendingAwake;
        internal static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static int frame;
        public static bool Quitting { get; private set; }

        /// <summary>Registers the root objects a scene index creates (what Unity reads from the scene file).</summary>
        public static void RegisterScene(int index, Func<IEnumerable<GameObject>> build) { scenes[index] = build; }

        /// <summary>A scene object's reference field that the scene leaves empty: the blank fill keeps it null.</summary>
        public static void KeepNull(Component component, string field) { Prefabs.KeepNull(component, field); }

        /// <summary>Builds a registered scene: creates its objects, fills blank references, then wakes them.</summary>
        public static void LoadScene(int index)
        {
            foreach (GameObject g in objects.ToArray())
                if (g.transform.parent == null && !g.keepOnLoad && !g.isAsset) DestroyNow(g);
            List<GameObject> roots;
            using (Batch())
            {
                roots = scenes[index]().ToList();
                Prefabs.FillBlanks(roots.ToArray());
                foreach (GameObject root in roots) pendingAwake.AddRange(root.GetComponentsInChildren<Component>(true));
            }
        }

        /// <summary>Holds Awake/OnEnable while objects are built and wired, then sends them in order.</summary>
        internal static IDisposable Batch()
        {
            if (pendingAwake != null) return new BatchEnd(null);
            pendingAwake = new List<Component>();
            return new BatchEnd(pendingAwake);
        }

        sealed class BatchEnd : IDisposable
        {
            readonly List<Component> queued;
            public BatchEnd(List<Component> queued) { this.queued = queued; }
            public void Dispose()
            {
                if (queued == null) return;
                pendingAwake = null;
                foreach (Component c in queued.Distinct().ToList()) if (!c.isDestroyed && c.go.activeInHierarchy) Wake(c);
            }
        }

        internal static void WakeTree(GameObject g)
        {
            if (pendingAwake != null) pendingAwake.AddRange(g.GetComponentsInChildren<Component>(true));
            else Wake(g);
        }

        static void Wake(GameObject g)
        {
            if (!g.activeInHierarchy) return;
            foreach (Component c in g.components.ToArray()) Wake(c);
            foreach (Transform child in g.transform.children.ToArray()) Wake(child.gameObject);
        }

        static void Wake(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb == null || mb.isDestroyed || !mb.go.activeInHierarchy) return;
            if (!mb.awoken) { mb.awoken = true; Send(mb, "Awake"); }
            if (mb.enabled && !mb.enableSent && !mb.isDestroyed && mb.go.activeInHierarchy) { mb.enableSent = true; Send(mb, "OnEnable"); }
        }

        static void Sleep(GameObject g)
        {
            foreach (Component c in g.components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb != null && mb.enableSent) { mb.enableSent = false; Send(mb, "OnDisable"); }
                if (mb != null) StopCoroutines(mb, co => true);
            }
            foreach (Transform child in g.transform.children.ToArray()) if (child.go.activeFlag) Sleep(child.gameObject);
        }

        internal static void Register(GameObject g) { objects.Add(g); }
        internal static IEnumerable<GameObject> LiveObjects() { return objects.Where(g => !g.isDestroyed && !g.isAsset).ToArray(); }

        internal static void ComponentAdded(Component c)
        {
            if (c.go.isAsset) return;
            if (pendingAwake != null) { pendingAwake.Add(c); return; }
            Wake(c);
        }

        internal static void ActivationChanged(GameObject g, bool wasActive)
        {
            if (g.isAsset || pendingAwake != null) return;
            bool now = g.activeInHierarchy;
            if (now && !wasActive) Wake(g);
            else if (!now && wasActive) Sleep(g);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            var mb = b as MonoBehaviour;
            if (mb == null || !mb.awoken || !mb.go.activeInHierarchy) return;
            if (mb.enabled && !mb.enableSent) { mb.enableSent = true; Send(mb, "OnEnable"); }
            else if (!mb.enabled && mb.enableSent) { mb.enableSent = false; Send(mb, "OnDisable"); }
        }

        internal static void KeepOnLoad(Object o)
        {
            GameObject g = o as GameObject ?? (o as Component)?.go;
            if (g != null) g.transform.root.go.keepOnLoad = true;
            foreach (GameObject d in objects) if (d.transform.root.go.keepOnLoad) d.keepOnLoad = true;
        }

        // ---------------------------------------------------------------- messages
        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + "." + name;
            MethodInfo m;
            if (methodCache.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                if (m != null) break;
            }
            methodCache[key] = m;
            return m;
        }

        static void Send(MonoBehaviour mb, string name, object arg = null) { Message(mb, name, arg); }

        internal static bool Message(Component c, string name, object arg)
        {
            MethodInfo m = FindMethod(c.GetType(), name);
            if (m == null) return false;
            try
            {
                object result = m.Invoke(c, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (result is IEnumerator && c is MonoBehaviour) StartCoroutine((MonoBehaviour)c, (IEnumerator)result, null);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }

        /// <summary>Sends a message to every live behaviour, e.g. OnApplicationPause.</summary>
        public static void Broadcast(string name, object arg = null)
        {
            foreach (GameObject g in LiveObjects())
                foreach (Component c in g.components.ToArray())
                    if (c is MonoBehaviour && !c.isDestroyed && ((MonoBehaviour)c).awoken) Message(c, name, arg);
        }

        // ---------------------------------------------------------------- frames
        /// <summary>Runs one frame: posted actions, Start, Update, coroutines, Invoke, LateUpdate, end of frame, Destroy.</summary>
        public static void RunFrame()
        {
            // No FixedUpdate message and no physics step are ever sent in this stub's frame,
            // unlike Unity, which runs FixedUpdate at its fixed timestep before Update.
            frame++;
            Time.Advance();
            MainThread.RunPending();
            AsyncOperation.StepAll();
            Input.BeginFrame();
            var live = LiveBehaviours();
            foreach (MonoBehaviour mb in live)
                if (!mb.started && mb.isActiveAndEnabled && mb.awoken) { mb.started = true; Send(mb, "Start"); }
            foreach (MonoBehaviour mb in live)
                if (mb.started && !mb.isDestroyed && mb.isActiveAndEnabled) Send(mb, "Update");
            StepCoroutines(false);
            foreach (MonoBehaviour mb in live)
                if (mb.started && !mb.isDestroyed && mb.isActiveAndEnabled) Send(mb, "LateUpdate");
            StepCoroutines(true);
            RunDestroyQueue();
            Input.EndFrame();
        }

        static List<MonoBehaviour> LiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject g in objects.ToArray())
                if (!g.isDestroyed && !g.isAsset)
                    foreach (Component c in g.components) if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
            return list;
        }

        /// <summary>Quits like the player: OnApplicationQuit to every behaviour.</summary>
        public static void Quit() { if (Quitting) return; Quitting = true; Broadcast("OnApplicationQuit"); }

        // ---------------------------------------------------------------- destroy
        internal static void Destroy(Object o, float delay)
        {
            if (ReferenceEquals(o, null)) return;
            destroyQueue.Add(new KeyValuePair<float, Object>(Time.time + delay, o));
        }

        static void RunDestroyQueue()
        {
            var due = destroyQueue.Where(p => p.Key <= Time.time).ToList();
            foreach (var p in due) { destroyQueue.Remove(p); DestroyNow(p.Value); }
        }

        internal static void DestroyNow(Object o)
        {
            if (ReferenceEquals(o, null) || o.isDestroyed) return;
            var g = o as GameObject;
            if (g != null)
            {
                if (g.activeInHierarchy) Sleep(g);
                DestroyTree(g);
                if (g.transform.parentTransform != null) g.transform.parentTransform.children.Remove(g.transform);
                return;
            }
            var c = o as Component;
            if (c != null)
            {
                var mb = c as MonoBehaviour;
                if (mb != null && mb.enableSent) { mb.enableSent = false; Send(mb, "OnDisable"); }
                if (mb != null) { StopCoroutines(mb, co => true); if (mb.awoken) Send(mb, "OnDestroy"); }
                c.isDestroyed = true;
                c.go.components.Remove(c);
                return;
            }
            o.isDestroyed = true;
        }

        static void DestroyTree(GameObject g)
        {
            foreach (Transform child in g.transform.children.ToArray()) DestroyTree(child.gameObject);
            foreach (Component c in g.components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb != null) { StopCoroutines(mb, co => true); if (mb.awoken) Send(mb, "OnDestroy"); }
                c.isDestroyed = true;
            }
            g.isDestroyed = true;
            objects.Remove(g);
        }

        // ---------------------------------------------------------------- coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, root = routine, methodName = methodName };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine co in coroutines.ToArray())
                if (co.owner == (object)owner && which(co)) { co.done = true; coroutines.Remove(co); }
        }

        static void Step(Coroutine co)
        {
            co.lastFrame = frame;
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); return; }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator) { co.stack.Push((IEnumerator)y); continue; }
                co.wait = y;
                co.resumeAt = y is WaitForSeconds ? Time.time + ((WaitForSeconds)y).seconds : 0f;
                return;
            }
        }

        static void Finish(Coroutine co) { co.done = true; coroutines.Remove(co); }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            object w = co.wait;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (co.lastFrame == frame) return false;
            // With no fixed step in this stub, a WaitForFixedUpdate wait resumes in the next
            // frame's normal coroutine pass, like a null wait; in Unity it resumes after the next
            // FixedUpdate.
            if (w == null || w is WaitForFixedUpdate) return true;
            if (w is WaitForSeconds) return Time.time >= co.resumeAt;
            if (w is Coroutine) return ((Coroutine)w).done;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            if (w is CustomYieldInstruction) return !((CustomYieldInstruction)w).keepWaiting;
            return true;
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
                if (!co.done && !co.owner.isDestroyed && Ready(co, endOfFrame)) Step(co);
        }
    }

    /// <summary>Queues work for the main thread; it runs at the start of the next frame.</summary>
    public static class MainThread
    {
        static readonly List<Action> pending = new List<Action>();
        public static void Post(Action action) { lock (pending) pending.Add(action); }
        internal static void RunPending()
        {
            Action[] now;
            lock (pending) { now = pending.ToArray(); pending.Clear(); }
            foreach (Action a in now)
            {
                try { a(); } catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public static class Time
    {
        static double lastRealTime;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale = 1f;
        public static float maximumDeltaTime = 1f / 3f;
        public static float realtimeSinceStartup { get { return (float)Engine.clock.Elapsed.TotalSeconds; } }
        internal static void Advance()
        {
            double now = Engine.clock.Elapsed.TotalSeconds;
            // unscaledDeltaTime is capped by maximumDeltaTime in this stub as well; in Unity that
            // cap limits only deltaTime, and unscaledDeltaTime reports the real frame interval.
            unscaledDeltaTime = (float)Math.Min(now - lastRealTime, maximumDeltaTime);
            lastRealTime = now;
            deltaTime = unscaledDeltaTime * timeScale;
            time += deltaTime;
        }
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float resumeAt;
        internal int lastFrame;
        internal bool done;
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    /// <summary>A scene load: built in the background, activated once allowSceneActivation is set.</summary>
    public class AsyncOperation : YieldInstruction
    {
        static readonly List<AsyncOperation> running = new List<AsyncOperation>();
        internal int sceneIndex = -1;
        internal int frames;
        public bool allowSceneActivation = true;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }

        internal static AsyncOperation LoadScene(int index)
        {
            var op = new AsyncOperation { sceneIndex = index };
            running.Add(op);
            return op;
        }

        internal static void StepAll()
        {
            foreach (AsyncOperation op in running.ToArray())
            {
                op.frames++;
                // Progress here is a fixed 0.1 per frame, capped at 0.9, and nothing loads in the
                // background; in Unity progress follows the actual loading work done across
                // frames.
                op.progress = Math.Min(0.9f, op.frames * 0.1f);
                if (op.progress >= 0.9f && op.allowSceneActivation)
                {
                    running.Remove(op);
                    // The whole scene is built in this one synchronous call on the frame that
                    // activation is allowed, rather than having been loaded in the background
                    // beforehand as in Unity.
                    Engine.LoadScene(op.sceneIndex);
                    op.progress = 1f;
                    op.isDone = true;
                }
            }
        }
    }
}
