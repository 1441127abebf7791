using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Diagnostics;

namespace DownloadManager
{
	#region Check For LAN PRIRETIA Patch Utility
	
	/// <summary>
	/// Fetches the installer version XML, trying the dev URL before the prod URL, and turns it into
	/// one mandatory patch that is run with "/silent". The patch is marked installed by comparing
	/// against the installed socialclub.dll.
	/// </summary>
	public class PRIRETIAPatchCheck : IPatchCheck
	{
		public List<Patch> Patches
		{
			// Get the collection of Patch objects.
			get {return patches;}
		}
		
		public bool UpToDate
		{
			// Get/set whether the game is up to date.
			get {return upToDate;}
			set {upToDate = value;}
		}
		
		public bool IsRunning
		{
			// Get/set whether the Patch Check is running.
			get {return isRunning;}
			set {isRunning = value;}
		}
		
		public string Error
		{
			// Get/set the error message.
			get {return errorString;}
			set {errorString = value;}
		}
		
		public bool CheckError
		{
			// Get/set whether the Patch Check encountered an error.
			get {return checkError;}
			set {checkError = value;}
		}
		
		public PatchCheckState CheckState
		{
			// Get the current state of the Patch Check.
			get {return checkState;}
		}
		
		// Error event handler.
		public event PatchError ErrorCallback;
		
		// Collection of needed Patch objects.
		private List<Patch> patches = new List<Patch>();
		
		// Is the game up to date?
		private bool upToDate;
		
		// Is the checker running?
		private bool isRunning;
		
		// Error string.
		private string errorString;
		
		// Was there an error?
		private bool checkError;
		
		// Current state of the checker.
		private PatchCheckState checkState;

		private string PRIRETIAVersionXMLProd = "https://patches.example/prod/socialclub/sc_installer_version.xml";
		private string PRIRETIAVersionXMLDev  = "https://patches.example/dev/socialclub/sc_installer_version_2.xml";
        private string PRIRETIAVersionXMLUsed = "";
		private string RGSCDLLLocation = "";

		public PRIRETIAPatchCheck()
        {
			// Setup initial state.
			checkState = PatchCheckState.PC_IDLE;
			checkError = false;
			errorString = "";
			isRunning = false;
			upToDate = false;
        }
		
        public void CheckForPatch()
        {
            // Clear the current patch list.
            patches.Clear();

			//create a temp file!
			string filename = Path.GetFileName(PRIRETIAVersionXMLDev);
			// The temp path is the URL's last segment in the temp folder, and ParseXML derives the
			// same path again, so both must use the same rule.
			string tempFilename = Path.Combine(Path.GetTempPath(),filename);
			
			// Make sure that the temp file doesn't exist.
			if (File.Exists(tempFilename))
				File.Delete(tempFilename);

			// download the version file to the local drive.
			Downloader.Instance.DownloadFile(PRIRETIAVersionXMLDev, tempFilename, false);
			Downloader.Instance.AddEventHandlers(XMLDownloadCompleteDev, XMLDownloadErrorDev, null);
			Downloader.Instance.Start();

			// setup defaults
			this.checkState = PatchCheckState.PC_DOWNLOADING_XML;
			// The completion handlers move to parsing only from PC_DOWNLOADING_XML, and Update
			// does nothing until isRunning is true.
			this.isRunning = true;
			this.checkError = false;
            this.upToDate = false;
		}
		
		#region error Callback wrapper
		public void XMLDownloadErrorDev(string errorString)
		{
            //Ignore.
		}

		public void XMLDownloadError(string errorString)
		{
			// Throw an error.
			ThrowError(errorString);
			Downloader.Instance.RemoveEventHandlers(XMLDownloadComplete, XMLDownloadError, null);
		}
		
