/*
 * Runs copies of a small installer program through an Installer and checks which of its three
 * callbacks fires. Each callback writes one string into outcome, so a single equality assertion
 * shows both which callback ran and its arguments. RunUntilOutcome adds the patch and pumps Update
 * until outcome is set.
 */
using System;
using System.IO;
using Xunit;

namespace DownloadManager.Tests
{
    public class InstallerTests
    {
        private readonly Installer installer = new Installer();
        private string outcome;

        public InstallerTests()
        {
            installer.InstallCompleteCallback += delegate(bool succeeded, string localFilename, string friendlyName, string skuName, int exitCode)
            {
                // A run that exits with code 0 gives, for example, "complete True <friendly name>
                // dlc1 0".
                outcome = string.Format("complete {0} {1} {2} {3}", succeeded, friendlyName, skuName, exitCode);
            };
            installer.InstallErrorCallback += delegate(string localFilename, string friendlyName, string errorCode)
            {
                outcome = "error " + errorCode;
            };
            installer.InstallRestartCallback += delegate { outcome = "restart"; };
        }

        private static Patch CopyOfInstaller(string name, PatchType type)
        {
            Patch patch = new Patch();
            patch.LocalFilename = Path.Combine(Path.GetTempPath(), name);
            // Any earlier copy is overwritten, and the .args file is deleted because the copied
            // program appends to it, so afterwards it holds only this run's arguments.
            File.Copy(StandIns.InstallerExe, patch.LocalFilename, true);
            File.Delete(patch.LocalFilename + ".args");
            patch.CommandlineArguments = "/silent";
            patch.SkuName = "dlc1";
            patch.DeleteOnCompletion = true;
            patch.PatchType = type;
            patch.Version = new Version(1, 0, 2675, 0);
            return patch;
        }

        private void RunUntilOutcome(Patch patch)
        {
            installer.AddInstallPatch(patch, true);
            // Installing already reads true straight after adding, before any Update call.
            Assert.True(installer.Installing);
            StandIns.WaitFor(() => outcome != null, installer.Update);
        }

        [Fact]
        public void RunsThePatchInstallerWithItsArgumentsAndDeletesIt()
        {
            Patch patch = CopyOfInstaller("installer-ok.exe", PatchType.PT_GAME);

            RunUntilOutcome(patch);

            string friendlyName = UpdateChecker.Instance.GetPatchTypeString(patch);
            Assert.Equal("complete True " + friendlyName + " dlc1 0", outcome);
            Assert.Equal("/silent" + Environment.NewLine, File.ReadAllText(patch.LocalFilename + ".args"));
            // The installer file is gone because CopyOfInstaller sets DeleteOnCompletion.
            Assert.False(File.Exists(patch.LocalFilename));
            Assert.False(installer.Installing);
        }

        [Fact]
        public void AFailingOrMissingInstallerIsAnInstallError()
        {
            Patch failing = new Patch();
            failing.LocalFilename = Path.Combine(Path.GetTempPath(), "installer-fails.sh");
            File.WriteAllText(failing.LocalFilename, "#!/bin/sh\nexit 3\n");
            // The script must be executable to start, so the first error comes from its exit code
            // of 3 and not from a failure to start.
            System.Diagnostics.Process.Start("chmod", "+x " + failing.LocalFilename).WaitForExit();
            RunUntilOutcome(failing);
            Assert.Equal("error ErrorInstalling", outcome);
            Assert.False(installer.Installing);

            // Reset so the second wait does not end at once on the first outcome.
            outcome = null;
            Patch missing = new Patch();
            missing.LocalFilename = Path.Combine(Path.GetTempPath(), "no-such-installer.exe");
            RunUntilOutcome(missing);
            Assert.Equal("error ErrorInstalling", outcome);
        }

        [Fact]
        public void ALauncherPatchAsksForARestartAsSoonAsItStarts()
        {
            Patch patch = CopyOfInstaller("launcher-patch.exe", PatchType.PT_LAUNCHER);

            RunUntilOutcome(patch);

            // The last callback seen is the restart one, not the complete one, and Installing is
            // false again afterwards.
            Assert.Equal("restart", outcome);
            Assert.False(installer.Installing);
        }
    }
}
