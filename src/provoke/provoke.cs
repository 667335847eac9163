/*
 * Reports that a program ran by sending an HTTP GET that carries the local site name and the
 * program name. ping calls getSiteData to load key=value pairs from a site-id file beside the
 * assembly. It takes the site name entry, or Unknown if there is none, then sends the request and
 * discards the body.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Data.SqlClient;
using webServices;
using System.Net;
using System.Reflection;
using System.Text;

namespace provoke
{
    public class provoke
    {
        /// <summary>
        /// Returns 0 once a response body has been read, and -1 when the request fails, logging the
        /// error through the supplied WriteLog delegate.
        /// </summary>
        public static int ping(string program, Action<string> WriteLog)
        {
            Hashtable sitedata = new Hashtable();
            string site_name;
            if (getSiteData(sitedata))
                site_name = (string)sitedata["site name"] ?? "Unknown";
            else
                site_name = "Unknown";

            // The site name is escaped for the query string, so a space becomes %20; the program
            // name is appended as given.
            string host = "http://vendor.example/admin/provoke.php?site=" + Uri.EscapeUriString(site_name) + "&program=" + program;

            HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create(host); //create a web request to the url we are using
            // Set Method to "GET"
            myHttpWebRequest.Method = "GET";
            // Set ContentType to "application/x-www-form-urlencoded”
            myHttpWebRequest.ContentType = "application/x-www-form-urlencoded";
            HttpWebResponse myHttpWebResponse = null;
            try
            {
                myHttpWebResponse = (HttpWebResponse)myHttpWebRequest.GetResponse(); //create a web response with the web request data
            }
            catch (Exception ex)
            {
                WriteLog("Error connecting to server " + ex.Message);
                return -1;
            }
            Stream responseStream = myHttpWebResponse.GetResponseStream(); //grab stream of response
            StreamReader myStreamReader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8")); //place the stream in a StreamReader
            try
            {
                // The body is read only to drain it; its content is not used.
                myStreamReader.ReadToEnd(); //read the result of the web response
            }
            finally
            {
                myStreamReader.Close();
                responseStream.Close();
            }

            return 0;
        }

        /// <summary>
        /// Fills sitedata from External\satin-site-id.txt in the assembly's folder and returns true
        /// only if at least one pair was read.
        /// </summary>
        public static bool getSiteData(Hashtable sitedata)
        {
            StreamReader sr = null;
            try
            {
                string folder = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                sr = new StreamReader(File.Open(Path.Combine(folder, @"External\satin-site-id.txt"), FileMode.Open));
                while (!sr.EndOfStream)
                {
                    string line = sr.ReadLine();
                    string[] strings = line.Split('=');
                    // Lines without '=' are skipped, and only the first two parts are kept, so a =
                    // b = c adds key a with value b.
                    if (strings.Length > 1)
                        sitedata.Add(strings[0].Trim(), strings[1].Trim());
                }
                sr.Close();
            }
            catch
            {
                // A missing file, a read error, or a duplicate key (which makes Hashtable.Add
                // throw) all return false, though pairs added before the error stay in sitedata.
                if (sr != null) sr.Close();
                return false;
            }
            if (sitedata.Count == 0)
                return false;

            return true;
        }
    }
}
