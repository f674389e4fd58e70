using UnityEngine;

/// <summary>
/// The character that an entry of the character display stands for.
/// </summary>
public class ImageCharacterData : MonoBehaviour
{
    public CharacterData characterData;
}
