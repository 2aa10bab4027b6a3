/*
 * The start: boots the game on the stand-in engine and turns typed lines (stdin, or a file given
 * as the first argument) into a player's input, running the frame loop between them.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;

/// <summary>
/// Each typed command goes through Command, which acts on the live scene and then prints one result
/// line or, for show, a multi-line report.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        // Scenes.Start resets the engine and loads the boot scene, so it must come before any
        // frame is run or command is read.
        Scenes.Start();
        // A first short run of frames lets the boot scene's components act before the first
        // command is read.
        Engine.Run(0.1f);
        // A path in the first argument reads commands from that file; otherwise they come from
        // standard input until it ends.
        TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        for (string line; (line = input.ReadLine()) != null;)
        {
            // The comparison uses the trimmed line, so " quit " also stops the loop, but "Quit"
            // does not.
            if (line.Trim() == "quit") break;
            Console.WriteLine(Command(line));
        }
        // The null-conditional call skips the shutdown when no network manager singleton is set.
        NetworkManager.Singleton?.Shutdown();
    }

    /// <summary>
    /// Inactive objects are skipped, so a hidden button cannot be clicked. A miss throws, and
    /// Command turns that into an "error:" line.
    /// </summary>
    private static GameObject Find(string name) => Engine.Live.FirstOrDefault(g => g.name == name && g.activeInHierarchy)
        ?? throw new ArgumentException($"no active object named {name}");

    /// <summary>
    /// The invariant culture makes "0.5" parse the same on any system locale.
    /// </summary>
    private static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>Runs one typed command, then a few frames, and returns what it printed.</summary>
    public static string Command(string line)
    {
        // Only spaces separate words, and empty entries are dropped, so runs of spaces count as
        // one separator.
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines starting with # do nothing and return an empty string, which Main
        // still prints as an empty line.
        if (words.Length == 0 || words[0].StartsWith('#')) return "";
        // rest joins the words after the first two with single spaces, so "type NameInput  Ann
        // Lee" sets the field to "Ann Lee".
        string rest = string.Join(' ', words.Skip(2)), result = "ok";
        NetworkManager network = NetworkManager.Singleton;
        try
        {
            // wait, show and unknown commands return early, so they skip the three frames after
            // the switch.
            switch (words[0])
            {
                case "click": Find(words[1]).GetComponent<Button>().onClick.Invoke(); break;
                case "type":
                    TMP_InputField field = Find(words[1]).GetComponent<TMP_InputField>();
                    field.text = rest;
                    // The text is set first and onEndEdit is raised second, so listeners see the
                    // same value in the field that they receive as the argument.
                    field.onEndEdit.Invoke(rest);
                    break;
                case "submit": Find(words[1]).GetComponent<TMP_InputField>().onSubmit.Invoke(rest); break;
                case "slide": Find(words[1]).GetComponent<Slider>().value = F(words[2]); break;
                case "press":
                    float[] v = words.Skip(2).Select(F).ToArray();
                    // The count of numbers picks the value type: none for a button, one for a
                    // float, two for a Vector2, and three or more for a Vector3 of the first
                    // three. For example, "press move 0 1" presses move with (0, 1).
                    object value = v.Length switch { 0 => null, 1 => v[0], 2 => new Vector2(v[0], v[1]), _ => new Vector3(v[0], v[1], v[2]) };
                    // An action name missing from Scenes.Actions throws KeyNotFoundException,
                    // which is reported as an error.
                    Scenes.Actions[words[1]].action.Press(value);
                    break;
                case "release": Scenes.Actions[words[1]].action.Release(); break;
                // wait only reports the game errors logged during the run, or "ok" when there were
                // none.
                case "wait": Engine.Run(F(words[1])); return Show(false);
                case "join":
                    // The words after "join" are rejoined with single spaces, and each char is
                    // cast to one byte. The trailing space is dropped, so "join Ann Lee" sends the
                    // bytes of "Ann Lee". With no words, it sends an empty array like
                    // join-unnamed.
                    bool joined = network.RemoteJoin(words.Skip(1).SelectMany(w => (w + " ").Select(c => (byte)c)).SkipLast(1).ToArray(), out ulong id, out string reason);
                    result = joined ? $"client {id} joined" : $"client {id} refused: {reason}";
                    break;
                case "join-unnamed":
                    result = network.RemoteJoin(new byte[0], out ulong none, out string why) ? $"client {none} joined" : $"client {none} refused: {why}";
                    break;
                // A client id that is not a number makes ulong.Parse throw, and the command prints
                // an error.
                case "leave": network.RemoteLeave(ulong.Parse(words[1])); break;
                case "remote":
                    network.RemoteHostAddress = words[1];
                    // The scene defaults to the lobby, and the remote host creates a player only
                    // when the fourth word is exactly "player".
                    network.RemoteHostScene = words.Length > 2 ? words[2] : Scenes.Lobby;
                    network.RemoteHostCreatesPlayer = words.Length > 3 && words[3] == "player";
                    break;
                case "kick-me": network.DisconnectedByRemoteHost(string.Join(' ', words.Skip(1))); break;
                // show runs a single frame first, so changes from the last command are visible,
                // and then builds the full report.
                case "show": Engine.Step(); return Show(true);
                default: return $"unknown command {words[0]}";
            }
        }
        catch (Exception e)
        {
            // Every failure, including a missing word that overruns the array, becomes one error
            // line, and no frames are run after it.
            return "error: " + e.Message;
        }
        // Three frames let the effects of listeners and input reach the scene before the next
        // command.
        Engine.Step(3);
        return result;
    }

    /// <summary>The active scene, texts, buttons, network role and fighters; errors the game logged come first.</summary>
    public static string Show(bool all)
    {
        var lines = Engine.Errors.Select(e => "game error: " + e.Message).ToList();
        // Clearing after reading means each logged error is reported exactly once.
        Engine.Errors.Clear();
        if (!all) return lines.Count == 0 ? "ok" : string.Join('\n', lines);
        NetworkManager network = NetworkManager.Singleton;
        lines.Add("scene: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        // The host check comes before the server and client checks, so a host is reported as
        // "host" even when IsServer or IsClient is also true.
        lines.Add($"network: {(network.IsHost ? "host" : network.IsServer ? "server" : network.IsClient ? "client" : "offline")} id {network.LocalClientId} clients [{string.Join(',', network.ConnectedClientsIds)}]");
        // Texts with empty content are left out of the report.
        foreach (TMP_Text text in Object.FindObjectsOfType<TMP_Text>().Where(t => t.text.Length > 0))
            lines.Add($"text {text.name}: {text.text}");
        foreach (TMP_InputField field in Object.FindObjectsOfType<TMP_InputField>())
            lines.Add($"field {field.name}: {field.text}");
        lines.Add("buttons: " + string.Join(' ', Object.FindObjectsOfType<Button>().Select(b => b.name)));
        // A fighter with no state prints an empty state name instead of throwing.
        foreach (PlayerControls p in Object.FindObjectsOfType<PlayerControls>())
            lines.Add($"fighter {p.name} owner {p.OwnerClientId} layer {p.DamageLayer} state {p.State?.StateName} health {p.Health.Value} at {p.transform.position}");
        foreach (CapturePillar pillar in Object.FindObjectsOfType<CapturePillar>())
            lines.Add($"pillar {pillar.name}: {pillar.GetComponentsInChildren<CaptureCube>().Length} cubes");
        return string.Join('\n', lines);
    }
}
