// A stand-in for the Unity engine, not Unity: only what the game's scripts and its console host call, kept plain
// so that the scripts build and run unchanged: objects, time, messages, box physics.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;
using N = System.Numerics;

namespace UnityEngine;

public struct Vector3
{
    public static readonly Vector3 back = new Vector3(0, 0, -1);
    public float x, y, z;

    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static implicit operator N.Vector3(Vector3 v) => new N.Vector3(v.x, v.y, v.z);
    public static explicit operator Vector3(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
}

public struct Quaternion
{
    internal N.Quaternion q;

    internal const float Rad = MathF.PI / 180;

    // Unity's order: z, then x, then y.
    public static Quaternion Euler(float x, float y, float z) =>
        new Quaternion { q = N.Quaternion.CreateFromYawPitchRoll(y * Rad, x * Rad, z * Rad) };
}

public struct Ray
{
    public Vector3 origin, direction;
}

public struct RaycastHit
{
    public Vector3 point;
}

public static class Mathf
{
    public static float Min(float a, float b) => MathF.Min(a, b);
    public static float Pow(float f, float p) => MathF.Pow(f, p);
}

public static class Random
{
    private static readonly System.Random random = new System.Random();

    public static int Range(int min, int max) => random.Next(min, max);
    /// <summary>
    /// The float overload never returns max, since NextDouble is below 1; Unity's float Range
    /// includes max.
    /// </summary>
    public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
}

public static class Time
{
    /// <summary>
    /// Fixed at 0.02 s, Unity's default, and read-only here, where Unity lets the fixed timestep be
    /// set.
    /// </summary>
    public static readonly float fixedDeltaTime = 0.02f;
}

public static class Screen
{
    public static int width, height;
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogWarning(object message) => Console.WriteLine("warning: " + message);
    public static void LogError(object message) => Console.WriteLine("error: " + message);
}

public static class PlayerPrefs
{
    public static string path = "PlayerPrefs.txt";

    private static Dictionary<string, int> Load() => File.Exists(path)
        ? File.ReadLines(path).Select(line => line.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
        : new Dictionary<string, int>();

    public static int GetInt(string key, int defaultValue) => Load().GetValueOrDefault(key, defaultValue);

    /// <summary>
    /// Each SetInt rewrites the whole file at once, and each GetInt reads it again; Unity keeps
    /// prefs in memory and writes them on Save or on quit.
    /// </summary>
    public static void SetInt(string key, int value)
    {
        Dictionary<string, int> prefs = Load();
        prefs[key] = value;
        File.WriteAllLines(path, prefs.Select(p => p.Key + "=" + p.Value));
    }
}

public class Object
{
    // The copy has no parent and keeps the original's active flag.
    public static GameObject Instantiate(GameObject original)
    {
        var copy = new GameObject(original.name) { tag = original.tag };
        copy.SetActive(original.activeSelf);
        copy.transform = (Transform)original.transform.Clone(copy);
        copy.transform.parent = null;
        foreach (Component component in original.components)
        {
            copy.Add(component.Clone(copy));
        }
        return copy;
    }

    public static void Destroy(GameObject obj) => Engine.destroyed.Add(obj);
}

public class GameObject : Object
{
    public string name;
    public string tag = "Untagged";
    internal readonly List<Component> components = new List<Component>();

    public GameObject(string name)
    {
        this.name = name;
        transform = new Transform { gameObject = this };
        Engine.Objects.Add(this);
    }

    public Transform transform { get; internal set; }
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    /// <summary>
    /// Only sets the flag; Unity also sends OnEnable or OnDisable.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;
    public T AddComponent<T>() where T : Component, new() => (T)Add(new T());
    public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

