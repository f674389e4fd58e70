/*
 * Drives the client's main menu, lobby and first minigame through the helpers of Game: each test
 * starts a scene, clicks buttons or types into named fields, then asserts on the shown texts, the
 * loaded scene and Mirror's client state. Outcomes that wait on a server reply or a later frame
 * are checked through Until, and immediate ones are asserted directly. Several tests change static
 * state (the master server URL, the owned characters, the stored player name), then either restore
 * it or set it again before they read it.
 */
using System.Linq;
using System.Net.Http;
using Mirror;
using UnityEngine;
using Xunit;
using static Game;
using Object = UnityEngine.Object;

/// <summary>The browser client's jobs, in this process, against a master server and a lobby server.</summary>
public class ClientTests
{
    /// <summary>
    /// The ready label is the second child of the lobby player's first child, so a change to that
    /// object layout breaks this helper.
    /// </summary>
    static string Ready(LobbyClient player) => player.transform.GetChild(0).GetChild(1).GetComponent<UnityEngine.UI.Text>().text;

    [Fact]
    public void MainMenuShowsStatisticsAndFetchErrors()
    {
        using (Servers(false))
        {
            Start(SCENES.MAIN_MENU);
            Assert.True(Until(() => TextOf("Statistics") == "Europe - Germany\n\nOnline servers - 1\nRunning instances - 0"));
        }
        // The servers from the block above are disposed by now; the URL uses the port from
        // FreePort, and the next assertion expects the connection to it to be refused.
        LobbyNetworkManager.masterserverUrl = "http://127.0.0.1:" + FreePort();
        Start(SCENES.MAIN_MENU);
        Assert.True(Until(() => TextOf("GameInformation")?.Contains("refused") == true));
    }

    [Fact]
    public void CreateLobbyNeedsACharacterThenLoadsTheLobby()
    {
        using var servers = Servers();
        Start(SCENES.MAIN_MENU);
        var owned = REFERENCE.Characters.MyCharacters;
        // With no owned characters, Create refuses at once, so this message is asserted without
        // Until; the restore on the next lines lets the second click go ahead.
        REFERENCE.Characters.MyCharacters = new CharacterData[0];
        Click("Create");
        Assert.Equal("No Polypeers found", TextOf("GameInformation"));
        REFERENCE.Characters.MyCharacters = owned;
        Click("Create");
        Assert.True(Until(() => LobbyNetworkManager.lobbyData != null));
        // Once lobbyData has arrived, the scene is still the main menu 0.9 s later and changes
        // only afterwards, so the lobby load is delayed and not immediate.
        Step(0.9f);
        Assert.Equal(SCENES.MAIN_MENU, Scene);
        Assert.True(Until(() => Scene == SCENES.LOBBY));
        Assert.Equal(LobbyNetworkManager.lobbyData.port, LobbyNetworkManager.port);
        Assert.True(Until(() => NetworkClient.localPlayer != null));
    }

    [Fact]
    public void JoinLobbyByCodeShowsErrorsAndLoadsTheLobby()
    {
        using var servers = Servers(false);
        // A lobby is created straight through the master server's HTTP route to get a real code
        // for the second join.
        var code = JSON.parse<JSON.LobbyServer>(new HttpClient().GetStringAsync(LobbyNetworkManager.masterserverUrl + "/lobby/create?priorities=[]").Result).code;
        Start(SCENES.MAIN_MENU);
        Type("LobbyCode", "NOPE");
        Click("Join");
        Assert.True(Until(() => TextOf("GameInformation") == "No lobby found with code NOPE"));
        Assert.Equal(SCENES.MAIN_MENU, Scene);
        Type("LobbyCode", code);
        Click("Join");
        Assert.True(Until(() => Scene == SCENES.LOBBY && LobbyNetworkManager.lobbyData.code == code));
    }

    [Fact]
    public void ClientThatCannotConnectShowsMessageAndReturnsToMenu()
    {
        using var servers = Servers(false);
        Start(SCENES.MAIN_MENU);
        Click("Create");
        Assert.True(Until(() => TextOf("GameInformation") == "Couldnt connect to server"));
        // Back on the menu, the client must also have stopped, not just have changed scene.
        Assert.True(Until(() => Scene == SCENES.MAIN_MENU) && !NetworkClient.active);
    }

    [Fact]
    public void MultiplayerTestSceneHostsAGame()
    {
        Start(SCENES.MAIN_MENU);
        Click("MultiplayerTest");
        Step(0.1f);
        Assert.Equal(SCENES.MULTIPLAYER_TEST, Scene);
        // StartHost makes this process both server and client of the test scene, as the last
        // assertion checks.
        NetworkManager.singleton.StartHost();
        Assert.True(Until(() => NetworkClient.localPlayer != null));
        Assert.True(NetworkClient.localPlayer.isServer && NetworkClient.localPlayer.isClient);
    }

    [Fact]
    public void LobbyScreenShowsCodeCopiedAndServerLine()
    {
        using var servers = Servers();
        CreateLobby();
        Assert.Equal(LobbyNetworkManager.lobbyData.code, TextOf("LobbyCode"));
        Assert.Equal(LobbyNetworkManager.lobbyData.code, GUIUtility.systemCopyBuffer);
        Assert.Equal("Server: EU - Germany (Frankfurt), Players 1/8", TextOf("LobbyInfo"));
    }

