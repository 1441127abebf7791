using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

// The launcher's classes are singletons: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DownloadManager.Tests
{
    /// <summary>
    /// The stand-ins that the README's test command sets up (stubs/setup.sh).
    /// </summary>
    public static class StandIns
    {
        public const string GameKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Solvitra Games\\L.A. Noire";

        /// <summary>
        /// Flushed, so that another AppDomain reads the new value.
        /// </summary>
        private static void SetGameFolder(string folder)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(GameKey.Substring("HKEY_LOCAL_MACHINE\\".Length)))
            {
                key.SetValue("InstallDir", folder);
                key.Flush();
            }
        }

        public static string Out
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(dir, "stubs")))
                {
                    dir = Path.GetDirectoryName(dir);
                }
                return Path.Combine(dir, "stubs", "out");
            }
        }

        public static string InstallerExe
        {
            get { return Path.Combine(Out, "Installer.exe"); }
        }

        public static string GameFolder
        {
            get { return (string)Registry.GetValue(GameKey, "InstallDir", null); }
        }

        /// <summary>
        /// Points the registry at another game folder while the action runs.
        /// </summary>
        public static void WithGameFolder(string folder, Action action)
        {
            string installed = GameFolder;
            SetGameFolder(folder);
            try
            {
                action();
            }
            finally
            {
                SetGameFolder(installed);
            }
        }

        /// <summary>
        /// A game folder that holds LANoire.exe but not the game's launcher.
        /// </summary>
        public static string GameWithoutLauncher()
        {
            string folder = Path.Combine(Path.GetTempPath(), "game-without-launcher");
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(GameFolder, "LANoire.exe"), Path.Combine(folder, "LANoire.exe"), true);
            return folder;
        }

        public static void WaitFor(Func<bool> condition, Action poll = null)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(60), "timed out");
                if (poll != null)
                {
                    poll();
                }
                Thread.Sleep(20);
            }
        }
    }
}
