// Stand-in for the Unity engine's scene loading (UnityEngine.SceneManagement): a scene is a builder that the host registers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement;

public struct Scene
{
    public string name;
}

public static class SceneManager
{
    static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
    static Scene active;
    static string pending;
    /// <summary>Raised once a loaded scene is built and awake.</summary>
    public static event Action<Scene> sceneLoaded;

    /// <summary>Host-facing: a scene is a builder that creates its objects.</summary>
    public static void Register(string name, Action build) => builders[name] = build;

    public static Scene GetActiveScene() => active;

    /// <summary>Loads at the end of the frame: what is not kept across loads is destroyed, then the scene is built.</summary>
    public static void LoadScene(string sceneName)
    {
        if (!builders.ContainsKey(sceneName)) throw new ArgumentException("Scene '" + sceneName + "' is not registered");
        pending = sceneName;
    }

    internal static void LoadPending()
    {
        if (pending == null) return;
        var name = pending;
        pending = null;
        foreach (var go in Engine.objects.Where(o => o.transform.parent == null && !o.keep).ToList()) Engine.DestroyNow(go);
        active = new Scene { name = name };
        Engine.building++;
        builders[name]();
        Engine.EndBuild();
        sceneLoaded?.Invoke(active);
    }
}
