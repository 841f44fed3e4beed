/*
 * An MSBuild task that publishes SmartObject definitions. Execute turns each resource in the
 * current environment's "SmartObjects" group into a definition and adds it to one publish set, and
 * a name or Guid already in the set aborts the run. It then reads host and port from the
 * SmartObject connection string for logging, opens a management connection with the full string,
 * and publishes the set unless TestingMode is on. Exceptions in that sequence are logged as build
 * errors and make the task return false, and any open connection is closed afterwards. The private
 * helpers send messages at High importance, most with the local time in front.
 */
using System;
using System.Collections.Generic;

using Microsoft.Build.Utilities;
using Microsoft.Build.Framework;

using SmoLink = SourceCode.SmartObjects.Management;
using SmoDef = SourceCode.SmartObjects.Authoring;
using System.Xml;

namespace SourceCode.DeploymentTasks.SmartObjects
{
    public class SmartObjectDeployTask : DeploymentTask
    {
        public SmartObjectDeployTask() : base()
        {
        }


        /// <summary>
        /// Returns true after publishing, or after connecting in TestingMode, and false when
        /// anything in the try block throws. When the group lookup yields null, only a message is
        /// logged, and the empty set still goes through connecting and publishing.
        /// </summary>
        public override bool Execute()
        {
            this.WriteHeaderMessage(Resources.InfoSmartObjectTaskStarted);
            bool success = false;

            SmoLink.SmartObjectManagementServer smartObjectManagementServer = new SmoLink.SmartObjectManagementServer();
            SmoDef.SmartObjectDefinitionsPublish smartObjectDefinition = new SmoDef.SmartObjectDefinitionsPublish();

            DeploymentResourceGroup resourceGroup = this.CurrentEnvironment.ResourceGroups["SmartObjects"];

            try
            {
                if (resourceGroup != null)
                {
                    foreach (DeploymentResource so in resourceGroup.Resources)
                    {
                        // Parses the resource content. A definition that cannot be created throws
                        // and ends the whole run before anything is published.
                        SmoDef.SmartObjectDefinition soDef = SmoDef.SmartObjectDefinition.Create(so.Content);

                        // Builds a readable "category\DisplayName" label for error messages, such
                        // as "HR\Employee". Without a deploymentcategory element the label is just
                        // the display name.
                        string categoryDuplicate = string.Empty;
                        if (soDef.Metadata.ServiceElements.ContainsName("deploymentcategory")) 
                            categoryDuplicate = soDef.Metadata.ServiceElements["deploymentcategory"].Value + @"\" + soDef.DisplayName;
                        else 
                            categoryDuplicate = soDef.DisplayName;

                        // Checks only against definitions already added in this run, not against
                        // the server. The first clash throws, so nothing is published.
                        foreach (SmoDef.SmartObjectDefinition existingSo in smartObjectDefinition.SmartObjects)
                        {
                            string categoryExistingSo = string.Empty;
                            if (existingSo.Metadata.ServiceElements.ContainsName("deploymentcategory"))
                                categoryExistingSo = existingSo.Metadata.ServiceElements["deploymentcategory"].Value + @"\" + existingSo.DisplayName;
                            else 
                                categoryExistingSo = existingSo.DisplayName;

                            // The SystemName clash is tested before the Guid clash, so a
                            // definition that matches on both is reported by name.
                            if (existingSo.Name == soDef.Name)
                                throw new Exception(string.Format("Duplicate smartobjects can not be published.  '{0}' has the same SystemName as '{1}'", categoryDuplicate, categoryExistingSo));

                            if (existingSo.Guid == soDef.Guid)
                                throw new Exception(string.Format("Duplicate smartobjects can not be published.  '{0}' has the same Guid as '{1}'", categoryDuplicate, categoryExistingSo));
                        }

                        smartObjectDefinition.SmartObjects.Add(soDef);
                    }
                }
                else
                    this.WriteHeaderMessage(Resources.InfoNoSmartObjects);


                string host = string.Empty;
                string port = string.Empty;
                // Splitting on both separators flattens "Host=srv01;Port=5555" into [Host, srv01,
                // Port, 5555], so each value sits directly after its key. RemoveEmptyEntries drops
                // the empty piece after a trailing ';'.
                string[] s = { "=", ";" };
                string[] connectionParameters = this.CurrentEnvironment.SmartObjectConnectionString.Split(s, StringSplitOptions.RemoveEmptyEntries);

                //start at index 0, iterate though and check for name value pair for port and host, the valaue will always be next in the array.
                for (int i = 0; i < connectionParameters.Length - 1; i++)
                {
                    // Keys match ignoring case. The inner i++ reads the value, and the loop's own
                    // i++ then moves to the next key. The last element is never tested as a key,
                    // because a key there would have no value.
                    if (connectionParameters[i].ToLower() == "port")
                    {
                        i++;

                        if (i < connectionParameters.Length)
                            port = connectionParameters[i];
                    }
                    if (connectionParameters[i].ToLower() == "host")
                    {
                        i++;

                        // The host is upper-cased only for the log line, so srv01 is logged as
                        // SRV01.
                        if (i < connectionParameters.Length)
                            host = connectionParameters[i].ToUpper();
                    }
                }

                // Host and port stay empty when those keys are absent. They are only logged, while
                // Open below receives the unparsed string.
                this.WriteLogMessage(string.Format(Resources.InfoCreatingConnection, host, port));

                // CreateConnection must run before Connection is used, because Open is called on
                // the connection it creates.
                smartObjectManagementServer.CreateConnection();
                smartObjectManagementServer.Connection.Open(this.CurrentEnvironment.SmartObjectConnectionString);

                this.WriteLogMessage(Resources.InfoConnected);

                // In TestingMode the set is still built, checked for duplicates and connected to,
                // but not published.
                if (this.TestingMode == false)
                    smartObjectManagementServer.PublishSmartObjects(smartObjectDefinition.ToPublishXml());
                else
                {
                    this.WriteLogMessage(Resources.InfoTestingCompleted);
                    success = true;
                }

                // Reached in both modes, so success is true whenever nothing threw. The set is
                // listed afterwards even in TestingMode.
                success = true;

                this.WriteHeaderMessage("Smartobjects deployed:");

                foreach (SmoDef.SmartObjectDefinition so in smartObjectDefinition.SmartObjects)
                {
                    this.WriteLogMessage(so.Metadata.DisplayName, false);
                }
            }
            catch (Exception ex)
            {
                // Reported through LogError as a build error, after which success is reset to
                // false.
                this.WriteErrorMessage(string.Format(Resources.ErrorSmartObjectTask, ex.Message.ToString()));
                success = false;
            }
            finally
            {
                // Errors while closing are swallowed, so closing never changes the returned
                // result.
                if (smartObjectManagementServer != null)
                {
                    try
                    {
                        if (smartObjectManagementServer.Connection != null && smartObjectManagementServer.Connection.IsConnected == true)
                            smartObjectManagementServer.Connection.Close();
                    }
                    catch
                    {
                    }
                }

                smartObjectManagementServer = null;
            }

            this.WriteHeaderMessage(Resources.InfoSmartObjectTaskCompleted);

            return success;
        }

