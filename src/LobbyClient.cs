/*
 * Runs the networked lobby player: the server hands each connection a free spawn point, tracks
 * ready states and loads the next minigame scene. When the local player starts, it asks for a
 * spawn point and sends its saved name. Values the server sets are synced to every client, and
 * hook methods then move the player, refresh the name and ready labels, or rebuild the character
 * model. Spawn point reservations live in a static, server-side array keyed by connection id, so
 * every LobbyClient on the server shares them.
 */
using System;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LobbyClient : NetworkBehaviour, ChromeTabActiveChecker.ChromeTabActiveChange, LobbyNetworkManager.NetworkManagerEvents
{
    /// <summary>
    /// Remembers the local player's assigned index across LobbyClient instances in this process, so
    /// that a later Start asks to reuse it instead of taking a new one; -1 means none yet.
    /// </summary>
    public static int staticSelectedSpawnPoint = -1;
    /// <summary>
    /// One slot per spawn point holding the connection id that reserved it, or -1 when the slot is
    /// free; created lazily by GetSpawnPoint.
    /// </summary>
    private static int[] staticSpawnPoints = null; // used to reserve spawnpoints (Server Side)
    
    [SyncVar(hook = "OnReadyUp")] private bool readyUp;

    [SyncVar(hook = "playerNameChange")] public string playerName;
    public static string playerNameStatic;

    [SerializeField] public string gameObjectTagToAssign = "";
    
    /// <summary>
    /// Index into spawnPointPositions, spawnPointRotationEuler and spawnPointAnimationController;
    /// -1 means not yet assigned.
    /// </summary>
    [SyncVar(hook = "_Spawn")] private int selectedSpawnPoint = -1;

    [SyncVar(hook = "OnModelChange")]
    public CharacterData._CharacterDataLight CharacterDataLight;

    public GameObject CustomModel;
    [SerializeField]
    public Vector3[] spawnPointPositions;

    [SerializeField] public Vector3[] spawnPointRotationEuler;
    [SerializeField] public RuntimeAnimatorController[] spawnPointAnimationController;

    /*
     *   USED TO PREVENT MULTIPLE SPAWNPOINT USE
     */

    private void resetSpawnpointsArray()
    {
        // Sized from this instance's spawnPointPositions, with every slot set to -1 (free).
        staticSpawnPoints = Enumerable.Range(0, spawnPointPositions.Length)
            .Select(a => -1)
            .ToArray();
    }

    private void removePlayerFromSpawnpointsArray(int conId)
    {
        // Frees every slot held by this connection, so its spawn points can be handed to later
        // joiners.
        for (int i = 0; i < staticSpawnPoints.Length; i++)
        {
            if (staticSpawnPoints[i] == conId) staticSpawnPoints[i] = -1;
        }
    }

    public void OnServerRemovePlayer(NetworkConnection conn)
    {
        removePlayerFromSpawnpointsArray(conn.connectionId);
    }

    private bool checkSpawnpointAlreadyAssigned()
    {
        // True when this client's connection id already holds at least one slot.
        return staticSpawnPoints.Where(a => a == connectionToClient.connectionId).ToArray().Length >= 1;
    }
    
    
    
    /*
     *  
     *  FIN
     * 
     */
    private void Awake()
    {
        gameObject.tag = gameObjectTagToAssign; // BECAUSE THIS SCRIPT IS AN AUTHORITY, USE THIS WRAPPER SCRIPT TO ASSIGN TAGS TO OTHER SCRIPTS + IT MAKES IT HAVE ALWAYS A TAG
    }

    private void Start()
    {
        if (isLocalPlayer)
        {
            // Waits half a second, then either asks for a fresh spawn point or asks again for the
            // one it held before.
            HelperFunction.Wait(0.5f, () =>
            {
                if (staticSelectedSpawnPoint == -1) GetSpawnPoint();
                else ChangeSpawnPoint(staticSelectedSpawnPoint);

                if (!string.IsNullOrEmpty(playerNameStatic)) changePlayerName(playerNameStatic);
            });
        }

        if (isServer)
        {
            // The server's default name; the client overwrites it later if it has a stored name.
            NetworkplayerName = "Player"; // DEFAULT VALUE
        }
    }

    public void RequestSpawn()
    {
        if (isLocalPlayer && staticSelectedSpawnPoint == -1) GetSpawnPoint();
    }
    private void _Spawn(int oldV, int newV)
    {
        Debug.Log("Spawnpoint from " + oldV + " to " + newV);

        // -1 is the unassigned value and is ignored, so moving and model loading only happen for a
        // real index.
        if (newV == -1) return;
        
        if (isLocalPlayer)  
        {
            staticSelectedSpawnPoint = newV;
            Spawn();

            // Only on the first spawn: it picks the current selected character, falling back to
            // the first owned character.
            if (CustomModel == null)
            {
                CharacterData._CharacterDataLight character = CharacterData.currentSelectedCharacter; //SO can learn from MINIGAMES
                if (character != null)  ChangeModel(character);
                else ChangeModel(new CharacterData._CharacterDataLight(REFERENCE.Characters.MyCharacters[0]));

                HelperFunction.LockCurser(true);
            }


            
        }
    }

    public void Spawn()
    {
        if (selectedSpawnPoint == -1) return;

        gameObject.transform.position = spawnPointPositions[selectedSpawnPoint];
        gameObject.transform.rotation = Quaternion.Euler(spawnPointRotationEuler[selectedSpawnPoint]);
    }

    // CALLBACK
    public void OnTabActiveStateChange(bool state)
    {
        if (isLocalPlayer)
        {
            // Runs on every tab change, whether the tab is gaining or losing focus, and always
            // clears the ready flag after half a second.
            HelperFunction.Wait(0.5f, () => { unready(); }); // DEBOUNCING
        }
    }

    public void readyUpPlayer()
    {
        if (isLocalPlayer) readyUpCommand();
    }

    [Command]
    private void unready()
    {
        NetworkreadyUp = false;   
    }

    [Command]
    public void readyUpCommand()
    {
        
        // Toggles this player's flag, then returns as soon as any connection's LobbyClient is not
        // ready; the scene change runs only when all are ready.
        NetworkreadyUp = !readyUp;
            
        foreach (NetworkConnection con in LobbyNetworkManager.PLAYERS)
        {
            if (con.identity.gameObject.GetComponent<LobbyClient>().readyUp == false) return;
        }
            
        // After one second every flag is cleared before the laser jumping minigame loads, so
        // players come back to the lobby unready.
        HelperFunction.Wait(1, () =>
        {
            resetAllReadyUp();
            ChangeSceneFromServer(SCENES.MINIGAME_LASER_JUMPING);
        });
    }

    public void OnReadyUp(bool o, bool n)
    {
        try
        {
            // Errors, for example a missing LobbyClientUIHandler, are logged instead of breaking
            // the hook.
            GetComponent<LobbyClientUIHandler>().setPlayerReady(n);
        }catch(Exception ex){Debug.LogError(ex);}
    }

    [Command]
    public void changePlayerName(string n)
    {
        NetworkplayerName = n;
    }

    public void playerNameChange(string o, string n)
    {
        try
        {
            GetComponent<LobbyClientUIHandler>().setPlayerName(n);
        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
        }
    }

    [Server]
    private void resetAllReadyUp()
    {
        if (!isServer)
            return;
        
        foreach (NetworkConnection con in LobbyNetworkManager.PLAYERS)
        {
            con.identity.gameObject.GetComponent<LobbyClient>().NetworkreadyUp = false;
        }
    }
    
   private void Update()
   {
       
       // Holds the child model at the player's origin with the player's rotation on every frame.
       if (CustomModel != null)
       {
           CustomModel.transform.localPosition = Vector3.zero;
           CustomModel.transform.rotation = gameObject.transform.rotation;
       }

   }

    [Command]
    void ChangeScene(string scene)
    {
        // Both scene changes first show the loading overlay on all clients through the RPC.
        ShowLoadingScreen();
        REFERENCE.Network.NetworkManager.ServerChangeScene(scene);
    }

    [Server]
    public void ChangeSceneFromServer(string scene)
    {
        ShowLoadingScreen();
        REFERENCE.Network.NetworkManager.ServerChangeScene(scene);
    }

    [ClientRpc]
    void ShowLoadingScreen()
    {
        REFERENCE.UI.SceneLoadingOverlay.Show();
        REFERENCE.UI.CharacterDisplay.Display(false);
    }


    /*
     *              CUSTOM CHARACTER
     */

    [Command]
    public void ChangeModel(CharacterData._CharacterDataLight newCharacter)
    {
        NetworkCharacterDataLight = newCharacter;
    }

    // For On Call on own Client
    private void OnModelChange(CharacterData._CharacterDataLight oldCharacter,
        CharacterData._CharacterDataLight newCharacter)
    {
        // Models are cached by ZipHash; on a cache miss the model is downloaded once, cached, and
        // then copied into the scene.
        GameObject obj = REFERENCE.Characters.CachedModels.GetModel(newCharacter.ZipHash);
        if (obj != null)
        {
            ReplaceModel(Instantiate(obj));
        }
        else
        {
            Networking.DownloadModel(newCharacter.ZipHash, ((GameObject obj) =>
            {
                obj.name = newCharacter.ZipHash;
                REFERENCE.Characters.CachedModels.AddModel(newCharacter.ZipHash, obj);
                ReplaceModel(Instantiate(obj));
            }), true);
        }
    }

    private void ReplaceModel(GameObject obj)
    {
        // Clears the old model and every child not tagged HelperObject before the new model is
        // attached.
        Destroy(CustomModel);
        foreach (Transform child in gameObject.transform)
        {
            if (!child.gameObject.tag.Equals("HelperObject")) Destroy(child.gameObject);
        }

        obj.transform.parent = gameObject.transform;
        obj.name = "Model";
        Destroy(obj.GetComponent<Animation>());

        obj.SetActive(true);
        obj.transform.position = gameObject.transform.position;
        obj.transform.rotation = gameObject.transform.rotation;

        Animator anim = obj.AddComponent<Animator>();
        anim.applyRootMotion = REFERENCE.Animator.ApplyRootMotion;
        // The animator controller depends on the spawn point, so selectedSpawnPoint must already
        // be a valid index when this runs.
        anim.runtimeAnimatorController = spawnPointAnimationController[selectedSpawnPoint];
        anim.avatar = REFERENCE.Animator.Avatar;

        SyncCustomPlayerAnimation _s = obj.AddComponent<SyncCustomPlayerAnimation>();
        _s.animator = anim;
        _s.SyncVarAnimationReference = gameObject.GetComponent<SyncVarPlayerAnimationState>();

        CustomModel = obj;
    }

    [Command]
    private void ChangeSpawnPoint(int spawnPoint)
    {
        // Only checks the range; out-of-range values are ignored, and the reservation array is
        // left as it is.
        if (spawnPoint >= 0 && spawnPoint < spawnPointPositions.Length) NetworkselectedSpawnPoint = spawnPoint;
    }

   [Command]
    public void GetSpawnPoint()
    {
        // Runs on the server. Example with 4 points where connections 1 and 2 hold slots 0 and 1:
        // connection 5 gets slot 2.
        if (staticSpawnPoints == null) resetSpawnpointsArray();
        
        // A player that already has a point or a reserved slot keeps it, so repeated requests do
        // not use up further slots.
        if(selectedSpawnPoint != -1) return;
        
        if (checkSpawnpointAlreadyAssigned())
        {
            Debug.LogWarning("User already got spawnpoint assigned");
            return;
        }
        
        for (int i = 0; i < staticSpawnPoints.Length; i++)
        {
            if (staticSpawnPoints[i] == -1)
            {
                staticSpawnPoints[i] = connectionToClient.connectionId;
                NetworkselectedSpawnPoint = i;
                return;
            }
        }
        
        // When every slot is taken, point 0 is shared, and no reservation is made.
        NetworkselectedSpawnPoint = 0; // FallBack
    }

    // What Mirror's weaver generates for each SyncVar: the server sets it through these.
    public bool NetworkreadyUp { get => readyUp; set => SetSyncVar(ref readyUp, value, nameof(OnReadyUp)); }
    public string NetworkplayerName { get => playerName; set => SetSyncVar(ref playerName, value, nameof(playerNameChange)); }
    public int NetworkselectedSpawnPoint { get => selectedSpawnPoint; set => SetSyncVar(ref selectedSpawnPoint, value, nameof(_Spawn)); }
    public CharacterData._CharacterDataLight NetworkCharacterDataLight { get => CharacterDataLight; set => SetSyncVar(ref CharacterDataLight, value, nameof(OnModelChange)); }
}
