using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Lobby NetworkManager whose settings come from static fields that command-line arguments can
/// override in Awake. It also tracks connections that own a player object and quits the server once
/// it is idle.
/// </summary>
public class LobbyNetworkManager : NetworkManager
{
    public static DateTime started;

    [SerializeField] private bool isMinigame = true;

    /// <summary>
    /// Server-side list of connections that received a player object. It is filled in
    /// OnServerAddPlayer and emptied in OnServerDisconnect, and the idle check reads it.
    /// </summary>
    public static List<NetworkConnection> PLAYERS { get; private set; } = new List<NetworkConnection>();
    private List<NetworkConnection> connectedUsers = new List<NetworkConnection>();
    private List<NetworkConnection> connectedPlayers = new List<NetworkConnection>();
    public static JSON.LobbyServer lobbyData = null;
    /// <summary>
    /// These defaults apply unless ApplyCommandLineArguments replaces them before Awake copies them
    /// into the manager and the transport.
    /// </summary>
    public static string masterserverUrl = "https://gameserver.example:9000";
    public static string host = "localhost";
    public static ushort port = 7777;
    public static bool wss = false;
    public static bool ssl = false;
    public static int maxconnections = 10;

    /// <summary>
    /// Read by OnServerConnect to refuse extra connections, and shown as the denominator in
    /// LobbyUI.
    /// </summary>
    public static int maxplayers { get; private set; } = 8;

    private static int servertickrate = 30;

    private static string sslCertJson = "./cert.json";

    public interface NetworkManagerEvents
    {
        void OnServerRemovePlayer(NetworkConnection conn);
    }

    public static GameObject[] GetAllConnectedPlayerGameObjects()
    {
        return FindObjectsOfType<LobbyClient>().Select(a => a.gameObject).ToArray();
    }

    /// <summary>
    /// Returns null until LobbyServerInitHttpRequest has stored a location. The "ping" entry is
    /// sent with an empty value.
    /// </summary>
    public static JSON.LobbyPriority[] MakeLobbyPriority()
    {
        var loc = LobbyServerInitHttpRequest.location;
        Debug.Log(loc);
        if (loc == null)
        {
            return null;
        }

        return new JSON.LobbyPriority[]
        {
            new JSON.LobbyPriority("country", loc.country),
            new JSON.LobbyPriority("continentCode", loc.continentCode),
            new JSON.LobbyPriority("timezone", loc.timezone),
            new JSON.LobbyPriority("ping", "")
        };
    }

    /// <summary>
    /// Null priorities are sent as an empty JSON array. A response with a non-empty error field
    /// goes to OnError and never reaches OnCreated.
    /// </summary>
    public static void CreateLobbyServer(JSON.LobbyPriority[] priorities, Action<JSON.LobbyServer> OnCreated,
        Action<string> OnError)
    {
        if (priorities == null)
        {
            priorities = Array.Empty<JSON.LobbyPriority>();
        }

        Debug.Log("Request url: " + masterserverUrl + "/lobby/create?priorities=" +
                  JSON.stringify(priorities, true));
        Networking.Fetch(
            masterserverUrl + "/lobby/create?priorities=" + JSON.stringify(priorities, true),
            res =>
            {
                Debug.Log(res);
                var ls = JSON.parse<JSON.LobbyServer>(res);
                if (!String.IsNullOrEmpty(ls.error))
                {
                    OnError(ls.error);
                    return;
                }

                OnCreated(ls);
            },
            err => { OnError(err); }
        );
    }

    /// <summary>
    /// Follows the same convention: a non-empty error field in the response is routed to OnError.
    /// </summary>
    public static void GetLobbyServer(string code, Action<JSON.LobbyServer> OnFetched, Action<string> OnError)
    {
        Networking.Fetch(
            masterserverUrl + "/lobby/get?code=" + code,
            res =>
            {
                Debug.Log(res);
                var ls = JSON.parse<JSON.LobbyServer>(res);

                if (!String.IsNullOrEmpty(ls.error))
                {
                    OnError(ls.error);
                    return;
                }

                OnFetched(ls);
            },
            err => { OnError(err); }
        );
    }

    public NetworkManager _networkManager { get; private set; }

