// Stand-in for the Unity engine: only the members the game's scripts call, doing the plain work that lets
// them run. A scene is GameObjects made in code; Engine.Frame is one frame; nothing is rendered, sounds are
// written on standard output, and physics is left to the host but for Physics.Raycast.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public static class Engine
{
    internal static List<GameObject> objects = new List<GameObject>();

    public static void Reset()
    {
        objects.Clear();
        Input.down.Clear();
    }

    // Start once before a component's first frame, then FixedUpdate, Update and the coroutines.
    public static void Frame(float deltaTime)
    {
        Time.deltaTime = deltaTime;
        List<MonoBehaviour> behaviours = objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
        foreach (MonoBehaviour b in behaviours.Where(b => !b.started && b.gameObject.activeSelf))
        {
            b.started = true;
            b.Call("Start");
        }
        foreach (string message in new[] { "FixedUpdate", "Update" })
        {
            foreach (MonoBehaviour b in behaviours.Where(b => b.started && b.gameObject.activeSelf)) b.Call(message);
        }
        foreach (MonoBehaviour b in behaviours.Where(b => b.gameObject.activeSelf)) b.Resume(deltaTime);
        Input.down.Clear();
    }
}

public class GameObject
{
    internal readonly List<Component> components = new List<Component>();
    public string name;
    public int layer;
    public readonly Transform transform;
    public bool activeSelf { get; private set; } = true;

    public GameObject(string name, bool ui = false)
    {
        this.name = name;
        transform = AddComponent<Transform>(null, ui ? new RectTransform() : new Transform());
        Engine.objects.Add(this);
    }

    public void SetActive(bool value) => activeSelf = value;

    // The inspector's values are set before Awake, as Unity loads them.
    public T AddComponent<T>(Action<T> inspector = null, T component = null) where T : Component, new()
    {
        component ??= new T();
        component.gameObject = this;
        components.Add(component);
        inspector?.Invoke(component);
        (component as MonoBehaviour)?.Call("Awake");
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public void SendMessage(string methodName, object value = null)
    {
        foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList()) b.Call(methodName, value);
    }
}

public class Component
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public T GetComponentInParent<T>()
    {
        Transform t = transform;
        while (t != null && t.GetComponent<T>() == null) t = t.parent;
        return t == null ? default : t.GetComponent<T>();
    }
}

public class MonoBehaviour : Component
{
    internal bool started;
    private List<(IEnumerator routine, float wait)> routines = new List<(IEnumerator, float)>();

    internal void Call(string methodName, object value = null)
    {
        MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        object[] args = method?.GetParameters().Length == 1 ? new[] { value } : null;
        method?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
    }

    // Runs to the first yield at once; null waits a frame, WaitForSeconds its seconds of frames.
    public void StartCoroutine(IEnumerator routine)
    {
        if (routine.MoveNext()) routines.Add((routine, (routine.Current as WaitForSeconds)?.seconds ?? 0));
    }

    internal void Resume(float deltaTime)
    {
        List<(IEnumerator routine, float wait)> waiting = routines;
        routines = new List<(IEnumerator, float)>();
        foreach ((IEnumerator routine, float wait) in waiting)
        {
            if (wait - deltaTime > 1e-4f) routines.Add((routine, wait - deltaTime));
            else StartCoroutine(routine);
        }
    }
}

public record WaitForSeconds(float seconds);

// World values only: parent is a link that moves nothing.
public class Transform : Component
{
    public Vector3 position;
    public Quaternion rotation = Quaternion.LookRotation(new Vector3(0, 0, 1));
    public Vector3 localScale = new Vector3(1, 1, 1);
    public Transform parent;
    public Vector3 forward => rotation.forward;
}

public class RectTransform : Transform { }

public record struct Vector3(float x, float y, float z)
{
    public static Vector3 zero => new Vector3();
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    internal float this[int i] => i == 0 ? x : i == 1 ? y : z;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => a + -b;
    public static Vector3 operator -(Vector3 a) => a * -1;
    public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp(t, 0, 1);
    public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
}

// Holds only the direction it looks along.
public record struct Quaternion(Vector3 forward)
{
    public static Quaternion LookRotation(Vector3 forward) => new Quaternion(forward * (1 / forward.magnitude));
}

public record struct Color(float r, float g, float b, float a)
{
    public static Color red => new Color(1, 0, 0, 1);
}

public static class Mathf
{
    public static float Abs(float f) => Math.Abs(f);
    public static float Min(float a, float b) => Math.Min(a, b);
    public static float Floor(float f) => MathF.Floor(f);
    public static float Ceil(float f) => MathF.Ceiling(f);
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
}

