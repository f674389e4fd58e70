using UnityEngine;

/// <summary>
/// While the chat is open, player movement ignores the keys.
/// </summary>
public class LobbyChat : MonoBehaviour
{
    public static bool chatOpen = false;
}
