// The start: does the host program's part. It sets up the world the game would have, loads the plug-ins
// as BepInEx would, then runs 50 frames a second while it takes one command a frame from standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using CyvoLio.ExtendedCore;
using Game;
using Player;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public static class Launcher
{
    const float FrameTime = .02f;
    static CyvoLio.Halloween.Plugin plugin;

    public static void Main()
    {
        Load();
        var commands = new BlockingCollection<string>();
        new Thread(() => { string line; while ((line = Console.ReadLine()) != null) commands.Add(line); commands.CompleteAdding(); }) { IsBackground = true }.Start();
        var clock = Stopwatch.StartNew();
        for (long frame = 1; !commands.IsCompleted; frame++)
        {
            if (commands.TryTake(out var line))
            {
                var output = Run(line); if (output.Length > 0) Console.WriteLine(output);
                if (line.Trim() == "quit") return;
            }
            // Each frame is handed the same FrameTime, however long the command or frame really
            // took, unlike Unity, whose frame time follows the real clock. The sleep below only
            // holds the wall clock near frame × 20 ms: at frame 100 the target is 2000 ms, so 1990
            // ms elapsed sleeps 10. A loop that falls behind gets no sleep, and no frames are
            // skipped.
            PlayerLoop.Frame(FrameTime);
            var wait = frame * 1000 * FrameTime - clock.ElapsedMilliseconds; if (wait > 0) Thread.Sleep((int)wait);
        }
        NetworkManager.Singleton.Shutdown();
    }

    /// <summary>Starts from an empty scene, so the tests can load again as a restart.</summary>
    public static void Load()
    {
        PlayerLoop.Reset();
        // In Unity, Screen.width and Screen.height are read-only and report the window, and the
        // Input System sets Keyboard.current itself when a keyboard device is added. Here both are
        // set by hand to a fixed 1920 by 1080 screen and one new keyboard.
        Screen.width = 1920; Screen.height = 1080; Keyboard.current = new Keyboard();
        var camera = new GameObject("Main Camera").AddComponent<Camera>(); camera.transform.position = new Vector3(0, 15, -25);
        camera.transform.rotation = Quaternion.LookRotation(-camera.transform.position, Vector3.up);
        new GameObject("GameManager").AddComponent<GameManager>().state = GameManager.GameState.IN_MENU;
        new GameObject("NetworkManager").AddComponent<NetworkManager>();
        // BepInEx puts every plug-in on one manager object, a soft dependency before its dependant.
        var manager = new GameObject("BepInEx_Manager");
        // BepInEx's chainloader orders plug-ins by their BepInDependency attributes, but here the
        // order is fixed by these lines. It matters: AddComponent runs each Awake at once, and
        // WorkshopPlugin.Awake calls RegisterModule and CoreCards.Register through
        // CorePlugin.Instance, which only CorePlugin.Awake sets.
        manager.AddComponent<CorePlugin>();
        manager.AddComponent<SlipSkid.RaceWorkshop.WorkshopPlugin>();
        plugin = manager.AddComponent<CyvoLio.Halloween.Plugin>();
    }

    public static void Frames(int count) { for (int i = 0; i < count; i++) PlayerLoop.Frame(FrameTime); }

    public static string Run(string line)
    {
        var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (a.FirstOrDefault())
            {
                case null: return "";
                case "key" when a.Length == 2 && a[1] == "f8": Keyboard.current.f8Key.Press(); return "";
                case "click": return Click(line.Substring(line.IndexOf("click") + 5).Trim());
                case "state" when a.Length == 2: GameManager.instance.state = a[1] == "race" ? GameManager.GameState.RACING : GameManager.GameState.IN_MENU; return "";
                case "host" when a.Length == 2: NetworkManager.Singleton.Port = int.Parse(a[1]); return NetworkManager.Singleton.StartHost() ? "hosting on port " + a[1] : "";
                case "join" when a.Length == 2: NetworkManager.Singleton.Port = int.Parse(a[1]); return NetworkManager.Singleton.StartClient() ? "joined as client " + NetworkManager.Singleton.LocalClientId : "";
                case "player" when a.Length >= 2: AddPlayer(int.Parse(a[1])).IsOwner = a.Length > 2 && a[2] == "local"; return "";
                case "drive" when a.Length >= 4: return Drive(Find(a[1]).controller, Number(a[2]), Number(a[3]), a.Length > 4 ? Number(a[4]) : 10);
                case "die" when a.Length == 2: Find(a[1]).lives.Value--; Find(a[1]).isDead.Value = true; return "";
                case "respawn" when a.Length == 2: Find(a[1]).isDead.Value = false; return "";
                case "place" when a.Length >= 4: return Place(a);
                case "cards": return string.Join("\n", CoreCards.Cards.Select(c => c.Name + " (" + c.ModuleId + ") artwork " + (c.Artwork ? c.Artwork.width + "x" + c.Artwork.height : "none")));
                case "show": return Show(line.Substring(line.IndexOf("show") + 4).Trim());
                case "quit": UnityEngine.Object.Destroy(plugin); Frames(1); return Show("");
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is InvalidOperationException) { return "error: " + e.Message; }
        return "unknown command: " + line;
    }

    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    static PlayerInfo Find(string n) => GameManager.Players.First(p => p && p.playerIndex.Value == int.Parse(n));

    /// <summary>A player with a car: the physics sphere with its Rigidbody, the car body as its child.</summary>
    static PlayerInfo AddPlayer(int n)
    {
        var player = GameManager.Players.FirstOrDefault(p => p && p.playerIndex.Value == n);
        if (player) return player;
        var controller = new GameObject("Car " + n).AddComponent<SphereCarController>(); controller.gameObject.AddComponent<Rigidbody>();
        controller.transform.position = new Vector3(n * 4, controller.SphereRadius, 0);
        controller.car = new GameObject("Car body " + n).transform; controller.car.SetParent(controller.transform, false);
        player = new GameObject("Player " + n).AddComponent<PlayerInfo>(); player.playerIndex.Value = n;
        player.controller = controller; controller.player = player; GameManager.Players.Add(player);
        return player;
    }

    /// <summary>Turns the car toward X Z and sets it going at SPEED; it keeps going past the point.</summary>
    static string Drive(SphereCarController car, float x, float z, float speed)
    {
        var heading = new Vector3(x, car.transform.position.y, z) - car.transform.position;
        if (heading.sqrMagnitude > 0) car.transform.rotation = Quaternion.LookRotation(heading, Vector3.up);
        car.GetComponent<Rigidbody>().velocity = car.transform.forward * speed; return "";
    }

    /// <summary>place CARD X Z [OWNER]: the card's name may hold spaces, so the numbers are read from the end.</summary>
    static string Place(string[] a)
    {
        int numbers = a.Length > 4 && int.TryParse(a[^1], out _) && float.TryParse(a[^3], NumberStyles.Float, CultureInfo.InvariantCulture, out _) ? 3 : 2;
        string name = string.Join(" ", a.Skip(1).Take(a.Length - 1 - numbers));
        var card = CoreCards.Cards.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        if (card == null) return "no card " + name;
        var placed = CoreCards.Place(card, new Vector3(Number(a[a.Length - numbers]), 0, Number(a[a.Length - numbers + 1])), numbers == 3 ? int.Parse(a[^1]) : 0);
        return "placed " + card.Name + " " + placed.Obstacle.NetworkObjectId;
    }

    static string Click(string text)
    {
        var button = UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.GetComponentInChildren<TMP_Text>()?.text.StartsWith(text) == true);
        if (!button) return "no button " + text;
        if (!button.interactable) return "not interactable: " + text;
        button.onClick.Invoke(); return "";
    }

    /// <summary>The active scene as an indented tree; a filter keeps the lines that contain it.</summary>
    static string Show(string filter)
    {
        var lines = new List<string>();
        foreach (var root in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => !t.parent)) Describe(root, 0, lines);
        return string.Join("\n", lines.Where(l => l.Contains(filter)));
    }

    static void Describe(Transform t, int depth, List<string> lines)
    {
        if (!t.gameObject.activeSelf) return;
        var s = new StringBuilder(new string(' ', depth * 2) + t.name + " " + (t is RectTransform r ? r.anchoredPosition.ToString() : t.position.ToString()));
        foreach (var c in t.GetComponents<Component>())
            switch (c)
            {
                case Renderer x: s.Append(!x.enabled || x.forceRenderingOff ? " hidden" : " " + (x.sharedMaterial ? x.sharedMaterial.color.ToString() : "no material")); break;
                case TMP_Text x: s.Append(" \"" + x.text.Replace("\n", "\\n") + "\""); break;
                case Button x: s.Append(x.interactable ? " [button]" : " [button, not interactable]"); break;
                case RawImage x: s.Append(" picture " + (x.texture ? x.texture.name : "none") + " " + x.rectTransform.sizeDelta + " " + x.color); break;
                case Canvas x: s.Append(" canvas " + x.sortingOrder); break;
                case AudioSource x when x.isPlaying: s.Append(string.Format(CultureInfo.InvariantCulture, " playing \"{0}\" {1}s {2}Hz {3} samples volume {4}{5}", x.clip.name, x.clip.length, x.clip.frequency, x.clip.samples, x.volume, x.loop ? " loop" : "")); break;
                case CyvoLio.Halloween.Candy: s.Append(" candy"); break;
                case Rigidbody x: s.Append(" speed " + x.velocity.magnitude.ToString("0.00", CultureInfo.InvariantCulture)); break;
            }
        lines.Add(s.ToString());
        foreach (Transform child in t) Describe(child, depth + 1, lines);
    }
}
