/*
 * Runs downloaded patch installers one after another through a small state machine that advances
 * only when Update is polled. AddInstallPatch can be called from another thread; installLock
 * guards the queue, the state, the current patch and the Installing flag for both. Update dequeues
 * a patch and starts its process, watches for the process to exit, and then raises completion,
 * error or restart events. Finish tidies up once an installer has ended.
 */
namespace DownloadManager
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Runs the installers of downloaded patches one at a time, driven by polling Update. Patches
    /// may be added from the download thread; the outcome events are raised from Update.
    /// </summary>
    public class Installer
    {
        /// <summary>
        /// The instance is created lazily on the first read of Instance and then reused.
        /// </summary>
        private static Installer _instance;
        public static Installer Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Installer();
                }
                return _instance;
            }
        }

        private InstallComplete installCompleteHandler;
        public event InstallComplete InstallCompleteCallback
        {
            // Synchronized on an instance accessor locks the Installer object itself. Handlers
            // added or removed from different threads are therefore not lost, and this lock is
            // separate from installLock.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.installCompleteHandler = (InstallComplete)Delegate.Combine(this.installCompleteHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.installCompleteHandler = (InstallComplete)Delegate.Remove(this.installCompleteHandler, value);
            }
        }

        private InstallError installErrorHandler;
        public event InstallError InstallErrorCallback
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.installErrorHandler = (InstallError)Delegate.Combine(this.installErrorHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.installErrorHandler = (InstallError)Delegate.Remove(this.installErrorHandler, value);
            }
        }

        private InstallRestart installRestartHandler;
        public event InstallRestart InstallRestartCallback
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.installRestartHandler = (InstallRestart)Delegate.Combine(this.installRestartHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.installRestartHandler = (InstallRestart)Delegate.Remove(this.installRestartHandler, value);
            }
        }

        /// <summary>
        /// True from AddInstallPatch until the outcome of the last patch is raised.
        /// </summary>
        private bool installing;
        public bool Installing
        {
            get { return installing; }
        }

        private InstallState state;
        private Queue<Patch> pendingPatches;
        private Patch currentPatch;
        /// <summary>
        /// StartInstaller sets this, and it is null only when the start fails. That leads to
        /// INSTALL_ERROR, so the INSTALL_RUNNING branch always has a process to read.
        /// </summary>
        private Process installProcess;
        private readonly object installLock = new object();

        public Installer()
        {
            state = InstallState.INSTALL_IDLE;
            pendingPatches = new Queue<Patch>();
            installing = false;
        }

        /// <summary>
        /// Queues the patch's LocalFilename to be run with its CommandlineArguments. With
        /// notifyOnCompletion false a successful install raises nothing.
        /// </summary>
        public void AddInstallPatch(Patch patch, bool notifyOnCompletion)
        {
            lock (installLock)
            {
                patch.NotifyOnCompletion = notifyOnCompletion;
                pendingPatches.Enqueue(patch);
                // The flag is set at once, so Installing is true even before the next Update
                // starts the patch.
                installing = true;
            }
        }

        public void Update()
        {
            lock (installLock)
            {
                // Each call takes at most one step: start, notice an exit, report an error or
                // report a restart. A failed start or a non-zero exit is therefore reported on the
                // following call, not the current one.
                if (state == InstallState.INSTALL_IDLE && pendingPatches.Count > 0)
                {
                    currentPatch = pendingPatches.Dequeue();
                    state = StartInstaller(currentPatch);
                }
                else if (state == InstallState.INSTALL_RUNNING && installProcess.HasExited)
                {
                    // Exit code 0 counts as success. Any other code becomes INSTALL_ERROR, and the
                    // next Update runs Finish and raises the error, so Finish runs once for either
                    // outcome.
                    state = (installProcess.ExitCode == 0) ? InstallState.INSTALL_IDLE : InstallState.INSTALL_ERROR;
                    if (state == InstallState.INSTALL_IDLE)
                    {
                        // Finish runs before the handler, so Installing already reflects the
                        // remaining queue when listeners run.
                        Finish();
                        if (currentPatch.NotifyOnCompletion && installCompleteHandler != null)
                        {
                            // Only success reaches this point, so the exit code passed is always
                            // 0. Handlers run while installLock is held; because the lock is
                            // reentrant, a handler may call AddInstallPatch on this thread.
                            installCompleteHandler(true, currentPatch.LocalFilename, UpdateChecker.Instance.GetPatchTypeString(currentPatch),
                                currentPatch.SkuName, installProcess.ExitCode);
                        }
                    }
                }
                else if (state == InstallState.INSTALL_ERROR)
                {
                    // Errors are raised whatever NotifyOnCompletion is set to.
                    state = InstallState.INSTALL_IDLE;
                    Finish();
                    if (installErrorHandler != null)
                    {
                        installErrorHandler(currentPatch.LocalFilename, UpdateChecker.Instance.GetPatchTypeString(currentPatch), "ErrorInstalling");
                    }
                }
                else if (state == InstallState.INSTALL_RESTART)
                {
                    // The launcher patch waits for this program to end before it replaces it.
                    state = InstallState.INSTALL_IDLE;
                    // The launcher process is not waited on, and Finish is not called, so its file
                    // is not deleted here.
                    installing = pendingPatches.Count > 0;
                    if (installRestartHandler != null)
                    {
                        installRestartHandler();
                    }
                }
            }
        }

        /// <summary>
        /// Drops the patches that wait. An installer that already runs is still followed.
        /// </summary>
        public void Reset()
        {
            lock (installLock)
            {
                pendingPatches.Clear();
                // A patch in the RUNNING, ERROR or RESTART state keeps Installing true until a
                // later Update finishes it.
                installing = (state != InstallState.INSTALL_IDLE);
            }
        }

        private InstallState StartInstaller(Patch patch)
        {
            try
            {
                // Any exception from Process.Start, such as a missing file, is mapped to
                // INSTALL_ERROR. A null return, meaning no new process was started, takes the same
                // path below.
                installProcess = Process.Start(patch.LocalFilename, patch.CommandlineArguments);
            }
            catch (Exception)
            {
                installProcess = null;
            }

            if (installProcess == null)
            {
                return InstallState.INSTALL_ERROR;
            }

            // A launcher patch goes straight to INSTALL_RESTART instead of being followed to its
            // exit.
            return (patch.PatchType == PatchType.PT_LAUNCHER) ? InstallState.INSTALL_RESTART : InstallState.INSTALL_RUNNING;
        }

        /// <summary>
        /// Runs once the installer has ended, whatever its outcome.
        /// </summary>
        private void Finish()
        {
            installing = pendingPatches.Count > 0;
            if (currentPatch.DeleteOnCompletion && File.Exists(currentPatch.LocalFilename))
            {
                // A failed delete is ignored, and the install outcome is still reported.
                try { File.Delete(currentPatch.LocalFilename); }
                catch (Exception) { }
            }
        }
    }
}
