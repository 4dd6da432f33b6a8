// The start: does the Unity player's part for the game (see Scenes.cs) and reads the player's input as
// commands, one a line, from standard input until its end. The game's own log lines print as they happen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Runs the game from a text console: Main picks the data folder (the GAME_DATA_DIR variable, else
/// Application.persistentDataPath), launches MainScene through Start, then feeds each
/// standard-input line to Execute until input ends. Execute splits a line into words and matches
/// the first word in a switch whose `when` guards also check the word count and arguments. A match
/// turns into calls on UnityPlayer: pressing and releasing input controls from Keys, running for a
/// number of seconds, clicking by name, setting a slider, or printing Screen. A line no case
/// accepts returns false, and Main prints the help text again.
/// </summary>
public static class Program
{
    /// <summary>
    /// Shown once at start-up and again after every command that Execute rejects.
    /// </summary>
    private const string Help =
        "commands: hold KEY SECONDS | press KEY | wait SECONDS | click NAME | slider NAME VALUE | show " +
        "(keys: w a s d shift esc f lmb rmb)";

    /// <summary>
    /// Maps each short key word to its input control path. Lookups use the default case-sensitive
    /// comparer, so "W" fails every guard and the line is rejected.
    /// </summary>
    public static readonly Dictionary<string, string> Keys = new Dictionary<string, string>
    {
        ["w"] = "<Keyboard>/w", ["a"] = "<Keyboard>/a", ["s"] = "<Keyboard>/s", ["d"] = "<Keyboard>/d",
        ["shift"] = "<Keyboard>/leftShift", ["esc"] = "<Keyboard>/escape", ["f"] = "<Keyboard>/f",
        ["lmb"] = "<Mouse>/leftButton", ["rmb"] = "<Mouse>/rightButton",
    };

    public static void Main()
    {
        // `??` falls back only when the variable is not set at all.
        string data = Environment.GetEnvironmentVariable("GAME_DATA_DIR") ?? Application.persistentDataPath;
        Start(data);
        Console.WriteLine(Help);
        string line;
        // ReadLine returns null at the end of input, which is what ends the loop and the program.
        while ((line = Console.ReadLine()) != null)
            if (!Execute(line)) Console.WriteLine(Help);
    }

    /// <summary>Launches the game: a clean start, the scenes registered, MainScene loaded.</summary>
    public static void Start(string persistentDataPath)
    {
        UnityPlayer.StartClean(persistentDataPath, typeof(PlayerBody).Assembly);
        Scenes.Register();
        UnityPlayer.LoadScene("MainScene");
        UnityPlayer.Step();
    }

