// Stands in for the Android device behind the plug-in stand-ins: the app's data folder, and the device's
// user, to whom questions are put and on whose screen alerts, toasts and progress appear.
using System;
using System.IO;

namespace Plugins
{
    public static class Device
    {
        private static string _dataFolder;

        /// <summary>
        /// The app's data folder: set by the device host, else NORMETIX_DATA, else ./appdata.
        /// </summary>
        public static string DataFolder
        {
            get
            {
                var folder = _dataFolder ?? Environment.GetEnvironmentVariable("NORMETIX_DATA") ?? Path.Combine(Directory.GetCurrentDirectory(), "appdata");
                Directory.CreateDirectory(folder);
                return folder;
            }
            set => _dataFolder = value;
        }

        /// <summary>
        /// Puts a question to whoever drives the device and returns the answer; null or an empty
        /// answer cancels. A console device or a test replaces it; by default the question is
        /// printed and the answer read from standard input.
        /// </summary>
        public static Func<string, string> Ask { get; set; } = question =>
        {
            Console.WriteLine(question);
            return Console.ReadLine();
        };

        /// <summary>
        /// Asks for a file by its path; gives null when the answer is empty or names no file.
        /// </summary>
        internal static string AskForFile(string question)
        {
            var path = Ask(question + " (file path)")?.Trim();
            if (string.IsNullOrEmpty(path))
                return null;
            if (File.Exists(path))
                return path;
            Tell("[no such file] " + path);
            return null;
        }

        /// <summary>
        /// Shows a line on the device's screen (alerts, toasts, progress); by default printed.
        /// </summary>
        public static Action<string> Tell { get; set; } = Console.WriteLine;
    }
}
