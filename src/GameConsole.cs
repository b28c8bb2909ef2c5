using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

// Debug console: console variables (cvars) read through the typed indexers Bool/Int/Float/String, commands registered
// with SetCmd, a command line ("name args": runs the command and/or sets the cvar), its history and Tab completion,
// and the display lines the console screen shows. Cvars whose name starts with '#', and the options in m_archived,
// are kept in PlayerPrefs.
public static class GameConsole
{
    [Flags]
    public enum Flags
    {
        None = 0,
        Debug = 1,
        Hidden = 2
    }

    public sealed class CVarAccessor<T>
    {
        private readonly Func<string, T> m_get;
        private readonly Action<string, T> m_set;

        public CVarAccessor(Func<string, T> get, Action<string, T> set)
        {
            m_get = get;
            m_set = set;
        }

        public T this[string name]
        {
            get { return m_get(name); }
            set { m_set(name, value); }
        }
    }

    private class Command
    {
        public string name;
        public Action action;
        public Flags flags;
    }

    private const int MaxDisplayLines = 500;
    private const int MaxHistory = 50;

    private static readonly Dictionary<string, string> m_defaults = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        { "r_fov", "60" },
        { "r_fov_cockpit", "60" },
        { "r_fovMirrorBase", "30" },
        { "r_points", "1" },
        { "r_input", "0" },
        { "dinput", "0" },
        { "ffb_force", "0" },
        { "ChampionshipMode", "0" },
        { "sv_maxplayers", "16" },
        { "sv_crazyNetworkTracks", "0" },
        { "cl_allowselfchallenge", "0" },
        { "cl_collisions", "1" },
    };

    // Options the settings screen keeps in cvars: saved like the '#' ones.
    private static readonly HashSet<string> m_archived = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "r_fov", "r_fov_cockpit" };

    private static readonly Dictionary<string, string> m_cvars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    private static readonly Dictionary<string, Command> m_commands = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);

    public static readonly CVarAccessor<bool> Bool = new CVarAccessor<bool>(n => ParseBool(GetRaw(n)), (n, v) => SetRaw(n, v ? "1" : "0"));
    public static readonly CVarAccessor<int> Int = new CVarAccessor<int>(n => ParseInt(GetRaw(n)), (n, v) => SetRaw(n, v.ToString(CultureInfo.InvariantCulture)));
    public static readonly CVarAccessor<float> Float = new CVarAccessor<float>(n => ParseFloat(GetRaw(n)), (n, v) => SetRaw(n, v.ToString(CultureInfo.InvariantCulture)));
    public static readonly CVarAccessor<string> String = new CVarAccessor<string>(n => GetRaw(n), (n, v) => SetRaw(n, v ?? string.Empty));

    // Arguments of the command being run; [0] is the command name.
    public static string[] cmdArgs = new string[0];

    // When set, each command line run is written to the display.
    public static bool echo = true;

    public static readonly List<string> display = new List<string>();
    // Per display line: how many times it came in a row (0 = once).
    public static readonly List<int> displayLineCounter = new List<int>();
    // Changes whenever the display changes.
    public static int displayGeneration;

    public static readonly List<string> history = new List<string>();
    private static int m_historyIndex;

    public static void SetCmd(string name, Action action, Flags flags = Flags.None)
    {
        if (string.IsNullOrEmpty(name))
            return;
        m_commands[name] = new Command { name = name, action = action, flags = flags };
    }

    // Runs a command line "name [args]": a command of that name runs with cmdArgs set; a value sets the cvar of
    // that name (a new cvar when nothing of that name exists); a cvar name alone prints its value.
    // hidden: keep the line out of the history and the echo.
    public static void UserCommand(string line, bool hidden)
    {
        if (string.IsNullOrWhiteSpace(line))
            return;

        line = line.Trim();
        if (!hidden)
        {
            AddHistory(line);
            if (echo)
                AddDisplayLine("> " + line);
        }

        string[] args = Tokenize(line);
        if (args.Length == 0)
            return;

        string name = args[0];
        Command command;
        m_commands.TryGetValue(name, out command);
        bool isCvar = IsCvar(name);

        if (args.Length > 1 && (isCvar || command == null))
        {
            SetRaw(name, string.Join(" ", args, 1, args.Length - 1));
        }

        if (command != null)
        {
            cmdArgs = args;
            command.action.SafeCall();
        }
        else if (args.Length == 1)
        {
            AddDisplayLine(isCvar ? name + " = " + GetRaw(name) : "Unknown command: " + name);
        }
    }

    // Completes the command or cvar name being typed. Several matches are listed on the display and the
    // common beginning is returned.
    public static string TabPressed(string text)
    {
        string prefix = (text ?? string.Empty).TrimStart();
        if (prefix.Length == 0 || prefix.IndexOf(' ') >= 0)
            return text;

        List<string> matches = GetCompletionNames()
            .Where(n => n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
            .ToList();

        if (matches.Count == 0)
            return text;
        if (matches.Count == 1)
            return matches[0] + " ";

        foreach (string match in matches)
            AddDisplayLine("  " + match);

        string common = matches[0];
        foreach (string match in matches)
        {
            int i = 0;
            while (i < common.Length && i < match.Length && char.ToLowerInvariant(common[i]) == char.ToLowerInvariant(match[i]))
                i++;
            common = common.Substring(0, i);
        }
        return common.Length > prefix.Length ? common : text;
    }

    public static string UpPressed()
    {
        if (history.Count == 0)
            return string.Empty;
        if (m_historyIndex > 0)
            m_historyIndex--;
        return history[Mathf.Clamp(m_historyIndex, 0, history.Count - 1)];
    }

    public static string DownPressed()
    {
        if (m_historyIndex < history.Count - 1)
        {
            m_historyIndex++;
            return history[m_historyIndex];
        }
        m_historyIndex = history.Count;
        return string.Empty;
    }

    // Writes the '#' cvars to disk.
    public static void Save()
    {
        PlayerPrefs.Save();
    }

    public static void SetCollisions(bool enabled)
    {
        Bool["cl_collisions"] = enabled;
    }

    // Takes back everything (the profile's "Reset progress"): every cvar returns to its default and the saved game data goes.
    public static void TakeAll()
    {
        m_cvars.Clear();
        GamePrefs.Forget();
        GameManager.ClearAllGameData();
    }

    public static void AddDisplayLine(string line)
    {
        if (line == null)
            return;

        int last = display.Count - 1;
        if (last >= 0 && display[last] == line)
        {
            displayLineCounter[last] = Math.Max(2, displayLineCounter[last] + 1);
        }
        else
        {
            display.Add(line);
            displayLineCounter.Add(0);
            if (display.Count > MaxDisplayLines)
            {
                display.RemoveAt(0);
                displayLineCounter.RemoveAt(0);
            }
        }
        displayGeneration++;
    }

    private static void AddHistory(string line)
    {
        if (history.Count == 0 || history[history.Count - 1] != line)
        {
            history.Add(line);
            if (history.Count > MaxHistory)
                history.RemoveAt(0);
        }
        m_historyIndex = history.Count;
    }

    private static IEnumerable<string> GetCompletionNames()
    {
        foreach (Command command in m_commands.Values)
        {
            if ((command.flags & (Flags.Hidden | Flags.Debug)) == 0)
                yield return command.name;
        }
        foreach (string name in m_defaults.Keys.Concat(m_cvars.Keys).Distinct(StringComparer.OrdinalIgnoreCase))
        {
            if (!m_commands.ContainsKey(name))
                yield return name;
        }
    }

    private static bool IsPersistent(string name)
    {
        return name.Length > 0 && name[0] == '#' || m_archived.Contains(name);
    }

    private static bool IsCvar(string name)
    {
        return m_cvars.ContainsKey(name) || m_defaults.ContainsKey(name) || (IsPersistent(name) && PlayerPrefs.HasKey(name));
    }

    private static string GetRaw(string name)
    {
        if (string.IsNullOrEmpty(name))
            return string.Empty;

        string value;
        if (m_cvars.TryGetValue(name, out value))
            return value;

        if (IsPersistent(name) && PlayerPrefs.HasKey(name))
        {
            value = PlayerPrefs.GetString(name);
            m_cvars[name] = value;
            return value;
        }

        return m_defaults.TryGetValue(name, out value) ? value : string.Empty;
    }

    private static void SetRaw(string name, string value)
    {
        if (string.IsNullOrEmpty(name))
            return;

        m_cvars[name] = value;
        if (IsPersistent(name))
            PlayerPrefs.SetString(name, value);
    }

    private static bool ParseBool(string raw)
    {
        raw = raw.Trim();
        if (raw.Equals("true", StringComparison.OrdinalIgnoreCase) || raw.Equals("yes", StringComparison.OrdinalIgnoreCase)
            || raw.Equals("on", StringComparison.OrdinalIgnoreCase))
            return true;

        double number;
        return double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out number) && number != 0;
    }

    private static int ParseInt(string raw)
    {
        int value;
        if (int.TryParse(raw.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            return value;

        double number;
        if (double.TryParse(raw.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            return (int)number;

        return ParseBool(raw) ? 1 : 0;
    }

    private static float ParseFloat(string raw)
    {
        float value;
        if (float.TryParse(raw.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            return value;
        return ParseBool(raw) ? 1f : 0f;
    }

    // Splits on blanks; "quoted text" stays one argument.
    private static string[] Tokenize(string line)
    {
        List<string> args = new List<string>();
        StringBuilder current = new StringBuilder();
        bool quoted = false;
        bool hasToken = false;

        foreach (char c in line)
        {
            if (c == '"')
            {
                quoted = !quoted;
                hasToken = true;
            }
            else if (char.IsWhiteSpace(c) && !quoted)
            {
                if (hasToken)
                {
                    args.Add(current.ToString());
                    current.Clear();
                    hasToken = false;
                }
            }
            else
            {
                current.Append(c);
                hasToken = true;
            }
        }
        if (hasToken)
            args.Add(current.ToString());

        return args.ToArray();
    }
}
