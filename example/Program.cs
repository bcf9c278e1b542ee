// The host's part: what Unity does for the scripts. It builds the scene, runs about 60 frames a
// second, and between frames runs the commands typed (or piped) on stdin:
//   click <path> [method] [arg]   SendMessage(method[, arg]) to that object, as a button does;
//                                 without a method, the object's Button is pressed
//   type <path> <text>            sets the text of that object's InputField
//   joystick <x> <y>              moves the in-game joystick (-1..1 each)
//   boost down|up                 presses or releases the boost button
//   wait <seconds>                lets the frames run before the next command
//   show [path]                   prints the active objects (under path) and what they display
//   quit                          ends, as does the end of the input
// A path is an object's name or an "a/b" path; quote it when it holds spaces: "Main Camera".
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// The joystick's path under the canvas. Find only finds it while it is active; otherwise the
    /// joystick and boost commands fail, and Run prints the error.
    /// </summary>
    private const string JOYSTICK = "Canvas/InGameUI(Clone)/Joystick";

    public static void Main(string[] args)
    {
        // The scene is built on this thread before any input is read, so the first command already
        // finds the objects.
        SceneBuilder.Build();
        // Input is read on its own thread so that a blocking ReadLine never stalls the frames.
        // CompleteAdding at the end of input lets the loop below notice that no more lines will
        // come.
        var lines = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        });
        // As a background thread, a reader still blocked in ReadLine does not keep the process
        // alive once Main returns.
        reader.IsBackground = true;
        reader.Start();

        var clock = Stopwatch.StartNew();
        // The time in clock seconds before which no further command runs; starting at 0 lets
        // commands run from the first frame.
        double waitUntil = 0;
        while (true)
        {
            double frameStart = clock.Elapsed.TotalMilliseconds;
            EngineLoop.RunFrame();
            string line;
            // Every queued command whose time has come runs before the next frame. For example, a
            // "wait 2" taken at 1.0 s sets waitUntil to 3.0; the lines after it stay queued while
            // about 120 frames run.
            while (clock.Elapsed.TotalSeconds >= waitUntil && lines.TryTake(out line))
            {
                double wait;
                // Turns each backend call into one HTTP GET: a fixed path with escaped query
                // values, appended to the API server address from GameConfig. Get sends the
                // request, and its response handler checks for a missing response, then a non-200
                // status, then a JSON parse exception, then a null result, and reports the first
                // of these it meets. Only when all of these checks pass is the typed object handed
                // on. Each callback call therefore has exactly one of its two arguments set.
                if (!Run(line, out wait))
                {
                    return;
                }
                // Any command other than wait gives 0, so the next queued line runs in this same
                // frame.
                waitUntil = clock.Elapsed.TotalSeconds + wait;
            }
            // The loop ends only once input is exhausted and the last wait has passed, so a
            // trailing wait still lets its frames run.
            if (lines.IsCompleted && clock.Elapsed.TotalSeconds >= waitUntil)
            {
                return;
            }
            // Sleeps for what is left of a 1000/60 ≈ 16.67 ms frame. A frame that took 5 ms gives
            // (int)11.67 = 11 ms; a frame over budget gives 0 or less, and there is no sleep.
            int rest = (int)(1000.0 / 60 - (clock.Elapsed.TotalMilliseconds - frameStart));
            if (rest > 0)
            {
                Thread.Sleep(rest);
            }
        }
    }

    /// <summary>
    /// Runs one command line; false for quit. wait is the time to let pass before the next one.
    /// </summary>
    public static bool Run(string line, out double wait)
    {
        wait = 0;
        List<string> words = Split(line);
        // A blank or all-space line is skipped with no wait.
        if (words.Count == 0)
        {
            return true;
        }
        // A missing argument (index out of range), a bad number (FormatException) or an object
        // that is not found (ArgumentException from Find) is printed together with its line, and
        // the loop goes on.
        try
        {
            switch (words[0])
            {
                case "quit":
                    return false;
                case "wait":
                    wait = double.Parse(words[1], CultureInfo.InvariantCulture);
                    break;
                case "click":
                    Click(Find(words[1]), words.Count > 2 ? words[2] : null, words.Count > 3 ? words[3] : null);
                    break;
                case "type":
                    // The text is every word after the path, joined with single spaces, so runs of
                    // unquoted spaces collapse to one; with no text, the field is emptied.
                    Find(words[1]).GetComponent<InputField>().text = words.Count > 2 ? string.Join(" ", words.GetRange(2, words.Count - 2)) : "";
                    break;
                case "joystick":
                    Vector2 direction = new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
                    Find(JOYSTICK).SendMessage("OnJoystickMove", direction);
                    break;
                case "boost":
                    // Any word other than "down" counts as a release.
                    Find(JOYSTICK).SendMessage(words[1] == "down" ? "OnBoostDown" : "OnBoostUp");
                    break;
                case "show":
                    Console.Write(Show(words.Count > 1 ? words[1] : null));
                    break;
                default:
                    Console.WriteLine("unknown command: " + words[0]);
                    break;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(line + ": " + e.Message);
        }
        return true;
    }

    /// <summary>
    /// Without a method, the Button's onClick listeners run directly. With an argument, the
    /// argument is always sent as a string.
    /// </summary>
    private static void Click(GameObject target, string method, string arg)
    {
        if (method == null)
        {
            target.GetComponent<Button>().onClick.Invoke();
        }
        else if (arg == null)
        {
            target.SendMessage(method);
        }
        else
        {
            target.SendMessage(method, arg);
        }
    }

    private static GameObject Find(string path)
    {
        // GameObject.Find only returns active objects, so an inactive object or one under an
        // inactive parent counts as missing.
        GameObject found = GameObject.Find(path);
        if (found == null)
        {
            throw new ArgumentException("no active object " + path);
        }
        return found;
    }

    /// <summary>
    /// Each active object with its position and what it displays, indented by depth. Leaves of
    /// one name that follow each other are counted on one line, with the box they stand in.
    /// </summary>
    public static string Show(string path)
    {
        var text = new StringBuilder();
        if (path != null)
        {
            // A path starts at the found object itself, which is always active because Find was
            // used.
            Show(Find(path), 0, text);
        }
        else
        {
            // The list overload drops inactive roots, so the inactive Prefabs holder and all of
            // its templates are left out.
            Show(new List<GameObject>(EngineLoop.GetRootObjects()), 0, text);
        }
        return text.ToString();
    }

    private static void Show(GameObject obj, int depth, StringBuilder text)
    {
        // The world x and y are printed with at most two decimals: 3.14159 shows as "3.14", and
        // 2.0 shows as "2".
        Vector3 p = obj.transform.position;
        text.Append(' ', depth * 2).Append(obj.name)
            .Append(string.Format(CultureInfo.InvariantCulture, " ({0:0.##}, {1:0.##})", p.x, p.y))
            .Append(Displays(obj)).Append('\n');
        var children = new List<GameObject>();
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            children.Add(obj.transform.GetChild(i).gameObject);
        }
        Show(children, depth + 1, text);
    }

    private static void Show(List<GameObject> objects, int depth, StringBuilder text)
    {
        // An inactive object is dropped along with its whole subtree.
        objects = objects.FindAll(obj => obj.activeSelf);
        for (int i = 0; i < objects.Count; i++)
        {
            // Counts the run of consecutive leaves that share the name of objects[i]. The run
            // stops at a different name or at an object with children, and if objects[i] has
            // children, same stays 1.
            int same = 1;
            while (i + same < objects.Count && objects[i + same].name == objects[i].name
                && objects[i].transform.childCount == 0 && objects[i + same].transform.childCount == 0)
            {
                same++;
            }
            // Only runs of three or more are folded. For example, five leaf "Orb" objects print as
            // one "Orb x5 within (minX, minY)..(maxX, maxY)" line, while a pair prints as two
            // lines.
            if (same > 2)
            {
                List<Vector3> at = objects.GetRange(i, same).ConvertAll(obj => obj.transform.position);
                text.Append(' ', depth * 2).Append(objects[i].name).Append(" x").Append(same)
                    .Append(string.Format(CultureInfo.InvariantCulture, " within ({0:0.##}, {1:0.##})..({2:0.##}, {3:0.##})",
                        at.Min(p => p.x), at.Min(p => p.y), at.Max(p => p.x), at.Max(p => p.y))).Append('\n');
                // Moves i to the last object of the run; the loop's i++ then moves past it.
                i += same - 1;
                continue;
            }
            Show(objects[i], depth, text);
        }
    }

    private static string Displays(GameObject obj)
    {
        var text = new StringBuilder();
        // Each component that displays something adds one fragment, in component order; any other
        // component adds nothing.
        foreach (Component component in obj.GetComponents<Component>())
        {
            if (component is Text)
            {
                Text label = (Text)component;
                // The color is printed only when it is not exactly white.
                text.Append(" text=\"").Append(label.text).Append('"').Append(label.color != Color.white ? " color=" + label.color : "");
            }
            else if (component is InputField)
            {
                text.Append(" input=\"").Append(((InputField)component).text).Append('"');
            }
            else if (component is TextMesh)
            {
                text.Append(" text=\"").Append(((TextMesh)component).text).Append('"');
            }
            else if (component is TextMeshPro)
            {
                text.Append(" text=\"").Append(((TextMeshPro)component).text).Append('"');
            }
            else if (component is Image && ((Image)component).sprite != null)
            {
                text.Append(" sprite=").Append(((Image)component).sprite.name);
            }
            else if (component is SpriteRenderer)
            {
                SpriteRenderer renderer = (SpriteRenderer)component;
                text.Append(renderer.sprite != null ? " sprite=" + renderer.sprite.name : "").Append(" color=").Append(renderer.color);
                var block = new MaterialPropertyBlock();
                renderer.GetPropertyBlock(block);
                // The outline part appears only when the property block's _Outline is exactly 1.
                if (block.GetFloat("_Outline") == 1f)
                {
                    text.Append(" outline=").Append(block.GetFloat("_OutlineSize")).Append(' ').Append(block.GetColor("_OutlineColor"));
                }
            }
            else if (component is AudioSource)
            {
                AudioSource source = (AudioSource)component;
                text.Append(" audio=").Append(source.clip != null ? source.clip.name : "none").Append(source.isPlaying ? " playing" : " stopped");
            }
            else if (component is WebViewObject)
            {
                WebViewObject web = (WebViewObject)component;
                text.Append(string.Format(" url={0} margins={1},{2},{3},{4}", web.url, web.left, web.top, web.right, web.bottom));
            }
        }
        return text.ToString();
    }

    /// <summary>
    /// Splits on spaces outside double quotes. Quote marks toggle quoting and are dropped. For
    /// example, click "Main Camera" Foo gives [click, Main Camera, Foo].
    /// </summary>
    private static List<string> Split(string line)
    {
        var words = new List<string>();
        var word = new StringBuilder();
        bool quoted = false;
        // The appended space flushes the last word. An unclosed quote keeps the rest of the line
        // as one word, and an empty "" adds no word because nothing was collected.
        foreach (char c in line.Trim() + " ")
        {
            if (c == '"')
            {
                quoted = !quoted;
            }
            else if (c == ' ' && !quoted)
            {
                if (word.Length > 0)
                {
                    words.Add(word.ToString());
                    word.Clear();
                }
            }
            else
            {
                word.Append(c);
            }
        }
        return words;
    }
}
