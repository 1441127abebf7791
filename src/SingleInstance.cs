using System;
using System.IO;
using System.Threading;

namespace DownloadManager
{
    /// <summary>
    /// Lets one launcher run at a time. The first launcher holds a lock on a file in the temp
    /// folder; a second one finds it locked, leaves a signal file beside it and ends. The first
    /// launcher looks for that file and then shows the MultipleInstances error.
    /// </summary>
    public static class SingleInstance
    {
        private static readonly string LockFilename = Path.Combine(Path.GetTempPath(), "LANPatcher.lock");
        private static readonly string SignalFilename = Path.Combine(Path.GetTempPath(), "LANPatcher.signal");

        private static FileStream lockStream;
        private static Timer signalTimer;

        /// <summary>
        /// Returns false when another launcher already holds the lock.
        /// </summary>
        public static bool Start()
        {
            try
            {
                lockStream = new FileStream(LockFilename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                lockStream.Lock(0, 1);
            }
            catch (IOException)
            {
                if (lockStream != null)
                {
                    lockStream.Close();
                    lockStream = null;
                }
                return false;
            }

            File.Delete(SignalFilename);
            signalTimer = new Timer(new TimerCallback(CheckForSignal), null, 500, 500);
            return true;
        }

        /// <summary>
        /// Called in the second launcher: tells the first one that it was started again.
        /// </summary>
        public static void ShowFirstInstance()
        {
            File.WriteAllText(SignalFilename, "");
        }

        public static void Stop()
        {
            if (signalTimer != null)
            {
                signalTimer.Dispose();
                signalTimer = null;
            }
            if (lockStream != null)
            {
                lockStream.Unlock(0, 1);
                lockStream.Close();
                lockStream = null;
            }
        }

        private static void CheckForSignal(object state)
        {
            if (File.Exists(SignalFilename))
            {
                File.Delete(SignalFilename);
                LauncherApp.ShowMultipleInstanceError = true;
            }
        }
    }
}
