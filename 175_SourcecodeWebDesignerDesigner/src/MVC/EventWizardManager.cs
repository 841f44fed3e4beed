/*
 * Keeps one EventWizardAssembly per plugin file name, keyed in lower case so that lookups ignore
 * case. A registered file is not downloaded again until Clear. AddEventWizard reads assembly names
 * from a wizard XML element and turns non-custom names into versioned file names. For each name it
 * either starts a new download or points the existing loader at the new document, container and
 * activity. Version numbers come from a per-assembly exception list in the application's input
 * data, falling back to the page's FileVersion field, which is read once and cached.
 * CreateEnhancedValidator resolves an assembly name the same way and asks the registered loader
 * for a validator.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Linq;
using System.Xml.Linq;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace Sourcecode.WebDesigner.Designer.MVC
{
    public class EventWizardManager
    {
        /// <summary>
        /// Each key is the versioned file name in lower case, and each value is the loader shared
        /// by every wizard that names that file.
        /// </summary>
        private Dictionary<string, EventWizardAssembly> _eventPlugins;
        /// <summary>
        /// Together with _fileVersion, this caches the FileVersion value after the first lookup.
        /// </summary>
        private bool _hasDeterminedFileVersion;
        private string _fileVersion = string.Empty;

        public EventWizardManager()
        {
            _eventPlugins = new Dictionary<string, EventWizardAssembly>();
        }

        /// <summary>
        /// Reads three optional sources in order: every Reference under References, every Assembly
        /// under Assemblies, and a single Assembly child of element. A name marked custom="true" is
        /// used as written, and any other name is versioned. The returned list has one entry per
        /// name read, so a name listed twice appears twice, both pointing to the same loader.
        /// </summary>
        public EventWizardAssemblyList AddEventWizard(XElement element, XDocument document, WizardContainer wizardContainer, Activity activity, Popup wizardPopup)
        {
            EventWizardAssemblyList ewal = new EventWizardAssemblyList();
            string assemblyName = "";
            if (element.Elements().Count((XElement tmp) => tmp.Name == "References") > 0)
            {
                foreach (XElement r in element.Elements().Single((XElement tmp) => tmp.Name == "References")
                    .Elements().Where((XElement tmp) => tmp.Name == "Reference"))
                {
                    if (r.Attribute("custom") != null && r.Attribute("custom").Value == "true")
                    {
                        assemblyName = r.Value;
                    }
                    else
                    {
                        assemblyName = getAssemblyNameWithVersion(r.Value);
                    }
                    // For a new file, the constructor starts the download, and the instance just
                    // added to ewal is registered under the lower-cased name.
                    if (!_eventPlugins.ContainsKey(assemblyName.ToLower()))
                    {
                        ewal.Add(new EventWizardAssembly(assemblyName, document, wizardContainer, activity));
                        _eventPlugins.Add(assemblyName.ToLower(), ewal.Assemblies[ewal.Assemblies.Count - 1]);
                        
                    }
                    else
                    {
                        // For a known file, its pending or deferred event is redirected to this
                        // call's document, container and activity instead of the earlier ones.
                        _eventPlugins[assemblyName.ToLower()].OverrideLoadInfo(document, wizardContainer, activity);
                        ewal.Add(_eventPlugins[assemblyName.ToLower()]);
                    }
                }
            }
            if (element.Elements().Count((XElement tmp) => tmp.Name == "Assemblies") > 0)
            {
                foreach (XElement r in element.Elements().Single((XElement tmp) => tmp.Name == "Assemblies")
                    .Elements().Where((XElement tmp) => tmp.Name == "Assembly"))
                {
                    if (r.Attribute("custom") != null && r.Attribute("custom").Value == "true")
                    {
                        assemblyName = r.Value;
                    }
                    else
                    {
                        assemblyName = getAssemblyNameWithVersion(r.Value);
                    }
                    if (!_eventPlugins.ContainsKey(assemblyName.ToLower()))
                    {
                        ewal.Add(new EventWizardAssembly(assemblyName, document, wizardContainer, activity));
                        _eventPlugins.Add(assemblyName.ToLower(), ewal.Assemblies[ewal.Assemblies.Count - 1]);

                    }
                    else
                    {
                        _eventPlugins[assemblyName.ToLower()].OverrideLoadInfo(document, wizardContainer, activity);
                        ewal.Add(_eventPlugins[assemblyName.ToLower()]);
                    }
                }
            }
            // A custom attribute with any value other than "true" is treated like no attribute.
            // Single throws if element has more than one Assembly child.
            if (element.Elements().Count((XElement tmp) => tmp.Name == "Assembly") > 0)
            {
                if (element.Elements().Single((XElement tmp) => tmp.Name == "Assembly").Attribute("custom") != null)
                {
                    if (element.Elements().Single((XElement tmp) => tmp.Name == "Assembly").Attribute("custom").Value == "true")
                    {
                        assemblyName = element.Elements().Single((XElement tmp) => tmp.Name == "Assembly").Value;
                    }
                    else
                    {
                        assemblyName = getAssemblyNameWithVersion(element.Elements().Single((XElement tmp) => tmp.Name == "Assembly").Value);
                    }
                }
                else
                {
                    assemblyName = getAssemblyNameWithVersion(element.Elements().Single((XElement tmp) => tmp.Name == "Assembly").Value);
                }
                if (!_eventPlugins.ContainsKey(assemblyName.ToLower()))
                {
                    ewal.Add(new EventWizardAssembly(assemblyName, document, wizardContainer, activity));
                    _eventPlugins.Add(assemblyName.ToLower(), ewal.Assemblies[ewal.Assemblies.Count - 1]);

                }
                else
                {
                    _eventPlugins[assemblyName.ToLower()].OverrideLoadInfo(document, wizardContainer, activity);
                    ewal.Add(_eventPlugins[assemblyName.ToLower()]);
                }
            }

            return ewal;
        }

        /// <summary>
        /// Parses the application's input data and looks for a Property whose Name child is
        /// VersionException. It then parses that property's Value text as XML whose root children
        /// each carry a Name and a Version. Names match without regard to case, and if several
        /// match, the last one wins. Returns an empty string when there is no such property, its
        /// value is empty, or no name matches. The input data is parsed again on every call.
        /// </summary>
        private string GetExceptionVersion(string assemblyName)
        {
            string retValue = string.Empty;
            XDocument doc = XDocument.Parse(MainApplication.MainApplicationControl.InputData);

            if (doc.Root.Elements("Property").Elements().SingleOrDefault(tmp => tmp.Name == "Name" && tmp.Value == "VersionException") != null)
            {
                string versionException = doc.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "VersionException").Parent.Element("Value").Value;
                if (!string.IsNullOrEmpty(versionException))
                {
                    foreach (XElement r in XDocument.Parse(versionException).Root.Elements())
                    {
                        if (assemblyName.ToLower() == r.Element("Name").Value.ToLower())
                        {
                            retValue = r.Element("Version").Value;
                        }
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Reads the value attribute of the host page's FileVersion element only once. Later calls
        /// return the cached string, even when it is empty.
        /// </summary>
        private string GetFileVersion()
        {
            if (!_hasDeterminedFileVersion)
            {
                _fileVersion = HtmlPage.Document.GetElementById("FileVersion").GetAttribute("value");
                _hasDeterminedFileVersion = true;   
            }
            return _fileVersion;
        }

        /// <summary>
        /// Inserts a version before every ".bin" in the name, preferring an exception version over
        /// the file version. For example, with file version 7, "Wizard.bin" becomes "Wizard.7.bin".
        /// A name without ".bin" comes back unchanged.
        /// </summary>
        private string getAssemblyNameWithVersion(string assemblyName)
        {
            string exceptionVersion = GetExceptionVersion(assemblyName);
            if (!string.IsNullOrEmpty(exceptionVersion))
            {
                return assemblyName.Replace(".bin", "." + exceptionVersion + ".bin");
            }

            string version = GetFileVersion();
            return assemblyName.Replace(".bin", "." + version + ".bin");
        }

        /// <summary>
        /// Looks up an already registered loader without regard to case. It throws for a name that
        /// was never added or that was removed by Clear.
        /// </summary>
        public EventWizardAssembly EventWizardAssembly(string fileName)
        {
            if (_eventPlugins.ContainsKey(fileName.ToLower()))
            {
                return _eventPlugins[fileName.ToLower()];
            }
            throw new Exception("Invalid event wizard specified: \"" + fileName + "\"");
        }

        /// <summary>
        /// Forgets all loaders, so the next AddEventWizard call for any file starts a fresh
        /// download.
        /// </summary>
        internal void Clear()
        {
            _eventPlugins.Clear();
        }


        /// <summary>
        /// Resolves the assembly name as AddEventWizard does, but does not register it. The last
        /// Assembly under Assemblies wins, and a single root-level Assembly overrides it. The name
        /// must already be registered, or the dictionary indexer throws KeyNotFoundException. The
        /// validator type name comes from the root's single Validator child. When no assembly is
        /// named at all, the exception text includes the whole document.
        /// </summary>
        internal IEventWizardValidator CreateEnhancedValidator(XDocument doc)
        {
            string assemblyName = string.Empty;
            if (doc.Root.Elements().Count((XElement tmp) => tmp.Name == "Assemblies") > 0)
            {
                foreach (XElement r in doc.Root.Elements().Single((XElement tmp) => tmp.Name == "Assemblies")
                    .Elements().Where((XElement tmp) => tmp.Name == "Assembly"))
                {
                    if (r.Attribute("custom") != null && r.Attribute("custom").Value == "true")
                    {
                        assemblyName = r.Value;
                    }
                    else
                    {
                        assemblyName = getAssemblyNameWithVersion(r.Value);
                    }
                }
            }
            if (doc.Root.Elements().Count((XElement tmp) => tmp.Name == "Assembly") > 0)
            {
                if (doc.Root.Elements().Single((XElement tmp) => tmp.Name == "Assembly").Attribute("custom") != null)
                {
                    if (doc.Root.Elements().Single((XElement tmp) => tmp.Name == "Assembly").Attribute("custom").Value == "true")
                    {
                        assemblyName = doc.Root.Elements().Single((XElement tmp) => tmp.Name == "Assembly").Value;
                    }
                    else
                    {
                        assemblyName = getAssemblyNameWithVersion(doc.Root.Elements().Single((XElement tmp) => tmp.Name == "Assembly").Value);
                    }
                }
                else
                {
                    assemblyName = getAssemblyNameWithVersion(doc.Root.Elements().Single((XElement tmp) => tmp.Name == "Assembly").Value);
                }
            }
            if (!string.IsNullOrEmpty(assemblyName))
            {
                return _eventPlugins[assemblyName.ToLower()].CreateEnhancedValidator(doc.Root.Elements().Single((XElement tmp) => tmp.Name == "Validator").Value);
            }
            throw new Exception("Invalid validator: \n" + doc.ToString());
        }
    }
}
