/*
 * Groups the ConfigUpdateEntry edits for one target file under its file name, together with the
 * Duplicate64 and MsiForceOverwrite flags. The constructor starts with an empty entry list that
 * callers fill through ConfigEntries.
 */
using System.Collections.Generic;
using SourceCode.Install.Logging;

namespace SourceCode.Install.IO.ConfigFunctions
{
    public class ConfigUpdateSettings
    {
        private string _fileName;
        private bool _duplicate64;
        private bool _msiForceOverwrite;
        private List<ConfigUpdateEntry> _configEntries;

        /// <summary>
        /// The one-argument form sets both Duplicate64 and MsiForceOverwrite to false.
        /// </summary>
        public ConfigUpdateSettings(string fileName)
            : this(fileName, false, false)
        {
        }

        public ConfigUpdateSettings(string fileName, bool duplicate64,
            bool msiForceOverwrite)
        {
            _fileName = fileName;
            _duplicate64 = duplicate64;
            _msiForceOverwrite = msiForceOverwrite;
            // Starts empty so that entries can be added right away without a null check.
            _configEntries = new List<ConfigUpdateEntry>();

            Log.Write("Created update setting object for: {0}", fileName);
        }

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public bool Duplicate64
        {
            get { return _duplicate64; }
            set { _duplicate64 = value; }
        }

        public bool MsiForceOverwrite
        {
            get { return _msiForceOverwrite; }
            set { _msiForceOverwrite = value; }
        }

        public List<ConfigUpdateEntry> ConfigEntries
        {
            get { return _configEntries; }
            set { _configEntries = value; }
        }
    }
}
