// Stand-in for the registry entries a game install writes on a player's PC.
// Usage: mono SetRegistry.exe "HKEY_LOCAL_MACHINE\SOFTWARE\..." Name Value
using System;
using Microsoft.Win32;

class SetRegistry
{
    static int Main(string[] args)
    {
        if (args.Length != 3)
        {
            Console.Error.WriteLine("usage: SetRegistry.exe <key> <name> <value>");
            return 2;
        }
        Registry.SetValue(args[0], args[1], args[2]);
        return 0;
    }
}
