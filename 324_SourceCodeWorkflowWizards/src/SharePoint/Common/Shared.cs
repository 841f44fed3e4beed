using System;
using System.Collections.Generic;
using SourceCode.Framework.Design;

namespace SourceCode.Workflow.Wizards.SharePoint.Common
{
    using System;
    using System.Drawing;
    using System.Data;
    using System.Security;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Net;

    using Microsoft.Win32;

    using SourceCode.Workflow.Common;
    using Design = SourceCode.Workflow.Design;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.WizardFramework;
    using SourceCode.Workflow.WizardFramework.Controls;
    using SourceCode.Workflow.Wizards.Validation;
    using SourceCode.SmartObjects.Client;
    using SourceCode.SmartObjects.Management;
    using SourceCode.EnvironmentSettings.Client;
    using SourceCode.Framework;
    using SourceCode.SharePoint.WebServices;
    using XMLSchemaHelper = SourceCode.Workflow.Design.XMLSchemaHelper;

    /// <summary>
    /// Since there is wizard is build to account for many customers we have to
    /// provide the various VP SP servers with vary levels of things installed 
    /// and or are kind of limited in various ways. Obviously if the 
    /// sharepoint server has advanced features available to it we will provide a more
    /// advanced feature set. However, if and only if the sharepoint server
    /// does not have the advanced feature set available to it we should
    /// not throw a general exception in the result of. We should provide
    /// general information for the user on exactly what happened.
    /// </summary>
    public partial class Shared
    {
        /// <summary>
        /// Perhaps the most important of all static values in the SP wizards. This simple 
        /// static will is the .Net implementation of the xml specified here. If this xml 
        /// is missing from a ActivityPlugInDesigner.cs then there will be a general 
        /// image that appears on the activity instance.
        /// This xml file needs to be embedded as an resource in the HWB.dll.
        /// <xml>
        ///    <ResourceFile>
        ///        <Category Name="CATEGORY NAME 1 GOES HERE">
        ///            <Category Name="CATEGORY NAME 1.1 GOES HERE">
        ///                <Plugin Name="ASSOCIATED K2Extension ActivityPlugInDesigner.cs Name 1">
        ///                   <Resource Value="RESOURCESKEY"/>
        ///                </Plugin>
        ///            </Category>
        ///        </Category>
        ///        <Category Name="CATEGORY NAME 2 GOES HERE">
        ///            <Plugin Name="ASSOCIATED K2Extension ActivityPlugInDesigner.cs Name 2">
        ///               <Resource Value="RESOURCESKEY"/>
        ///            </Plugin>
        ///        </Category>
        ///        <Plugin Name="ASSOCIATED K2Extension ActivityPlugInDesigner.cs Name 3">
        ///           <Resource Value="RESOURCESKEY"/>
        ///        </Plugin>
        ///   </ResourceFile>
        /// </xml>
        /// </summary>
        public const string SharePointResource = "SourceCode.Workflow.Wizards.SharePoint.SPSharedResources";

        internal static void CreateNewDocumentsXMLField(SourceCode.Workflow.Authoring.K2Field suppliedValue, Process process, K2TextBox k2TextBox, ListView listView)
        {

            XmlField newXMLField = new XmlField();
            StringBuilder sb = BuildDocumentsXMLStructure(listView);
            string xmlFieldName = suppliedValue.DesignTimeValue;
            newXMLField.Name = xmlFieldName;
            newXMLField.Value = sb.ToString();
            newXMLField.MetaData = sb.ToString();
            //VSTS #001538 - we need to infer the schema from the xml passed in.
            newXMLField.SchemaURI = InferXmlAsString(sb.ToString());


            // The field name comes from the supplied K2Field's design-time value, so creating a
            // field again under the same name replaces the earlier field instead of adding a
            // second entry.
            if (process.XmlFields.Contains(xmlFieldName)) //Remove, as duplicate entries are not allowed
            {
                process.XmlFields.Remove(process.XmlFields[xmlFieldName]);
            }

            // The field is added first and then looked up again by name, so the text box part
            // points at the instance held by the collection.
            process.XmlFields.Add(newXMLField);
            // The text box ends up with exactly one part, a reference to the new XML field, and
            // any earlier content is discarded.
            k2TextBox.K2Field.Parts.Clear();
            k2TextBox.K2Field.Parts.Add(new SourceCode.Workflow.Design.XmlFieldPart(process.XmlFields[xmlFieldName], ""));
        }

