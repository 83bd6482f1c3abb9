// The start of the game: the console program that stands in for the Unity player.
using System;
using System.IO;

namespace GamePlayer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Options options = new Options();
            // Flags are read in order. Flags that take a value consume the next argument through
            // ++i, so a value flag at the end throws IndexOutOfRangeException.
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--data":
                        options.DataFolder = args[++i];
                        break;
                    case "--debug":
                        options.Debug = true;
                        break;
                    case "--demo":
                        options.Demo = true;
                        break;
                    case "--fps":
                        // int.Parse uses the current culture and throws FormatException on text
                        // that is not a number.
                        options.FrameRate = int.Parse(args[++i]);
                        break;
                    case "--notification":
                        options.NotificationId = int.Parse(args[++i]);
                        break;
                    case "--no-sign-in":
                        options.NoSignIn = true;
                        break;
                    default:
                        // Any unknown argument prints the usage and exits with code 2 before a
                        // Game is built.
                        Console.Error.WriteLine("usage: Player [--data DIR] [--debug] [--demo] [--fps N] [--notification ID] [--no-sign-in]");
                        return 2;
                }
            }

            Game game = new Game(options);
            string line;
            // Commands are read until standard input ends or Do reports that the game stopped;
            // either way the exit code is 0.
            while ((line = Console.In.ReadLine()) != null)
            {
                if (!game.Do(line))
                {
                    break;
                }
            }
            return 0;
        }
    }
}