    public override void Awake()
    {
        base.Awake();
        // Must run before the assignments below, otherwise the transport and the manager are set
        // up with the defaults.
        ApplyCommandLineArguments();

        _networkManager = GetComponent<NetworkManager>();
        REFERENCE.Network.NetworkManager = _networkManager;
        _networkManager.networkAddress = host;
        _networkManager.serverTickRate = servertickrate;
        _networkManager.maxConnections = maxconnections;
        // A SimpleWebTransport must be on the same GameObject; if it is missing, GetComponent
        // returns null and the assignments below throw.
        var transport = GetComponent<Mirror.SimpleWeb.SimpleWebTransport>();
        transport.clientUseWss = wss;
        transport.sslEnabled = ssl;
        transport.port = port;
        transport.sslCertJson = sslCertJson;
    }

    public override void Start()
    {
        base.Start();
        if (!Application.isBatchMode) StartClient();
    }

    private void Update()
    {
    }

    /// <summary>
    /// Each flag takes its value from the argument after it, and absent flags keep their defaults.
    /// A value flag given as the last argument throws IndexOutOfRangeException, and a non-numeric
    /// value throws FormatException.
    /// </summary>
    new void ApplyCommandLineArguments()
    {
        string[] args = System.Environment.GetCommandLineArgs();

        int ih = System.Array.FindIndex(args, a => a == CommandLineArguments.LobbyServerHost);
        if (ih != -1)
        {
            host = args[ih + 1];
        }

        int ip = System.Array.FindIndex(args, a => a == CommandLineArguments.LobbyServerPort);
        if (ip != -1)
        {
            port = ushort.Parse(args[ip + 1]);
        }

        // The SSL flag takes no value. This local shadows the static ssl, so the field needs the
        // qualified name.
        int ssl = System.Array.FindIndex(args, a => a == CommandLineArguments.LobbyServerSSL);
        if (ssl != -1)
        {
            LobbyNetworkManager.ssl = true;
        }

        int imaxco = System.Array.FindIndex(args, a => a == CommandLineArguments.LobbyServerMaxConnections);
        if (imaxco != -1)
        {
            maxconnections = int.Parse(args[imaxco + 1]);
        }

        int imaxp = System.Array.FindIndex(args, a => a == CommandLineArguments.LobbyServerMaxPlayers);
        if (imaxp != -1)
        {
            LobbyNetworkManager.maxplayers = int.Parse(args[imaxp + 1]);
        }

        int itickr = System.Array.FindIndex(args, a => a == CommandLineArguments.LobbyServerTickRate);
        if (itickr != -1)
        {
            servertickrate = int.Parse(args[itickr + 1]);
        }

        int issl = System.Array.FindIndex(args, a => a == CommandLineArguments.LobbyServerSslCertJson);
        if (issl != -1)
        {
            sslCertJson = args[issl + 1];
        }
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        Debug.Log("on client start");
    }

    /// <summary>
    /// Self-shutdown for idle servers. Checks start only after a 60 s grace period and then repeat
    /// every 60 s. The process exits with code 2 when no connection owns a player or no connection
    /// exists.
    /// </summary>
    public override void OnStartServer()
    {
        base.OnStartServer();
        Debug.Log("Start");

        HelperFunction.Wait(60f, () =>
        {
            HelperFunction.Interval(60f, () =>
            {
                Debug.Log("Checking for auto close server with (" + PLAYERS.Count + ", " +
                          NetworkServer.connections.Count + ")  active players");
                if (PLAYERS.Count == 0 || NetworkServer.connections.Count == 0)
                {
                    Debug.Log("Quitting");
                    Application.Quit(2);
                }
            });
        });
    }

    public override void OnStopServer()
    {
        base.OnStopServer();
        Debug.Log("Stop");
    }

    /// <summary>
    /// Called on the client when connected to a server.
    /// <para>The default implementation of this function sets the client as ready and adds a player. Override the function to dictate what happens when the client connects.</para>
    /// </summary>
    /// <param name="conn">Connection to the server.</param>
    public override void OnClientConnect(NetworkConnection conn)
    {
        // Repeats the base behaviour rather than calling it: ready the client and add the player
        // only when no scene load will do it.
        if (!clientLoadedScene)
        {
            // Ready/AddPlayer is usually triggered by a scene load completing. if no scene was loaded, then Ready/AddPlayer it here instead.
            if (!NetworkClient.ready) NetworkClient.Ready();
            if (autoCreatePlayer)
            {
                NetworkClient.AddPlayer();
            }
        }

        Debug.Log("new Player " + conn.connectionId);
    }

