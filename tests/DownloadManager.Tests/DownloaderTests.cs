/*
 * Runs real downloads through the shared Downloader singleton and checks what its three callbacks
 * report and what lands on disk. The constructor registers handlers that copy each callback's
 * arguments into fields, Download queues one Patch and pumps the downloader until the complete
 * handler has set status, and each test then asserts on status, error, progress and the file.
 * Expected bytes are read straight from the served folder, so a match means the whole file arrived
 * intact.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using Xunit;

namespace DownloadManager.Tests
{
    /// <summary>
    /// Downloads through Downloader from the stand-in patch server.
    /// </summary>
    public class DownloaderTests : IDisposable
    {
        /// <summary>
        /// Stays null until the complete callback fires; Download waits on exactly this.
        /// </summary>
        private DownloadCompleteStatus? status;
        private string localFilename;
        private string error;
        private int progress;

        /// <summary>
        /// Kept in fields so Dispose can hand the same delegate instances back to
        /// RemoveEventHandlers; xUnit builds a new instance per test, and the singleton would
        /// otherwise keep calling handlers of finished tests.
        /// </summary>
        private readonly DownloadComplete completeHandler;
        private readonly DownloadError errorHandler;
        private readonly DownloadProgress progressHandler;

        public DownloaderTests()
        {
            completeHandler = delegate(DownloadCompleteStatus s, string f) { localFilename = f; status = s; };
            errorHandler = delegate(string e) { error = e; };
            progressHandler = delegate(int p) { progress = p; };
            Downloader.Instance.Init();
            Downloader.Instance.AddEventHandlers(completeHandler, errorHandler, progressHandler);
        }

        public void Dispose()
        {
            Downloader.Instance.RemoveEventHandlers(completeHandler, errorHandler, progressHandler);
        }

        private void Download(Patch patch)
        {
            Downloader.Instance.DownloadPatch(patch);
            Downloader.Instance.Start();
            // Downloader.Instance.Update is handed to WaitFor as the step to run while waiting;
            // the wait ends once the complete handler sets status, for success and failure alike.
            StandIns.WaitFor(() => status != null, Downloader.Instance.Update);
        }

        private static Patch GamePatch(string sha1Hash)
        {
            Patch patch = new Patch();
            patch.PatchURL = "https://patches.example/prod/lan/lanoire_patch.exe";
            patch.LocalFilename = Path.Combine(Path.GetTempPath(), "downloaded_patch.exe");
            patch.UpdateProgress = true;
            patch.SHA1Hash = sha1Hash;
            // Any earlier file is deleted because an existing file is resumed, as
            // APartDownloadedPatchIsResumed shows.
            File.Delete(patch.LocalFilename);
            return patch;
        }

        private static byte[] Served(string path)
        {
            return File.ReadAllBytes(Path.Combine(StandIns.Out, "www", path));
        }

        [Fact]
        public void ATokenDownloadsFromTheDlcServiceIntoTheTempFolder()
        {
            // Only a token and a SKU are set, with no URL or local name: the file comes from the
            // dlc folder and is saved in the temp folder as the token plus ".exe".
            Patch dlc = new Patch();
            dlc.DownloadToken = "standin-dlc";
            dlc.SkuName = "dlc1";
            dlc.UpdateProgress = true;
            File.Delete(Path.Combine(Path.GetTempPath(), "standin-dlc.exe"));

            Download(dlc);

            Assert.Equal(DownloadCompleteStatus.DL_STATUS_COMPLETE, status);
            Assert.Equal(Path.Combine(Path.GetTempPath(), "standin-dlc.exe"), localFilename);
            Assert.Equal(Served("dlc/standin-dlc"), File.ReadAllBytes(localFilename));
            Assert.Equal(100, progress);
        }

        [Fact]
        public void APatchWhoseHashDoesNotMatchIsRefusedAndDeleted()
        {
            Patch patch = GamePatch("not the hash");

            Download(patch);

            // A hash mismatch reports DL_STATUS_BAD_CRC with the error key rather than its
            // localised text, and removes the file it wrote.
            Assert.Equal(DownloadCompleteStatus.DL_STATUS_BAD_CRC, status);
            Assert.Equal("ErrorBadCRC", error);
            Assert.False(File.Exists(patch.LocalFilename));
        }

        [Fact]
        public void APartDownloadedPatchIsResumed()
        {
            byte[] served = Served("prod/lan/lanoire_patch.exe");
            // The expected hash is the Base64 SHA-1 of the whole served file, so completing also
            // shows that the resumed file hashes the same as the full one.
            Patch patch = GamePatch(Convert.ToBase64String(SHA1.Create().ComputeHash(served)));
            using (FileStream part = File.Create(patch.LocalFilename))
            {
                // Only the first half is written, e.g. 500 of a 1000-byte file, so the download
                // must fetch the rest.
                part.Write(served, 0, served.Length / 2);
            }

            Download(patch);

            Assert.Equal(DownloadCompleteStatus.DL_STATUS_COMPLETE, status);
            Assert.Equal(served, File.ReadAllBytes(patch.LocalFilename));
        }

        /// <summary>
        /// A part of another file lies in place. A server on this machine refuses HEAD, so the size
        /// is unknown, and answers every GET with the whole file.
        /// </summary>
        [Fact]
        public void APartFileIsReplacedWhenTheServerGivesNoSize()
        {
            byte[] served = Served("prod/lan/lanoire_patch.exe");
            // Binding to port 0 lets the OS pick a free port; the listener is stopped again so
            // HttpListener can take that port.
            TcpListener portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)portFinder.LocalEndpoint).Port + "/";
            portFinder.Stop();
            HttpListener server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            Thread serving = new Thread(delegate()
            {
                try
                {
                    while (true)
                    {
                        // GetContext throws once server.Close runs in the finally below, and the
                        // catch then ends the thread.
                        HttpListenerContext context = server.GetContext();
                        if (context.Request.HttpMethod == "HEAD")
                        {
                            context.Response.StatusCode = 405;
                        }
                        else
                        {
                            // Every GET gets the whole file, even one asking for a range, so a
                            // resume that kept the part would end at 1.5 times the file's length.
                            context.Response.ContentLength64 = served.Length;
                            context.Response.OutputStream.Write(served, 0, served.Length);
                        }
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // The server was closed.
                }
            });
            serving.IsBackground = true;
            serving.Start();
            Patch patch = GamePatch("");
            patch.PatchURL = url + "lanoire_patch.exe";
            // The part file is half the served length in zero bytes, so neither its size nor its
            // content matches the served file.
            File.WriteAllBytes(patch.LocalFilename, new byte[served.Length / 2]);
            try
            {
                Download(patch);
            }
            finally
            {
                server.Close();
            }

            Assert.Equal(DownloadCompleteStatus.DL_STATUS_COMPLETE, status);
            Assert.Equal(served, File.ReadAllBytes(patch.LocalFilename));
        }

        [Fact]
        public void AMissingFileIsATransferError()
        {
            Patch patch = GamePatch("");
            patch.PatchURL = "https://patches.example/prod/lan/no_such_patch.exe";

            Download(patch);

            Assert.Equal(DownloadCompleteStatus.DL_STATUS_ERROR, status);
            Assert.Equal("ErrorTransfer", error);
        }
    }
}
