// Stand-in for the Unity engine (UnityEngine): one plain world per process with only what the
// scripts call. The host (the player or a test) registers scenes and runs frames with Engine.Frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine;

/// <summary>The host-facing side: frames, prefabs, focus and a fresh world.</summary>
public static class Engine
{
    internal static List<GameObject> objects = new List<GameObject>();
    internal static List<Object> destroyQueue = new List<Object>();
    internal static List<Coroutine> coroutines = new List<Coroutine>();
    internal static List<Component> pendingAwake = new List<Component>();
    internal static int building;
    internal static bool prefabMode;
    static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

    /// <summary>Builds a template that is not in the world: it gets no messages and is found by no search.</summary>
    public static GameObject MakePrefab(Func<GameObject> build)
    {
        prefabMode = true;
        try { return build(); } finally { prefabMode = false; }
    }

    /// <summary>Runs one frame: Start, Update, coroutines, LateUpdate, then destruction and a pending scene load.</summary>
    public static void Frame(float deltaTime)
    {
        Time.deltaTime = deltaTime;
        Time.time += deltaTime;
        var live = Behaviours();
        foreach (var b in live.Where(b => !b.started && b.Live)) { b.started = true; Send(b, "Start"); }
        foreach (var b in live.Where(b => b.started && b.Live)) Send(b, "Update");
        foreach (var c in coroutines.ToList()) c.Step();
        foreach (var b in live.Where(b => b.started && b.Live)) Send(b, "LateUpdate");
        EndOfFrame();
        Input.down.Clear();
    }

    /// <summary>Tells every behaviour that the application (the browser tab) gained or lost focus.</summary>
    public static void SetFocus(bool focus)
    {
        foreach (var b in Behaviours()) Send(b, "OnApplicationFocus", focus);
    }

    /// <summary>Destroys every object and starts the clock again, for a fresh run in the same process.</summary>
    public static void Reset()
    {
        foreach (var go in objects.ToList()) DestroyNow(go);
        coroutines.Clear();
        destroyQueue.Clear();
        Time.time = 0;
        Application.exitCode = null;
    }

    static List<MonoBehaviour> Behaviours() => objects.Where(o => o.activeInHierarchy)
        .SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();

    internal static void EndOfFrame()
    {
        while (destroyQueue.Count > 0)
        {
            var o = destroyQueue[0];
            destroyQueue.RemoveAt(0);
            if (o is GameObject go) DestroyNow(go);
            else if (o is Component c && !c.destroyed)
            {
                c.gameObject.components.Remove(c);
                Finish(c);
            }
        }
        SceneManager.LoadPending();
    }

    internal static void DestroyNow(GameObject go)
    {
        if (go.destroyed) return;
        foreach (Transform child in go.transform) DestroyNow(child.gameObject);
        go.transform.SetParent(null);
        foreach (var c in go.components.ToList()) Finish(c);
        go.destroyed = true;
        objects.Remove(go);
    }

    static void Finish(Component c)
    {
        if (c is MonoBehaviour b && b.awoken) Send(b, "OnDestroy");
        c.destroyed = true;
        coroutines.RemoveAll(co => co.owner == c);
    }

    internal static void Register(GameObject go)
    {
        if (prefabMode) go.isPrefab = true;
        else objects.Add(go);
    }

    internal static void Added(Component c)
    {
        if (building > 0) pendingAwake.Add(c);
        else TryAwake(c);
    }

    internal static void TryAwake(Component c)
    {
        if (c is MonoBehaviour b && !b.awoken && !c.gameObject.isPrefab && c.gameObject.activeInHierarchy)
        {
            b.awoken = true;
            Send(b, "Awake");
        }
    }

    /// <summary>Awake for everything that a scene build or an Instantiate added, once the whole of it exists.</summary>
    internal static void EndBuild()
    {
        if (--building > 0) return;
        var list = pendingAwake.ToList();
        pendingAwake.Clear();
        foreach (var c in list) TryAwake(c);
    }