public static class Time
{
    public static float deltaTime;
}

public static class Input
{
    internal static readonly HashSet<string> down = new HashSet<string>();

    // The host presses a key for the next frame.
    public static void Press(string key) => down.Add(key);
    public static bool GetKeyDown(string key) => down.Contains(key);
}

public static class Application
{
    public static event Action quitting;
    public static void Quit() => quitting?.Invoke();
}

public static class Debug
{
    public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
}

// Looks straight down: a viewport point comes from x and z relative to the camera, over a fixed view.
public class Camera : Component
{
    public static Camera main => Engine.objects.Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);
    public float viewWidth = 32, viewHeight = 18;
    public int pixelWidth = 1920, pixelHeight = 1080;

    public Vector3 WorldToViewportPoint(Vector3 p) => new Vector3((p.x - transform.position.x) / viewWidth + 0.5f,
        (p.z - transform.position.z) / viewHeight + 0.5f, transform.position.y - p.y);
    public Vector3 ViewportToScreenPoint(Vector3 v) => new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
    public Vector3 WorldToScreenPoint(Vector3 p) => ViewportToScreenPoint(WorldToViewportPoint(p));
}

public class Collider : Component { }

// An axis-aligned box of size around its transform's position.
public class BoxCollider : Collider
{
    public Vector3 size = new Vector3(1, 1, 1);
}

public struct RaycastHit
{
    public Vector3 point;
}

public struct LayerMask
{
    public int value;
    public static implicit operator int(LayerMask mask) => mask.value;
}

public static class Physics
{
    // The nearest active box on a layer of the mask; a ray that starts inside a box does not hit it.
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
    {
        hit = default;
        bool found = false;
        direction = direction * (1 / direction.magnitude);
        foreach (GameObject o in Engine.objects.Where(o => o.activeSelf && (layerMask & 1 << o.layer) != 0))
        {
            BoxCollider box = o.GetComponent<BoxCollider>();
            if (box == null) continue;
            Vector3 min = o.transform.position - box.size * 0.5f, max = o.transform.position + box.size * 0.5f;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float a = (min[i] - origin[i]) / direction[i], b = (max[i] - origin[i]) / direction[i];
                enter = Math.Max(enter, Math.Min(a, b));
                exit = Math.Min(exit, Math.Max(a, b));
            }
            if (enter >= 0 && enter <= exit && enter <= maxDistance)
            {
                maxDistance = enter;
                hit.point = origin + direction * enter;
                found = true;
            }
        }
        return found;
    }
}

// Holds velocity and useGravity and moves nothing: the host places bodies.
public class Rigidbody : Component
{
    public Vector3 velocity;
    public bool useGravity = true;
}

public class AudioClip
{
    public string name;
}

// Play and PlayOneShot make a clip heard by writing its name on standard output.
public class AudioSource : Component
{
    public AudioClip clip;
    public float pitch = 1, volume = 1;
    public bool isPlaying { get; private set; }

    public void Play()
    {
        isPlaying = true;
        PlayOneShot(clip);
    }

    public void Stop() => isPlaying = false;
    public void PlayOneShot(AudioClip clip) => Console.WriteLine("  sound: " + clip.name);
}

// Play emits a burst of burstCount particles at burstVelocity, in place of those it held.
public class ParticleSystem : Component
{
    public struct Particle
    {
        public Vector3 velocity;
    }

    public int burstCount;
    public Vector3 burstVelocity;
    private Particle[] particles = new Particle[0];
    public int particleCount => particles.Length;

    public void Play() => particles = Enumerable.Repeat(new Particle { velocity = burstVelocity }, burstCount).ToArray();

    public int GetParticles(Particle[] into)
    {
        int count = Math.Min(into.Length, particles.Length);
        Array.Copy(particles, into, count);
        return count;
    }

    public void SetParticles(Particle[] from, int count) => particles = from[..count];
}

public record struct Keyframe(float time, float value);

// Straight lines between its keys, flat beyond them.
public class AnimationCurve
{
    private readonly Keyframe[] keys;

    public AnimationCurve(params Keyframe[] keys) => this.keys = keys;

    public float Evaluate(float time)
    {
        int i = 0;
        while (i < keys.Length && keys[i].time <= time) i++;
        if (i == 0 || i == keys.Length) return keys[Math.Max(i - 1, 0)].value;
        Keyframe a = keys[i - 1], b = keys[i];
        return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
    }
}

public class TextMesh : Component
{
    public string text;
}

public class HeaderAttribute : Attribute
{
    public HeaderAttribute(string header) { }
}

public class SpaceAttribute : Attribute { }