        /// <summary>
        /// Returns only the first schema in the compiled set, or null when the set holds none.
        /// Compile runs before Schemas() is enumerated, so inference errors surface here and not
        /// later on.
        /// </summary>
        internal static System.Xml.Schema.XmlSchema InferXml(string xml)
        {
            System.IO.StringReader stringReader = new System.IO.StringReader(xml);
            XmlReader reader = XmlReader.Create(stringReader);
            XmlSchemaInference infer = new XmlSchemaInference();
            XmlSchemaSet sSet = infer.InferSchema(reader);
            // Compile validates the inferred set. It throws if the sample produced inconsistent
            // definitions.
            sSet.Compile();

            XmlSchema returnVal = null;
            foreach (XmlSchema s in sSet.Schemas())
            {
                returnVal = s;
                break;
            }

            return returnVal;
        }

        internal static string InferXmlAsString(string xml)
        {
            XmlSchema schema = InferXml(xml);
            return GetSchemaString(schema);
        }

        /// <summary>
        /// The schema is written to memory and then read back as text. The stream must be rewound
        /// to the start before reading, or ReadToEnd returns an empty string. A null schema throws
        /// here.
        /// </summary>
        internal static string GetSchemaString(System.Xml.Schema.XmlSchema schema)
        {
            string returnVal;
            // The reader uses the default encoding detection, which matches the UTF-8 that
            // XmlSchema.Write emits by default.
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            schema.Write(ms);
            ms.Flush();
            ms.Seek(0, System.IO.SeekOrigin.Begin);
            System.IO.StreamReader sr = new System.IO.StreamReader(ms);
            returnVal = sr.ReadToEnd();
            sr.Close();
            ms.Close();
            return returnVal;
        }

        /// <summary>
        /// Emits a fixed Folder/Documents/Document wrapper with empty GUID, Name and SiteURL
        /// attributes, and one line per list view row. Tabs and newlines only serve readability,
        /// and the inferred schema ignores them.
        /// </summary>
        internal static StringBuilder BuildDocumentsXMLStructure(ListView listView)
        {
            StringBuilder sb = new StringBuilder();
            char _TAB = '\t';

            // The attributes are left empty because they only shape the inferred schema; no real
            // values are known at design time.
            sb.Append("<Folder GUID=\"\" Name=\"\" SiteURL=\"\">");
            sb.Append(Environment.NewLine);
            sb.Append(_TAB, 1);
            sb.Append("<Documents>");
            sb.Append(Environment.NewLine);
            sb.Append(_TAB, 2);
            sb.Append("<Document>");
            sb.Append(Environment.NewLine);

            foreach (DataRowView r in listView.Items)
            {
                sb.Append(_TAB, 3);
                // Each row becomes one empty child element named by column 4, with column 0 as its
                // Title. Attribute values are escaped; the element name goes in as is, so it must
                // already be XML-legal.
                sb.Append("<" + r[4].ToString() + " Title=\"" + SecurityElement.Escape(r[0].ToString()) + "\" Name=\"" + SecurityElement.Escape(r[4].ToString()) + "\">" + "</" + r[4].ToString() + ">");
                sb.Append(Environment.NewLine);
            }
            sb.Append(_TAB, 2);
            sb.Append("</Document>");
            sb.Append(Environment.NewLine);
            sb.Append(_TAB, 1);
            sb.Append("</Documents>");
            sb.Append(Environment.NewLine);
            sb.Append("</Folder>");

            return sb;
        }

        /// <summary>
        /// Same steps as CreateNewDocumentsXMLField, but built on the list item structure.
        /// </summary>
        internal static void CreateNewListItemsXMLField(SourceCode.Workflow.Authoring.K2Field suppliedValue, Process process, K2TextBox k2TextBox, ListView listView)
        {

            XmlField newXMLField = new XmlField();
            StringBuilder sb = BuildListItemsXMLStructure(listView);
            string xmlFieldName = suppliedValue.DesignTimeValue;
            newXMLField.Name = xmlFieldName;
            newXMLField.Value = sb.ToString();
            newXMLField.MetaData = sb.ToString();

            ////VSTS #001538 - we need to infer the schema from the xml passed in.
            newXMLField.SchemaURI = InferXmlAsString(sb.ToString());

            if (process.XmlFields.Contains(xmlFieldName)) //Remove, as duplicate entries are not allowed
            {
                process.XmlFields.Remove(process.XmlFields[xmlFieldName]);
            }

            process.XmlFields.Add(newXMLField);
            k2TextBox.K2Field.Parts.Clear();
            k2TextBox.K2Field.Parts.Add(new SourceCode.Workflow.Design.XmlFieldPart(process.XmlFields[xmlFieldName], ""));
        }

