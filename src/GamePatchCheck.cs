/*
 * Checks a remote XML list of game patches against the installed game executable's file version,
 * as a state machine driven by repeated Update calls. CheckForPatch starts downloading the dev XML
 * into the temp folder. Its completion callback moves the state to parsing, or on failure switches
 * to the production XML with a different pair of handlers. Update then runs ParseXML, which builds
 * Patch entries for the current SKU, and CheckExecutableVersions, which marks each entry installed
 * or not. ThrowError is the shared failure path: it sets errorString, checkError and PC_ERROR, and
 * later steps and Update read these.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using System.IO;

namespace DownloadManager
{
	public class GamePatchCheck : IPatchCheck
	{
		// This is the 'public' XML description of active patches
		private string GameVersionXMLProd = "https://patches.example/prod/lan/lanoire_version.xml";

		// Dev XML
		string GameVersionXMLDev = "https://patches.example/dev/lan/lanoire_version.xml";

		// Public Properties
		public List<Patch> Patches
		{
			get { return patches; }
		}
		public bool UpToDate
		{
			get { return upToDate; }
			set { upToDate = value; }
		}
		public bool IsRunning
		{
			get { return isRunning; }
			set { isRunning = value; }
		}
		public string Error
		{
			get { return errorString; }
			set { errorString = value; }
		}
		public bool CheckError
		{
			get { return checkError; }
			set { checkError = value; }
		}

		public PatchCheckState CheckState
		{
			get { return checkState; }
		}
		public event PatchError ErrorCallback;

		// Private Members
		private List<Patch> patches;
		private bool upToDate;
		private bool isRunning;
		private string errorString;
		private bool checkError;
		private PatchCheckState checkState;

		public GamePatchCheck()
		{
			patches = new List<Patch>();
			checkState = PatchCheckState.PC_IDLE; // Initialise
			checkError = false;
			errorString = "";
			isRunning = false;
			upToDate = false;
		}

		// Start checking for patches
		public void CheckForPatch()
		{
			// Clearing first makes a repeated check rebuild the list instead of appending to the
			// previous run's entries.
			patches.Clear(); // Clear previously found patches

			// Now we're going to download an XML from the patch server
			// The xml contains a list of available patches.

			// Check Dev first

			string sFilename = Path.GetFileName( GameVersionXMLDev );
			// The temp file name is the last segment of the URL; ParseXML recomputes the same path
			// to read it.
			string sFullFilename = Path.Combine( Path.GetTempPath(), sFilename );

			// Removing an earlier copy keeps the parse step from reading a leftover file; a failed
			// delete is ignored.
			try
			{
				if( File.Exists(sFullFilename) )
					File.Delete(sFullFilename);
			}
			catch(Exception)
			{
			}

			Downloader.Instance.DownloadFile( GameVersionXMLDev, sFullFilename, false ); // Could throw exception
			// Handlers go on the shared Downloader singleton; each callback removes its own pair
			// so later downloads do not reach these methods.
			Downloader.Instance.AddEventHandlers( XMLDownloadCompleteDev, XMLDownloadErrorDev, null );
			Downloader.Instance.Start();

			// The completion callbacks only promote to PC_PARSING_XML while this state is still
			// set, so an error recorded in the meantime is not overwritten.
			checkState = PatchCheckState.PC_DOWNLOADING_XML;
			isRunning = true;
			checkError = false;
			upToDate = false;
		}

		public void XMLDownloadErrorDev( string errorString )
		{
		}

		/// <summary>
		/// A failed production download is recorded through ThrowError, so the next Update reports
		/// it through ErrorCallback.
		/// </summary>
		public void XMLDownloadError( string errorString)
		{
			ThrowError(errorString);
			Downloader.Instance.RemoveEventHandlers( XMLDownloadComplete, XMLDownloadError, null );
		}

		/// <summary>
		/// A complete status moves on to parsing; any other status falls back to the production
		/// XML, whose results arrive at XMLDownloadComplete and XMLDownloadError.
		/// </summary>
		public void XMLDownloadCompleteDev( DownloadCompleteStatus status, string filenameParam )
		{
			if ( status == DownloadCompleteStatus.DL_STATUS_COMPLETE )
			{
				if( checkState == PatchCheckState.PC_DOWNLOADING_XML )
				{
					checkState = PatchCheckState.PC_PARSING_XML;
				}
				Downloader.Instance.RemoveEventHandlers( XMLDownloadCompleteDev, XMLDownloadErrorDev, null );
			}
			else
			{
				// Not working. Retry with Production XML
				Downloader.Instance.RemoveEventHandlers( XMLDownloadCompleteDev, XMLDownloadErrorDev, null );
				string sFilename = Path.GetFileName( GameVersionXMLProd );
				string sFullFilename = Path.Combine( Path.GetTempPath(), sFilename );
 
				try
				{
					if( File.Exists(sFullFilename) )
						File.Delete(sFullFilename);
				}
				catch(Exception)
				{
				}

				Downloader.Instance.DownloadFile( GameVersionXMLProd, sFullFilename, false ); // Could throw exception
				Downloader.Instance.AddEventHandlers( XMLDownloadComplete, XMLDownloadError, null );
				Downloader.Instance.Start();
			}
		}

		// Prod Version check
		public void XMLDownloadComplete( DownloadCompleteStatus status, string filename )
		{
			// A status other than complete is reported as ErrorBadXML; the handlers are removed in
			// both outcomes.
			if ( status == DownloadCompleteStatus.DL_STATUS_COMPLETE )
			{
				if( checkState == PatchCheckState.PC_DOWNLOADING_XML )
				{
					checkState = PatchCheckState.PC_PARSING_XML;
				}
			}
			else
			{
				ThrowError( "ErrorBadXML" );
				Downloader.Instance.RemoveEventHandlers( XMLDownloadComplete, XMLDownloadError, null );
				return;
			}

			Downloader.Instance.RemoveEventHandlers( XMLDownloadComplete, XMLDownloadError, null );

		}

		/// <summary>
		/// Each call performs at most one step, so a full check takes several calls: parse, version
		/// check, then completion.
		/// </summary>
		public void Update()
		{
			if( isRunning && (checkState != PatchCheckState.PC_IDLE))
			{
				if( checkState == PatchCheckState.PC_PARSING_XML )
				{
					ParseXML();
				}
				else if( checkState == PatchCheckState.PC_CHECKING_VERSION )
				{
					CheckExecutableVersions();
				}
				else if( checkState == PatchCheckState.PC_CHECK_COMPLETE )
				{
					isRunning = false;
					checkError = false;
				}
				else if( checkState == PatchCheckState.PC_ERROR )
				{
					isRunning = false;
					// isRunning is already false here, so the callback fires once per error until
					// a new check sets it again.
					if(ErrorCallback != null)
					{
						ErrorCallback( errorString );
					}
				}
			}
		}

		// Parse the Xml downloaded from the patch server
		public void ParseXML()
		{
			// Current SKU
			string csku = Localization.Instance.GetProductSku();

			// Check dev version first
			string sFilename = Path.GetFileName( GameVersionXMLDev );
			string sFullFilename = Path.Combine( Path.GetTempPath(), sFilename );

			XmlNode rootNode = null;

			try
			{
				// LoadXmlFile throws on a missing or malformed file; the catch leaves rootNode
				// null, which is reported below as ErrorBadXML.
				rootNode = XmlUtil.LoadXmlFile( sFullFilename );

				if( File.Exists(sFullFilename) )
					File.Delete(sFullFilename);
			}
			catch(Exception)
			{
			}

			if( rootNode == null )
			{
				ThrowError( "ErrorBadXML" );
				return;
			}

			// GetChildNode searches descendants depth-first, so these elements need not be direct
			// children.
			XmlNode nPatches = XmlUtil.GetChildNode( rootNode, "SolvitraPatches" );
			if( nPatches == null )
			{
				ThrowError( "ErrorBadXML" );
				return;
			}

			XmlNode nSkus = XmlUtil.GetChildNode( nPatches, "Skus" );
			if( nSkus == null )
			{
				ThrowError( "ErrorBadXML" );
				return;
			}

			// Only Sku elements whose id equals the current SKU are parsed; if several match, all
			// of their releases are appended.
			for( int i=0; i<nSkus.ChildNodes.Count; ++i )
			{
				XmlNode nSku = nSkus.ChildNodes[i];
				if( nSku == null )
				{
					ThrowError( "ErrorBadXML" );
					return;
				}

				if( nSku.Name == "Sku" )
				{
					string sku = XmlUtil.GetAttributeValue( nSku, "id" );
					if( sku == csku )
					{
						ParseGameSkuNode( nSku );
					}
				}
			}

			// Move to the next state
			if( !checkError )
			{
				// ParseGameSkuNode can record an error without returning here, so this test keeps
				// PC_ERROR from being replaced.
				checkState = PatchCheckState.PC_CHECKING_VERSION;
			}
		}

		// Check Execuatables version and set-up any required patches
		public void CheckExecutableVersions()
		{
			// Starts true and is cleared by any patch newer than the installed executable.
			upToDate = true;

			Version gameVer = CheckGameExeVersion();

			if(gameVer == null)
			{
				// A missing executable yields version 0.0, so every patch with a higher version is
				// marked not installed.
				gameVer = new Version();
			}
			// Determine which patches still need to be installed
			if( patches.Count > 0 )
			{
				for( int i=0; i<patches.Count; ++i )
				{
					patches[i].RequiresRestart = false;
					if( gameVer < patches[i].Version  )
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

			// The sort puts the patches in ascending version order, oldest first.
			patches.Sort( delegate( Patch p1, Patch p2 ) { return (p1.Version.CompareTo(p2.Version)); } );

			checkState = PatchCheckState.PC_CHECK_COMPLETE;
		}


		public void ThrowError(string errorCode)
		{
			errorString = errorCode;
			checkError = true;
			checkState = PatchCheckState.PC_ERROR;
		}

		/// <summary>
		/// Each Release child becomes one Patch, taking its version from the release and everything
		/// else from the release's Patch child. Missing attributes come back as empty strings, and
		/// the Version constructor throws on an empty or malformed string.
		/// </summary>
		private void ParseGameSkuNode( XmlNode node )
		{
			XmlNode nReleases = XmlUtil.GetChildNode( node, "Releases" );
			if( nReleases == null )
			{
				ThrowError( "ErrorBadXML" );
				return;
			}

			for( int i=0; i<nReleases.ChildNodes.Count; ++i )
			{
				XmlNode nRelease = nReleases.ChildNodes[i];
				if( nRelease == null )
				{
					ThrowError( "ErrorBadXML" );
					return;
				}

				XmlNode nPatch = XmlUtil.GetChildNode( nRelease, "Patch" );
				if( nPatch == null )
				{
					ThrowError( "ErrorBadXML" );
					return;
				}

				string sVersion					= XmlUtil.GetAttributeValue( nRelease, "version" );
				string sEndVersion				= XmlUtil.GetAttributeValue( nPatch, "endVersion" );
				string sPatchURL				= XmlUtil.GetAttributeValue( nPatch, "patchFile" );
				string sLocalPatchFile			= XmlUtil.GetAttributeValue( nPatch, "localFileName" );
				string sDescription				= XmlUtil.GetAttributeValue( nPatch, "description" );
				string sHash					= XmlUtil.GetAttributeValue( nPatch, "SHA1Hash" );
				string sCommandlineArguments	= XmlUtil.GetAttributeValue( nPatch, "commandlineArguments" );
				string sUpdateType				= XmlUtil.GetAttributeValue( nPatch, "patchType" );

				UpdateType updateType = UpdateType.UT_OPTIONAL;
				// Any patchType other than "mandatory" in any casing, including an empty one,
				// counts as optional.
				if( sUpdateType.ToLower() == "mandatory" )
				{
					updateType = UpdateType.UT_MANDATORY;
				}

				Patch patch				= new Patch();
				patch.Version			= new Version( sVersion );
				patch.EndVersion		= new Version( sEndVersion );
				// Only the file name part of localFileName is kept, so the patch always lands in
				// the temp folder.
				patch.LocalFilename		= Path.Combine( Path.GetTempPath(), Path.GetFileName( sLocalPatchFile ) );
				patch.PatchURL			= sPatchURL;
				patch.DeleteOnCompletion= true;
				patch.UpdateProgress	= true;
				patch.SHA1Hash			= sHash;
				patch.CommandlineArguments = sCommandlineArguments;
				patch.UpdateType		= updateType;
				patch.PatchType			= PatchType.PT_GAME;

				patches.Add(patch);
			}
		}

		public Version CheckGameExeVersion()
		{
			// The version comes from the file version resource of the launcher's configured
			// executable; if the file is absent, ErrorNoGame is recorded and null is returned.
			string executablePath = Path.Combine( GameLauncher.Instance.ExecutablePath, GameLauncher.Instance.ExecutableName );
			Version gameVer = null;
			
			if(File.Exists(executablePath))
			{
				FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(executablePath);
				gameVer = new Version( versionInfo.FileMajorPart, versionInfo.FileMinorPart, versionInfo.FileBuildPart, versionInfo.FilePrivatePart ); 
			}
			else
			{
				ThrowError( "ErrorNoGame" );
			}

			return gameVer;
		}
	}
}
