// Stand-in for the Unity engine (not the engine): the player loop that a host drives.
// Start runs the [RuntimeInitializeOnLoadMethod] methods once and makes the calling thread the main
// thread, with a SynchronizationContext so that async code resumes on the frame loop. Each Frame runs
// the posted continuations, the queued clicks on UI buttons, Start, Update, the FrameUpdate handlers,
// the coroutines and OnGUI, whose drawing is the screen.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine.StandIn
{
    public static class Player
    {
        private const BindingFlags k_Methods = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly object s_Lock = new object();
        private static readonly List<GameObject> s_Objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_ToStart = new List<MonoBehaviour>();
        private static readonly HashSet<MonoBehaviour> s_Started = new HashSet<MonoBehaviour>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<string> s_Clicks = new List<string>();
        private static readonly List<string> s_Drawn = new List<string>();
        private static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        private static readonly MainThreadContext s_Context = new MainThreadContext();
        private static bool s_IsStarted;
        private static bool s_InGUI;

        /// <summary>The main thread: the last thread that started the player or ran a frame.</summary>
        internal static Thread MainThread { get; private set; }

        /// <summary>The text that OnGUI drew in the last frame, one drawn item a line.</summary>
        public static string ScreenText { get; private set; } = string.Empty;

        /// <summary>Target time of one frame, in seconds.</summary>
        internal static double FrameTime = 0.01;

        internal static double Now => s_Clock.Elapsed.TotalSeconds;

        /// <summary>Raised on the main thread once a frame, after the behaviours' Update: the hook for
        /// code that waits frame by frame, such as the async helpers' player loop.</summary>
        public static event Action FrameUpdate;

        /// <summary>
        /// Every [RuntimeInitializeOnLoadMethod] method runs here together, on the first call.
        /// Unity runs each one at the load stage its attribute names, some before and some after
        /// the first scene loads.
        /// </summary>
        public static void Start()
        {
            BindMainThread();
            if (s_IsStarted)
                return;
            s_IsStarted = true;
            foreach (var method in InitializeOnLoadMethods())
            {
                try { method.Invoke(null, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }

        private static IEnumerable<MethodInfo> InitializeOnLoadMethods()
        {
            var engine = typeof(Player).Assembly.GetName().Name;
            foreach (var path in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                Assembly assembly;
                try
                {
                    var name = AssemblyName.GetAssemblyName(path);
                    assembly = Assembly.Load(name);
                    if (!assembly.GetReferencedAssemblies().Any(a => a.Name == engine))
                        continue;
                }
                catch (Exception) { continue; }
                foreach (var type in assembly.GetTypes())
                foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false))
                        yield return method;
            }
        }

        private static void BindMainThread()
        {
            MainThread = Thread.CurrentThread;
            if (SynchronizationContext.Current != s_Context)
                SynchronizationContext.SetSynchronizationContext(s_Context);
        }

        /// <summary>Runs one frame.</summary>
        internal static void Frame()
        {
            BindMainThread();
            Time.BeginFrame(Now);
            s_Context.Run();
            ClickButtons();

            foreach (var behaviour in s_ToStart.ToArray())
            {
                if (!IsRunning(behaviour))
                    continue;
                s_ToStart.Remove(behaviour);
                s_Started.Add(behaviour);
                Send(behaviour, "Start");
            }

            // Update is the only message sent each frame. Unity also sends FixedUpdate and
            // LateUpdate, which this loop never calls.
            foreach (var behaviour in Behaviours())
                if (s_Started.Contains(behaviour))
                    Send(behaviour, "Update");

            try { FrameUpdate?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }

            foreach (var coroutine in s_Coroutines.ToArray())
                Step(coroutine);
            s_Coroutines.RemoveAll(c => c.m_Done);

            s_Drawn.Clear();
            s_InGUI = true;
            // OnGUI is sent once a frame here. Unity sends it once for each GUI event, with at
            // least a layout pass and a repaint pass every frame.
            foreach (var behaviour in Behaviours())
                Send(behaviour, "OnGUI");
            s_InGUI = false;
            ScreenText = string.Join("\n", s_Drawn);
            lock (s_Lock)
                s_Clicks.Clear();
        }

        /// <summary>Runs frames until the condition holds or the time is up; false when it timed out.</summary>
        public static bool RunUntil(Func<bool> condition, double timeoutSeconds = 30)
        {
            var end = Now + timeoutSeconds;
            while (true)
            {
                var start = Now;
                Frame();
                if (condition())
                    return true;
                if (Now > end)
                    return false;
                var wait = FrameTime - (Now - start);
                if (wait > 0)
                    s_Context.Wait(TimeSpan.FromSeconds(wait));
            }
        }

        /// <summary>Queues a click on the button with this label: the next frame clicks the UI Button whose
        /// GameObject has that name or that holds a Text with it, else its GUI sees the click.</summary>
        public static void Click(string label)
        {
            lock (s_Lock)
                s_Clicks.Add(label);
        }

        private static void ClickButtons()
        {
            string[] clicks;
            lock (s_Lock)
                clicks = s_Clicks.ToArray();
            foreach (var label in clicks)
            {
                var button = Behaviours().OfType<UI.Button>().FirstOrDefault(b => b.interactable &&
                    (b.gameObject.name == label || b.GetComponentsInChildren<UI.Text>().Any(t => t.text == label)));
                if (button == null)
                    continue;
                TakeClick(label);
                try { button.onClick.Invoke(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static bool TakeClick(string label)
        {
            lock (s_Lock)
                return s_Clicks.Remove(label);
        }

        internal static void Draw(string text)
        {
            if (s_InGUI && !string.IsNullOrEmpty(text))
                s_Drawn.Add(text);
        }

        internal static void Post(Action action) => s_Context.Post(_ => action(), null);

        internal static void Register(GameObject go) => s_Objects.Add(go);

        internal static void Unregister(GameObject go) => s_Objects.Remove(go);

        internal static IEnumerable<GameObject> Objects => s_Objects.ToArray();

        private static IEnumerable<MonoBehaviour> Behaviours() =>
            s_Objects.ToArray().SelectMany(o => o.m_Components.ToArray()).OfType<MonoBehaviour>().Where(IsRunning).ToArray();

        private static bool IsRunning(MonoBehaviour b) => b && b.enabled && b.gameObject.activeInHierarchy;

        internal static void Awake(MonoBehaviour behaviour)
        {
            Send(behaviour, "Awake");
            s_ToStart.Add(behaviour);
        }

        internal static void Destroy(MonoBehaviour behaviour)
        {
            StopCoroutines(behaviour);
            s_ToStart.Remove(behaviour);
            s_Started.Remove(behaviour);
            Send(behaviour, "OnDestroy");
        }

        private static readonly ConcurrentDictionary<(Type, string), MethodInfo> s_Messages = new ConcurrentDictionary<(Type, string), MethodInfo>();

        /// <summary>The method that receives a message: the most derived one of that name, looked up once a type.</summary>
        private static MethodInfo FindMessage((Type type, string message) key)
        {
            for (var type = key.type; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var method = type.GetMethod(key.message, k_Methods | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                    return method;
            }
            return null;
        }

        private static void Send(MonoBehaviour behaviour, string message)
        {
            var method = s_Messages.GetOrAdd((behaviour.GetType(), message), FindMessage);
            if (method == null)
                return;
            try
            {
                var result = method.Invoke(behaviour, null);
                if (result is IEnumerator routine)
                    StartCoroutine(behaviour, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        /// <summary>
        /// The coroutine starts even when its owner's GameObject is inactive. Unity refuses to
        /// start one on an inactive GameObject and logs an error.
        /// </summary>
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            s_Coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in s_Coroutines)
                if (c.m_Owner == (object)owner)
                    c.Stop();
        }

        private static readonly object s_NextFrame = new object();

        private static void Step(Coroutine c)
        {
            if (c.m_Done)
                return;
            // Only a destroyed owner ends the coroutine here. Unity also stops all of a
            // behaviour's coroutines when its GameObject is deactivated, which this stub does not
            // do.
            if (!c.m_Owner)
            {
                c.Stop();
                return;
            }
            while (true)
            {
                switch (c.m_Waiting)
                {
                    case null:
                        break;
                    case WaitForSeconds _ when Now < c.m_WakeTime:
                    case AsyncOperation op when !op.isDone:
                    case Coroutine inner when !inner.m_Done:
                        return;
                    case object waiting when waiting == s_NextFrame && c.m_WakeTime >= Time.frameCount:
                        return;
                }
                c.m_Waiting = null;

                var top = c.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.Stop();
                    return;
                }
                if (!moved)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0)
                    {
                        c.Stop();
                        return;
                    }
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        c.m_Stack.Push(nested);
                        continue;
                    // The wake time comes from the real-time clock Now. Unity's WaitForSeconds
                    // counts scaled game time, which Time.timeScale slows or stops.
                    case WaitForSeconds wait:
                        c.m_Waiting = wait;
                        c.m_WakeTime = Now + wait.m_Seconds;
                        return;
                    case null:
                        c.m_Waiting = s_NextFrame;
                        c.m_WakeTime = Time.frameCount;
                        return;
                    default:
                        c.m_Waiting = top.Current;
                        if (!(top.Current is YieldInstruction))
                        {
                            c.m_Waiting = s_NextFrame;
                            c.m_WakeTime = Time.frameCount;
                        }
                        return;
                }
            }
        }

        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> m_Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            private readonly AutoResetEvent m_Posted = new AutoResetEvent(false);

            public override void Post(SendOrPostCallback d, object state)
            {
                m_Queue.Enqueue((d, state));
                m_Posted.Set();
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == MainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    Post(s => { try { d(s); } finally { done.Set(); } }, state);
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;

            internal void Wait(TimeSpan time) => m_Posted.WaitOne(time);

            internal void Run()
            {
                for (var n = m_Queue.Count; n > 0 && m_Queue.TryDequeue(out var item); n--)
                {
                    try { item.Item1(item.Item2); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }
}
