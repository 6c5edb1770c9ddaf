// Stand-in for the Unity engine, which can't be had here: a plain world, loop and physics that let the scripts run.
// A step is one fixed step and frame; children follow only their parent's position; colliders are unscaled boxes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine;

public class Object
{
    public string name;
    internal bool destroyed;
    internal const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    // As in Unity, a destroyed object compares equal to null.
    public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (a is null || a.destroyed) && (b is null || b.destroyed);
    public static bool operator !=(Object a, Object b) => !(a == b);

    // A deep copy, its fields and lists pointed into the copy; the copy is active.
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
    {
        var map = new Dictionary<Object, Object>();
        var root = Copy(original as GameObject ?? (original as Component).gameObject, map);
        foreach (var n in map.Values)
            for (var t = n.GetType(); t != null; t = t.BaseType)
                foreach (var f in t.GetFields(Fields)) f.SetValue(n, Remap(f.GetValue(n), map));
        (root.transform.parent, root.transform.position, root.transform.rotation) = (null, position, rotation);
        foreach (var b in map.Values.OfType<MonoBehaviour>()) { b.started = false; Engine.Send(b, "Awake"); }
        return (T)map[original];
    }

    static object Remap(object value, Dictionary<Object, Object> map)
    {
        if (value is Object o) return map.GetValueOrDefault(o, o);
        if (value is not IList list || !value.GetType().IsGenericType) return value;
        var copy = (IList)Activator.CreateInstance(value.GetType());
        foreach (var x in list) copy.Add(Remap(x, map));
        return copy;
    }

    static GameObject Copy(GameObject g, Dictionary<Object, Object> map)
    {
        // Unity keeps a clone of an inactive original inactive and adds "(Clone)" to its name;
        // here the name is copied unchanged.
        var copy = (GameObject)g.MemberwiseClone();
        map[g] = copy;
        copy.active = true;
        Engine.world.Add(copy);
        foreach (var k in g.components) map[k] = (Object)k.MemberwiseClone();
        foreach (var child in Engine.Children(g)) Copy(child, map);
        return copy;
    }

    // Whole objects only, at the end of the step.
    public static void Destroy(Object obj) => Engine.doomed.Add((GameObject)obj);
}

public class GameObject : Object
{
    public string tag = "Untagged";
    public int layer;
    public readonly Transform transform;
    internal List<Component> components = new();
    internal bool active = true;
    public bool activeInHierarchy => active && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

    public GameObject(string name)
    {
        (this.name, transform) = (name, AddComponent<Transform>());
        Engine.world.Add(this);
    }

    // A prefab is an object left inactive.
    public void SetActive(bool value) => active = value;

