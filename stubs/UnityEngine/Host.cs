// Stand-in for the Unity engine: the frame loop, time, input, the cursor and coroutines.
// Host, Input.SetKey, Input.SetAxis and Input.SetMouseButton belong to this stand-in only: the
// host (the example or a test) drives the frames and the devices with them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        public static void Frame(float dt = 1f / 60f)
        {
            SceneManager.LoadPending();
            Time.Advance(dt);
            Input.NextFrame();
            foreach (MonoBehaviour b in Engine.behaviours.ToArray())
            {
                if (!b.live || b.started) continue;
                b.started = true;
                b.Call("Start");
            }
            Time.fixedAccumulator += Time.deltaTime;
            // No cap on how many fixed steps one long frame runs, unlike Unity, which limits the
            // time counted per frame by Time.maximumDeltaTime.
            while (Time.fixedAccumulator >= Time.fixedDeltaTime)
            {
                Time.fixedAccumulator -= Time.fixedDeltaTime;
                float frameDelta = Time.deltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Engine.CallAll("FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
                Time.deltaTime = frameDelta;
            }
            Engine.CallAll("Update");
            AudioSource.Advance(dt);
            foreach (MonoBehaviour b in Engine.behaviours.ToArray())
                foreach (Coroutine c in b.coroutines.ToArray())
                    if (!c.done && c.lastFrame != Time.frameCount) c.Step();
            Engine.CallAll("LateUpdate");
            while (Engine.destroyQueue.Count > 0)
            {
                Object[] queue = Engine.destroyQueue.ToArray();
                Engine.destroyQueue.Clear();
                foreach (Object o in queue) o.DestroyNow();
            }
        }

        public static void Run(float seconds)
        {
            for (int i = 0; i < Mathf.CeilToInt(seconds * 60f - 0.001f); i++) Frame();
        }
    }

    static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        static int serial;

        internal static void Register(MonoBehaviour behaviour)
        {
            behaviour.order = behaviour.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;
            behaviour.serial = serial++;
            int index = behaviours.FindLastIndex(b => b.order <= behaviour.order) + 1;
            behaviours.Insert(index, behaviour);
        }

        internal static void CallAll(string method)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.live && b.started) b.Call(method);
        }

        internal static void Wake(Component component)
        {
            if (!(component is Behaviour behaviour)) return;
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                (behaviour as MonoBehaviour)?.Call("Awake");
            }
            behaviour.Refresh(true);
        }

        internal static void HierarchyChanged(GameObject root)
        {
            Component[] tree = root.transform.GetComponentsInChildren<Component>(true);
            if (root.activeInHierarchy)
            {
                foreach (Component c in tree.OrderBy(c => (c as MonoBehaviour)?.order ?? 0))
                    if (!c.destroyed && c.gameObject.activeInHierarchy) Wake(c);
                return;
            }
            foreach (Component c in tree)
            {
                (c as Behaviour)?.Refresh(true);
                (c as MonoBehaviour)?.StopAllCoroutines();
            }
        }

        // Copies a GameObject tree: each component's fields are copied, and references that
        // point inside the original tree are pointed at their copies.
        internal static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(original, null, map);
            foreach (var pair in map)
                if (pair.Key is Component source && !(source is Transform))
                    for (Type t = source.GetType(); t != typeof(Component); t = t.BaseType)
                        foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            if (t == typeof(MonoBehaviour) || t == typeof(Behaviour)) continue;
                            object value = field.GetValue(source);
                            field.SetValue(pair.Value, value is Object o && map.TryGetValue(o, out Object mapped) ? mapped : value);
                        }
            if (copy.activeInHierarchy) HierarchyChanged(copy);
            return copy;
        }

        static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name) { tag = original.tag, layer = original.layer };
            copy.SetActive(false);
            map[original] = copy;
            map[original.transform] = copy.transform;
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component c in original.components)
                if (!(c is Transform)) map[c] = copy.GetComponent(c.GetType()) ?? copy.AddComponent(c.GetType());
            foreach (Transform child in original.transform.children)
                CloneTree(child.gameObject, copy.transform, map);
            if (original.activeSelf) copy.SetActive(true);
            return copy;
        }
    }

    public static class Time
    {
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// Advances only by each frame's dt, so it stands still within a frame, unlike Unity's,
        /// which follows the wall clock.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static int frameCount { get; private set; }
        internal static float fixedAccumulator;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            unscaledTime += dt;
        }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete, End, Home, PageUp, PageDown,
        UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static HashSet<KeyCode> last = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly bool[] buttons = new bool[3], lastButtons = new bool[3], buttonsDown = new bool[3];
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        // Unity's default input-manager bindings.
        static readonly Dictionary<string, KeyCode[]> buttonKeys = new Dictionary<string, KeyCode[]>
        {
            ["Jump"] = new[] { KeyCode.Space },
            ["Cancel"] = new[] { KeyCode.Escape },
            ["Submit"] = new[] { KeyCode.Return },
        };

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed) held.Add(key);
            else held.Remove(key);
        }

        public static void SetAxis(string axis, float value) => axes[axis] = value;
        public static void SetMouseButton(int button, bool pressed) => buttons[button] = pressed;

        internal static void NextFrame()
        {
            down = new HashSet<KeyCode>(held.Except(last));
            up = new HashSet<KeyCode>(last.Except(held));
            last = new HashSet<KeyCode>(held);
            for (int i = 0; i < buttons.Length; i++)
            {
                buttonsDown[i] = buttons[i] && !lastButtons[i];
                lastButtons[i] = buttons[i];
            }
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetMouseButton(int button) => buttons[button];
        public static bool GetMouseButtonDown(int button) => buttonsDown[button];
        public static bool GetButtonDown(string button) => Keys(button).Any(down.Contains);
        public static bool GetButtonUp(string button) => Keys(button).Any(up.Contains);

        static KeyCode[] Keys(string button) =>
            buttonKeys.TryGetValue(button, out KeyCode[] keys) ? keys : throw new ArgumentException($"Input Button {button} is not setup.");

        public static float GetAxis(string axis)
        {
            switch (axis)
            {
                // Keys give -1, 0 or 1 at once with no smoothing, unlike Unity's GetAxis, which
                // eases toward the held value.
                case "Horizontal": return Pair(KeyCode.D, KeyCode.RightArrow) - Pair(KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Pair(KeyCode.W, KeyCode.UpArrow) - Pair(KeyCode.S, KeyCode.DownArrow);
                // An axis that was never set gives 0 here, unlike Unity, which throws for an axis
                // that is not set up.
                default: return axes.TryGetValue(axis, out float value) ? value : 0f;
            }
        }

        static float Pair(KeyCode a, KeyCode b) => held.Contains(a) || held.Contains(b) ? 1f : 0f;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waiting;
        internal bool done;
        internal int lastFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Step()
        {
            lastFrame = Time.frameCount;
            if (waiting is CustomYieldInstruction instruction && instruction.keepWaiting || waiting is Coroutine other && !other.done) return;
            waiting = null;
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogError($"{e.GetType().Name} in a coroutine of {owner.GetType().Name}: {e}");
                    break;
                }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) break;
                    continue;
                }
                if (top.Current is IEnumerator nested) { stack.Push(nested); continue; }
                waiting = top.Current;
                return;
            }
            done = true;
            owner.coroutines.Remove(this);
        }
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float seconds) => until = Time.realtimeSinceStartup + seconds;
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }
}
