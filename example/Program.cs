// The host's part (what Unity's player would do: load the scene, run frames, pass on input), not part of the app.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using Assets.Jalvevan.UI.Animation;
using Endgame;
using Jalvevan;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// dotnet run --project example -- [configUrl]
    /// Runs frames (~60 a second) on the main thread; commands typed on standard input run on the
    /// reading thread between frames (both hold <see cref="gate"/>), so a file dialog that reads the
    /// next input line itself gets that line.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The one lock shared by the frame loop and the command thread; scene objects are only
        /// touched while it is held, so a command never lands in the middle of a frame.
        /// </summary>
        static readonly object gate = new object();
        /// <summary>
        /// Set only by the reading thread, when input ends or "quit" arrives; volatile so the main
        /// loop's next check sees it without taking the lock.
        /// </summary>
        static volatile bool quitting;
        /// <summary>
        /// Count of finished frames, bumped and read with Interlocked because the command thread
        /// polls it outside the lock.
        /// </summary>
        static long frames;

        public static int Main(string[] args)
        {
            // Only the first argument is used; without one, whatever was saved before stays as it
            // is.
            if (args.Length > 0)
            {
                // What the debug page stores; "version" keeps the app's version check from wiping it.
                PlayerPrefs.SetString("configUrl", args[0]);
                PlayerPrefs.SetString("version", AppVersion.VERSION);
                PlayerPrefs.Save();
            }

            // The scene is built before the input thread starts, so the first command already
            // finds every page and prefab.
            lock (gate)
            {
                Scene.Load();
            }
            // A background thread, so a ReadLine still blocked at exit does not keep the process
            // alive.
            new Thread(ReadCommands) { IsBackground = true, Name = "stdin" }.Start();

            Stopwatch clock = Stopwatch.StartNew();
            double last = 0;
            while (!quitting)
            {
                lock (gate)
                {
                    double now = clock.Elapsed.TotalSeconds;
                    // Frame time is clamped to 1–100 ms: a frame after a slow command (say 0.5 s
                    // spent holding the lock) is passed on as 0.1, so animations jump at most a
                    // tenth of a second per frame.
                    float deltaTime = (float)Math.Clamp(now - last, 0.001, 0.1);
                    last = now;
                    // A throwing frame is logged and the loop goes on, as the player keeps running
                    // after a script exception.
                    try
                    {
                        EngineHost.Frame(deltaTime);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("frame: " + e);
                    }
                    // Counted even when the frame threw, so a command waiting for frames cannot
                    // hang on a failing frame.
                    Interlocked.Increment(ref frames);
                }
                // Sleeping outside the lock gives the command thread its chance to take it; 16 ms
                // plus the frame's own work gives about 60 frames a second.
                Thread.Sleep(16);
            }

            lock (gate)
            {
                // Shutdown runs under the lock too, so it cannot overlap a command.
                EngineHost.Quit();
            }
            Console.Out.Flush();
            // Test threads the app started may still run; the player ends them with the process.
            Environment.Exit(0);
            return 0;
        }

        static void ReadCommands()
        {
            string line;
            // ReadLine returns null at the end of input, which ends the loop the same way "quit"
            // does.
            while ((line = Console.In.ReadLine()) != null)
            {
                line = line.Trim();
                // Blank lines and lines starting with "#" are skipped without an echo, so a
                // command file can carry comments.
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                // The echo puts each command in the output just before whatever it prints.
                Console.WriteLine("> " + line);
                // At most three words: command, name, and the remainder kept whole, so "type Field
                // hello world" gives rest "hello world".
                string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                string command = words[0];
                if (command == "quit")
                {
                    break;
                }
                // wait sleeps on this thread without the lock, so frames keep running; "wait 2"
                // lets about 120 frames pass.
                if (command == "wait")
                {
                    double seconds;
                    if (words.Length < 2 || !double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                    {
                        Console.WriteLine("error: usage: wait SECONDS");
                        continue;
                    }
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    continue;
                }

                long before;
                lock (gate)
                {
                    try
                    {
                        Execute(command, words);
                    }
                    catch (ArgumentException e)
                    {
                        Console.WriteLine("error: " + e.Message);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("error: " + e.GetType().Name + ": " + e.Message);
                    }
                    // Read before the lock is released, so no frame can be half done; the loop
                    // below then waits for two further frames to finish entirely after the
                    // command.
                    before = Interlocked.Read(ref frames);
                }
                // Let a whole frame run after each command (key presses, Start of new objects).
                while (Interlocked.Read(ref frames) < before + 2)
                {
                    Thread.Sleep(1);
                }
            }
            // Reached on "quit" or end of input; the main loop then quits the app and exits the
            // process.
            quitting = true;
        }

        /// <summary>
        /// Called with gate held; an ArgumentException thrown here is printed by the caller as
        /// "error: " plus its message, with no type name.
        /// </summary>
        internal static void Execute(string command, string[] words)
        {
            // name is null when there is no second word, and rest is "" when there is no third,
            // which Number reads as 0.
            string name = words.Length > 1 ? words[1] : null;
            string rest = words.Length > 2 ? words[2] : "";
            switch (command)
            {
                case "click":
                    // Only the pointer's x comes from the command; y is always 0.
                    EngineHost.Click(Find(name), new Vector2(Number(rest, "click NAME [x]"), 0));
                    break;
                case "hover":
                    EngineHost.Hover(Find(name), new Vector2(Number(rest, "hover NAME [x]"), 0));
                    break;
                case "leave":
                    EngineHost.Leave(Find(name));
                    break;
                case "row":
                {
                    string[] args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    ListView list = Get<ListView>(name);
                    // The row index is required: "row ResultsList" alone throws the usage message,
                    // while extra words after "icon" are ignored.
                    int row = (int)Number(args.Length > 0 ? args[0] : null, "row LIST I [icon]");
                    // Checked here so the error gives the row count, e.g. index 3 on a three-row
                    // list reports "has 3 rows".
                    if (row < 0 || row >= list.Items.Count)
                    {
                        throw new ArgumentException(name + " has " + list.Items.Count + " rows");
                    }
                    // The third word "icon" passes true as ClickRow's second argument; any other
                    // word passes false.
                    list.ClickRow(row, args.Length > 1 && args[1] == "icon");
                    break;
                }
                case "column":
                    // The cast truncates, so "column List 1.7" clicks column 1.
                    Get<ListView>(name).ClickColumn((int)Number(rest.Length > 0 ? rest : null, "column LIST I"));
                    break;
                case "type":
                    // The text is set directly; an empty rest clears the field.
                    Get<TMP_InputField>(name).text = rest;
                    break;
                case "slide":
                    Get<Slider>(name).value = Number(rest.Length > 0 ? rest : null, "slide NAME V");
                    break;
                case "key":
                    KeyCode key;
                    // Enum.TryParse here ignores case, so "key f12" works.
                    if (name == null || !Enum.TryParse(name, true, out key))
                    {
                        throw new ArgumentException("usage: key KEY (a KeyCode name, e.g. F12)");
                    }
                    EngineHost.PressKey(key);
                    break;
                case "pause":
                    // Pause and resume run back to back inside one command.
                    EngineHost.Pause(true);
                    EngineHost.Pause(false);
                    break;
                case "dump":
                    Dump();
                    break;
                // An unknown command prints the list of commands and does not throw.
                default:
                    Console.WriteLine("error: unknown command " + command
                        + " (click, row, column, type, slide, key, hover, leave, pause, wait, dump, quit)");
                    break;
            }
        }

        /// <summary>A number argument; "" is 0 (a pointer x: a character index on link texts), null is missing.</summary>
        static float Number(string text, string usage)
        {
            float value = 0;
            // "" skips the parse and returns 0, null throws, and text that does not parse with
            // invariant rules (a dot as decimal point) throws.
            if (text == null || (text.Length > 0 && !float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)))
            {
                throw new ArgumentException("usage: " + usage);
            }
            return value;
        }

        /// <summary>
        /// The active object with that name (or its "(Clone)"), newest first, one on the current
        /// page preferred.
        /// </summary>
        internal static GameObject Find(string name)
        {
            if (name == null)
            {
                throw new ArgumentException("missing NAME");
            }
            // page stays null when GetCurrentPage throws InvalidOperationException; then no match
            // is preferred and the fallback is returned.
            Transform page = null;
            try
            {
                page = NavigationManager.GetCurrentPage().transform;
            }
            catch (InvalidOperationException)
            {
            }
            GameObject found = null;
            List<GameObject> objects = EngineHost.ObjectsSnapshot();
            // Walks the snapshot from its last entry backwards.
            for (int i = objects.Count - 1; i >= 0; i--)
            {
                GameObject go = objects[i];
                if ((go.name == name || go.name == name + "(Clone)") && go.activeInHierarchy)
                {
                    // A match under the current page's root is returned at once; otherwise the
                    // first match met, the last one in the list, is kept as fallback.
                    if (page != null && go.transform.root == page.root)
                    {
                        return go;
                    }
                    found = found ?? go;
                }
            }
            if (found == null)
            {
                throw new ArgumentException("no active object named " + name);
            }
            return found;
        }

        static T Get<T>(string name) where T : Component
        {
            // GetComponentInChildren checks the object itself first, then its children.
            T component = Find(name).GetComponentInChildren<T>();
            if (component == null)
            {
                throw new ArgumentException(name + " has no " + typeof(T).Name);
            }
            return component;
        }

        /// <summary>Active objects as a tree with their texts, list rows, then the clipboard.</summary>
        static void Dump()
        {
            StringBuilder sb = new StringBuilder();
            foreach (GameObject go in EngineHost.ObjectsSnapshot())
            {
                // Only active roots start a tree, so inactive prefab templates are left out.
                if (go.transform.parent == null && go.activeInHierarchy)
                {
                    Dump(go, 0, sb);
                }
            }
            // The clipboard comes last, after all trees.
            sb.Append("clipboard: ").Append(GUIUtility.systemCopyBuffer).Append('\n');
            Console.Write(sb.ToString());
        }

        static string OneLine(string text)
        {
            // Line breaks are escaped so each object stays on one output line.
            return text.Replace("\r", "\\r").Replace("\n", "\\n");
        }

        static void Dump(GameObject go, int depth, StringBuilder sb)
        {
            // Two spaces per level: depth 2 gives four spaces.
            string indent = new string(' ', 2 * depth);
            sb.Append(indent).Append(go.name);
            TMP_Text text = go.GetComponent<TMP_Text>();
            if (text != null)
            {
                sb.Append(" \"").Append(OneLine(text.text)).Append('"');
            }
            TMP_InputField input = go.GetComponent<TMP_InputField>();
            if (input != null)
            {
                sb.Append(" [input \"").Append(OneLine(input.text)).Append("\"]");
            }
            Slider slider = go.GetComponent<Slider>();
            if (slider != null)
            {
                sb.Append(" [slider ").Append(slider.value.ToString(CultureInfo.InvariantCulture)).Append(']');
            }
            sb.Append('\n');
            ListView list = go.GetComponent<ListView>();
            if (list != null)
            {
                // Each row is printed one level deeper than the list, its sub-items joined by " |
                // ", its image key in brackets when set.
                for (int i = 0; i < list.Items.Count; i++)
                {
                    ListViewItem item = list.Items[i];
                    sb.Append(indent).Append("  row ").Append(i).Append(':');
                    for (int s = 0; s < item.SubItems.Count; s++)
                    {
                        sb.Append(s == 0 ? " " : " | ").Append(item.SubItems[s].Text);
                    }
                    if (!string.IsNullOrEmpty(item.ImageKey))
                    {
                        sb.Append(" [").Append(item.ImageKey).Append(']');
                    }
                    sb.Append('\n');
                }
            }
            foreach (Transform child in go.transform)
            {
                // Inactive children are skipped along with their whole subtree.
                if (child.gameObject.activeInHierarchy)
                {
                    Dump(child.gameObject, depth + 1, sb);
                }
            }
        }
    }
}
