// A stand-in for the Unity engine, not a rebuild of it: only the members the game's scripts use,
// and what host/ needs to play the engine's part. Nothing is drawn and no sound is played.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Objects, components and coroutines are kept in plain lists. AddComponent registers each
    /// behaviour with EngineLoop, and the host drives it frame by frame: messages are sent by
    /// reflection, then coroutines are stepped, then Input is cleared.
    /// </summary>
    public class Object
    {
        public string name { get; set; }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        private readonly List<GameObject> children = new List<GameObject>();
        private readonly GameObject parent;

        public GameObject(string name, GameObject parent = null)
        {
            this.name = name;
            this.parent = parent;
            parent?.children.Add(this);
        }

        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (parent == null || parent.activeInHierarchy);

        /// <summary>
        /// Only the flag is set: no OnEnable or OnDisable is sent, unlike Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this, name = name };
            components.Add(component);
            // Unlike Unity, adding a behaviour calls no Awake here; Awake waits for
            // EngineLoop.Send.
            if (component is MonoBehaviour behaviour) EngineLoop.behaviours.Add(behaviour);
            return component;
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault()
                ?? children.Select(child => child.GetComponentInChildren<T>()).FirstOrDefault(found => found != null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public T GetComponentInChildren<T>() where T : Component => gameObject.GetComponentInChildren<T>();
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal float wait;
    }

    public class MonoBehaviour : Component
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        // As in Unity, the routine runs at once up to its first yield.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { routine = routine };
            if (Step(coroutine)) coroutines.Add(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine) => coroutines.Remove(coroutine);

        internal static bool Step(Coroutine coroutine)
        {
            if (!coroutine.routine.MoveNext()) return false;
            // Any yield other than WaitForSeconds waits one frame here, a yielded Coroutine
            // included, where Unity waits for the nested coroutine to finish.
            coroutine.wait = coroutine.routine.Current is WaitForSeconds delay ? delay.seconds : 0f;
            return true;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) => this.text = text;
        public string text { get; }
    }

    public class Sprite : Object { }

    public class AudioClip : Object { }

    // The sound device: it plays nothing.
    public class AudioSource : Component
    {
        public void PlayOneShot(AudioClip clip) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine($"Warning: {message}");
        public static void LogError(object message) => Console.Error.WriteLine($"Error: {message}");
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public enum KeyCode { None, Escape }

    // What went down in this frame: set by the host before EngineLoop.Frame, cleared after it.
    public static class Input
    {
        public static KeyCode keyDown;
        public static int mouseButtonDown = -1;

        public static bool GetKeyDown(KeyCode key) => key == keyDown;
        public static bool GetMouseButtonDown(int button) => button == mouseButtonDown;
    }

    public enum RuntimePlatform { LinuxPlayer, Android, WebGLPlayer }

    public static class Application
    {
        public static string persistentDataPath { get; set; }
        public static string streamingAssetsPath { get; set; }
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer; // this machine
        public static event Action quitting;

        /// <summary>
        /// Unlike a Unity player, nothing stops here: the process goes on after these calls.
        /// </summary>
        public static void Quit()
        {
            EngineLoop.Send("OnApplicationQuit");
            quitting?.Invoke();
        }
    }

    public class AsyncOperation
    {
        public bool isDone => true;
    }

    // The engine's frame loop, for the host: it calls the live behaviours' messages by name and steps their coroutines.
    public static class EngineLoop
    {
        public static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();

        public static void Send(string message)
        {
            foreach (var behaviour in behaviours.ToList())
            {
                behaviour.GetType().GetMethod(message, System.Reflection.BindingFlags.Instance |
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)?.Invoke(behaviour, null);
            }
        }

        // One frame: the clicks and key presses of the frame (events), then Update, then the coroutines whose wait is over.
        public static void Frame(float deltaTime, Action events = null)
        {
            Time.deltaTime = deltaTime;
            events?.Invoke();
            Send("Update");
            foreach (var behaviour in behaviours.ToList())
            {
                foreach (var coroutine in behaviour.coroutines.ToList())
                {
                    coroutine.wait -= deltaTime;
                    if (coroutine.wait <= 0f && behaviour.coroutines.Contains(coroutine) && !MonoBehaviour.Step(coroutine))
                        behaviour.coroutines.Remove(coroutine);
                }
            }
            Input.keyDown = KeyCode.None;
            Input.mouseButtonDown = -1;
        }
    }
}
