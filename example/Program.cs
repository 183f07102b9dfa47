// The start: builds the game's scenes, loads scene_Main and runs the commands read from standard
// input, one a line, until the input ends or the game quits (see README.md).
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        string prefs = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".driving_game_prefs");
        Scenes.Start(prefs);
        Commands.Frames(1);
        string line;
        while (!EngineHost.quitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            try
            {
                string result = Commands.Run(line);
                if (result != null) Console.WriteLine(result);
            }
            catch (Exception e)
            {
                Console.WriteLine("! " + line + ": " + (e.InnerException ?? e).Message);
            }
        }
    }
}
