/*
 * Runs three patch checks one after another, driven by repeated Update calls, and gathers every
 * patch they report as not installed. CheckForUpdates clears earlier results and starts the first
 * check. Each Update then advances the running check; once it stops, the run either aborts on a
 * check error or collects that check's uninstalled patches and starts the next. After the third
 * check it reports whether any patch was found and whether any of them is mandatory. Errors raised
 * by a check are forwarded with the current check index cast to PatchCheckType.
 */
namespace DownloadManager
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    public class UpdateChecker
    {
        private static UpdateChecker _instance;
        public static UpdateChecker Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UpdateChecker();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The order set in the constructor is the run order, and PatchError relies on it by
        /// casting the index to PatchCheckType.
        /// </summary>
        public List<IPatchCheck> PatchChecks;
        public List<Patch> PatchesToInstall;

        private UpdateCheckError patchUpdateErrorHandler;
        public event UpdateCheckError PatchUpdateErrorCallback
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.patchUpdateErrorHandler = (UpdateCheckError)Delegate.Combine(this.patchUpdateErrorHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.patchUpdateErrorHandler = (UpdateCheckError)Delegate.Remove(this.patchUpdateErrorHandler, value);
            }
        }

        private UpdateCheckComplete patchCheckCompleteHandler;
        public event UpdateCheckComplete PatchCheckCompleteCallback
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.patchCheckCompleteHandler = (UpdateCheckComplete)Delegate.Combine(this.patchCheckCompleteHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.patchCheckCompleteHandler = (UpdateCheckComplete)Delegate.Remove(this.patchCheckCompleteHandler, value);
            }
        }

        private bool checkingUpdates;
        public bool IsCheckingUpdates
        {
            get { return checkingUpdates; }
        }

        /// <summary>
        /// Index of the running check; it also serves as the PatchCheckType reported with errors.
        /// </summary>
        private int currentUpdate;
        public int CurrentUpdate
        {
            get { return currentUpdate; }
        }

        public UpdateChecker()
        {
            PatchesToInstall = new List<Patch>();
            PatchChecks = new List<IPatchCheck>();

            // All three checks report errors to PatchError, which can't tell the sender apart and
            // uses currentUpdate instead.
            LauncherPatchCheck lpatch = new LauncherPatchCheck();
            lpatch.ErrorCallback += PatchError;
            PatchChecks.Add(lpatch);

            PRIRETIAPatchCheck rpatch = new PRIRETIAPatchCheck();
            rpatch.ErrorCallback += PatchError;
            PatchChecks.Add(rpatch);

            GamePatchCheck gpatch = new GamePatchCheck();
            gpatch.ErrorCallback += PatchError;
            PatchChecks.Add(gpatch);
        }

        public void Update()
        {
            // Nothing happens until CheckForUpdates has set checkingUpdates.
            if(checkingUpdates)
            {
                if(currentUpdate >= PatchChecks.Count)
                {
                    return;
                }

                // A check still running is advanced once per call; IsRunning is tested again
                // afterwards, so a check that finishes during this call is handled in the same
                // call.
                if(PatchChecks[currentUpdate].IsRunning)
                {

                    PatchChecks[currentUpdate].Update();
                }
                
                if(!PatchChecks[currentUpdate].IsRunning)
                {
                    // A check error ends the whole run without raising the complete event; patches
                    // gathered so far stay in PatchesToInstall until the next CheckForUpdates or
                    // Reset.
                    if(PatchChecks[currentUpdate].CheckError)
                    {
                        checkingUpdates = false;
                        currentUpdate = 0;
                        return;
                    }

                    IPatchCheck patchCheck = PatchChecks[currentUpdate];

                    // Patches are taken only from a check that says it is not up to date, and only
                    // those not already installed.
                    if(!patchCheck.UpToDate)
                    {
                        for(int i = 0; i < patchCheck.Patches.Count; ++i)
                        {
                            if(!patchCheck.Patches[i].Installed)
                            {
                                PatchesToInstall.Add(patchCheck.Patches[i]);
                            }
                        }
                    }

                    // The last index is fixed at 2, matching the three checks added in the
                    // constructor.
                    if(currentUpdate == 2)
                    {
                        checkingUpdates = false;
                        currentUpdate = 0;

                        // Optional unless any collected patch is mandatory; e.g. one optional and
                        // one mandatory patch give mandatory, and with nothing collected the event
                        // still fires with false and optional.
                        UpdateType updateType = UpdateType.UT_OPTIONAL;
                        for(int i = 0; i < PatchesToInstall.Count; ++i)
                        {
                            if(PatchesToInstall[i].UpdateType == UpdateType.UT_MANDATORY)
                            {
                                updateType = UpdateType.UT_MANDATORY;
                            }
                        }

                        if(patchCheckCompleteHandler != null)
                            patchCheckCompleteHandler(PatchesToInstall.Count > 0, updateType);
                    }
                    else
                    {
                        // The next check starts right away, and later Update calls drive its
                        // progress.
                        currentUpdate++;
                        PatchChecks[currentUpdate].CheckForPatch();
                    }
                }
            }
        }

        public void Reset()
        {
            checkingUpdates = false;
            currentUpdate = 0;
            PatchesToInstall.Clear();
        }

        public void PatchError(string errorString)
        {
            if(patchUpdateErrorHandler != null)
            {
                patchUpdateErrorHandler(errorString, (PatchCheckType)currentUpdate);
            }
        }

        /// <summary>
        /// Returns false while a run is in progress; otherwise true only if every check reports up
        /// to date from the latest result it holds.
        /// </summary>
        public bool IsUpToDate()
        {
            bool result = true;

            if(checkingUpdates)
            {
                return false;
            }

            for(int i = 0; i < PatchChecks.Count; ++i)
            {
                if(!PatchChecks[i].UpToDate)
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Clearing first means patches left from a run that aborted on error don't carry into the
        /// new run; calling this mid-run restarts at the first check.
        /// </summary>
        public void CheckForUpdates()
        {
            PatchesToInstall.Clear();
            checkingUpdates = true;
            currentUpdate = 0;

            PatchChecks[currentUpdate].CheckForPatch();
        }

        /// <summary>
        /// Each known type gets a localized label followed by the version; any other type yields an
        /// empty string.
        /// </summary>
        public string GetPatchTypeString(Patch patch)
        {
            if(patch.PatchType == PatchType.PT_GAME)
            {
                return string.Format("{0} {1}", 
                    Localization.Instance.GetString("DownloadGamePatch"),
                    patch.Version.ToString());
            }
            else if(patch.PatchType == PatchType.PT_LAUNCHER)
            {
                return string.Format("{0} {1}",
                    Localization.Instance.GetString("DownloadLauncherPatch"),
                    patch.Version.ToString());
            }
            else if(patch.PatchType == PatchType.PT_SCUI)
            {
                return string.Format("{0} {1}",
                    Localization.Instance.GetString("DownloadSCUIPatch"),
                    patch.Version.ToString());
            }

            return "";
        }
    }
}
