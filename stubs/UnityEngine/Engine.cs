// Stand-in for the Unity engine (UnityEngine): the player loop. Engine.RunFrame runs one frame in
// Unity's order; lifecycle messages, coroutines, Invoke, deferred Destroy and Time live here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Every frame here lasts exactly this long, while Unity's frames last the measured real
        /// time between them.
        /// </summary>
        public const float FrameTime = 1f / 60f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Invocation> invokes = new List<Invocation>();
        private static readonly List<Object> toDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static int frame;
        internal static double time, fixedTime, levelLoadTime;
        internal static bool inFrame, inFixedStep;
        internal static int pendingScene = -1;
        private static int fixedSteps;

        private class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public double due;
        }

        /// <summary>
        /// One frame: pending Starts, the fixed steps (FixedUpdate, physics, WaitForFixedUpdate),
        /// pending Starts, Update, coroutines, LateUpdate, Invoke timers, end-of-frame waits,
        /// deferred Destroy, then a pending scene load.
        /// </summary>
        public static void RunFrame()
        {
            inFrame = true;
            frame++;
            time = frame / 60.0;
            Input.NextFrame();
            RunStarts();
            // Fixed steps follow from simulated time alone, so the pattern never varies: frame 1
            // (0.0167 s) gets no step, frame 2 (0.0333 s) runs the step at 0.02, and frame 3 (0.05
            // s) runs the one at 0.04. That gives five steps in every six frames, or 50 a second
            // at 60 frames; Unity instead derives the count from real elapsed time.
            while ((fixedSteps + 1) * 0.02 <= time + 1e-9)
            {
                fixedTime = ++fixedSteps * 0.02;
                inFixedStep = true;
                Call("FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
                Resume(c => c.wait is WaitForFixedUpdate);
                inFixedStep = false;
            }
            RunStarts();
            Call("Update");
            Resume(Ready);
            Call("LateUpdate");
            RunInvokes();
            Resume(c => c.wait is WaitForEndOfFrame);
            DestroyPending();
            inFrame = false;
            if (pendingScene >= 0)
            {
                int index = pendingScene;
                pendingScene = -1;
                SceneManager.Load(index);
            }
        }

        /// <summary>Takes root and its later children out of the scene: no lifecycle, no Find.</summary>
        public static void MakePrefab(GameObject root) => root.prefab = true;

        private static void RunStarts()
        {
            while (pendingStarts.Count > 0)
            {
                var behaviour = pendingStarts[0];
                pendingStarts.RemoveAt(0);
                if (behaviour.started || !behaviour.live || behaviour.destroyed)
                    continue;
                behaviour.started = true;
                Send(behaviour, "Start");
            }
        }

        private static void Call(string message)
        {
            foreach (var behaviour in behaviours.ToArray())
                if (behaviour.live && behaviour.started && !behaviour.destroyed)
                    Send(behaviour, message);
        }

        // Lifecycle

        internal static void Refresh(GameObject go)
        {
            foreach (var component in go.components.ToArray())
                if (component is MonoBehaviour behaviour)
                    Refresh(behaviour);
            foreach (var child in go.transform.children.ToArray())
                Refresh(child.gameObject);
        }

        /// <summary>Awake on the first live moment, then OnEnable/OnDisable as live-and-enabled changes.</summary>
        internal static void Refresh(MonoBehaviour behaviour)
        {
            if (behaviour.destroyed)
                return;
            if (behaviour.gameObject.Live && !behaviour.awoken)
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }
            bool on = behaviour.enabled && behaviour.gameObject.Live && !behaviour.destroyed;
            if (on && !behaviour.live)
            {
                behaviour.live = true;
                Send(behaviour, "OnEnable");
                if (!behaviour.started)
                    pendingStarts.Add(behaviour);
            }
            else if (!on && behaviour.live)
            {
                behaviour.live = false;
                Send(behaviour, "OnDisable");
            }
            if (!behaviour.gameObject.Live)
                StopCoroutines(behaviour);
        }

        /// <summary>Finds a message by name, private too, through the script's base classes.</summary>
        private static MethodInfo Method(Type type, string name, bool withCollider)
        {
            if (!methods.TryGetValue((type, name), out var method))
            {
                var parameters = withCollider ? new[] { typeof(Collider) } : Type.EmptyTypes;
                for (var t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
                methods[(type, name)] = method;
            }
            return method;
        }

        /// <summary>Calls the message if the script has it; an IEnumerator result runs as a coroutine.</summary>
        internal static bool Send(MonoBehaviour behaviour, string name, Collider other = null)
        {
            var method = Method(behaviour.GetType(), name, !(other is null));
            if (method == null)
                return false;
            try
            {
                if (method.Invoke(behaviour, other is null ? null : new object[] { other }) is IEnumerator routine)
                    behaviour.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
            return true;
        }

        /// <summary>Trigger messages go to every awoken script of the object, disabled ones too.</summary>
        internal static void SendAll(GameObject go, string name, Collider other)
        {
            foreach (var component in go.components.ToArray())
                if (component is MonoBehaviour behaviour && behaviour.awoken && !behaviour.destroyed)
                    Send(behaviour, name, other);
        }

        // Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.Live)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine { owner = owner };
            coroutine.stack.Push(routine);
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var coroutine in coroutines)
                if (ReferenceEquals(coroutine.owner, owner))
                    coroutine.done = true;
        }

        /// <summary>Runs to the next yield; a yielded IEnumerator (WaitUntil too) runs nested at once.</summary>
        private static void Step(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0)
                {
                    c.done = true;
                    return;
                }
                var routine = c.stack.Peek();
                bool more;
                try
                {
                    more = routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    c.done = true;
                    return;
                }
                if (!more)
                    c.stack.Pop();
                else if (routine.Current is IEnumerator inner)
                    c.stack.Push(inner);
                else
                {
                    c.wait = routine.Current;
                    c.frame = frame;
                    if (c.wait is WaitForSeconds wait)
                        c.resumeAt = time + wait.seconds;
                    return;
                }
            }
        }

        /// <summary>The coroutine phase after Update: yield null, WaitForSeconds.</summary>
        private static bool Ready(Coroutine c)
        {
            if (c.frame >= frame)
                return false;
            switch (c.wait)
            {
                case WaitForSeconds _:
                    return time >= c.resumeAt - 1e-9;
                case WaitForFixedUpdate _:
                case WaitForEndOfFrame _:
                    return false;
                default:
                    return true;
            }
        }

        private static void Resume(Func<Coroutine, bool> ready)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done)
                    continue;
                if (c.owner.destroyed || !c.owner.gameObject.Live)
                    c.done = true;
                else if (ready(c))
                    Step(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // Invoke

        internal static void Invoke(MonoBehaviour owner, string method, float delay) =>
            invokes.Add(new Invocation { owner = owner, method = method, due = time + delay });

        internal static void CancelInvoke(MonoBehaviour owner, string method) =>
            invokes.RemoveAll(i => ReferenceEquals(i.owner, owner) && i.method == method);

        private static void RunInvokes()
        {
            foreach (var invocation in invokes.ToArray())
            {
                if (invocation.due > time + 1e-9 || !invokes.Remove(invocation) || invocation.owner.destroyed)
                    continue;
                if (!Send(invocation.owner, invocation.method))
                    Debug.LogError("Trying to Invoke method: " + invocation.owner.GetType().Name + "." + invocation.method + " couldn't be called.");
            }
        }

        // Destroy and Find

        internal static void Destroy(Object obj)
        {
            if (obj)
                toDestroy.Add(obj);
        }

        private static void DestroyPending()
        {
            while (toDestroy.Count > 0)
            {
                var obj = toDestroy[0];
                toDestroy.RemoveAt(0);
                DestroyNow(obj);
            }
            objects.RemoveAll(go => go.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }

        /// <summary>OnDisable on the live scripts, then OnDestroy on the awoken ones, then gone.</summary>
        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
                return;
            if (obj is GameObject go)
            {
                var all = go.GetComponentsInChildren<Component>(true);
                var scripts = all.OfType<MonoBehaviour>().ToList();
                foreach (var behaviour in scripts.Where(b => b.live))
                {
                    behaviour.live = false;
                    Send(behaviour, "OnDisable");
                }
                foreach (var behaviour in scripts.Where(b => b.awoken))
                    Send(behaviour, "OnDestroy");
                foreach (var component in all)
                    component.destroyed = component.gameObject.destroyed = true;
                go.transform.Detach();
            }
            else if (obj is Component component && !(obj is Transform))
            {
                if (component is MonoBehaviour behaviour)
                {
                    if (behaviour.live)
                    {
                        behaviour.live = false;
                        Send(behaviour, "OnDisable");
                    }
                    if (behaviour.awoken)
                        Send(behaviour, "OnDestroy");
                }
                component.gameObject.components.Remove(component);
                component.destroyed = true;
            }
            else
                obj.destroyed = true;
        }

        /// <summary>
        /// SceneManager.LoadScene: every scene object goes at once, and the scene's prefabs are let
        /// go, as the scene's builder makes them anew.
        /// </summary>
        internal static void DestroyScene()
        {
            foreach (var go in objects.ToArray())
                if (go.transform.parent is null && go.InScene)
                    DestroyNow(go);
            toDestroy.Clear();
            objects.RemoveAll(go => go.destroyed || !go.InScene);
            behaviours.RemoveAll(b => b.destroyed);
            levelLoadTime = time;
        }

        internal static T[] Find<T>(bool activeOnly)
        {
            var found = new List<T>();
            foreach (var go in objects)
            {
                if (!go.InScene || (activeOnly && !go.activeInHierarchy))
                    continue;
                if (go is T match)
                    found.Add(match);
                foreach (var component in go.components)
                    if (component is T c && !component.destroyed)
                        found.Add(c);
            }
            return found.ToArray();
        }
    }

    public static class Time
    {
        /// <summary>The frame's time; the fixed step's time inside FixedUpdate.</summary>
        public static float time => (float)(Engine.inFixedStep ? Engine.fixedTime : Engine.time);

        /// <summary>
        /// Outside a fixed step this is always the constant 1/60 frame length, while Unity reports
        /// the measured length of the last frame.
        /// </summary>
        public static float deltaTime => Engine.inFixedStep ? fixedDeltaTime : Engine.FrameTime;

        /// <summary>
        /// Fixed at 0.02 with no setter, while Unity lets a script change it; the 0.02 literals in
        /// RunFrame repeat this value.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;

        public static float timeSinceLevelLoad => (float)(Engine.time - Engine.levelLoadTime);
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal double resumeAt;
        internal int frame;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    /// <summary>Yielded, it runs as a nested routine: resumed each frame while keepWaiting.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;

        public override bool keepWaiting => !predicate();
    }
}