    /// <summary>Runs one command line; false when it can't be read.</summary>
    public static bool Execute(string line)
    {
        // Splits on spaces only and drops empty entries, so "hold  w  2" gives three words; a tab
        // does not separate words.
        string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A blank line does nothing and counts as read, so no help is printed for it.
        if (w.Length == 0) return true;
        switch (w[0])
        {
            // If any guard fails (wrong count, unknown key, bad number), matching falls through to
            // default and returns false. For "hold w 1.5": press "<Keyboard>/w", Run(1.5), release
            // it, then Step once more.
            case "hold" when w.Length == 3 && Keys.ContainsKey(w[1]) && TryFloat(w[2], out float held):
                UnityPlayer.Press(Keys[w[1]]);
                UnityPlayer.Run(held);
                UnityPlayer.Release(Keys[w[1]]);
                UnityPlayer.Step();
                return true;
            // The Step between Press and Release keeps the control down for one step; the second
            // Step follows the release.
            case "press" when w.Length == 2 && Keys.ContainsKey(w[1]):
                UnityPlayer.Press(Keys[w[1]]);
                UnityPlayer.Step();
                UnityPlayer.Release(Keys[w[1]]);
                UnityPlayer.Step();
                return true;
            // Unlike the other commands, wait ends without an extra Step call.
            case "wait" when w.Length == 2 && TryFloat(w[1], out float seconds):
                UnityPlayer.Run(seconds);
                return true;
            // The words after "click" are joined back with single spaces, so a name with spaces
            // works, but runs of spaces inside it collapse to one.
            case "click" when w.Length >= 2:
                string name = string.Join(" ", w.Skip(1));
                if (!UnityPlayer.Click(name)) Console.WriteLine($"nothing named '{name}' to click");
                UnityPlayer.Step();
                return true;
            // The slider name must be one word, since the guard wants exactly three words.
            case "slider" when w.Length == 3 && TryFloat(w[2], out float value):
                // Only objects active in the hierarchy are searched, and the first one carrying a
                // Slider wins. Setting Slider.value clamps it to the slider's range and fires
                // onValueChanged if the value changes.
                Slider slider = UnityPlayer.SceneObjects().Where(o => o.name == w[1] && o.activeInHierarchy)
                    .Select(o => o.GetComponent<Slider>()).FirstOrDefault(s => s != null);
                if (slider == null) Console.WriteLine($"no slider '{w[1]}'");
                else slider.value = value;
                UnityPlayer.Step();
                return true;
            case "show" when w.Length == 1:
                Console.WriteLine(Screen());
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Uses the invariant culture so "0.5" parses the same on any system locale. Negative numbers
    /// parse but fail the `f &gt;= 0f` test, and so does "NaN", since NaN compares false.
    /// </summary>
    private static bool TryFloat(string s, out float f) =>
        float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f) && f >= 0f;

    /// <summary>What the screen shows: scene, player, modules, inventory, enemies and every active UI text.</summary>
    public static string Screen()
    {
        var s = new StringWriter();
        // Header line: active scene name, Time.time to two decimals, and G.gameState.Lives.
        s.WriteLine($"== {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}  t={Time.time:F2}s  lives={G.gameState.Lives}");
        // Only the first PlayerBody found is described; in MainMenu, which Scenes builds with only
        // a camera, all player lines are skipped.
        PlayerBody body = Object.FindFirstObjectByType<PlayerBody>();
        if (body != null)
        {
            Health hp = body.GetComponent<Health>();
            ModuleRejection rej = body.GetComponent<ModuleRejection>();
            ModuleInventory inv = body.GetComponent<ModuleInventory>();
            // The HP part is left out when the body has no Health; F0 rounds the values to whole
            // numbers.
            s.WriteLine($"player {body.transform.position}" + (hp != null ? $"  HP {hp.CurrentHealth:F0}/{hp.MaxHealth:F0}" : ""));
            // A missing ModuleRejection shows 0%, and an empty slot shows the Name placeholder.
            s.WriteLine($"arm {Name(body.equippedArm)} ({rej?.ArmRejection ?? 0:F0}%)  leg {Name(body.equippedLeg)} ({rej?.LegRejection ?? 0:F0}%)");
            if (inv != null) s.WriteLine("inventory: " + string.Join(", ", inv.Modules.Select(Name)));
        }
        // FindObjectsSortMode.None leaves the order of enemies, pickups and texts unspecified.
        foreach (EnemyAI e in Object.FindObjectsByType<EnemyAI>(FindObjectsSortMode.None))
            s.WriteLine($"enemy {e.name} {e.transform.position}  HP {e.GetComponent<Health>().CurrentHealth:F0}");
        foreach (ModulePickup p in Object.FindObjectsByType<ModulePickup>(FindObjectsSortMode.None))
            s.WriteLine($"pickup {p.name} {p.transform.position}");
        // Inactive objects are skipped by FindObjectsByType, and empty texts are skipped here.
        // Newlines become " / " so each text stays on one output line.
        foreach (Text t in Object.FindObjectsByType<Text>(FindObjectsSortMode.None))
            if (!string.IsNullOrEmpty(t.text)) s.WriteLine($"[{t.name}] {t.text.Replace("\n", " / ")}");
        // TrimEnd drops the newline left by the last WriteLine.
        return s.ToString().TrimEnd();
    }

    /// <summary>
    /// Maps an empty slot (null module) to a dash.
    /// </summary>
    private static string Name(ModuleData m) => m != null ? m.moduleName : "—";
}
