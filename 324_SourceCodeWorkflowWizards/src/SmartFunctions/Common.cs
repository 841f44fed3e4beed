using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using SourceCode.Framework;
using System.IO;
using SourceCode.Configuration;

namespace SourceCode.Workflow.Wizards.SmartFunctions
{
    /// <summary>
    /// Common functions used by this namespace.
    /// </summary>
    class Common
    {
        /// <summary>
        /// Gets the configuration string from the machine configuration
        /// file that is passed to the SmartFunction server which is tells SmartFunctions
        /// what data and behaviour to provide. Currently the specific information that is 
        /// provided are...
        /// * SmartFunction Server - specified in the ProjectWizards.config file
        /// * SmartFunction Port - specified in the ProjectWizards.config file
        /// * GrammarName - specified in the ProjectWizards.config file
        /// * GrammarNamespace - specified in the ProjectWizards.config file
        /// </summary>
        /// <param name="propWizardName">Namespace of the property wizard whose grammar should be used.</param>
        /// <returns>Comma separated configuration data.</returns>
        internal static string RuleWizardConfig(string propWizardName)
        {
            // The result is four comma-separated fields: server, port, grammar name and grammar
            // namespace.
            string retVal = "";

            //SmartFunction Server
            retVal += ConfigurationManager.Settings["SmartFunction Server"].Value + ",";

            //SmartFunction Port
            retVal += ConfigurationManager.Settings["SmartFunction Port"].Value + ",";

            //Grammar Name
            try
            {
                // If the wizard or its GrammarName setting is missing, an empty field with its
                // comma is kept so field positions stay fixed.
                retVal += ConfigurationManager.PropertyWizards[propWizardName].Settings["GrammarName"].Value + ",";
            }
            catch
            {
                retVal += ",";
            }

            //Grammar Namespace
            try
            {
                retVal += ConfigurationManager.PropertyWizards[propWizardName].Settings["GrammarNamespace"].Value;
            }
            catch
            {
                // A missing GrammarNamespace leaves the string ending in a trailing comma; retVal
                // is never null here.
                retVal = retVal ?? "";
            }
            return retVal;
        }

        /// <summary>
        /// Finds the window pain in the tree that someone elements is in.
        /// </summary>
        /// <param name="obj">Either this object or one of its parents is the window.</param>
        /// <returns>The window pane or null if is wasn't found.</returns>
        internal static Window FindWindow(FrameworkElement obj)
        {
            DependencyObject element = obj;

            while (element != null)
            {
                if (element is Window)
                {
                    break;
                }
                else
                {
                    // Walks logical parents; an element whose parent is not a FrameworkElement
                    // ends the walk with null.
                    element = (element as FrameworkElement).Parent as FrameworkElement;
                }
            }

            return element as Window;
        }

        /// <summary>
        /// Saves a PersistableObject to string.
        /// </summary>
        /// <param name="objectToSave">The object to save.</param>
        /// <returns>The string representation of the object.</returns>
        internal static string SaveToString(PersistableObject objectToSave)
        {
            MemoryStream ms = new MemoryStream();

            string XmlStr = String.Empty;
            try
            {
                SerializationInfoProvider provider = new SerializationInfoProvider();
                provider.Save(objectToSave, ms);
                ms.Flush();
                // The stream is rewound after saving so the reader starts at the first byte.
                ms.Position = 0;
                StreamReader rdr = new StreamReader(ms);
                XmlStr = rdr.ReadToEnd();
            }
            finally
            {
                ms.Close();
            }
            return XmlStr;
        }

        /// <summary>
        /// Loads a PersistableObject from a string.
        /// </summary>
        /// <param name="layoutData">String representation of the PersistableObject.</param>
        /// <returns>The PersistableObject.</returns>
        internal static PersistableObject LoadFromString(string layoutData)
        {
            // Null or empty input returns null instead of trying to parse.
            if (string.IsNullOrEmpty(layoutData))
            {
                return null;
            }

            try
            {
                MemoryStream ms = new MemoryStream();
                StreamWriter writer = new StreamWriter(ms);
                writer.Write(layoutData);
                writer.Flush();
                // Rewinds after writing so the provider reads from the start.
                ms.Position = 0;
                SerializationInfoProvider provider = new SerializationInfoProvider();
                PersistableObject PO = provider.Load(ms);
                return PO;
            }
            catch (Exception ex)
            {
                // Any load failure is wrapped with a fixed message; the original error is kept as
                // the inner exception.
                throw new Exception("There was an error loading the rule layout data.", ex);
            }
        }
    }
}