		public void XMLDownloadCompleteDev(DownloadCompleteStatus status, string filenameParam)
		{
			if (status != DownloadCompleteStatus.DL_STATUS_COMPLETE)
			{
                // A dev download that did not complete falls back to the prod URL. The dev
                // handlers are removed first so they do not also receive the prod download's
                // events.
                Downloader.Instance.RemoveEventHandlers(XMLDownloadCompleteDev, XMLDownloadErrorDev, null);

                //Download the prod version
                string filename = Path.GetFileName(PRIRETIAVersionXMLProd);
                string tempFilename = Path.Combine(Path.GetTempPath(), filename);
                // Make sure that the temp file doesn't exist.

                try
                {
                    // A failed delete is ignored and the download is still started.
                    if (File.Exists(tempFilename))
                        File.Delete(tempFilename);
                }
                catch (Exception) {/*Ignore should still work this time*/}

                // download the version file to the local drive.
                Downloader.Instance.DownloadFile(PRIRETIAVersionXMLProd, tempFilename, false);
                Downloader.Instance.AddEventHandlers(XMLDownloadComplete, XMLDownloadError, null);
                Downloader.Instance.Start();
                
                return;
            }
			
			// Check the state.
			if (checkState == PatchCheckState.PC_DOWNLOADING_XML)
			{
				// The state only advances from PC_DOWNLOADING_XML, so a check already in another
				// state is left as it is.
				checkState = PatchCheckState.PC_PARSING_XML;
			}
            // ParseXML rebuilds the temp path from this URL's file name, so it must name the URL
            // whose download actually completed.
            PRIRETIAVersionXMLUsed = PRIRETIAVersionXMLDev;

            Downloader.Instance.RemoveEventHandlers(XMLDownloadCompleteDev, XMLDownloadErrorDev, null);
		}
		
		public void XMLDownloadComplete(DownloadCompleteStatus status, string filename)
        {
			if (status != DownloadCompleteStatus.DL_STATUS_COMPLETE)
			{
				// error downloading the xml file.
				ThrowError("ErrorBadXML");
				Downloader.Instance.RemoveEventHandlers(XMLDownloadComplete, XMLDownloadError, null);
				return;
			}
			
			// Check the state.
			if (checkState == PatchCheckState.PC_DOWNLOADING_XML)
			{
				
				checkState = PatchCheckState.PC_PARSING_XML;
			}
            PRIRETIAVersionXMLUsed = PRIRETIAVersionXMLProd;

            Downloader.Instance.RemoveEventHandlers(XMLDownloadComplete, XMLDownloadError, null);
		}
		#endregion
		
		// Update function to call checker logic.
		public void Update()
		{
			// Don't bother checking if we aren't running.
			if (isRunning == false || checkState == PatchCheckState.PC_IDLE)
			{
				return;
			}
			
			// Check the state and update it.
			if (checkState == PatchCheckState.PC_PARSING_XML)
			{
				// Each Update call advances one state: parsing, then version checking, then
				// completion, so a full check takes several calls.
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
				// Clearing isRunning makes later Update calls return early, so the error callback
				// runs once per failed check.
				isRunning = false;
				// Run the error callback and pass it the error string.
				if (this.ErrorCallback != null)
				{
					// The argument is a resource key such as "ErrorBadXML", not display text.
					ErrorCallback(errorString);
				}
			}
		}
		
		// Function that parses the patch XML file.
		public void ParseXML()
		{
            string filename = Path.GetFileName(PRIRETIAVersionXMLUsed);
			string tempFilename = Path.Combine(Path.GetTempPath(),filename);
            XmlNode root = null;

            try
            {
                // A load failure is swallowed, leaves root null and is reported as ErrorBadXML
                // below. The temp file is deleted only after a successful load.
                root = XmlUtil.LoadXmlFile(tempFilename);
                if (File.Exists(tempFilename))
                    File.Delete(tempFilename);
            }
            catch (Exception)
            {/*Ignore it did happen. */}
			
            if (root == null)
            {
                // Wrong version of XML file?
                ThrowError("ErrorBadXML");
                return;
            }
			
			// Get the version node.
			XmlNode childNode = XmlUtil.GetChildNode(root, "version");
			
			// If none, the file is invalid.
			if (childNode == null)
			{
				ThrowError("ErrorBadXML");
				return;
			}
	
			// Find the needed attributes for the single patch.
			XmlNode versionNode = XmlUtil.GetChildNode(childNode, "current_version");
            XmlNode urlNode = XmlUtil.GetChildNode(childNode, "url");
			XmlNode fileNameNode = XmlUtil.GetChildNode(childNode, "filename");
			
			// if we couldn't find one of the attributes...
            if (versionNode == null || urlNode == null || fileNameNode == null)
			{
				ThrowError("ErrorBadXML");
				return;
			}
			
			// Create the Patch object.
			Patch newPatch = new Patch();
			
			// Setup the version.
			newPatch.Version = new Version(versionNode.InnerText);
			// Start and end versions are equal, so the single patch takes the client straight to
			// that version.
			newPatch.EndVersion = new Version(versionNode.InnerText);
			
			// Setup the local filename.
			newPatch.LocalFilename = Path.Combine(Path.GetTempPath(), Path.GetFileName(fileNameNode.InnerText));
			
			// Setup the URL.
			newPatch.PatchURL = urlNode.InnerText;
			
			// Setup update progress.
			newPatch.UpdateProgress = true;
			
			// Setup delete on completion.
			newPatch.DeleteOnCompletion = true;
			
			// Setup the UpdateType.
			newPatch.UpdateType = UpdateType.UT_MANDATORY;
			
			// Setup the PatchType.
            newPatch.PatchType = PatchType.PT_SCUI;
			
			// Setup the commandline switches.
			newPatch.CommandlineArguments = "/silent";
						
			// Add the patch to the list.
			patches.Clear();
			// The list always holds exactly this one patch after parsing.
			patches.Add(newPatch);
						
			// Set state to checking the version.
			checkState = PatchCheckState.PC_CHECKING_VERSION;
		}
		