    /// <summary>Calls a message found by name, as Unity does; an exception is logged and the frame goes on.</summary>
    internal static void Send(Component c, string name, object arg = null)
    {
        var t = c.GetType();
        if (!messages.TryGetValue((t, name), out var m))
        {
            for (var x = t; m == null && x != null && x != typeof(Component); x = x.BaseType)
                m = x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length <= 1);
            messages[(t, name)] = m;
        }
        if (m == null) return;
        try { m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg }); }
        catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
    }

    internal static GameObject Clone(GameObject src, Vector3? position, Quaternion? rotation)
    {
        building++;
        var map = new Dictionary<Object, Object>();
        var pairs = new List<(Component, Component)>();
        var root = CloneTree(src, null, map, pairs);
        root.name = src.name + "(Clone)";
        foreach (var (from, to) in pairs)
            for (var t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && f.FieldType.Namespace != "UnityEngine.Events")
                        f.SetValue(to, Remap(f.GetValue(from), map));
        if (position != null) root.transform.position = position.Value;
        if (rotation != null) root.transform.rotation = rotation.Value;
        EndBuild();
        return root;
    }

    static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
    {
        var go = new GameObject(src.name) { tag = src.tag, active = src.active };
        if (src.transform is RectTransform r) go.AddComponent<RectTransform>().sizeDelta = r.sizeDelta;
        go.transform.localPosition = src.transform.localPosition;
        go.transform.localRotation = src.transform.localRotation;
        if (parent != null) go.transform.SetParent(parent, false);
        map[src] = go;
        map[src.transform] = go.transform;
        foreach (var c in src.components.Where(c => !(c is Transform)))
        {
            var copy = (Component)Activator.CreateInstance(c.GetType(), true);
            copy.gameObject = go;
            go.components.Add(copy);
            map[c] = copy;
            pairs.Add((c, copy));
            Added(copy);
        }
        foreach (Transform child in src.transform) CloneTree(child.gameObject, go.transform, map, pairs);
        return go;
    }

    /// <summary>
    /// Only Object values and arrays of them are remapped or copied; a List or a plain class held
    /// in a field ends up shared by the original and the clone, whereas Unity's Instantiate gives
    /// the clone its own copy through serialization.
    /// </summary>
    static object Remap(object value, Dictionary<Object, Object> map)
    {
        if (value is Object o && map.TryGetValue(o, out var m)) return m;
        if (value is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
        {
            var copy = (Array)a.Clone();
            for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
            return copy;
        }
        return value;
    }
}

public class Object
{
    string _name;
    internal bool destroyed;

    public string name
    {
        get => this is Component c ? c.gameObject.name : _name;
        set { if (this is Component c) c.gameObject.name = value; else _name = value; }
    }

    static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
    public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !Dead(o);

    public static GameObject Instantiate(GameObject original) => Engine.Clone(original, null, null);

    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) =>
        Engine.Clone(original, position, rotation);

    /// <summary>Destroyed at the end of the frame; null is ignored.</summary>
    public static void Destroy(Object obj)
    {
        if (!Dead(obj)) Engine.destroyQueue.Add(obj);
    }

    public static void DontDestroyOnLoad(Object target)
    {
        var go = target as GameObject ?? ((Component)target).gameObject;
        go.keep = true;
    }

    public static T FindObjectOfType<T>() => FindObjectsOfType<T>().FirstOrDefault();

    public static T[] FindObjectsOfType<T>(bool includeInactive = false) => Engine.objects
        .Where(o => includeInactive || o.activeInHierarchy)
        .SelectMany(o => o.components).OfType<T>().ToArray();
}

public sealed class GameObject : Object
{
    internal List<Component> components = new List<Component>();
    internal bool active = true, isPrefab, keep;
    public string tag = "Untagged";
    public Transform transform;
    public GameObject gameObject => this;

    public GameObject(string name = "GameObject")
    {
        this.name = name;
        transform = new Transform { gameObject = this };
        components.Add(transform);
        Engine.Register(this);
    }

