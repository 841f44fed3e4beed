// Stand-in for the Windows Script Host object model: the shell object that opens shortcuts. A
// shortcut is a text file of "name=value" lines; opening one that exists reads its settings back.
using System.Collections.Generic;
using System.IO;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            // Any path is accepted here, while the Windows Script Host rejects a name that does
            // not end in .lnk or .url.
            return new WshShortcut(pathLink);
        }

        private class WshShortcut : IWshShortcut
        {
            private readonly Dictionary<string, string> _settings = new Dictionary<string, string>();

            public WshShortcut(string fullName)
            {
                FullName = fullName;
                if (File.Exists(fullName))
                {
                    foreach (string line in File.ReadAllLines(fullName))
                    {
                        int split = line.IndexOf('=');
                        if (split > 0)
                            _settings[line.Substring(0, split)] = line.Substring(split + 1);
                    }
                }
            }

            public string FullName { get; private set; }

            public string TargetPath { get { return Get("TargetPath"); } set { _settings["TargetPath"] = value; } }

            public string Arguments { get { return Get("Arguments"); } set { _settings["Arguments"] = value; } }

            public string IconLocation { get { return Get("IconLocation"); } set { _settings["IconLocation"] = value; } }

            public void Save()
            {
                var lines = new List<string>();
                foreach (KeyValuePair<string, string> setting in _settings)
                    lines.Add(setting.Key + "=" + setting.Value);
                File.WriteAllLines(FullName, lines);
            }

            private string Get(string name)
            {
                string value;
                return _settings.TryGetValue(name, out value) ? value : string.Empty;
            }
        }
    }
}
