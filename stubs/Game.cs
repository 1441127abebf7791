// Stand-in for the installed game: built as LANoire.exe (whose file version the game patch
// check reads) and LANLauncher.exe (which the launcher starts). It records its working folder in
// "<own path>.cwd" and its arguments in "<own path>.args", stays up for 5 seconds and exits 0.
using System;
using System.IO;
using System.Reflection;
using System.Threading;

[assembly: AssemblyFileVersion("1.0.2663.0")]

class Game
{
    static int Main(string[] args)
    {
        string self = Assembly.GetExecutingAssembly().Location;
        File.WriteAllText(self + ".cwd", Environment.CurrentDirectory);
        File.WriteAllText(self + ".args", string.Join(" ", args) + Environment.NewLine);
        Thread.Sleep(5000);
        return 0;
    }
}