    internal Component Add(Component component)
    {
        component.gameObject = this;
        components.Add(component);
        if (component is MonoBehaviour behaviour)
        {
            Engine.behaviours.Add(behaviour);
        }
        return component;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public string tag => gameObject.tag;

    public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

    internal Component Clone(GameObject owner)
    {
        var copy = (Component)MemberwiseClone();
        copy.gameObject = owner;
        return copy;
    }
}

public class Transform : Component
{
    /// <summary>
    /// A world position of its own: moving a parent does not move its children as it does in Unity.
    /// </summary>
    public Vector3 position;
    public Quaternion rotation = Quaternion.Euler(0, 0, 0);
    public Vector3 localScale = new Vector3(1, 1, 1);
    public Transform parent;

    // Turns in the object's own frame.
    public void Rotate(Vector3 eulers) => rotation.q *= Quaternion.Euler(eulers.x, eulers.y, eulers.z).q;

    public void RotateAround(Vector3 point, Vector3 axis, float angle)
    {
        N.Quaternion turn = N.Quaternion.CreateFromAxisAngle(N.Vector3.Normalize(axis), angle * Quaternion.Rad);
        position = point + (Vector3)N.Vector3.Transform(position - point, turn);
        rotation.q = turn * rotation.q;
    }
}

public class MonoBehaviour : Component
{
    internal bool started;
}

public class Rigidbody : Component
{
    public Vector3 velocity;
    public bool useGravity = true;
}

/// <summary>
/// Every collider here acts as the object's unit box, scaled by localScale and turned by rotation,
/// whereas a Unity collider takes the shape of its subclass.
/// </summary>
public class Collider : Component
{
}

public class MeshRenderer : Component
{
    public bool enabled = true;
}

public class Collision
{
    public Collider collider;
    public GameObject gameObject => collider.gameObject;
    public Transform transform => collider.transform;
}

public class Camera : Component
{
    public static Camera main => Engine.Objects.FirstOrDefault(o => o.tag == "MainCamera" && o.activeInHierarchy)?.GetComponent<Camera>();

    // A vertical field of view of 60 degrees.
    public Ray ScreenPointToRay(Vector3 pos)
    {
        float tan = MathF.Tan(MathF.PI / 6);
        var look = new N.Vector3((2 * pos.x / Screen.width - 1) * tan * Screen.width / Screen.height, (2 * pos.y / Screen.height - 1) * tan, 1);
        return new Ray { origin = transform.position, direction = (Vector3)N.Vector3.Normalize(N.Vector3.Transform(look, transform.rotation.q)) };
    }
}

public static class Physics
{
    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
    {
        hitInfo = default;
        bool hit = false;
        foreach (Collider collider in Engine.Colliders())
        {
            if (Engine.Cast(ray.origin, ray.direction, collider) is float distance && distance <= maxDistance)
            {
                maxDistance = distance;
                hitInfo.point = ray.origin + ray.direction * distance;
                hit = true;
            }
        }
        return hit;
    }
}

// The stand-in's own loop: the scene's objects and one fixed step of time, for the console host to call.
public static class Engine
{
    public static readonly List<GameObject> Objects = new List<GameObject>();
    internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
    internal static readonly List<GameObject> destroyed = new List<GameObject>();
    private static List<(Collider, Collider)> contacts = new List<(Collider, Collider)>();

    public static void Step()
    {
        if (SceneManager.pending is int index)
        {
            Objects.Clear();
            behaviours.Clear();
            contacts.Clear();
            SceneManager.pending = null;
            SceneManager.active.buildIndex = index;
            SceneManager.scenesInBuild[index]();
        }
        Phase("FixedUpdate");
        Simulate();
        Phase("Update");
        Phase("LateUpdate");
        foreach (GameObject obj in destroyed)
        {
            Objects.Remove(obj);
            behaviours.RemoveAll(b => b.gameObject == obj);
        }
        destroyed.Clear();
    }

    // Start runs first, once, for each behaviour not yet started; only active objects get messages.
    private static void Phase(string message)
    {
        // No Awake or OnEnable is ever sent, unlike Unity, so Start is the first message a
        // behaviour gets.
        foreach (MonoBehaviour behaviour in behaviours.ToArray())
        {
            if (!behaviour.started && behaviour.gameObject.activeInHierarchy)
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
        }
        foreach (MonoBehaviour behaviour in behaviours.ToArray())
        {
            Send(behaviour, message);
        }
    }

