/// <summary>
/// Keys of the values kept in the browser's local storage.
/// </summary>
public static class LocalStorageKeys
{
    public const string LobbyClientPlayerName = "LobbyClientPlayerName";
}
