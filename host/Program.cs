using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The start: builds the first scene (LobbyScene, or the one named on the command line), then reads
/// one command a line and runs the frames. "help" lists the commands.
/// </summary>
public static class Program
{
    private const string Help = @"commands:
  key <Key>                 press a key for one frame (R, E, F, Tab, C, Q, W, A, S, D, arrows, Escape...)
  click <Button>            click the active button of that name
  tile <row> <col>          click that map tile through the main frame image
  mouse <0|1>               press a mouse button for one frame (1 rotates the celestial tiles)
  scroll <amount>           scroll the wheel (+ zooms in, - zooms out)
  drag <y>                  drag the zoom indicator to that height (0, -43, -104 are the three steps)
  hover <name> [off]        move the pointer onto (or off) an object
  slider <name> <value>     set a slider
  dropdown <name> <index>   pick a dropdown item
  type <name> <text>        type into an input field
  wait <seconds>            let the game run
  load <scene>              load a scene
  dump [name]               show the scene (or one object) with positions and active state
  quit";

    public static int Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        SceneBuilders.RegisterAll();
        Engine.LoadNow(args.Length > 0 ? args[0] : "LobbyScene");
        Engine.RunFrames(2);
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            try { Run(line); }
            catch (Exception e) { Console.WriteLine("! " + e.Message); }
        }
        // Quitting destroys every object, as the player does (a lobby is left on the way out).
        Engine.Reset();
        System.Threading.Thread.Sleep(500);
        return 0;
    }

    public static void Run(string line)
    {
        string[] p = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        string arg = p.Length > 1 ? p[1] : "";
        string rest = line.Substring(p[0].Length).Trim();
        switch (p[0].ToLowerInvariant())
        {
            case "help": Console.WriteLine(Help); return;
            case "key": Input.PressKey(ParseKey(arg)); break;
            case "click": Click(arg); break;
            case "tile": ClickTile(int.Parse(arg), int.Parse(p[2])); break;
            case "mouse": Input.PressMouse(int.Parse(arg)); break;
            case "scroll": Input.Scroll(Float(arg)); break;
            case "drag": DragZoom(Float(arg)); break;
            case "hover": Hover(arg, p.Length > 2 && p[2] == "off"); break;
            case "load": Engine.LoadNow(arg); break;
            case "slider": Find<Slider>(arg).value = Float(p[2]); break;
            case "dropdown": Find<TMP_Dropdown>(arg).value = int.Parse(p[2]); break;
            case "type": Type(arg, p.Length > 2 ? p[2] : ""); break;
            case "wait": Engine.RunSeconds(Float(arg)); return;
            case "dump": Console.Write(Dump(rest)); return;
            case "quit": Application.Quit(); return;
            default: Console.WriteLine("! unknown command; type help"); return;
        }
        string scene = Engine.ActiveScene;
        Engine.RunFrames(1);
        // A new scene gets its first frame too, so it is ready for the next command.
        if (Engine.ActiveScene != scene) Engine.RunFrames(1);
    }

    private static float Float(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    private static KeyCode ParseKey(string name)
    {
        switch (name.ToLowerInvariant())
        {
            case "up": return KeyCode.UpArrow;
            case "down": return KeyCode.DownArrow;
            case "left": return KeyCode.LeftArrow;
            case "right": return KeyCode.RightArrow;
            case "esc": return KeyCode.Escape;
            default: return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
        }
    }

    public static T Find<T>(string name) where T : Component =>
        UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault(c => c.gameObject.name == name)
        ?? throw new ArgumentException($"no active {typeof(T).Name} named {name}");

    /// <summary>A click on a button: only an active, interactable one reacts.</summary>
    public static void Click(string name) => Find<Button>(name).OnPointerClick(new PointerEventData(null));

    /// <summary>
    /// Clicks the map tile at (row, col): from its world position through the map camera into the
    /// render texture, the raw image and the screen, the way a pointer over the tile would.
    /// </summary>
    public static void ClickTile(int row, int col)
    {
        var frame = UnityEngine.Object.FindAnyObjectByType<MainFrameRawImage>();
        var rect = (RectTransform)frame.transform;
        Vector3 pixel = frame.mapCamera.WorldToScreenPoint(new Vector3(col * Map.instance.tileSize, -row * Map.instance.tileSize, 0f));
        var texture = frame.mapCamera.targetTexture;
        float w = texture != null ? texture.width : frame.mapCamera.pixelWidth;
        float h = texture != null ? texture.height : frame.mapCamera.pixelHeight;
        Vector2 local = new Vector2((pixel.x / w - 0.5f) * rect.rect.width, (pixel.y / h - 0.5f) * rect.rect.height);
        Vector3 screen = rect.TransformPoint(local);
        Input.PressMouse(0);
        frame.OnPointerClick(new PointerEventData(null) { position = screen });
    }

    /// <summary>Drags the shown zoom indicator so its parent-local height becomes y.</summary>
    public static void DragZoom(float y)
    {
        var drag = UnityEngine.Object.FindObjectsByType<ZoomIndicatorDrag>(FindObjectsSortMode.None).First();
        var cam = Camera.main;
        Vector3 world = drag.transform.parent.TransformPoint(new Vector3(0f, y, 0f));
        Input.mousePosition = cam.WorldToScreenPoint(world);
        drag.gameObject.SendMessage("OnMouseDown");
        drag.gameObject.SendMessage("OnMouseDrag");
        drag.gameObject.SendMessage("OnMouseUp");
    }

    public static void Hover(string name, bool off)
    {
        var go = UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).First(t => t.gameObject.name == name).gameObject;
        foreach (var h in go.GetComponents<IPointerEnterHandler>()) if (!off) h.OnPointerEnter(new PointerEventData(null));
        foreach (var h in go.GetComponents<IPointerExitHandler>()) if (off) h.OnPointerExit(new PointerEventData(null));
        go.SendMessage(off ? "OnMouseExit" : "OnMouseEnter");
    }

    public static void Type(string name, string text)
    {
        var field = Find<InputField>(name);
        field.text = text;
        field.onEndEdit.Invoke(text);
    }

    public static string Dump(string name)
    {
        var sb = new StringBuilder();
        var roots = UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None)
            .Where(t => string.IsNullOrEmpty(name) ? t.parent == null : t.gameObject.name == name);
        foreach (var t in roots) DumpTree(t, 0, sb);
        return sb.ToString();
    }

    private static void DumpTree(Transform t, int depth, StringBuilder sb)
    {
        var go = t.gameObject;
        string text = go.GetComponent<TMP_Text>()?.text;
        sb.Append(' ', depth * 2).Append(go.name).Append(' ').Append(t.position)
          .Append(go.activeSelf ? "" : " (inactive)")
          .Append(string.IsNullOrEmpty(text) ? "" : $" \"{text}\"").AppendLine();
        foreach (Transform child in t) DumpTree(child, depth + 1, sb);
    }
}