        /// <summary>
        /// Same layout as the documents structure, with List/Items/Item as the wrappers. An ID
        /// element is always written first, so even an empty list view gives Item one child.
        /// </summary>
        internal static StringBuilder BuildListItemsXMLStructure(ListView listView)
        {
            StringBuilder sb = new StringBuilder();
            char _TAB = '\t';

            sb.Append("<List GUID=\"\" Name=\"\" SiteURL=\"\">");
            sb.Append(Environment.NewLine);
            sb.Append(_TAB, 1);
            sb.Append("<Items>");
            sb.Append(Environment.NewLine);
            sb.Append(_TAB, 2);
            sb.Append("<Item>");
            sb.Append(Environment.NewLine);
            sb.Append(_TAB, 3);
            // The fixed ID element comes before the user columns. A row whose column 4 is also
            // "ID" produces a repeated element, which inference turns into a repeating child.
            sb.Append("<ID Title=\"ID\"></ID>");
            sb.Append(Environment.NewLine);

            // Rows are read through r.Row here. Indexing the DataRowView directly, as the
            // documents builder does, reads the same column by position.
            foreach (DataRowView r in listView.Items)
            {
                sb.Append(_TAB, 3);
                // Attribute values are escaped; the element name goes in as is, so it must already
                // be XML-legal.
                sb.Append("<" + r.Row[4].ToString() + " Title=\"" + SecurityElement.Escape(r.Row[0].ToString()) + "\" Name=\"" + SecurityElement.Escape(r.Row[4].ToString()) + "\"></" + r.Row[4].ToString() + ">");
                sb.Append(Environment.NewLine);
            }
            sb.Append(_TAB, 2);
            sb.Append("</Item>");
            sb.Append(Environment.NewLine);
            sb.Append(_TAB, 1);
            sb.Append("</Items>");
            sb.Append(Environment.NewLine);
            sb.Append("</List>");
            return sb;
        }

        /// <summary>
        /// This method is used to create a new K2 field which will contain the metadata.
        /// </summary>
        /// <param name="suppliedValue">The current field containing the xml structure</param>
        /// <param name="activity">The current wizards activity object (if applicable)</param>
        /// <param name="listView">The structure of the xml will be taken from the listViews items</param>
        internal static void CreateNewMetaDataXMLField(SourceCode.Workflow.Authoring.K2Field suppliedValue, Activity activity, ListView listView, K2FieldScopeTypes fieldScope)
        {
            XmlField newXMLField = new XmlField();
            string structure = BuildMetaDataXMLStructure(listView);
            string xmlFieldName = suppliedValue.DesignTimeValue;

            // Setting the XmlField Name
            newXMLField.Name = xmlFieldName;

            // Setting the XmlField value. The value is not only the structure (which in some cases can be quite large)
            // which is the case here.
            newXMLField.Value = structure;

            // Setting the XmlField MetaData.
            newXMLField.MetaData = structure;

            // Unlike the documents and list item builders, the metadata schema is built explicitly
            // from the row types, not inferred from the XML sample.
            newXMLField.SchemaURI = BuildMetaDataXMLSchema(listView);

            // A scope equal to the enum's zero value stores the field on the process. Any other
            // scope stores it on the activity itself. activity.Process must be non-null on the
            // zero-scope path.
            if (fieldScope == 0)
            {
                if (activity.Process.XmlFields.Contains(xmlFieldName)) //Remove, as duplicate entries are not allowed
                {
                    activity.Process.XmlFields.Remove(activity.Process.XmlFields[xmlFieldName]);
                }

                activity.Process.XmlFields.Add(newXMLField);
                // The supplied field is rewritten in place so that it refers only to the newly
                // stored XML field.
                suppliedValue.Parts.Clear();
                suppliedValue.Parts.Add(new SourceCode.Workflow.Design.XmlFieldPart(activity.Process.XmlFields[xmlFieldName], ""));

            }
            else
            {
                if (activity.XmlFields.Contains(xmlFieldName)) //Remove, as duplicate entries are not allowed
                {
                    activity.XmlFields.Remove(activity.XmlFields[xmlFieldName]);
                }

                activity.XmlFields.Add(newXMLField);
                suppliedValue.Parts.Clear();
                suppliedValue.Parts.Add(new SourceCode.Workflow.Design.XmlFieldPart(activity.XmlFields[xmlFieldName], ""));

            }
        }

