// Stand-in for the Mirror networking library (Mirror): real networking between processes as JSON
// lines over TCP. Mirror's weaver is replaced at run time by Harmony patches on [Command],
// [ClientRpc] and [Server] methods; [SyncVar] fields are compared and sent every frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using HarmonyLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Mirror;

/// <summary>
/// This stub finds a server-side change by comparing each field's JSON with what it last sent, once
/// a frame, instead of through Mirror's weaver-made setter, so a plain assignment on a host does
/// not call the hook as Mirror's does; SetSyncVar does call it.
/// </summary>
[AttributeUsage(AttributeTargets.Field)] public class SyncVarAttribute : Attribute { public string hook; }
/// <summary>
/// requiresAuthority is read by nothing here: the server invokes a command from any client, whereas
/// Mirror ignores a command from a client that does not own the object when this is true.
/// </summary>
[AttributeUsage(AttributeTargets.Method)] public class CommandAttribute : Attribute { public bool requiresAuthority = true; }
[AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { }
[AttributeUsage(AttributeTargets.Method)] public class ServerAttribute : Attribute { }

/// <summary>
/// Only a plain list in this stub: its contents are never synced, unlike Mirror's SyncList, which
/// sends each change to clients.
/// </summary>
public class SyncList<T> : List<T> { }

/// <summary>One line on the wire; values are JSON text.</summary>
public class Message
{
    public string t, name;
    public uint id;
    public int index = -1;
    public bool owner, player;
    public Vector3 pos;
    public Quaternion rot;
    public Dictionary<string, string> vars;
    public string[] args;
}

public class NetworkConnection
{
    public int connectionId;
    public NetworkIdentity identity;
    public bool isReady;
    internal TcpClient tcp;
    internal bool closed;
    static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly() };

    /// <summary>Public fields only, as Unity serializes them.</summary>
    class FieldsOnly : DefaultContractResolver
    {
        protected override List<MemberInfo> GetSerializableMembers(Type t) =>
            t.GetFields(BindingFlags.Public | BindingFlags.Instance).ToList<MemberInfo>();
    }

    internal static string ToJson(object value) => JsonConvert.SerializeObject(value, Settings);
    internal static object FromJson(string json, Type type) => JsonConvert.DeserializeObject(json, type, Settings);

    public void Disconnect()
    {
        closed = true;
        tcp?.Close();
    }

    /// <summary>A host's own connection has no socket: its client shares the server's objects.</summary>
    internal void Send(Message m)
    {
        if (tcp == null) { if (!closed) NetworkClient.HandleLocal(m); return; }
        try { lock (this) tcp.GetStream().Write(System.Text.Encoding.UTF8.GetBytes(ToJson(m) + "\n")); }
        catch (Exception) { }
    }

    /// <summary>Reads lines on a thread of its own into inbox; the end of the stream is a "disconnect".</summary>
    internal void Read(ConcurrentQueue<(NetworkConnection, Message)> inbox) => new Thread(() =>
    {
        try
        {
            var reader = new StreamReader(tcp.GetStream());
            string line;
            while ((line = reader.ReadLine()) != null) inbox.Enqueue((this, (Message)FromJson(line, typeof(Message))));
        }
        catch (Exception e) when (!closed && !(e is ObjectDisposedException))
        {
            inbox.Enqueue((this, new Message { t = "error", name = e.Message }));
        }
        catch (Exception) { }
        inbox.Enqueue((this, new Message { t = "disconnect" }));
    }) { IsBackground = true }.Start();
}

public class NetworkIdentity : MonoBehaviour
{
    internal static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
    /// <summary>The prefab's name for an object made from a registered prefab; null for a scene object.</summary>
    public string assetId;
    internal int sceneIndex = -1;
    internal Dictionary<string, string> sentVars;
    public uint netId { get; internal set; }
    public bool isServer { get; internal set; }
    public bool isClient { get; internal set; }
    public bool isLocalPlayer { get; internal set; }
    public bool hasAuthority { get; internal set; }
    public NetworkConnection connectionToClient { get; internal set; }

    internal NetworkBehaviour[] GetComponents() => gameObject.components.OfType<NetworkBehaviour>().ToArray();

