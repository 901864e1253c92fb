// Stand-in of the Unity engine, not Unity itself: objects, components, coroutines and a plain player loop
// that the host (example/, tests/) runs frame by frame with PlayerLoop.RunFrame. Only what the game's scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    public class Object { }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        // No object hierarchy here: an object's children are none, so only the object itself is searched.
        public T GetComponentInChildren<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        internal bool awoken, started;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.Start(this, routine);
        public void StopCoroutine(Coroutine routine) => routine.Stop();
        public void StopAllCoroutines() => PlayerLoop.StopAll(this);
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public string name { get; set; }
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        /// <summary>
        /// This stub only changes the flag; Unity also sends OnEnable or OnDisable when the
        /// object's active state changes.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            // Unity calls Awake as soon as a component is added to an active object; this stub
            // waits for the next PlayerLoop.RunFrame.
            var component = new T { gameObject = this };
            components.Add(component);
            if (component is Behaviour behaviour) PlayerLoop.behaviours.Add(behaviour);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Vector3 localPosition { get => position; set => position = value; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 forward => rotation * Vector3.forward;
        public void Translate(Vector3 translation) => position += rotation * translation;
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at 0.02 seconds in this stub, whereas in Unity it is the measured length of the
        /// last frame and varies.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float time { get; internal set; }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class CustomYieldInstruction : YieldInstruction
    {
        internal Func<bool> keepWaiting;
    }

    public class WaitUntil : CustomYieldInstruction
    {
        public WaitUntil(Func<bool> predicate) => keepWaiting = () => !predicate();
    }

    public class WaitWhile : CustomYieldInstruction
    {
        public WaitWhile(Func<bool> predicate) => keepWaiting = predicate;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> routines = new();
        internal bool done;
        private object waitFor;
        private float resumeTime;

        internal void Stop()
        {
            done = true;
            routines.Clear();
        }

        internal bool Ready => waitFor switch
        {
            WaitForSeconds => Time.time >= resumeTime,
            CustomYieldInstruction wait => !wait.keepWaiting(),
            Coroutine other => other.done,
            _ => true,
        };

        // Runs the routine up to its next yield; a yielded IEnumerator runs nested, as Unity runs it.
        internal void Advance()
        {
            while (!done && routines.Count > 0)
            {
                IEnumerator routine = routines.Peek();
                bool more = routine.MoveNext();
                if (done) return;
                if (!more)
                {
                    routines.Pop();
                    continue;
                }
                waitFor = routine.Current;
                if (waitFor is IEnumerator nested)
                {
                    routines.Push(nested);
                    continue;
                }
                if (waitFor is WaitForSeconds wait) resumeTime = Time.time + wait.seconds;
                return;
            }
            done = true;
        }
    }

    // Stand-in only: the player loop of the loaded scene, as Unity runs it, one frame a call.
    public static class PlayerLoop
    {
        internal static readonly List<Behaviour> behaviours = new();
        private static readonly List<Coroutine> coroutines = new();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner };
            coroutine.routines.Push(routine);
            coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var coroutine in coroutines.Where(c => c.owner == owner)) coroutine.Stop();
        }

        public static void RunFrame()
        {
            Time.time += Time.deltaTime;
            foreach (var behaviour in behaviours.ToArray())
            {
                if (behaviour.awoken || !behaviour.gameObject.activeSelf) continue;
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }
            foreach (var behaviour in behaviours.ToArray())
            {
                if (behaviour.started || !behaviour.awoken || !Runs(behaviour)) continue;
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            Broadcast("Update");
            foreach (var coroutine in coroutines.ToArray())
                if (!coroutine.done && coroutine.owner.gameObject.activeSelf && coroutine.Ready) coroutine.Advance();
            coroutines.RemoveAll(c => c.done);
            Broadcast("LateUpdate");
            Broadcast("OnAnimatorIK");
        }

        // Stand-in only: unloads the scene, so that a new one (or a test) starts clean.
        public static void Clear()
        {
            foreach (var coroutine in coroutines) coroutine.Stop();
            coroutines.Clear();
            behaviours.Clear();
            Time.time = 0;
            SceneManager.loadedScene = null;
        }

        private static bool Runs(Behaviour behaviour) => behaviour.enabled && behaviour.gameObject.activeSelf;

        private static void Broadcast(string message)
        {
            foreach (var behaviour in behaviours.ToArray())
                if (behaviour.started && Runs(behaviour)) Send(behaviour, message);
        }

        // Messages are found by name, private ones too, the most derived class first.
        private static void Send(Behaviour behaviour, string message)
        {
            Type type = behaviour.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (Type t = type; method == null && t != null; t = t.BaseType)
                    method = t.GetMethod(message, flags, Type.EmptyTypes);
                messages[(type, message)] = method;
            }
            method?.Invoke(behaviour, null);
        }
    }
}
