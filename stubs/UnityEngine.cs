// Stand-in for the Unity engine (namespace UnityEngine): a plain host that lets the scripts run here, with no
// renderer. It holds only what the scripts, the other stand-ins and example/ call: the object hierarchy, the
// frame loop with coroutines, mouse input, plain physics and logging. Engine is the host's side of it.
using System;
using static System.MathF;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace UnityEngine;

public struct Vector2 {
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static float Distance(Vector2 a, Vector2 b) => new Vector3(a.x - b.x, a.y - b.y, 0).magnitude;
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
}

public struct Vector3 {
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 down => new Vector3(0, -1, 0);
    public float magnitude => Sqrt(x * x + y * y + z * z);
    public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
    internal float this[int axis] => axis == 0 ? x : axis == 1 ? y : z;
    public static Vector3 ClampMagnitude(Vector3 v, float max) => v.magnitude > max ? v.normalized * max : v;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator /(Vector3 a, float d) => a * (1 / d);
    public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", x, y, z);
}

public struct Quaternion {
    public float x, y, z, w;
    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    static Quaternion Axis(float degrees, float ax, float ay, float az)
    {
        float half = degrees * Mathf.Deg2Rad / 2, sin = Sin(half);
        return new Quaternion(ax * sin, ay * sin, az * sin, Cos(half));
    }
    // Unity's order: z first, then x, then y.
    public static Quaternion Euler(float x, float y, float z) => Axis(y, 0, 1, 0) * Axis(x, 1, 0, 0) * Axis(z, 0, 0, 1);
    public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);
    public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);
    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y, a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
        a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        var r = q * new Quaternion(v.x, v.y, v.z, 0) * Inverse(q);
        return new Vector3(r.x, r.y, r.z);
    }
    public Vector3 eulerAngles => Transform.Normalize(new Vector3(Asin(Mathf.Clamp(2 * (w * x - y * z), -1, 1)),
        Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y)), Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z))) * Mathf.Rad2Deg);
}

public struct Color {
    public float r, g, b;
    /// <summary>
    /// There is no alpha, unlike Unity's Color, whose three-argument constructor sets alpha to 1.
    /// </summary>
    public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; }
    public static Color green => new Color(0, 1, 0);
    public static Color red => new Color(1, 0, 0);
    public static Color Lerp(Color a, Color b, float t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t);
}

public static class Mathf {
    public const float Deg2Rad = PI / 180f, Rad2Deg = 180f / PI;
    public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
}

public static class Random {
    static readonly System.Random _random = new System.Random();
    public static int Range(int min, int max) => max > min ? _random.Next(min, max) : min;
}

public static class Time {
    /// <summary>
    /// Every frame lasts exactly 1/60 s here, while Unity's deltaTime is the measured length of the
    /// last frame.
    /// </summary>
    public static float deltaTime => 1f / 60f;
    public static float time { get; internal set; }
}

/// <summary>
/// A fixed width, where Unity reports the real screen's.
/// </summary>
public static class Screen { public static int width = 1080; }

// Mouse button 0 only; the host sets where it is and whether it is held.
public static class Input {
    /// <summary>
    /// Set by the host, whereas Unity's mousePosition is read-only.
    /// </summary>
    public static Vector3 mousePosition;
    public static bool mouseHeld;
    internal static bool heldLastFrame;
    public static bool GetMouseButton(int button) => button == 0 && mouseHeld;
    public static bool GetMouseButtonDown(int button) => button == 0 && mouseHeld && !heldLastFrame;
    public static bool GetMouseButtonUp(int button) => button == 0 && !mouseHeld && heldLastFrame;
}

/// <summary>
/// Messages go to Engine.log rather than a console; a null message is stored as null.
/// </summary>
public static class Debug { public static void Log(object message) => Engine.log.Add(message?.ToString()); }

public class HideInInspectorAttribute : Attribute { }

public class Object {
    internal bool destroyed;
    public virtual string name { get; set; }
    internal virtual bool gone => destroyed;
    public static void Destroy(Object obj, float t = 0f) => Engine.destroys.Add((obj, Time.time + t));
}

