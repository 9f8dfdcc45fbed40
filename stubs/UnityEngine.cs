// Stand-in for the Unity engine, which can't run here: the members the game's scripts call, and a
// small host that calls the scripts as Unity would. No renderer, physics or sound device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Only a null reference gives false here, while Unity's operator also gives false for an
        /// object that has been destroyed.
        /// </summary>
        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null); }

        /// <summary>
        /// The rotation argument is ignored here, unlike Unity, which sets the clone's rotation
        /// from it.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            GameObject clone = Clone(source);
            clone.transform.position = position;
            if (original is GameObject)
            { return clone as T; }
            return clone.components[source.components.IndexOf(original as Component)] as T;
        }

        static GameObject Clone(GameObject source)
        {
            var clone = new GameObject();
            foreach (Component component in source.components.Skip(1))
            { clone.Add(component.CopyTo(clone)); }
            for (int i = 0; i < source.transform.childCount; i++)
            {
                Transform child = Clone(source.transform.GetChild(i).gameObject).transform;
                child.parent = clone.transform;
                child.localPosition = source.transform.GetChild(i).localPosition;
            }
            return clone;
        }

        /// <summary>
        /// Only records the object in Host.kept, since there is no scene loading here; Unity keeps
        /// such an object alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            Host.kept.Add(target);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get { return components[0] as Transform; } }

        public GameObject()
        {
            AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            return Add(new T { gameObject = this }) as T;
        }

        internal Component Add(Component component)
        {
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            { Host.Add(behaviour); }
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// A method name that no behaviour has is passed over silently here, unlike Unity, which by
        /// default logs an error when nothing receives the message.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>())
            { Host.Call(behaviour, methodName); }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        internal Component CopyTo(GameObject owner)
        {
            var copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class MonoBehaviour : Component
    {
        bool isEnabled = true;
        internal bool started;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (value == isEnabled)
                { return; }
                isEnabled = value;
                Host.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class Transform : Component
    {
        Transform parentTransform;
        readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;

        /// <summary>
        /// World position is the parent's position plus the local one; parent rotation and scale
        /// are not applied, as Unity would apply them.
        /// </summary>
        public Vector3 position
        {
            get { return parentTransform ? parentTransform.position + localPosition : localPosition; }
            set { localPosition = parentTransform ? value - parentTransform.position : value; }
        }

        // Setting the parent keeps the world position, as Unity does.
        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 world = position;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = world;
            }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void Translate(float x, float y, float z)
        {
            localPosition += new Vector3(x, y, z);
        }
    }

    public struct AnimatorStateInfo
    {
        internal string state;

        public bool IsName(string name)
        {
            return name == state;
        }
    }

    // Keeps the state last played; there is no animation to run.
    public class Animator : Component
    {
        public string state { get; private set; }

        public void Play(string stateName)
        {
            state = stateName;
        }

        /// <summary>
        /// The layer index is ignored here.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { state = state };
        }
    }

    public class AudioClip : Object
    {
    }

    // No sound device here: it only keeps that a sound played, and which clip.
    public class AudioSource : Component
    {
        public AudioClip lastPlayed { get; private set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            // isPlaying never turns false here, while Unity's turns false once playback ends.
            isPlaying = true;
        }

        public void PlayOneShot(AudioClip sound, float volumeScale)
        {
            lastPlayed = sound;
            isPlaying = true;
        }
    }

    public struct Vector2
    {
        public float x, y;
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    }

    public struct Quaternion
    {
        public static readonly Quaternion identity = new Quaternion();
    }

    public static class Time
    {
        public static float deltaTime;
        public static float time;
    }

    public static class Random
    {
        static System.Random generator = new System.Random();

        public static void InitState(int seed)
        {
            // Seeds System.Random, so a seed gives System.Random's sequence, not the one Unity
            // gives for it.
            generator = new System.Random(seed);
        }

        // The max is left out.
        public static int Range(int min, int max)
        {
            return generator.Next(min, max);
        }

        // Both ends are in.
        public static float Range(float min, float max)
        {
            return min + (max - min) * (generator.Next(16777217) / 16777216f);
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode { None, Escape }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    // What the device reports for one frame; the example or a test sets it, and the host clears it
    // after the frame.
    public static class Input
    {
        public static Touch[] touches = new Touch[0];
        public static KeyCode keyUp = KeyCode.None;
        public static int touchCount { get { return touches.Length; } }

        public static bool GetKeyUp(KeyCode key)
        {
            return key == keyUp;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed width, unlike Unity, which reports the real screen's.
        /// </summary>
        public static int width = 640;
    }

    public static class Application
    {
        public static void Quit()
        {
            // Only sets the flag that stops Host.Run, while Unity closes the player.
            Host.quit = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    // Unity's part: calls each behaviour's OnEnable, OnDisable, Start, Update and
    // OnApplicationPause by name, as Unity does, and runs the frame loop.
    public static class Host
    {
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> kept = new List<Object>();
        internal static readonly List<Action> nextFrame = new List<Action>();
        public static bool quit;

        public static bool IsKept(Object target)
        {
            return kept.Contains(target);
        }

        internal static void Add(MonoBehaviour behaviour)
        {
            behaviours.Add(behaviour);
            Call(behaviour, "OnEnable");
        }

        internal static void Call(MonoBehaviour behaviour, string methodName, params object[] args)
        {
            behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        // Runs frames of deltaTime until the game time reaches seconds or the game quits.
        public static void Run(float seconds, float deltaTime, Action afterFrame = null)
        {
            float end = Time.time + seconds - deltaTime / 2;
            while (!quit && Time.time < end)
            {
                Frame(deltaTime);
                afterFrame?.Invoke();
            }
        }

        static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Action[] due = nextFrame.ToArray();
            nextFrame.Clear();
            foreach (Action action in due)
            { action(); }
            foreach (MonoBehaviour behaviour in behaviours.Where(b => b.enabled).ToArray())
            {
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
                Call(behaviour, "Update");
            }
            Time.time += deltaTime;
            Input.touches = new Touch[0];
            Input.keyUp = KeyCode.None;
        }

        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            { Call(behaviour, "OnApplicationPause", paused); }
        }

        // Empties the scene, for a new one.
        public static void Clear()
        {
            behaviours.Clear();
            kept.Clear();
            nextFrame.Clear();
            quit = false;
            Time.time = 0;
        }
    }
}

namespace UnityEngine.UI
{
    // AdManagerScript imports UnityEngine.UI and uses nothing of it; this only makes the namespace.
    class Placeholder
    {
    }
}
