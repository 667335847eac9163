/*
 * Starts a job that fetches static data from the channel provider named in the configuration, and
 * stops it if it runs longer than ten minutes. Main reads the path and cm arguments and sets up
 * the shared webService and g state. It may exit early on the Run46 check or when the ini file is
 * missing. It then runs process on a worker thread and polls that thread. process reads the
 * arguments again and initialises logging and config through webService.init. It then either sends
 * a provoke ping or calls the static fetch for ResOnline, UseROSS or Update247, depending on the
 * configured cm value.
 */
using System;

using webServices;

namespace cm_static
{
    class Program
    {
        /// <summary>
        /// Argument keys and values are both lowercased here, so path=C:\Data becomes c:\data;
        /// arguments with any other key are ignored.
        /// </summary>
        static void Main(string[] args)
        {
            string path = g.getExecutablePath();
            string cm = "1";

            webService.process = "cm-static";
            for (int i = 0; i < args.Length; i++)
            {
                string[] parts = args[i].ToLower().Split('=');
                if (parts[0] == "path")
                {
                    path = parts[1];
                }
                else
                {
                    if (parts[0] == "cm")
                    {
                        cm = parts[1];
                    }
                }
            }
            // Normalises path to end in a backslash, so c:\data becomes c:\data\ before it is
            // passed to new_init.
            if (!path.EndsWith("\\")) path += "\\";

            webService.new_init(path);
            // When Run46 returns true the program exits without starting the worker.
            if (g.Run46("satin-cm-static"))
                return;

            webService.Source = "STATIC";
            if (!webService.iniExists)
            {
                g.WriteLog("cm.ini does not exist");
                return;
            }

            if (g.cmIni != null)
            {
                // A missing or non-numeric cm value falls back to 1. The decrement turns the
                // 1-based argument into a 0-based g.currentCM, so cm=3 gives 2 and the default
                // gives 0.
                if (!int.TryParse(cm, out g.currentCM))
                    g.currentCM = 1;
                g.currentCM--;
                System.Threading.Thread processThread = new System.Threading.Thread(() => process(args));
                processThread.Start();
                // Polls every 3 seconds up to 200 times, so the worker gets at most 600 seconds,
                // the ten minutes named in the log message. The loop exits early once the worker
                // finishes.
                for (int i = 0; i < 200; i++)
                {
                    System.Threading.Thread.Sleep(3000);
                    if (!processThread.IsAlive)
                    {
                        break;
                    }
                }
                if (processThread.IsAlive)
                {
                    g.WriteLog("Process still going after 10 minutes - aborting", -1, false);
                    processThread.Abort();
                }

                return;
            }
            // Same watchdog as above, but g.currentCM is not set because g.cmIni is null.
            System.Threading.Thread processThread2 = new System.Threading.Thread(() => process(args));
            processThread2.Start();
            for (int i = 0; i < 200; i++)
            {
                System.Threading.Thread.Sleep(3000);
                if (!processThread2.IsAlive)
                    return;
            }
            if (processThread2.IsAlive)
            {
                g.WriteLog("Process still going after 10 minutes - aborting", -1, false);
                processThread2.Abort();
            }
        }

        /// <summary>
        /// Runs on the worker thread started by Main. Unlike Main, it lowercases only the keys, so
        /// path and config values keep their case. It also accepts config= and the -provoke flag.
        /// </summary>
        static void process(string[] args)
        {
            string path = g.getExecutablePath();
            string configFile = "cm-config.xml";
            webService.process = "cm-static";

            bool provoke = false;
            for (int i = 0; i < args.Length; i++)
            {
                string[] parts = args[i].Split('=');
                if (parts[0].ToLower() == "config")
                {
                    configFile = parts[1];
                }
                else
                {
                    if (parts[0].ToLower() == "path")
                    {
                        path = parts[1];
                    }
                    else
                    {
                        if (parts[0].ToLower() == "-provoke")
                            provoke = true;
                    }
                }
            }
            if (!path.EndsWith("\\")) path += "\\";

            g.filepath = path;
            webService.init("cm-static.txt", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), configFile);
            // Set again after init, so the process name is cm-static for the logging and fetches
            // that follow.
            webService.process = "cm-static";

            Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            g.WriteLog(" ");
            g.WriteLog("v" + version.ToString() + " cm-static.exe");
            g.WriteLog("v" + g.getVersion() + " WebServices.dll");
            g.WriteLog(System.Environment.CommandLine);

            // A provoke run only pings and returns, and it does so before the ini check, so it
            // proceeds even when cm.ini is missing.
            if (provoke)
            {
                global::provoke.provoke.ping("cm-static", g.WriteLog);
                return;
            }
            if (!webService.iniExists)
            {
                g.WriteLog("cm.ini does not exist");
                return;
            }
            g.WriteLog("cm-static:started", 1, false);

            // Compared in upper case, so resonline and RESONLINE both match. A value matching none
            // of the three branches makes process return without fetching anything.
            string cm = g.getConfigValue("cm").ToUpper();

            if (cm == "RESONLINE")
            {
                webService.Source = "RESONLINE";
                ResOnLine.ResOnline resOnline = null;
                try
                {
                    resOnline = new ResOnLine.ResOnline();
                }
                catch (Exception ex)
                {
                    // A failed constructor is logged at level -5 and ends the run before GetStatic
                    // is called.
                    g.WriteLog("cm-get:RESONLINE error : " + ex.Message, -5, false);
                    return;
                }
                resOnline.GetStatic();
                return;
            }

            if (cm == "USEROSS")
            {
                webService.Source = "USEROSS";
                UseROSS.UseROSS useROSS = new UseROSS.UseROSS();
                useROSS.getStatic();
                return;
            }

            if (cm == "UPDATE247")
            {
                webService.Source = "UPDATE247";
                Update247.Update247 update247 = new Update247.Update247();
                update247.getStatic();
                return;
            }
        }
    }
}