public class GameObject : Object {
    internal readonly List<Component> components = new();
    public int layer;
    public string tag = "Untagged";
    public Transform transform { get; }
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
    public GameObject(string name) { this.name = name; transform = AddComponent<Transform>(); Engine.objects.Add(this); }
    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        // Awake runs at once even when the object or a parent is inactive, whereas Unity waits
        // until the object becomes active.
        if (component is MonoBehaviour behaviour) { Engine.behaviours.Add(behaviour); Engine.Send(behaviour, "Awake"); }
        return component;
    }
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    // A deactivated object gets no Update, and its coroutines and those below it stop.
    public void SetActive(bool value)
    {
        activeSelf = value;
        // No OnEnable or OnDisable is sent either way, unlike Unity.
        if (!value) foreach (var behaviour in transform.Below().SelectMany(t => t.gameObject.components.OfType<MonoBehaviour>())) behaviour.StopAllCoroutines();
    }
    public static GameObject Find(string name)
    {
        var path = name.Split('/', 2);
        return Engine.objects.Where(o => o.name == path[0] && o.activeInHierarchy)
            .Select(o => path.Length > 1 ? o.transform.Find(path[1]) : o.transform).FirstOrDefault(t => t != null)?.gameObject;
    }
}

public class Component : Object {
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    internal override bool gone => destroyed || gameObject.destroyed;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T[] GetComponentsInChildren<T>() => transform.Below().Where(t => t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();
    internal string label => transform.parent == null ? name : transform.parent.name + "/" + name;
}

public class Transform : Component {
    readonly List<Transform> _children = new();
    Transform _parent;
    Vector3 _localEulerAngles;
    public Vector3 localPosition;
    internal static Vector3 Normalize(Vector3 e) => new Vector3((e.x % 360 + 360) % 360, (e.y % 360 + 360) % 360, (e.z % 360 + 360) % 360);
    // Local angles read back as set (in 0..360); world ones are worked out through the parents.
    public Vector3 localEulerAngles { get => _localEulerAngles; set => _localEulerAngles = Normalize(value); }
    public Quaternion rotation
    {
        get => _parent == null ? Quaternion.Euler(_localEulerAngles) : _parent.rotation * Quaternion.Euler(_localEulerAngles);
        set => _localEulerAngles = (_parent == null ? value : Quaternion.Inverse(_parent.rotation) * value).eulerAngles;
    }
    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    public Vector3 position
    {
        get => _parent == null ? localPosition : _parent.position + _parent.rotation * localPosition;
        set => localPosition = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
    }
    public Vector3 right => rotation * new Vector3(1, 0, 0);
    public Transform parent { get => _parent; set => SetParent(value); }
    public void SetParent(Transform parent, bool worldPositionStays = true)
    {
        Vector3 oldPosition = position;
        Quaternion oldRotation = rotation;
        _parent?._children.Remove(this);
        _parent = parent;
        parent?._children.Add(this);
        if (worldPositionStays) { position = oldPosition; rotation = oldRotation; }
    }
    public int childCount => _children.Count;
    public Transform GetChild(int index) => _children[index];
    public Transform Find(string path)
    {
        Transform found = this;
        foreach (var part in path.Split('/'))
            if ((found = found._children.FirstOrDefault(c => c.name == part)) == null) return null;
        return found;
    }
    internal IEnumerable<Transform> Below() => _children.SelectMany(c => c.Below()).Prepend(this);
}

public class MonoBehaviour : Component {
    internal bool started;
    internal readonly List<Coroutine> coroutines = new();
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        var coroutine = new Coroutine { routine = routine };
        coroutines.Add(coroutine);
        coroutine.Step();
        return coroutine;
    }
    public void StopCoroutine(Coroutine coroutine) => coroutine.done = true;
    public void StopAllCoroutines() => coroutines.ForEach(c => c.done = true);
    internal void RunCoroutines()
    {
        foreach (var c in coroutines.ToList()) if (!c.done && Time.time >= c.time) c.Step();
        coroutines.RemoveAll(c => c.done);
    }
}

