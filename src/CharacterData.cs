using System;

[Serializable]
public class CharacterData
{
    public string name;
    public string ZipHash;

    public static _CharacterDataLight currentSelectedCharacter;

    /// <summary>
    /// What a player shares of its character: the hash that names the model.
    /// </summary>
    [Serializable]
    public class _CharacterDataLight
    {
        public string ZipHash;

        public _CharacterDataLight()
        {
        }

        public _CharacterDataLight(CharacterData characterData)
        {
            ZipHash = characterData.ZipHash;
        }
    }
}
