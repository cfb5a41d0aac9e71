// Stand-in for Unity's player loop, coroutines, time and keyboard input: a plain working
// replacement. The host runs the frames itself with Engine.RunFrame and presses keys with
// Input.Press; both exist only in this stand-in.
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
        public const float FrameSeconds = 1f / 60f;
        internal const string DontDestroyScene = "DontDestroyOnLoad";

        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static string pendingScene;
        internal static string activeScene = "";
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        // One frame: the pending scene load, then Start, Update and the coroutines, then the
        // objects destroyed during it.
        public static void RunFrame()
        {
            if (pendingScene != null)
                LoadScene();
            Time.Advance(FrameSeconds);
            Input.BeginFrame();

            Behaviour[] all = behaviours.ToArray();
            foreach (Behaviour b in all)
            {
                if (b is MonoBehaviour m && !m.destroyed && !m.started && m.awoken && m.isActiveAndEnabled)
                {
                    m.started = true;
                    Send(m, "Start");
                }
            }
            // Only Start, Update and the coroutines run each frame in this stub; Unity also sends
            // FixedUpdate and LateUpdate, which are never called here.
            foreach (Behaviour b in all)
            {
                if (b is MonoBehaviour m && !m.destroyed && m.started && m.isActiveAndEnabled)
                    Send(m, "Update");
            }
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && c.Ready())
                    c.Step();
            }
            coroutines.RemoveAll(c => c.done);

            while (pendingDestroy.Count > 0)
            {
                Object o = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                DestroyNow(o);
            }
            behaviours.RemoveAll(b => b.destroyed);
            Object.live.RemoveAll(o => o.destroyed);
            Input.EndFrame();
        }

        public static void RunSeconds(float seconds)
        {
            for (float t = 0; t < seconds - FrameSeconds / 2; t += FrameSeconds)
                RunFrame();
        }

        static void LoadScene()
        {
            string name = pendingScene;
            pendingScene = null;
            foreach (GameObject go in Object.live.OfType<GameObject>().ToArray())
            {
                if (!go.destroyed && go.transform.parent == null && go.sceneName != DontDestroyScene)
                    DestroyNow(go);
            }
            activeScene = name;
            SceneManager.Loaded(new Scene(name));
        }

        internal static bool Shown(Object o)
        {
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            return go != null && go.activeInHierarchy;
        }

        internal static void Register(Component c)
        {
            if (c is Behaviour b)
                behaviours.Add(b);
        }

        // Calls a Unity message by name, private ones too; an exception is printed and the frame
        // goes on, as in Unity.
        internal static void Send(Component c, string message)
        {
            Type type = c.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, message)] = method;
            }
            if (method == null)
                return;
            try
            {
                method.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        // Awake once, then OnEnable, for a component whose object is active.
        internal static void Wake(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
            }
            if (c is Behaviour b && b.enabledField && !b.destroyed && b.go.activeInHierarchy)
                Send(b, "OnEnable");
        }

        // Sends OnEnable or OnDisable down the tree when the object's activeInHierarchy changed.
        internal static void ActiveChanged(GameObject go, bool was)
        {
            if (go.activeInHierarchy == was)
                return;
            if (was)
                Disable(go);
            else
                Enable(go);
        }

        static void Enable(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (go.activeInHierarchy && !c.destroyed)
                    Wake(c);
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf && go.activeInHierarchy)
                    Enable(child.gameObject);
            }
        }

        static void Disable(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour m)
                    m.StopAllCoroutines();
                if (c is Behaviour b && b.enabledField && b.awoken && !b.destroyed)
                    Send(b, "OnDisable");
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                    Disable(child.gameObject);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o.destroyed)
                return;
            if (o is GameObject go)
            {
                if (go.activeInHierarchy)
                    Disable(go);
                Kill(go);
                go.transform.parentField?.children.Remove(go.transform);
                go.transform.parentField = null;
            }
            else if (o is Component c)
            {
                // Destroying a Transform does nothing in this stub, while Unity refuses it and
                // logs an error.
                if (c is Transform)
                    return;
                if (c is Behaviour b && b.enabledField && b.awoken && c.go.activeInHierarchy)
                    Send(b, "OnDisable");
                End(c);
                c.go.components.Remove(c);
            }
            else
            {
                o.destroyed = true;
            }
        }

        static void Kill(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                End(c);
            foreach (Transform child in go.transform.children.ToArray())
                Kill(child.gameObject);
            go.destroyed = true;
        }

        static void End(Component c)
        {
            if (c is MonoBehaviour m)
                m.StopAllCoroutines();
            if (c.awoken && c is Behaviour)
                Send(c, "OnDestroy");
            c.destroyed = true;
        }

        // A copy of the tree: each component a new object with the fields below the engine's own
        // classes copied, references into the copied tree pointed at the copies, then Awake and
        // OnEnable when the copy is active.
        internal static GameObject Clone(GameObject original, Transform parent, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>();
            List<Component> made = new List<Component>();
            GameObject copy = CloneTree(original, parent, map, made);
            foreach (Component c in made)
            {
                for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.GetValue(c) is Object value && map.TryGetValue(value, out Object mapped))
                            f.SetValue(c, mapped);
                    }
                }
            }
            copy.name = original.name + "(Clone)";
            copy.SetActive(original.activeSelf);
            return copy;
        }

        static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map, List<Component> made)
        {
            GameObject copy = new GameObject(original.name);
            // kept inactive while it is built, so no message runs on a half-made copy
            copy.activeSelfField = false;
            copy.transform.SetParent(parent, false);
            RectTransform from = (RectTransform)original.transform, to = (RectTransform)copy.transform;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            to.anchorMin = from.anchorMin;
            to.anchorMax = from.anchorMax;
            to.pivot = from.pivot;
            to.sizeDelta = from.sizeDelta;
            to.anchoredPosition = from.anchoredPosition;
            map[original] = copy;
            map[from] = to;
            foreach (Component c in original.components)
            {
                if (c is Transform)
                    continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = copy;
                CopyFields(c, n, typeof(MonoBehaviour), typeof(Behaviour), typeof(Component));
                if (c is Behaviour b)
                    ((Behaviour)n).enabledField = b.enabledField;
                copy.components.Add(n);
                Register(n);
                map[c] = n;
                made.Add(n);
            }
            foreach (Transform child in original.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, copy.transform, map, made);
                childCopy.activeSelfField = child.gameObject.activeSelf;
            }
            return copy;
        }

        /// <summary>
        /// This stub copies every field by reference, private and non-serialized ones too, so a
        /// list or array is shared by the original and the copy. Unity copies only serialized
        /// fields, gives the copy its own lists and arrays, and leaves other fields at their
        /// defaults.
        /// </summary>
        internal static void CopyFields(Object from, Object to, params Type[] stopAt)
        {
            for (Type t = from.GetType(); t != null && !stopAt.Contains(t) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(to, f.GetValue(from));
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        Coroutine waitFor;
        float resumeAt;
        bool scaled;
        int steppedFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Ready()
        {
            if (owner.destroyed || !owner.go.activeInHierarchy || steppedFrame == Time.frameCount)
                return false;
            if (waitFor != null)
                return waitFor.done;
            return (scaled ? Time.time : Time.unscaledTime) >= resumeAt - 0.0001f;
        }

        // Runs the routine up to its next yield; a yielded IEnumerator runs nested at once.
        internal void Step()
        {
            steppedFrame = Time.frameCount;
            waitFor = null;
            resumeAt = 0;
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    done = true;
                    break;
                }
                if (done)
                    break;
                if (!moved)
                {
                    stack.Pop();
                    done = stack.Count == 0;
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    case Coroutine other:
                        waitFor = other;
                        break;
                    case WaitForSecondsRealtime wait:
                        scaled = false;
                        resumeAt = Time.unscaledTime + wait.waitTime;
                        break;
                    case WaitForSeconds wait:
                        scaled = true;
                        resumeAt = Time.time + wait.seconds;
                        break;
                }
                break;
            }
            if (done)
                owner.running.Remove(this);
        }
    }

    public class WaitForSecondsRealtime
    {
        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        public static float timeScale { get; set; } = 1f;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }

        /// <summary>
        /// Every frame adds exactly FrameSeconds in this stub, so 60 frames make one second of game
        /// time; Unity measures the real time between frames.
        /// </summary>
        internal static void Advance(float seconds)
        {
            frameCount++;
            unscaledDeltaTime = seconds;
            unscaledTime += seconds;
            deltaTime = seconds * timeScale;
            time += deltaTime;
        }
    }

    public static class Input
    {
        static HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static HashSet<KeyCode> down = new HashSet<KeyCode>();

        // Stand-in only: the key is down during the next frame.
        public static void Press(KeyCode key) => pressed.Add(key);

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        internal static void BeginFrame()
        {
            down = pressed;
            pressed = new HashSet<KeyCode>();
        }

        internal static void EndFrame() => down.Clear();
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }
}
