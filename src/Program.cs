/*
 * Runs the launcher as a single instance. A second copy hands over to the first and quits.
 * Otherwise Main wires the idle and exit hooks, initializes the launcher with the joined
 * arguments, and runs a formless message loop until LauncherApp raises its exit callback.
 */
using System;
using System.Windows.Forms;

namespace DownloadManager
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (!SingleInstance.Start())
            {
                SingleInstance.ShowFirstInstance();
                return;
            }
            
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // LauncherApp.Update is driven by the idle event, so it runs each time the loop has
            // drained its pending messages.
            Application.Idle += new EventHandler(Application_Idle);

            LauncherApp.ExitCallback += new ExitAppCallback(Application_Exit);

            string argumentString = "";
            // Arguments are joined with a trailing space, e.g. {"-a","b"} becomes "-a b ".
            for(int i = 0; i < args.Length; i++)
            {
                argumentString += args[i] + " ";
            }

            GameLauncher.Instance.Init(argumentString);

            LauncherApp.Init();
            
            //Run the WinForms Message Loop
            Application.Run();

            SingleInstance.Stop();
        }

        private static void Application_Idle(object sender, EventArgs e)
        {
            LauncherApp.Update();
        }

        private static void Application_Exit()
        {
            Application.Exit();
        }        
    }
}
