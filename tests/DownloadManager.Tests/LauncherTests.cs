/*
 * Runs the whole launcher end to end and asserts on the dialogs it showed and the files the
 * installers and the game left. LauncherRun.InNewDomain creates an AppDomain, builds a LauncherRun
 * inside it and calls Run there. Run starts Main on one thread while a second thread polls the
 * open forms every 200 ms and answers each one on its UI thread through BeginInvoke. The recorded
 * dialogs come back as strings once Main returns, and the domain is then unloaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DownloadManager.Tests
{
    /// <summary>
    /// Runs the program's own Main in a fresh AppDomain, so its singletons start new, and answers
    /// its dialogs from another thread. Each dialog is recorded as its type, then the texts of its
    /// visible labels and buttons.
    /// </summary>
    public class LauncherRun : MarshalByRefObject
    {
        private readonly List<string> dialogs = new List<string>();
        /// <summary>
        /// Marked volatile because the answerer thread reads it in its loop while Run's thread
        /// clears it.
        /// </summary>
        private volatile bool running;
        private bool secondStart;

        public string[] Run(string[] args, DialogResult updateAnswer, DialogResult errorAnswer)
        {
            running = true;
            Thread answerer = new Thread(delegate()
            {
                while (running)
                {
                    Thread.Sleep(200);
                    try
                    {
                        // The forms are copied to a list first; if the collection changes during
                        // the copy, or BeginInvoke meets a form without a handle, the
                        // InvalidOperationException is swallowed and the next poll tries again.
                        foreach (Form form in new List<Form>(Application.OpenForms.Cast()))
                        {
                            DialogResult answer = (form is frmUpdate) ? updateAnswer : errorAnswer;
                            // Answer touches the form, so it is marshalled to the form's own
                            // thread instead of being called from this one.
                            form.BeginInvoke((MethodInvoker)delegate { Answer(form, answer); });
                        }
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
            });
            answerer.IsBackground = true;
            answerer.Start();

            Thread main = new Thread(delegate() { typeof(LauncherApp).Assembly.EntryPoint.Invoke(null, new object[] { args }); });
            main.Start();
            // After 90 seconds the run fails with the dialogs recorded so far, which shows where
            // the launcher stopped.
            bool ended = main.Join(TimeSpan.FromSeconds(90));
            running = false;
            if (!ended)
            {
                throw new TimeoutException("the launcher did not end: " + string.Join(", ", dialogs));
            }
            return dialogs.ToArray();
        }

        private void Answer(Form form, DialogResult answer)
        {
            // Modeless and not-yet-shown forms are skipped, because setting DialogResult closes
            // only a modal dialog.
            if (!form.Modal || !form.Visible)
            {
                return;
            }
            if (answer == DialogResult.None)
            {
                // Left open: a second launcher starts while the dialog is up.
                if (!secondStart)
                {
                    secondStart = true;
                    // Setting this flag stands for a second start; it is done once, and the
                    // unanswered dialog is never recorded.
                    LauncherApp.ShowMultipleInstanceError = true;
                }
                return;
            }
            string record = form.GetType().Name;
            foreach (Control control in form.Controls)
            {
                // Only controls whose type is exactly Label count, so subclasses such as LinkLabel
                // are left out; a hidden button, such as offline play on a mandatory prompt, is
                // also left out.
                if (control.Visible && (control is Button || control.GetType() == typeof(Label)))
                {
                    record += "|" + control.Text;
                }
            }
            dialogs.Add(record);
            form.DialogResult = answer;
        }

        public static string[] InNewDomain(string[] args, DialogResult updateAnswer, DialogResult errorAnswer)
        {
            // Reusing this domain's setup information lets the new domain load the same
            // assemblies.
            AppDomain domain = AppDomain.CreateDomain("launcher", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // LauncherRun derives from MarshalByRefObject, so this returns a proxy and Run
                // executes inside the new domain; only the string array comes back.
                LauncherRun run = (LauncherRun)domain.CreateInstanceAndUnwrap(typeof(LauncherRun).Assembly.FullName, typeof(LauncherRun).FullName);
                return run.Run(args, updateAnswer, errorAnswer);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }

    internal static class FormCollectionExtensions
    {
        /// <summary>
        /// Yields each form as a Form, so the non-generic FormCollection can fill a
        /// List&lt;Form&gt;.
        /// </summary>
        public static IEnumerable<Form> Cast(this FormCollection forms)
        {
            foreach (Form form in forms)
            {
                yield return form;
            }
        }
    }

    public class LauncherTests
    {
        /// <summary>
        /// Expected texts come from the same localisation keys the dialogs use, not from literals.
        /// </summary>
        private static string S(string code)
        {
            return Localization.Instance.GetString(code);
        }

        [Fact]
        public void StartChecksPromptsDownloadsInstallsAndRunsTheGame()
        {
            string gameArgs = Path.Combine(StandIns.GameFolder, "LANLauncher.exe.args");
            string[] installerArgs = { Path.Combine(Path.GetTempPath(), "sc_installer.exe.args"), Path.Combine(Path.GetTempPath(), "lanoire_patch.exe.args") };
            foreach (string file in new[] { gameArgs, installerArgs[0], installerArgs[1] })
            {
                File.Delete(file);
            }

            // OK accepts the update prompt, and Cancel answers any error dialog.
            string[] dialogs = LauncherRun.InNewDomain(new[] { "-windowed" }, DialogResult.OK, DialogResult.Cancel);

            // The game patch is mandatory: no offline play is offered.
            Assert.Equal(new[] { "frmUpdate|" + S("UpdateRequiredInfo") + "|" + S("ButtonUpdate") + "|" + S("ButtonCancel") }, dialogs);
            foreach (string file in installerArgs)
            {
                Assert.Equal("/silent" + Environment.NewLine, File.ReadAllText(file));
                Assert.False(File.Exists(file.Substring(0, file.Length - ".args".Length)), "the patch is deleted after its install");
            }
            // The launcher's own argument follows -SkipPatchCheck on the game's command line.
            Assert.Equal("-SkipPatchCheck -windowed" + Environment.NewLine, File.ReadAllText(gameArgs));
        }

        [Fact]
        public void AGameThatCannotStartShowsTheErrorDialog()
        {
            string[] dialogs = null;
            StandIns.WithGameFolder(StandIns.GameWithoutLauncher(), delegate
            {
                dialogs = LauncherRun.InNewDomain(new string[0], DialogResult.OK, DialogResult.Cancel);
            });

            Assert.Equal(new[]
            {
                "frmUpdate|" + S("UpdateRequiredInfo") + "|" + S("ButtonUpdate") + "|" + S("ButtonCancel"),
                "frmError|" + S("ErrorGameRun") + "|" + S("ButtonOK"),
            }, dialogs);
        }

        [Fact]
        public void ASecondStartDuringThePromptShowsMultipleInstances()
        {
            // None leaves the update prompt unanswered, which Answer turns into a second start;
            // only the multiple-instance error is then recorded.
            string[] dialogs = LauncherRun.InNewDomain(new string[0], DialogResult.None, DialogResult.Cancel);

            Assert.Equal(new[] { "frmError|" + S("MultipleInstances") + "|" + S("ButtonOK") }, dialogs);
        }
    }
}
