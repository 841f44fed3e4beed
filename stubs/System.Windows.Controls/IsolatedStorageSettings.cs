// Stand-in (see the project file): Silverlight's per-application settings, a dictionary kept in the
// application's isolated storage. Silverlight saves it when the application closes; this one saves
// on every change, since nothing here closes a plug-in. Values are the primitives the settings hold.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__LocalSettings";
        private static IsolatedStorageSettings _applicationSettings;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (_applicationSettings == null)
                    _applicationSettings = new IsolatedStorageSettings();
                return _applicationSettings;
            }
        }

        private IsolatedStorageSettings()
        {
            // This stub reads the assembly-scoped user store, while Silverlight's
            // ApplicationSettings lives in the application's store.
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                if (!store.FileExists(FileName))
                    return;
                using (Stream stream = store.OpenFile(FileName, FileMode.Open, FileAccess.Read))
                    foreach (XElement setting in XDocument.Load(stream).Root.Elements("setting"))
                        _values[(string)setting.Attribute("key")] = Convert.ChangeType((string)setting, Type.GetType((string)setting.Attribute("type")), CultureInfo.InvariantCulture);
            }
        }

        public object this[string key]
        {
            get { return _values[key]; }
            set
            {
                _values[key] = value;
                Save();
            }
        }

        public bool Contains(string key)
        {
            return _values.ContainsKey(key);
        }

        public void Save()
        {
            // A null value makes GetType throw here, and a type that Convert.ChangeType cannot
            // rebuild fails on the next load, while Silverlight's data-contract serialisation
            // keeps both.
            XElement root = new XElement("settings", _values.Select(pair => new XElement("setting",
                new XAttribute("key", pair.Key), new XAttribute("type", pair.Value.GetType().FullName),
                Convert.ToString(pair.Value, CultureInfo.InvariantCulture))));
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly())
            using (Stream stream = store.OpenFile(FileName, FileMode.Create, FileAccess.Write))
                root.Save(stream);
        }
    }
}