    /// <summary>Every [SyncVar] of this object's behaviours, keyed "behaviour index.field".</summary>
    internal Dictionary<string, string> Vars()
    {
        var vars = new Dictionary<string, string>();
        var behaviours = GetComponents();
        for (int i = 0; i < behaviours.Length; i++)
            foreach (var f in NetworkBehaviour.SyncFields(behaviours[i].GetType()))
                vars[i + "." + f.Name] = NetworkConnection.ToJson(f.GetValue(behaviours[i]));
        return vars;
    }

    /// <summary>Sets received values and calls each hook with (old, new) when the value changed.</summary>
    internal void Apply(Dictionary<string, string> vars)
    {
        foreach (var (key, json) in vars)
        {
            var b = GetComponents()[int.Parse(key.Split('.')[0])];
            var f = NetworkBehaviour.SyncFields(b.GetType()).First(x => x.Name == key.Split('.')[1]);
            var old = f.GetValue(b);
            if (NetworkConnection.ToJson(old) == json) continue;
            var value = NetworkConnection.FromJson(json, f.FieldType);
            f.SetValue(b, value);
            var hook = f.GetCustomAttribute<SyncVarAttribute>().hook;
            if (hook != null) b.CallHook(hook, old, value);
        }
    }

    internal void SendSpawn(NetworkConnection to) => to.Send(new Message
    {
        t = "spawn", id = netId, index = sceneIndex, name = assetId, owner = connectionToClient == to,
        player = to.identity == this, pos = transform.position, rot = transform.rotation, vars = Vars()
    });

    void OnDestroy()
    {
        if (netId != 0 && spawned.Remove(netId) && NetworkServer.active) NetworkServer.SendToReady(new Message { t = "destroy", id = netId });
    }
}

public class NetworkBehaviour : MonoBehaviour
{
    static NetworkBehaviour() => Weaver.Patch();

    NetworkIdentity identity;
    public NetworkIdentity netIdentity => identity ??= GetComponent<NetworkIdentity>();
    public uint netId => netIdentity?.netId ?? 0;
    public bool isServer => netIdentity != null && netIdentity.isServer;
    public bool isClient => netIdentity != null && netIdentity.isClient;
    public bool isLocalPlayer => netIdentity != null && netIdentity.isLocalPlayer;
    public NetworkConnection connectionToClient => netIdentity?.connectionToClient;

    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    internal static IEnumerable<FieldInfo> SyncFields(Type t) =>
        t.GetFields(Members).Where(f => f.IsDefined(typeof(SyncVarAttribute)));

    internal void CallHook(string hook, object old, object value) => GetType().GetMethod(hook, Members).Invoke(this, new[] { old, value });

    /// <summary>What the weaver's Network&lt;field&gt; setter does: the server sends the change; a host calls the hook.</summary>
    protected void SetSyncVar<T>(ref T field, T value, string hook)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return;
        var old = field;
        field = value;
        if (NetworkServer.active && NetworkClient.active) CallHook(hook, old, value);
    }

    internal Message Call(string type, MethodBase method, object[] args) => new Message
    {
        t = type, id = netId, index = Array.IndexOf(netIdentity.GetComponents(), this), name = method.Name,
        args = args.Select(NetworkConnection.ToJson).ToArray()
    };

    internal void Invoke(Message m)
    {
        var method = GetType().GetMethod(m.name, Members);
        method.Invoke(this, method.GetParameters().Select((p, i) => NetworkConnection.FromJson(m.args[i], p.ParameterType)).ToArray());
    }
}

/// <summary>Sends the transform from its authority: the owning client with clientAuthority, else the server.</summary>
public class NetworkTransform : NetworkBehaviour
{
    public bool clientAuthority;
    internal Vector3 sentPos;
    internal Quaternion sentRot;

    internal bool Changed()
    {
        if (transform.position == sentPos && Quaternion.Angle(transform.rotation, sentRot) < 0.01f) return false;
        (sentPos, sentRot) = (transform.position, transform.rotation);
        return true;
    }

    internal Message Message => new Message { t = "tf", id = netId, pos = sentPos, rot = sentRot };
}

/// <summary>Does the weaver's work on [Command], [ClientRpc] and [Server] methods with Harmony prefixes.</summary>
static class Weaver
{
    static bool patched;

