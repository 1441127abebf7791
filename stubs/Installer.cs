// Stand-in for a downloaded patch installer (game, launcher, online-services client, DLC):
// appends its arguments as one line to "<own path>.args" and exits 0.
using System;
using System.IO;
using System.Reflection;

class Installer
{
    static int Main(string[] args)
    {
        string self = Assembly.GetExecutingAssembly().Location;
        File.AppendAllText(self + ".args", string.Join(" ", args) + Environment.NewLine);
        return 0;
    }
}
