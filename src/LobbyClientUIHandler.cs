/*
 * Shows one player's name and a coloured READY or NOT READY label; LobbyClient's SyncVar hooks
 * update it.
 */
using Mirror;
using UnityEngine;
using UnityEngine.UI;

public class LobbyClientUIHandler : NetworkBehaviour
{
    [SerializeField] private GameObject canvas;
    
    [SerializeField] private Text playerName;
    [SerializeField] private Text playerReadyUp;

    private void Start()
    {
        // Every player starts out shown as not ready until its synced flag says otherwise.
        setPlayerReady(false);
    }

    public void setPlayerName(string n)
    {
        playerName.text = n;
    }

    public void showPlayerName(bool show)
    {
        playerName.gameObject.SetActive(show);
    }

    public void showPlayerReadyUp(bool show)
    {
        playerReadyUp.gameObject.SetActive(show);
    }
    
    public void setPlayerReady(bool r)
    {
        if(r)
        {
            // Green for ready, red-orange for not ready.
            playerReadyUp.color = new Color(0,0.943f,0.03f,255);
            playerReadyUp.text = "READY";
        }else
        {
            playerReadyUp.color = new Color(0.972f,0.139f,0,255);
            playerReadyUp.text = "NOT READY";
        }
    }
}