    internal static void Patch()
    {
        if (patched) return;
        patched = true;
        var harmony = new Harmony("mirror.weaver");
        foreach (var type in typeof(NetworkBehaviour).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(NetworkBehaviour))))
            foreach (var m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var prefix = m.IsDefined(typeof(CommandAttribute)) ? nameof(Command) : m.IsDefined(typeof(ClientRpcAttribute)) ? nameof(ClientRpc)
                    : m.IsDefined(typeof(ServerAttribute)) ? nameof(Server) : null;
                if (prefix != null) harmony.Patch(m, new HarmonyMethod(typeof(Weaver).GetMethod(prefix, BindingFlags.Static | BindingFlags.NonPublic)));
            }
    }

    /// <summary>Runs on the server's copy; a client sends it there instead.</summary>
    static bool Command(object __instance, object[] __args, MethodBase __originalMethod)
    {
        var b = (NetworkBehaviour)__instance;
        if (b.isServer) return true;
        if (NetworkClient.connection != null) NetworkClient.Send(b.Call("cmd", __originalMethod, __args));
        else Debug.LogError("Command " + __originalMethod.Name + " called without an active client");
        return false;
    }

    /// <summary>On the server it goes to every ready client, and runs here only on a host.</summary>
    static bool ClientRpc(object __instance, object[] __args, MethodBase __originalMethod)
    {
        // When no server is active the body simply runs here, whereas Mirror logs an error for an
        // RPC called on a client and skips it.
        if (!NetworkServer.active) return true;
        NetworkServer.SendToReady(((NetworkBehaviour)__instance).Call("rpc", __originalMethod, __args));
        return NetworkClient.active;
    }

    static bool Server(MethodBase __originalMethod)
    {
        if (!NetworkServer.active) Debug.LogWarning("[Server] function '" + __originalMethod.Name + "' called when server was not active");
        return NetworkServer.active;
    }
}

public static class NetworkServer
{
    public static bool active;
    public static Dictionary<int, NetworkConnection> connections = new Dictionary<int, NetworkConnection>();
    internal static readonly ConcurrentQueue<(NetworkConnection, Message)> inbox = new ConcurrentQueue<(NetworkConnection, Message)>();
    static TcpListener listener;
    static uint nextNetId = 1;
    static int nextConnectionId;

