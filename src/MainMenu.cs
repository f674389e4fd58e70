/*
 * Main-menu actions that move the player into the multiplayer test scene or a lobby scene, but
 * only when REFERENCE.Characters.MyCharacters has at least one entry. Creating or joining a lobby
 * goes through LobbyNetworkManager with a success and an error callback. On success, the returned
 * lobby's host, port, wss flag, start time and data are copied into LobbyNetworkManager's static
 * fields before the lobby scene loads, so the next scene reads them from there. Errors and the
 * no-character case are shown through REFERENCE.UI.GameInformation.
 */
using Mirror;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    [SerializeField] private GameObject MainSceneCanvasGameObject;
    [SerializeField] private GameObject LobbySceneCanvasGameObject;
    [SerializeField] private InputField LobbyCode;

    public void SwitchToMultiplayerTest()
    {
        Debug.Log(REFERENCE.Characters);
        if (REFERENCE.Characters.MyCharacters.Length > 0)
        {
            REFERENCE.UI.GameInformation.Reset();
            SceneManager.LoadScene(SCENES.MULTIPLAYER_TEST);
        }
        else
        {
            Debug.Log("no polypeers found");
            REFERENCE.UI.GameInformation.Display("No Polypeers found", 10, 16);
        }
    }

    private bool HasPolypeers()
    {
        Debug.Log(REFERENCE.Characters.MyCharacters);
        if (REFERENCE.Characters.MyCharacters.Length > 0) return true;

        // The missing-character message is shown here, so callers simply return on false.
        REFERENCE.UI.GameInformation.Display("No Polypeers found", 10, 16);
        return false;
    }

    public void SwitchToLobbyAndCreate()
    {
        if (!HasPolypeers()) return;

        LobbyNetworkManager.CreateLobbyServer(LobbyNetworkManager.MakeLobbyPriority(), delegate (JSON.LobbyServer lobby)
        {
            Debug.Log(JSON.stringify(lobby));
            LobbyNetworkManager.host = lobby.host;
            LobbyNetworkManager.port = lobby.port;
            LobbyNetworkManager.wss = lobby.useWss;
            // DateTime.Parse throws on a malformed started string, which ends the callback before
            // the scene loads.
            LobbyNetworkManager.started = DateTime.Parse(lobby.started);
            LobbyNetworkManager.lobbyData = lobby;
            // The create path waits one second before clearing the message and loading the lobby,
            // while the join path loads at once.
            HelperFunction.Wait(1f, delegate ()
            {
                REFERENCE.UI.GameInformation.Reset();
                SceneManager.LoadScene(SCENES.LOBBY);
            }
            );
        }, delegate (string error)
        {
            Debug.Log(error);
            REFERENCE.UI.GameInformation.Display(error, 10, 16);
        }
        );

    }

    public void SwitchToLobbyAndJoin()
    {
        if (!HasPolypeers()) return;

        // The lobby is looked up by whatever text is in LobbyCode, passed through unchanged.
        LobbyNetworkManager.GetLobbyServer(LobbyCode.text, delegate (JSON.LobbyServer lobby) {
            Debug.Log(JSON.stringify(lobby));
            LobbyNetworkManager.host = lobby.host;
            LobbyNetworkManager.port = lobby.port;
            LobbyNetworkManager.wss = lobby.useWss;
            LobbyNetworkManager.started = DateTime.Parse(lobby.started);
            LobbyNetworkManager.lobbyData = lobby;
            REFERENCE.UI.GameInformation.Reset();
            SceneManager.LoadScene(SCENES.LOBBY);
        }, delegate (string error) {
            Debug.Log(error);
            REFERENCE.UI.GameInformation.Display(error, 10, 16);
        }
        );
    }

    void Start()
    {
        Cursor.lockState = CursorLockMode.None;
        LobbySceneCanvasGameObject.SetActive(true);
        // Resets static state that can carry over from an earlier lobby or minigame, since static
        // fields survive scene loads.
        LobbyClient.staticSelectedSpawnPoint = -1;
        PlayersReadyForMinigameStart.TagToDeleteAfterDestroyStatic = "";
        PlayersReadyForMinigameStart.TagToDeleteStatic = "";
    }

    void DisableAllCanvas()
    {
        MainSceneCanvasGameObject.SetActive(false);
        LobbySceneCanvasGameObject.SetActive(false);
    }
}
