/*
 * Drives a launcher that checks for updates, downloads and installs patches, then starts the game,
 * as a state machine polled by Update. Callbacks from the downloader, installer, update checker,
 * launcher and game connection mostly set static flags or queue work, and Update acts on those
 * flags on a later call. Init must run first to create the forms and queues and hook the
 * callbacks. Patches flow from the update checker into PatchList, then one at a time through
 * download and install, with each successful install pulling the next. Game messages are queued
 * under MessageLock, and Update calls Exit once nothing is running, queued or waiting on the user.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Security.Principal;
using System.Windows.Forms;
using Microsoft.Win32;

namespace DownloadManager
{
	public static class LauncherApp 
	{
		#region Public members

		/// <summary>
		/// Must be called once before Update: every flag is cleared here and each callback is
		/// attached with +=, so a second call would attach every handler again.
		/// </summary>
		public static void Init()
		{
			UpdateForm = new frmUpdate(); 
			MainForm = new frmMain();
			ErrorForm = new frmError();
		
			GameMessages = new Queue<string>();

			PatchList = new Queue<Patch>();
			PatchingGame = false;
			RetryingPatch = false;
			StartUpdateCheck = false;
			LaunchGame = false;
			PatchGame = false;
			ShutdownApp = false;
			UserInterventionRequired = false;
			DisplayingError = false;
			ResetState = false;
			RunOffline = false;
			RestartGame = false;

            CurrentUpdateType = UpdateType.UT_OPTIONAL;

            Downloader.Instance.Init();

            GameCommunication.Instance.MessageRecieved += new GameCommunication.MessageRecievedHandler(GameMessageRecieved);
			GameCommunication.Instance.ClientDisconnected += new GameCommunication.ClientDisconnectHandler(GameCommunicationLost);
			Installer.Instance.InstallCompleteCallback += new InstallComplete(InstallComplete);
			Installer.Instance.InstallErrorCallback += new InstallError(InstallError);
            Installer.Instance.InstallRestartCallback += new InstallRestart(InstallRestart);
			UpdateChecker.Instance.PatchUpdateErrorCallback += new UpdateCheckError(UpdateCheckError);
            UpdateChecker.Instance.PatchCheckCompleteCallback += new UpdateCheckComplete(UpdateCheckComplete);
            GameLauncher.Instance.LauncherErrorCallback += new LauncherError(LauncherError);

			// The timer fires immediately and then every 5000 ms on a thread-pool thread; its
			// callback only sets SendGamePingMessage, so the ping itself is sent from Update.
			GameCommunicationTimer = new System.Threading.Timer(new System.Threading.TimerCallback(GameCommunicationTimerCallback), null, 0, 5000);

			CurrentUserState = CheckAdminRights();

            // When the game is missing, an error is raised instead of starting an update check;
            // ShowError is acted on by the next Update.
            if (!GameLauncher.Instance.DoesGameExist())
			{
				ErrorForm.SetState(false, false);
                ThrowError("ErrorNoGame");
			}
            else
			{
				StartUpdateCheck = true;
			}

			// Listening for the game starts on the first Update, not here.
			StartListeningForGame = true;
		}

		public static void GameCommunicationTimerCallback(object state)
		{
			SendGamePingMessage = true;
		}

		/// <summary>
		/// Returns ARS_ADMIN when the process has the Administrator role; otherwise the EnableLUA
		/// policy value decides: a missing value or 0 gives ARS_STANDARD_USER_NO_UAC, and any other
		/// value gives ARS_STANDARD_USER.
		/// </summary>
		public static AdminRightState CheckAdminRights()
		{
            WindowsIdentity currentUser = WindowsIdentity.GetCurrent();
			WindowsPrincipal principal = new WindowsPrincipal(currentUser);

			if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
			{
				object value = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Policies\\System", "EnableLUA", null);
				if (value == null)
				{
					return AdminRightState.ARS_STANDARD_USER_NO_UAC;
				}

				// Registry.GetValue returns a DWORD as a boxed int, which this cast expects.
				int enableLUA = (int)value;
				if (enableLUA == 0)
				{
					return AdminRightState.ARS_STANDARD_USER_NO_UAC;
				}

				return AdminRightState.ARS_STANDARD_USER;
			}

			return AdminRightState.ARS_ADMIN;
		}

		/// <summary>
		/// One tick of the state machine, called repeatedly. The order matters: pending errors are
		/// shown first and skip the rest of the tick while displayed, then reset and update-check
		/// requests run, then the subsystems tick (which can fire callbacks that set more flags),
		/// then game messages, launch, ping and patching, and last the exit test.
		/// </summary>
		public static void Update()
		{
			if (ShowError)
			{
				ShowError = false;
				ShowErrorMessage(false);
			}

			if (DisplayingError)
			{
				return;
			}

			// The request is cleared even when a download is running, so in that case the error is
			// dropped.
			if (ShowMultipleInstanceError)
			{
				ShowMultipleInstanceError = false;
				if (!Downloader.Instance.Downloading)
				{
					ErrorForm.SetState(false, false);
					ThrowError("MultipleInstances");
					// ShowError is cleared so this error is shown once, here; noResultCheck is
					// true, so the dialog result starts no offline launch, retry or shutdown.
					ShowError = false;
					ShowErrorMessage(true);
				}
			}

			if (ResetState)
			{
				ResetState = false;
				Reset();
			}

			if (StartUpdateCheck)
			{
				StartUpdateCheck = false;
				RunUpdateCheck();
			}

            Downloader.Instance.Update();
			Installer.Instance.Update();
			UpdateChecker.Instance.Update();

			GameLauncher.Instance.Update();

			if (ShutdownApp)
			{
				Exit();
			}

			if (StartListeningForGame)
			{
				StartListeningForGame = false;
				GameCommunication.Instance.Listen();
			}
			
			// Game messages stay queued while an update check runs and are handled on a later
			// tick.
			if (!UpdateChecker.Instance.IsCheckingUpdates)
			{
				HandleGameMessages();
			}

			// A RESTART request waits until the running game has exited, then becomes a normal
			// launch request.
			if (RestartGame && !GameLauncher.Instance.IsGameRunning)
			{
				RestartGame = false;
				LaunchGame = true;
			}

			// launchingGame keeps the exit test below from firing on the tick a launch succeeded,
			// even if IsGameRunning is still false then.
			bool launchingGame = false;
			if (LaunchGame)
			{
				LaunchGame = false;
				if (!GameLauncher.Instance.IsGameRunning)
				{
					MainForm.MinimizeWindow();
					
					launchingGame = GameLauncher.Instance.LaunchGame(RunOffline);
				}
			}

			// Pings go out at most once per timer period and only while the game runs; users
			// without admin rights also get a UAC message each time.
			if (GameLauncher.Instance.IsGameRunning && SendGamePingMessage)
			{
				SendGamePingMessage = false;
				GameCommunication.Instance.SendAliveMessage();

				if (CurrentUserState != AdminRightState.ARS_ADMIN)
				{
					GameCommunication.Instance.SendUACMessage();
				}
			}

			if (PatchGame)
			{
				// PatchingGame is set before RunPatchProcess so patchesWaiting stays true between
				// patches. Without UAC the error is raised, but RunPatchProcess still runs.
				PatchingGame = true;
				PatchGame = false;
				
				if (CurrentUserState == AdminRightState.ARS_STANDARD_USER_NO_UAC)
				{
					ErrorForm.SetEnabledState(true, false);
					ThrowError("ErrorNoUAC");
				}

				RunPatchProcess();
			}

			bool checkingForUpdates = UpdateChecker.Instance.IsCheckingUpdates;
			bool installingUpdates = Installer.Instance.Installing;
			bool downloadingUpdates = ((Downloader.Instance.Active) || (Downloader.Instance.Downloading));
			bool gameRunning = (GameLauncher.Instance.IsGameRunning || launchingGame);
			bool patchesWaiting = ((PatchList.Count > 0) || (PatchingGame));

			// Exits only when every activity is idle; for example, after a launch the running game
			// keeps the launcher open, and once the game closes with nothing queued, the next tick
			// exits.
			if (!installingUpdates && !downloadingUpdates && !gameRunning && !patchesWaiting && !checkingForUpdates && !UserInterventionRequired && !ShowError && !RestartGame)
			{
				Exit();
			}
		}

		/// <summary>
		/// Asks the main form to shut down, stops game communication, then notifies any
		/// ExitCallback subscribers.
		/// </summary>
		public static void Exit() 
		{
			MainForm.Shutdown = true;
			GameCommunication.Instance.Shutdown();

			if (ExitCallback != null)
			{
				ExitCallback();
			}
		}

		/// <summary>
		/// Run from Update when ResetState is set, which ShowErrorMessage does after every error
		/// dialog. Drops queued patches, resets the subsystems and detaches the download handler
		/// that RunPatchProcess attached.
		/// </summary>
		public static void Reset()
		{
			PatchList.Clear();
			MainForm.NumDownloadsQueued = 0;

            Downloader.Instance.Reset();

			Installer.Instance.Reset();
			UpdateChecker.Instance.Reset();
            Downloader.Instance.RemoveEventHandlers(new DownloadComplete(DownloadComplete), null, null);

			PatchingGame = false;
		}

		public static void RunUpdateCheck()
		{
			MainForm.MaximizeWindow();
			MainForm.StartUpdateCheck();
			UpdateChecker.Instance.CheckForUpdates();
		}

		/// <summary>
		/// Appends the checker's pending patches after any already queued, such as DOWN requests
		/// from the game, then clears the checker's list so the same patches are not queued twice.
		/// The download handler is attached before the first download starts.
		/// </summary>
		public static void RunPatchProcess()
		{
			MainForm.MaximizeWindow();

            List<Patch> patchesToInstall = UpdateChecker.Instance.PatchesToInstall;
            for (int i = 0; i < patchesToInstall.Count; i++)
            {
				PatchList.Enqueue(patchesToInstall[i]);
			}
			UpdateChecker.Instance.PatchesToInstall.Clear();

            Downloader.Instance.AddEventHandlers(new DownloadComplete(DownloadComplete), null, null);

			if (PatchList.Count > 0)
			{
				ProcessNextPatch();
			}
		}

		/// <summary>
		/// Starts the next queued patch; the DownloadComplete and InstallComplete paths call back
		/// here, so patches download one at a time. When the queue is empty, patching ends with an
		/// online game launch and the download handler is detached.
		/// </summary>
		private static void ProcessNextPatch()
		{
			if (PatchList.Count > 0)
			{
				CurrentPatch = PatchList.Dequeue();
				Downloader.Instance.DownloadPatch(CurrentPatch);
                Downloader.Instance.Start();
				MainForm.StartDownload();
			}
			else
			{
				PatchingGame = false;
				LaunchGame = true; 
				RunOffline = false;
                Downloader.Instance.RemoveEventHandlers(new DownloadComplete(DownloadComplete), null, null);
			}
			// Set after the dequeue, so the count excludes the patch now being processed.
			MainForm.NumDownloadsQueued = PatchList.Count;
		}

		private static void InstallCurrentPatch()
		{
			// Installs only when the downloaded file exists; otherwise nothing further happens for
			// this patch and no next patch is started.
			if (File.Exists(CurrentPatch.LocalFilename))
			{
				Installer.Instance.AddInstallPatch(CurrentPatch, true);
				MainForm.StartInstall();
			}
		}

		#endregion
		
		#region Public interface

		/// <summary>
		/// Ignored while the game runs; otherwise the launch happens on the next Update.
		/// </summary>
		public static void LaunchGameExecutable(bool offline)
		{
			if (!GameLauncher.Instance.IsGameRunning)
			{
				LaunchGame = true;
				RunOffline = offline;
			}
		}

		/// <summary>
		/// Shows the error dialog modally, then maps its result: OK launches offline, Retry reruns
		/// the update check and marks a retry so a found update is patched without asking, Cancel
		/// or Abort shuts down. With noResultCheck the result is ignored. Every path sets
		/// ResetState, so queued patches are cleared on the next tick.
		/// </summary>
		public static void ShowErrorMessage(bool noResultCheck)
		{
			UserInterventionRequired = true;
			DisplayingError = true;
			MainForm.MaximizeWindow();
			MainForm.ErrorOccurred();
			DialogResult result = DialogResult.None;

			try
			{
				result = ErrorForm.ShowDialog();
			}
			catch (Exception)
			{
				// Stops an exception being thrown when trying to show the form on a separate thread whilst downloading
			}

			if (!noResultCheck)
			{
				if (result == DialogResult.OK)
				{
					RunOffline = true;
					LaunchGame = true;
				}
				else if (result == DialogResult.Retry)
				{
					StartUpdateCheck = true;
					RetryingPatch = true;
				}
				else if ((result == DialogResult.Cancel) || (result == DialogResult.Abort))
				{
					ShutdownApp = true;
				}
			}

			ResetState = true;
			UserInterventionRequired = false;
			DisplayingError = false;
		}

		/// <summary>
		/// Only stores the localized text and sets ShowError; the dialog appears on the next
		/// Update.
		/// </summary>
		public static void ThrowError(string errorString)
		{
			ErrorForm.ErrorText = Localization.Instance.GetString(errorString);
			ShowError = true;
		}

		#endregion

		#region Private members

		/// <summary>
		/// Drains the queue under MessageLock, which also guards the enqueue in
		/// GameMessageRecieved. A DOWN message has the form DOWN:sku:token, so Split needs at least
		/// three fields; e.g. DOWN:abc:123 queues a patch with SkuName abc and DownloadToken 123
		/// and requests patching. Messages matching none of the prefixes are dropped.
		/// </summary>
		private static void HandleGameMessages()
		{
			lock (MessageLock)
			{
				while (GameMessages.Count > 0)
				{
					string message = GameMessages.Dequeue();
					if (message.StartsWith("DOWN:"))
					{
						string[] splitString = message.Split(":".ToCharArray());
						string downloadToken = splitString[2];
						string sku = splitString[1];

						Patch dlcPatch = new Patch();
						dlcPatch.DownloadToken = downloadToken;
						dlcPatch.SkuName = sku;
						dlcPatch.UpdateProgress = true;
						dlcPatch.NotifyOnCompletion = true;
						dlcPatch.DeleteOnCompletion = true;
						PatchList.Enqueue(dlcPatch);

						if (!PatchGame)
						{
							PatchGame = true;
						}
					}
					else if (message.StartsWith("PAUSE"))
					{
						Downloader.Instance.Pause();
					}
					else if (message.StartsWith("RESUME"))
					{
                        Downloader.Instance.Resume();
					}
					else if(message.StartsWith("RESTART"))
					{
						RestartGame = true;
					}
				}
			}
		}

	    /// <summary>
	    /// On success, tells the game the sku finished when there is one and starts the next patch;
	    /// a failed result does not advance the queue.
	    /// </summary>
	    private static void InstallComplete(bool succeeded, string localFilename, string friendlyName, string skuName, int exitCode)
	    {
		    MainForm.CompleteInstall();

		    if (succeeded)
		    {
			    if (!string.IsNullOrEmpty(skuName))
			    {
				    GameCommunication.Instance.SendCompleteMessage(skuName);
			    }

			    ProcessNextPatch();
		    }
	    }

        /// <summary>
        /// Ends patching; the installer's error code is used as the localization key for the
        /// message.
        /// </summary>
        private static void InstallError(string localFilename, string friendlyName, string errorCode)
	    {
		    MainForm.CompleteInstall();
		    ErrorForm.SetState(true, true);
		    PatchingGame = false;
		    ThrowError(errorCode);
	    }

        /// <summary>
        /// The installer asked for a restart, so the launcher exits at once.
        /// </summary>
        private static void InstallRestart()
        {
            Exit();
        }

		private static void LauncherError(string errorCode)
		{
			ErrorForm.SetState(false, false);
			ThrowError(errorCode);
		}

		private static void UpdateCheckError(string errorString, PatchCheckType type)
		{
			ErrorForm.SetState(true, true);
			ThrowError(errorString);
		}

		
		/// <summary>
		/// With no updates the game launches online. With updates, a retry after an error patches
		/// straight away; otherwise the update dialog decides: OK patches, Abort launches offline,
		/// Cancel shuts down. UserInterventionRequired holds off the exit test while the dialog is
		/// up.
		/// </summary>
		private static void UpdateCheckComplete(bool updatesAvailable, UpdateType updateType)
		{
			MainForm.CompleteUpdateCheck();

			CurrentUpdateType = updateType;
			MainForm.SetUpdateType(updateType);
			
			if (updatesAvailable)
			{
				if (RetryingPatch)
				{
					RetryingPatch = false;
					PatchGame = true;
				}
				else
				{
					UserInterventionRequired = true;
    
					UpdateForm.SetUpdateState(updateType);
					DialogResult result = UpdateForm.ShowDialog();

					if (result == DialogResult.OK)
					{
						PatchGame = true;
					}
					else if (result == DialogResult.Abort)
					{
						RunOffline = true;
						LaunchGame = true;
					}
					else if (result == DialogResult.Cancel)
					{
						ShutdownApp = true;
					}

					UserInterventionRequired = false;
				}
			}
			else
			{
				LaunchGame = true;
				RunOffline = false;
			}
		}

		/// <summary>
		/// On success the patch is installed, except that while the game runs, patches without the
		/// download flag tested here are skipped and the next one starts. Flagged patches take the
		/// downloaded file name and a silent switch and are always installed. Each failure status
		/// ends patching and raises its own localized error.
		/// </summary>
		private static void DownloadComplete(DownloadCompleteStatus completeStatus, string filename)
		{
			MainForm.CompleteDownload();

            if (completeStatus == DownloadCompleteStatus.DL_STATUS_COMPLETE)
            {
                if (CurrentPatch.IsArvatoDownload)
                {
                    CurrentPatch.LocalFilename = filename;
                    CurrentPatch.CommandlineArguments = "/silent";
                }

                if (GameLauncher.Instance.IsGameRunning && !CurrentPatch.IsArvatoDownload)
                {
                    ProcessNextPatch();
                }
                else
                {
                    InstallCurrentPatch();
                }
            }
            else if (completeStatus == DownloadCompleteStatus.DL_STATUS_BAD_CRC)
            {
                PatchingGame = false;
                ErrorForm.SetState(true, true);
                ThrowError("ErrorBadCRC");
            }
            else if (completeStatus == DownloadCompleteStatus.DL_STATUS_ERROR)
            {
                PatchingGame = false;
                ErrorForm.SetState(true, true);
                ThrowError("ErrorTransfer");
            }
            else if (completeStatus == DownloadCompleteStatus.DL_STATUS_NO_DISK_SPACE)
            {
                PatchingGame = false;
                ErrorForm.SetState(false, false);
                ThrowError("ErrorNoDiskSpace");
            }
		}

		/// <summary>
		/// Each byte becomes one char, so only single-byte text comes through intact; e.g. bytes
		/// 0x41 0x42 give "AB".
		/// </summary>
		private static void GameMessageRecieved(byte[] message)
		{
			StringBuilder messageString = new StringBuilder(message.Length);
			
			for (int i = 0; i < message.Length; i++)
			{
				messageString.Append((char)message[i]);
			}

			lock (MessageLock)
			{
				GameMessages.Enqueue(messageString.ToString());
			}
		}

		private static void GameCommunicationLost()
		{
			// After the game drops the connection, listening restarts on the next Update.
			StartListeningForGame = true;
		}

		private static frmUpdate UpdateForm;
		private static frmMain MainForm;
		private static frmError ErrorForm;
		private static Queue<string> GameMessages;

		private static readonly object MessageLock = new object();

		private static Queue<Patch> PatchList;
		private static Patch CurrentPatch;
		/// <summary>
		/// True from the start of patching until the queue empties or a download or install fails;
		/// keeps the exit test from firing between patches.
		/// </summary>
		private static bool PatchingGame;
		private static bool RetryingPatch;
		private static bool StartListeningForGame;
		private static bool StartUpdateCheck;
		private static bool LaunchGame;
		private static bool RestartGame;
		private static bool PatchGame;
		private static bool UserInterventionRequired;
		private static bool DisplayingError;
		private static bool ShowError;
		private static bool ResetState;
		private static bool RunOffline;
		private static UpdateType CurrentUpdateType;
	    
		private static System.Threading.Timer GameCommunicationTimer;
		private static bool SendGamePingMessage;
		
		private static AdminRightState CurrentUserState;

		// Allow main shell do these actions.
		public static bool ShutdownApp;
		public static bool ShowMultipleInstanceError;

		/// <summary>
		/// Raised by Exit after the main form has been told to shut down.
		/// </summary>
		public static event ExitAppCallback ExitCallback;
		#endregion
	}

}
