// Stand-in for the Unity engine's objects and player loop (UnityEngine): GameObjects and their components,
// the engine messages (Start, OnApplicationQuit, SendMessage) and coroutines. No scenes, no rendering.
// EngineLoop is the stand-in's own: the host program calls it to run frames, as the engine would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        public static Object FindObjectOfType(Type type)
        {
            foreach (GameObject gameObject in GameObject.all)
            {
                foreach (Component component in gameObject.components)
                {
                    if (type.IsInstanceOfType(component))
                    {
                        return component;
                    }
                }
            }
            return null;
        }

        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(routine);
            EngineLoop.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine coroutine in EngineLoop.coroutines)
            {
                if (coroutine.routine == routine)
                {
                    coroutine.finished = true;
                }
            }
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject()
        {
            // The name stays null; Unity names a GameObject made this way New Game Object.
            all.Add(this);
        }

        public T AddComponent<T>() where T : Component
        {
            T component = Activator.CreateInstance<T>();
            component.gameObject = this;
            components.Add(component);
            // Only Start follows, on the next RunFrame; Unity would also call Awake and OnEnable
            // inside AddComponent, which this stub never sends.
            EngineLoop.notStarted.Add(component);
            return component;
        }

        public void SendMessage(string methodName, object value)
        {
            foreach (Component component in components.ToArray())
            {
                // A component without the method is skipped silently; Unity's SendMessage, which
                // requires a receiver by default, logs an error when no component has it.
                EngineLoop.Send(component, methodName, value);
            }
        }
    }

    public class YieldInstruction
    {
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal Func<bool> done;

        public bool isDone
        {
            get { return done(); }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly IEnumerator routine;
        internal bool finished;
        private object waitingFor;
        private double resumeAt;

        internal Coroutine(IEnumerator routine)
        {
            this.routine = routine;
        }

        internal bool Ready()
        {
            if (waitingFor is Coroutine other) return other.finished;
            if (waitingFor is AsyncOperation operation) return operation.isDone;
            return Time.current >= resumeAt;
        }

        // One step up to the next yield; an exception is logged and ends the coroutine, as in Unity.
        internal void Step()
        {
            try
            {
                if (routine.MoveNext())
                {
                    waitingFor = routine.Current;
                    resumeAt = waitingFor is WaitForSeconds wait ? Time.current + wait.seconds : 0;
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finished = true;
        }
    }

    public static class Time
    {
        internal static double current;

        public static float timeScale { get; set; } = 1f;
    }

    public static class EngineLoop
    {
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Component> notStarted = new List<Component>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static double lastFrame;

        // One frame: scaled time moves on, new components get Start(), waiting coroutines resume.
        public static void RunFrame()
        {
            double now = clock.Elapsed.TotalSeconds;
            Time.current += (now - lastFrame) * Time.timeScale;
            lastFrame = now;

            foreach (Component component in notStarted.ToArray())
            {
                notStarted.Remove(component);
                Send(component, "Start");
            }
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!coroutine.finished && coroutine.Ready())
                {
                    coroutine.Step();
                }
            }
            coroutines.RemoveAll(coroutine => coroutine.finished);
        }

        // Runs frames until done() holds or the real seconds have passed; tells whether done() holds.
        public static bool RunUntil(Func<bool> done, double seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed.TotalSeconds < seconds)
            {
                RunFrame();
                Thread.Sleep(5);
            }
            return done();
        }

        internal static void SendToAll(string methodName)
        {
            foreach (GameObject gameObject in GameObject.all.ToArray())
            {
                foreach (Component component in gameObject.components.ToArray())
                {
                    Send(component, methodName);
                }
            }
        }

        // An engine message: the first method of that name, from the component's own class down to its bases.
        internal static void Send(Component component, string methodName, params object[] args)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = component.GetType(); type != typeof(MonoBehaviour) && type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(methodName, flags);
                if (method == null) continue;
                try
                {
                    method.Invoke(component, method.GetParameters().Length == 0 ? null : args);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
                return;
            }
        }
    }
}
