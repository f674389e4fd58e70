/*
 * Reads the saved player name from browser local storage on WebGL and keeps it in a static for
 * LobbyClient.
 */
using UnityEngine;

public class LobbyClientLocalStorageData : MonoBehaviour
{
    private void Start()
    {
        // WEBGL MUST ONLY
        ExternStaticFunctions.WebGLMethod(()=>{
            // The result is sent back by calling SetLobbyClientName on the object with this
            // gameObject's name.
            ExternStaticFunctions.GetFromLocalStorage(LocalStorageKeys.LobbyClientPlayerName, gameObject.name,
                "SetLobbyClientName");
        });

    }

    public void SetLobbyClientName(string n)
    {
        // Empty, whitespace-only, or longer-than-15-character names are rejected.
        if (string.IsNullOrEmpty(n) || string.IsNullOrWhiteSpace(n) || n.Length >15) return;
        
        LobbyClient.playerNameStatic = n;
    }

}
