/*
 * Builds the game's prefabs once and registers one builder per scene name. The scene manager calls
 * the builder when that scene loads. Builders create GameObjects and components, and fill their
 * serialized fields through the Set extension, which writes fields by reflection. Every scene
 * builder starts with SharedUi, which makes the REFERENCE object pointing at the shared message,
 * character display and loading overlay objects. AnimationClipEvents replaces an animation clip's
 * events with a timed list sent through SendMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mirror;
using Mirror.SimpleWeb;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// The game's scenes and prefabs, built in code with the objects, components and inspector values
/// that the scripts use, as the scene files would hold them.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Built once in Register and read by the scene builders, so Register must run before any scene
    /// is loaded.
    /// </summary>
    static GameObject lobbyPlayer, minigamePlayer, laser, characterEntry;
    static GameObject[] beams;

    public static void Register()
    {
        // Holds the Button, Text and ImageCharacterData components that CharacterDisplay reads
        // from each entry it instantiates.
        characterEntry = Prefab("CharacterEntry", typeof(Button), typeof(Text), typeof(ImageCharacterData));
        // The lobby spawn points stand in a row along x 2 apart. The minigame ones sit at the
        // corners of a square at ±4.
        lobbyPlayer = Engine.MakePrefab(() => Player("LobbyPlayer", "LobbyPlayer",
            new[] { new Vector3(-3, 0, 0), new Vector3(-1, 0, 0), new Vector3(1, 0, 0), new Vector3(3, 0, 0) }));
        minigamePlayer = Engine.MakePrefab(() => Player("MinigamePlayer", "MinigamePlayer",
            new[] { new Vector3(-4, 0, -4), new Vector3(4, 0, -4), new Vector3(-4, 0, 4), new Vector3(4, 0, 4) }));
        // Order matters. Index 0 is the thin beam and index 1 the wide one, as
        // LaserMinigame.GetLaserRendererTypeByIndex reads this array by index.
        beams = new[] { Prefab("LaserBeamThin", typeof(EGA_Laser)), Prefab("LaserBeamWide", typeof(EGA_Laser)) };
        laser = Engine.MakePrefab(() =>
        {
            var go = new GameObject("Laser");
            go.AddComponent<Laser>();
            Child(go, "Beam").AddComponent<EGA_Laser>();
            return go;
        });

        SceneManager.Register(SCENES.MAIN_MENU, MainMenuScene);
        // Both lobby scenes share one builder; the flag picks between the first lobby and the
        // return from a minigame.
        SceneManager.Register(SCENES.LOBBY, () => LobbyScene(true));
        SceneManager.Register(SCENES.LOBBY_RUNNING, () => LobbyScene(false));
        SceneManager.Register(SCENES.MINIGAME_LASER_JUMPING, LaserJumpingScene);
        SceneManager.Register(SCENES.MULTIPLAYER_TEST, MultiplayerTestScene);
    }

    /// <summary>Sets a field as the inspector does, private and serialized ones too.</summary>
    public static T Set<T>(this T component, string field, object value)
    {
        // Finds instance fields of the runtime type, public or not, and returns the component so
        // calls can chain. An unknown field name makes GetField return null and SetValue then
        // throws. Private fields declared only in a base class are not found with these flags.
        component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, value);
        return component;
    }

    static GameObject Prefab(string name, params Type[] components) => Engine.MakePrefab(() =>
    {
        var go = new GameObject(name);
        foreach (var c in components) go.AddComponent(c);
        return go;
    });

    static GameObject Child(GameObject parent, string name, bool active = true)
    {
        var go = new GameObject(name);
        // Passing false keeps the child's local transform at its defaults instead of keeping its
        // world position.
        go.transform.SetParent(parent.transform, false);
        // Children made inactive stay hidden until a script calls SetActive(true) on them.
        go.SetActive(active);
        return go;
    }

    static Text Label(GameObject parent, string name, string text = "", bool active = true)
    {
        var t = Child(parent, name, active).AddComponent<Text>();
        t.text = text;
        return t;
    }

    static Button Button(GameObject parent, string name, Action onClick)
    {
        var b = Child(parent, name).AddComponent<Button>();
        b.onClick.AddListener(onClick);
        // The label is named name + "Label" and shows the button's own name. The console's click
        // command matches the button's name.
        Label(b.gameObject, name + "Label", name);
        return b;
    }

    static GameObject Player(string name, string tag, Vector3[] spawnPoints)
    {
        var go = new GameObject(name);
        go.AddComponent<NetworkIdentity>();
        // Every spawn point gets a yaw of 180 degrees and its own new animator controller, so the
        // three arrays have equal length.
        go.AddComponent<LobbyClient>()
            .Set("gameObjectTagToAssign", tag)
            .Set("spawnPointPositions", spawnPoints)
            .Set("spawnPointRotationEuler", spawnPoints.Select(p => new Vector3(0, 180, 0)).ToArray())
            .Set("spawnPointAnimationController", spawnPoints.Select(p => new RuntimeAnimatorController()).ToArray());
        var canvas = Child(go, "PlayerCanvas");
        canvas.tag = "HelperObject";
        go.AddComponent<LobbyClientUIHandler>()
            .Set("canvas", canvas)
            .Set("playerName", Label(canvas, "PlayerName"))
            .Set("playerReadyUp", Label(canvas, "PlayerReady"));
        go.AddComponent<PlayerMovementNoCamera>();
        // Client authority on the NetworkTransform lets the owning client drive the player's
        // position.
        go.GetComponent<NetworkTransform>().clientAuthority = true;
        return go;
    }

    /// <summary>The UI that REFERENCE hands to the scripts: messages, the character display and the loading overlay.</summary>
    static void SharedUi(bool loading)
    {
        // The loading flag decides whether the loading overlay starts visible; only the laser
        // minigame passes true.
        var ui = new GameObject("UI");
        var info = ui.AddComponent<GameInformation>().Set("text", Label(ui, "GameInformation", "", false));
        var display = ui.AddComponent<CharacterDisplay>()
            .Set("canvas", Child(ui, "CharacterDisplay", false))
            .Set("entryPrefab", characterEntry);
        var overlayCanvas = Child(ui, "LoadingOverlay", loading);
        Label(overlayCanvas, "LoadingText", "Loading...");
        // The spinner starts inactive. The overlay's UIHandler gets it, its LoadingAnimation and
        // the step values.
        var spinner = Child(overlayCanvas, "Spinner", false);
        spinner.AddComponent<RectTransform>();
        var loadingAnimation = spinner.AddComponent<LoadingAnimation>();
        var handler = overlayCanvas.AddComponent<UIHandler>();
        handler.UI = spinner;
        handler.loadingAnimation = loadingAnimation;
        handler.timeStep = 0.1f;
        handler.angleStep = -30;
        var overlay = ui.AddComponent<SceneLoadingOverlay>().Set("CanvasGameObject", overlayCanvas);
        // Created after the objects it points at. The avatar is a new empty Avatar, and
        // applyRootMotion keeps its default of false.
        new GameObject("REFERENCE").AddComponent<REFERENCE>()
            .Set("gameInformation", info)
            .Set("characterDisplay", display)
            .Set("sceneLoadingOverlay", overlay)
            .Set("avatar", new Avatar());
    }

    static void MainMenuScene()
    {
        SharedUi(false);
        var canvas = new GameObject("Canvas");
        canvas.AddComponent<RectTransform>().sizeDelta = new Vector2(1920, 1080);
        var panel = Child(canvas, "Panel");
        panel.AddComponent<RectTransform>();
        var resize = panel.AddComponent<Resize>();
        resize.canvas = (RectTransform)canvas.transform;
        resize.MinSize = new Vector2(1200, 600);
        resize.MaxSize = new Vector2(1920, 1080);
        resize.PercentageSize = new Vector2(0.5f, 0.5f);

        var mainCanvas = Child(panel, "MainSceneCanvas");
        // The lobby canvas starts hidden while the main canvas shows; MainMenu holds both to
        // switch between them.
        var lobbyCanvas = Child(panel, "LobbySceneCanvas", false);
        var menu = new GameObject("MainMenu").AddComponent<MainMenu>();
        menu.Set("MainSceneCanvasGameObject", mainCanvas)
            .Set("LobbySceneCanvasGameObject", lobbyCanvas)
            .Set("LobbyCode", Child(lobbyCanvas, "LobbyCode").AddComponent<InputField>());
        // These buttons are named Create, Join and MultiplayerTest, which are the names the
        // console's click command uses.
        Button(lobbyCanvas, "Create", menu.SwitchToLobbyAndCreate);
        Button(lobbyCanvas, "Join", menu.SwitchToLobbyAndJoin);
        Button(lobbyCanvas, "MultiplayerTest", menu.SwitchToMultiplayerTest);
        Child(mainCanvas, "Statistics").AddComponent<Text>().gameObject.AddComponent<MainMenuLobbyServerStatistics>();
        new GameObject("LobbyServerInitHttpRequest").AddComponent<LobbyServerInitHttpRequest>();
        new GameObject("PlayOptions").AddComponent<PlayOptions>().CanvasGameObject = mainCanvas;
    }

    /// <summary>The lobby; the running lobby (back from a minigame) has the manager that lives on, and swaps the players back.</summary>
    static void LobbyScene(bool first)
    {
        SharedUi(false);
        // Only the first lobby load makes the network manager with the web transport. It takes the
        // lobby player as player prefab and registers the minigame player as spawnable.
        if (first)
        {
            var manager = new GameObject("LobbyNetworkManager");
            manager.AddComponent<SimpleWebTransport>();
            var lobby = manager.AddComponent<LobbyNetworkManager>();
            lobby.playerPrefab = lobbyPlayer;
            lobby.spawnPrefabs.Add(minigamePlayer);
            manager.AddComponent<LobbyLeaderboard>();
        }
        else
        {
            var ready = new GameObject("PlayersReadyForMinigameStart");
            ready.AddComponent<NetworkIdentity>();
            // On return, the lobby player is placed again, objects tagged MinigamePlayer are
            // removed, and both start events are empty.
            ready.AddComponent<PlayersReadyForMinigameStart>().Set("PrefabToPlace", lobbyPlayer).Set("TagToDelete", "MinigamePlayer")
                .Set("ServerStart", new UnityEvent()).Set("ClientStart", new UnityEvent());
            new GameObject("LobbyOnReturnCodeExecution").AddComponent<LobbyOnReturnCodeExecution>();
        }
        var ui = new GameObject("LobbyUI").AddComponent<LobbyUI>();
        var canvas = Child(ui.gameObject, "LobbyCanvas");
        var name = Child(canvas, "Name").AddComponent<InputField>();
        // Leaving the name field calls NameChange, so "type Name X" on the console renames the
        // player.
        name.onEndEdit.AddListener(_ => ui.NameChange());
        ui.Set("canvas", canvas)
            .Set("lobbyCode", Label(canvas, "LobbyCode"))
            .Set("lobbyInfo", Label(canvas, "LobbyInfo"))
            .Set("nameInput", name);
        Button(canvas, "Ready", ui.ReadyUp);
        Button(canvas, "Character", ui.OnButtonClick);
        new GameObject("LobbyClientLocalStorageData").AddComponent<LobbyClientLocalStorageData>();
        new GameObject("ChromeTabActiveChecker").AddComponent<ChromeTabActiveChecker>();
        new GameObject("Clipboard").AddComponent<Clipboard>();
    }

    static void LaserJumpingScene()
    {
        SharedUi(true);
        var map = new GameObject("LaserMinigameMap");
        map.AddComponent<NetworkIdentity>();
        var laserMinigame = new GameObject("LaserMinigame");
        // Four points at distance 10 on the axes, at height 1. Lasers name them as endpoints. From
        // "South" (0,1,-10) to "North" (0,1,10) the path is (0,0,20), and its cross product with
        // up is (20,0,0), so the sideways start is (20,1,-10).
        var points = new[] { ("North", 0, 10), ("South", 0, -10), ("East", 10, 0), ("West", -10, 0) }.Select(p =>
        {
            var point = Child(laserMinigame, p.Item1);
            point.transform.position = new Vector3(p.Item2, 1, p.Item3);
            return point.transform;
        }).ToArray();
        laserMinigame.AddComponent<LaserMinigame>()
            .Set("laserPrefab", laser)
            .Set("laserRenderers", beams)
            .Set("points", points);
        var gameMaster = Child(map, "PolypeerGameMaster");
        gameMaster.AddComponent<Animator>();
        var animation = map.AddComponent<LaserMinigameMapAnimation>();
        animation.Arcs = Enumerable.Range(0, 3).Select(i => Child(map, "Arc" + i)).ToArray();
        animation.EdgeLaser = Enumerable.Range(0, 2).Select(i => Child(map, "EdgeLaser" + i)).ToArray();
        animation.MainCamera = Child(map, "MainCamera");
        animation.AnimationCamera = Child(map, "AnimationCamera", false);
        animation.PolypeerGameMaster = gameMaster;
        animation.LaserMinigameGameObject = laserMinigame;
        var clip = map.AddComponent<AnimationClipEvents>();
        // Times are seconds after Play and must be in ascending order. Each method is sent to the
        // map object, so a component on the map must have it, e.g. the arcs switch on at 0.5, 1
        // and 1.5 s.
        clip.events.AddRange(new (float, string, object)[]
        {
            (0, "Init", null), (0.5f, "EnableArc", 0), (1, "EnableArc", 1), (1.5f, "EnableArc", 2),
            (2, "SwitchAnimationPolyPeerGameMaster", 1), (2.5f, "EnableEdgeLasers", null), (3, "EndAnimation", null),
            (16, "PlayEndCutScene", null), (18, "SwitchSceneToLobby", null)
        });

        var ready = new GameObject("PlayersReadyForMinigameStart");
        ready.AddComponent<NetworkIdentity>();
        var serverStart = new UnityEvent();
        var clientStart = new UnityEvent();
        // Server and client both start the intro clip when PlayersReadyForMinigameStart raises its
        // start events.
        serverStart.AddListener(clip.Play);
        clientStart.AddListener(clip.Play);
        ready.AddComponent<PlayersReadyForMinigameStart>().Set("PrefabToPlace", minigamePlayer)
            .Set("ServerStart", serverStart).Set("ClientStart", clientStart);

        var uiHandler = new GameObject("LaserJumpingUIHandler");
        // The timer UI starts hidden and only shows through LaserJumpingUIHandler.forceRender.
        var laserUi = Child(uiHandler, "LaserJumpingUI", false);
        Child(laserUi, "Timer").AddComponent<Text>().gameObject.AddComponent<DigitalTimerCountdown>();
        uiHandler.AddComponent<LaserJumpingUIHandler>().Set("UI", laserUi);
        // Metadata for the minigame: this scene, its name, its description and a range of 1 to 8
        // players.
        var minigame = new GameObject("Minigame").AddComponent<Minigame>();
        minigame.scene = SCENES.MINIGAME_LASER_JUMPING;
        minigame.minigameName = "Laser Jumping";
        minigame.description = "Jump over the lasers";
        minigame.minPlayer = 1;
        minigame.maxPlayer = 8;
    }

    static void MultiplayerTestScene()
    {
        SharedUi(false);
        var manager = new GameObject("MultiplayerNetworkManager");
        manager.AddComponent<SimpleWebTransport>();
        // The test scene's manager spawns the minigame player for each connection.
        manager.AddComponent<MultiplayerNetworkManager>().playerPrefab = minigamePlayer;
    }
}

/// <summary>
/// What an animation clip's events do in the engine: once played, each event's method is sent to the
/// object through SendMessage when the clip reaches its time.
/// </summary>
public class AnimationClipEvents : MonoBehaviour
{
    /// <summary>
    /// Kept in time order. Update stops at the first event not yet due, so an event listed after a
    /// later one waits for it.
    /// </summary>
    public List<(float time, string method, object argument)> events = new List<(float, string, object)>();
    /// <summary>
    /// Null until Play is called, so Update sends nothing before that.
    /// </summary>
    float? startedAt;
    int next;

    public void Play()
    {
        // Calling Play again restarts the list from its first event.
        startedAt = Time.time;
        next = 0;
    }

    void Update()
    {
        // Every due event fires in the same frame, in list order. After a stall, a frame 1.2 s
        // after Play sends Init, EnableArc 0 and EnableArc 1 together.
        while (startedAt != null && next < events.Count && Time.time - startedAt >= events[next].time)
        {
            var e = events[next++];
            gameObject.SendMessage(e.method, e.argument);
        }
    }
}