    private static void Send(MonoBehaviour behaviour, string message, params object[] args)
    {
        if (behaviour.gameObject.activeInHierarchy)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            behaviour.GetType().GetMethod(message, flags)?.Invoke(behaviour, args);
        }
    }

    // A body touches the box that its upright centre line crosses when its lowest corner is within 0.01
    // of that box's top or below it, and its centre is above the box's centre; with gravity it rests on it.
    private static void Simulate()
    {
        var touching = new List<(Collider, Collider)>();
        Collider[] colliders = Colliders().ToArray();
        foreach (Collider body in colliders.Where(c => c.GetComponent<Rigidbody>() != null))
        {
            Rigidbody rigidbody = body.GetComponent<Rigidbody>();
            rigidbody.velocity.y -= rigidbody.useGravity ? 9.81f * Time.fixedDeltaTime : 0;
            Transform t = body.transform;
            t.position += rigidbody.velocity * Time.fixedDeltaTime;
            foreach (Collider other in colliders)
            {
                if (other == body || t.position.y <= other.transform.position.y
                    || Cast(new Vector3(t.position.x, 1e4f, t.position.z), new Vector3(0, -1, 0), other) == null)
                {
                    continue;
                }
                float sunk = Heights(other).Max() - Heights(body).Min();
                if (sunk >= -0.01f)
                {
                    touching.Add((body, other));
                }
                if (sunk > 0 && rigidbody.useGravity)
                {
                    t.position.y += sunk;
                    rigidbody.velocity.y = MathF.Max(rigidbody.velocity.y, 0);
                }
            }
        }
        foreach ((Collider a, Collider b) in contacts.Except(touching).ToArray())
        {
            Collide(a, b, "OnCollisionExit");
        }
        foreach ((Collider a, Collider b) in touching.Except(contacts).ToArray())
        {
            Collide(a, b, "OnCollisionEnter");
        }
        contacts = touching;
    }

    private static void Collide(Collider a, Collider b, string message)
    {
        foreach (MonoBehaviour behaviour in a.gameObject.components.Concat(b.gameObject.components).OfType<MonoBehaviour>().ToArray())
        {
            Send(behaviour, message, new Collision { collider = behaviour.gameObject == a.gameObject ? b : a });
        }
    }

    internal static IEnumerable<Collider> Colliders() =>
        Objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Collider>()).Where(c => c != null);

    // The heights of the corners of a collider's box: its localScale, turned by its rotation.
    private static IEnumerable<float> Heights(Collider collider)
    {
        Transform t = collider.transform;
        for (int i = 0; i < 8; i++)
        {
            var corner = new N.Vector3(i & 1, (i >> 1) & 1, (i >> 2) & 1) - new N.Vector3(0.5f);
            yield return t.position.y + N.Vector3.Transform(corner * t.localScale, t.rotation.q).Y;
        }
    }

    // How far along the ray it enters the collider's box, or null where it misses.
    internal static float? Cast(N.Vector3 origin, N.Vector3 direction, Collider collider)
    {
        Transform t = collider.transform;
        N.Quaternion inverse = N.Quaternion.Inverse(t.rotation.q);
        N.Vector3 o = N.Vector3.Transform(origin - t.position, inverse);
        N.Vector3 d = N.Vector3.Transform(direction, inverse);
        N.Vector3 half = (N.Vector3)t.localScale / 2;
        N.Vector3 near = N.Vector3.Min((-half - o) / d, (half - o) / d), far = N.Vector3.Max((-half - o) / d, (half - o) / d);
        float enter = MathF.Max(near.X, MathF.Max(near.Y, near.Z)), exit = MathF.Min(far.X, MathF.Min(far.Y, far.Z));
        return enter <= exit && exit >= 0 ? MathF.Max(enter, 0) : null;
    }
}
