/*
 * Builds the designer's InputData document, a flat list of Property elements with a Name and a
 * Value, and returns it as a string that Helpers.ReadInputData can read back. CollectDesignerData
 * copies request values from Params and Config. When an ObjectId is given, it also looks up the
 * form, its category and its primary SmartObject references on the host server. It relies on
 * HostServerConnection, HostServerConnectionString, SqlConnectionString and UserName being set
 * beforehand, as WebDesignerManagementServer does. Later steps read back or change properties
 * already appended, so the order of appends matters. A failure in the main block returns error
 * text instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;
using System.Security.Principal;

using SourceCode.Data.ManagementDataSetTableAdapters;
using SourceCode.Framework;
using SourceCode.Forms.Authoring;
using SourceCode.SmartObjects.Client;

using SourceCode.WebDesigner.FrameworkForms.Utilities;

using SourceCode.Forms.Management;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.ContextPlugin.DataTableCache;
using SourceCode.Forms.Client.Utilities;
using SourceCode.Forms.Utilities;
using SourceCode.Configuration.EnvironmentSettings.Client;

namespace SourceCode.WebDesigner.Framework.Forms
{
    // -------------------------------------------------- //
    /// <summary>
    /// Implementation Class
    /// </summary>
    /// <class>Implementation</class>
    // -------------------------------------------------- //
    public partial class Implementation
    {
        // -------------------------------------------------- //
        /// <summary>
        /// Collect Designer Xml Data
        /// </summary>
        /// <function>CollectDesignerData</function>
        // -------------------------------------------------- //
        public string CollectDesignerData(Dictionary<string, string> Params, Dictionary<string, string> Config)
        {
            // variables
            string strContextType = "";
            // The try block fills this at its end with the serialized document, or the catch fills
            // it with the error text. This one value is what the method returns.
            string strReturnValue = "";
            // Set to "true" as the first step inside the try block and written out as the
            // ShowAdvanced property. The "false" start value only remains if an exception comes
            // before that, and then the value is never written.
            string strAllowAddAndConfig = "false";
            // Copied from the optional RuntimeServer parameter into the RuntimeServer property. An
            // absent key still produces the property, with an empty Value element, rather than
            // leaving it out.
            string strPresetDefaultRuntimeServer = "";
            // The state most menu entries and the RecentProcessesState property receive. It is
            // "Enable" by default and becomes "Disable" when the ReadOnly parameter is "true", so
            // a read-only session keeps saving and exporting but loses opening, deleting,
            // publishing and sharing.
            string strVisible = "Enable";
            // xml variables
            string strSiteUrl = Params.ContainsKey("SiteUrl") ? Params["SiteUrl"] : "";
            // Holds the form's GUID as text. A form name passed as ObjectId is replaced by that
            // form's GUID before any lookup, so every later new Guid(strObjectId) receives
            // parsable text.
            string strObjectId = "";
            // Receives the form's display name for the FormName property. The SPUser branch
            // refreshes it from a second parse of the same definition.
            string strFormName = string.Empty;
            // Holds the form's internal Name, which GetSecondaryItemReferences receives in the
            // SPUser branch.
            string strISName = string.Empty;
            // The InputData root. Each property is appended to it in sequence, and later steps
            // search it by property name, so a property must be added before anything reads it.
            XElement xmlRoot = null;
            // Declared outside the using blocks because the no-ObjectId branch creates a helper
            // only when CategoryId is given. That branch then wraps whatever the variable holds,
            // possibly null, in a using.
            CategoryHelper ch = null;
            // Stays null when neither ObjectId nor CategoryId is given. The category properties
            // then fall back to empty values and "-1", and the SharePoint15 step receives the null
            // as it stands.
            CategoryHelper.Category cat = null;

            // Params keys read with the bare indexer are required: SecurityAssembly,
            // SecurityClass, SecurityMethod, FrameworkAssembly, FrameworkClass, SiteRoot,
            // ProcessApprovalTaskFormUrl and LoggedInUser. A missing key throws
            // KeyNotFoundException, which the catch turns into the error result. Params is already
            // used for SiteUrl before this block, so a null Params throws straight to the caller.
            try
            {
                ///! Determine Designer
                strContextType = "Forms";

                ///! Display Additional ECD
                strAllowAddAndConfig = "true";

                ///! Get Advanced properties
                string strSecurityAssembly = Params["SecurityAssembly"].ToString();
                // These six values pass through unchanged into the properties of the same names
                // further down. Nothing here checks that they name real assemblies, classes or
                // methods.
                string strSecurityClass = Params["SecurityClass"].ToString();
                string strSecurityMethod = Params["SecurityMethod"].ToString();
                string strFrameworkAssembly = Params["FrameworkAssembly"].ToString();
                string strFrameworkClass = Params["FrameworkClass"].ToString();
                string strSiteRoot = Params["SiteRoot"].ToString();

                // Defaults to "false" and takes the ReportingSmartObjects parameter's text as
                // given when that key exists. The text is not checked to be a boolean.
                string strReportingSmartObjects = "false";

                bool blnSmartActions = false;

                // WindowsIdentity.Impersonate(IntPtr.Zero) reverts the thread to the process
                // identity for the smart actions lookup. Disposing the context at the end of the
                // using restores whatever identity was in force before, so later lookups run as
                // they did on entry.
                using (WindowsImpersonationContext wic = WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    blnSmartActions = frameworkBase.IsSmartActionsEnabled(HostServerConnectionString);
                }

                if (Params.ContainsKey("ReportingSmartObjects"))
                {
                    strReportingSmartObjects = Params["ReportingSmartObjects"].ToString();
                }

                // Environment Specific Url 
                string strSiteContext = "";
                // Name of the environment field that holds the site URL. Its value is looked up
                // further down only when both this name and the environment are non-empty.
                string strSiteURLEnvironmentField = "";
                string strCurrentEnvironment = "";
                // Only the text "true", in any letter case, makes this "true"; any other value or
                // a missing ReadOnly key gives "false". It is written as the ReadOnly property and
                // later decides whether strVisible turns to "Disable".
                string strNameReadonly = (Params.ContainsKey("ReadOnly") && Params["ReadOnly"].ToLower() == "true") ? "true" : "false";
                string strEnvironmentFieldValue = string.Empty;

                // The ShareContext property always receives this fixed "none".
                strSiteContext = "none";
                strSiteURLEnvironmentField = Params.ContainsKey("SiteURLEnvironmentField") ? Params["SiteURLEnvironmentField"].ToString() : "";
                strCurrentEnvironment = Params.ContainsKey("CurrentEnvironment") ? Params["CurrentEnvironment"].ToString() : "";

                // A missing or empty CurrentEnvironment parameter falls back to the server's
                // default environment. The environment field lookups below therefore have an
                // environment to work with whenever the server has a default.
                if (string.IsNullOrEmpty(strCurrentEnvironment))
                {
                    strCurrentEnvironment = GetDefaultEnvironment(HostServerConnectionString);
                }
                //Approval Process URL
                // *****************************************************************************
                //  FORM APPROVAL PROCESS
                // *****************************************************************************
                // vars
                bool blnProcessApprovalEnabled = false;
                string strProcessApprovalProcess = string.Empty;
                string strProcessApprovers = string.Empty;
                // ProcessApprovalTaskFormUrl is read with the indexer, so unlike the other
                // approval settings it is required. ProcessApprovalEnabled goes through
                // bool.Parse, which accepts "true" or "false" in any case. Text such as "yes" or
                // "1" throws FormatException, and the whole call then returns the error result.
                string strApprovalFormUrl = Params["ProcessApprovalTaskFormUrl"].ToString();

                // settings
                blnProcessApprovalEnabled = Params.ContainsKey("ProcessApprovalEnabled") ? bool.Parse(Params["ProcessApprovalEnabled"].ToString()) : false;
                strProcessApprovalProcess = Params.ContainsKey("ProcessApprovalProcess") ? Params["ProcessApprovalProcess"].ToString() : "";
                strProcessApprovers = Params.ContainsKey("ProcessApprovers") ? Params["ProcessApprovers"].ToString() : "";

                // *****************************************************************************
                //  BUILD XML
                // *****************************************************************************

                strPresetDefaultRuntimeServer = Params.ContainsKey("RuntimeServer") ? Params["RuntimeServer"].ToString() : "";

                //! SYSTEM SETTINGS
                xmlRoot = new XElement("InputData");

                XElement xmlPropertyElement = null;
                XElement xmlNameElement = null;
                XElement xmlValueElement = null;

                // #########################################

                // ProcessId
                string strProcessId = string.Empty;
                // ProcessId wins over Id when both keys exist. If ProcessId is present but empty,
                // Id is not consulted, no ProcessId property is written and the owner check at the
                // end is skipped. ShareType is still handled.
                if (Params.ContainsKey("ProcessId") || Params.ContainsKey("Id"))
                {
                    strProcessId = Params.ContainsKey("ProcessId") ? Params["ProcessId"] : Params["Id"];
                    if (!string.IsNullOrEmpty(strProcessId))
                    {
                        xmlPropertyElement = new XElement("Property");
                        xmlNameElement = new XElement("Name", "ProcessId");
                        xmlValueElement = new XElement("Value", strProcessId);
                        xmlPropertyElement.Add(xmlNameElement);
                        xmlPropertyElement.Add(xmlValueElement);
                        xmlRoot.Add(xmlPropertyElement);
                    }

                    if (Params.ContainsKey("ShareType"))
                    {
                        string strShareType = "";
                        // Matched after lower-casing, so "EDIT" and "edit" both give EditShare and
                        // "2" does too. A code outside 0 to 3, such as "5", falls to NoShare.
                        // ShareType is only read when a ProcessId or Id key is present.
                        switch (Params["ShareType"].ToLowerInvariant())
                        {
                            case "0":
                                strShareType = "NoShare";
                                break;
                            case "1":
                                strShareType = "CopyShare";
                                break;
                            case "2":
                            case "edit":
                                strShareType = "EditShare";
                                break;
                            case "3":
                                strShareType = "BothShare";
                                break;
                            default:
                                strShareType = "NoShare";
                                break;
                        }
                        xmlPropertyElement = new XElement("Property");
                        xmlNameElement = new XElement("Name", "ProcessSharedType");
                        xmlValueElement = new XElement("Value", strShareType);
                        xmlPropertyElement.Add(xmlNameElement);
                        xmlPropertyElement.Add(xmlValueElement);
                        xmlRoot.Add(xmlPropertyElement);
                    }
                }

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "IsSmartActionsEnabled");
                // XElement writes a bool as "true" or "false" in lower case. BrowseCategory and
                // other flags below are literal strings such as "True", so the document mixes both
                // spellings.
                xmlValueElement = new XElement("Value", blnSmartActions);
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);


                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "BrowseCategory");
                xmlValueElement = new XElement("Value", "True");
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                // One FormsManager on the host connection serves the name-to-GUID lookup, the form
                // info and the definition. It is also handed to the SharePoint15 step and the
                // secondary reference lookup.
                FormsManager adm = new FormsManager();
                adm.Connection = HostServerConnection;
                // Stays empty unless ObjectId is given. The SPUser branch parses it again only
                // under the same ObjectId test, so it has been loaded whenever that branch uses
                // it.
                string _formDefinition = string.Empty;
                SmartObjectClientServer socs = null;


                // #########################################

                if (Params.ContainsKey("ObjectId") && !string.IsNullOrEmpty(Params["ObjectId"]))
                {
                    strObjectId = Params["ObjectId"].ToString();
                    try
                    {
                        // The Guid constructor serves only as a format test. A GUID string keeps
                        // its original text, while anything else throws FormatException and is
                        // treated as a form name. For example, "Leave Request" is looked up and
                        // replaced by its GUID in the default lower-case hyphenated form.
                        Guid formGUID = new Guid(strObjectId);
                    }
                    catch
                    {
                        // This catch handles only the parse failure. An exception thrown by the
                        // name lookup itself leaves the catch block and reaches the outer catch,
                        // giving the error result.
                        Guid _formKey = adm.GetForm(strObjectId).Guid;
                        strObjectId = _formKey.ToString();
                    }

                    // #########################################
                    //
                    // Retrieve data from the server
                    //
                    // #########################################
                    using (ch = new CategoryHelper(HostServerConnectionString))
                    {
                        // The category, the form info and the definition are all fetched by the
                        // same GUID. The using disposes the helper when this block ends.
                        cat = ch.GetFormCategory(new Guid(strObjectId));
                        FormInfo form = adm.GetForm(new Guid(strObjectId));
                        _formDefinition = adm.GetFormDefinition(new Guid(strObjectId));
                        // A missing form or an empty definition raises PageNotValid. The caller
                        // then gets the error result rather than a document with blank form
                        // properties.
                        if (form == null || string.IsNullOrEmpty(_formDefinition))
                            throw new Exception(Resources.PageNotValid);

                        // The Form object is built from the definition only to read its names and
                        // is disposed at once.
                        using (Form frm = new Form(_formDefinition))
                        {
                            strFormName = frm.DisplayName;
                            strISName = frm.Name;
                        }

                        xmlPropertyElement = new XElement("Property");
                        xmlNameElement = new XElement("Name", "FormName");
                        xmlValueElement = new XElement("Value", strFormName);
                        xmlPropertyElement.Add(xmlNameElement);
                        xmlPropertyElement.Add(xmlValueElement);
                        xmlRoot.Add(xmlPropertyElement);

                        xmlPropertyElement = new XElement("Property");
                        xmlNameElement = new XElement("Name", "FormModifiedDate");
                        // XElement writes a DateTime in the XML Schema date-time format, so the
                        // text does not depend on the server's culture settings.
                        xmlValueElement = new XElement("Value", form.ModifiedDate);
                        xmlPropertyElement.Add(xmlNameElement);
                        xmlPropertyElement.Add(xmlValueElement);
                        xmlRoot.Add(xmlPropertyElement);

                        xmlPropertyElement = new XElement("Property");
                        xmlNameElement = new XElement("Name", "CategoryName");
                        xmlValueElement = new XElement("Value", cat.Name);
                        xmlPropertyElement.Add(xmlNameElement);
                        xmlPropertyElement.Add(xmlValueElement);
                        xmlRoot.Add(xmlPropertyElement);

                        xmlPropertyElement = new XElement("Property");
                        xmlNameElement = new XElement("Name", "CategoryFullPath");
                        string strFullPath = cat.FullPath;
                        // Drops the first segment of the category path, up to and including its
                        // first backslash. "Root\Forms\HR" becomes "Forms\HR", and a path with no
                        // backslash, such as "Root", becomes empty.
                        if (strFullPath.Contains('\\'))
                        {
                            strFullPath = strFullPath.Remove(0, strFullPath.IndexOf('\\') + 1);
                        }
                        else
                        {
                            strFullPath = "";
                        }
                        xmlValueElement = new XElement("Value", strFullPath);
                        xmlPropertyElement.Add(xmlNameElement);
                        xmlPropertyElement.Add(xmlValueElement);
                        xmlRoot.Add(xmlPropertyElement);

                        xmlPropertyElement = new XElement("Property");
                        xmlNameElement = new XElement("Name", "CategoryId");
                        xmlValueElement = new XElement("Value", cat.Id.ToString());
                        xmlPropertyElement.Add(xmlNameElement);
                        xmlPropertyElement.Add(xmlValueElement);
                        xmlRoot.Add(xmlPropertyElement);

                        xmlPropertyElement = new XElement("Property");
                        xmlNameElement = new XElement("Name", "ObjectId");
                        // ObjectId is written after the lookup, so a form name given as ObjectId
                        // comes back to the designer as the form's GUID.
                        xmlValueElement = new XElement("Value", strObjectId);
                        xmlPropertyElement.Add(xmlNameElement);
                        xmlPropertyElement.Add(xmlValueElement);
                        xmlRoot.Add(xmlPropertyElement);

                        // CreateConnection runs before the connection is replaced with
                        // HostServerConnection. The using below disposes whatever socs.Connection
                        // returns once the reference scan ends.
                        socs = new SmartObjectClientServer();
                        socs.CreateConnection();
                        socs.Connection = HostServerConnection;
                        using (SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection baseAPIConnection = socs.Connection)
                        {
                            // look up references
                            SourceCode.Forms.Utilities.FormsHelper formsHelper = new SourceCode.Forms.Utilities.FormsHelper(adm.Connection);
                            // The scan walks from the form's references to each element and asks
                            // for that element's own items. It keeps SmartObject method references
                            // whose ContextType property is "Primary", and the reference Value is
                            // taken as the SmartObject GUID.
                            ItemCollection form_element = formsHelper.GetItems(TargetType.Form, new Guid(strObjectId), ResultTypes.Reference);
                            // Entries take the form "name|display name" and are joined by "~|~",
                            // for example "Orders|Order List~|~Customers|Customer List". The first
                            // entry has both "~" and "|" replaced with "_"; later entries have
                            // only "|" replaced.
                            string strSmartObjectNames = "";
                            foreach (Item form_Element in form_element)
                            {
                                foreach (Item element in form_Element.Items)
                                {
                                    foreach (Item element_component in formsHelper.GetItems(TargetType.Element, element.Guid, ResultTypes.One))
                                    {
                                        foreach (Item element_componentReference in element_component.Items)
                                        {
                                            if (element_componentReference.ItemType == ItemType.SmartObjectMethodReference)
                                            {
                                                if (element_componentReference.Properties["ContextType"] != null
                                                    && element_componentReference.Properties["ContextType"] == "Primary")
                                                {
                                                    // A reference whose SmartObject cannot be read,
                                                    // including one whose Value is not a GUID, is
                                                    // skipped and the scan moves on to the next
                                                    // reference. Duplicates are not removed, so a
                                                    // SmartObject referenced twice is listed twice.
                                                    try
                                                    {
                                                        SmartObject tmpSmartObject = socs.GetSmartObject(new Guid(element_componentReference.Value));
                                                        if (tmpSmartObject != null)
                                                        {                                                            
                                                            strSmartObjectNames += string.IsNullOrEmpty(strSmartObjectNames) ? tmpSmartObject.Name.Replace("~","_").Replace("|", "_") + "|" + tmpSmartObject.Metadata.DisplayName.Replace("~", "_").Replace("|", "_") : "~|~" + tmpSmartObject.Name.Replace("|", "_")
                                                                                                                            + "|" + tmpSmartObject.Metadata.DisplayName.Replace("|", "_");
                                                        }
                                                    }
                                                    catch { }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Written even when no references are found, in which case the Value
                            // is empty.
                            xmlPropertyElement = new XElement("Property");
                            xmlNameElement = new XElement("Name", "SmartObjectNames");
                            xmlValueElement = new XElement("Value", strSmartObjectNames);
                            xmlPropertyElement.Add(xmlNameElement);
                            xmlPropertyElement.Add(xmlValueElement);
                            xmlRoot.Add(xmlPropertyElement);
                        }
                    }
                    // Cleared here. The SPUser branch creates its own instance when it needs one.
                    socs = null;
                }
                else
                {
                    // Without an ObjectId, the form properties get empty values and the category
                    // comes from CategoryId when that key is given. int.Parse makes a non-numeric
                    // CategoryId throw, which gives the error result.
                    if (Params.ContainsKey("CategoryId"))
                    {
                        ch = new CategoryHelper(HostServerConnectionString);
                        cat = ch.GetCategory(int.Parse(Params["CategoryId"]));
                    }

                    // A using on a null variable is allowed in C# and simply skips Dispose, so
                    // this block works whether or not CategoryId created a helper.
                    using (ch)
                    {
                        xmlPropertyElement = new XElement("Property");
                        xmlNameElement = new XElement("Name", "ObjectId");
                        xmlValueElement = new XElement("Value", "");
                        xmlPropertyElement.Add(xmlNameElement);
                        xmlPropertyElement.Add(xmlValueElement);
                        xmlRoot.Add(xmlPropertyElement);

                        xmlPropertyElement = new XElement("Property");
                        xmlNameElement = new XElement("Name", "PageName");
                        xmlValueElement = new XElement("Value", "");
                        xmlPropertyElement.Add(xmlNameElement);
                        xmlPropertyElement.Add(xmlValueElement);
                        xmlRoot.Add(xmlPropertyElement);

                        xmlPropertyElement = new XElement("Property");
                        xmlNameElement = new XElement("Name", "CategoryName");
                        if (cat != null)
                        {
                            xmlValueElement = new XElement("Value", cat.Name);
                        }
                        else
                        {
                            xmlValueElement = new XElement("Value", "");
                        }
                        xmlPropertyElement.Add(xmlNameElement);
                        xmlPropertyElement.Add(xmlValueElement);
                        xmlRoot.Add(xmlPropertyElement);

                        xmlPropertyElement = new XElement("Property");
                        xmlNameElement = new XElement("Name", "CategoryFullPath");
                        if (cat != null)
                        {
                            string strFullPath = cat.FullPath;
                            if (strFullPath.Contains('\\'))
                            {
                                strFullPath = strFullPath.Remove(0, strFullPath.IndexOf('\\') + 1);
                            }
                            else
                            {
                                strFullPath = "";
                            }
                            xmlValueElement = new XElement("Value", strFullPath);
                        }
                        else
                        {
                            xmlValueElement = new XElement("Value", "");
                        }
                        xmlPropertyElement.Add(xmlNameElement);
                        xmlPropertyElement.Add(xmlValueElement);
                        xmlRoot.Add(xmlPropertyElement);

                        xmlPropertyElement = new XElement("Property");
                        xmlNameElement = new XElement("Name", "CategoryId");
                        if (cat != null)
                        {
                            xmlValueElement = new XElement("Value", cat.Id.ToString());
                        }
                        else
                        {
                            // Without a category, CategoryId is "-1", while CategoryName and
                            // CategoryFullPath are empty strings.
                            xmlValueElement = new XElement("Value", "-1");
                        }
                        xmlPropertyElement.Add(xmlNameElement);
                        xmlPropertyElement.Add(xmlValueElement);
                        xmlRoot.Add(xmlPropertyElement);
                    }
                }

                if (Params.ContainsKey("WorkflowName"))
                {
                    string strWorkflowName = Params["WorkflowName"].ToString();
                    xmlPropertyElement = new XElement("Property");
                    xmlNameElement = new XElement("Name", "WorkflowName");
                    // Written only when the WorkflowName key exists. The value passes through
                    // RemoveSpecialCharacters, and an empty parameter still produces the property.
                    xmlValueElement = new XElement("Value", RemoveSpecialCharacters(strWorkflowName));
                    xmlPropertyElement.Add(xmlNameElement);
                    xmlPropertyElement.Add(xmlValueElement);
                    xmlRoot.Add(xmlPropertyElement);
                }

                // Name Readonly

                if (Params.ContainsKey("NameReadOnly") && !string.IsNullOrEmpty(Params["NameReadOnly"]))
                {
                    // NameReadOnly, FormRequired, DataFields and TemplateName are each written
                    // only when their keys hold non-empty text. NameReadOnly is separate from the
                    // ReadOnly parameter that drives the menu states.
                    string strNameReadOnly = Params["NameReadOnly"];
                    xmlPropertyElement = new XElement("Property");
                    xmlNameElement = new XElement("Name", "NameReadOnly");
                    xmlValueElement = new XElement("Value", strNameReadOnly);
                    xmlPropertyElement.Add(xmlNameElement);
                    xmlPropertyElement.Add(xmlValueElement);
                    xmlRoot.Add(xmlPropertyElement);
                }

                if (Params.ContainsKey("FormRequired") && !string.IsNullOrEmpty(Params["FormRequired"]))
                {
                    string strFormRequired = Params["FormRequired"];
                    xmlPropertyElement = new XElement("Property");
                    xmlNameElement = new XElement("Name", "FormRequired");
                    xmlValueElement = new XElement("Value", strFormRequired);
                    xmlPropertyElement.Add(xmlNameElement);
                    xmlPropertyElement.Add(xmlValueElement);
                    xmlRoot.Add(xmlPropertyElement);
                }

                if (Params.ContainsKey("DataFields") && !string.IsNullOrEmpty(Params["DataFields"]))
                {
                    string strDataFields = Params["DataFields"];
                    xmlPropertyElement = new XElement("Property");
                    xmlNameElement = new XElement("Name", "DataFields");
                    xmlValueElement = new XElement("Value", strDataFields);
                    xmlPropertyElement.Add(xmlNameElement);
                    xmlPropertyElement.Add(xmlValueElement);
                    xmlRoot.Add(xmlPropertyElement);
                }

                if (Params.ContainsKey("TemplateName") && !string.IsNullOrEmpty(Params["TemplateName"]))
                {
                    string strTemplateName = Params["TemplateName"];
                    xmlPropertyElement = new XElement("Property");
                    xmlNameElement = new XElement("Name", "TemplateName");
                    xmlValueElement = new XElement("Value", strTemplateName);
                    xmlPropertyElement.Add(xmlNameElement);
                    xmlPropertyElement.Add(xmlValueElement);
                    xmlRoot.Add(xmlPropertyElement);
                }

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "DisplayWelcome");
                xmlValueElement = new XElement("Value", "false");
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                // Version Exception
                xmlPropertyElement = new XElement("Property");
                XElement versionExceptionName;
                XElement versionExceptionVersion;
                XElement xmlVersionExceptions;

                // Each Config pair becomes an Exception element with the key as Name and the value
                // as Version. For example, {"FormA": "3"} gives
                // <Exception><Name>FormA</Name><Version>3</Version></Exception>. A null or empty
                // Config leaves an empty VersionException element.
                versionExceptionName = new XElement("Name", "VersionException");
                xmlVersionExceptions = new XElement("VersionException");
                if (Config != null)
                {
                    foreach (KeyValuePair<string, string> keyValuePair in Config)
                    {
                        XElement xmlVersionException = new XElement("Exception");
                        XElement name = new XElement("Name");
                        name.Value = keyValuePair.Key;
                        xmlVersionException.Add(name);
                        XElement version = new XElement("Version");
                        version.Value = keyValuePair.Value;
                        xmlVersionException.Add(version);
                        xmlVersionExceptions.Add(xmlVersionException);
                    }
                }
                
                // The VersionException tree is serialized and stored as the Value's text. In the
                // output it therefore appears escaped as a string, unlike the DestTypes and
                // ContextPlugins values, which are nested as elements.
                xmlValueElement = new XElement("Value", xmlVersionExceptions.ToString());
                xmlPropertyElement.Add(versionExceptionName);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);




                //Read Only
                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "ReadOnly");
                // Written from strNameReadonly, so the value is always "true" or "false" whatever
                // text the ReadOnly parameter held.
                xmlValueElement = new XElement("Value", strNameReadonly);
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "DisplayRuntimeUsers");
                xmlValueElement = new XElement("Value", "False");
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "DisplayInstruction");
                xmlValueElement = new XElement("Value", "True");
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "LoggedInUser");
                // Taken from the LoggedInUser parameter as passed. The owner check at the end
                // compares against UserName instead, not against this value.
                xmlValueElement = new XElement("Value", Params["LoggedInUser"]);
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                // client event checks
                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "ClientEventCheck");
                xmlValueElement = new XElement("Value", "");
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);


                // destination rules                

                // target types
                xmlPropertyElement = new XElement("Property");
                // Each DestType's text is a label from Resources, and its attributes give a Label,
                // UseDomain "false", the account Type and an empty ExtraData. EscalationUserSearch
                // and ShareSearch offer users only, UserSearch adds groups and roles, and
                // StartRightsSearch adds groups and a second group entry labelled "SP".
                xmlNameElement = new XElement("Name", "EscalationUserSearch");
                XElement xmlDestTypes = new XElement("DestTypes");

                XElement xmlDestType;
                XAttribute xmlAttribute;

                xmlDestType = new XElement("DestType", Resources.DestSearchPeople);
                // DefaultLabel is the same value used as the fallback SecurityLabel near the end.
                xmlAttribute = new XAttribute("Label", DefaultLabel);
                xmlDestType.Add(xmlAttribute);
                xmlAttribute = new XAttribute("UseDomain", "false");
                xmlDestType.Add(xmlAttribute);
                xmlAttribute = new XAttribute("Type", "User");
                xmlDestType.Add(xmlAttribute);
                xmlAttribute = new XAttribute("ExtraData", "");
                xmlDestType.Add(xmlAttribute);

                xmlDestTypes.Add(xmlDestType);

                xmlValueElement = new XElement("Value", xmlDestTypes);
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                // user rule
                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "UserSearch");
                xmlDestTypes = new XElement("DestTypes");

                xmlDestType = new XElement("DestType", Resources.DestSearchPeople);
                xmlAttribute = new XAttribute("Label", DefaultLabel);
                xmlDestType.Add(xmlAttribute);
                xmlAttribute = new XAttribute("UseDomain", "false");
                xmlDestType.Add(xmlAttribute);
                xmlAttribute = new XAttribute("Type", "User");
                xmlDestType.Add(xmlAttribute);
                xmlAttribute = new XAttribute("ExtraData", "");
                xmlDestType.Add(xmlAttribute);

                xmlDestTypes.Add(xmlDestType);

                xmlDestType = new XElement("DestType", Resources.DestSearchGroups);
                xmlAttribute = new XAttribute("Label", DefaultLabel);
                xmlDestType.Add(xmlAttribute);
                xmlAttribute = new XAttribute("UseDomain", "false");
                xmlDestType.Add(xmlAttribute);
                xmlAttribute = new XAttribute("Type", "Group");
                xmlDestType.Add(xmlAttribute);
                xmlAttribute = new XAttribute("ExtraData", "");
                xmlDestType.Add(xmlAttribute);

                xmlDestTypes.Add(xmlDestType);

                xmlDestType = new XElement("DestType", Resources.DestSearchRoles);
                xmlAttribute = new XAttribute("Label", DefaultLabel);
                xmlDestType.Add(xmlAttribute);
                xmlAttribute = new XAttribute("UseDomain", "false");
                xmlDestType.Add(xmlAttribute);
                xmlAttribute = new XAttribute("Type", "Role");
                xmlDestType.Add(xmlAttribute);
                xmlAttribute = new XAttribute("ExtraData", "");
                xmlDestType.Add(xmlAttribute);

                xmlDestTypes.Add(xmlDestType);

                xmlValueElement = new XElement("Value", xmlDestTypes);
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                // user rule
                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "StartRightsSearch");
                xmlDestTypes = new XElement("DestTypes");

                xmlDestType = new XElement("DestType", Resources.DestSearchPeople);
                xmlAttribute = new XAttribute("Label", DefaultLabel);
                xmlDestType.Add(xmlAttribute);
                xmlAttribute = new XAttribute("UseDomain", "false");
                xmlDestType.Add(xmlAttribute);
                xmlAttribute = new XAttribute("Type", "User");
                xmlDestType.Add(xmlAttribute);
                xmlAttribute = new XAttribute("ExtraData", "");
                xmlDestType.Add(xmlAttribute);

                xmlDestTypes.Add(xmlDestType);

                xmlDestType = new XElement("DestType", Resources.DestSearchGroups);
                xmlAttribute = new XAttribute("Label", DefaultLabel);
                xmlDestType.Add(xmlAttribute);
                xmlAttribute = new XAttribute("UseDomain", "false");
                xmlDestType.Add(xmlAttribute);
                xmlAttribute = new XAttribute("Type", "Group");
                xmlDestType.Add(xmlAttribute);
                xmlAttribute = new XAttribute("ExtraData", "");
                xmlDestType.Add(xmlAttribute);

                xmlDestTypes.Add(xmlDestType);

                xmlDestType = new XElement("DestType", Resources.DestSearchSharePointGroups);
                // The one entry with a fixed "SP" label instead of DefaultLabel.
                xmlAttribute = new XAttribute("Label", "SP");
                xmlDestType.Add(xmlAttribute);
                xmlAttribute = new XAttribute("UseDomain", "false");
                xmlDestType.Add(xmlAttribute);
                xmlAttribute = new XAttribute("Type", "Group");
                xmlDestType.Add(xmlAttribute);
                xmlAttribute = new XAttribute("ExtraData", "");
                xmlDestType.Add(xmlAttribute);

                xmlDestTypes.Add(xmlDestType);

                xmlValueElement = new XElement("Value", xmlDestTypes);
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                // share ruleset            
                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "ShareSearch");
                xmlDestTypes = new XElement("DestTypes");

                xmlDestType = new XElement("DestType", Resources.DestSearchPeople);
                xmlAttribute = new XAttribute("Label", DefaultLabel);
                xmlDestType.Add(xmlAttribute);
                xmlAttribute = new XAttribute("UseDomain", "false");
                xmlDestType.Add(xmlAttribute);
                xmlAttribute = new XAttribute("Type", "User");
                xmlDestType.Add(xmlAttribute);
                xmlDestType.Add(new XAttribute("ExtraData", ""));

                xmlDestTypes.Add(xmlDestType);

                xmlValueElement = new XElement("Value", xmlDestTypes);
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                // remaining attributes

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "ShowAdvanced");
                // Always "true" at this point, because the flag is set unconditionally at the
                // start of the try block.
                xmlValueElement = new XElement("Value", strAllowAddAndConfig);
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "FrameworkAssembly");
                xmlValueElement = new XElement("Value", strFrameworkAssembly);
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "FrameworkClass");
                xmlValueElement = new XElement("Value", strFrameworkClass);
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "SiteRoot");
                xmlValueElement = new XElement("Value", strSiteRoot);
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "SiteUrl");
                xmlValueElement = new XElement("Value", strSiteUrl);
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "Scope");
                xmlValueElement = new XElement("Value", "SmartForms");
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "WebServiceUrl");
                // SiteUrl is used as given. A SiteUrl of "/designer" gives
                // "/designer/EventWeb/FormsWebService.asmx", and a missing SiteUrl leaves only the
                // relative path "/EventWeb/FormsWebService.asmx".
                xmlValueElement = new XElement("Value", strSiteUrl + "/EventWeb/FormsWebService.asmx");
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "SiteUrlEnvironmentFieldName");
                xmlValueElement = new XElement("Value", strSiteURLEnvironmentField);
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "CurrentEnvironment");
                xmlValueElement = new XElement("Value", strCurrentEnvironment);

                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                strEnvironmentFieldValue = string.Empty;
                // The lookup runs only when both the field name and the environment are non-empty.
                // Otherwise the property is still written, with an empty value.
                if (!string.IsNullOrEmpty(strSiteURLEnvironmentField) && !string.IsNullOrEmpty(strCurrentEnvironment))
                {
                    strEnvironmentFieldValue = GetSiteURLEnvironmentFieldValue(HostServerConnectionString, strSiteURLEnvironmentField, strCurrentEnvironment);
                }

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "SiteUrlEnvironmentFieldValue");
                xmlValueElement = new XElement("Value", strEnvironmentFieldValue);

                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                // Unlike the property above, DefaultSiteUrlEnvironmentFieldValue is left out
                // entirely when the lookup returns null or empty text.
                string strDefaultEnvironmentFieldValue = GetDefaultSiteURLEnvironmentFieldValue(HostServerConnectionString, strCurrentEnvironment);
                if (!string.IsNullOrEmpty(strDefaultEnvironmentFieldValue))
                {

                    xmlPropertyElement = new XElement("Property");
                    xmlNameElement = new XElement("Name", "DefaultSiteUrlEnvironmentFieldValue");
                    xmlValueElement = new XElement("Value", strDefaultEnvironmentFieldValue);

                    xmlPropertyElement.Add(xmlNameElement);
                    xmlPropertyElement.Add(xmlValueElement);
                    xmlRoot.Add(xmlPropertyElement);
                }

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "ContextType");
                // This value is read back from the document further down, where it chooses the
                // Product value and whether the Menu property is built.
                xmlValueElement = new XElement("Value", strContextType);
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "SecurityAssembly");
                xmlValueElement = new XElement("Value", strSecurityAssembly);
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "SecurityClass");
                xmlValueElement = new XElement("Value", strSecurityClass);
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "SecurityMethod");
                xmlValueElement = new XElement("Value", strSecurityMethod);
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "ExportServer");
                // ExportServer and SmartObjectServer both carry the same host server connection
                // string.
                xmlValueElement = new XElement("Value", HostServerConnectionString);
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "RuntimeServer");
                xmlValueElement = new XElement("Value", strPresetDefaultRuntimeServer);
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "SmartObjectServer");
                xmlValueElement = new XElement("Value", HostServerConnectionString);
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "WebOutputPath");
                // Comes from a Params key with a different name than the property and is empty
                // when that key is absent.
                xmlValueElement = new XElement("Value", Params.ContainsKey("K2WebOutputPath") ? Params["K2WebOutputPath"].ToString() : "");
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "ReportingSmartObjects");
                xmlValueElement = new XElement("Value", strReportingSmartObjects);
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "SqlConnectionString");
                // Filled from SqlConnectionString, which WebDesignerManagementServer sets from the
                // HostServerDB connection string of its configuration.
                xmlValueElement = new XElement("Value", SqlConnectionString);
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "ShareContext");
                xmlValueElement = new XElement("Value", strSiteContext);
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "DefaultCategory");
                // DefaultCategory and ProjectPrefix are always written with empty values.
                xmlValueElement = new XElement("Value", "");
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "ProjectPrefix");
                xmlValueElement = new XElement("Value", "");
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                // *****************************************************************************
                //  FORM APPROVAL PROCESS
                // *****************************************************************************
                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "ProcessApprovalEnabled");
                // Written from the parsed bool, so any accepted spelling of the parameter comes
                // out as lower-case "true" or "false".
                xmlValueElement = new XElement("Value", blnProcessApprovalEnabled);
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "ProcessApprovalProcess");
                xmlValueElement = new XElement("Value", strProcessApprovalProcess);
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "ProcessApprovers");
                xmlValueElement = new XElement("Value", strProcessApprovers);
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "ProcessApprovalTaskFormUrl");
                xmlValueElement = new XElement("Value", strApprovalFormUrl);
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                // Settings - MenuBar (Alphabetical)

                xmlPropertyElement = new XElement("Property");
                // NoTemplate is always "true", independently of whether a TemplateName property
                // was written above.
                xmlNameElement = new XElement("Name", "NoTemplate");
                xmlValueElement = new XElement("Value", "true");
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                // SmartObjects and static lists
                xmlPropertyElement = new XElement("Property");
                // The Value holds three ContextPlugins groups as nested elements. Each group names
                // a plugin id, the assembly and class to load by full name, the method to call, an
                // empty ResolveAssembly and a ResolveClass. The SmartObjectItem and StaticItem
                // groups share the same assembly, class, method and ResolveClass and differ only
                // in the plugin id.
                xmlNameElement = new XElement("Name", "ItemReferencesData");
                xmlValueElement = new XElement("Value");

                XElement xmlContextPlugins = new XElement("ContextPlugins");
                XElement xmlContextPlugin = new XElement("ContextPlugin", "CRMEntity");
                xmlContextPlugins.Add(xmlContextPlugin);
                XElement xmlContextAssembly = new XElement("ContextAssembly", "SourceCode.WebDesigner.ContextPlugin.EntityColumns, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d");
                xmlContextPlugins.Add(xmlContextAssembly);
                XElement xmlContextClass = new XElement("ContextClass", "SourceCode.WebDesigner.ContextPlugin.EntityColumns");
                xmlContextPlugins.Add(xmlContextClass);
                XElement xmlContextMethod = new XElement("ContextMethod", "OnDemandList");
                xmlContextPlugins.Add(xmlContextMethod);
                XElement xmlResolveAssembly = new XElement("ResolveAssembly", "");
                xmlContextPlugins.Add(xmlResolveAssembly);
                XElement xmlResolveClass = new XElement("ResolveClass", "MSCRMEntityColumnsDynamic");
                xmlContextPlugins.Add(xmlResolveClass);
                XElement xmlImage = new XElement("Image", "Edit16.png");
                xmlContextPlugins.Add(xmlImage);
                xmlValueElement.Add(xmlContextPlugins);

                // Smart Object 
                xmlContextPlugins = new XElement("ContextPlugins");
                xmlContextPlugin = new XElement("ContextPlugin", "SmartObjectItem");
                xmlContextPlugins.Add(xmlContextPlugin);
                xmlContextAssembly = new XElement("ContextAssembly", "SourceCode.WebDesigner.ContextPlugin.SmartObjectsForms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d");
                xmlContextPlugins.Add(xmlContextAssembly);
                xmlContextClass = new XElement("ContextClass", "SourceCode.WebDesigner.ContextPlugin.SmartObjects.SmartObjectsForms");
                xmlContextPlugins.Add(xmlContextClass);
                xmlContextMethod = new XElement("ContextMethod", "OnDemandForReference");
                xmlContextPlugins.Add(xmlContextMethod);
                xmlResolveAssembly = new XElement("ResolveAssembly", "");
                xmlContextPlugins.Add(xmlResolveAssembly);
                xmlResolveClass = new XElement("ResolveClass", "SmartObjectItemDynamic");
                xmlContextPlugins.Add(xmlResolveClass);
                xmlImage = new XElement("Image", "Edit16.png");
                xmlContextPlugins.Add(xmlImage);
                xmlValueElement.Add(xmlContextPlugins);

                // Static lists
                xmlContextPlugins = new XElement("ContextPlugins");
                xmlContextPlugin = new XElement("ContextPlugin", "StaticItem");
                xmlContextPlugins.Add(xmlContextPlugin);
                xmlContextAssembly = new XElement("ContextAssembly", "SourceCode.WebDesigner.ContextPlugin.SmartObjectsForms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d");
                xmlContextPlugins.Add(xmlContextAssembly);
                xmlContextClass = new XElement("ContextClass", "SourceCode.WebDesigner.ContextPlugin.SmartObjects.SmartObjectsForms");
                xmlContextPlugins.Add(xmlContextClass);
                xmlContextMethod = new XElement("ContextMethod", "OnDemandForReference");
                xmlContextPlugins.Add(xmlContextMethod);
                xmlResolveAssembly = new XElement("ResolveAssembly", "");
                xmlContextPlugins.Add(xmlResolveAssembly);
                xmlResolveClass = new XElement("ResolveClass", "SmartObjectItemDynamic");
                xmlContextPlugins.Add(xmlResolveClass);
                xmlImage = new XElement("Image", "Edit16.png");
                xmlContextPlugins.Add(xmlImage);
                xmlValueElement.Add(xmlContextPlugins);

                // After this append, xmlPropertyElement still refers to the ItemReferencesData
                // property. Nothing reassigns it before the SPUser branch passes it to
                // GetSecondaryItemReferences.
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                // #########################################

                if (strNameReadonly == "true")
                {
                    // From here on, every entry that takes strVisible is disabled for a read-only
                    // session.
                    strVisible = "Disable";
                }

                // *****************************************************************************
                //  SHAREPOINT HOSTED
                // *****************************************************************************

                if (Params.ContainsKey("SPUser"))
                {
                    // The SharePoint15 step works on the same xmlRoot as built so far, together
                    // with the category (null when none), the forms manager and strVisible. Any
                    // properties it adds are therefore present when ContextType and the menu are
                    // handled below.
                    SharePoint15.Implementation.CollectDesignerDataForSharePoint(Params, xmlRoot, HostServerConnection, HostServerConnectionString, cat, adm, strVisible);

                    if (Params.ContainsKey("ObjectId") && !string.IsNullOrEmpty(Params["ObjectId"]))
                    {
                        // The same ObjectId test as the lookup above ensures _formDefinition was
                        // loaded, so this parse yields the same form and its names.
                        using (Form frm = new Form(_formDefinition))
                        {
                            //Need to Get display and Fullname here because we build the XML manually
                            strFormName = frm.DisplayName;
                            strISName = frm.Name;

                            // Unlike the reference scan, CreateConnection is not called here. The
                            // connection is set straight to HostServerConnection, and the using
                            // disposes socs.Connection once the secondary references are
                            // collected.
                            socs = new SmartObjectClientServer();
                            socs.Connection = HostServerConnection;
                            adm.Connection = HostServerConnection;

                            using (SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection baseAPIConnection = socs.Connection)
                            {
                                // Receives the form's internal name, the parsed form, the document
                                // and the ItemReferencesData property that xmlPropertyElement
                                // still holds.
                                GetSecondaryItemReferences(strISName, adm,
                                                           frm, xmlRoot, socs, xmlPropertyElement);
                            }
                        }
                    }
                }

                string strSecurityLabel = "";
                // The connection's own security label name wins when it is non-empty; otherwise
                // DefaultLabel, as used by the search targets above, is written.
                if (!string.IsNullOrEmpty(HostServerConnection.SecurityLabelName))
                {
                    strSecurityLabel = HostServerConnection.SecurityLabelName;
                }
                else
                {
                    strSecurityLabel = DefaultLabel;
                }

                Helpers.ReadInputData(xmlRoot, "IsSharepoint2013ProcessEnabled");

                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "SecurityLabel");
                xmlValueElement = new XElement("Value", strSecurityLabel);
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);
                // ContextType is read back from the document, so whichever Property holds that
                // name now decides the product and the menu. ReadInputData matches names
                // case-insensitively and uses SingleOrDefault, which throws if the name appears
                // twice.
                string context = Helpers.ReadInputData(xmlRoot, "ContextType");
                string product = "";
                // With strContextType set to "Forms" at the start, the upper-cased value matches
                // FORMS. FORMSSP and every other value map to the two other product codes.
                switch (context.ToUpperInvariant())
                {
                    case "FORMS":
                        product = "SmartForms";
                        break;
                    case "FORMSSP":
                        product = "K24SP";
                        break;
                    default:
                        product = "K2D4SP";
                        break;
                }
                xmlPropertyElement = new XElement("Property");
                xmlNameElement = new XElement("Name", "Product");
                xmlValueElement = new XElement("Value", product);
                xmlPropertyElement.Add(xmlNameElement);
                xmlPropertyElement.Add(xmlValueElement);
                xmlRoot.Add(xmlPropertyElement);

                // The Menu and RecentProcessesState properties are added only for the FORMS
                // context, compared without regard to case.
                if (context.ToUpperInvariant().Equals("FORMS"))
                {
                    xmlPropertyElement = new XElement("Property");
                    xmlNameElement = new XElement("Name", "Menu");
                    xmlValueElement = new XElement("Value");
                    XElement xmlMenu = new XElement("Menu");
                    XElement xmlMenuNew = new XElement("New", strVisible);
                    xmlMenu.Add(xmlMenuNew);
                    XElement xmlMenuOpen = new XElement("Open", strVisible);
                    xmlMenu.Add(xmlMenuOpen);
                    // Save, SaveAs, SaveTemplate, Export and SaveKprx are always "Enable". The
                    // remaining entries follow strVisible, so ReadOnly leaves saving and exporting
                    // available.
                    XElement xmlMenuSave = new XElement("Save", "Enable");
                    xmlMenu.Add(xmlMenuSave);
                    XElement xmlMenuSaveAs = new XElement("SaveAs", "Enable");
                    xmlMenu.Add(xmlMenuSaveAs);
                    XElement xmlMenuSaveTemplate = new XElement("SaveTemplate", "Enable");
                    xmlMenu.Add(xmlMenuSaveTemplate);
                    XElement xmlMenuDelete = new XElement("Delete", strVisible);
                    xmlMenu.Add(xmlMenuDelete);
                    XElement xmlMenuClear = new XElement("Clear", strVisible);
                    xmlMenu.Add(xmlMenuClear);
                    XElement xmlMenuClose = new XElement("Close", strVisible);
                    xmlMenu.Add(xmlMenuClose);
                    XElement xmlMenuPublish = new XElement("Publish", strVisible);
                    xmlMenu.Add(xmlMenuPublish);
                    XElement xmlMenuExport = new XElement("Export", "Enable");
                    xmlMenu.Add(xmlMenuExport);
                    XElement xmlMenuShare = new XElement("Share", strVisible);
                    xmlMenu.Add(xmlMenuShare);
                    XElement xmlMenuSettings = new XElement("Settings", strVisible);
                    xmlMenu.Add(xmlMenuSettings);
                    XElement xmlMenuSaveKprx = new XElement("SaveKprx", "Enable");
                    xmlMenu.Add(xmlMenuSaveKprx);
                    XElement xmlMenuLoadKprx = new XElement("LoadKprx", strVisible);
                    xmlMenu.Add(xmlMenuLoadKprx);

                    // The five settings entries carry strVisible as their text and a visible
                    // attribute, which XAttribute writes as lower-case "true".
                    XElement xmlMenuGeneralSettings = new XElement("GeneralSettings", strVisible);
                    xmlMenuGeneralSettings.Add(new XAttribute("visible", true));
                    XElement xmlMenuDataFields = new XElement("DataFields", strVisible);
                    xmlMenuDataFields.Add(new XAttribute("visible", true));
                    XElement xmlMenuStartForm = new XElement("StartForm", strVisible);
                    xmlMenuStartForm.Add(new XAttribute("visible", true));
                    XElement xmlMenuStartOutcomes = new XElement("StartOutcomes", strVisible);
                    xmlMenuStartOutcomes.Add(new XAttribute("visible", true));
                    XElement xmlMenuWorkflowRights = new XElement("WorkflowRights", strVisible);
                    xmlMenuWorkflowRights.Add(new XAttribute("visible", true));

                    xmlMenu.Add(xmlMenuGeneralSettings);
                    xmlMenu.Add(xmlMenuDataFields);
                    xmlMenu.Add(xmlMenuStartForm);
                    xmlMenu.Add(xmlMenuStartOutcomes);
                    xmlMenu.Add(xmlMenuWorkflowRights);

                    xmlValueElement.Add(xmlMenu);
                    // Value is added before Name here. Readers that find child elements by name,
                    // such as Helpers.ReadInputData, are not affected by that order.
                    xmlPropertyElement.Add(xmlValueElement);
                    xmlPropertyElement.Add(xmlNameElement);

                    xmlRoot.Add(xmlPropertyElement);

                    // Settings - Recent Processes

                    xmlPropertyElement = new XElement("Property");
                    // RecentProcessesState follows strVisible, so it is "Disable" for a read-only
                    // session.
                    XElement xmlRecentProcessesName = new XElement("Name", "RecentProcessesState");
                    xmlValueElement = new XElement("Value", strVisible);
                    xmlPropertyElement.Add(xmlRecentProcessesName);
                    xmlPropertyElement.Add(xmlValueElement);

                    xmlRoot.Add(xmlPropertyElement);
                }

                // Route Count Limit
                if (Params.ContainsKey("RouteCountLimit"))
                {
                    // RouteCountLimit is passed through as text without any range or number check.
                    xmlPropertyElement = new XElement("Property");
                    XElement xmlNetRouteCountLimitName = new XElement("Name", "RouteCountLimit");
                    xmlValueElement = new XElement("Value", Params["RouteCountLimit"]);
                    xmlPropertyElement.Add(xmlNetRouteCountLimitName);
                    xmlPropertyElement.Add(xmlValueElement);

                    xmlRoot.Add(xmlPropertyElement);
                }

                //
                // DISABLE SHARE IF CURRENT USER IS NOT THE PROCESS/REPORT OWNER
                //
                if (!string.IsNullOrEmpty(strProcessId) && !string.Equals(UserName, GetProcessUserNameById(Int32.Parse(strProcessId)), StringComparison.OrdinalIgnoreCase))
                {
                    // This runs only when a process id was given. Int32.Parse makes a non-numeric
                    // id throw into the error result. When the process owner differs from
                    // UserName, ignoring case, the first Menu/Share element found is set to
                    // "Disable" whatever the ReadOnly setting.
                    System.Xml.XPath.Extensions.XPathSelectElement(xmlRoot, "Property/Value/Menu/Share").Value = "Disable";
                }

                // The SQL connection string is for the SharePoint step above alone; it is not sent to the designer.
                xmlRoot.Elements("Property").Where(p => (string)p.Element("Name") == "SqlConnectionString").Remove();

                // set return value to designer xml document
                strReturnValue = xmlRoot.ToString();
            }
            catch (Exception ex)
            {
                // Any exception from the try block, including missing keys, parse failures and
                // server lookup errors, is turned into a string by BuildErrorFromException. That
                // string is returned in place of the document, so the method does not throw for
                // these failures.
                strReturnValue = BuildErrorFromException(ex);
            }

            finally
            {
                // Only local references are cleared here. The CategoryHelper, Form and connection
                // objects are disposed by their own using blocks, not by this finally.
                xmlRoot = null;
                ch = null;
                cat = null;
            }

            // return designer xml document
            return strReturnValue;
        }
    }
}