        /// <summary>
        /// This method is used to create a new K2 field which will contain the metadata.
        /// </summary>
        /// <param name="suppliedValue">The current field containing the xml structure</param>
        /// <param name="process">The current wizards process object (if applicable)</param>
        /// <param name="listView">The structure of the xml will be taken from the listViews items</param>
        internal static void CreateNewMetaDataXMLField(SourceCode.Workflow.Authoring.K2Field suppliedValue, Process process, ListView listView)
        {
            XmlField newXMLField = new XmlField();
            string structure = BuildMetaDataXMLStructure(listView);
            string xmlFieldName = suppliedValue.DesignTimeValue;

            // Setting the XmlField Name
            newXMLField.Name = xmlFieldName;

            // Setting the XmlField value. The value is not only the structure (which in some cases can be quite large)
            // which is the case here.
            newXMLField.Value = structure;

            // Setting the XmlField MetaData.
            newXMLField.MetaData = structure;

            newXMLField.SchemaURI = BuildMetaDataXMLSchema(listView);

            if (process.XmlFields.Contains(xmlFieldName)) //Remove, as duplicate entries are not allowed
            {
                process.XmlFields.Remove(process.XmlFields[xmlFieldName]);
            }

            process.XmlFields.Add(newXMLField);
            suppliedValue.Parts.Clear();
            suppliedValue.Parts.Add(new SourceCode.Workflow.Design.XmlFieldPart(process.XmlFields[xmlFieldName], ""));

        }

        /// <summary>
        /// Builds MetaData/Items/Item with one child per row, named by column 5 and carrying Title
        /// from column 1 and Name from column 5. Rows that fail are skipped, so the output can have
        /// fewer children than the list view has rows.
        /// </summary>
        internal static string BuildMetaDataXMLStructure(ListView listView)
        {
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(stringWriter);
            string xmlStructure = string.Empty;
            // Try/Catch block is required - for whatever reason the record count is wrong, which blows the XML construction

            // Start /MetaData node
            writer.WriteStartElement("MetaData");

            // Start /MetaData/Items node
            writer.WriteStartElement("Items");

            // Start /MetaData/Items/Item node
            writer.WriteStartElement("Item");
            // Tracks whether the start element for this row was written, so that finally only
            // closes an element that was actually opened. Otherwise the Item element itself would
            // be closed by mistake.
            bool itemWritten = false;

            #region Loop through items, write attributes
            string titleValue = string.Empty;
            string idValue = string.Empty;
            foreach (DataRowView r in listView.Items)
            {
                // The flag is reset for every row. A failure before WriteStartElement, for example
                // an invalid element name, leaves nothing open to close.
                itemWritten = false;
                try
                {
                    // The column 5 value must be a valid XML name. XmlTextWriter throws for an
                    // invalid one, and the catch then skips the row.
                    writer.WriteStartElement(r[5].ToString());
                    itemWritten = true;

                    titleValue = string.Empty;
                    if (r[1] != null)
                    {
                        titleValue = r[1].ToString();
                    }

                    // Values that are not valid attribute text are pre-escaped. Example: a & b
                    // becomes a &amp; b, which the writer escapes once more to a &amp;amp; b, so
                    // the stored text holds the escaped form.
                    if (!SecurityElement.IsValidAttributeValue(titleValue))
                    {
                        titleValue = SecurityElement.Escape(titleValue);
                    }

                    idValue = string.Empty;
                    if (r[5] != null)
                    {
                        idValue = r[5].ToString();
                    }

                    if (!SecurityElement.IsValidAttributeValue(idValue))
                    {
                        idValue = SecurityElement.Escape(idValue);
                    }
                    writer.WriteAttributeString("Title", titleValue);
                    writer.WriteAttributeString("Name", idValue);
                }
                catch (Exception e1)
                {
                    // A failing row is dropped silently. The finally block still runs before
                    // continue, so any element that was opened gets closed.
                    continue;
                }
                finally
                {
                    if (itemWritten)
                    {
                        writer.WriteEndElement();
                    }
                }
            }
            #endregion
            // The three closes match the MetaData, Items and Item starts, in reverse order.
            writer.WriteEndElement(); // Close Item
            writer.WriteEndElement(); //Close Items
            writer.WriteEndElement(); //Close MetaData
            // The text is taken from the StringWriter before the writers are closed. XmlTextWriter
            // passes its writes straight to the StringWriter without holding them back, so nothing
            // is lost by reading first.
            xmlStructure = stringWriter.ToString();
            stringWriter.Close();
            stringWriter.Dispose();
            writer.Close();
            //SourceCode.Workflow.Design.XmlField.Parts results in null if you use the structure obtained from the writer directly instead
            return xmlStructure;
        }

