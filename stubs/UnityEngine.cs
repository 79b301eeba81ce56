// Stand-in for the Unity engine (UnityEngine): only the members that the plugin calls, plus PlayerLoop,
// the frame driver that Unity's own player loop would be. It holds the scene's live objects and hands
// them over; it renders nothing.
using System.Reflection;

namespace UnityEngine;

public enum HideFlags
{
    HideAndDontSave = 61,
}

#pragma warning disable CS0660, CS0661 // equality is Unity's: a destroyed object equals null
public class Object
{
    internal static readonly List<Object> live = new();
    internal bool destroyed;

    public HideFlags hideFlags { get; set; }

    public static T FindFirstObjectByType<T>() where T : Object => live.OfType<T>().FirstOrDefault();

    /// <summary>No scene is ever unloaded here, so every object already survives.</summary>
    public static void DontDestroyOnLoad(Object target) { }

    public static void Destroy(Object obj)
    {
        if (obj is GameObject gameObject)
        {
            gameObject.components.ForEach(Destroy);
        }

        obj.destroyed = true;
        live.Remove(obj);
    }

    public static bool operator ==(Object a, Object b)
    {
        bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
        return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) => !(a == b);
}
#pragma warning restore CS0660, CS0661

public class GameObject : Object
{
    internal readonly List<Component> components = new();

    public GameObject(string name) => live.Add(this);

    public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        live.Add(component);
        return component;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
}

public class MonoBehaviour : Component
{
    internal bool started;
    internal readonly Dictionary<string, (DateTime Due, float Rate)> repeating = new();

    public void InvokeRepeating(string methodName, float time, float repeatRate) =>
        repeating[methodName] = (DateTime.Now.AddSeconds(time), repeatRate);

    /// <summary>Unity calls its messages (Start, Update, OnGUI) by name, private or not.</summary>
    internal void Call(string methodName)
    {
        if (!destroyed)
        {
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
        }
    }
}

/// <summary>
/// Unity's player loop: each frame Start (once, before a component's first Update), Update, the
/// InvokeRepeating calls that are due by real time, then OnGUI.
/// </summary>
public static class PlayerLoop
{
    public static void Run(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            Thread.Sleep(16);
            var behaviours = Object.live.OfType<MonoBehaviour>().ToList();
            foreach (var behaviour in behaviours.Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }

            behaviours.ForEach(b => b.Call("Update"));
            foreach (var behaviour in behaviours)
            {
                foreach (var invoke in behaviour.repeating.ToList().Where(r => DateTime.Now >= r.Value.Due))
                {
                    behaviour.repeating[invoke.Key] = (DateTime.Now.AddSeconds(invoke.Value.Rate), invoke.Value.Rate);
                    behaviour.Call(invoke.Key);
                }
            }

            GUI.Labels.Clear();
            behaviours.ForEach(b => b.Call("OnGUI"));
        }
    }
}

public struct Rect
{
    public Rect(float x, float y, float width, float height) { }
}

public static class GUI
{
    /// <summary>The labels drawn in the last frame.</summary>
    public static readonly List<string> Labels = new();

    public static void Label(Rect position, string text) => Labels.Add(text);
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
}

public static class Mathf
{
    public static float InverseLerp(float a, float b, float value) =>
        a == b ? 0f : Math.Min(1f, Math.Max(0f, (value - a) / (b - a)));
}
