    #region Using directives
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;
    using System.Xml.XPath;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    using Microsoft.Win32;

    using SourceCode.Framework;
    using SourceCode.Hosting.Client.BaseAPI;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Design;
    using SourceCode.Workflow.ItemReferences.SmartObjectItem;
    
    using SourceCode.SmartObjects.Authoring;
    using SourceCode.SmartObjects.Client;
    using SourceCode.SmartObjects.Management;

    using SourceCode.Workflow.Wizards;

    using SourceCode.Workflow.SmartWizards.Runtime;
    
    #endregion

namespace SourceCode.Workflow.SmartWizards.Framework
{
    /// <summary>
    /// Use the "SmartWizardRendering" class to gain access to helper methods
    /// </summary>
    public sealed partial class SmartWizardRendering : System.IDisposable
    {
        /// <summary>
        /// This method allows for the caching of all sub and super types of a given serivceobject.\r
        /// You will receive a dictionary containing ServiceObject names and whether the service object is a super or sub type.
        /// </summary>
        /// <param name="smartObjectNames">
        /// Type: List(of String) \r
        /// Collection of serviceobject names to check against
        /// </param>
        /// <param name="serviceTypeToFind">
        /// Type: String \r
        /// Filter value should reflect values from "ServiceTypeFilter" enumeration \r
        /// Comma seperated if multiple
        /// </param>
        /// <param name="serviceSubTypeToFind">
        /// Type: String \r
        /// Filter value should reflect values from "ServiceObjectSubTypeFilter" enumeration \r
        /// Comma seperated if multiple
        /// </param>
        /// <returns>
        /// Type: Dictionary(Of String, Boolean)
        /// </returns>
        public Dictionary<string, bool> GetSmartObjectTypes(List<string> smartObjectNames, string serviceTypeToFind, string serviceSubTypeToFind)
        {
            Dictionary<string, bool> dict = new Dictionary<string, bool>();
            // An empty name list returns an empty dictionary without opening a connection.
            if (smartObjectNames.Count > 0)
            {
                // With no filters at all, every distinct name counts as a match and no server
                // connection is made.
                if (string.IsNullOrEmpty(serviceSubTypeToFind) && string.IsNullOrEmpty(serviceTypeToFind))
                {
                    foreach (string so in smartObjectNames)
                    {
                        if (!dict.ContainsKey(so))
                        {
                            dict.Add(so, true);
                        }
                    }
                }
                else
                {
                    SmartObjectManagementServer man = new SmartObjectManagementServer();
                    man.CreateConnection();
                    man.Connection.Open(CreateSOConnection());

                    // The using block disposes the opened connection when the lookups finish or
                    // throw.
                    using (man.Connection)
                    {
                        // Duplicate names are removed before the lookup.
                        SmartObjectExplorer expl = man.GetSmartObjects(smartObjectNames.Distinct().ToArray());
                        var m_Publish = SmartObjectDefinitionsPublish.Create(man.GetSmartObjectDefinitions(expl.SmartObjectList.Select(i => i.Guid).ToArray(), true));

                        string[] sertypes = (serviceSubTypeToFind ?? string.Empty).Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        string[] sertypes2 = (serviceTypeToFind ?? string.Empty).Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                        // The type pass must run before the subtype pass, because when service
                        // types are given the subtype pass only updates names already in the
                        // dictionary and never adds them.
                        foreach (string serType in sertypes2)
                        {
                            // Only the first service object of each execution block decides the
                            // match. An object with several methods or blocks can match more than
                            // once, so the key check keeps its first entry.
                            foreach (var smartObject in from s in m_Publish.SmartObjects.Cast<SmartObjectDefinition>()
                                                        from m in s.Methods.Cast<SmartMethodDefinition>()
                                                        from e in m.ExecutionBlocks.Cast<ExecutionBlock>()
                                                        let so = e.ServiceInstance.ServiceObjects[0]
                                                        where so.ServiceInstance.ServiceType == serType
                                                        select s)
                            {
                                if (!dict.ContainsKey(smartObject.Name))
                                {
                                    // When subtypes are also given, a type match starts as false
                                    // and only becomes true if the subtype pass matches it. For
                                    // example, with types "A" and subtypes "X", an object of type
                                    // A and subobject type X ends true, and one of type A and
                                    // subobject type Y stays false.
                                    dict.Add(smartObject.Name, (sertypes.Length > 0) ? false : true);
                                }
                            }
                        }

                        foreach (string serObjType in sertypes)
                        {
                            foreach (var smartObject in from s in m_Publish.SmartObjects.Cast<SmartObjectDefinition>()
                                                        from m in s.Methods.Cast<SmartMethodDefinition>()
                                                        from e in m.ExecutionBlocks.Cast<ExecutionBlock>()
                                                        let so = e.ServiceInstance.ServiceObjects[0]
                                                        where so.ServiceObjectType == serObjType
                                                        select s)
                            {
                                // When service types are given, objects that match a subtype but
                                // none of those types are not added here.
                                if (dict.ContainsKey(smartObject.Name) || sertypes2.Length == 0)
                                {
                                    dict[smartObject.Name] = true; 
                                }
                            }
                        }

                        // Objects whose first service object has no subobject type are still
                        // listed, as false, unless an earlier pass already added them.
                        foreach (var smartObject in from s in m_Publish.SmartObjects.Cast<SmartObjectDefinition>()
                                                    from m in s.Methods.Cast<SmartMethodDefinition>()
                                                    from e in m.ExecutionBlocks.Cast<ExecutionBlock>()
                                                    let so = e.ServiceInstance.ServiceObjects[0]
                                                    where string.IsNullOrEmpty(so.ServiceObjectType)
                                                    select s)
                        {
                            if (!dict.ContainsKey(smartObject.Name))
                            {
                                dict.Add(smartObject.Name, false);
                            }
                        }
                    }
                }
            }
            return dict;
        }

