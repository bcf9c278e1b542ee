// A plain stand-in for the Unity engine, written for these scripts: the scene's root objects,
// the messages sent to scripts (found by name through reflection, whatever their access) and
// the frame loop. EngineLoop itself exists only in this stand-in; the host calls it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>Runs frames: posted work, Start, Update, LateUpdate, then the frame's Destroy calls.</summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly FrameContext context = new FrameContext();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static double lastFrameSeconds = -1;
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>The context of the thread running frames: posted work runs at the start of the next frame.</summary>
        public static SynchronizationContext Context => context;

        /// <summary>Makes the calling thread the one that runs frames.</summary>
        public static void Attach() => SynchronizationContext.SetSynchronizationContext(context);

        /// <summary>Runs one frame; deltaTime is the real time since the previous one (at most 0.1 s).</summary>
        public static void RunFrame()
        {
            double now = clock.Elapsed.TotalSeconds;
            RunFrame(lastFrameSeconds < 0 ? 1f / 60f : (float)Math.Min(now - lastFrameSeconds, 0.1));
        }

        /// <summary>Runs one frame with the given deltaTime (for tests that need a steady clock).</summary>
        public static void RunFrame(float deltaTime)
        {
            Attach();
            lastFrameSeconds = clock.Elapsed.TotalSeconds;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            context.RunPosted();
            foreach (Behaviour b in Collect(false))
            {
                if (b.live && !b.started)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            foreach (string message in new[] { "Update", "LateUpdate" })
            {
                foreach (Behaviour b in Collect(true))
                {
                    if (b.live)
                    {
                        Send(b, message);
                    }
                }
            }
            while (pendingDestroy.Count > 0)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                Array.ForEach(batch, DestroyNow);
            }
        }

        /// <summary>
        /// For tests: destroys every root object at once, forgets prefabs, loaded assets, posted work
        /// and the last opened URL, and resets Time. PlayerPrefs are kept.
        /// </summary>
        public static void Reset()
        {
            Array.ForEach(roots.ToArray(), DestroyNow);
            pendingDestroy.Clear();
            context.Clear();
            Resources.Clear();
            Application.LastOpenedUrl = null;
            Time.deltaTime = 0f;
            Time.time = 0f;
            lastFrameSeconds = -1;
        }

        /// <summary>The scene's root objects in creation order.</summary>
        public static IReadOnlyList<GameObject> GetRootObjects() => roots.ToArray();

        internal static void QueueDestroy(Object obj) => pendingDestroy.Add(obj);

        /// <summary>The live (enabled, on active objects) behaviours that have or have not started.</summary>
        private static List<Behaviour> Collect(bool started)
        {
            var found = new List<Behaviour>();
            roots.ForEach(root => Collect(root, started, found));
            return found;
        }

        private static void Collect(GameObject go, bool started, List<Behaviour> found)
        {
            if (go.activeSelf)
            {
                found.AddRange(go.components.OfType<Behaviour>().Where(b => b.live && b.started == started));
                go.children.ForEach(child => Collect(child, started, found));
            }
        }

        internal static void ActiveChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (now && !was)
            {
                Activate(go);
            }
            else if (was && !now)
            {
                Deactivate(go);
            }
        }

        /// <summary>Awake (once) and OnEnable on each component in order, then the same for active children.</summary>
        internal static void Activate(GameObject go)
        {
            Array.ForEach(go.components.OfType<Behaviour>().ToArray(), Enable);
            Array.ForEach(go.children.Where(child => child.activeInHierarchy).ToArray(), Activate);
        }

        private static void Deactivate(GameObject go)
        {
            Array.ForEach(go.components.OfType<Behaviour>().ToArray(), Disable);
            Array.ForEach(go.children.ToArray(), Deactivate);
        }

        internal static void Enable(Behaviour b)
        {
            if (!b.awoken && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b.live && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.live = true;
                Send(b, "OnEnable");
            }
        }

        internal static void Disable(Behaviour b)
        {
            if (b.live)
            {
                b.live = false;
                Send(b, "OnDisable");
            }
        }

        /// <summary>OnDisable where enabled and active, OnDestroy where awoken, then gone.</summary>
        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                {
                    Deactivate(go);
                }
                SendDestroy(go);
                go.Detach();
                MarkDestroyed(go);
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is Behaviour b)
                {
                    Disable(b);
                }
                if (c.awoken)
                {
                    Send(c, "OnDestroy");
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
        }

        private static void SendDestroy(GameObject go)
        {
            Array.ForEach(go.components.Where(c => c.awoken && !c.destroyed).ToArray(), c => Send(c, "OnDestroy"));
            Array.ForEach(go.children.ToArray(), SendDestroy);
        }

        private static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            go.components.ForEach(c => c.destroyed = true);
            go.children.ForEach(MarkDestroyed);
        }

        private static void Send(Component c, string message)
        {
            MethodInfo method = FindMethod(c.GetType(), message, 0);
            if (method != null)
            {
                Invoke(c, method, null);
            }
        }

        /// <summary>Calls the named method on every script of an active object, with the value when one is given.</summary>
        internal static void SendMessage(GameObject go, string message, bool hasValue, object value)
        {
            if (!go.activeInHierarchy)
            {
                return;
            }
            bool received = false;
            foreach (Component c in go.components.ToArray())
            {
                if (go.destroyed || c.destroyed || !(c is MonoBehaviour))
                {
                    continue;
                }
                MethodInfo method = hasValue ? FindMethod(c.GetType(), message, 1) : null;
                Type parameter = method?.GetParameters()[0].ParameterType;
                if (method != null && (value == null ? parameter.IsValueType : !parameter.IsInstanceOfType(value)))
                {
                    method = null;
                }
                object[] args = method == null ? null : new[] { value };
                method = method ?? FindMethod(c.GetType(), message, 0);
                if (method != null)
                {
                    received = true;
                    Invoke(c, method, args);
                }
            }
            if (!received && !go.destroyed)
            {
                Debug.LogError("SendMessage " + message + " has no receiver");
            }
        }

        private static void Invoke(Component c, MethodInfo method, object[] args)
        {
            try
            {
                method.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, c);
            }
            catch (Exception e)
            {
                Debug.LogException(e, c);
            }
        }

        /// <summary>A method of that name and parameter count, of any access, on the script's type or a base type.</summary>
        private static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            if (methods.TryGetValue((type, name, parameterCount), out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; found == null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                found = Array.Find(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                    m => m.Name == name && !m.ContainsGenericParameters && m.GetParameters().Length == parameterCount);
            }
            return methods[(type, name, parameterCount)] = found;
        }

        /// <summary>Queues posted work for the next frame; Send runs at once.</summary>
        private sealed class FrameContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;
            public void Clear() => posted.Clear();

            /// <summary>Runs the work posted before this call; work posted meanwhile waits for the next frame.</summary>
            public void RunPosted()
            {
                for (int n = posted.Count; n > 0 && posted.TryDequeue(out var work); n--)
                {
                    try
                    {
                        work.Item1(work.Item2);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
