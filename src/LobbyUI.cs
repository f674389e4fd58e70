/*
 * Drives the lobby canvas. Each frame it shows the canvas only while LobbyNetworkManager.lobbyData
 * is set, copies the lobby code to the clipboard once, and fills in the code and server info. Its
 * button handlers pass character choice, readiness and name changes to the LobbyClient on the
 * local player object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LobbyUI : MonoBehaviour
{
    private bool lobbyRunning = false;


    [SerializeField] private GameObject canvas;

    [SerializeField] private Text lobbyCode;
    [SerializeField] private Text lobbyInfo;

    [SerializeField] private InputField nameInput;

    private bool codeCopied = false;


    void Start()
    {
        canvas.SetActive(false);
    }


    void Update()
    {
        // Called with false on every frame, not only when the lobby starts.
        HelperFunction.LockCurser(false);

        var ld = LobbyNetworkManager.lobbyData;
        lobbyRunning = ld != null;
        if (!lobbyRunning)
        {
            canvas.SetActive(false);
            return;
        }

        if (lobbyRunning)
        {
            canvas.SetActive(true);
        }

        // codeCopied is never reset here, so only the first lobby code seen is copied.
        if (!codeCopied)
        {
            Clipboard.instance.WriteClipboard(ld.code);
            codeCopied = true;
        }

        lobbyCode.text = ld.code;
        setText(ld);
    }

    public void OnButtonClick()
    {
        // The callback gets the picked object, stores its light character data as the current
        // selection, applies it to the local player and closes the display.
        REFERENCE.UI.CharacterDisplay.Display(true, obj =>
        {
            CharacterData._CharacterDataLight chara = new CharacterData._CharacterDataLight(
                obj.GetComponent<ImageCharacterData>().characterData);
            CharacterData.currentSelectedCharacter = chara;
            var gameObject = Mirror.NetworkClient.localPlayer.gameObject;
            LobbyClient lobbyClient = gameObject.GetComponent<LobbyClient>();
            lobbyClient.ChangeModel(chara);

            REFERENCE.UI.CharacterDisplay.Display(false);
        });
    }

    public void ReadyUp()
    {
        // Any exception from reaching the local player's LobbyClient is logged rather than thrown.
        try
        {
            var gameObject = Mirror.NetworkClient.localPlayer.gameObject;
            LobbyClient lobbyClient = gameObject.GetComponent<LobbyClient>();
            lobbyClient.readyUpPlayer();
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }

    public void NameChange()
    {
        string name = nameInput.text;
        Debug.Log(name);
        // Empty or whitespace-only names become Player.
        if (string.IsNullOrEmpty(name) || string.IsNullOrWhiteSpace(name))
        {
            name = "Player";
        }

        // The static name and local storage are updated before the local player call, so they keep
        // the new name even if that call fails.
        LobbyClient.playerNameStatic = name;
        ExternStaticFunctions.WebGLMethod(() =>
        {
            ExternStaticFunctions.SaveToLocalStorage(LocalStorageKeys.LobbyClientPlayerName, name);
        });
        try
        {
            var gameObject = Mirror.NetworkClient.localPlayer.gameObject;
            LobbyClient lobbyClient = gameObject.GetComponent<LobbyClient>();
            lobbyClient.changePlayerName(name);
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }

    void setText(JSON.LobbyServer lobbyData)
    {
        var s = "";

        var ld = lobbyData;
        if (ld != null)
        {
            var loc = ld.location;
            s += "Server: " + loc.continentCode + " - " + loc.country;

            if (!String.IsNullOrEmpty(loc.city))
            {
                s += " (" + loc.city + ")";
            }

            // The player count is the number of LobbyClient objects in the scene, giving for
            // example Server: EU - Germany (Berlin), Players 3/8.
            s += string.Format(", Players {0}/{1}", LobbyNetworkManager.GetAllConnectedPlayerGameObjects().Length,
                LobbyNetworkManager.maxplayers);

            lobbyInfo.text = s;
        }
    }
}