        /// <summary>
        /// Root MetaData, then Items, then Item, with one element per row named by column 5. Its
        /// type is mapped from the column 2 value, and it gets required Title and Name string
        /// attributes. Column 5 must hold the same names the structure builder uses, or the value
        /// will not match the schema.
        /// </summary>
        internal static string BuildMetaDataXMLSchema(ListView listView)
        {
            // Create the schema (blank)
            XmlSchemaElement root;
            XmlSchema schema = XMLSchemaHelper.CreateBlankSchema("MetaData", out root);

            // Create a group for the items
            XmlSchemaObject items = XMLSchemaHelper.AddGroup(root, "Items", false, false, false);

            // Create a group for the item
            XmlSchemaObject item = XMLSchemaHelper.AddGroup(items, "Item", false, false, false);

            #region Loop through items, write name, type to schema
            foreach (System.Data.DataRowView row in listView.Items)
            {
                // Unlike the structure builder, there is no try/catch here, so a row with an
                // unusable name or type makes the whole schema build throw.
                XmlSchemaObject field = XMLSchemaHelper.AddElementField(item, row[5].ToString(), XMLSchemaHelper.MapSPtoSchemaType(row[2].ToString()), false, false, null);

                XMLSchemaHelper.AddAttributeField(field, "Title", "string", true, null);
                XMLSchemaHelper.AddAttributeField(field, "Name", "string", true, null);
            }
            #endregion

            return XMLSchemaHelper.GetSchemaString(schema);
        }


        /// <summary>
        /// Creates a temp K2SPFolder object for to test if the value provided exists
        /// on the sharepoint server.
        /// </summary>
        /// <param name="value">value provided that we wish to test exists</param>
        /// <returns></returns>
        internal static K2SPFolder GetFolderObj(string value)
        {
            K2SPFolder k2spFolder = null;
            k2spFolder = new K2SPFolder();

            if (value != null && value != string.Empty)
            {
                k2spFolder.Url = value;
            }
            else
            {
                k2spFolder.Url = "";
            }
            return k2spFolder;
        }


