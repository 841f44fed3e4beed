/*
 * Appends a UTC-timestamped line to a per-name log file in a folder set in application settings,
 * and does nothing when that folder is unset or does not exist.
 */
using System;
using System.IO;
using System.Configuration;

using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Client;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Forms.Controls.Web.ControlPack.Common
{
    public class Logger
    {
        private const string LOGGING_PATH_KEY = "ControlPack.LoggingPath";

        public static void Log(string name, string msg)
        {
            string logPath = ConfigurationManager.AppSettings[LOGGING_PATH_KEY];
            if (!string.IsNullOrEmpty(logPath))
            {
                if (Directory.Exists(logPath))
                {
                    // Any I/O failure is swallowed, so logging never interrupts the caller.
                    try
                    {
                        // Each name gets its own file: name "Grid" writes to Grid.log in the
                        // configured folder.
                        string path = Path.Combine(logPath, name + ".log");

                        FileStream fs = null;

                        // A missing file is created and an existing one is opened for append, so
                        // earlier lines are kept.
                        if (!File.Exists(path))
                        {
                            fs = File.Create(path);
                        }
                        else
                        {
                            fs = File.Open(path, FileMode.Append);
                        }

                        using (StreamWriter text = new StreamWriter(fs))
                        {
                            text.WriteLine(string.Format("{0}: {1}", DateTime.Now.ToUniversalTime(), msg));
                        }

                        fs.Close();
                    }
                    catch (Exception)
                    {
                        //Ignore errors
                    }
                }
            }
        }


    }
}
