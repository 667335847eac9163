/*
 * Loads settings into shared static state and fetches one section's static data from the
 * configured server. new_init must run first, because it sets g.filepath, which init and logging
 * prepend to file names. init then fills config, and getStatic reads both through
 * g.getConfigValue, labelling requests and log lines with process, version and Source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml.Linq;

namespace webServices
{
    public class webService
    {
        public static string process;
        public static string Source;
        public static bool iniExists;
        internal static string logFile;
        internal static string version;
        /// <summary>
        /// Maps element name to text from the XML config; used only when cm.ini lacks the key.
        /// </summary>
        internal static Dictionary<string, string> config = new Dictionary<string, string>();

        public static void new_init(string path)
        {
            g.filepath = path;
            iniExists = File.Exists(path + "cm.ini");
            if (!iniExists)
                return;
            foreach (string line in File.ReadAllLines(path + "cm.ini"))
            {
                string[] parts = line.Split(new char[] { '=' }, 2);
                // The header's text is not kept, so sections are addressed purely by position.
                if (line.StartsWith("["))
                {
                    if (g.cmIni == null)
                        g.cmIni = new List<Dictionary<string, string>>();
                    g.cmIni.Add(new Dictionary<string, string>());
                }
                else if (parts.Length == 2 && g.cmIni != null)
                    g.cmIni[g.cmIni.Count - 1][parts[0].Trim()] = parts[1].Trim();
            }
        }

        public static void init(string logFile, string version, string configFile)
        {
            webService.logFile = logFile;
            webService.version = version;
            // A missing config file leaves config as it was.
            if (!File.Exists(g.filepath + configFile))
                return;
            foreach (XElement setting in XDocument.Load(g.filepath + configFile).Root.Elements())
                config[setting.Name.LocalName] = setting.Value;
        }

        // Fetches the current section's static data (rooms and rates) and logs a line for each.
        public static void getStatic()
        {
            try
            {
                string url = g.getConfigValue("url");
                string[] names = { "hotel", "user", "password" };
                for (int i = 0; i < names.Length; i++)
                    url += (i == 0 ? "?" : "&") + names[i] + "=" + Uri.EscapeDataString(g.getConfigValue(names[i]));
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.UserAgent = process + "/" + version;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    foreach (XElement item in XDocument.Load(response.GetResponseStream()).Root.Elements())
                        g.WriteLog(item.Name.LocalName + " " + item.Attribute("code").Value + " " + item.Attribute("name").Value);
                }
            }
            catch (Exception ex)
            {
                // HTTP error statuses, unreadable XML and any other failure end here with status
                // -1; nothing is rethrown.
                g.WriteLog("cm-static:" + Source + " error : " + ex.Message, -1, true);
            }
        }
    }
}