// Resumes on the next frame, or after its WaitForSeconds.
public class Coroutine {
    internal IEnumerator routine;
    internal bool done;
    internal float time;
    internal void Step()
    {
        done = !routine.MoveNext() || done;
        time = Time.time + (routine.Current is WaitForSeconds wait ? wait.seconds : Time.deltaTime) - 1e-4f;
    }
}

public class WaitForSeconds {
    internal readonly float seconds;
    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

public class Camera : Component {
    public float fieldOfView = 60f;
    public static Camera main => Engine.objects.Where(o => o.tag == "MainCamera" && o.activeInHierarchy).Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);
}

public class SpriteRenderer : Component { public Color color; }

// Animator, AudioSource and ParticleSystem keep their state and log what a screen or a speaker would show.
public class Animator : Component {
    readonly Dictionary<string, bool> _bools = new();
    public bool applyRootMotion;
    public void SetTrigger(string name) => Debug.Log($"{label} animator: {name}");
    public bool GetBool(string name) => _bools.GetValueOrDefault(name);
    public void SetBool(string name, bool value)
    {
        if (GetBool(name) != value) Debug.Log($"{label} animator: {name} = {value}");
        _bools[name] = value;
    }
}

public class AudioClip : Object {
    public float length { get; private set; }
    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name, length = (float)lengthSamples / frequency };
}

public class AudioSource : Component {
    float _playingUntil = -1f;
    public bool isPlaying => Time.time < _playingUntil;
    public void PlayOneShot(AudioClip clip)
    {
        Debug.Log($"{label} sound: {clip.name}");
        _playingUntil = Max(_playingUntil, Time.time + clip.length);
    }
}

public class ParticleSystem : Component {
    public bool isPlaying { get; private set; }
    public void Play() { isPlaying = true; Debug.Log($"{label} particles: play"); }
    public void Stop() { isPlaying = false; Debug.Log($"{label} particles: stop"); }
}

public struct LayerMask {
    public int value;
    public static implicit operator int(LayerMask mask) => mask.value;
    public static implicit operator LayerMask(int value) => new LayerMask { value = value };
}

public class Collider : Component { }

// An axis-aligned box: rotation and scale are not taken into account.
public class BoxCollider : Collider {
    public Vector3 center, size = new Vector3(1, 1, 1);
    internal Vector3 min => transform.position + center - size / 2;
    internal Vector3 max => transform.position + center + size / 2;
}

public class CapsuleCollider : Collider { public float radius = 0.5f; }

public class Collision { public Collider collider { get; internal set; } }

public struct RaycastHit { public Collider collider; public float distance; }

[System.Flags]
public enum RigidbodyConstraints { FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64 }

public enum ForceMode { VelocityChange }

public class Rigidbody : Component {
    internal Collider contact;
    public Vector3 velocity, angularVelocity;
    public float maxAngularVelocity = 7f;
    public bool isKinematic, useGravity = true;
    public RigidbodyConstraints constraints;
    public Vector3 position { get => transform.position; set => transform.position = value; }
    public void AddForce(Vector3 force, ForceMode mode) => velocity += force;
    /// <summary>
    /// Torque acts as if the inertia were 1 about every axis, unlike Unity, where the body's
    /// inertia tensor divides it; the 7 rad/s cap matches Unity's default.
    /// </summary>
    public void AddTorque(Vector3 torque) => angularVelocity = Vector3.ClampMagnitude(angularVelocity + torque * Time.deltaTime, maxAngularVelocity);
}

// Plain physics: gravity, spin about z, and bodies with a collider as points that stop on top of a box they enter.
public static class Physics {
    public static Vector3 gravity = new Vector3(0, -9.81f, 0);
    static IEnumerable<T> All<T>() => Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToList();