        /// <summary>
        /// Base logger for the overloads below. With includeTime set, the local time and ":  " are
        /// put in front of the message.
        /// </summary>
        private void WriteLogMessage(MessageImportance importance, string message, bool includeTime)
        {
            string outMessage = string.Empty;

            if (includeTime == true)
                outMessage = DateTime.Now.ToString() + ":  " + message;
            else
                outMessage = message;

            this.Log.LogMessage(importance, outMessage);
        }
        private void WriteLogMessage(string message)
        {
            this.WriteLogMessage(MessageImportance.High, message, true);
        }
        private void WriteLogMessage(string message, bool includeTime)
        {
            this.WriteLogMessage(MessageImportance.High, message, includeTime);
        }

        private void WriteHeaderMessage(string message)
        {
            // Surrounds the text with a run of '=' on each side, separated by tabs. A line break
            // and the local time come before it, and a line break after it.
            string outMessage = "===============" + "\t" + message + "\t" + "===============" + "\r\n";

            this.WriteHeaderMessage(MessageImportance.High, "\r\n" + DateTime.Now.ToString() + ":  " + outMessage);
        }
        private void WriteHeaderMessage(MessageImportance importance, string message)
        {
            this.Log.LogMessage(importance, message);
        }

        private void WriteErrorMessage(string message)
        {
            this.Log.LogError(message);
        }

        /// <summary>
        /// Splits a SmartObject XML document into its category and the rest of the definition. The
        /// category node under smartobjectroot is read and then removed, so SmartObjectXML no
        /// longer contains it. Name comes from metadata/display/displayname, and a missing category
        /// or displayname node makes the constructor throw.
        /// </summary>
        private class SmartObjectDeploy
        {
            private string _smartObjectXML;
            private string _category;
            private string _name;

            public SmartObjectDeploy(string smartObjectXML)
            {
                XmlDocument soDefinition = new XmlDocument();
                soDefinition.LoadXml(smartObjectXML);

                XmlNode categoryNode = soDefinition.SelectSingleNode(@"smartobjectroot/category");
                this._category = categoryNode.InnerText;
                soDefinition.FirstChild.RemoveChild(categoryNode);

                this._smartObjectXML = soDefinition.OuterXml;

                XmlNode nameNode = soDefinition.SelectSingleNode("smartobjectroot/metadata/display/displayname");
                _name = nameNode.InnerText;
            }

            public string SmartObjectXML
            {
                get { return this._smartObjectXML; }
            }
            public string Category
            {
                get { return this._category; }
            }
            public string Name
            {
                get { return this._name; }
            }
        }
        /// <summary>
        /// Reads and removes the displayname and type attributes on the first node of the parsed
        /// document. Display becomes true when the first associations element has any inner XML.
        /// </summary>
        private class AssociationDeploy
        {
            private bool _display = false;
            private string _associationXML = string.Empty;
            private string _name = string.Empty;
            private string _type = string.Empty;

            public AssociationDeploy(string associationXML)
            {
                XmlDocument association = new XmlDocument();
                association.LoadXml(associationXML);

                XmlAttribute nameAttribute = association.FirstChild.Attributes["displayname"];
                if (nameAttribute != null)
                {
                    _name = nameAttribute.Value;
                    association.FirstChild.Attributes.Remove(nameAttribute);
                }

                XmlAttribute typeAttribute = association.FirstChild.Attributes["type"];
                if (typeAttribute != null)
                {
                    _type = typeAttribute.Value;
                    association.FirstChild.Attributes.Remove(typeAttribute);
                }

                // An associations element must exist somewhere in the document, since the result
                // of SelectSingleNode is dereferenced here.
                if (association.SelectSingleNode(@"//associations").InnerXml != string.Empty)
                    _display = true;

                // Stores the input string as passed in, so AssociationXML still carries the
                // displayname and type attributes that were removed from the parsed copy.
                this._associationXML = associationXML;
            }

            public string AssociationXML
            {
                get { return this._associationXML; }
            }
            public string Name
            {
                get { return this._name; }
            }
            public string Type
            {
                get { return this._type; }
            }

            public bool Display
            {
                get { return _display; }
                set { _display = value; }
            }
        }
    }
}