    internal static void Listen(int port)
    {
        listener = TcpListener.Create(port);
        listener.Start();
        active = true;
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    var conn = new NetworkConnection { tcp = listener.AcceptTcpClient(), connectionId = Interlocked.Increment(ref nextConnectionId) };
                    inbox.Enqueue((conn, new Message { t = "connect" }));
                    conn.Read(inbox);
                }
            }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
    }

    internal static void Stop()
    {
        listener?.Stop();
        foreach (var c in connections.Values) c.Disconnect();
        connections.Clear();
        active = false;
    }

    static IEnumerable<NetworkConnection> Remote => connections.Values.Where(c => c.isReady && c.tcp != null);

    internal static void SendToReady(Message m)
    {
        foreach (var c in Remote) c.Send(m);
    }

    public static void Spawn(GameObject obj, NetworkConnection owner = null)
    {
        var identity = obj.GetComponent<NetworkIdentity>();
        identity.netId = nextNetId++;
        identity.isServer = true;
        identity.connectionToClient = owner;
        NetworkIdentity.spawned[identity.netId] = identity;
        identity.sentVars = identity.Vars();
        foreach (var c in connections.Values.Where(c => c.isReady)) identity.SendSpawn(c);
    }

    /// <summary>Player objects are kept across scene loads.</summary>
    public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player)
    {
        conn.identity = player.GetComponent<NetworkIdentity>();
        Object.DontDestroyOnLoad(player);
        Spawn(player, conn);
        // This stub has no check for a connection that already has a player and always returns
        // true, whereas Mirror refuses such a call and returns false.
        return true;
    }

    /// <summary>The connection's player becomes the new object; the old one is left as it is.</summary>
    public static bool ReplacePlayerForConnection(NetworkConnection conn, GameObject player, bool keepAuthority = false)
    {
        if (!keepAuthority && conn.identity != null) conn.identity.connectionToClient = null;
        return AddPlayerForConnection(conn, player);
    }

    public static void DestroyPlayerForConnection(NetworkConnection conn)
    {
        foreach (var identity in NetworkIdentity.spawned.Values.Where(i => i.connectionToClient == conn)) Object.Destroy(identity.gameObject);
        conn.identity = null;
    }

    /// <summary>Spawns the scene's networked objects, matched with the clients' by their order.</summary>
    internal static void SpawnSceneObjects()
    {
        foreach (var identity in NetworkClient.SceneObjects()) Spawn(identity.gameObject);
    }

    internal static void Update(NetworkManager manager)
    {
        while (inbox.TryDequeue(out var item))
            if (!item.Item1.closed || item.Item2.t == "disconnect") NetworkManager.Safely(() => Handle(manager, item.Item1, item.Item2));
        foreach (var identity in NetworkIdentity.spawned.Values.ToList())
        {
            var changed = identity.Vars().Where(v => identity.sentVars[v.Key] != v.Value).ToDictionary(v => v.Key, v => v.Value);
            foreach (var v in changed) identity.sentVars[v.Key] = v.Value;
            if (changed.Count > 0) SendToReady(new Message { t = "sync", id = identity.netId, vars = changed });
            var nt = identity.GetComponent<NetworkTransform>();
            if (nt != null && nt.Changed())
                foreach (var c in Remote.Where(c => !(nt.clientAuthority && c == identity.connectionToClient))) c.Send(nt.Message);
        }
    }

    static void Handle(NetworkManager manager, NetworkConnection conn, Message m)
    {
        NetworkIdentity.spawned.TryGetValue(m.id, out var identity);
        switch (m.t)
        {
            case "connect":
                connections[conn.connectionId] = conn;
                if (NetworkManager.networkSceneName != "") conn.Send(new Message { t = "scene", name = NetworkManager.networkSceneName });
                manager.OnServerConnect(conn);
                break;
            case "disconnect":
                if (connections.Remove(conn.connectionId)) manager.OnServerDisconnect(conn);
                break;
            case "error":
                manager.OnServerError(conn, new IOException(m.name));
                break;
            case "ready":
                conn.isReady = true;
                foreach (var i in NetworkIdentity.spawned.Values) i.SendSpawn(conn);
                break;
            case "addplayer":
                manager.OnServerAddPlayer(conn);
                break;
            case "cmd":
                identity?.GetComponents()[m.index].Invoke(m);
                break;
            case "tf" when identity?.connectionToClient == conn:
                (identity.transform.position, identity.transform.rotation) = (m.pos, m.rot);
                break;
        }
    }
}

public static class NetworkClient
{
    public static bool active, ready;
    public static NetworkConnection connection;
    public static NetworkIdentity localPlayer;
    internal static readonly ConcurrentQueue<(NetworkConnection, Message)> inbox = new ConcurrentQueue<(NetworkConnection, Message)>();
    /// <summary>The connection being made or in use; what a closed earlier one still reports is dropped.</summary>
    static NetworkConnection current;

    public static bool isConnected => connection != null;

    internal static void Connect(string address, int port)
    {
        active = true;
        var conn = current = new NetworkConnection { tcp = new TcpClient() };
        new Thread(() =>
        {
            try { conn.tcp.Connect(address, port); }
            catch (Exception) { inbox.Enqueue((conn, new Message { t = "disconnect" })); return; }
            inbox.Enqueue((conn, new Message { t = "connect" }));
            conn.Read(inbox);
        }) { IsBackground = true }.Start();
    }

    /// <summary>A host's client: the server's objects are its own, so only its flags are set.</summary>
    internal static void ConnectHost()
    {
        active = true;
        connection = current = new NetworkConnection();
        NetworkServer.inbox.Enqueue((connection, new Message { t = "connect" }));
        inbox.Enqueue((connection, new Message { t = "connect" }));
    }

    internal static void HandleLocal(Message m)
    {
        if (m.t != "spawn") return;
        var identity = NetworkIdentity.spawned[m.id];
        identity.isClient = true;
        Spawn(identity, m);
    }

    public static void Send(Message m)
    {
        if (connection?.tcp != null) connection.Send(m);
        else if (connection != null) NetworkServer.inbox.Enqueue((connection, m));
    }

    public static bool Ready()
    {
        ready = true;
        Send(new Message { t = "ready" });
        return true;
    }

    public static bool AddPlayer()
    {
        Send(new Message { t = "addplayer" });
        return true;
    }

