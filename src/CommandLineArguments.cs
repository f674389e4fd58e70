/// <summary>
/// The lobby server's command-line flags. Each but LobbyServerSSL takes the argument after it as its
/// value.
/// </summary>
public static class CommandLineArguments
{
    public const string LobbyServerHost = "-host";
    public const string LobbyServerPort = "-port";
    public const string LobbyServerSSL = "-ssl";
    public const string LobbyServerMaxConnections = "-maxconnections";
    public const string LobbyServerMaxPlayers = "-maxplayers";
    public const string LobbyServerTickRate = "-tickrate";
    public const string LobbyServerSslCertJson = "-sslcertjson";
}
