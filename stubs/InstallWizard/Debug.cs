// Stand-in for the install wizard host's Debug log: writes to the console.
using System;

namespace EPiServer.Install.Wizard
{
    public static class Debug
    {
        public static void LogInfo(string message) {
            Console.WriteLine(message);
        }

        public static void LogInfoFormat(string format, params object[] args) {
            Console.WriteLine(format, args);
        }
    }
}
