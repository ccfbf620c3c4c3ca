using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RunMoRun.Tests
{
    /// <summary>
    /// A test of the game run through the host: its own saved-data folder, a clean engine, the host's scenes,
    /// and what the game printed.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        /// <summary>
        /// Static, so the host's scenes are registered once for every test in the process, not once
        /// per test.
        /// </summary>
        private static bool registered;

        private static bool initialized;

        private readonly string folder;

        private readonly TextWriter console;

        /// <summary>
        /// Everything printed since the test began (the game's logs, URLs, shares).
        /// </summary>
        protected readonly StringWriter printed = new StringWriter();

        protected HostTest()
        {
            // Each test gets its own folder named by a fresh GUID, so no test reads another's
            // saved data. Dispose deletes it.
            folder = Path.Combine(Path.GetTempPath(), "runmorun-tests", Guid.NewGuid().ToString("N"));
            console = Console.Out;
            // Swapped before the game runs so that even its start-up prints land in printed.
            // Dispose restores the writer kept above.
            Console.SetOut(printed);
            Host.DataFolder = folder;
            Host.Offline = false;
            Host.Reset();
            TorravioData.Load();
            if (!registered)
            {
                Scenes.Register();
                registered = true;
            }
            if (!initialized)
            {
                // the game's one-time start (config, billing, ads) runs to its end once, so no test sees it half done
                bool ready = false;
                ApplicationUtil.Initialize(() => ready = true);
                // (the config's answer comes on another thread: give it wall-clock time too)
                for (int i = 0; i < 3000 && !ready; i++) { Host.Step(); Thread.Sleep(1); }
                initialized = true;
                // The one-time start changed the engine and the saved data. Resetting and
                // reloading here makes the first test begin from the same state as every later
                // one.
                Host.Reset();
                TorravioData.Load();
            }
        }

        /// <summary>
        /// Loads a scene as the game does and runs its first frame.
        /// </summary>
        protected void Load(string scene)
        {
            Host.LoadScene(scene);
            Host.Step();
        }

        /// <summary>
        /// Runs a player's commands; returns what they printed (show's view among it).
        /// </summary>
        protected string Run(params string[] commands)
        {
            var output = new StringWriter();
            foreach (string command in commands)
            {
                Commands.Run(command, output);
            }
            return output.ToString();
        }

        public void Dispose()
        {
            Host.Reset();
            Console.SetOut(console);
            // Only an IOException is caught: a folder still in use is left behind rather than
            // failing the test.
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }
    }
}
