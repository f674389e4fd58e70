/*
 * Fetches the client's location once at start and the server list every 60 seconds from the master
 * server, storing the parsed results in static fields. Fetch errors are shown for ten seconds and
 * logged.
 */
using UnityEngine;

public class LobbyServerInitHttpRequest : MonoBehaviour
{
    /// <summary>
    /// Stays null until the fetch succeeds, and MakeLobbyPriority returns null while it is null.
    /// </summary>
    public static JSON.Location location;

    public static JSON.ServerList serverList;

    void Start()
    {
        Networking.Fetch(
            LobbyNetworkManager.masterserverUrl + "/location",
            res =>
            {
                location = JSON.parse<JSON.Location>(res);
                Debug.Log(res);
            },
            err =>
            {
                REFERENCE.UI.GameInformation.Display(err, 10f);
                Debug.LogError(err);
            }
        );

        HelperFunction.Interval(60f, () => { fetchServerList(); });
    }

    public void fetchServerList()
    {
        Networking.Fetch(
            LobbyNetworkManager.masterserverUrl + "/servers/list",
            res => { serverList = JSON.parse<JSON.ServerList>(res); },
            err =>
            {
                REFERENCE.UI.GameInformation.Display(err, 10f);
                Debug.LogError(err);
            }
        );
    }
}
