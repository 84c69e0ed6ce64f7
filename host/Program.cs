/*
 * Takes the save folder from HOLOPARADE_SAVE_DIR or --save, else "save" under the working
 * directory, starts a Game with log echo, prints the first snapshot and the command list, then
 * answers each line until quit or end of input.
 */
using System;
using System.IO;

namespace HoloParade.Host
{
    // dotnet run --project host [--save DIR]: boots the game at its title, then reads one command a line from standard input.
    public static class Program
    {
        public static int Main(string[] args)
        {
            string save = Environment.GetEnvironmentVariable("HOLOPARADE_SAVE_DIR");
            for (int i = 0; i < args.Length; i++)
            {
                // "--save" without a value, or any other argument, exits with 2.
                if (args[i] == "--save" && i + 1 < args.Length) save = args[++i];
                else
                {
                    Console.Error.WriteLine("usage: dotnet run --project host [--save DIR]");
                    return 2;
                }
            }
            if (string.IsNullOrEmpty(save)) save = Path.Combine(Directory.GetCurrentDirectory(), "save");

            using var game = new Game(echo: true);
            game.Start(Path.GetFullPath(save));
            Console.WriteLine(game.Show());
            Console.WriteLine("commands: " + Game.Commands);
            string line;
            while (!game.Ended && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                // With piped input the command is echoed, so the output reads as a transcript.
                if (Console.IsInputRedirected) Console.WriteLine("> " + line.Trim());
                Console.WriteLine(game.Run(line));
            }
            return 0;
        }
    }
}