        /// <summary>
        /// This method allows you to retrive an enumeration of controls that are located on a given page
        /// </summary>
        /// <param name="pageName">
        /// Type: String \r
        /// You need to give the method the name of the page that you are trying to logically check controls on\r
        /// </param>
        /// <returns>
        /// Type: List(Of FrameworkElement)
        /// </returns>
        public List<FrameworkElement> GetControlsOnPage(string pageName)
        {
            List<FrameworkElement> allPageControls = new List<FrameworkElement>();
            // Controls are returned in the order _controls enumerates them. A control is included
            // only if it is a direct child of the named page's Body with the same Name.
            foreach (KeyValuePair<string, FrameworkElement> c in _controls)
            {
                if (_xpathnavigator.SelectSingleNode("/SmartWizard/WizardPages/WizardPage[@Name='" + pageName + "']/Body/*[@Name='" + c.Key + "']") != null)
                {
                    allPageControls.Add(c.Value);
                }
            }
            return allPageControls;
        }

        /// <summary>
        /// This is called when the instance class is shut down
        /// </summary>
        public void Dispose()
        {
            // The two flags make repeated or re-entrant calls do nothing once disposal has started
            // or finished.
            if (!this._disposing && !this._disposed)
            {
                this._disposing = true;
                if (this._filestream != null)
                {
                    this._filestream.Close();
                    this._filestream.Dispose();
                    // Clearing the field lets later calls see that there is no stream left to
                    // close.
                    this._filestream = null;
                }
                this._disposed = true;
                this._disposing = false;
            }
        }

        /// <summary>
        /// This method will deeply scan all item references that are located in the sXML and remove them from the fields collection.
        /// </summary>
        /// <param name="process">
        /// This is the reference to the process that contains the item references you wish to remove.
        /// </param>
        /// <param name="fields">
        /// This is the process fields dictionary.
        /// </param>
        public void DeleteAllCreatedItemReferences(Process process, PersistableObjectDictionary<K2Field> fields)
        {
            if (process.XmlFields.Contains("ItemReferences"))
            {
                SOItemReferenceManager man = new SOItemReferenceManager(process.XmlFields["ItemReferences"].Value);
                // An empty ItemReferences value is left as it is, and nothing is written back.
                if (!string.IsNullOrEmpty(process.XmlFields["ItemReferences"].Value))
                {
                    XPathNodeIterator methods = _xpathnavigator.Select("/SmartWizard/SmartObjectMappings/SmartObjectMapping[Method[@SaveReference]]");
                    
                    //Iterate over each method and resolve the all created defines
                    while (methods.MoveNext())
                    {
                        // Mappings whose SaveReference names no declared Reference are skipped.
                        if (_xpathnavigator.SelectSingleNode("/SmartWizard/References/Reference[@Name='" + methods.Current.SelectSingleNode("Method").GetAttribute("SaveReference", "") + "']") != null)
                        {
                            string fieldName = _xpathnavigator.SelectSingleNode("/SmartWizard/References/Reference[@Name='" + methods.Current.SelectSingleNode("Method").GetAttribute("SaveReference", "") + "']").GetAttribute("SystemName", "");
                            // Takes the text between the first "{" and the last "}", so
                            // "{Customer}" gives "Customer". A name without braces is used as it
                            // stands.
                            string pattern = "(?<={).*(?=})";
                            System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(fieldName, pattern);
                            if (m.Success)
                            {
                                fieldName = m.Value;
                            }


                            foreach (PersistableObjectDictionaryEntry df in fields)
                            {
                                // A field counts when its key starts with the reference's field
                                // name and ends with "_ItemRefSystemName".
                                if (df.Key.StartsWith(fieldName) && df.Key.EndsWith("_ItemRefSystemName"))
                                {
                                    man.DeleteItemReference(fields[df.Key].Text);
                                    // Only the first matching field is deleted for each mapping.
                                    break; 
                                }
                            }
                        }                        
                    }

                    //Finally re-serialize the process XML
                    process.XmlFields["ItemReferences"].Value = man.ItemReferencesXml;
                }
            }
        }

        /// <summary>
        /// This method allow you to retrive a attribute off of a control.
        /// </summary>
        /// <param name="control">
        /// Type: FrameworkElement \r
        /// The control you would like to check.
        /// </param>
        /// <param name="attributeName">
        /// Type: String \r
        /// The name of the attribute you would like to check"
        /// </param>
        /// <returns>
        /// Type: String
        /// </returns>
        public string GetControlAttribute(FrameworkElement control, string attributeName)
        {
            // Tag holds pairs such as "a=1&b=2". The cast throws if Tag is set to something that
            // is not a string, and a null Tag returns an empty string.
            string atts = (string)control.Tag;
            if (!string.IsNullOrEmpty(atts))
            {
                string[] allatts = atts.Split('&');
                if (allatts.Length > 0)
                {
                    for (int i = 0; i <= allatts.Length - 1; i++)
                    {
                        string[] curr = allatts[i].Split('=');
                        // A pair whose value itself contains "=" splits into more than two parts
                        // and is ignored.
                        if (curr.Length == 2)
                        {
                            if (curr[0] == attributeName)
                            {
                                // If a name appears twice, the first pair wins.
                                return curr[1];
                            }
                        }
                    }
                }
            }
            // An empty string is returned both for a missing attribute and for one whose value is
            // empty.
            return string.Empty;
        }
    }
}
