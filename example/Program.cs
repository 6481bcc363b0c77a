/*
 * Runs the game from standard input as a text harness. Load registers the prefabs and scene test2
 * and runs one frame. Each input line then goes through Command, which changes mouse input or
 * sends a message and advances frames. After every command, Screen prints the HUD, cursor, mode,
 * pirates, non-land locations and weather as text. Input state reaches the game through the shared
 * static Input class, so a button set here is seen by the next frame's Update.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Assets.Script;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Does the engine's part: loads scene test2, then reads one command a line from standard input,
/// runs frames and prints what the screen shows after each command. Log lines go to standard error.
/// </summary>
public static class Program
{
    public const float FrameTime = 0.02f;

    public static void Main()
    {
        Load();
        Console.WriteLine(Screen());
        string line;
        // The loop ends when standard input closes. Each command is echoed after it has run, just
        // before the screen it produced.
        while ((line = Console.ReadLine()) != null)
        {
            Command(line);
            Console.WriteLine("> " + line);
            Console.WriteLine(Screen());
        }
    }

    /// <summary>Registers the prefabs and scene test2, loads it and runs its first frame.</summary>
    public static void Load()
    {
        Scene.Register();
        // Register must come first, because LoadScene needs the test2 builder it adds.
        SceneManager.LoadScene("test2");
        Engine.Frame(FrameTime);
    }

    /// <summary>
    /// mouse X Z (over world X, Z) | down | up (left button) | right (right button up) |
    /// send OBJECT METHOD [NUMBER] | wait SECONDS; each but wait runs one frame.
    /// </summary>
    public static void Command(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case "mouse":
                Input.mousePosition = new Vector3(Number(words[1]), Number(words[2]), 0);
                break;
            case "down":
                Input.Press(0);
                break;
            case "up":
                Input.Release(0);
                break;
            case "right":
                // This is only a release, and the button's up flag lasts for the one frame this
                // command runs.
                Input.Release(1);
                break;
            case "send":
                var target = GameObject.Find(words[1]);
                if (target == null)
                {
                    Console.Error.WriteLine("no active object " + words[1]);
                    return;
                }
                // A fourth word is parsed as an int and passed boxed; without it, null makes
                // SendMessage look for a method with no parameters.
                target.SendMessage(words[2], words.Length > 3 ? int.Parse(words[3]) : null);
                break;
            case "wait":
                // Frames are counted by rounding seconds over FrameTime: wait 1 runs 50 frames and
                // wait 0.005 runs none.
                for (var i = 0; i < Math.Round(Number(words[1]) / FrameTime); i++)
                {
                    Engine.Frame(FrameTime);
                }
                return;
            // A blank line gives no words, so nothing runs and no frame passes.
            case null:
                return;
            default:
                Console.Error.WriteLine("unknown command " + words[0]);
                return;
        }
        Engine.Frame(FrameTime);
    }

    /// <summary>
    /// Invariant culture means 1.5 parses with a dot whatever the system's locale.
    /// </summary>
    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>
    /// Rounds to the nearest whole cell with halves going up: x 2.49 gives 2 and 2.5 gives 3.
    /// </summary>
    static string Cell(Vector3 p) => $"{Mathf.FloorToInt(p.x + 0.5f)},{Mathf.FloorToInt(p.z + 0.5f)}";

    /// <summary>
    /// Empty for a missing, destroyed or inactive object. Otherwise it is a space, the name, and
    /// directly after it the text of the first Text found on the object or its children.
    /// </summary>
    static string Shown(GameObject g) => g != null && g.activeSelf ? " " + g.name + g.GetComponentInChildren<Text>()?.text : "";

    /// <summary>What the screen shows, as text.</summary>
    public static string Screen()
    {
        var main = GameObject.Find("Main")?.GetComponent<Main>();
        // Main is found by its name among active objects, so when it is absent only this marker
        // prints.
        if (main == null)
        {
            return "(no scene)";
        }
        var weather = main.GetComponent<Weather>();
        var text = new StringBuilder();
        text.AppendLine($"HUD fish{Label("FishLabel")} orange{Label("OrangeLabel")} wood{Label("WoodLabel")} | cursor {Cursor.current?.name} | mode {main.OperationMode}");
        foreach (Pirate p in UnityEngine.Object.FindObjectsOfType(typeof(Pirate)))
        {
            // This path matches the bones that Scene.PirateObject builds.
            var head = p.transform.Find("bone_000/bone_001/head").GetComponent<SpriteRenderer>().sprite;
            text.AppendLine($"pirate {p.name} at {Cell(p.transform.position)} hp {p.Hp:F0}{(p.Die ? " DEAD" : "")} head {head?.name ?? "-"} bars {p.hpBar.parent.rotation}{Shown(p.WoodAnim)}{Shown(p.OrangeAnim)}{Shown(p.FishAnim)}");
        }
        foreach (Location l in UnityEngine.Object.FindObjectsOfType(typeof(Location)))
        {
            // The island cells, all named Land, are left out.
            if (l.name == "Land")
            {
                continue;
            }
            // The last active stage object counts as the current stage.
            var stage = l.StageObject.LastOrDefault(s => s.activeSelf);
            text.AppendLine($"{(l.gameObject == main.BuildingBuilding ? "preview" : "building")} {l.name} at {Cell(l.transform.position)} {l.State}{(l.BuildingEffect != null ? " planned" : "")}{(stage != null ? " stage " + stage.name : "")} uses {l.InteractCount}");
        }
        text.Append(Shown(GameObject.Find("NeedWood(Clone)")) + Shown(GameObject.Find("EndScreen")) + Shown(weather.thunder));
        text.Append($" light {weather.light.intensity:F2} rain {(weather.Rain.activeSelf ? "on" : "off")} | gizmo lines {Gizmos.Lines.Count}");
        return text.ToString();
    }

    static string Label(string name) => GameObject.Find(name).GetComponent<Text>().text;
}
