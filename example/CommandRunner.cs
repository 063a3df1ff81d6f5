/*
 * Drives the game from text commands: Run splits a line into words, picks a command by the first
 * word, sets input and then advances game time in whole 1/60 s frames through Frames. Helpers that
 * read arguments throw CommandError, which Run turns into a single error line with no status. A
 * command that succeeds is followed by one Status line. The constructor has to run before any
 * command, since it seeds Random, loads the scene and plays its first frame. Show lists objects
 * and, through reflection in Members and Format, the readable public members of their components.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

/// <summary>
/// Plays the scene from typed commands, one a line, in frames of 1/60 s of game time. Prints, with the
/// game time, what a player would see or hear, and after each command one status line.
/// </summary>
public class CommandRunner
{
    /// <summary>
    /// Every frame advance uses this step, so any duration is rounded to a whole number of frames.
    /// </summary>
    public const float FrameTime = 1f / 60f;
    static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
    readonly TextWriter output;

    /// <summary>
    /// The only exception Run catches; anything else thrown while a command runs reaches the
    /// caller.
    /// </summary>
    class CommandError : Exception
    {
        public CommandError(string message) : base(message) { }
    }

    /// <summary>Registers and loads the scene, with Random seeded so that a run can be repeated, and runs its first frame.</summary>
    public CommandRunner(TextWriter output, int seed = 1)
    {
        this.output = output;
        Engine.Reset();
        // Invariant formatting keeps the time prefix as, for example, [1.50] whatever the
        // machine's culture.
        Engine.Trace += message => output.WriteLine(string.Format(Invariant, "[{0:F2}] {1}", Time.time, message));
        // Seeded before the scene is registered and loaded, so the same seed and the same commands
        // give the same run.
        UnityEngine.Random.InitState(seed);
        Engine.AddScene(GameScene.Name, GameScene.Build);
        SceneManager.LoadScene(GameScene.Name);
        Frames(FrameTime);
    }

    public void Run(string line)
    {
        // Runs of spaces count as one separator, so 'hold  w   2' still has three words; a line of
        // only spaces returns below without a status line.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        try
        {
            switch (words[0])
            {
                // All arguments are parsed before any input is set, so a bad one leaves the game
                // untouched; 'hold w+a 2' holds both keys for 120 frames, then releases them for
                // one more frame.
                case "hold": Hold(Keys(Arg(words, 1)), Number(Arg(words, 2))); break;
                // A one-frame hold, so press takes two frames in all.
                case "press": Hold(Keys(Arg(words, 1)), FrameTime); break;
                case "click":
                    string button = Arg(words, 1);
                    if (button != "0" && button != "1") throw new CommandError("click takes 0 or 1");
                    Input.Click(button == "0" ? 0 : 1);
                    Frames(FrameTime);
                    break;
                case "look":
                    Input.MoveMouse(Number(Arg(words, 1)), Number(Arg(words, 2)));
                    Frames(FrameTime);
                    break;
                case "wait": Frames(Number(Arg(words, 1))); break;
                case "restart":
                    if (!GameController.Singleton) throw new CommandError("there is no game controller");
                    GameController.Singleton.Restart();
                    Frames(FrameTime);
                    break;
                // The rest of the line is rejoined with single spaces, so names with spaces such
                // as Main Camera work; 'show' alone lists every object.
                case "show": Show(string.Join(" ", words.Skip(1))); break;
                default: throw new CommandError("unknown command '" + words[0] + "' (hold, press, click, look, wait, restart, show)");
            }
        }
        catch (CommandError e)
        {
            // Returning here skips Status, so a failed command prints only its error.
            output.WriteLine("error: " + e.Message);
            return;
        }
        Status();
    }

    /// <summary>
    /// Index 1 is the first argument, so 'hold w' fails with 'hold needs 2 argument(s)'.
    /// </summary>
    static string Arg(string[] words, int index) =>
        index < words.Length ? words[index] : throw new CommandError(words[0] + " needs " + index + " argument(s)");

    /// <summary>
    /// Rejects NaN, infinities, values beyond ±1e6 and thousands separators, so '1e7', 'nan' and
    /// '1,5' are all errors.
    /// </summary>
    static float Number(string text) =>
        float.TryParse(text, NumberStyles.Float, Invariant, out float value) && float.IsFinite(value) && value >= -1e6f && value <= 1e6f
            ? value : throw new CommandError("bad number '" + text + "'");

    /// <summary>
    /// Names split on '+' and match KeyCode names in any case; all-digit names are refused because
    /// Enum.TryParse would take them as raw enum values, and an empty part, as in 'w++a', fails
    /// too.
    /// </summary>
    static KeyCode[] Keys(string text) => text.Split('+').Select(name =>
        Enum.TryParse(name, true, out KeyCode key) && !int.TryParse(name, out _)
            ? key : throw new CommandError("unknown key '" + name + "'")).ToArray();

    /// <summary>Holds the keys for that much game time, then a frame with them released.</summary>
    static void Hold(KeyCode[] keys, float seconds)
    {
        Input.SetKeys(keys);
        // A hold of 0 seconds still holds the keys for one frame.
        Frames(Math.Max(seconds, FrameTime));
        // An empty array releases all keys before the trailing frame.
        Input.SetKeys(new KeyCode[0]);
        Frames(FrameTime);
    }

    static void Frames(float seconds)
    {
        if (seconds < 0) throw new CommandError("time cannot be negative");
        // Rounds to the nearest frame count: 0.025 s is 1.5 frames and gives 2, 0.005 s gives 0,
        // and the ±1e6 s cap from Number keeps the count well within int.
        for (int i = (int)Math.Round(seconds / FrameTime); i > 0; i--) Engine.Frame(FrameTime);
    }

    /// <summary>
    /// The first object with exactly that name in Engine.Objects order, or null.
    /// </summary>
    static GameObject Find(string name) => Engine.Objects.FirstOrDefault(go => go.name == name);

    /// <summary>
    /// Empty text when the object, its TMP_Text or the text is missing.
    /// </summary>
    static string Text(string name) => Find(name)?.GetComponent<TMP_Text>()?.text ?? "";

    public void Status()
    {
        GameObject player = Find("Player"), camera = Find("Main Camera"), menu = Find("Menu");
        // Euler angles come in 0 to 360; pitch is shifted so an x of 350 prints as -10, while yaw
        // stays in 0 to 360. Without a camera both read 0.
        Vector3 look = camera ? camera.transform.localRotation.eulerAngles : Vector3.zero;
        // The menu counts as shown by its own active flag only, not by its parents'.
        output.WriteLine(string.Format(Invariant,
            "[{0:F2}] player {1} yaw {2:F1} pitch {3:F1} | crosshair {4} | counter \"{5}\" | menu \"{6}\" {7} | cursor {8}",
            Time.time, player ? player.transform.position.ToString() : "gone", look.y, look.x > 180 ? look.x - 360 : look.x,
            Text("Crosshair"), Text("Counter"), Text("MenuText"), menu && menu.activeSelf ? "shown" : "hidden", Cursor.lockState));
    }

    void Show(string name)
    {
        if (name == "")
        {
            foreach (GameObject go in Engine.Objects)
                output.WriteLine("  " + go.name + " " + go.transform.position + (go.activeInHierarchy ? " active" : " inactive"));
            return;
        }
        // Every match is printed, since names repeat, such as the two Shard objects.
        GameObject[] found = Engine.Objects.Where(go => go.name == name).ToArray();
        if (found.Length == 0) throw new CommandError("no object named '" + name + "'");
        foreach (GameObject go in found)
        {
            output.WriteLine(string.Format(Invariant, "  {0} {1} rotation {2} {3}", go.name, go.transform.position,
                go.transform.rotation.eulerAngles, go.activeInHierarchy ? "active" : "inactive"));
            // Transform is skipped because position and rotation are printed just above.
            foreach (Component c in go.GetComponents<Component>())
                if (!(c is Transform))
                    output.WriteLine("    " + c.GetType().Name + ": " + string.Join(", ", Members(c)));
        }
    }

    /// <summary>Public fields and properties that read as numbers, text, enums or the names of objects.</summary>
    static IEnumerable<string> Members(Component c)
    {
        // Public instance fields and parameterless properties, leaving out members declared on
        // Component and UnityEngine.Object themselves; indexers are skipped because they need
        // arguments.
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public;
        var members = c.GetType().GetFields(flags).Where(f => f.DeclaringType != typeof(Component) && f.DeclaringType != typeof(UnityEngine.Object))
            .Select(f => (f.Name, Get: (Func<object>)(() => f.GetValue(c))))
            .Concat(c.GetType().GetProperties(flags).Where(p => p.GetIndexParameters().Length == 0
                    && p.DeclaringType != typeof(Component) && p.DeclaringType != typeof(UnityEngine.Object))
                .Select(p => (p.Name, Get: (Func<object>)(() => p.GetValue(c)))));
        // Values are read one at a time as the caller's string.Join consumes them; members for
        // which Format returns null are dropped.
        foreach (var (memberName, get) in members)
        {
            string value = Format(get());
            if (value != null) yield return memberName + " " + value;
        }
    }

    /// <summary>
    /// Cases are tried in order: a Unity object prints its name, or none when it tests false;
    /// floats keep at most three decimals, so 1.23456 prints 1.235 and 0.5 prints 0.5; any unlisted
    /// type gives null and is hidden.
    /// </summary>
    static string Format(object value) => value switch
    {
        UnityEngine.Object o => o ? o.name : "none",
        null => "none",
        string s => "\"" + s + "\"",
        float f => f.ToString("0.###", Invariant),
        Vector3 v => v.ToString(),
        Quaternion q => q.eulerAngles.ToString(),
        LayerMask m => m.value.ToString(Invariant),
        VolumeProfile p => "{" + string.Join(", ", p.components.Select(e => e.GetType().Name + " "
            + Format(((ClampedFloatParameter)e.GetType().GetField("intensity").GetValue(e)).value))) + "}",
        UnityEngine.Object[] objects => "[" + string.Join(", ", objects.Select(Format)) + "]",
        bool or int or Enum => value.ToString(),
        _ => null,
    };
}