    public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => Raycast(origin, direction, out _, maxDistance, layerMask);
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
    {
        hitInfo = default;
        direction = direction.normalized;
        foreach (var box in All<BoxCollider>().Where(b => (layerMask & (1 << b.gameObject.layer)) != 0))
        {
            // A ray that starts inside a box hits it at distance 0, since near starts at 0 and the
            // entry distances are negative; Unity does not detect a collider the ray starts
            // inside. Only boxes are tested, so capsules are never hit.
            float near = 0, far = maxDistance;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis], d = direction[axis], low = box.min[axis], high = box.max[axis];
                if (Abs(d) < 1e-6f) { if (o < low || o > high) far = -1; continue; }
                near = Max(near, Min((low - o) / d, (high - o) / d));
                far = Min(far, Max((low - o) / d, (high - o) / d));
            }
            if (near <= far && (hitInfo.collider == null || near < hitInfo.distance)) hitInfo = new RaycastHit { collider = box, distance = near };
        }
        return hitInfo.collider != null;
    }

    internal static void Simulate(float dt)
    {
        foreach (var body in All<Rigidbody>())
        {
            if (body.isKinematic) { body.contact = null; continue; }
            if (body.useGravity) body.velocity += gravity * dt;
            if (body.constraints.HasFlag(RigidbodyConstraints.FreezePositionZ)) body.velocity.z = 0;
            if (body.constraints.HasFlag(RigidbodyConstraints.FreezeRotationZ)) body.angularVelocity.z = 0;
            else body.transform.localEulerAngles += new Vector3(0, 0, body.angularVelocity.z * Mathf.Rad2Deg * dt);
            Vector3 next = body.position + body.velocity * dt;
            var box = body.GetComponent<Collider>() == null ? null : All<BoxCollider>().FirstOrDefault(b => b.gameObject != body.gameObject
                && next.x >= b.min.x && next.x <= b.max.x && next.y >= b.min.y && next.y <= b.max.y && next.z >= b.min.z && next.z <= b.max.z);
            if (box == null) body.contact = null;
            else
            {
                next.y = box.max.y;
                body.velocity = body.angularVelocity = Vector3.zero;
            }
            body.position = next;
            if (box == null || body.contact == box) continue;
            body.contact = box;
            // The message goes only to the moving body's object; Unity also sends OnCollisionEnter
            // to the object of the collider it hits, and its Collision carries contact points that
            // this one lacks.
            foreach (var b in body.gameObject.components.OfType<MonoBehaviour>().ToList()) Engine.Send(b, "OnCollisionEnter", new Collision { collider = box });
        }
    }
}

// The host's side: a fresh scene, and the frame loop that the scene's objects run in.
public static class Engine {
    internal static readonly List<GameObject> objects = new();
    internal static readonly List<MonoBehaviour> behaviours = new();
    internal static readonly List<(Object obj, float time)> destroys = new();
    public static readonly List<string> log = new();

    public static void Reset()
    {
        objects.ForEach(o => o.destroyed = true);
        objects.Clear(); behaviours.Clear(); destroys.Clear(); log.Clear();
        Time.time = 0;
        Input.mouseHeld = Input.heldLastFrame = false;
    }

    internal static void Send(Component target, string message, params object[] args)
    {
        var method = target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        method?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : args, null);
    }

    static IEnumerable<MonoBehaviour> Live() => behaviours.Where(b => !b.gone && b.gameObject.activeInHierarchy).ToList();

    // One frame of 1/60 s: Start, Update, coroutines, physics, then the destroys that are due.
    public static void Step()
    {
        Time.time += Time.deltaTime;
        foreach (var b in Live()) if (!b.started) { b.started = true; Send(b, "Start"); }
        foreach (var b in Live()) if (b.started) Send(b, "Update");
        foreach (var b in Live()) b.RunCoroutines();
        // No FixedUpdate is sent, and physics takes one step per frame after coroutines, whereas
        // Unity simulates on its fixed step, 0.02 s by default, ahead of Update.
        Physics.Simulate(Time.deltaTime);
        foreach (var due in destroys.Where(d => d.time <= Time.time + 1e-4f).ToList())
        {
            destroys.Remove(due);
            due.obj.destroyed = true;
            if (due.obj is not GameObject gameObject) continue;
            foreach (var t in gameObject.transform.Below().ToList()) { t.gameObject.destroyed = true; objects.Remove(t.gameObject); }
            gameObject.transform.SetParent(null, false);
        }
        behaviours.RemoveAll(b => b.gone);
        Input.heldLastFrame = Input.mouseHeld;
    }

    public static void Run(float seconds)
    {
        for (int i = 0; i < Round(seconds / Time.deltaTime); i++) Step();
    }
}
