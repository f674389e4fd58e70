/*
 * Picks a mode from the first argument, prepares the engine for it, then runs a frame loop until
 * Application.exitCode gets a value. In client mode a background thread reads console lines into a
 * concurrent queue. Before each frame the main loop empties that queue and passes each trimmed
 * line to Do, so every simulated user action runs on the main thread between frames. When input
 * ends, the reader queues "quit", which calls Application.Quit(0).
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Starts the game as the engine would: "server [lobby server arguments]" runs the headless lobby
/// server, "client --masterserver URL" runs the browser client and reads the user's typed lines.
/// </summary>
public static class Program
{
    /// <summary>
    /// Printed once at client start and again for any unknown or malformed command.
    /// </summary>
    const string Help = "click BUTTON | type FIELD TEXT | move X Z | jump | tab hidden|visible | host | show | quit";

    public static int Main(string[] args)
    {
        // Filled by the reader thread and emptied by the main loop, so it must be a thread-safe
        // queue.
        var inputs = new ConcurrentQueue<string>();
        // Scene builders have to be registered before the first LoadScene below can build a scene.
        Scenes.Register();
        if (args.FirstOrDefault() == "server")
        {
            Application.isBatchMode = true;
            SceneManager.LoadScene(SCENES.LOBBY);
        }
        else if (args.FirstOrDefault() == "client")
        {
            int i = Array.IndexOf(args, "--masterserver");
            // The URL is the argument right after the flag; without the flag the manager keeps its
            // default value.
            if (i != -1) LobbyNetworkManager.masterserverUrl = args[i + 1];
            // The client reports itself as the WebGL player, so ExternStaticFunctions.WebGLMethod
            // runs its browser actions here.
            Application.platform = RuntimePlatform.WebGLPlayer;
            Application.absoluteURL = "http://localhost/";
            SceneManager.LoadScene(SCENES.MAIN_MENU);
            Console.WriteLine(Help);
            // A background thread does not keep the process alive once Main returns. ReadLine
            // returns null at end of input, which queues "quit".
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) inputs.Enqueue(line);
                inputs.Enqueue("quit");
            }) { IsBackground = true }.Start();
        }
        else
        {
            Console.WriteLine("usage: Player server [lobby server arguments] | Player client --masterserver URL");
            return 1;
        }

        var clock = Stopwatch.StartNew();
        double last = 0;
        while (Application.exitCode == null)
        {
            while (inputs.TryDequeue(out var line)) Do(line.Trim());
            double now = clock.Elapsed.TotalSeconds;
            // The frame gets the real time since the last frame, e.g. last = 0.100 s and now =
            // 0.117 s give a delta of 0.017 s.
            Engine.Frame((float)(now - last));
            last = now;
            // Each pass sleeps 15 ms, so frames run at most about 66 times a second.
            Thread.Sleep(15);
        }
        return Application.exitCode.Value;
    }

    /// <summary>One typed line: what the user's hands do.</summary>
    static void Do(string line)
    {
        // Splits into at most three words, so "type Name hello world" gives ["type", "Name",
        // "hello world"] and typed text keeps its spaces. Word returns "" for a missing word.
        var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        string Word(int i) => words.ElementAtOrDefault(i) ?? "";
        switch (Word(0))
        {
            case "click":
                // The button name is every word after "click" joined with single spaces, so "click
                // Create" matches a button named "Create".
                var button = Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.name == string.Join(" ", words.Skip(1)));
                if (button != null) button.onClick.Invoke();
                else Console.WriteLine("No button " + Word(1));
                break;
            case "type":
                var field = Object.FindObjectsOfType<InputField>().FirstOrDefault(f => f.name == Word(1));
                if (field == null) { Console.WriteLine("No field " + Word(1)); break; }
                field.text = Word(2);
                // Raising onEndEdit acts as if the user left the field, so listeners such as the
                // lobby's name change run.
                field.onEndEdit.Invoke(field.text);
                break;
            // Runs only with exactly two numbers; otherwise the default case prints the help. The
            // axes keep their values until the next move, so "move 0 0" stops.
            case "move" when words.Length == 3:
                Input.axes["Horizontal"] = float.Parse(words[1]);
                Input.axes["Vertical"] = float.Parse(words[2]);
                break;
            case "jump":
                Input.PressButton("Jump");
                break;
            case "tab":
                // Any word but "hidden", an empty one included, counts as the tab becoming
                // visible.
                Engine.SetFocus(Word(1) != "hidden");
                break;
            case "host":
                // Does nothing when no NetworkManager exists in the current scene.
                NetworkManager.singleton?.StartHost();
                break;
            case "show":
                // Newlines become " | " so each text stays on one console line.
                foreach (var text in Object.FindObjectsOfType<Text>().Where(t => t.text != ""))
                    Console.WriteLine("[" + text.name + "] " + text.text.Replace("\n", " | "));
                break;
            case "quit":
                Application.Quit(0);
                break;
            default:
                Console.WriteLine(Help);
                break;
        }
    }
}
