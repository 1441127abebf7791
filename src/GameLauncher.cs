/*
 * Finds the installed game through the registry, starts it, and tracks whether its process is
 * still alive, reporting through three events. Init appends extra arguments and performs the
 * lookup. LaunchGame repeats the lookup and starts an executable from the install folder that
 * differs from the one DoesGameExist checks, putting a fixed skip flag ahead of the stored
 * arguments. Update compares the process state with its previous call and raises the start event
 * on a false-to-true change and the shutdown event on a true-to-false one. Failures are reported
 * as string keys through LauncherErrorCallback rather than thrown.
 */
namespace DownloadManager
{
    using System;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.IO;
    using System.Windows.Forms;
    using Microsoft.Win32;

    public class GameLauncher
    {
        [DllImport("User32.dll", SetLastError=false)]
        public static extern int FindWindow(string lpClassName, string lpWindowName);

        private static GameLauncher _instance;
        public static GameLauncher Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameLauncher();
                }
                return _instance;
            }
        }

        private string executablePath;
        public string ExecutablePath
        {
            get { return executablePath; }
        }

        private string executableName;
        public string ExecutableName
        {
            get { return executableName; }
        }

        private string gameCommandlineArguments;
        public string GameCommandlineArguments
        {
            get { return gameCommandlineArguments; }
            set { gameCommandlineArguments = value; }
        }

        /// <summary>
        /// One Process object is created in the constructor and reused for every launch, so each
        /// LaunchGame call overwrites its StartInfo.
        /// </summary>
        private Process gameProcess;

        private bool isRunning;
        public bool IsGameRunning
        {
            get { return isRunning; }
        }
        /// <summary>
        /// lastIsRunning keeps the previous call's value so Update can detect changes; isLaunched
        /// gates the HasExited check, which throws on a Process that was never started.
        /// </summary>
        private bool lastIsRunning;
        private bool isLaunched;

        private LauncherError launcherErrorHandler;
        public event LauncherError LauncherErrorCallback
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.launcherErrorHandler = (LauncherError)Delegate.Combine(this.launcherErrorHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.launcherErrorHandler = (LauncherError)Delegate.Remove(this.launcherErrorHandler, value);
            }
        }

        private LauncherGameStart gameStartHandler;
        public event LauncherGameStart GameStartCallback
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.gameStartHandler = (LauncherGameStart)Delegate.Combine(this.gameStartHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.gameStartHandler = (LauncherGameStart)Delegate.Remove(this.gameStartHandler, value);
            }
        }

        private LauncherGameShutdown gameShutdownHandler;
        public event LauncherGameShutdown GameShutdownCallback
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.gameShutdownHandler = (LauncherGameShutdown)Delegate.Combine(this.gameShutdownHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.gameShutdownHandler = (LauncherGameShutdown)Delegate.Remove(this.gameShutdownHandler, value);
            }
        }

        public GameLauncher()
        {
            executablePath = "";
            executableName = "LANoire.exe";
            gameCommandlineArguments = "";
            isRunning = false;
            lastIsRunning = false;
            isLaunched = false;
            gameProcess = new Process();
            launcherErrorHandler = null;
            gameStartHandler = null;
            gameShutdownHandler = null;
        }

        public void Init(string gameArgs)
        {
            // Arguments accumulate with no separator; e.g. Init("-a") followed by Init("-b")
            // leaves -a-b.
            gameCommandlineArguments += gameArgs;
            // The result is ignored here; a missing game surfaces only through the error event, so
            // subscribers added after Init won't see it.
            FindGameRegistryEntry();
        }

        public void Update()
        {
            lastIsRunning = isRunning;

            try
            {
                if (isLaunched && gameProcess != null)
                {
                    // HasExited throws if the process can't be queried, and the catch treats that
                    // as not running.
                    isRunning = !gameProcess.HasExited;
                }
                else
                {
                    isRunning = false;
                }
            }
            catch (Exception)
            {
                isRunning = false;
            }

            // e.g. running on the last call and exited now: isLaunched is cleared and shutdown
            // fires once; the next call sees false then false and fires nothing.
            if (lastIsRunning && !isRunning)
            {
                isLaunched = false;
                if (gameShutdownHandler != null)
                    gameShutdownHandler();
            }
            else if (!lastIsRunning && isRunning && gameStartHandler != null)
            {
                gameStartHandler();
            }
        }

        /// <summary>
        /// Tries the key under Wow6432Node first, then the native one; for a missing key OpenSubKey
        /// returns null, the GetValue call then throws, and the empty catch swallows it.
        /// </summary>
        private bool FindGameRegistryEntry()
        {
            executablePath = "";
            try
            {
                RegistryKey key = Registry.LocalMachine;
                key = key.OpenSubKey("SOFTWARE\\Wow6432Node\\Solvitra Games\\L.A. Noire");
                executablePath = (string)key.GetValue("InstallDir");
                key.Close();
            }
            catch (Exception)
            {
            }
            if(String.IsNullOrEmpty(executablePath))
            {
                try
                {
                    RegistryKey key = Registry.LocalMachine;
                    key = key.OpenSubKey("SOFTWARE\\Solvitra Games\\L.A. Noire");
                    executablePath = (string)key.GetValue("InstallDir");
                    key.Close();
                }
                catch (Exception)
                {
                }
            }

            // GetValue returns null when the value is absent, so this keeps executablePath a
            // string for the path joins below.
            if (executablePath == null)
            {
                executablePath = "";
            }

            if (!DoesGameExist())
            {
                if (launcherErrorHandler != null)
                    launcherErrorHandler("ErrorNoGame");
                return false;
            }

            return true;
        }

        public bool DoesGameExist()
        {
            // Joins with a backslash, so an empty path checks the root of the current drive.
            return File.Exists(executablePath + "\\" + executableName);
        }

        public bool LaunchGame(bool offlineMode)
        {
            // The registry is read again on every launch, so an install that moved since Init is
            // picked up.
            if(!FindGameRegistryEntry())
            {
                return false;
            }

            gameProcess.StartInfo.WorkingDirectory = executablePath;
            gameProcess.StartInfo.FileName = executablePath + "\\LANLauncher.exe";
            // The skip flag always comes first, ahead of whatever Init accumulated.
            gameProcess.StartInfo.Arguments = "-SkipPatchCheck " + gameCommandlineArguments;

            try
            {
                // Whether Start returns false or throws, isLaunched ends up false, which also
                // keeps Update from calling HasExited.
                isLaunched = gameProcess.Start();
            }
            catch (Exception)
            {
                isLaunched = false;
            }

            if(!isLaunched)
            {
                if(launcherErrorHandler != null)
                    launcherErrorHandler("ErrorGameRun");
            }

            return isLaunched;
        }
    }
}