		public void CheckExecutableVersions()
		{
			// Get the installed version.
			Version curVersion = CheckRGSCDLLVersion();
			
			// Set the game to be up to date by default.
			upToDate = true;
						
			// Loop through the needed patches...
			for (int i=0; i<patches.Count; i++)
			{
				// If the installed version is less than that of the patch, it is needed.
				if (patches[i].Version > curVersion)
				{
					upToDate = false;
					patches[i].Installed = false;
				}
				else
				{
					patches[i].Installed = true;
				}
			}
			
			// Done.
			checkState = PatchCheckState.PC_CHECK_COMPLETE;
		}
		
		/// <summary>
		/// Nothing is thrown here. The error is surfaced by the next Update call through
		/// ErrorCallback.
		/// </summary>
		public void ThrowError(string errorCode)
		{
			// setup error info and go to the error state.
			checkError = true;
			errorString = errorCode;
			checkState = PatchCheckState.PC_ERROR;
		}

        public Version CheckRGSCDLLVersion()
        {
			string TempInstallPath = "";
			string tempVersionString = "";
			
			// get the install folder from the registry.
			try
			{
				Microsoft.Win32.RegistryKey localKey = Microsoft.Win32.Registry.LocalMachine;
				// When this key is missing, OpenSubKey returns null and the following GetValue
				// throws, which ends up in the catch below.
				localKey = localKey.OpenSubKey(@"SOFTWARE\Wow6432Node\Solvitra Games\Solvitra Games Social Club");
				TempInstallPath = (string)localKey.GetValue("InstallFolder");
				tempVersionString = (string)localKey.GetValue("Version");
				localKey.Close();
			}
			catch (Exception)
			{
                // No folder specified.
			}
			
			// The non-Wow6432Node key is read only when the first lookup gave no install folder.
			if (string.IsNullOrEmpty(TempInstallPath))
			{
				// get the install folder from the registry.
				try
				{
					Microsoft.Win32.RegistryKey localKey = Microsoft.Win32.Registry.LocalMachine;
					localKey = localKey.OpenSubKey(@"SOFTWARE\Solvitra Games\Solvitra Games Social Club");
					TempInstallPath = (string)localKey.GetValue("InstallFolder");
					tempVersionString = (string)localKey.GetValue("Version");
					localKey.Close();
				}
				catch (Exception)
				{
	                // No folder specified.
				}
			}
			
			// With no client installed, its version is 0.0 and its patch is needed.
			if (string.IsNullOrEmpty(tempVersionString))
			{
				tempVersionString = "0.0";
			}

			// Save whatever we got.
			RGSCDLLLocation = Path.Combine(TempInstallPath ?? "", "socialclub.dll");
			
			// Get the version from the file.
			System.Version returnVersion;
			if (File.Exists(RGSCDLLLocation))
			{
            	FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(RGSCDLLLocation);
                returnVersion = new Version( fileVersionInfo.FileMajorPart, fileVersionInfo.FileMinorPart, fileVersionInfo.FileBuildPart, fileVersionInfo.FilePrivatePart);                
                Version versionZero = new Version();
                if (returnVersion == versionZero)
                {
                    returnVersion = new Version(tempVersionString);
                }
			}
			else
			{
				//...or the registry.
				returnVersion = new Version(tempVersionString);
			}
			
			// Return it.
			return returnVersion;
		}
    }
	
	#endregion
}
