/*
 * Extends Mirror's NetworkManager so it registers itself in REFERENCE.Network.NetworkManager and
 * logs server start and stop, client start, and client connect and disconnect. Each override calls
 * the base method first, so Mirror's default handling still runs.
 */
using Mirror;
using Cinemachine;
using Mirror.SimpleWeb;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MultiplayerNetworkManager : NetworkManager
 

{
	public NetworkManager _networkManager { get; private set; }
	public override void Awake() {
            
		base.Awake();

		// Stored in Awake, after base.Awake, so other code can read it through REFERENCE before
		// Start runs.
		_networkManager = GetComponent<NetworkManager>();
		REFERENCE.Network.NetworkManager = _networkManager;

		// Application.absoluteURL holds the page address when the game runs as a web build.
		var url = Application.absoluteURL;
		Debug.Log("ABSOLUTE URL: " + url);
	}

	public override void Start()
	{
		base.Start();
			
	}

	public override void OnStartClient()
	{
		base.OnStartClient();
		Debug.Log("on client start");
	}

	public override void OnStartServer()
	{
		base.OnStartServer();
		Debug.Log("Start");
	}
	
	public override void OnStopServer() 
	{
		base.OnStopServer();
		Debug.Log("Stop");
	}
	
	public override void OnClientConnect(NetworkConnection conn)
	{
		// custom logic for when a client first connects.
		base.OnClientConnect(conn);
		Debug.Log("new Player " + conn.connectionId);
	}

	public override void OnClientDisconnect(NetworkConnection conn)
	{
		// custom logic for when a client first disconnects.
		base.OnClientDisconnect(conn);
		Debug.Log("Player left " + conn.connectionId);
	}
}