    /// <summary>Stops the client and removes what the server had spawned here.</summary>
    public static void Shutdown()
    {
        connection?.Disconnect();
        if (!NetworkServer.active)
        {
            foreach (var identity in NetworkIdentity.spawned.Values.Where(i => i.assetId != null)) Object.Destroy(identity.gameObject);
            NetworkIdentity.spawned.Clear();
        }
        inbox.Clear();
        (active, ready, connection, localPlayer) = (false, false, null, null);
    }

    /// <summary>The loaded scene's networked objects in their order; each gets its index.</summary>
    internal static List<NetworkIdentity> SceneObjects()
    {
        // Scene objects are paired across processes by their place in this list, whereas Mirror
        // matches them by a stored sceneId.
        var list = Object.FindObjectsOfType<NetworkIdentity>(true).Where(i => i.assetId == null && i.netId == 0).ToList();
        for (int i = 0; i < list.Count; i++) list[i].sceneIndex = i;
        return list;
    }

    internal static void Update(NetworkManager manager)
    {
        while (active && inbox.TryDequeue(out var item))
            if (item.Item1 == current) NetworkManager.Safely(() => Handle(manager, item.Item1, item.Item2));
        if (!isConnected || NetworkServer.active) return;
        foreach (var identity in NetworkIdentity.spawned.Values.Where(i => i.hasAuthority))
        {
            var nt = identity.GetComponent<NetworkTransform>();
            if (nt != null && nt.clientAuthority && nt.Changed()) Send(nt.Message);
        }
    }

    static void Handle(NetworkManager manager, NetworkConnection conn, Message m)
    {
        NetworkIdentity.spawned.TryGetValue(m.id, out var identity);
        switch (m.t)
        {
            case "connect":
                connection = conn;
                manager.OnClientConnect(conn);
                break;
            case "disconnect":
                manager.OnClientDisconnect(conn);
                break;
            case "error":
                manager.OnClientError(new IOException(m.name));
                break;
            case "scene":
                ready = false;
                manager.clientLoadedScene = true;
                SceneManager.LoadScene(m.name);
                break;
            case "spawn":
                Spawn(identity, m);
                break;
            case "destroy" when identity != null:
                Object.Destroy(identity.gameObject);
                break;
            case "sync":
                identity?.Apply(m.vars);
                break;
            case "rpc":
                identity?.GetComponents()[m.index].Invoke(m);
                break;
            case "tf" when identity != null && !(identity.hasAuthority && identity.GetComponent<NetworkTransform>().clientAuthority):
                (identity.transform.position, identity.transform.rotation) = (m.pos, m.rot);
                break;
        }
    }

    /// <summary>A scene object is woken by its index, anything else made from its prefab and kept across loads.</summary>
    static void Spawn(NetworkIdentity identity, Message m)
    {
        if (identity == null)
        {
            if (m.name == null)
            {
                identity = Object.FindObjectsOfType<NetworkIdentity>(true).FirstOrDefault(i => i.sceneIndex == m.index && i.netId == 0);
                if (identity == null) return;
                identity.gameObject.SetActive(true);
            }
            else
            {
                identity = Object.Instantiate(NetworkManager.singleton.Prefabs().First(p => p.name == m.name), m.pos, m.rot).GetComponent<NetworkIdentity>();
                Object.DontDestroyOnLoad(identity.gameObject);
            }
            (identity.netId, identity.isClient) = (m.id, true);
            NetworkIdentity.spawned[m.id] = identity;
        }
        (identity.hasAuthority, identity.isLocalPlayer) = (m.owner, m.player);
        if (m.player) localPlayer = identity;
        identity.Apply(m.vars);
    }
}

public class NetworkManager : MonoBehaviour
{
    public static NetworkManager singleton;
    public static string networkSceneName = "";
    public bool dontDestroyOnLoad = true;
    public string networkAddress = "localhost";
    /// <summary>
    /// serverTickRate and maxConnections are read by nothing in this stub: the server sends every
    /// frame and accepts any number of connections, whereas Mirror uses them for its send rate and
    /// its connection limit.
    /// </summary>
    public int serverTickRate = 30;
    public int maxConnections = 100;
    public GameObject playerPrefab;
    public bool autoCreatePlayer = true;
    public List<GameObject> spawnPrefabs = new List<GameObject>();
    public bool clientLoadedScene;

    static NetworkManager() => SceneManager.sceneLoaded += scene => singleton?.OnSceneLoaded(scene);