    public bool activeSelf => active;
    public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        if (active == value) return;
        active = value;
        if (value && activeInHierarchy) Awaken(this);
    }

    static void Awaken(GameObject go)
    {
        foreach (var c in go.components.ToList()) Engine.TryAwake(c);
        foreach (Transform child in go.transform) if (child.gameObject.active) Awaken(child.gameObject);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            if (GetComponent(r.type) == null) AddComponent(r.type);
        var c = (Component)Activator.CreateInstance(type, true);
        c.gameObject = this;
        if (c is RectTransform rect)
        {
            rect.localPosition = transform.localPosition;
            rect.localRotation = transform.localRotation;
            rect._parent = transform._parent;
            rect.children = transform.children;
            foreach (var child in rect.children) child._parent = rect;
            if (rect._parent != null) rect._parent.children[rect._parent.children.IndexOf(transform)] = rect;
            components[0] = transform = rect;
            return rect;
        }
        components.Add(c);
        Engine.Added(c);
        return c;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

    /// <summary>Calls the named method on every behaviour of this object, with the argument if it takes one.</summary>
    public void SendMessage(string methodName, object value = null)
    {
        // A name that no behaviour here defines is skipped without a word, while Unity's
        // SendMessage, with its default RequireReceiver option, logs an error when nothing
        // receives the message.
        foreach (var c in components.OfType<MonoBehaviour>().ToList()) Engine.Send(c, methodName, value);
    }

    /// <summary>
    /// Only whole names are compared, so a name with slashes is matched literally; Unity's
    /// GameObject.Find also reads such a name as a path through the hierarchy.
    /// </summary>
    public static GameObject Find(string name) => Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

    public static GameObject[] FindGameObjectsWithTag(string tag) =>
        Engine.objects.Where(o => o.tag == tag && o.activeInHierarchy).ToArray();
}

public class Component : Object
{
    public GameObject gameObject;
    public Transform transform => gameObject.transform;
    public string tag { get => gameObject.tag; set => gameObject.tag = value; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    internal bool awoken, started;
    internal bool Live => !destroyed && enabled && gameObject.activeInHierarchy;

    /// <summary>Runs the routine up to its first yield now, then on later frames.</summary>
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        var c = new Coroutine { owner = this, routine = routine };
        Engine.coroutines.Add(c);
        c.Advance();
        return c;
    }
}

public class Coroutine
{
    internal MonoBehaviour owner;
    internal IEnumerator routine;
    float resumeAt;
    WaitUntil until;

    internal void Step()
    {
        if (owner.destroyed || !owner.gameObject.activeInHierarchy) { Engine.coroutines.Remove(this); return; }
        if (Time.time < resumeAt || (until != null && !until.predicate())) return;
        Advance();
    }

    internal void Advance()
    {
        bool more;
        try { more = routine.MoveNext(); }
        catch (Exception e) { Debug.LogException(e); more = false; }
        if (!more) { Engine.coroutines.Remove(this); return; }
        // A yielded Coroutine or nested IEnumerator counts like null here, so the routine goes on
        // next frame; Unity waits until the nested routine has finished.
        resumeAt = routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
        until = routine.Current as WaitUntil;
    }
}

public class WaitForSeconds
{
    public float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
}

public class WaitUntil
{
    public Func<bool> predicate;
    public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
}

public class Transform : Component, IEnumerable
{
    internal Transform _parent;
    internal List<Transform> children = new List<Transform>();
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;

    public Vector3 position
    {
        // Transform has no scale here, so world position ignores the parents' scale that Unity
        // applies.
        get => _parent == null ? localPosition : _parent.position + _parent.rotation * localPosition;
        set => localPosition = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
    }

    public Quaternion rotation
    {
        get => _parent == null ? localRotation : _parent.rotation * localRotation;
        set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
    }

    public Vector3 localEulerAngles
    {
        get => localRotation.eulerAngles;
        set => localRotation = Quaternion.Euler(value);
    }

    public Transform parent { get => _parent; set => SetParent(value); }
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];

    public void SetParent(Transform p, bool worldPositionStays = true)
    {
        var (pos, rot) = (position, rotation);
        _parent?.children.Remove(this);
        _parent = p;
        p?.children.Add(this);
        if (worldPositionStays) { position = pos; rotation = rot; }
    }

    public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
}

public class RectTransform : Transform
{
    public Vector2 sizeDelta;
}

public class CharacterController : Component
{
    public float stepOffset = 0.3f;
    public bool enabled = true;
    public bool isGrounded;