        #region Evaluation Methods
        /// <summary>
        /// Returns true when the site value is empty and not required. If it is empty and required,
        /// the wizard definition's site must be non-empty and pass CheckForUrl. A non-empty value
        /// is checked itself, and the definition is ignored. With pingUrl set, each check may reach
        /// the network using credentialCache.
        /// </summary>
        public static bool EvaluateSharePointSite(K2Field sharePointSite, K2Field wizardDefinitionSharePointSite, bool pingUrl, bool isValueRequired, CredentialCache credentialCache)
        {
            bool returnValue = true;

            if (sharePointSite.DesignTimeValue.Length == 0)
            {
                if (isValueRequired == true)
                {
                    if (wizardDefinitionSharePointSite.DesignTimeValue.Length == 0)
                    {
                        returnValue = false;
                    }
                    else if (wizardDefinitionSharePointSite.DesignTimeValue.Length != 0)
                    {
                        if (K2Regex.CheckForUrl(wizardDefinitionSharePointSite.DesignTimeValue, pingUrl, credentialCache) == false)
                        {
                            returnValue = false;
                        }
                    }
                }

            }
            else if (sharePointSite.DesignTimeValue.Length != 0)
            {
                if (K2Regex.CheckForUrl(sharePointSite.DesignTimeValue, pingUrl, credentialCache) == false)
                {
                    returnValue = false;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Same fallback order as the site check, except that a value fails when CheckForExpression
        /// returns true rather than when a URL check fails.
        /// </summary>
        public static bool EvaluateSharePointFolder(K2Field sharePointFolder, K2Field wizardDefinitionSharePointFolder, bool isValueRequired)
        {
            bool returnValue = true;

            if (sharePointFolder.DesignTimeValue.Length == 0)
            {
                if (isValueRequired == true)
                {

                    if (wizardDefinitionSharePointFolder.DesignTimeValue.Length == 0)
                    {
                        returnValue = false;
                    }
                    else if (wizardDefinitionSharePointFolder.DesignTimeValue.Length != 0)
                    {
                        if (K2Regex.CheckForExpression(wizardDefinitionSharePointFolder.DesignTimeValue))
                        {
                            returnValue = false;
                        }
                    }
                }
            }
            else if (sharePointFolder.DesignTimeValue.Length != 0)
            {
                if (K2Regex.CheckForExpression(sharePointFolder.DesignTimeValue))
                {
                    returnValue = false;
                }
            }


            return returnValue;
        }

        /// <summary>
        /// Differs from EvaluateSharePointSite in that an empty text box always fails, even when
        /// isValueRequired is false. The fallback to the definition applies only when the box is
        /// not empty but its design-time value is, for example a box that holds only field
        /// references.
        /// </summary>
        public static bool EvaluateSharePointSiteField(K2TextBox k2TextBoxSharePointSite, K2Field wizardDefinitionSharePointSite, bool pingUrl, bool isValueRequired, CredentialCache credentialCache)
        {
            bool returnValue = true;

            if (k2TextBoxSharePointSite.IsEmpty)
            {
                returnValue = false;
            }
            else if (k2TextBoxSharePointSite.K2Field.DesignTimeValue.Length == 0)
            {
                if (isValueRequired == true)
                {
                    if (wizardDefinitionSharePointSite.DesignTimeValue.Length == 0)
                    {
                        returnValue = false;
                    }
                    else if (wizardDefinitionSharePointSite.DesignTimeValue.Length != 0)
                    {
                        if (K2Regex.CheckForUrl(wizardDefinitionSharePointSite.DesignTimeValue, pingUrl, credentialCache) == false)
                        {
                            returnValue = false;
                        }
                    }
                }

            }
            else if (k2TextBoxSharePointSite.K2Field.DesignTimeValue.Length != 0)
            {
                if (K2Regex.CheckForUrl(k2TextBoxSharePointSite.K2Field.DesignTimeValue, pingUrl, credentialCache) == false)
                {
                    returnValue = false;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Same rules as the site field check, with CheckForExpression returning true meaning
        /// invalid.
        /// </summary>
        public static bool EvaluateSharePointListField(K2TextBox k2TextBoxSharePointList, K2Field wizardDefinitionSharePointList, bool isValueRequired)
        {
            bool returnValue = true;

            if (k2TextBoxSharePointList.IsEmpty)
            {
                returnValue = false;
            }
            else if (k2TextBoxSharePointList.K2Field.DesignTimeValue.Length == 0)
            {
                if (isValueRequired == true)
                {
                    if (wizardDefinitionSharePointList.DesignTimeValue.Length == 0)
                    {
                        returnValue = false;
                    }
                    else if (wizardDefinitionSharePointList.DesignTimeValue.Length != 0)
                    {
                        if (K2Regex.CheckForExpression(wizardDefinitionSharePointList.DesignTimeValue))
                        {
                            returnValue = false;
                        }
                    }
                }

            }
            else if (k2TextBoxSharePointList.K2Field.DesignTimeValue.Length != 0)
            {
                if (K2Regex.CheckForExpression(k2TextBoxSharePointList.K2Field.DesignTimeValue))
                {
                    returnValue = false;
                }
            }


            return returnValue;
        }

        public static bool EvaluateSharePointFolderField(K2TextBox k2TextBoxSharePointFolder, K2Field wizardDefinitionSharePointFolder, bool isValueRequired)
        {
            bool returnValue = true;

            if (k2TextBoxSharePointFolder.IsEmpty)
            {
                returnValue = false;
            }
            else if (k2TextBoxSharePointFolder.K2Field.DesignTimeValue.Length == 0)
            {
                if (isValueRequired == true)
                {

                    if (wizardDefinitionSharePointFolder.DesignTimeValue.Length == 0)
                    {
                        returnValue = false;
                    }
                    else if (wizardDefinitionSharePointFolder.DesignTimeValue.Length != 0)
                    {
                        if (K2Regex.CheckForExpression(wizardDefinitionSharePointFolder.DesignTimeValue))
                        {
                            returnValue = false;
                        }
                    }
                }
            }
            else if (k2TextBoxSharePointFolder.K2Field.DesignTimeValue.Length != 0)
            {
                if (K2Regex.CheckForExpression(k2TextBoxSharePointFolder.K2Field.DesignTimeValue))
                {
                    returnValue = false;
                }
            }


            return returnValue;
        }

        public static bool EvaluateSharePointGroupField(K2TextBox k2TextBoxSharePointGroup, K2Field wizardDefinitionSharePointGroup, bool isValueRequired)
        {
            bool returnValue = true;

            if (k2TextBoxSharePointGroup.IsEmpty)
            {
                returnValue = false;
            }
            else if (k2TextBoxSharePointGroup.K2Field.DesignTimeValue.Length == 0)
            {
                if (isValueRequired == true)
                {
                    if (wizardDefinitionSharePointGroup.DesignTimeValue.Length == 0)
                    {
                        returnValue = false;
                    }
                    else if (wizardDefinitionSharePointGroup.DesignTimeValue.Length != 0)
                    {
                        if (K2Regex.CheckForExpression(wizardDefinitionSharePointGroup.DesignTimeValue))
                        {
                            returnValue = false;
                        }
                    }
                }
            }
            else if (k2TextBoxSharePointGroup.K2Field.DesignTimeValue.Length != 0)
            {
                if (K2Regex.CheckForExpression(k2TextBoxSharePointGroup.K2Field.DesignTimeValue))
                {
                    returnValue = false;
                }
            }


            return returnValue;
        }

        public static bool EvaluateSharePointListItemField(K2TextBox k2TextBoxSharePointListItem, K2Field wizardDefinitionSharePointListItem, bool isValueRequired)
        {
            bool returnValue = true;

            if (k2TextBoxSharePointListItem.IsEmpty)
            {
                returnValue = false;
            }
            else if (k2TextBoxSharePointListItem.K2Field.DesignTimeValue.Length == 0)
            {
                if (isValueRequired == true)
                {
                    if (wizardDefinitionSharePointListItem.DesignTimeValue.Length == 0)
                    {
                        returnValue = false;
                    }
                    else if (wizardDefinitionSharePointListItem.DesignTimeValue.Length != 0)
                    {
                        if (K2Regex.CheckForExpression(wizardDefinitionSharePointListItem.DesignTimeValue))
                        {
                            returnValue = false;
                        }
                    }
                }
            }
            else if (k2TextBoxSharePointListItem.K2Field.DesignTimeValue.Length != 0)
            {
                if (K2Regex.CheckForExpression(k2TextBoxSharePointListItem.K2Field.DesignTimeValue))
                {
                    returnValue = false;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// When the value is non-empty, both checks run and either one can fail it. The mime check
        /// applies only to the text box value, never to the definition fallback.
        /// </summary>
        public static bool EvaluateSharePointPageField(K2TextBox k2TextBoxSharePointPage, K2Field wizardDefinitionSharePointPage, bool isValueRequired, bool checkForMimeType)
        {
            bool returnValue = true;

            if (k2TextBoxSharePointPage.IsEmpty)
            {
                returnValue = false;
            }
            else if (k2TextBoxSharePointPage.K2Field.DesignTimeValue.Length == 0)
            {
                if (isValueRequired == true)
                {
                    if (wizardDefinitionSharePointPage.DesignTimeValue.Length == 0)
                    {
                        returnValue = false;
                    }
                    else if (wizardDefinitionSharePointPage.DesignTimeValue.Length != 0)
                    {
                        if (K2Regex.CheckForExpression(wizardDefinitionSharePointPage.DesignTimeValue))
                        {
                            returnValue = false;
                        }
                    }
                }
            }
            else if (k2TextBoxSharePointPage.K2Field.DesignTimeValue.Length != 0)
            {
                if (K2Regex.CheckForExpression(k2TextBoxSharePointPage.K2Field.DesignTimeValue))
                {
                    returnValue = false;
                }
                if (checkForMimeType)
                {
                    if (K2Regex.CheckForMimeType(k2TextBoxSharePointPage.K2Field.DesignTimeValue, K2Regex.MimeType.ASPX) == false)
                    {
                        returnValue = false;
                    }
                }
            }


            return returnValue;
        }

        #endregion

        /// <summary>
        /// Simple function to check the general information of a selected listviewItem
        /// Intended to be used in conjuction with IsListViewItemSelected
        /// </summary>
        /// <param name="listView">ListView that defines the items</param>
        /// <param name="colomIndex">The colom to look at the value</param>
        /// <returns>True if the selected row has a empty value</returns>
        public static bool SelectedListViewItemHasValue(ListView listView, int colomIndex)
        {
            DataRowView row = (DataRowView)listView.Items[listView.SelectedIndex];
            if (row[colomIndex].ToString().Equals(""))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Simple function to check the general information of all items in a ListView
        /// </summary>
        /// <param name="listView">ListView that defines the items</param>
        /// <param name="colomIndex">The colom to look at the value</param>
        /// <returns>True if the a row has a non-empty value</returns>
        /// <returns>False if all rows has a empty value</returns>
        public static bool ListViewItemsHasValue(ListView listView, int colomIndex)
        {
            // K2Field cells count as having a value when they contain at least one part. Other
            // cells count when their text is non-empty. An empty list returns false.
            foreach (object item in listView.Items)
            {
                DataRowView row = (DataRowView)item;
                // GetType on a null cell throws. DataRow cells normally hold DBNull instead of
                // null, and DBNull's text is empty, so such cells count as empty.
                if (row[colomIndex].GetType().Equals(typeof(K2Field)))
                {
                    if ((row[colomIndex] as K2Field).Parts.Count.Equals(0))
                    {
                        continue;
                    }
                    return true;
                }
                else
                {
                    if (!row[colomIndex].ToString().Equals(""))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// This function returns true if the events originating sender object is a wizardframework 
        /// fieldpartvisual. But returns false if the senders object is the K2GridViewItem columns. 
        /// This is to prevent from the K2GridColumns originating events being mistaken as objects of
        /// the wizardframes fieldpartvisuals.
        /// Just intended to be used in the case of ListViewItem MouseDoubleClick event handlers.
        /// </summary>
        public static bool IsListViewItemSelected(System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.Device != null)
            {
                if (e.Device.Target != null)
                {
                    if (((e.Device.Target is System.Windows.Controls.TextBlock) && ((e.Device.Target as System.Windows.Controls.TextBlock).Parent is GridViewRowPresenter)) == false
                        && ((e.Device.Target is System.Windows.Controls.Border) && ((e.Device.Target as System.Windows.Controls.Border).Child is GridViewRowPresenter)) == false)
                    {
                        if (e.Device.Target is FieldPartVisual)
                            return true;
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Looser than IsListViewItemSelected: any TextBlock target counts as a selection, whatever
        /// its parent.
        /// </summary>
        public static bool IsK2GridViewItemSelected(System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.Device != null)
            {
                if (e.Device.Target != null)
                {
                    if (((e.Device.Target is System.Windows.Controls.TextBlock)) == false
                        && ((e.Device.Target is System.Windows.Controls.Border) && ((e.Device.Target as System.Windows.Controls.Border).Child is GridViewRowPresenter)) == false)
                    {
                        if (e.Device.Target is FieldPartVisual)
                            return true;
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        public static System.Windows.Controls.Image GetImage(System.Drawing.Bitmap image)
        {
            System.Windows.Controls.Image image1 = new System.Windows.Controls.Image();
            image1.Source =
                SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(
                    image,
                    System.Drawing.Imaging.ImageFormat.Png);


            return image1;
        }

        /// <summary>
        /// Replaces any existing sort with a single sort on the given property name, then refreshes
        /// the view so the new order shows at once.
        /// </summary>
        public static void SetListViewSorting(ListView lvList, string sortColumnName, System.ComponentModel.ListSortDirection sortDirection)
        {
            lvList.Items.SortDescriptions.Clear();
            lvList.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription(sortColumnName, sortDirection));

            // Refreshing the View

            lvList.Items.Refresh();
        }

        /// <summary>
        /// Reads the non-public ResolverId property by reflection. If the part's type lacks that
        /// property, propInfo is null and this throws. Both the resolver id string and the name
        /// "Set Attachment" must match exactly.
        /// </summary>
        public static bool IsInlineFunctionIPSetAttachmentField(K2FieldPart droppedPart)
        {
            System.Type type = droppedPart.GetType();
            System.Reflection.PropertyInfo propInfo = type.GetProperty("ResolverId", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            object resolverId = propInfo.GetValue(droppedPart, null);

            if ((resolverId != null) && (resolverId.ToString() == "22d1b47c-1d4a-4a8f-9f7e-3cb991e144c6"))
            {
                // The public Name property is looked up the same way, so a part type without Name
                // also throws here.
                propInfo = type.GetProperty("Name");
                object inlineFunctionName = propInfo.GetValue(droppedPart, null);

                if ((inlineFunctionName != null) && (inlineFunctionName.ToString() == "Set Attachment"))
                    return true;
            }

            return false;
        }
    }

}