    internal IEnumerable<GameObject> Prefabs() => spawnPrefabs.Prepend(playerPrefab);

    int Port => GetComponent<Mirror.SimpleWeb.SimpleWebTransport>().port;

    internal static void Safely(Action handle)
    {
        try { handle(); }
        catch (Exception e) { Debug.LogException(e is TargetInvocationException t ? t.InnerException : e); }
    }

    /// <summary>One manager lives on across scenes; a new one takes over from one that has stopped.</summary>
    public virtual void Awake()
    {
        if (singleton != null && singleton != this)
        {
            if (NetworkServer.active || NetworkClient.active) { Destroy(gameObject); return; }
            Destroy(singleton.gameObject);
        }
        singleton = this;
        if (dontDestroyOnLoad) DontDestroyOnLoad(gameObject);
        foreach (var p in Prefabs()) p.GetComponent<NetworkIdentity>().assetId = p.name;
    }

    /// <summary>A headless (batch mode) process starts the server, as Mirror does.</summary>
    public virtual void Start()
    {
        if (Application.isBatchMode) StartServer();
    }

    void LateUpdate()
    {
        if (singleton != this) return;
        if (NetworkServer.active) NetworkServer.Update(this);
        NetworkClient.Update(this);
    }

    void OnSceneLoaded(Scene scene)
    {
        if (NetworkServer.active)
        {
            NetworkServer.SpawnSceneObjects();
            OnServerSceneChanged(scene.name);
            if (NetworkClient.active) OnClientSceneChanged(NetworkClient.connection);
        }
        else if (NetworkClient.active)
        {
            foreach (var identity in NetworkClient.SceneObjects()) identity.gameObject.SetActive(false);
            if (clientLoadedScene) OnClientSceneChanged(NetworkClient.connection);
        }
    }

    public void StartServer()
    {
        NetworkServer.Listen(Port);
        Debug.Log("Server listening on port " + Port);
        OnStartServer();
        NetworkServer.SpawnSceneObjects();
    }

    public void StartClient()
    {
        NetworkClient.Connect(networkAddress, Port);
        OnStartClient();
    }

    public void StartHost()
    {
        StartServer();
        NetworkClient.ConnectHost();
        foreach (var identity in NetworkIdentity.spawned.Values) identity.isClient = true;
        OnStartClient();
    }

    public void StopClient()
    {
        NetworkClient.Shutdown();
        clientLoadedScene = false;
    }

    public void StopServer()
    {
        NetworkServer.Stop();
        OnStopServer();
    }

    /// <summary>The server loads the scene and tells its clients to load it too.</summary>
    public virtual void ServerChangeScene(string newSceneName)
    {
        networkSceneName = newSceneName;
        foreach (var c in NetworkServer.connections.Values.Where(c => c.tcp != null))
        {
            c.isReady = false;
            c.Send(new Message { t = "scene", name = newSceneName });
        }
        // Loaded at once with LoadScene, whereas Mirror loads the scene asynchronously and
        // finishes the change when loading is done.
        SceneManager.LoadScene(newSceneName);
    }

    public virtual void OnStartServer() { }
    public virtual void OnStopServer() { }
    public virtual void OnStartClient() { }
    public virtual void OnServerConnect(NetworkConnection conn) { }
    public virtual void OnServerDisconnect(NetworkConnection conn) => NetworkServer.DestroyPlayerForConnection(conn);
    public virtual void OnServerAddPlayer(NetworkConnection conn) => NetworkServer.AddPlayerForConnection(conn, Instantiate(playerPrefab));
    public virtual void OnServerError(NetworkConnection conn, Exception exception) { }
    public virtual void OnServerSceneChanged(string sceneName) { }
    public virtual void OnClientDisconnect(NetworkConnection conn) => StopClient();
    public virtual void OnClientError(Exception exception) { }

    public virtual void OnClientConnect(NetworkConnection conn)
    {
        if (clientLoadedScene) return;
        if (!NetworkClient.ready) NetworkClient.Ready();
        if (autoCreatePlayer) NetworkClient.AddPlayer();
    }

    public virtual void OnClientSceneChanged(NetworkConnection conn)
    {
        if (!NetworkClient.ready) NetworkClient.Ready();
        if (autoCreatePlayer && NetworkClient.localPlayer == null) NetworkClient.AddPlayer();
    }
}