    /// <summary>
    /// Called on the server when a new client connects.
    /// <para>Unity calls this on the Server when a Client connects to it.</para>
    /// </summary>
    /// <param name="conn">The new connection.</param>
    public override void OnServerConnect(NetworkConnection conn)
    {
        base.OnServerConnect(conn);

        var activeScene = SceneManager.GetActiveScene().name;
        // With isMinigame set, connections are refused unless the lobby scene or the running lobby
        // scene is active.
        if (isMinigame && activeScene != SCENES.LOBBY && activeScene != SCENES.LOBBY_RUNNING)
        {
            conn.Disconnect();
            Debug.LogWarning("User tried to connect mid game");
            return;
        }

        // Counts every connection, the new one included. With maxplayers 8, the ninth connection is
        // dropped.
        if (NetworkServer.connections.Count > maxplayers)
        {
            conn.Disconnect();
            Debug.LogWarning("User tried to connect into full lobby");
        }
    }

    /// <summary>
    /// Replaces the base spawn so the object is named after the connection, e.g. "Player 3", and
    /// the connection is recorded in PLAYERS.
    /// </summary>
    public override void OnServerAddPlayer(NetworkConnection conn)
    {
        GameObject _player = Instantiate(playerPrefab);
        _player.name = $"Player {conn.connectionId}";
        NetworkServer.AddPlayerForConnection(conn, _player);
        PLAYERS.Add(conn);
    }

    /// <summary>
    /// Called on the server when a client disconnects.
    /// <para>This is called on the Server when a Client disconnects from it.</para>
    /// </summary>
    /// <param name="conn">The connection of the player that disconnected.</param>
    public override void OnServerDisconnect(NetworkConnection conn)
    {
        base.OnServerDisconnect(conn);

        Debug.Log("Player left " + conn.connectionId);

        Debug.Log("PLAYER LEFT");

        // Does nothing for a connection that never got a player. Listeners implementing
        // NetworkManagerEvents are told afterwards.
        PLAYERS.Remove(conn);

        HelperFunction.InvokeInterfaceMethod<NetworkManagerEvents>(obj => obj.OnServerRemovePlayer(conn));
    }


    /// <summary>
    /// Called on clients when disconnected from a server.
    /// <para>This is called on the client when it disconnects from the server. Override this function to decide what happens when the client disconnects.</para>
    /// </summary>
    /// <param name="conn">Connection to the server.</param>
    public override void OnClientDisconnect(NetworkConnection conn)
    {
        base.OnClientDisconnect(conn);
        Debug.Log("DISCONNECT");
        //ends scene when failed to connect
        if (NetworkClient.connection?.connectionId != conn?.connectionId)
        {
            // The message stays up for 4 s, but the menu scene loads after 3 s.
            REFERENCE.UI.GameInformation.Display("Couldnt connect to server", 4);
            HelperFunction.Wait(3, () => { SceneManager.LoadScene(SCENES.MAIN_MENU); });
        }
    }


    /// <summary>
    /// Called on clients when a scene has completed loaded, when the scene load was initiated by the server.
    /// <para>Scene changes can cause player objects to be destroyed. The default implementation of OnClientSceneChanged in the NetworkManager is to add a player object for the connection if no player object exists.</para>
    /// </summary>
    /// <param name="conn">The network connection that the scene change message arrived on.</param>
    public override void OnClientSceneChanged(NetworkConnection conn)
    {
        Debug.Log("client scene change");
        base.OnClientSceneChanged(conn);
    }

    /// <summary>
    /// Called on the server when a scene is completed loaded, when the scene load was initiated by the server with ServerChangeScene().
    /// </summary>
    /// <param name="sceneName">The name of the new scene.</param>
    public override void OnServerSceneChanged(string sceneName)
    {
        Debug.Log("server scene changed");
        base.OnServerSceneChanged(sceneName);
    }

    /// <summary>
    /// Called on clients when a network error occurs.
    /// </summary>
    /// <param name="exception">Exception from network stack.</param>
    public override void OnClientError(Exception exception)
    {
        base.OnClientError(exception);
        Debug.Log("CLIENT ERROR");
        REFERENCE.UI.GameInformation.Display("client error", 4f);
        // Shuts the client down before the main menu loads 1 s later.
        NetworkClient.Shutdown();
        HelperFunction.Wait(1f, () => { SceneManager.LoadScene(SCENES.MAIN_MENU); });
    }

    /// <summary>
    /// Called on the server when a network error occurs.
    /// </summary>
    /// <param name="conn">Connection of the player that encountered the error.</param>
    /// <param name="exception">Exception from network stack.</param>
    public override void OnServerError(NetworkConnection conn, Exception exception)
    {
        base.OnServerError(conn, exception);
        Debug.Log(conn.connectionId + " " + exception);
    }
}
