using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game;

/// <summary>The lobby server's jobs: the server in this process, bare clients on the wire.</summary>
public class ServerTests
{
    static int StartServer()
    {
        LobbyNetworkManager.port = (ushort)FreePort();
        Start(SCENES.LOBBY, server: true);
        Step(0.02f);
        return LobbyNetworkManager.port;
    }

    static LobbyClient PlayerOf(Wire wire, int count)
    {
        Assert.True(Until(() => LobbyNetworkManager.PLAYERS.Count == count));
        return LobbyNetworkManager.PLAYERS.Last().identity.GetComponent<LobbyClient>();
    }

    [Fact]
    public void CommandLineArgumentsReachTheManagerAndTransport()
    {
        int port = FreePort();
        using (var server = new Proc(Bin, "Player.dll", "server", "-host", "127.0.0.1", "-port", port.ToString(), "-maxplayers", "1"))
        {
            Assert.True(server.WaitFor("Server listening on port " + port));
            using var first = new Wire(port);
            Assert.True(Until(() => first.Got("\"player\":true")));
            using var second = new Wire(port);
            Assert.True(server.WaitFor("User tried to connect into full lobby"));
            Assert.True(Until(() => second.Closed));
        }
        using (var server = new Proc(Bin, "Player.dll", "server", "-port"))
            Assert.True(server.WaitFor("IndexOutOfRangeException"));
        using (var server = new Proc(Bin, "Player.dll", "server", "-maxplayers", "many"))
            Assert.True(server.WaitFor("FormatException"));
    }

    [Fact]
    public void AdmissionNamesPlayersAndRefusesFullLobbyAndMidGame()
    {
        int port = StartServer();
        var wires = Enumerable.Range(0, 8).Select(_ => new Wire(port)).ToList();
        var last = PlayerOf(wires[7], 8);
        Assert.Equal("Player " + LobbyNetworkManager.PLAYERS.Last().connectionId, last.name);
        var told = new List<LobbyNetworkManager.NetworkManagerEvents>();
        HelperFunction.InvokeInterfaceMethod<LobbyNetworkManager.NetworkManagerEvents>(told.Add);
        Assert.Equal(8, told.Count);
        using (var ninth = new Wire(port))
            Assert.True(Until(() => ninth.Closed) && LobbyNetworkManager.PLAYERS.Count == 8);
        wires.ForEach(w => w.Dispose());
        Assert.True(Until(() => LobbyNetworkManager.PLAYERS.Count == 0));
        NetworkManager.singleton.ServerChangeScene(SCENES.MINIGAME_LASER_JUMPING);
        Step(0.02f);
        using (var late = new Wire(port))
            Assert.True(Until(() => late.Closed));
        Assert.Contains("User tried to connect mid game", Log.ToString());
    }

    [Fact]
    public void SpawnPointsAreDistinctAndFreedOnDisconnect()
    {
        int port = StartServer();
        var first = new Wire(port);
        var a = PlayerOf(first, 1);
        using var second = new Wire(port);
        var b = PlayerOf(second, 2);
        a.GetSpawnPoint();
        b.GetSpawnPoint();
        Assert.Equal((0, 1), (a.NetworkselectedSpawnPoint, b.NetworkselectedSpawnPoint));
        first.Dispose();
        Assert.True(Until(() => LobbyNetworkManager.PLAYERS.Count == 1));
        using var third = new Wire(port);
        var c = PlayerOf(third, 2);
        c.GetSpawnPoint();
        Assert.Equal(0, c.NetworkselectedSpawnPoint);
    }

    [Fact]
    public void IdleServerQuitsWithCode2()
    {
        int port = StartServer();
        var wire = new Wire(port);
        PlayerOf(wire, 1);
        Step(61, 1);
        Assert.Null(Application.exitCode);
        wire.Dispose();
        Assert.True(Until(() => LobbyNetworkManager.PLAYERS.Count == 0));
        Step(60, 1);
        Assert.Equal(2, Application.exitCode);
    }

    /// <summary>Two players ready up; the server changes to the minigame after 1 s and the wires load it.</summary>
    static Wire[] StartMinigame()
    {
        int port = StartServer();
        var wires = new[] { new Wire(port), new Wire(port) };
        PlayerOf(wires[1], 2);
        foreach (var conn in LobbyNetworkManager.PLAYERS) conn.identity.GetComponent<LobbyClient>().readyUpCommand();
        Step(0.9f);
        Assert.Equal(SCENES.LOBBY, SceneManager.GetActiveScene().name);
        Step(0.2f);
        Assert.Equal(SCENES.MINIGAME_LASER_JUMPING, SceneManager.GetActiveScene().name);
        Assert.True(Until(() => wires.All(w => w.Got("\"name\":\"" + SCENES.MINIGAME_LASER_JUMPING))));
        foreach (var w in wires) w.Send("ready");
        Step(0.1f);
        var start = Object.FindObjectOfType<PlayersReadyForMinigameStart>();
        foreach (var w in wires) w.Send("cmd", ",\"id\":" + start.netId + ",\"index\":0,\"name\":\"readyUp\",\"args\":[]");
        Assert.True(Until(() => wires.All(w => w.Got("readyUpClientCallback"))));
        return wires;
    }

    [Fact]
    public void MinigameStartReplacesPlayersAndHidesTheOverlay()
    {
        var wires = StartMinigame();
        Step(0.1f);
        Assert.All(LobbyNetworkManager.PLAYERS, c => Assert.StartsWith("MinigamePlayer", c.identity.name));
        Assert.Empty(GameObject.FindGameObjectsWithTag("LobbyPlayer"));
        Assert.False(GameObject.Find("LoadingOverlay"));
        foreach (var w in wires) w.Dispose();
    }

    [Fact]
    public void LaserMinigameRunsItsLasersAndReturnsToTheLobby()
    {
        var wires = StartMinigame();
        Step(2.9f);
        Assert.Empty(Object.FindObjectsOfType<Laser>());
        Step(1.2f);
        Assert.Single(Object.FindObjectsOfType<Laser>());
        Assert.True(Until(() => wires.All(w => w.Got("EndAnimationOnClient"))));
        Step(12);
        Assert.True(Object.FindObjectsOfType<Laser>().Length <= 1);
        Assert.True(GameObject.Find("LaserJumpingUI"));
        Step(2.1f);
        Assert.Equal(SCENES.LOBBY_RUNNING, SceneManager.GetActiveScene().name);
        foreach (var w in wires) w.Dispose();
    }

    [Fact]
    public void LeaderboardEntryFindsItsMinigame()
    {
        StartServer();
        NetworkManager.singleton.ServerChangeScene(SCENES.MINIGAME_LASER_JUMPING);
        Step(0.04f);
        var entries = new[] { new LobbyLeaderboard.PlayerPlacement(1, 3) };
        LobbyLeaderboard.instance.AddLeaderboardEntry(SceneManager.GetActiveScene(), entries);
        Assert.Equal("Laser Jumping", LobbyLeaderboard.instance.leaderboard[0].GetMinigame().minigameName);
        NetworkManager.singleton.StopServer();
        LobbyLeaderboard.instance.AddLeaderboardEntry(SCENES.LOBBY, entries);
        Assert.Single(LobbyLeaderboard.instance.leaderboard);
    }
}
