/*
 * Every frame, rebuilds a text label from LobbyServerInitHttpRequest's static location and server
 * list: the continent and country, the total server count, and the sum of the current instance
 * counts across the listed servers. The label stays blank while both static values are null.
 */
using static JSON;
using System;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuLobbyServerStatistics : MonoBehaviour
{
    private Text text;

    void Start()
    {
        text = GetComponent<Text>();
    }

    void Update()
    {
        textUpdate();
    }

    void textUpdate()
    {
        if (LobbyServerInitHttpRequest.location == null &&
            LobbyServerInitHttpRequest.serverList == null)
        {
            text.text = "";
            return;
        }
        string output = "";
        // Null-conditional access leaves missing parts empty; for example, a null location with a
        // server list present gives " - " as the first line.
        output += string.Format("{0} - {1}", LobbyServerInitHttpRequest.location?.continent, LobbyServerInitHttpRequest.location?.country);
        output += "\n\n"; 
        output += String.Format("Online servers - {0}\n", LobbyServerInitHttpRequest.serverList?.count?.total);
        int currentInstances = 0;
        if (LobbyServerInitHttpRequest.serverList?.servers != null)
        {
            foreach (ServerList.Server server in LobbyServerInitHttpRequest.serverList.servers)
            {
                // A server whose current entry cannot be read is logged and skipped, so the rest
                // of the sum is still counted.
                try
                {
                    currentInstances += server.current.count;
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                }
            }
        }
        output += String.Format("Running instances - {0}", currentInstances);
        text.text = output;
    }
}
