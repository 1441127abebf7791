/*
 * Checks how the game and launcher checks parse patch lists written to the temp folder, then runs
 * the whole UpdateChecker against the served lists. Releases builds a list with a decoy Sku
 * followed by the product's Sku, and each given version becomes one release holding one patch.
 * ParseXML reads the list, and CheckExecutableVersions compares it with the installed files.
 * RunUpdateCheck pumps both Downloader and UpdateChecker until the check ends.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace DownloadManager.Tests
{
    public class PatchCheckTests
    {
        private static string Releases(params string[] versions)
        {
            string releases = "";
            foreach (string version in versions)
            {
                // Each release holds one patch whose endVersion equals the release version;
                // "1.0.2675.0", for example, gives patchFile …/p1.0.2675.0.exe and local name
                // sub/p1.0.2675.0.exe.
                releases += "<Release version='" + version + "'><Patch endVersion='" + version + "' patchFile='https://patches.example/p" + version +
                    ".exe' localFileName='sub/p" + version + ".exe' commandlineArguments='/silent' patchType='Mandatory' SHA1Hash='abc'/></Release>";
            }
            // The first Sku holds a 9.0 release that no assertion expects, so passing tests show
            // that the check reads the Sku named by GetProductSku and not the first one.
            return "<SolvitraPatches><Skus><Sku id='english'><Releases><Release version='9.0'><Patch/></Release></Releases></Sku>" +
                "<Sku id='" + Localization.Instance.GetProductSku() + "'><Releases>" + releases + "</Releases></Sku></Skus></SolvitraPatches>";
        }

        private static void WriteList(string name, string xml)
        {
            // ParseXML is called with no download before it, so the tests rely on it reading the
            // list from this temp path.
            File.WriteAllText(Path.Combine(Path.GetTempPath(), name), xml);
        }

        [Fact]
        public void GamePatchesNewerThanTheGameAreToInstallInVersionOrder()
        {
            GameLauncher.Instance.Init("");
            GamePatchCheck check = new GamePatchCheck();
            // Listed newest first on purpose, because the result is expected in ascending version
            // order.
            WriteList("lanoire_version.xml", Releases("1.0.2675.0", "1.0.2600.0"));

            check.ParseXML();
            check.CheckExecutableVersions();

            Assert.Equal(PatchCheckState.PC_CHECK_COMPLETE, check.CheckState);
            Assert.False(check.UpToDate);
            Assert.Equal(2, check.Patches.Count);
            Assert.Equal(new Version("1.0.2600.0"), check.Patches[0].Version);
            // With the game at file version 1.0.2663.0, 1.0.2600.0 is below it and is marked
            // installed but still kept in the list, while 1.0.2675.0 is above it and is left to
            // install.
            Assert.True(check.Patches[0].Installed);
            Patch patch = check.Patches[1];
            Assert.False(patch.Installed);
            Assert.Equal(UpdateType.UT_MANDATORY, patch.UpdateType);
            // The "sub/" folder part of localFileName is dropped, so the file goes straight into
            // the temp folder.
            Assert.Equal(Path.Combine(Path.GetTempPath(), "p1.0.2675.0.exe"), patch.LocalFilename);
            Assert.Equal("/silent", patch.CommandlineArguments);
            Assert.Equal("abc", patch.SHA1Hash);
        }

        [Fact]
        public void OnlyTheNewestLauncherPatchIsKept()
        {
            LauncherPatchCheck check = new LauncherPatchCheck();
            WriteList("launcher_version.xml", Releases("2.0.0.0", "0.9.0.0", "1.5.0.0"));

            check.ParseXML();
            check.CheckExecutableVersions();

            Patch patch = Assert.Single(check.Patches);
            Assert.Equal(new Version("2.0.0.0"), patch.Version);
            Assert.False(patch.Installed);
            Assert.Equal(PatchType.PT_LAUNCHER, patch.PatchType);
            // The list's '/silent' is replaced by the launcher check's own arguments.
            Assert.Equal("/Silent /waitforprocess LANPatcher.exe", patch.CommandlineArguments);
        }

        [Fact]
        public void AListWithoutSkusIsBadXml()
        {
            GamePatchCheck check = new GamePatchCheck();
            WriteList("lanoire_version.xml", "<SolvitraPatches/>");

            // ParseXML alone reports the error, with no version check needed.
            check.ParseXML();

            Assert.Equal(PatchCheckState.PC_ERROR, check.CheckState);
            Assert.Equal("ErrorBadXML", check.Error);
        }

        /// <summary>
        /// Runs the three checks against the stand-in server as the launcher does; returns whether
        /// updates were found (null when the run ended without completing) and their type.
        /// </summary>
        private static Tuple<bool?, UpdateType> RunUpdateCheck()
        {
            GameLauncher.Instance.Init("");
            Downloader.Instance.Init();
            // Stays null unless the completion callback fires, which tells a finished check apart
            // from one that ended without reporting.
            bool? updatesAvailable = null;
            UpdateType updateType = UpdateType.UT_OPTIONAL;
            UpdateCheckComplete complete = delegate(bool available, UpdateType type) { updatesAvailable = available; updateType = type; };
            // UpdateChecker is a singleton shared across tests, so the handler is removed in the
            // finally even when the wait throws.
            UpdateChecker.Instance.PatchCheckCompleteCallback += complete;
            try
            {
                UpdateChecker.Instance.CheckForUpdates();
                // The check ends when IsCheckingUpdates turns false; until then each step runs one
                // Update of the downloader and then one of the checker.
                StandIns.WaitFor(() => !UpdateChecker.Instance.IsCheckingUpdates, delegate
                {
                    Downloader.Instance.Update();
                    UpdateChecker.Instance.Update();
                });
            }
            finally
            {
                UpdateChecker.Instance.PatchCheckCompleteCallback -= complete;
            }
            return Tuple.Create(updatesAvailable, updateType);
        }

        /// <summary>
        /// Against the stand-in server: the launcher is up to date, the online-services client and
        /// the game each have one patch, and the online-services patch is mandatory.
        /// </summary>
        [Fact]
        public void UpdateCheckerGathersThePatchesOfAllThreeChecks()
        {
            Tuple<bool?, UpdateType> result = RunUpdateCheck();

            Assert.True(result.Item1);
            Assert.Equal(UpdateType.UT_MANDATORY, result.Item2);
            // The online-services patch comes before the game patch, and the launcher adds none.
            Assert.Equal(new[] { PatchType.PT_SCUI, PatchType.PT_GAME },
                UpdateChecker.Instance.PatchesToInstall.ConvertAll(p => p.PatchType).ToArray());
            Patch onlineServices = UpdateChecker.Instance.PatchesToInstall[0];
            Assert.Equal(new Version("1.0.1.0"), onlineServices.Version);
            // It is saved in the temp folder as sc_installer.exe, the same name whose .args file
            // LauncherTests checks.
            Assert.Equal(Path.Combine(Path.GetTempPath(), "sc_installer.exe"), onlineServices.LocalFilename);
        }

        /// <summary>
        /// Without the online-services client's registry entries, its patch is needed.
        /// </summary>
        [Fact]
        public void AnOnlineServicesClientThatIsNotInstalledGetsItsPatch()
        {
            const string key = "SOFTWARE\\Solvitra Games\\Solvitra Games Social Club";
            // Both values are read before the key is deleted, so the finally block can write them
            // back for later tests.
            string folder = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\" + key, "InstallFolder", null);
            string version = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\" + key, "Version", null);
            Registry.LocalMachine.DeleteSubKeyTree(key);
            try
            {
                Tuple<bool?, UpdateType> result = RunUpdateCheck();

                Assert.True(result.Item1);
                Assert.Equal(PatchType.PT_SCUI, UpdateChecker.Instance.PatchesToInstall[0].PatchType);
            }
            finally
            {
                // CreateSubKey recreates the deleted key, and Flush writes it out before other
                // tests read it.
                using (RegistryKey restored = Registry.LocalMachine.CreateSubKey(key))
                {
                    restored.SetValue("InstallFolder", folder);
                    restored.SetValue("Version", version);
                    restored.Flush();
                }
            }
        }

        /// <summary>
        /// Dev launcher and game lists are served (the dev game patch optional) and no dev
        /// online-services list: each check reads its own list.
        /// </summary>
        [Fact]
        public void ServedDevListsAreUsedAndTheOnlineServicesCheckFallsBackToProd()
        {
            string prod = Path.Combine(StandIns.Out, "www", "prod", "lan");
            string dev = Path.Combine(StandIns.Out, "www", "dev", "lan");
            Directory.CreateDirectory(dev);
            File.Copy(Path.Combine(prod, "launcher_version.xml"), Path.Combine(dev, "launcher_version.xml"), true);
            // Only the game list is changed: replacing "mandatory" with "optional" makes its patch
            // optional, and the case-sensitive Replace affects only lowercase occurrences.
            File.WriteAllText(Path.Combine(dev, "lanoire_version.xml"),
                File.ReadAllText(Path.Combine(prod, "lanoire_version.xml")).Replace("mandatory", "optional"));
            try
            {
                Tuple<bool?, UpdateType> result = RunUpdateCheck();

                Assert.True(result.Item1);
                // No dev online-services list exists, so the first patch comes from the prod list
                // and stays mandatory, while the second comes from the dev game list and is
                // optional.
                Assert.Equal(new[] { UpdateType.UT_MANDATORY, UpdateType.UT_OPTIONAL },
                    UpdateChecker.Instance.PatchesToInstall.ConvertAll(p => p.UpdateType).ToArray());
                Assert.Equal(PatchType.PT_GAME, UpdateChecker.Instance.PatchesToInstall[1].PatchType);
            }
            finally
            {
                // The dev folder is removed so that later checks find only the prod lists.
                Directory.Delete(Path.Combine(StandIns.Out, "www", "dev"), true);
            }
        }
    }
}
