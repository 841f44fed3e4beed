/*
 * Loads a PoObject's wizard layout as XML. It first tries a layout.xml file under the object's
 * WizardPath, then falls back to the object's WizardXML property text.
 */
using System;
using System.Xml.Linq;
using System.IO;
using System.Collections.Generic;
using SourceCode.PersistableObjects.Dom;

namespace SourceCode.Runtime.Services.SmartWizards
{
    class SmartWizardContext
    {
        /// <summary>
        /// Guids whose layout file has already been tried by this instance.
        /// </summary>
        private readonly HashSet<Guid> _updatedObjects = new HashSet<Guid>();

        public XElement GetSmartWizardXml(PoObject obj)
        {
            // HashSet.Add returns false for a repeated Guid, so the file is tried only on the
            // first call per object; later calls read WizardXML.
            if (obj.Guid != null && this._updatedObjects.Add(obj.Guid.Value))
            {
                string wizardFilePath = (string)obj.Property("WizardPath");

                // Any file or XML error is ignored, and the code falls through to WizardXML.
                try
                {
                    if (!String.IsNullOrEmpty(wizardFilePath) &&
                        File.Exists(Path.Combine(wizardFilePath, "layout.xml")))
                    {
                        using (Stream fs = File.OpenRead(Path.Combine(wizardFilePath, "layout.xml")))
                        {
                            return XDocument.Load(fs).Root;
                        }
                    }
                }
                catch
                {
                }
            }

            string content = (string)obj.Property("WizardXML");

            // Missing or unparsable WizardXML yields null instead of throwing.
            if (content == null)
            {
                return null;
            }

            try
            {
                return XElement.Parse(content);
            }
            catch
            {
                return null;
            }
        }
    }
}