    public T AddComponent<T>() where T : Component, new()
    {
        var c = new T { gameObject = this };
        components.Add(c);
        // Unity delays Awake on an inactive object until it is activated; this sends Awake at once
        // regardless.
        Engine.Send(c, "Awake");
        return c;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    /// <summary>
    /// Unity throws for a tag that is not defined; here any string is matched and may give an empty
    /// array.
    /// </summary>
    public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.world.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class MonoBehaviour : Component
{
    internal bool started;

    // The network library's spawn, before Start.
    internal virtual void Spawned() { }

    public static void print(object message) => Console.WriteLine(message);
}

public class Transform : Component
{
    Vector3 local;
    public Quaternion rotation = Quaternion.identity;
    public Vector3 localScale = new(1, 1, 1);

    public Vector3 position
    {
        get => parent is null ? local : parent.position + local;
        set => local = parent is null ? value : value - parent.position;
    }

    public Transform parent
    {
        get;
        set { var p = position; field = value; position = p; }
    }

    public void Rotate(float x, float y, float z) => rotation *= Quaternion.Euler(x, y, z);
}

// The loop: Reset empties the world, Step runs one fixed step.
public static class Engine
{
    internal static readonly List<GameObject> world = new(), doomed = new();
    static HashSet<(BoxCollider, BoxCollider)> touching = new();

    public static void Reset()
    {
        foreach (var g in world.ToList()) Kill(g);
        doomed.Clear();
        touching.Clear();
        Time.frameCount = 0;
    }

    public static void Step()
    {
        Time.frameCount++;
        foreach (var b in Behaviours(false)) { b.started = true; b.Spawned(); Send(b, "Start"); }
        // Only Start, FixedUpdate and LateUpdate are sent; unlike in Unity, no behaviour's Update
        // is ever called.
        foreach (var b in Behaviours(true)) Send(b, "FixedUpdate");
        var boxes = Boxes().ToList();
        // Unlike Unity, no Rigidbody is needed for trigger events, and boxes that only touch at a
        // face (distance 0) count as inside.
        var now = (from a in boxes where a.isTrigger from o in boxes
            where a.gameObject != o.gameObject && a.Distance(o) == 0
            select (a, o)).ToHashSet();
        // Only the trigger's object gets OnTriggerEnter here; in Unity the other collider's object
        // receives it too.
        foreach (var (a, o) in now.Except(touching)) Send(a.gameObject, "OnTriggerEnter", o);
        // As in Unity, a collider destroyed or disabled inside sends no exit.
        foreach (var (a, o) in touching.Except(now).Where(p => boxes.Contains(p.Item1) && boxes.Contains(p.Item2)))
            Send(a.gameObject, "OnTriggerExit", o);
        touching = now;
        foreach (var b in Behaviours(true)) Send(b, "LateUpdate");
        foreach (var g in doomed.ToList()) Kill(g);
        doomed.Clear();
    }

    static List<MonoBehaviour> Behaviours(bool started) => world.Where(g => g.activeInHierarchy).SelectMany(g => g.components)
        .OfType<MonoBehaviour>().Where(b => b.started == started).ToList();

    internal static IEnumerable<BoxCollider> Boxes() => world.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<BoxCollider>().Where(b => b.enabled);
    internal static List<GameObject> Children(GameObject g) => world.Where(w => w.transform.parent == g.transform).ToList();

    static void Kill(GameObject g)
    {
        if (g.destroyed) return;
        foreach (var child in Children(g)) Kill(child);
        foreach (var k in g.components) { Send(k, "OnDestroy"); k.destroyed = true; }
        g.destroyed = true;
        world.Remove(g);
    }

    static void Send(GameObject g, string message, object arg) => g.components.ToList().ForEach(k => Send(k, message, arg));

    // Message methods are found by name, whatever their access, as Unity does.
    internal static void Send(Component k, string message, params object[] args)
    {
        for (var t = k.GetType(); t != typeof(Component); t = t.BaseType)
            if (t.GetMethod(message, Object.Fields) is { } m)
            {
                m.Invoke(k, BindingFlags.DoNotWrapExceptions, null, args, null);
                return;
            }
    }
}

public static class Time
{
    public static float deltaTime => 1 / 60f;
    /// <summary>
    /// Unity's default fixed step is 0.02 s; here it is 1/60 s, the same as deltaTime, which in
    /// Unity varies from frame to frame.
    /// </summary>
    public static float fixedDeltaTime => 1 / 60f;
    public static int frameCount { get; internal set; }
}

public class Collider : Component { public bool isTrigger, enabled = true; }

public class BoxCollider : Collider
{
    public Vector3 center, size = new(1, 1, 1);
    Vector3 Centre => transform.position + center;
    Vector3 Half => size * .5f;
    internal float Distance(Vector3 p) => Gap(p - Centre, Half);
    internal float Distance(BoxCollider o) => Gap(o.Centre - Centre, Half + o.Half);

    static float Gap(Vector3 d, Vector3 h) =>
        new Vector3(MathF.Max(MathF.Abs(d.x) - h.x, 0), MathF.Max(MathF.Abs(d.y) - h.y, 0), MathF.Max(MathF.Abs(d.z) - h.z, 0)).magnitude;
}

public struct RaycastHit { public Transform transform; }

public struct LayerMask { public int value; public static implicit operator int(LayerMask mask) => mask.value; }

public static class Physics
{
    internal static readonly HashSet<(Collider, Collider)> ignored = new();

    public static void IgnoreCollision(Collider a, Collider b) => ignored.UnionWith(new[] { (a, b), (b, a) });

    public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask) =>
        Engine.Boxes().Where(b => (layerMask & 1 << b.gameObject.layer) != 0 && Closest(b, origin, direction, maxDistance) <= radius)
            .Select(b => new RaycastHit { transform = b.transform }).ToArray();

    // The distance to a box is convex along the path: a ternary search finds its least value.
    static float Closest(BoxCollider b, Vector3 origin, Vector3 direction, float hi)
    {
        float lo = 0;
        for (var i = 0; i < 60; i++)
        {
            var s = (hi - lo) / 3;
            if (b.Distance(origin + direction * (lo + s)) < b.Distance(origin + direction * (hi - s))) hi -= s; else lo += s;
        }
        return b.Distance(origin + direction * lo);
    }
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
    public static Vector3 zero => default;
    public static Vector3 down => new(0, -1, 0);
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;
    public static Vector3 operator /(Vector3 a, float d) => a * (1 / d);
    public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
}

/// <summary>
/// Equality here is the record's exact field comparison, while Unity's == accepts rotations whose
/// dot product is within a small tolerance of one.
/// </summary>
public record struct Quaternion
{
    N.Quaternion q;
    Quaternion(N.Quaternion q) => this.q = q;
    const float Rad = MathF.PI / 180;
    public static Quaternion identity => new(N.Quaternion.Identity);

    // Unity's order: z, then x, then y.
    public static Quaternion Euler(float x, float y, float z) => new(N.Quaternion.CreateFromYawPitchRoll(y * Rad, x * Rad, z * Rad));

    // Turns +z to forward with y up; a zero forward gives identity.
    public static Quaternion LookRotation(Vector3 f) => f.magnitude < 1e-5f ? identity :
        new(N.Quaternion.CreateFromRotationMatrix(N.Matrix4x4.CreateWorld(default, new(-f.x, -f.y, -f.z), N.Vector3.UnitY)));
    public static Quaternion operator *(Quaternion a, Quaternion b) => new(a.q * b.q);
}

public static class Mathf
{
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
}

public static class Random { public static int Range(int min, int max) => System.Random.Shared.Next(min, max); }

public record struct Color(float r, float g, float b, float a)
{
    public static Color red => new(1, 0, 0, 1);
    public static Color cyan => new(0, 1, 1, 1);
}

public static class Debug { public static void Log(object message, Object context = null) => Console.WriteLine(message); }

public enum ParticleSystemScalingMode { Hierarchy, Local }

// main is the system itself here, not a module of its own.
public class ParticleSystem : Component
{
    public ParticleSystemScalingMode scalingMode;
    public bool isPlaying { get; private set; }
    public ParticleSystem main => this;
    public void Play() => isPlaying = true;
}

public class AudioClip : Object { }

public class AudioSource : Component
{
    /// <summary>
    /// Prints a line with the clip name and volume instead of playing a sound.
    /// </summary>
    public void PlayOneShot(AudioClip clip, float volumeScale) =>
        Console.WriteLine($"{gameObject.name}: sound {clip?.name} at volume {volumeScale}");
}

public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
public class HideInInspector : Attribute { }
public class SerializeField : Attribute { }
