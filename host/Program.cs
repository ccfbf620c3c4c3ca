using System;
using UnityEngine;

namespace RunMoRun
{
    /// <summary>
    /// Does Unity's part for the game: registers the scene builders, loads the first scene
    /// (Barbershop unless one is named) and runs a player's commands from standard input.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Scenes.Register();
            Host.LoadScene(args.Length > 0 ? args[0] : "Barbershop");
            Host.Step();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!Commands.Run(line, Console.Out)) { break; }
            }
            Host.Quit();
        }
    }
}
