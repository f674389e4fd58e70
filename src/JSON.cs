using System;
using Newtonsoft.Json;

/// <summary>
/// JSON text to and from the data classes that the master server answers with.
/// </summary>
public static class JSON
{
    public static T parse<T>(string json)
    {
        return JsonConvert.DeserializeObject<T>(json);
    }

    public static string stringify(object obj)
    {
        return JsonConvert.SerializeObject(obj);
    }

    /// <summary>
    /// With urlEscape set, the text is escaped so that it can stand as a URL query value.
    /// </summary>
    public static string stringify(object obj, bool urlEscape)
    {
        return urlEscape ? Uri.EscapeDataString(stringify(obj)) : stringify(obj);
    }

    [Serializable]
    public class LobbyServer
    {
        public string error;
        public string code;
        public string host;
        public ushort port;
        public bool useWss;
        public string started;
        public Location location;
    }

    [Serializable]
    public class Location
    {
        public string country;
        public string continentCode;
        public string continent;
        public string timezone;
        public string city;
    }

    [Serializable]
    public class LobbyPriority
    {
        public string name;
        public string value;

        public LobbyPriority(string name, string value)
        {
            this.name = name;
            this.value = value;
        }
    }

    [Serializable]
    public class ServerList
    {
        public Count count;
        public Server[] servers;

        [Serializable]
        public class Count
        {
            public int total;
        }

        [Serializable]
        public class Server
        {
            public Current current;

            [Serializable]
            public class Current
            {
                public int count;
            }
        }
    }
}
