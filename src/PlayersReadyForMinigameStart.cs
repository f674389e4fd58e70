/*
 * Starts a minigame scene once every connected client reports ready. Each client calls readyUp
 * after HelperFunction.Wait(1, ...), while the server replaces each lobby player with a
 * PrefabToPlace instance. When the server's ready count equals its connection count, it invokes
 * ServerStart and triggers ClientStart on clients. Both sides then hide the loading overlay and
 * ask each player's LobbyClient to spawn. Tagged leftover objects are then destroyed, including a
 * tag passed on from the previous instance through static fields.
 */
using System;
using Mirror;
using UnityEngine;
using UnityEngine.Events;

public class PlayersReadyForMinigameStart : NetworkBehaviour
{
    private int readyUpConnections;

    [SerializeField]
    private UnityEvent ClientStart;

    [SerializeField]
    private UnityEvent ServerStart;

    [SerializeField]
    private GameObject PrefabToPlace;

    [SerializeField]
    private string TagToDelete = "LobbyPlayer";

    /// <summary>
    /// Static so the value survives this object being destroyed; OnDestroy moves it into
    /// TagToDeleteStatic for the next instance.
    /// </summary>
    public static string TagToDeleteAfterDestroyStatic = "";
    public static string TagToDeleteStatic = "";


    void Start()
    {
        if (isClient)
        {
            HelperFunction.Wait(1, () => {
                readyUp();
                });
            
        }
        
        if (isServer)
        {
            
            // Every new player appears at the same position (2, 1, -47) with this object's
            // rotation.
            foreach (var conn in LobbyNetworkManager.PLAYERS)
            {
                var miniGamePlayer = UnityEngine.Object.Instantiate(PrefabToPlace, new Vector3(2, 1, -47),
                gameObject.transform.rotation);
                NetworkServer.ReplacePlayerForConnection(conn, miniGamePlayer, true);
            }
        }
    }


    /// <summary>
    /// requiresAuthority is false, so any client can call this. Each call adds one no matter who
    /// sends it, and the start runs only when the count exactly equals
    /// NetworkServer.connections.Count.
    /// </summary>
    [Command(requiresAuthority = false)]
    private void readyUp()
    {
        readyUpConnections++;
        if (readyUpConnections != NetworkServer.connections.Count) { return; }
        readyUpClientCallback();
        ServerStart.Invoke();
        REFERENCE.UI.SceneLoadingOverlay.Hide();

        ApplyScriptsToPlayers();

    }

    [ClientRpc]
    private void readyUpClientCallback()
    {
        ClientStart.Invoke();

        REFERENCE.UI.SceneLoadingOverlay.Hide();

        ApplyScriptsToPlayers();
    }

    private void ApplyScriptsToPlayers()
    {
        foreach (var player in LobbyNetworkManager.GetAllConnectedPlayerGameObjects())
        {
            player.GetComponent<LobbyClient>().RequestSpawn();
        }

        if (TagToDelete != "")
        {
            var objToDestroy = GameObject.FindGameObjectsWithTag(TagToDelete);
            if (objToDestroy.Length > 0)
            {
                foreach (GameObject gameObj in objToDestroy)
                {
                    Destroy(gameObj);
                }
            }
        }
        
        if (TagToDeleteStatic != "")
        {
            var objToDestroy = GameObject.FindGameObjectsWithTag(TagToDeleteStatic);
            if (objToDestroy.Length > 0)
            {
                foreach (GameObject gameObj in objToDestroy)
                {
                    Destroy(gameObj);
                }
            }
            // Both statics are cleared after use, so the passed-on tag is deleted only once. They
            // are cleared only when TagToDeleteStatic was set.
            TagToDeleteStatic = "";
            TagToDeleteAfterDestroyStatic = "";
        }
    }

    private void OnDestroy()
    {
        // Passes the pending tag to the next instance of this component, whose
        // ApplyScriptsToPlayers destroys objects with that tag.
        TagToDeleteStatic = TagToDeleteAfterDestroyStatic;
    }
}
