using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Servers;
using SyncMultiplayer;
using UnityEngine;

namespace Host
{
    // The start: builds the start scene, runs the player loop at the engine's fixed step and takes one command a line
    // from standard input. After each command it prints the state and the top screen with its bound values.
    //   <Key>                 press a key (Unity KeyCode name, or up/down/left/right/enter/esc)
    //   hold <Key>[+<Key>] s  hold keys for s seconds (driving: hold W+D 3)
    //   wait s                let s seconds pass
    //   click <Method> [arg]  click the top screen's button that calls Method (the chat window: see ScreenPrinter.Click)
    //   type <text>           type text into the focused input field (\b: a backspace)
    //   # ...                 a comment
    // The end of the input closes the window: the engine quits the game. Options: --data <save folder>, --invite <room>
    // (a Steam invitation's connect string), --servers (runs the server stand-ins instead of the game).
    public static class Program
    {
        private const int SettleFrames = 15;

        public static int Main(string[] args)
        {
            string data = Option(args, "--data")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "drift-game");
            StartScene.Reset(data);
            if (Array.IndexOf(args, "--servers") >= 0)
                return RunServers();
            StartScene.Build();
            Engine.RunUntil(() => States.current is GarageGUIState, 3000);
            Engine.RunFrames(SettleFrames);
            string invitation = Option(args, "--invite");
            if (invitation != null)
                NetworkController.SaveInvitation(invitation);
            Console.WriteLine(ScreenPrinter.Print());

            string line;
            while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                Console.WriteLine("> " + line);
                string error = Run(line);
                if (error != null)
                    Console.WriteLine(error);
                Engine.RunFrames(SettleFrames);
                Console.WriteLine(Engine.quitRequested ? "[the game quit]" : ScreenPrinter.Print());
            }
            Application.Quit();
            return 0;
        }

        private static string Option(string[] args, string name)
        {
            int at = Array.IndexOf(args, name);
            return at >= 0 && at + 1 < args.Length ? args[at + 1] : null;
        }

        // The server stand-ins on this machine at the game's addresses (GAME_MASTER_URL and GAME_CHAT_URL, or their
        // defaults) until the process is stopped: a game node, the master server that lists it, the chat server.
        private static int RunServers()
        {
            var node = new GameServerStandIn();
            node.Start();
            var master = new MasterServerStandIn();
            master.Start(new Uri(WebConfigManager.MultiplayerMasterServerUrl).Port);
            master.Link(node);
            var chat = new ChatServerStandIn();
            chat.Start(new Uri(WebConfigManager.ChatServerUrl).Port);
            Console.WriteLine("servers: master " + master.url + " (game node " + node.host + ":" + node.port + "), chat " + chat.url);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        private static string Run(string line)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            switch (words[0].ToLowerInvariant())
            {
                case "wait":
                    Engine.RunSeconds(Seconds(words, 1));
                    return null;
                case "hold":
                    if (words.Length < 2)
                        return "hold <Key>[+<Key>] <seconds>";
                    KeyCode[] keys = Array.ConvertAll(words[1].Split('+'), ParseKey);
                    foreach (KeyCode key in keys)
                        Engine.SetKey(key, true);
                    Engine.RunSeconds(Seconds(words, 2));
                    foreach (KeyCode key in keys)
                        Engine.SetKey(key, false);
                    return null;
                case "type":
                    Engine.TypeText(line.Substring(words[0].Length).Trim().Replace("\\b", "\b"));
                    return null;
                case "click":
                    return words.Length < 2 ? "click <Method> [arg]" : ScreenPrinter.Click(words[1], words.Length > 2 ? words[2] : null);
                default:
                    KeyCode pressed = ParseKey(words[0]);
                    if (pressed == KeyCode.None)
                        return "unknown key or command: " + words[0];
                    Engine.PressKey(pressed);
                    return null;
            }
        }

        private static float Seconds(string[] words, int index)
        {
            float seconds;
            return words.Length > index && float.TryParse(words[index], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) ? seconds : 1f;
        }

        private static KeyCode ParseKey(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "enter": return KeyCode.Return;
                case "esc": return KeyCode.Escape;
            }
            KeyCode key;
            return Enum.TryParse(name, true, out key) ? key : KeyCode.None;
        }
    }
}
