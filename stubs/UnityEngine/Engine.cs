// Stand-in for the Unity engine: the frame loop, coroutines, time, input, screen and the log.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Stand-in only: the engine's player loop, which the host (the example or a test) drives one
    /// frame at a time. Unity runs this itself; it has no such API.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly List<Action> afterStarts = new List<Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static int phase;
        private static GameObject mouseOver;
        internal static string sceneToLoad;

        /// <summary>
        /// Runs one frame: scene load, Start, FixedUpdate, Update, coroutines, mouse messages,
        /// end-of-frame coroutines, then the destroys that are due.
        /// </summary>
        public static void RunFrame(float deltaTime = 0.02f)
        {
            if (sceneToLoad != null)
            {
                SceneManager.Load();
            }
            Time.deltaTime = deltaTime;
            // FixedUpdate is sent exactly once per frame below, and fixedDeltaTime just follows
            // the frame's delta. Unity instead runs FixedUpdate zero or more times per frame, on a
            // fixed step that stays 0.02 seconds unless a script changes it.
            Time.fixedDeltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            phase++;

            List<MonoBehaviour> toStart;
            while ((toStart = behaviours.Where(b => !b.started && Runs(b)).ToList()).Count > 0)
            {
                foreach (var behaviour in toStart)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }
            foreach (var action in afterStarts.ToList())
            {
                afterStarts.Remove(action);
                action();
            }

            foreach (var behaviour in behaviours.ToList().Where(b => b.started && Runs(b)))
            {
                Send(behaviour, "FixedUpdate");
            }
            foreach (var behaviour in behaviours.ToList().Where(b => b.started && Runs(b)))
            {
                Send(behaviour, "Update");
            }

            phase++;
            foreach (var routine in coroutines.ToList())
            {
                if (!routine.done && routine.Ready())
                {
                    routine.Advance();
                }
            }

            // Mouse messages are sent here, after Update and the coroutines. Unity handles its
            // OnMouse messages before Update. LateUpdate is never sent in this stub, though Unity
            // calls it after Update and the coroutines that follow it.
            SendMouseMessages();

            phase++;
            int endPhase = phase;
            foreach (var routine in coroutines.ToList())
            {
                if (!routine.done && routine.wait is WaitForEndOfFrame && routine.yieldPhase < endPhase)
                {
                    routine.Advance();
                }
            }
            coroutines.RemoveAll(c => c.done);

            foreach (var entry in destroyQueue.ToList())
            {
                if (entry.Value <= Time.time)
                {
                    destroyQueue.Remove(entry);
                    DestroyNow(entry.Key);
                }
            }
            Input.EndFrame();
        }

        /// <summary>
        /// Stand-in only: destroys every object, prefabs included, and resets time, input and the screen.
        /// </summary>
        public static void Reset()
        {
            foreach (var go in objects.ToList())
            {
                DestroyNow(go);
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            afterStarts.Clear();
            sceneToLoad = null;
            mouseOver = null;
            Time.time = 0;
            Time.frameCount = 0;
            Input.Clear();
            Screen.width = 1920;
            Screen.height = 1080;
            RenderSettings.skybox = null;
            SceneManager.Clear();
            Application.Clear();
        }

        /// <summary>
        /// Stand-in only: runs the action in the next frame once its Start calls are done, or in
        /// this frame if its Start calls are still running.
        /// </summary>
        public static void AfterStarts(Action action)
        {
            afterStarts.Add(action);
        }

        private static bool Runs(MonoBehaviour b) => !b.destroyed && b.enabledFlag && b.awoken && b.gameObject.inScene && b.gameObject.activeInHierarchy;

        internal static void Send(Component target, string message)
        {
            var key = (target.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (Type t = target.GetType(); method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[key] = method;
            }
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static IEnumerable<GameObject> Hierarchy(GameObject root)
        {
            yield return root;
            foreach (var child in root.transform.children.ToList())
            {
                foreach (var go in Hierarchy(child.gameObject))
                {
                    yield return go;
                }
            }
        }

        internal static void Awaken(GameObject root)
        {
            if (!root.inScene)
            {
                return;
            }
            foreach (var go in Hierarchy(root).Where(g => g.activeInHierarchy).ToList())
            {
                foreach (var behaviour in go.components.OfType<MonoBehaviour>().ToList())
                {
                    Awaken(behaviour);
                }
            }
        }

        internal static void Awaken(MonoBehaviour behaviour)
        {
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }
            if (behaviour.enabledFlag && !behaviour.destroyed)
            {
                Send(behaviour, "OnEnable");
            }
        }

        internal static void ActiveChanged(List<GameObject> before, List<GameObject> after)
        {
            foreach (var go in before.Except(after))
            {
                foreach (var behaviour in go.components.OfType<MonoBehaviour>().ToList())
                {
                    if (behaviour.awoken && behaviour.enabledFlag)
                    {
                        Send(behaviour, "OnDisable");
                    }
                    StopCoroutines(behaviour);
                }
            }
            foreach (var go in after.Except(before))
            {
                foreach (var behaviour in go.components.OfType<MonoBehaviour>().ToList())
                {
                    Awaken(behaviour);
                }
            }
        }

        internal static void QueueDestroy(Object obj, float time)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, time));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (var component in go.components.ToList())
                {
                    DestroyComponent(component);
                }
                go.transform.parent?.children.Remove(go.transform);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Component component)
            {
                DestroyComponent(component);
                component.gameObject.components.Remove(component);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void DestroyComponent(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                if (behaviour.awoken && behaviour.enabledFlag && behaviour.gameObject.activeInHierarchy && behaviour.gameObject.inScene)
                {
                    Send(behaviour, "OnDisable");
                }
                if (behaviour.awoken)
                {
                    Send(behaviour, "OnDestroy");
                }
                StopCoroutines(behaviour);
                behaviours.Remove(behaviour);
            }
            component.destroyed = true;
        }

        internal static void DestroyScene()
        {
            foreach (var go in objects.Where(g => g.transform.parent == null && !g.isPrefab && !g.keepOnLoad).ToList())
            {
                DestroyNow(go);
            }
            destroyQueue.RemoveAll(entry => entry.Key.destroyed);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(owner, routine);
            coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        internal static void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.done = true;
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var routine in coroutines.Where(c => c.owner == owner))
            {
                routine.done = true;
            }
        }

        internal static int Phase => phase;

        /// <summary>
        /// A coroutine waiting on one that just finished goes on at once.
        /// </summary>
        internal static void Finished(Coroutine routine)
        {
            foreach (var waiting in coroutines.Where(c => !c.done && c.wait == routine).ToList())
            {
                waiting.Advance();
            }
        }

        /// <summary>
        /// Only OnMouseOver and OnMouseExit are sent here. Unity also sends OnMouseEnter when the
        /// pointer first reaches a collider, and OnMouseDown, OnMouseUp and related messages for
        /// clicks.
        /// </summary>
        private static void SendMouseMessages()
        {
            GameObject hitObject = null;
            Camera camera = Camera.main;
            if (camera != null && Physics.Raycast(camera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit))
            {
                hitObject = hit.collider.gameObject;
            }
            if (mouseOver != null && mouseOver != hitObject)
            {
                foreach (var behaviour in mouseOver.components.OfType<MonoBehaviour>().Where(Runs).ToList())
                {
                    Send(behaviour, "OnMouseExit");
                }
            }
            mouseOver = hitObject;
            if (hitObject != null)
            {
                foreach (var behaviour in hitObject.components.OfType<MonoBehaviour>().Where(Runs).ToList())
                {
                    Send(behaviour, "OnMouseOver");
                }
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// A coroutine yielding one of these is resumed once keepWaiting turns false.
    /// </summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => !predicate();
    }

    /// <summary>
    /// A running coroutine: a stack of enumerators, the top one being the nested routine that runs now.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal object wait;
        internal int yieldPhase;
        private int yieldFrame;
        private float resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Ready()
        {
            if (owner.destroyed)
            {
                done = true;
                return false;
            }
            switch (wait)
            {
                case WaitForEndOfFrame _:
                    return false;
                case WaitForSeconds _:
                    return Time.time >= resumeTime && Time.frameCount > yieldFrame;
                case Coroutine other:
                    return other.done;
                default:
                    return Time.frameCount > yieldFrame;
            }
        }

        internal void Advance()
        {
            while (!done)
            {
                if (stack.Count == 0)
                {
                    done = true;
                    Engine.Finished(this);
                    return;
                }
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                wait = top.Current;
                yieldPhase = Engine.Phase;
                yieldFrame = Time.frameCount;
                if (wait is WaitForSeconds seconds)
                {
                    resumeTime = Time.time + seconds.seconds;
                }
                return;
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// deltaTime is whatever the host passes to RunFrame, 0.02 by default, not the measured
        /// frame time that Unity reports. fixedDeltaTime has no public setter here, while Unity
        /// lets scripts set it.
        /// </summary>
        public static float deltaTime { get; internal set; } = 0.02f;
        public static float fixedDeltaTime { get; internal set; } = 0.02f;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    /// <summary>
    /// Only these keys are defined. They carry Unity's values, but Unity's enum has many more
    /// members.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Escape = 27
    }

    /// <summary>
    /// Held keys and buttons, and those pressed this frame, as the caller sets them (stand-in only:
    /// SetKey, SetMouseButton and the mousePosition setter).
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static readonly HashSet<int> buttonsHeld = new HashSet<int>();
        private static readonly HashSet<int> buttonsDown = new HashSet<int>();

        public static Vector3 mousePosition { get; set; }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetMouseButton(int button) => buttonsHeld.Contains(button);
        public static bool GetMouseButtonDown(int button) => buttonsDown.Contains(button);

        /// <summary>
        /// Stand-in only: presses (it counts as down in the next frame) or releases a key.
        /// </summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key))
            {
                down.Add(key);
            }
            else if (!pressed)
            {
                held.Remove(key);
            }
        }

        /// <summary>
        /// Stand-in only: presses (it counts as down in the next frame) or releases a mouse button.
        /// </summary>
        public static void SetMouseButton(int button, bool pressed)
        {
            if (pressed && buttonsHeld.Add(button))
            {
                buttonsDown.Add(button);
            }
            else if (!pressed)
            {
                buttonsHeld.Remove(button);
            }
        }

        internal static void EndFrame()
        {
            down.Clear();
            buttonsDown.Clear();
        }

        internal static void Clear()
        {
            held.Clear();
            down.Clear();
            buttonsHeld.Clear();
            buttonsDown.Clear();
            mousePosition = Vector3.zero;
        }
    }

    /// <summary>
    /// The screen size in pixels; the setters are the stand-in's own.
    /// </summary>
    public static class Screen
    {
        /// <summary>
        /// These stay at 1920 by 1080 until the host sets them, whereas Unity reports the real
        /// window or screen size.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void Raise(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        internal static void Clear() => logMessageReceived = null;
    }

    public static class Debug
    {
        public static void Log(object message) => Write(message?.ToString() ?? "Null", "", LogType.Log);
        public static void LogWarning(object message) => Write(message?.ToString() ?? "Null", "", LogType.Warning);
        public static void LogError(object message) => Write(message?.ToString() ?? "Null", "", LogType.Error);
        public static void LogException(Exception exception) => Write(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);

        /// <summary>
        /// Log, LogWarning and LogError pass the log callback an empty stack trace, where Unity
        /// normally passes the calling stack. The text goes to standard output rather than the
        /// Unity console.
        /// </summary>
        private static void Write(string message, string stackTrace, LogType type)
        {
            Console.WriteLine(type == LogType.Log ? message : type + ": " + message);
            Application.Raise(message, stackTrace, type);
        }
    }
}
