/// <summary>
/// The names of the game's scenes.
/// </summary>
public static class SCENES
{
    public const string MAIN_MENU = "MainMenu";
    public const string LOBBY = "Lobby";
    public const string LOBBY_RUNNING = "LobbyRunning";
    public const string MINIGAME_LASER_JUMPING = "LaserJumping";
    public const string MULTIPLAYER_TEST = "MultiplayerTest";
}
