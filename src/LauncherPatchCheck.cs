/*
 * Checks whether a newer launcher build is published. CheckForPatch downloads a version XML to the
 * temp folder from one source and falls back to a second source when that download does not
 * complete; the completion callbacks only move checkState, and the owner must keep calling Update,
 * which steps through parsing, version comparison and completion or error. Releases of the Sku
 * whose id matches the product sku are compared with the running assembly's file version, and at
 * most the newest patch is left in Patches. An error sets PC_ERROR and is reported once through
 * ErrorCallback on the next Update.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace DownloadManager 
{
	public class LauncherPatchCheck : IPatchCheck
	{
		#region Variables
		
        public List<Patch> Patches { get { return patches; } }

        private List<Patch> patches;

		private bool upToDate;
		private bool isRunning;
		private string errorString;
		private bool checkError;
		
		private PatchCheckState checkState;

		public bool UpToDate { get { return upToDate; } set { upToDate = value; } }
		public bool IsRunning { get { return isRunning; } set { isRunning = value; } }
		public string Error { get { return errorString; } set { errorString = value; } }
		public bool CheckError { get { return checkError; } set { checkError = value; } }
		public PatchCheckState CheckState { get { return checkState; } }

	    public event PatchError ErrorCallback;

		private string LauncherVersionXMLProd = "https://patches.example/prod/lan/launcher_version.xml";
		private string LauncherVersionXMLDev = "https://patches.example/dev/lan/launcher_version.xml";
		
		private string LauncherExeLocation = "";

		#endregion
		#region Public interface code
		public LauncherPatchCheck()
		{
            patches = new List<Patch>();

            checkState = PatchCheckState.PC_IDLE;
			
			// The running assembly's file version is taken as the installed launcher version.
			LauncherExeLocation = Assembly.GetExecutingAssembly().Location;

			checkError = false;
			errorString = "";
			isRunning = false;
			upToDate = false;
		}
		
		/// <summary>
		/// Both source addresses end in the same file name, so whichever download succeeds lands at
		/// the path ParseXML reads. Any old copy is deleted first, ignoring failures. Handlers are
		/// attached after DownloadFile and before Start.
		/// </summary>
		public void CheckForPatch()
		{
			patches.Clear();

            string xmlFilename = Path.GetFileName(LauncherVersionXMLDev);
            string xmlDestinationPath = Path.Combine(Path.GetTempPath(), xmlFilename);

            try
            {
                if (File.Exists(xmlDestinationPath))
                {
                    File.Delete(xmlDestinationPath);
                }
            }
            catch (Exception)
            {
            }
           
			Downloader.Instance.DownloadFile(LauncherVersionXMLDev, xmlDestinationPath, false);
            Downloader.Instance.AddEventHandlers(new DownloadComplete(this.XMLDownloadCompleteDev), new DownloadError(this.XMLDownloadErrorDev), null);

            Downloader.Instance.Start();

			checkState = PatchCheckState.PC_DOWNLOADING_XML;
			isRunning = true;
			checkError = false;
			upToDate = false;
		}

        public void XMLDownloadErrorDev(string errorString)
        {
        }

        public void XMLDownloadError(string errorString)
        {
            ThrowError(errorString);
            Downloader.Instance.RemoveEventHandlers(new DownloadComplete(this.XMLDownloadComplete), new DownloadError(this.XMLDownloadError), null);
        }

        /// <summary>
        /// Any status other than complete switches to the second source: the first source's
        /// handlers are detached, the same temp path is cleared and a new download starts. On
        /// success the state moves to parsing, which Update picks up.
        /// </summary>
        public void XMLDownloadCompleteDev(DownloadCompleteStatus status, string filenameParam)
        {
            if (status != DownloadCompleteStatus.DL_STATUS_COMPLETE)
            {
                Downloader.Instance.RemoveEventHandlers(new DownloadComplete(this.XMLDownloadCompleteDev), new DownloadError(this.XMLDownloadErrorDev), null);

                string filename = Path.GetFileName(LauncherVersionXMLProd);
                string destinationPath = Path.Combine(Path.GetTempPath(), filename);

                try
                {
                    if (File.Exists(destinationPath))
                    {
                        File.Delete(destinationPath);
                    }
                }
                catch (Exception)
                {
                }

                Downloader.Instance.DownloadFile(LauncherVersionXMLProd, destinationPath, false);
                Downloader.Instance.AddEventHandlers(new DownloadComplete(this.XMLDownloadComplete), new DownloadError(this.XMLDownloadError), null);
                Downloader.Instance.Start();
            }
            else
            {
                if (checkState == PatchCheckState.PC_DOWNLOADING_XML)
                {
                    checkState = PatchCheckState.PC_PARSING_XML;
                }

                Downloader.Instance.RemoveEventHandlers(new DownloadComplete(this.XMLDownloadCompleteDev), new DownloadError(this.XMLDownloadErrorDev), null);
            }
        }

        /// <summary>
        /// Result of the second source: failure ends the check with ErrorBadXML, success moves to
        /// parsing, and the handlers are detached either way.
        /// </summary>
        public void XMLDownloadComplete(DownloadCompleteStatus status, string filename)
        {
            if (status != DownloadCompleteStatus.DL_STATUS_COMPLETE)
            {
                ThrowError("ErrorBadXML");
                Downloader.Instance.RemoveEventHandlers(new DownloadComplete(this.XMLDownloadComplete), new DownloadError(this.XMLDownloadError), null);
            }
            else
            {
                if (checkState == PatchCheckState.PC_DOWNLOADING_XML)
                {
                    checkState = PatchCheckState.PC_PARSING_XML;
                }
                Downloader.Instance.RemoveEventHandlers(new DownloadComplete(this.XMLDownloadComplete), new DownloadError(this.XMLDownloadError), null);
            }
        }
		/// <summary>
		/// Advances one state per call; e.g. after a successful download, one call parses, the next
		/// compares versions and sets PC_CHECK_COMPLETE, and the third clears isRunning.
		/// </summary>
		public void Update()
		{
			if ((!isRunning) || (checkState == PatchCheckState.PC_IDLE))
			{
				return;
			}
			if (checkState == PatchCheckState.PC_PARSING_XML)
			{
				ParseXML();
			}
			else if (checkState == PatchCheckState.PC_CHECKING_VERSION)
			{
				CheckExecutableVersions();
			}
			else if (checkState == PatchCheckState.PC_CHECK_COMPLETE)
			{
				isRunning = false;
				checkError = false;
			}
			else if (checkState == PatchCheckState.PC_ERROR)
			{
				isRunning = false;
				
				if (ErrorCallback != null)
				{
					ErrorCallback(errorString);
				}
			}
		}
		#endregion

		/// <summary>
		/// Loads the downloaded file and deletes it; a load failure leaves documentRoot null and
		/// ends in ErrorBadXML. Several matching Sku nodes add all their releases, and if none
		/// match, Patches stays empty and the check still goes on to version comparison.
		/// </summary>
		public void ParseXML()
		{
            string expectedSkuName = Localization.Instance.GetProductSku();

            string filename = Path.GetFileName(LauncherVersionXMLDev);
            string destinationPath = Path.Combine(Path.GetTempPath(), filename);

            XmlNode documentRoot = null;
			try
			{
                documentRoot = XmlUtil.LoadXmlFile(destinationPath);

                if (File.Exists(destinationPath))
                {
                    File.Delete(destinationPath);
                }
			}
            catch (Exception)
            {
            }

			if (documentRoot == null)
			{
				ThrowError("ErrorBadXML");
				return;
			}
		
			XmlNode rootNode = XmlUtil.GetChildNode(documentRoot, "SolvitraPatches");
			if (rootNode == null)
			{
				ThrowError("ErrorBadXML");
				return;
			}
			
			XmlNode skus = XmlUtil.GetChildNode(rootNode,"Skus");
			if (skus == null)
			{
				ThrowError("ErrorBadXML");
				return;
			}
			
			for (int i = 0; i < skus.ChildNodes.Count; i++)
			{
				XmlNode node = skus.ChildNodes[i];
				
				if (node == null)
				{
					ThrowError("ErrorBadXML");
					return;
				}

				if (node.Name == "Sku")
				{
					string sku = XmlUtil.GetAttributeValue(node, "id");

					if (sku == expectedSkuName)
					{
						ParseLauncherSkuNode(node);
					}
				}
			}	
			// ParseLauncherSkuNode may have raised an error, and then PC_ERROR is kept.
			if (!checkError)
			{
				checkState = PatchCheckState.PC_CHECKING_VERSION;
			}
		}
		
		public void CheckExecutableVersions()
		{
			upToDate = true;

			System.Version launcherExeVersion = CheckLauncherExeVersion();
			if (checkError)
			{
				return;
			}
			
			if(patches.Count > 0 )
			{
		        for (int i = 0; i < patches.Count; i++ ) 
				{
                    patches[i].RequiresRestart = true;

					if (patches[i].Version > launcherExeVersion)
					{
                        patches[i].Installed = false;
                        upToDate = false;
					}
					else
					{
                        patches[i].Installed = true;
					}
				}
			}

			// Now order our patch list and remove any intermediate patches
            patches.Sort(
            delegate(Patch p1, Patch p2)
            {
                // Ascending by Version, so the last element is the newest release; the list is
                // then cut to that one patch whether or not it is installed.
                return p1.Version.CompareTo(p2.Version);
            }
        );

            if (patches.Count > 0)
            {
                Patch lastPatch = patches[patches.Count - 1];
                patches.Clear();
                patches.Add(lastPatch);
            }

			checkState = PatchCheckState.PC_CHECK_COMPLETE;
		}

        public void ThrowError(string errorCode)
        {
			checkError = true;
			errorString = errorCode;
			checkState = PatchCheckState.PC_ERROR;
        }
        #region XML Parsing code
		/// <summary>
		/// Builds a four-part version from the running assembly's file version; if the file is
		/// missing it raises ErrorNoGame and returns null, which the caller skips by checking
		/// checkError.
		/// </summary>
		private System.Version CheckLauncherExeVersion()
		{
			System.Version exeVersion = null;

            if (File.Exists(LauncherExeLocation))
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(LauncherExeLocation);
                exeVersion = new System.Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
            }
            else
            {
				ThrowError("ErrorNoGame");
            }

			return exeVersion;
		}	
        // --------------------------------------------------
		// These methods parse the XML file containing the list of patches
        // --------------------------------------------------
		private void ParseLauncherSkuNode(XmlNode node)
		{
			// Every child of Releases must contain a Patch child, or the whole parse stops with
			// ErrorBadXML, keeping any patches already added.
			XmlNode releases = XmlUtil.GetChildNode(node,"Releases");
			if (releases == null)
			{
				 ThrowError("ErrorBadXML");
				return;
			}
			for (int i = 0; i < releases.ChildNodes.Count; i++)
			{
				XmlNode n = releases.ChildNodes[i];
				
				if (n == null)
				{
					ThrowError("ErrorBadXML");
					return;
				}
				
				XmlNode patch = XmlUtil.GetChildNode(n,"Patch"); 
				if (patch == null)
				{
					ThrowError("ErrorBadXML");
					return;
				}
				
				string version = XmlUtil.GetAttributeValue(n,"version");
				string endVersion = XmlUtil.GetAttributeValue(patch,"endVersion");
				string patchUrl = XmlUtil.GetAttributeValue(patch,"patchFile");
				string localFilename = XmlUtil.GetAttributeValue(patch,"localFileName");
				string description = XmlUtil.GetAttributeValue(patch,"description");
				string sha1 = XmlUtil.GetAttributeValue(patch,"SHA1Hash");
				string patchType = XmlUtil.GetAttributeValue(patch,"patchType");
				
				UpdateType type = UpdateType.UT_OPTIONAL;
				
				// Lowercasing first makes the match case-insensitive; any other patchType stays
				// optional.
				if (patchType.ToLower() == "mandatory")
				{
					type = UpdateType.UT_MANDATORY;
				}
				
                Patch p = new Patch();
                p.Version = new System.Version(version);
                p.EndVersion = new System.Version(endVersion);
                // Only the last path segment of localFileName is kept and placed in the temp
                // folder.
                p.LocalFilename = Path.Combine(Path.GetTempPath(),Path.GetFileName(localFilename));
                p.PatchURL = patchUrl;
                p.DeleteOnCompletion = true;
                p.UpdateProgress = true;
                p.SHA1Hash = sha1;
                p.UpdateType = type;
                p.PatchType = PatchType.PT_LAUNCHER;
                p.CommandlineArguments = "/Silent /waitforprocess LANPatcher.exe"; 

                patches.Add(p);
			}
		}
		#endregion
	}
}