    /// <summary>Moves by motion; the plane y = 0 is the ground for a move that reaches it from above.</summary>
    public void Move(Vector3 motion)
    {
        var from = transform.position;
        var to = from + motion;
        // No colliders are consulted: only the plane y = 0 stops a fall, and walls, slopes and
        // stepOffset have no effect, whereas Unity's Move sweeps a capsule against the scene's
        // colliders and returns CollisionFlags. A move that starts below zero is never grounded.
        isGrounded = from.y >= 0 && to.y <= 0;
        if (isGrounded) to.y = 0;
        transform.position = to;
    }
}

public class Animator : Component
{
    public Dictionary<string, object> parameters = new Dictionary<string, object>();
    public bool applyRootMotion;
    public RuntimeAnimatorController runtimeAnimatorController;
    public Avatar avatar;

    /// <summary>
    /// The value is only stored; no state machine runs and no name is checked, whereas Unity warns
    /// when the parameter does not exist in the controller.
    /// </summary>
    public void SetInteger(string name, int value) => parameters[name] = value;
    public void SetFloat(string name, float value) => parameters[name] = value;
    public void SetBool(string name, bool value) => parameters[name] = value;
}

public class Animation : Component { }
public class RuntimeAnimatorController : Object { }
public class Avatar : Object { }
public class Texture2D : Object { }

public class TextAsset : Object
{
    public string text;
}

/// <summary>Reads a data file from the Resources folder beside the program.</summary>
public static class Resources
{
    public static T Load<T>(string path) where T : TextAsset, new()
    {
        var dir = Path.Combine(AppContext.BaseDirectory, "Resources");
        // Only the last part of path is used and any extension matches, so a file in a subfolder
        // is not found; Unity reads path as relative to a Resources folder.
        var file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault();
        return file == null ? null : new T { name = path, text = File.ReadAllText(file) };
    }
}

public static class Time
{
    public static float time;
    public static float deltaTime;
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    public static void LogError(object message) => Console.WriteLine("Error: " + message);
    public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
}

/// <summary>Axes and buttons as the host sets them; a pressed button is down for one frame.</summary>
public static class Input
{
    public static Dictionary<string, float> axes = new Dictionary<string, float>();
    internal static HashSet<string> down = new HashSet<string>();

    public static void PressButton(string name) => down.Add(name);
    /// <summary>
    /// Gives the host's value at once with no smoothing, and 0 for an axis never set; Unity smooths
    /// keyboard axes over time and throws for an axis that is not set up.
    /// </summary>
    public static float GetAxis(string name) => axes.TryGetValue(name, out var v) ? v : 0;
    public static bool GetButtonDown(string name) => down.Contains(name);
}

public static class Physics
{
    public static Vector3 gravity = new Vector3(0, -9.81f, 0);
}

public enum CursorLockMode { None, Locked, Confined }

public static class Cursor
{
    public static CursorLockMode lockState;
    public static bool visible = true;
}

public static class GUIUtility
{
    public static string systemCopyBuffer = "";
}

public enum RuntimePlatform { LinuxPlayer, WebGLPlayer }

public static class Application
{
    public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
    public static string absoluteURL = "";
    public static bool isBatchMode;
    /// <summary>Set by Quit; the host ends its frame loop with it.</summary>
    public static int? exitCode;

    public static void Quit(int exitCode = 0) => Application.exitCode = exitCode;
}

/// <summary>Kept as JSON in the file at path.</summary>
public static class PlayerPrefs
{
    public static string path = "playerprefs.json";
    static Dictionary<string, string> values;

    static Dictionary<string, string> Values => values ??= File.Exists(path)
        ? Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
        : new Dictionary<string, string>();

    public static string GetString(string key, string defaultValue = "") =>
        Values.TryGetValue(key, out var v) ? v : defaultValue;

    public static void SetString(string key, string value) => Values[key] = value;
    public static void Save() => File.WriteAllText(path, Newtonsoft.Json.JsonConvert.SerializeObject(Values));
    /// <summary>Forgets what was read, so the next read comes from the file again.</summary>
    public static void Reload() => values = null;
}

[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
[AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
[AttributeUsage(AttributeTargets.Field)] public class SpaceAttribute : Attribute { public SpaceAttribute(float height) { } }

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class RequireComponent : Attribute
{
    public Type type;
    public RequireComponent(Type type) { this.type = type; }
}
