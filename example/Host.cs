using System;
using System.Globalization;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The host: plays the engine's part for the scripts. It builds the scene, runs frames, delivers the
/// commands read from standard input as input, and prints what is shown. Arguments go to the game
/// (--port N, -nographics for a dedicated server); --connect-screen starts without test mode.
/// </summary>
public static class Host
{
    public static void Main(string[] args)
    {
        // The web services are reached through the CORS proxy prefix: the services stand-in on this machine.
        var cors = Environment.GetEnvironmentVariable("CORS_URL");
        ConstantVars.CORS_URL = string.IsNullOrEmpty(cors) ? "http://127.0.0.1:5055/" : cors;
        WorldScene.Build(editorHost: !args.Contains("--connect-screen"), dungeon: args.Contains("--dungeon"));
        Engine.Settle();
        Status();
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            try { Run(line); }
            catch (Exception e) { Console.WriteLine("error: " + e.Message); }
        }
    }

    /// <summary>Carries out one command, then runs frames until the web requests it started are answered.</summary>
    public static void Run(string line)
    {
        var cmd = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (cmd.Length == 0) return;
        var arg = cmd.Length > 1 ? cmd[1] : "";
        var words = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (cmd[0])
        {
            case "press": Press(arg); break;
            case "toggle": Find(words[0]).GetComponent<Toggle>().isOn = words[1] == "on"; break;
            case "type": Find(words[0]).GetComponent<TMP_InputField>().text = arg.Length > words[0].Length ? arg.Substring(words[0].Length + 1) : ""; break;
            case "choose": Find(words[0]).GetComponent<TMP_Dropdown>().value = int.Parse(words[1]); break;
            case "key": Input.PressKey(Enum.Parse<KeyCode>(arg.ToUpper())); Engine.Frame(); break;
            case "move": Move(words); break;
            case "click": Move(words); Input.PressMouseButton(0); Engine.Frame(); break;
            case "overui": EventSystem.current.pointerOverGameObject = arg == "on"; break;
            case "frames": for (int i = int.Parse(arg); i > 0; i--) Engine.Frame(); break;
            case "wait": break;
            case "show": Show(Find(arg)); break;
            case "list": foreach (var g in Engine.SceneObjects().Where(g => g.name.Replace("(Clone)", "") == arg)) Show(g); break;
            case "tile": Console.WriteLine(MouseEditor.getInstance.tilemap.GetTile(new Vector3Int(int.Parse(words[0]), int.Parse(words[1]), 0))?.name ?? "none"); break;
            case "labels": Engine.Frame(); GUI.labels.ForEach(Console.WriteLine); break;
            case "status": Status(); break;
            default: Console.WriteLine("unknown command: " + cmd[0]); return;
        }
        Engine.Settle();
    }

    /// <summary>Presses the active button at that path, or the item of the editing panel of that name.</summary>
    static void Press(string name)
    {
        var item = Engine.SceneObjects().Select(g => g.GetComponent<EditItemObject>()).FirstOrDefault(i => i && i._name == name && i.gameObject.activeInHierarchy);
        var button = item ? item.GetComponentInChildren<Button>() : Find(name).GetComponent<Button>();
        if (!button || !button.gameObject.activeInHierarchy || !button.enabled) throw new InvalidOperationException(name + " can't be pressed now");
        EventSystem.current.currentSelectedGameObject = button.gameObject;
        button.onClick.Invoke();
    }

    static void Status()
    {
        var props = PipelineRequester.getInstance.objectPools.Sum(p => p.transform.childCount);
        Console.WriteLine("scene " + SceneManager.GetActiveScene().name + ": server " + (NetworkServer.active ? "on" : "off")
            + ", client " + (NetworkClient.isConnected ? "connected" : "not connected")
            + (NetworkClient.localPlayer ? ", player " + NetworkClient.localPlayer.GetComponent<Player>().displayName : "")
            + ", forest " + (PipelineRequester.getInstance.currentBiome != null ? props + " props" : "not generated"));
    }

    static void Move(string[] xy)
    {
        Input.mousePosition = new Vector3(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture), 0);
        Engine.Frame();
    }

    /// <summary>The object whose path (names joined by '/') ends with the given one; active ones first.</summary>
    public static GameObject Find(string path) =>
        Engine.SceneObjects().Where(g => ("/" + Path(g)).EndsWith("/" + path)).OrderBy(g => !g.activeInHierarchy).FirstOrDefault()
        ?? throw new ArgumentException("no object " + path);

    static string Path(GameObject g) => g.transform.parent ? Path(g.transform.parent.gameObject) + "/" + g.name : g.name;

    static void Show(GameObject g)
    {
        var text = g.GetComponent<Text>()?.text ?? g.GetComponent<TMP_Text>()?.text ?? g.GetComponent<TMP_InputField>()?.text;
        var sprite = g.GetComponent<SpriteRenderer>()?.sprite ?? g.GetComponent<Image>()?.sprite;
        Console.WriteLine(Path(g) + ": " + (g.activeInHierarchy ? "active" : "inactive") + " at " + g.transform.position
            + (text != null ? " text \"" + text.Replace("\n", "\\n") + "\"" : "")
            + (sprite ? " sprite " + (string.IsNullOrEmpty(sprite.name) ? "#" + sprite.GetHashCode() : sprite.name) + " " + sprite.texture.width + "x" + sprite.texture.height : "")
            + (g.GetComponent<EditItemObject>() is EditItemObject e && e ? " item " + e._name : "")
            + (g.GetComponent<Image>() is Image i && i ? " color " + i.color : "")
            + (g.GetComponent<Toggle>() is Toggle t && t ? " isOn " + t.isOn : "")
            + (g.GetComponent<TMP_Dropdown>() is TMP_Dropdown d && d ? " value " + d.value + " of " + string.Join("|", d.options.Select(o => o.text)) : "")
            + (g.GetComponent<SpriteRenderer>() is SpriteRenderer r && r ? " order " + r.sortingOrder : ""));
    }
}
