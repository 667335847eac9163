/*
 * Shared static helpers: configuration lookup that prefers the current cm.ini section over the XML
 * config, timestamped logging to a file and the console, and handing the run to a sibling
 * executable. webService.new_init fills filepath and cmIni; currentCM must index an existing
 * section before any lookup while cmIni is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace webServices
{
    public class g
    {
        public static string filepath;
        /// <summary>
        /// One dictionary per "[" section of cm.ini, in file order; null when the file is missing
        /// or has no section header.
        /// </summary>
        public static List<Dictionary<string, string>> cmIni;
        public static int currentCM;

        public static string getExecutablePath()
        {
            return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        }

        public static string getVersion()
        {
            return typeof(g).Assembly.GetName().Version.ToString();
        }

        public static string getConfigValue(string name)
        {
            // Section values win. For example, a section holding password=wrong overrides the XML
            // config's password. A name missing from both gives "".
            if (cmIni != null && cmIni[currentCM].ContainsKey(name))
                return cmIni[currentCM][name];
            if (webService.config.ContainsKey(name))
                return webService.config[name];
            return "";
        }

        public static void WriteLog(string text)
        {
            WriteLog(text, 0, true);
        }

        public static void WriteLog(string text, int status, bool console)
        {
            // For example, an error line reads "<timestamp> USEROSS -1 <text>".
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + webService.Source + " " + status + " " + text;
            // filepath is used as a plain prefix, so it needs its trailing separator. The log is
            // named process + ".txt" until init supplies logFile.
            File.AppendAllText(filepath + (webService.logFile ?? webService.process + ".txt"), line + Environment.NewLine);
            if (console)
                Console.WriteLine(line);
        }

        public static bool Run46(string name)
        {
            string exe = Path.Combine(getExecutablePath(), name + ".exe");
            // Refusing the running executable itself keeps a copy from relaunching itself
            // endlessly.
            if (!File.Exists(exe) || Assembly.GetEntryAssembly().Location == exe)
                return false;
            string[] args = Environment.GetCommandLineArgs();
            string arguments = "";
            // Skips args[0], the program itself, and wraps each remaining argument in quotes. The
            // caller then blocks until the child exits.
            for (int i = 1; i < args.Length; i++)
                arguments += "\"" + args[i] + "\" ";
            Process.Start(exe, arguments).WaitForExit();
            return true;
        }
    }
}
