// The host of the Unity stand-in: it does Unity's part and no more. It starts the player, builds the
// scene named on its command line, runs frames, takes typed input and prints the screen when it changes.
//   Player <Scene> [scene arguments]
// Input, one command a line: a button's label clicks it; "wait <seconds>" runs frames for that long;
// "quit" (or the end of the input) stops the player. A scene may read other input itself.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine.StandIn;

namespace PlayerHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0 || !Scenes.All.ContainsKey(args[0]))
            {
                Console.Error.WriteLine("usage: Player <Scene> [arguments]\nscenes: " + string.Join(", ", Scenes.All.Keys));
                return 2;
            }

            UnityEngine.StandIn.Player.Start();
            Func<string, bool> input = Scenes.All[args[0]](args.Skip(1).ToArray());

            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    lines.Add(line.Trim());
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            var screen = string.Empty;
            void Run(Func<bool> until, double seconds)
            {
                UnityEngine.StandIn.Player.RunUntil(() =>
                {
                    if (UnityEngine.StandIn.Player.ScreenText != screen)
                    {
                        screen = UnityEngine.StandIn.Player.ScreenText;
                        Console.WriteLine("--- screen ---\n" + screen + "\n--------------");
                    }
                    return until();
                }, seconds);
            }

            while (true)
            {
                string line = null;
                Run(() => lines.IsCompleted || lines.TryTake(out line), double.MaxValue);
                if (line == null || line == "quit")
                    break;
                if (line.StartsWith("wait ", StringComparison.Ordinal))
                    Run(() => false, double.Parse(line.Substring(5), CultureInfo.InvariantCulture));
                else if (line.Length > 0 && !(input != null && input(line)))
                    UnityEngine.StandIn.Player.Click(line);
            }
            Run(() => true, 1);
            return 0;
        }
    }
}
