/*
 * Covers the smaller pieces one class each: localised strings and culture mapping, the XmlUtil
 * helpers, starting the game through GameLauncher, and how SingleInstance tells the first launcher
 * about a second one.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using Xunit;

namespace DownloadManager.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void StringsComeFromTheResourceOfTheCurrentCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // A new Localization is built after each culture change, so its strings follow the
                // culture that was current when it was constructed.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                Assert.Equal("Download Manager", new Localization().GetString("DownloaderTitle"));
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Localization german = new Localization();
                Assert.Equal("LAN Patcher", german.GetString("DownloaderTitle"));
                Assert.Equal("Internet Connection Unavailable.\nContinuing in offline mode.", german.GetString("NoInternet"));
            }
            finally
            {
                // The thread's culture is restored so later tests on the same thread are
                // unaffected.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void CultureNamesMapByPrefixAndFallBackToEnglish()
        {
            // Only the language prefix counts: "it-ch" maps to "it-IT" and "pt-pt" to "pt-BR",
            // while "zh-cn" gets "en-US".
            Assert.Equal("it-IT", Localization.Instance.GetFullCultureName("it-ch"));
            Assert.Equal("pt-BR", Localization.Instance.GetFullCultureName("pt-pt"));
            Assert.Equal("en-US", Localization.Instance.GetFullCultureName("zh-cn"));
        }

        [Fact]
        public void TheFormImagesLoad()
        {
            Assert.NotNull(Properties.Resources.MP3_PC_Launcher_DLManager);
            Assert.NotNull(Properties.Resources.MP3_PC_Launcher_ErrorMessage);
            Assert.NotNull(Properties.Resources.MP3_PC_Launcher_UPDATES);
        }
    }

    public class XmlUtilTests
    {
        [Fact]
        public void ChildNodesAreFoundDepthFirstAndMissingAttributesAreEmpty()
        {
            XmlNode root = XmlUtil.LoadXmlFromText("<?xml version='1.0'?><a><b><c id='deep'/></b><c id='direct'/></a>");

            Assert.Equal(XmlNodeType.Document, root.NodeType);
            // The search is depth-first, so the c inside b is met before the direct child c and
            // "deep" is found.
            XmlNode c = XmlUtil.GetChildNode(root, "c");
            Assert.Equal("deep", XmlUtil.GetAttributeValue(c, "id"));
            Assert.Equal("", XmlUtil.GetAttributeValue(c, "missing"));
            Assert.Null(XmlUtil.GetChildNode(root, "d"));
            Assert.Null(XmlUtil.LoadXmlFile(""));
        }
    }

    public class GameLauncherTests
    {
        [Fact]
        public void TheGameStartsInItsFolderWithTheLauncherArgumentsAfterSkipPatchCheck()
        {
            string argsFile = Path.Combine(StandIns.GameFolder, "LANLauncher.exe.args");
            File.Delete(argsFile);
            GameLauncher launcher = new GameLauncher();
            launcher.Init("-windowed -lang de ");

            Assert.True(launcher.LaunchGame(false));
            // The game writes its .cwd file before its .args file, so once .args exists both can
            // be read.
            StandIns.WaitFor(() => File.Exists(argsFile));

            // StartsWith allows for whatever follows the arguments in the file, such as its
            // trailing newline.
            Assert.StartsWith("-SkipPatchCheck -windowed -lang de", File.ReadAllText(argsFile));
            // Shows that the game was started with its own folder as the working directory.
            Assert.Equal(StandIns.GameFolder, File.ReadAllText(Path.Combine(StandIns.GameFolder, "LANLauncher.exe.cwd")));
        }

        [Fact]
        public void AGameLauncherThatCannotStartRaisesErrorGameRun()
        {
            StandIns.WithGameFolder(StandIns.GameWithoutLauncher(), delegate
            {
                string error = null;
                GameLauncher launcher = new GameLauncher();
                launcher.LauncherErrorCallback += delegate(string code) { error = code; };

                Assert.False(launcher.LaunchGame(false));
                Assert.Equal("ErrorGameRun", error);
            });
        }
    }

    public class SingleInstanceTests
    {
        [Fact]
        public void ASecondLauncherEndsAndTheFirstIsTold()
        {
            // This process must hold the instance first, so the launcher started next is the
            // second one.
            Assert.True(SingleInstance.Start());
            try
            {
                // The flag is static and is set by a second start; clearing it first means only
                // this test's second launcher can set it.
                LauncherApp.ShowMultipleInstanceError = false;
                Process second = Process.Start(typeof(LauncherApp).Assembly.Location);
                Assert.True(second.WaitForExit(30000));

                // The flag has to be raised in this process, not in the one that has already
                // exited.
                StandIns.WaitFor(() => LauncherApp.ShowMultipleInstanceError);
            }
            finally
            {
                // Stop releases the instance, and the flag is cleared for later tests.
                SingleInstance.Stop();
                LauncherApp.ShowMultipleInstanceError = false;
            }
        }
    }
}
