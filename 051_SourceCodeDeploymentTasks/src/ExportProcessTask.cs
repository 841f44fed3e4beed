/*
 * Merges every resource in the environment's "Processes" group into one export XML document and
 * hands it to the workflow management server. Initialize builds an empty root with five container
 * elements; Execute then, per process document, checks its target framework against the server,
 * copies root attributes from the first document, gives the process a fresh GUID unless it is in
 * update mode, points it at the environment's string table, inlines matching "Views" resources,
 * and copies the process, layers, and de-duplicated assemblies and destination queues into the
 * containers. Last it adds label attributes and a string table of all environment properties,
 * opens a connection, optionally impersonates, and exports unless in testing mode.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.Build.Framework;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.DeploymentTasks
{
    /// <summary>
    /// gets a K2 xml export document for deployment
    /// </summary>
    public class ExportProcessTask : DeploymentTask
    {
        /// <summary>
        /// Built by Initialize and filled by Execute; Initialize runs from the BuildEngine setter,
        /// so it is in place before MSBuild calls Execute.
        /// </summary>
        private System.Xml.XmlDocument exportDoc;
        private System.Xml.XmlNode processesNode;
        private System.Xml.XmlNode layersNode;
        private System.Xml.XmlNode assembliesNode;
        private System.Xml.XmlNode destinationQueuesNode;
        private System.Xml.XmlNode stringTablesNode;
        /// <summary>
        /// Queried from the server once per task instance and reused for every process document.
        /// </summary>
        private Version _serverVersion;


        public ExportProcessTask() : base() { }

        /// <summary>
        /// called after BuildEngine is configured but before task execution    
        /// </summary>
        protected override void Initialize()
        {
            // Runs first so the shared environment exists before this task builds its document.
            base.Initialize();
            exportDoc = new System.Xml.XmlDocument();
            exportDoc.AppendChild(exportDoc.CreateElement("K2Export"));
            XmlAttribute v = exportDoc.CreateAttribute("Version");
            v.Value = "1";
            exportDoc.DocumentElement.Attributes.Append(v);
            // Containers are created in this fixed order and kept by reference, so Execute appends
            // into them and later drops the Assemblies node by the same reference.
            processesNode = CreateElement(exportDoc.DocumentElement, "Processes");
            layersNode = CreateElement(exportDoc.DocumentElement, "Layers");
            assembliesNode = CreateElement(exportDoc.DocumentElement, "Assemblies");
            destinationQueuesNode = CreateElement(exportDoc.DocumentElement, "DestinationQueues");
            stringTablesNode = CreateElement(exportDoc.DocumentElement, "StringTables");
        }

        /// <summary>
        /// returns a new export string_table node
        /// </summary>
        /// <param name="exportStringTables">the node that will be the parent of the new stringtable node</param>
        /// <param name="profileName">the name attribute of the new string_table</param>
        /// <returns></returns>
        private static System.Xml.XmlNode AddStringTable(XmlNode exportStringTables, string profileName)
        {
            // The new table is appended as the last child of the given node and carries only a
            // Name attribute until entries are added.
            XmlElement ste = CreateElement(exportStringTables, "StringTable");
            CreateAttribute(ste, "Name", profileName);
            return ste;
        }

        /// <summary>
        /// adds a new string table entry to a string table node
        /// </summary>
        /// <param name="exportStringTable">the string table node to become the parent of the new string_table_entry</param>
        /// <param name="name">the name of the string</param>
        /// <param name="value">the value of the string</param>
        private static void AddStringTableEntry(XmlNode exportStringTable, string name, string value)
        {
            // Each entry is a StringTableEntry element with Name and Value attributes, appended
            // after any existing entries.
            XmlElement ste = CreateElement(exportStringTable, "StringTableEntry");
            CreateAttribute(ste, "Name", name);
            CreateAttribute(ste, "Value", value);
        }


        /// <summary>
        /// creates a new Attribute node on the specified Node with the specified name and value and returns the new Attribute node
        /// </summary>
        /// <returns>the new Attribute Node</returns>
        private static void CreateAttribute(XmlNode node, string name, string val)
        {
            // The attribute must be created by the node's own document before it can be appended;
            // nothing is returned, callers rely only on the side effect.
            XmlAttribute at = node.OwnerDocument.CreateAttribute(name);
            node.Attributes.Append(at);
            at.Value = val;
            return;
        }

        /// <summary>
        /// creates a new element node as a child to the specified parent XmlNode and returns the new element
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private static XmlElement CreateElement(XmlNode parent, string name)
        {
            // Created from the parent's OwnerDocument, so the parent must already belong to a
            // document.
            XmlElement newElement = parent.OwnerDocument.CreateElement(name);
            parent.AppendChild(newElement);
            return newElement;
        }

        public override bool Execute()
        {
            // Stays false when there is no Processes group or the connection fails to open, so the
            // task then reports failure.
            bool result = false;
            Log.LogMessage(MessageImportance.Normal, "Deploy Processes: Task Started (" + DateTime.Now.ToString() + ")");

            // Loop over process in group

            bool firstTime = false;
            // Null when the environment has no group of that name; the lookup ignores case.
            DeploymentResourceGroup resourceGroup = CurrentEnvironment.ResourceGroups["Processes"];
            if (resourceGroup != null)
            {
                // Optional: when absent, View elements keep their File attributes.
                DeploymentResourceGroup resourceViewGroup = CurrentEnvironment.ResourceGroups["Views"];
                SourceCode.Workflow.Management.WorkflowManagementServer s = null;
                foreach (DeploymentResource resource in resourceGroup.Resources)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    // The resolver is cleared so loading resource content fetches no external DTDs
                    // or entities.
                    xmlDoc.LoadXml(resource.Content);

                    XmlNode tfNode = xmlDoc.DocumentElement.Attributes.GetNamedItem("TargetFramework");
                    if (tfNode != null)
                    {
                        // Runs outside the try below, so an unsupported framework or a failed
                        // server query leaves Execute as an exception instead of a logged false
                        // result.
                        CheckServerFrameworkSupport(new Version(tfNode.Value));
                    }

                    // Only the first process document supplies Root and ClientVersion on the
                    // export root; later documents' values are ignored.
                    if (firstTime == false)
                    {
                        XmlAttribute rootAttribute = exportDoc.CreateAttribute("Root");
                        rootAttribute.Value = xmlDoc.DocumentElement.Attributes.GetNamedItem("Root").Value;
                        exportDoc.DocumentElement.Attributes.Append(rootAttribute);

                        XmlNode clientVersion = xmlDoc.DocumentElement.Attributes.GetNamedItem("ClientVersion");
                        if (clientVersion != null)
                        {
                            rootAttribute = exportDoc.CreateAttribute("ClientVersion");
                            rootAttribute.Value = clientVersion.InnerText;
                            exportDoc.DocumentElement.Attributes.Append(rootAttribute);
                        }

                        firstTime = true;
                    }

                    // If Proc Node present, then add to Proces Node


                    XmlNode procNode = xmlDoc.DocumentElement.SelectSingleNode("Proc");
                    // A new GUID is given when UpdateMode is missing or exactly "False"; the
                    // comparison is case-sensitive, so "false" keeps the existing GUID.
                    if (procNode.Attributes.GetNamedItem("UpdateMode") == null || procNode.Attributes.GetNamedItem("UpdateMode").Value == "False")
                    {
                        string newGuid;
                        string procGuid;


                        Guid newId = Guid.NewGuid();
                        // "N" format gives 32 hex digits with no hyphens or braces.
                        newGuid = newId.ToString("N");
                        procGuid = procNode.Attributes.GetNamedItem("Guid").Value;


                        procNode.Attributes.GetNamedItem("Guid").Value = newGuid;

                        // Layers that pointed at the old GUID are rewritten so they still belong
                        // to the renamed process.
                        foreach (XmlNode layerNode in xmlDoc.DocumentElement.SelectNodes("Layers/Layer[@ProcGuid='" + procGuid + "']"))
                        {
                            layerNode.Attributes.GetNamedItem("ProcGuid").Value = newGuid;
                        }
                    }

                    // Always set to the environment name so the process uses the string table that
                    // Execute adds for this environment after the loop.
                    if (procNode.Attributes.GetNamedItem("StringTable") != null)
                    {
                        procNode.Attributes.GetNamedItem("StringTable").Value = CurrentEnvironment.Name;
                    }
                    else
                    {
                        XmlAttribute stAttribute = xmlDoc.CreateAttribute("StringTable");
                        stAttribute.Value = CurrentEnvironment.Name;
                        procNode.Attributes.Append(stAttribute);
                    }

                    if (resourceViewGroup != null)
                    {

                        // A View whose File attribute names a resource in the Views group
                        // (ignoring case) gets that content as a CDATA child and loses its File
                        // attribute; unmatched views are left unchanged.
                        foreach (XmlNode viewNode in procNode.SelectNodes("Views/View"))
                        {
                            XmlAttribute fileAtt = viewNode.Attributes.GetNamedItem("File") as XmlAttribute;

                            if (resourceViewGroup.Resources.Contains(fileAtt.Value))
                            {

                                DeploymentResource viewResource = resourceViewGroup.Resources[fileAtt.Value];
                                viewNode.AppendChild(xmlDoc.CreateCDataSection(viewResource.Content));
                                viewNode.Attributes.Remove(fileAtt);
                            }

                        }
                    }

                    // Imported as a deep copy only after the GUID, string table and view edits, so
                    // the export carries the edited node.
                    processesNode.AppendChild(exportDoc.ImportNode(procNode, true));

                    Log.LogMessage(MessageImportance.Normal, "Adding Process : " + procNode.Attributes.GetNamedItem("Folder").Value + @"\" + procNode.Attributes.GetNamedItem("Name").Value);

                    // Every layer in the document is copied, not only those of this process.
                    foreach (XmlNode node in xmlDoc.DocumentElement.SelectNodes("Layers/Layer"))
                    {
                        layersNode.AppendChild(exportDoc.ImportNode(node, true));
                    }

                    foreach (XmlNode node in xmlDoc.DocumentElement.SelectNodes("Assemblies/Assembly"))
                    {
                        // Assemblies are de-duplicated by text, so the same file named by several
                        // processes is added once.
                        if (assembliesNode.SelectSingleNode("Assembly[.='" + node.InnerText + "']") == null)
                            assembliesNode.AppendChild(exportDoc.ImportNode(node, true));
                    }

                    foreach (XmlNode node in xmlDoc.DocumentElement.SelectNodes("DestinationQueues/DestQueue"))
                    {
                        // Destination queues are de-duplicated by their Name attribute.
                        if (destinationQueuesNode.SelectSingleNode("DestQueue[@Name=\"" + node.Attributes.GetNamedItem("Name").Value + "\"]") == null)
                            destinationQueuesNode.AppendChild(exportDoc.ImportNode(node, true));
                    }

                }

                // Created only after all processes are merged; nothing is sent to the server until
                // the try block below.
                s = new SourceCode.Workflow.Management.WorkflowManagementServer();


                try
                {
                    //Add General Information
                    XmlAttribute nameAttribute = exportDoc.CreateAttribute("Name");
                    // The label name and description become the Name and Desc attributes of the
                    // export root.
                    nameAttribute.Value = CurrentEnvironment.DeploymentLabelName;
                    exportDoc.DocumentElement.Attributes.Append(nameAttribute);
                    nameAttribute = exportDoc.CreateAttribute("Desc");
                    nameAttribute.Value = CurrentEnvironment.DeploymentLabelDescription;
                    exportDoc.DocumentElement.Attributes.Append(nameAttribute);

                    //Add String Items
                    XmlNode sntemp = AddStringTable(stringTablesNode, CurrentEnvironment.Name);

                    // Every environment property, including those used for connection strings or
                    // ImpersonateUser, becomes an entry in the environment's string table;
                    // enumeration order follows the hashtable.
                    foreach (System.Collections.DictionaryEntry entry in CurrentEnvironment.Properties)
                    {
                        AddStringTableEntry(sntemp, entry.Key.ToString(), entry.Value.ToString());
                    }

                    //Export the xml
                    using (BaseAPIConnection connection = s.CreateConnection())
                    {

                        // When OpenEx returns false nothing is logged and result stays false.
                        if (s.OpenEx(CurrentEnvironment.WorkflowManagementConnectionString))
                        {
                             //Impersinate if possible
                            if (CurrentEnvironment.Properties.Contains("ImpersonateUser"))
                            {
                                string userName = CurrentEnvironment.Properties["ImpersonateUser"];

                                if (!String.IsNullOrEmpty(userName))
                                {
                                    // Only a non-empty ImpersonateUser property triggers
                                    // impersonation on this connection.
                                    ImpersonateUser(connection, userName);
                                }
                            }


                            SourceCode.Workflow.Management.Export export = new SourceCode.Workflow.Management.Export();

                            // Assembly names in the export are paths relative to the project
                            // file's directory.
                            string fileLocation = Path.GetDirectoryName(BuildEngine.ProjectFileOfTaskNode);
                            foreach (XmlNode node in assembliesNode.SelectNodes("Assembly"))
                            {
                                export.AddReference(System.IO.Path.Combine(fileLocation, node.InnerText));
                            }
                            // Assemblies are passed as references and then removed, so the
                            // serialized XML carries no Assemblies element.
                            exportDoc.DocumentElement.RemoveChild(assembliesNode);
                            export.Xml = exportDoc.OuterXml;

                            // Testing mode builds and serializes the full document but skips the
                            // server call and still reports success.
                            if (!this.TestingMode)
                            {
                                // result is still false here, so this is effectively the export's
                                // own return value.
                                result |= s.Export(export);
                            }
                            else
                            {
                                Log.LogMessage(MessageImportance.Normal, "Testing Completed Successfully.");
                                result = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // One summary message, then each exception in the inner-exception chain is
                    // logged as its own error.
                    Log.LogMessage(MessageImportance.High, "Deploy Process: Task Error: " + ex.Message.ToString() + " (" + DateTime.Now.ToString() + ")");
                    Exception subex = ex;
                    while (subex != null)
                    {
                        Log.LogErrorFromException(subex, false);
                        subex = subex.InnerException;
                    }
                    result = false;
                }
                finally
                {
                    // Only drops the reference; the connection was already disposed by the using
                    // block.
                    s = null;
                }
            }
            else
            {
                // The task returns false here, which MSBuild treats as failure.
                Log.LogMessage(MessageImportance.Normal, "No Processes to deploy");
            }



            Log.LogMessage(MessageImportance.Normal, "Deploy Process: Task Completed (" + DateTime.Now.ToString() + ")");

            return result;
        }

        /// <summary>
        /// Throws when the target framework is 4.0 or later but the server's framework is older.
        /// </summary>
        private void CheckServerFrameworkSupport(Version targetFramework)
        {
            if (targetFramework == null)
                throw new ArgumentNullException("targetFramework");

            if (_serverVersion == null)
            {
                SourceCode.Hosting.Client.ManagementAPI m = new SourceCode.Hosting.Client.ManagementAPI();
                try
                {
                    using (m.CreateConnection())
                    {
                        // The first call opens a management connection with the workflow
                        // connection string just to read the server's framework version.
                        m.Connection.Open(CurrentEnvironment.WorkflowManagementConnectionString);
                        _serverVersion = m.GetServerFrameworkVersion();
                    }
                }
                finally { m = null; }
            }
            // Only major and minor of the server version count: target 4.0 with server 2.0.50727
            // compares 2.0 < 4.0 and throws, while a 3.5 target never throws.
            if (targetFramework >= new Version(4, 0) && new Version(_serverVersion.Major, _serverVersion.Minor) < new Version(4, 0))
                throw new NotSupportedException(string.Format(Resources.ServerFrameworkNotSupported, targetFramework.ToString()));
        }


        /// <summary>
        /// Calls the connection's non-public ImpersonateInternal method through reflection, passing
        /// the user name, the enum value UserRequested and true.
        /// </summary>
        static internal void ImpersonateUser(BaseAPIConnection connection, string userFqn)
        {
            // The enum type is looked up by name in the assembly that defines the runtime
            // connection type.
            System.Reflection.Assembly SCHostClientAssembly = System.Reflection.Assembly.GetAssembly(connection.GetType());

            System.Reflection.BindingFlags bf = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.InvokeMethod;
            System.Reflection.MethodInfo m = typeof(SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection).GetMethod("ImpersonateInternal", bf);
            // The enum name is parsed ignoring case; if the type or method is not found, the later
            // call throws.
            object impersonationType = Enum.Parse(SCHostClientAssembly.GetType("SourceCode.Hosting.Client.BaseAPI.ImpersonationType"), "UserRequested", true);
            m.Invoke(connection, new object[] { userFqn, impersonationType, true });
        }
    }
}
