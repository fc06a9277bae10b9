// Stand-in for the driver package installer tool (dpinst32.exe and dpinst64.exe) on Linux under
// Mono. It takes only /u "<inf>" /s /d: it prints its call, and uninstalls the driver package by
// deleting the driver-store folder that holds the INF.
using System;
using System.IO;
using System.Reflection;

namespace Dpinst
{
    class Program
    {
        static int Main(string[] args)
        {
            string name = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
            Console.WriteLine(name + " " + string.Join(" ", Array.ConvertAll(args, arg => arg.StartsWith("/") ? arg : "\"" + arg + "\"")));
            if (args.Length != 4 || args[0] != "/u" || args[2] != "/s" || args[3] != "/d" || !File.Exists(args[1]))
                return 1;
            Directory.Delete(Path.GetDirectoryName(args[1]), true);
            return 0;
        }
    }
}
