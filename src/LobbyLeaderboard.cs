/*
 * Keeps a synced list of minigame results, with one entry for each played scene that holds each
 * player's placement. Entries are added only on the server and reach clients through the SyncList.
 * The static instance gives access to the most recently started leaderboard.
 */
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LobbyLeaderboard : NetworkBehaviour
{
    public static LobbyLeaderboard instance;
    /// <summary>
    /// Changes the server makes are replicated to clients; entries are only appended and never
    /// removed here.
    /// </summary>
    public readonly SyncList<LeaderboardEntry> leaderboard = new SyncList<LeaderboardEntry>();

    private void Start()
    {
        instance = this;
    }


    public struct LeaderboardEntry
    {
        public string minigameScene;
        public PlayerPlacement[] playerPlacements;

        public LeaderboardEntry(Scene scene, PlayerPlacement[] entries)
        {
            minigameScene = scene.name;
            playerPlacements = entries;
        }

        public LeaderboardEntry(string scene, PlayerPlacement[] entries)
        {
            minigameScene = scene;
            playerPlacements = entries;
        }

        public Minigame GetMinigame()
        {
            string scene = minigameScene;
            // search for the specific minigame here
            Minigame minigame = FindObjectsOfType<Minigame>().Where(a =>
            {
                return a.scene == scene;
            }).First();

            return minigame;
        }
    }
    
    public struct PlayerPlacement
    {
        public int placement;
        /// <summary>
        /// A player is identified by the connection id, the same id the spawn point slots use.
        /// </summary>
        public int conId;

        public PlayerPlacement(int placement, int conId)
        {
            this.placement = placement;
            this.conId = conId;
        }
    }

    /*
     *  TO CALL ON CURRENT MINIGAME LOAD COMPLETE
     */
    [Server]
    public void AddLeaderboardEntry(Scene scene, PlayerPlacement[] entries)
    {
        AddLeaderboardEntry(scene.name, entries);
    }
    
     [Server]
    public void AddLeaderboardEntry(string scene, PlayerPlacement[] entries)
    {
        // Entries keep their insertion order, so Last is the entry just added.
        leaderboard.Add(new LeaderboardEntry(scene, entries));

        Debug.Log(leaderboard.Last().minigameScene + ", " + leaderboard.Last().playerPlacements.Length +
                  " players paticipated");
    }
}
