using System;
using System.Collections.Generic;

// The game's log: every message goes to stderr and to the debug console's display, unless its group
// (the module name) is set to a higher alert level.
public static class GameLog
{
    public enum Modules
    {
        CustomCameras
    }

    public class LogGroup
    {
        public readonly string name;
        // Messages below this level are not printed.
        public AlertLevel alertLevel = AlertLevel.Notify;

        public LogGroup(string name)
        {
            this.name = name;
        }
    }

    private static readonly Dictionary<string, LogGroup> m_groups = new Dictionary<string, LogGroup>();

    public static LogGroup Group(string name)
    {
        LogGroup group;
        if (!m_groups.TryGetValue(name ?? string.Empty, out group))
        {
            group = new LogGroup(name ?? string.Empty);
            m_groups[group.name] = group;
        }
        return group;
    }

    public static void Print(AlertLevel level, Modules module, string message, object context = null)
    {
        Print(level, module.ToString(), message, context);
    }

    public static void Print(AlertLevel level, string module, string message, object context = null)
    {
        if (level < Group(module).alertLevel)
            return;

        string line = "[" + level + "] [" + module + "] " + message;
        if (context != null)
            line += " (" + context + ")";

        System.Console.Error.WriteLine(line);
        GameConsole.AddDisplayLine(line);
    }
}
