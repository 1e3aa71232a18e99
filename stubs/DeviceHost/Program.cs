// Stands in for the Android device that runs the app: the start command. Options:
//   --data FOLDER   the app's data folder (its database, secure storage, preferences and files)
//   --server URL    the server the app talks to (sets NORMETIX_INFORMATION_URL for this process)
// Then the device reads lines from standard input (see Device).
using System;
using System.IO;

namespace DeviceHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Options(args);
            new Device(Console.In, Console.Out, Console.IsInputRedirected).Run();
        }

        public static void Options(string[] args)
        {
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--data")
                    Plugins.Device.DataFolder = Path.GetFullPath(args[i + 1]);
                else if (args[i] == "--server")
                {
                    var url = args[i + 1].TrimEnd('/');
                    Environment.SetEnvironmentVariable("NORMETIX_INFORMATION_URL", url.EndsWith(".asmx") ? url : url + "/information.asmx");
                }
            }
            // Android's own folders (the app's files, preferences, external files) are in the data folder too.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.GetFullPath(Plugins.Device.DataFolder));
        }
    }
}
