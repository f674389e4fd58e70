/*
 * Gives scripts static access to per-scene objects and to character data. Nested static classes
 * hold the values that Awake copies from the inspector fields. Because each scene's REFERENCE
 * overwrites them, they point at the current scene's objects. Downloaded models are cached by hash
 * in one shared instance.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// Scene-wide references. Each scene holds one REFERENCE whose inspector fields fill the statics in
/// Awake; the owned characters come from the characters data file.
/// </summary>
public class REFERENCE : MonoBehaviour
{
    public static class UI
    {
        public static GameInformation GameInformation;
        public static CharacterDisplay CharacterDisplay;
        public static SceneLoadingOverlay SceneLoadingOverlay;
    }

    public static class Network
    {
        public static NetworkManager NetworkManager;
    }

    public static class Animator
    {
        public static bool ApplyRootMotion;
        public static Avatar Avatar;
    }

    public static _Characters Characters = new _Characters();

    public class _Characters
    {
        /// <summary>
        /// Empty until the first Awake, so code can loop over it before any scene has loaded.
        /// </summary>
        public CharacterData[] MyCharacters = new CharacterData[0];
        public _CachedModels CachedModels = new _CachedModels();
    }

    /// <summary>
    /// Downloaded models by hash, kept across scene loads.
    /// </summary>
    public class _CachedModels
    {
        private readonly Dictionary<string, GameObject> models = new Dictionary<string, GameObject>();

        public GameObject GetModel(string hash)
        {
            // Returns null for a hash never added.
            return models.TryGetValue(hash, out GameObject model) ? model : null;
        }

        public void AddModel(string hash, GameObject model)
        {
            // Cached models survive scene loads along with the cache itself.
            DontDestroyOnLoad(model);
            // Adding under an existing hash replaces the stored object without destroying the old
            // one.
            models[hash] = model;
        }
    }

    [SerializeField] private GameInformation gameInformation;
    [SerializeField] private CharacterDisplay characterDisplay;
    [SerializeField] private SceneLoadingOverlay sceneLoadingOverlay;
    [SerializeField] private bool applyRootMotion;
    [SerializeField] private Avatar avatar;

    private void Awake()
    {
        UI.GameInformation = gameInformation;
        UI.CharacterDisplay = characterDisplay;
        UI.SceneLoadingOverlay = sceneLoadingOverlay;
        Animator.ApplyRootMotion = applyRootMotion;
        Animator.Avatar = avatar;
        // Reparsed on every REFERENCE Awake, replacing the array with a new one from the resource.
        Characters.MyCharacters = JSON.parse<CharacterData[]>(Resources.Load<TextAsset>("characters").text);
    }
}
