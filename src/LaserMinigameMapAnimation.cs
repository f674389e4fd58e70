/*
 * Runs the cutscene before the laser minigame starts. It switches between the main and animation
 * cameras, shows or hides the arc and edge-laser objects, and sets the integer "Anim" parameter on
 * the game master's Animator. When the animation ends it hands over to LaserMinigame.InitLasers.
 * Only EndAnimation and SwitchSceneToLobby depend on network role: EndAnimation runs on the server
 * and is repeated on clients through an RPC.
 */
using Mirror;
using UnityEngine;

public class LaserMinigameMapAnimation : NetworkBehaviour
{
    public GameObject[] Arcs;
    public GameObject[] EdgeLaser;
    public GameObject MainCamera;
    public GameObject AnimationCamera;
    public GameObject PolypeerGameMaster;
    public GameObject LaserMinigameGameObject;

    /// <summary>
    /// Call this before the cutscene so that only the animation camera renders and every arc and
    /// edge laser starts hidden.
    /// </summary>
    public void Init()
    {
        MainCamera.SetActive(false);
        AnimationCamera.SetActive(true);
        DisableArcs();
        DisableEdgeLasers();
    }

    /// <summary>
    /// a is an index into Arcs, so it must lie between 0 and Arcs.Length - 1.
    /// </summary>
    public void EnableArc(int a)
    {
        Arcs[a].SetActive(true);
    }

    public void EnableAllArcs()
    {
        foreach (GameObject arc in Arcs)
        {
            arc.SetActive(true);
        }
    }

    public void DisableArcs()
    {
        foreach (GameObject arc in Arcs)
        {
            arc.SetActive(false);
        }
    }
    
    public void EnableEdgeLasers()
    {
        foreach (GameObject laser in EdgeLaser)
        {
            laser.SetActive(true);
        }
    }

    public void DisableEdgeLasers()
    {
        foreach (GameObject laser in EdgeLaser)
        {
            laser.SetActive(false);
        }
    }

    public void SwitchAnimationPolyPeerGameMaster(int a)
    {
        PolypeerGameMaster.GetComponent<Animator>().SetInteger("Anim", a);
    }

  
    public void EndAnimation()
    {
        _EndAnimation(); 
     }
     
    /// <summary>
    /// Direct calls only go ahead where isClient is false. Clients reach the body only through
    /// EndAnimationOnClient, which passes clientAllowed. The server then forwards the call to
    /// clients once.
    /// </summary>
    private void _EndAnimation(bool clientAllowed = false)
    {
        if (isClient && !clientAllowed) return;
        
        Debug.Log("game start");
        MainCamera.SetActive(true);
        AnimationCamera.SetActive(false);
        
        LaserMinigameGameObject.GetComponent<LaserMinigame>().InitLasers();
        if (isServer)
        {
            EndAnimationOnClient();
        }
    }

    [ClientRpc]
    void EndAnimationOnClient()
    {
        _EndAnimation(clientAllowed: true);
    }
    
    public void PlayEndCutScene()
    {
        LaserJumpingUIHandler.instance.forceRender(true);
        MainCamera.SetActive(false);
        AnimationCamera.SetActive(true);

    }

    /// <summary>
    /// Only the server changes the scene; on a client this call does nothing.
    /// </summary>
    public void SwitchSceneToLobby()
    {
        if (isServer)
        {
            Object.FindObjectOfType<LobbyClient>().ChangeSceneFromServer(SCENES.LOBBY_RUNNING);
        }
    }

}