    [Fact]
    public void PlayerNameIsShownSavedAndReadBack()
    {
        using (Servers())
        {
            CreateLobby();
            Assert.True(Until(() => TextOf("PlayerName") == "Player"));
            Type("Name", "Alice");
            Assert.True(Until(() => TextOf("PlayerName") == "Alice"));
            // A name of blanks shows the default "Player"; "Alice" is typed again so that the loop
            // below can read it back.
            Type("Name", "  ");
            Assert.True(Until(() => TextOf("PlayerName") == "Player"));
            Type("Name", "Alice");
        }
        // The first pass expects the saved "Alice"; the second stores a 16-letter name and expects
        // playerNameStatic to stay null.
        foreach (var (stored, expected) in new (string, string)[] { (null, "Alice"), ("ABCDEFGHIJKLMNOP", null) })
        {
            if (stored != null) ExternStaticFunctions.SaveToLocalStorage(LocalStorageKeys.LobbyClientPlayerName, stored);
            // Clearing the static name and PlayerPrefs' cache makes the lobby read the name from
            // storage again.
            LobbyClient.playerNameStatic = null;
            PlayerPrefs.Reload();
            Start(SCENES.LOBBY);
            Assert.Equal(expected, LobbyClient.playerNameStatic);
        }
    }

    [Fact]
    public void CharacterChoiceDownloadsItsModelOnceAndPutsItOnThePlayer()
    {
        using var servers = Servers();
        var player = CreateLobby();
        // The second pass picks the same character again; the log check below allows at most one
        // download, as a Split into at most two parts means one occurrence at most.
        for (int i = 0; i < 2; i++)
        {
            Click("Character");
            Assert.Equal(new[] { "Blue", "Red" }, Object.FindObjectsOfType<ImageCharacterData>().Select(e => e.name));
            Click("Red");
            Assert.True(Until(() => player.CustomModel != null && player.CharacterDataLight?.ZipHash == "8b41d7"));
            Assert.False(GameObject.Find("CharacterDisplay"));
        }
        Assert.Equal(player.transform, player.CustomModel.transform.parent);
        Assert.True(Log.ToString().Split("Downloaded model 8b41d7").Length <= 2);
    }

    [Fact]
    public void ReadyUpOnEveryClientStartsTheMinigame()
    {
        using var servers = Servers();
        // A second client in another process joins by code through text commands, so that both
        // players can ready up.
        using var other = new Proc(Bin, "Player.dll", "client", "--masterserver", LobbyNetworkManager.masterserverUrl);
        var player = CreateLobby();
        Assert.True(other.WaitFor("Europe/Berlin"));
        other.Send("type LobbyCode " + LobbyNetworkManager.lobbyData.code);
        other.Send("click Join");
        Assert.True(Until(() => TextOf("LobbyInfo")?.EndsWith("Players 2/8") == true));
        // The spawn point is taken before ready-up, so that the minigame position can be compared
        // with it later.
        var point = LobbyClient.staticSelectedSpawnPoint;
        Click("Ready");
        Assert.True(Until(() => Ready(player) == "READY") && other.Shows("[PlayerReady] READY"));
        // Losing focus turns the player back to not ready, so Ready is clicked again below.
        Engine.SetFocus(false);
        Assert.True(Until(() => Ready(player) == "NOT READY"));
        Click("Ready");
        other.Send("click Ready");
        Assert.True(Until(() => GameObject.Find("LoadingOverlay")));
        Assert.True(Until(() => Scene == SCENES.MINIGAME_LASER_JUMPING));
        Assert.True(Until(() => !GameObject.Find("LoadingOverlay") && NetworkClient.localPlayer.name.StartsWith("MinigamePlayer")));
        Assert.True(Until(() => NetworkClient.localPlayer.transform.position == NetworkClient.localPlayer.GetComponent<LobbyClient>().spawnPointPositions[point]));
        Assert.Empty(GameObject.FindGameObjectsWithTag("LobbyPlayer"));
    }

    [Fact]
    public void PlayerMovesTurnsJumpsAndIsResetWhenFallingOff()
    {
        using var servers = Servers();
        var player = CreateLobby().transform;
        var start = player.position;
        // Half a second at full Horizontal input moves the player more than 2 along x and turns it
        // to face +x (yaw 90).
        Input.axes["Horizontal"] = 1;
        Step(0.5f);
        Assert.True(player.position.x > start.x + 2);
        Assert.Equal(90, player.rotation.eulerAngles.y, 1);
        Assert.True(Until(() => player.GetComponent<SyncVarPlayerAnimationState>().inputMagnitude == 1));
        Input.axes["Horizontal"] = 0;
        // The press lasts one frame only; after the jump the player lands back at y = 0.
        Input.PressButton("Jump");
        Step(0.2f);
        Assert.True(player.position.y > 0.5f);
        Step(2);
        Assert.Equal(0, player.position.y);
        // Placing the player far below the ground has it reset to (0, 2, -20) within one short
        // frame.
        player.position = new Vector3(5, -60, 5);
        Step(0.02f);
        Assert.Equal(new Vector3(0, 2, -20), player.position);
    }
}
