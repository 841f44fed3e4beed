/*
 * Generates ASP.NET user controls, pages, code-behind classes and web deployment project files for
 * workflow forms, driven by layout template folders under the configuration folder. The layout
 * loaders read each layout subfolder into an ASPNETLayout and cut the repeater sample sections out
 * of its code-behind text. The two public Generate methods pick one layout by name, fill its $...$
 * placeholders with markup and C# built from the page generation properties, and write the results
 * into website and precompile folders under the given project folder. Markup and code-behind are
 * generated separately, but both build names from the smart object name, method name and id, so
 * data sources, form views, event handlers and control IDs line up. Other helpers copy a project
 * folder into a deployment folder, or walk a directory tree and append base64 file entries to the
 * static XML string, which keeps its content between calls until a caller resets it.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared
{
    /// <summary>
    /// All members are static, so the class keeps no per-call state except the XML buffer behind
    /// _xml, which every caller in the process shares.
    /// </summary>
    public static class ASPNETHelper
    {
        /// <summary>
        /// Backing store for XML. GotFile only ever appends to it, so a caller that wants entries
        /// from a single directory walk must set XML to an empty string first. A null start still
        /// works, because string concatenation treats null as empty.
        /// </summary>
        private static string _xml;

        /// <summary>
        /// Returns the text of a web deployment project template, or an empty string when the file
        /// does not exist. The page type picks the layout folder and the version picks the file
        /// name; for example Standard with VS2008 reads
        /// ...\Layouts\ClientEvent\CSharp\1033\WebDeployment_2008.wdproj.
        /// </summary>
        public static string GetTemplateWebProjectFile(ASPNETPageGenerationTypes type, ASPNETPageGenerationVersion version)
        {
            string layoutFolder = "";
            switch (type)
            {
                case ASPNETPageGenerationTypes.WorkflowIntegration:
                    layoutFolder = "WorkflowIntegration";
                    break;
                case ASPNETPageGenerationTypes.Standard:
                    layoutFolder = "ClientEvent";
                    break;
            }

            // Unlike the layout loaders, this path does not use the UI culture: it always reads
            // from the 1033 folder.
            string folder = SourceCode.Configuration.ConfigurationManager.ConfigurationFolder + "\\Layouts\\" + layoutFolder + "\\CSharp\\1033";
            string fileName = string.Empty;
            switch (version)
            {
                case ASPNETPageGenerationVersion.Legacy:
                    fileName = "\\template_deploy.wdproj";
                    break;
                case ASPNETPageGenerationVersion.VS2005:
                    fileName = "\\WebDeployment_2005.wdproj";
                    break;
                case ASPNETPageGenerationVersion.VS2008:
                    fileName = "\\WebDeployment_2008.wdproj";
                    break;
            }

            // A missing template is reported as an empty string rather than as an exception, so
            // callers must test for empty text before using the result.
            if (File.Exists(folder + fileName))
            {
                return File.ReadAllText(folder + fileName);
            }
            return string.Empty;
        }

        /// <summary>
        /// The parameterless overload passes AssociationPage, so the repeater sections on every
        /// returned layout come from the association code-behind.
        /// </summary>
        public static List<ASPNETLayout> GetWorkflowIntegrationASPNETLayouts()
        {
            return GetWorkflowIntegrationASPNETLayouts(ASPNETPageTypes.AssociationPage);
        }

        /// <summary>
        /// Read on every access, so a change to the thread's UI culture changes which culture
        /// folder the next layout lookup uses.
        /// </summary>
        public static CultureInfo CI
        {
            get { return CultureInfo.CurrentUICulture; }
        }

        /// <summary>
        /// Treats each subfolder of the culture folder as one layout. Each subfolder must hold
        /// Association, Instantiation and Task folders, and each of those must hold layout.ascx and
        /// class.ascx.cs. Returns null when neither culture folder exists or when any one layout
        /// folder is incomplete; in that case layouts already read are discarded. A culture folder
        /// with no subfolders gives an empty list. The page type only decides which code-behind
        /// supplies the repeater sections.
        /// </summary>
        public static List<ASPNETLayout> GetWorkflowIntegrationASPNETLayouts(ASPNETPageTypes type)
        {
            List<ASPNETLayout> layouts = new List<ASPNETLayout>();
            string configurationFolder = SourceCode.Configuration.ConfigurationManager.ConfigurationFolder;
            // The culture folder is named by LCID. If the current UI culture has LCID 1036, the
            // method looks for ...\CSharp\1036 first and falls back to ...\CSharp\1033; when
            // neither exists the result is null.
            string cultureFolder = configurationFolder + "\\Layouts\\WorkflowIntegration\\CSharp\\" + CI.LCID.ToString();
            if (!Directory.Exists(cultureFolder))
            {
                cultureFolder = configurationFolder + "\\Layouts\\WorkflowIntegration\\CSharp\\1033";
                if (!Directory.Exists(cultureFolder))
                {
                    return null;
                }
            }

            foreach (string layoutFolder in Directory.GetDirectories(cultureFolder))
            {
                ASPNETLayout layout = new ASPNETLayout();
                // GetFileNameWithoutExtension also strips a dot suffix from a folder name, so a
                // folder "Blue.Theme" becomes the layout "Blue". That shortened name is what
                // GetLayout compares with the requested layout name.
                layout.Name = Path.GetFileNameWithoutExtension(layoutFolder);

                if (!Directory.Exists(layoutFolder + "\\Association")
                    || !File.Exists(layoutFolder + "\\Association\\layout.ascx")
                    || !File.Exists(layoutFolder + "\\Association\\class.ascx.cs"))
                {
                    // Returning here rather than skipping the folder means one incomplete layout
                    // makes the whole call return null.
                    return null;
                }
                layout.AssociationPage = File.ReadAllText(layoutFolder + "\\Association\\layout.ascx");
                layout.AssociationCodeBehind = File.ReadAllText(layoutFolder + "\\Association\\class.ascx.cs");

                if (!Directory.Exists(layoutFolder + "\\Instantiation")
                    || !File.Exists(layoutFolder + "\\Instantiation\\layout.ascx")
                    || !File.Exists(layoutFolder + "\\Instantiation\\class.ascx.cs"))
                {
                    return null;
                }
                layout.InstantiationPage = File.ReadAllText(layoutFolder + "\\Instantiation\\layout.ascx");
                layout.InstantiationCodeBehind = File.ReadAllText(layoutFolder + "\\Instantiation\\class.ascx.cs");

                if (!Directory.Exists(layoutFolder + "\\Task")
                    || !File.Exists(layoutFolder + "\\Task\\layout.ascx")
                    || !File.Exists(layoutFolder + "\\Task\\class.ascx.cs"))
                {
                    return null;
                }
                layout.TaskPage = File.ReadAllText(layoutFolder + "\\Task\\layout.ascx");
                layout.TaskCodeBehind = File.ReadAllText(layoutFolder + "\\Task\\class.ascx.cs");

                // MoreFiles holds full paths of the files directly in the More folder; subfolders
                // are not included. The Generate methods later copy these files flat into the
                // website folder.
                layout.MoreFiles = new List<string>();
                if (Directory.Exists(layoutFolder + "\\More"))
                {
                    layout.MoreFiles.AddRange(Directory.GetFiles(layoutFolder + "\\More"));
                }
                layouts.Add(layout);

                // Only the code-behind of the requested page type is searched for repeater
                // sections. For a page type not listed in the switch, codeBehind stays null and
                // the four repeater properties are left unset.
                string codeBehind = null;
                switch (type)
                {
                    case ASPNETPageTypes.AssociationPage:
                        codeBehind = layout.AssociationCodeBehind;
                        break;
                    case ASPNETPageTypes.InstantiationPage:
                        codeBehind = layout.InstantiationCodeBehind;
                        break;
                    case ASPNETPageTypes.TaskPage:
                        codeBehind = layout.TaskCodeBehind;
                        break;
                }

                if (codeBehind != null)
                {
                    layout.SaveDataFieldRepeater = GetRepeaterSection(codeBehind, "SaveDataFieldRepeater");
                    layout.SaveXmlFieldRepeater = GetRepeaterSection(codeBehind, "SaveXmlFieldRepeater");
                    layout.LoadDataFieldRepeater = GetRepeaterSection(codeBehind, "LoadDataFieldRepeater");
                    layout.LoadXmlFieldRepeater = GetRepeaterSection(codeBehind, "LoadXmlFieldRepeater");
                }
            }
            return layouts;
        }

        /// <summary>
        /// Loads the client-event layouts. Each subfolder of the culture folder is one flat layout
        /// holding layout.aspx, class.aspx.cs and optionally web.config. The single page and class
        /// are stored in the Association properties, which GenerateStandard reads. Returns null
        /// when no culture folder exists or when any layout lacks either required file.
        /// </summary>
        public static List<ASPNETLayout> GetStandardASPNETLayouts()
        {
            List<ASPNETLayout> layouts = new List<ASPNETLayout>();
            string configurationFolder = SourceCode.Configuration.ConfigurationManager.ConfigurationFolder;
            string cultureFolder = configurationFolder + "\\Layouts\\ClientEvent\\CSharp\\" + CI.LCID.ToString();
            if (!Directory.Exists(cultureFolder))
            {
                cultureFolder = configurationFolder + "\\Layouts\\ClientEvent\\CSharp\\1033";
                if (!Directory.Exists(cultureFolder))
                {
                    return null;
                }
            }

            foreach (string layoutFolder in Directory.GetDirectories(cultureFolder))
            {
                ASPNETLayout layout = new ASPNETLayout();
                layout.Name = Path.GetFileNameWithoutExtension(layoutFolder);

                // web.config is optional; when the file is absent, WebConfig keeps its default
                // value.
                if (File.Exists(layoutFolder + "\\web.config"))
                {
                    layout.WebConfig = File.ReadAllText(layoutFolder + "\\web.config");
                }
                if (!File.Exists(layoutFolder + "\\layout.aspx") || !File.Exists(layoutFolder + "\\class.aspx.cs"))
                {
                    return null;
                }
                layout.AssociationPage = File.ReadAllText(layoutFolder + "\\layout.aspx");
                layout.AssociationCodeBehind = File.ReadAllText(layoutFolder + "\\class.aspx.cs");

                layout.MoreFiles = new List<string>();
                if (Directory.Exists(layoutFolder + "\\More"))
                {
                    layout.MoreFiles.AddRange(Directory.GetFiles(layoutFolder + "\\More"));
                }

                // A standard layout has a single code-behind, so all four repeater sections are
                // always cut from it.
                layout.SaveDataFieldRepeater = GetRepeaterSection(layout.AssociationCodeBehind, "SaveDataFieldRepeater");
                layout.SaveXmlFieldRepeater = GetRepeaterSection(layout.AssociationCodeBehind, "SaveXmlFieldRepeater");
                layout.LoadDataFieldRepeater = GetRepeaterSection(layout.AssociationCodeBehind, "LoadDataFieldRepeater");
                layout.LoadXmlFieldRepeater = GetRepeaterSection(layout.AssociationCodeBehind, "LoadXmlFieldRepeater");
                layouts.Add(layout);
            }
            return layouts;
        }

        /// <summary>
        /// Returns the text between the first opening tag &lt;RepeaterSection&gt; and the first
        /// closing tag &lt;/RepeaterSection&gt;, without the tags themselves. For
        /// "a&lt;X&gt;body&lt;/X&gt;b" and section X: start.Index is 1 and Length is 3, so
        /// sectionStart is 4; end.Index is 8, and Substring(4, 4) gives "body". When neither tag is
        /// found the result is an empty string, which GenerateCodeBehindCode reads as "no
        /// repeater". Any exception from Substring is also turned into an empty string.
        /// </summary>
        private static string GetRepeaterSection(string File, string RepeaterSection)
        {
            try
            {
                // The section name becomes part of a regular expression. The names passed in this
                // class are plain letters, so they match literally.
                Match start = Regex.Match(File, "<" + RepeaterSection + ">");
                Match end = Regex.Match(File, "</" + RepeaterSection + ">");
                if (start.Success || end.Success)
                {
                    int sectionStart = start.Index + start.Length;
                    return File.Substring(sectionStart, end.Index - sectionStart);
                }
                return "";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the last backslash-separated segment: "C:\a\b.txt" gives "b.txt". A null
        /// argument throws inside the try and yields an empty string.
        /// </summary>
        private static string Getfilename(string fil)
        {
            try
            {
                string[] parts = fil.Split('\\');
                return parts[parts.Length - 1];
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Builds the list of built-in page choices from numbered resources, starting at 1 and
        /// stopping at the first index that has no Name resource. ResourceManager.GetObject returns
        /// null for a missing key, which ends the loop; with Name1 and Name2 present and Name3
        /// absent, two forms are returned. A missing description or thumbnail does not stop the
        /// loop and is passed on as null.
        /// </summary>
        public static List<ASPNETDefaultForm> GetK2DefaultWorkflowIntegrationPages()
        {
            List<ASPNETDefaultForm> forms = new List<ASPNETDefaultForm>();
            int index = 1;
            string name = (string)Resources.Resource.ResourceManager.GetObject("K2DefaultWorkflowIntegrationPageName" + index.ToString().Trim());
            while (name != null)
            {
                string description = (string)Resources.Resource.ResourceManager.GetObject("K2DefaultWorkflowIntegrationPageDescription" + index.ToString().Trim());
                Bitmap thumbNail = (Bitmap)Resources.Resource.ResourceManager.GetObject("K2DefaultWorkflowIntegrationPageThumbNail" + index.ToString().Trim());
                forms.Add(new ASPNETDefaultForm(name, description, thumbNail));
                index++;
                name = (string)Resources.Resource.ResourceManager.GetObject("K2DefaultWorkflowIntegrationPageName" + index.ToString().Trim());
            }
            return forms;
        }

        /// <summary>
        /// Fills the user-control markup template through GeneratePageCode, then removes every
        /// $safeitemcode$ placeholder that is left in the result.
        /// </summary>
        public static string BuildControlFile(ASPNETSinglePageGenerationProperties PageGenerationProperties, ASPNETLayout Layout, string TemplateControl_ascx, ASPNETPageTypes PageType)
        {
            string pageCode = GeneratePageCode(PageGenerationProperties, TemplateControl_ascx);
            pageCode = pageCode.Replace("$safeitemcode$", string.Empty);
            return pageCode;
        }

        /// <summary>
        /// Returns fixed markup: a horizontal rule, a bold heading, a line break and one data field
        /// panel control. It uses no input.
        /// </summary>
        private static string GenDataCode()
        {
            return "<hr  style=\"color:D9D9D9;width:100%\"/>\n"
                + "<strong>K2 Data Fields</strong>\n"
                + "<br />\n"
                + "<cc1:K2DatafieldPanel ID=\"K2DatafieldPanel\" runat=\"server\" />\n";
        }

        /// <summary>
        /// Builds one asp:SqlDataSource element as markup text. The incoming datasourceForm value
        /// is overwritten on the first line, so callers pass an empty string. connectionString is
        /// inserted right after "ConnectionString=" with no quotes, so it must carry its own
        /// quotes, as the value built in GenerateSmartObjectPageCode does. The four On* handlers
        /// are named dataFormSourceName_Inserted and so on, the same names GenerateCodeBehindCode
        /// gives the handlers it generates.
        /// </summary>
        private static string CreateDataSource(ASPNETSmartObjectSource smartobject, string datasourceForm, string provider, string dataFormSourceName, string connectionString, string deleteCommand, string insertCommand, string selectCommand, string updateCommand)
        {
            datasourceForm = "<asp:SqlDataSource ID=\"" + dataFormSourceName + "\" runat=\"server\" ConnectionString=" + connectionString;
            datasourceForm += " DeleteCommand=\"" + deleteCommand + "\" DeleteCommandType=\"StoredProcedure\"";
            datasourceForm += " InsertCommand=\"" + insertCommand + "\" InsertCommandType=\"StoredProcedure\"";
            datasourceForm += " SelectCommand=\"" + selectCommand + "\"";
            datasourceForm += " OnInserted=\"" + dataFormSourceName + "_Inserted\"";
            datasourceForm += " OnDeleted=\"" + dataFormSourceName + "_Deleted\"";
            datasourceForm += " OnUpdated=\"" + dataFormSourceName + "_Updated\"";
            datasourceForm += " OnSelected=\"" + dataFormSourceName + "_Selected\"";
            // A select command that contains "*" is a SELECT text, not a method name, so it is
            // left as a text command. The same test decides below whether a SelectParameters block
            // is written. An empty command, as used for list methods, gets neither.
            if (selectCommand != string.Empty && !selectCommand.Contains("*"))
            {
                datasourceForm += "  SelectCommandType=\"StoredProcedure\"";
            }
            datasourceForm += " UpdateCommand=\"" + updateCommand + "\" UpdateCommandType=\"StoredProcedure\" ProviderName=\"" + provider + "\">\n";

            // Each non-empty command gets its own parameter block, written in the order Delete,
            // Update, Select, Insert. Every block is built by ExtractParameterSection from the
            // same input and return properties, so their contents are identical.
            if (deleteCommand != string.Empty)
            {
                datasourceForm += "<DeleteParameters>\n";
                datasourceForm = ExtractParameterSection(smartobject, datasourceForm);
                datasourceForm += "</DeleteParameters>\n";
            }
            if (updateCommand != string.Empty)
            {
                datasourceForm += "<UpdateParameters>\n";
                datasourceForm = ExtractParameterSection(smartobject, datasourceForm);
                datasourceForm += "</UpdateParameters>\n";
            }
            if (selectCommand != string.Empty && !selectCommand.Contains("*"))
            {
                datasourceForm += "<SelectParameters>\n";
                datasourceForm = ExtractParameterSection(smartobject, datasourceForm);
                datasourceForm += "</SelectParameters>\n";
            }
            if (insertCommand != string.Empty)
            {
                datasourceForm += "<InsertParameters>\n";
                datasourceForm = ExtractParameterSection(smartobject, datasourceForm);
                datasourceForm += "</InsertParameters>\n";
            }
            datasourceForm += "</asp:SqlDataSource>\n";
            return datasourceForm;
        }

        /// <summary>
        /// Removes dots, hyphens, slashes and spaces so that the name can serve as a control ID or
        /// parameter name: "Order No./Date-1" becomes "OrderNoDate1". Applying it twice gives the
        /// same result as applying it once.
        /// </summary>
        private static string CleanValue(string value1)
        {
            value1 = value1.Replace(".", "").Replace("-", "").Replace("/", "").Replace(" ", "");
            return value1;
        }

        /// <summary>
        /// The returned name is used both in the FindControl cast and as the control ID suffix in
        /// GenerateCodeBehindCode. It must therefore agree with the control AddTemplate emits, or
        /// the generated cast would fail or find nothing.
        /// </summary>
        private static string GetFormControlType(ASPNETSmartObjectSource smartObject, ASPNETProperty property)
        {
            // Matches the control type chosen in AddTemplate for the same property.
            if (smartObject.IsFieldsReadOnly && property.PropertyType != "MultiValue")
            {
                return "Label";
            }
            return "TextBox";
        }

        /// <summary>
        /// Appends one asp:Parameter per property. An input that also appears among the return
        /// properties (names compared case-insensitively) becomes InputOutput. Other inputs are
        /// plain input parameters, and return properties that are not inputs become Output. With
        /// inputs {ID, Name} and returns {id, Total}: ID is InputOutput, Name is input, Total is
        /// Output, and "id" is not written twice. Names pass through CleanValue; the type is
        /// written exactly as PropertyType holds it.
        /// </summary>
        private static string ExtractParameterSection(ASPNETSmartObjectSource smartobject, string datasourceForm)
        {
            foreach (ASPNETProperty inputProperty in smartobject.MethodInputProperties)
            {
                if (IsPropertyInCollection(smartobject, inputProperty, smartobject.MethodReturnProperties))
                {
                    datasourceForm += "    <asp:Parameter Name=\"" + CleanValue(inputProperty.PropertyName) + "\" Type=\"" + inputProperty.PropertyType + "\"  Direction=\"InputOutput\" />\n";
                }
                else
                {
                    datasourceForm += "    <asp:Parameter Name=\"" + CleanValue(inputProperty.PropertyName) + "\" Type=\"" + inputProperty.PropertyType + "\"   />\n";
                }
            }
            foreach (ASPNETProperty returnProperty in smartobject.MethodReturnProperties)
            {
                if (!IsPropertyInCollection(smartobject, returnProperty, smartobject.MethodInputProperties))
                {
                    datasourceForm += "    <asp:Parameter Name=\"" + CleanValue(returnProperty.PropertyName) + "\" Type=\"" + returnProperty.PropertyType + "\"  Direction=\"Output\"  />\n";
                }
            }
            return datasourceForm;
        }

        /// <summary>
        /// Returns true when any item in coll has the same property name as prop, compared after
        /// ToLower on both sides. Every item is cast to ASPNETProperty, so coll must hold only that
        /// type.
        /// </summary>
        private static bool IsPropertyInCollection(ASPNETSmartObjectSource so, ASPNETProperty prop, ASPNETPropertyCollection coll)
        {
            foreach (object item in coll)
            {
                if (((ASPNETProperty)item).PropertyName.ToLower().Equals(prop.PropertyName.ToLower()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds one FormView template element, named by template (for example
        /// InsertItemTemplate), holding a two-column table with one row per property: a label cell
        /// and a bound control. For a property "Due Date" with codePrefix "Bind" and control type
        /// TextBox, the row shows "DueDate:" and holds a TextBox with ID "DueDate_TextBox" and
        /// Text='&lt;%# Bind("DueDate") %&gt;'.
        /// </summary>
        private static string AddTemplate(ASPNETPropertyCollection PropertyCollection, ASPNETSmartObjectSource SmartObject, string controlType, string codePrefix, string template, bool AddUpdateButtons, bool AddInsertButtons, bool AddDeleteButtons)
        {
            string defaultControlType = controlType;
            string borderStyle = " BorderStyle=\"Solid\"  BorderWidth=\"1\"   BorderColor=\"gray\" ";
            string templateCode = "<" + template + ">\n";
            templateCode += "   <table width=\"100%\">\n";
            // The border test uses the control type passed in, not the type chosen per row. In a
            // Label template, a MultiValue row therefore gets a TextBox without a border.
            if (controlType.ToLower().Equals("label"))
            {
                borderStyle = "";
            }

            // Several properties can map to the same cleaned name: a hyperlink "Site.Url" and a
            // text property "Site" both become "Site". Only the first one gets a row, which keeps
            // control IDs unique within the template.
            List<string> addedNames = new List<string>();
            foreach (ASPNETProperty property in PropertyCollection)
            {
                string propertyName = CleanValue(GetGridPropertyName(property.PropertyName, property.SmartObjType));
                if (addedNames.Contains(propertyName))
                {
                    continue;
                }

                string bindExpression = codePrefix + "(\"" + CleanValue(propertyName) + "\")";
                // The control type is reset on every pass so that the TextBox forced for one
                // MultiValue property does not carry over to the following rows.
                controlType = defaultControlType;
                if (property.PropertyType == "MultiValue")
                {
                    controlType = "TextBox";
                }

                templateCode += "        <tr >\n";
                templateCode += "            <td style=\" font-size: 8pt;width:50% \">\n";
                templateCode += "                " + propertyName + ":\n";
                templateCode += "            </td>\n";
                templateCode += "             <td  >\n";
                templateCode += "                <asp:" + controlType + borderStyle + " ID=\"" + propertyName + "_" + controlType + "\"  Width=\"90%\" runat=\"server\" Text='<%# " + bindExpression + "  %>'></asp:" + controlType + ">";
                templateCode += "            </td>\n";
                templateCode += "        </tr>\n";
                addedNames.Add(propertyName);
            }

            templateCode += "   </table>\n";
            templateCode += "</" + template + ">\n";
            return templateCode;
        }

        /// <summary>
        /// Builds a member name from the first part of the property's default value, with the
        /// prefix "Property_{SmartObjectName}_{MethodType}_". A data field adds its name with
        /// spaces turned into underscores. An XML field adds its field name the same way, followed
        /// by its XPath with slashes turned into underscores. For smart object "Customer", method
        /// type "read", XML field "Order Data" and XPath "/Root/Id", the result is
        /// "Property_Customer_read_Order_Data_Root_Id". No parts, or an unknown part type, gives an
        /// empty string.
        /// </summary>
        private static string GetInLineCodePropertyName(ASPNETSmartObjectSource SmartObjectName, ASPNETProperty prop)
        {
            if (prop.DefaultValue.Parts.Count == 0)
            {
                return "";
            }

            K2FieldPart firstPart = prop.DefaultValue.Parts[0];
            string prefix = "Property_" + SmartObjectName.SmartObjectName + "_" + SmartObjectName.MethodType + "_";
            if (firstPart is DataFieldPart)
            {
                return prefix + ((DataFieldPart)firstPart).DataFieldName.Replace(" ", "_");
            }
            if (firstPart is XmlFieldPart)
            {
                XmlFieldPart xmlPart = (XmlFieldPart)firstPart;
                return prefix + xmlPart.XmlFieldName.Replace(" ", "_") + xmlPart.XPath.Replace("/", "_");
            }
            if (firstPart is ValueTypePart)
            {
                return prefix + prop.PropertyName;
            }
            return "";
        }

        /// <summary>
        /// Returns C# source text, not a value. The expression reads the workflow field named by
        /// the first part through FieldPrefix at run time. With prefix "k2Process" and data field
        /// "Amount", the result is ` k2Process.DataFields["Amount"].Value.ToString()`. An XML field
        /// becomes an XmlHelper.GetXmlValue call on the field and its XPath, and a fixed value
        /// becomes a quoted literal of its design-time text. An empty string means "no source", and
        /// callers test for it before emitting code.
        /// </summary>
        private static string GetPropertyBasedDataFieldValue(ASPNETProperty prop, string FieldPrefix)
        {
            if (prop.DefaultValue.Parts.Count == 0)
            {
                return "";
            }

            K2FieldPart firstPart = prop.DefaultValue.Parts[0];
            if (firstPart is DataFieldPart)
            {
                return " " + FieldPrefix + ".DataFields[\"" + ((DataFieldPart)firstPart).DataFieldName + "\"].Value.ToString()";
            }
            if (firstPart is XmlFieldPart)
            {
                XmlFieldPart xmlPart = (XmlFieldPart)firstPart;
                return " SourceCode.SharePoint.Workflow.WebControls.XmlHelper.GetXmlValue( " + FieldPrefix + ".XmlFields[\"" + xmlPart.XmlFieldName + "\"].Value, \"" + xmlPart.XPath + "\",true)";
            }
            if (firstPart is ValueTypePart)
            {
                return "\"" + firstPart.DesignTimeValue + "\"";
            }
            return "";
        }

        /// <summary>
        /// Returns a C# statement that copies a data source command parameter back into the
        /// workflow field named by the first part. The statement reads e.Command.Parameters, so it
        /// only fits inside the generated data source event handlers, where it is placed. The
        /// parameter is looked up by the uncleaned PropertyName. Fixed values and empty default
        /// values give an empty string, so nothing is written back for them.
        /// </summary>
        private static string SetPropertyBasedDataField(ASPNETProperty prop, string FieldPrefix)
        {
            if (prop.DefaultValue.Parts.Count == 0)
            {
                return "";
            }

            K2FieldPart firstPart = prop.DefaultValue.Parts[0];
            if (firstPart is DataFieldPart)
            {
                return ("  " + FieldPrefix + ".DataFields[\"$SafeFieldName$\"].Value = e.Command.Parameters[\"$saveparamvalue$\"].Value.ToString();")
                    .Replace("$SafeFieldName$", ((DataFieldPart)firstPart).DataFieldName)
                    .Replace("$saveparamvalue$", prop.PropertyName);
            }
            if (firstPart is XmlFieldPart)
            {
                XmlFieldPart xmlPart = (XmlFieldPart)firstPart;
                return (" " + FieldPrefix + ".XmlFields[\"$SafeFieldName$\"].Value = SourceCode.SharePoint.Workflow.WebControls.XmlHelper.SetXmlValue( " + FieldPrefix + ".XmlFields[\"$SafeFieldName$\"].Value, \"$SafeXPath$\", e.Command.Parameters[\"$saveparamvalue$\"].Value.ToString());")
                    .Replace("$SafeFieldName$", xmlPart.XmlFieldName)
                    .Replace("$SafeXPath$", xmlPart.XPath)
                    .Replace("$saveparamvalue$", prop.PropertyName);
            }
            return "";
        }

        /// <summary>
        /// Produces a getter body. It always reads through the fixed prefix
        /// "k2Worklist.ProcessInstance", whatever instance prefix the surrounding page uses.
        /// </summary>
        private static string GetInLineCodePropertyGet(ASPNETSmartObjectSource SmartObjectName, ASPNETProperty prop)
        {
            if (prop.DefaultValue.Parts.Count == 0)
            {
                return "";
            }
            return "return " + GetPropertyBasedDataFieldValue(prop, "k2Worklist.ProcessInstance") + ";";
        }

        /// <summary>
        /// Precondition: the property's default value must have at least one part, because Parts[0]
        /// is read here without a count check. Produces a setter body that writes the C# `value`
        /// keyword into the data field or XML field through FieldPrefix. A fixed value produces
        /// only a comment line.
        /// </summary>
        private static string GetInLineCodePropertySet(ASPNETSmartObjectSource SmartObjectName, ASPNETProperty prop, string FieldPrefix)
        {
            K2FieldPart firstPart = prop.DefaultValue.Parts[0];
            if (firstPart is DataFieldPart)
            {
                return " " + FieldPrefix + ".DataFields[\"" + ((DataFieldPart)firstPart).DataFieldName + "\"].Value =   value;";
            }
            if (firstPart is XmlFieldPart)
            {
                XmlFieldPart xmlPart = (XmlFieldPart)firstPart;
                string xmlFieldName = xmlPart.XmlFieldName;
                // The generated `"" + value + ""` turns the assigned value into a string before
                // SetXmlValue writes it at the XPath.
                return " " + FieldPrefix + ".XmlFields[\"" + xmlFieldName + "\"].Value = SourceCode.SharePoint.Workflow.WebControls.XmlHelper.SetXmlValue( " + FieldPrefix + ".XmlFields[\"" + xmlFieldName + "\"].Value, \"" + xmlPart.XPath + "\", \"\" + value+ \"\");";
            }
            if (firstPart is ValueTypePart)
            {
                return "// Nothing to set";
            }
            return "";
        }

        /// <summary>
        /// Builds the comma-separated DataKeyNames list from unique input properties, then unique
        /// return properties, skipping names already in the text. Inputs {ID unique} and returns
        /// {ID unique, Code unique} give "ID,Code". With no unique property the string is empty,
        /// the Substring that drops the trailing comma throws, and the catch returns an empty
        /// string.
        /// </summary>
        private static string GetUniqueNames(ASPNETSmartObjectSource smartobject)
        {
            try
            {
                string names = "";
                foreach (ASPNETProperty inputProperty in smartobject.MethodInputProperties)
                {
                    if (inputProperty.IsUnique && !names.Contains(inputProperty.PropertyName))
                    {
                        names += inputProperty.PropertyName + ",";
                    }
                }
                foreach (ASPNETProperty returnProperty in smartobject.MethodReturnProperties)
                {
                    if (returnProperty.IsUnique && !names.Contains(returnProperty.PropertyName))
                    {
                        names += returnProperty.PropertyName + ",";
                    }
                }
                return names.Substring(0, names.Length - 1);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Fills the code-behind template for the given page type. Association and Instantiation
        /// pages read workflow fields through "k2Process"; Task pages read them through
        /// "k2Worklist.ProcessInstance". A page type not matched by the three checks returns an
        /// empty string. $safeitemname$ becomes the page name after ClearString2, so "My Page-1"
        /// becomes "My_Page_1".
        /// </summary>
        public static string BuildClassFile(string TemplateControl_cs, ASPNETSinglePageGenerationProperties PageGenerationProperties, ASPNETLayout layout, ASPNETPageTypes PageType)
        {
            string classCode = "";
            if (PageType == ASPNETPageTypes.AssociationPage)
            {
                classCode = GenerateCodeBehindCode(PageGenerationProperties, layout, TemplateControl_cs, "k2Process");
                classCode = classCode.Replace("$safeitemname$", ClearString2(((K2FieldPart)PageGenerationProperties.PageName).DesignTimeValue));
            }
            if (PageType == ASPNETPageTypes.InstantiationPage)
            {
                classCode = GenerateCodeBehindCode(PageGenerationProperties, layout, TemplateControl_cs, "k2Process");
                classCode = classCode.Replace("$safeitemname$", ClearString2(((K2FieldPart)PageGenerationProperties.PageName).DesignTimeValue));
            }
            if (PageType == ASPNETPageTypes.TaskPage)
            {
                classCode = GenerateCodeBehindCode(PageGenerationProperties, layout, TemplateControl_cs, "k2Worklist.ProcessInstance");
                classCode = classCode.Replace("$safeitemname$", ClearString2(((K2FieldPart)PageGenerationProperties.PageName).DesignTimeValue));
            }
            return classCode;
        }

        /// <summary>
        /// Replaces four $(...) tokens in a deployment project template. The source paths are
        /// "..\website" because the project file is written into the precompile folder, which sits
        /// next to the website folder under the same project folder. The assembly name is
        /// ProjectName plus ".dll", and the virtual directory alias is always empty.
        /// </summary>
        public static string BuildProjectFile(string projectFile, string InternetUrl, string projectFolder, string publishFolder, string preCompilefolder, string ProjectName)
        {
            string virtualDirectoryAlias = "";
            projectFile = projectFile.Replace("$(SourceWebPhysicalPath)", "..\\website");
            projectFile = projectFile.Replace("$(SourceWebProject)", "..\\website");
            projectFile = projectFile.Replace("$(SingleAssemblyName)", ProjectName + ".dll");
            projectFile = projectFile.Replace("$(SafeVirtualDirectoryAlias)", virtualDirectoryAlias);
            return projectFile;
        }

        /// <summary>
        /// Parses the server string as a connection string and returns its Host value:
        /// "Host=srv1;Port=5555" gives "srv1". A missing key or text that does not parse throws
        /// inside the try, and the result is an empty string.
        /// </summary>
        private static string GetServerName(string ServerString)
        {
            try
            {
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
                builder.ConnectionString = ServerString;
                return builder["Host"].ToString();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Same parsing as GetServerName, but returns the Port value: "Host=srv1;Port=5555" gives
        /// "5555". It also returns an empty string on failure.
        /// </summary>
        private static string GetServerPort(string ServerString)
        {
            try
            {
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
                builder.ConnectionString = ServerString;
                return builder["Port"].ToString();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Maps a property type name, compared case-insensitively after trimming, to a .NET type
        /// name: " YesNo " gives "Boolean", and "autonumber" and "number" both give "Int64". Every
        /// type not listed, including the explicit text-like cases, falls to "String". A null
        /// argument throws inside the try and returns an empty string.
        /// </summary>
        public static string GetCorrectType(string Type)
        {
            try
            {
                switch (Type.ToLower().Trim())
                {
                    case "autonumber":
                    case "number":
                        return "Int64";
                    case "datetime":
                        return "DateTime";
                    case "decimal":
                        return "Decimal";
                    case "yesno":
                        return "Boolean";
                    case "autoguid":
                        return "Object";
                    case "file":
                    case "hyperlink":
                    case "image":
                    case "memo":
                    case "multivalue":
                    case "text":
                    case "xml":
                    default:
                        return "String";
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the quote to put around a value of this type in SQL text: none for numeric and
        /// yes/no types, a single quote for all others. GetSelectStatement uses it. A null argument
        /// returns an empty string.
        /// </summary>
        public static string GetCorrectDelim(string Type)
        {
            try
            {
                switch (Type.ToLower().Trim())
                {
                    case "autonumber":
                    case "decimal":
                    case "number":
                    case "yesno":
                        return "";
                    default:
                        return "'";
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Builds the smart object, data field and XML field markup first, then fills the template
        /// placeholders. The name, server and title placeholders are replaced before the generated
        /// blocks are inserted, so text inside those blocks never goes through the earlier
        /// replacements. $safemanagementservername$ takes the smart object server connection string
        /// from DesignHelper.
        /// </summary>
        private static string GeneratePageCode(ASPNETSinglePageGenerationProperties ASPNETPageGenerationProperties, string TemplateControl_ascx)
        {
            string smartObjectCode = GenerateSmartObjectPageCode(ASPNETPageGenerationProperties);
            string dataFieldsCode = GenerateDataFieldPageCode(ASPNETPageGenerationProperties);
            string xmlFieldsCode = GenerateXmlFieldPageCode(ASPNETPageGenerationProperties);
            TemplateControl_ascx = TemplateControl_ascx.Replace("$safeitemname$", ClearString2(((K2FieldPart)ASPNETPageGenerationProperties.PageName).DesignTimeValue));
            TemplateControl_ascx = TemplateControl_ascx.Replace("$safeworkflowname$", ((K2FieldPart)ASPNETPageGenerationProperties.WorkflowName).DesignTimeValue);
            TemplateControl_ascx = TemplateControl_ascx.Replace("$safemanagementservername$", DesignHelper.GetSmartObjectServerConnectionString());
            TemplateControl_ascx = TemplateControl_ascx.Replace("$safeservername$", ((K2FieldPart)ASPNETPageGenerationProperties.Server).DesignTimeValue);
            TemplateControl_ascx = TemplateControl_ascx.Replace("$safeservicename$", ((K2FieldPart)ASPNETPageGenerationProperties.Service).DesignTimeValue);
            TemplateControl_ascx = TemplateControl_ascx.Replace("$safeeventname$", ((K2FieldPart)ASPNETPageGenerationProperties.PageTitle).DesignTimeValue);
            TemplateControl_ascx = TemplateControl_ascx.Replace("$safesmartobjectcode$", smartObjectCode);
            TemplateControl_ascx = TemplateControl_ascx.Replace("$safedatafieldscode$", dataFieldsCode);
            TemplateControl_ascx = TemplateControl_ascx.Replace("$safexmlfieldscode$", xmlFieldsCode);
            return TemplateControl_ascx;
        }

        /// <summary>
        /// Emits one FieldTableRow per data field. The row label is the raw field name plus ":".
        /// The control ID is "DataField_" plus the name with spaces turned into underscores, so
        /// "Customer Name" becomes "DataField_Customer_Name". GenerateFieldSection builds the same
        /// ID, which lets the generated load and save code find these controls. A heading follows
        /// the rows only when at least one field exists, and the table is always preceded by a line
        /// break.
        /// </summary>
        private static string GenerateDataFieldPageCode(ASPNETSinglePageGenerationProperties ASPNETPageGenerationProperties)
        {
            string table = ASPNET.Resources.Resource.FieldTable;
            string rowTemplate = ASPNET.Resources.Resource.FieldTableRow;
            string rows = "";
            foreach (K2Field field in ASPNETPageGenerationProperties.DataFields)
            {
                string row = rowTemplate;
                row = row.Replace("$SafeFieldName$", GetDataFieldName(field, false) + ":");
                row = row.Replace("$SafeControlName$", "DataField_" + GetDataFieldName(field, true));
                rows += row;
            }
            if (rows != string.Empty)
            {
                rows += "<h5> Data Fields  </h5>\n";
            }
            table = table.Replace("$SafeRows$", rows);
            return "<br />" + table;
        }

        /// <summary>
        /// Emits one row per XML field. The label is the field name plus the last XPath segment:
        /// field "Order" with XPath "/Root/Total" shows "Order: Total:". The control ID is the same
        /// text without colons and spaces, "XmlField_OrderTotal", built exactly as
        /// GenerateFieldSection builds it.
        /// </summary>
        private static string GenerateXmlFieldPageCode(ASPNETSinglePageGenerationProperties ASPNETPageGenerationProperties)
        {
            string table = ASPNET.Resources.Resource.FieldTable;
            string rowTemplate = ASPNET.Resources.Resource.FieldTableRow;
            string rows = "";
            foreach (K2Field field in ASPNETPageGenerationProperties.XmlFields)
            {
                string row = rowTemplate;
                row = row.Replace("$SafeFieldName$", GetXmlFieldText(field) + ":");
                row = row.Replace("$SafeControlName$", "XmlField_" + GetXmlFieldText(field).Replace(":", "").Replace(" ", ""));
                rows += row;
            }
            if (rows != string.Empty)
            {
                rows += "<h5> Data Fields  </h5>\n";
            }
            table = table.Replace("$SafeRows$", rows);
            return "<br />" + table;
        }

        /// <summary>
        /// Fills the code-behind template in two stages. First, for each smart object, it collects
        /// load-time code (SQL or select parameter setup and control pre-fills), event handler
        /// bodies and FormView invoke calls, and places them in $safeeventinvoke$, $safeload1$ and
        /// $safeevents$. Then it expands the four repeater sections once per data field or XML
        /// field. _instancePrefix is the C# expression through which the generated code reaches the
        /// workflow fields.
        /// </summary>
        private static string GenerateCodeBehindCode(ASPNETSinglePageGenerationProperties ASPNETPageGenerationProperties, ASPNETLayout Layout, string TemplateControl_cs, string _instancePrefix)
        {
            string loadCode = "";
            string listSelectCode = "";
            string eventsCode = "";
            string eventTemplate = ASPNET.Resources.Resource.EventTemplate;
            string controlAssignments = "";
            string invokeCode = "";

            if (ASPNETPageGenerationProperties.SmartObjects.Count > 0)
            {
                foreach (ASPNETSmartObjectSource smartObject in ASPNETPageGenerationProperties.SmartObjects)
                {
                    // The generated statement finds a control inside this smart object's FormView
                    // and sets its Text. $methodtype$ is filled with MethodName, not MethodType,
                    // so the ID matches formViewName and the FormView ID written by
                    // GenerateSmartObjectPageCode.
                    string assignmentTemplate = " ((%saftypecontrol%)FormView_" + smartObject.SmartObjectName + "_$methodtype$_$SOID$.FindControl(\"$safecontrolname$\")).Text =  $safevalue$ ;\n";
                    string controlTemplate = assignmentTemplate;
                    string insertedContent = "";
                    string selectedContent = "";
                    string deletedContent = "";
                    string updatedContent = "";
                    // Uses the same key as GenerateSmartObjectPageCode. Smart object "Customer",
                    // method "Load" and id "3" give "SqlFormDataSource_Customer_Load_3" and
                    // "FormView_Customer_Load_3" in both the markup and the class.
                    string sourceKey = smartObject.SmartObjectName + "_" + smartObject.MethodName + "_" + smartObject.Id;
                    string dataSourceName = "SqlFormDataSource_" + sourceKey;
                    string formViewName = "FormView_" + sourceKey;
                    // All four handlers are generated for every smart object, even with empty
                    // bodies, because CreateDataSource names all four On* handlers on every data
                    // source and the page needs each of them to exist in the class.
                    string insertedEvent = eventTemplate.Replace("$safeeventname$", dataSourceName + "_Inserted");
                    string selectedEvent = eventTemplate.Replace("$safeeventname$", dataSourceName + "_Selected");
                    string deletedEvent = eventTemplate.Replace("$safeeventname$", dataSourceName + "_Deleted");
                    string updatedEvent = eventTemplate.Replace("$safeeventname$", dataSourceName + "_Updated");
                    string invokeMethod = "";

                    switch (smartObject.MethodType)
                    {
                        // Create: inputs that have a default value pre-fill the insert form
                        // controls at load time. Return properties that have a default value are
                        // copied back into workflow fields in the Inserted handler.
                        // InsertItem(false) inserts without running page validation.
                        case "create":
                            foreach (ASPNETProperty property in smartObject.MethodInputProperties)
                            {
                                if (property.DefaultValue.Parts.Count > 0)
                                {
                                    controlAssignments += controlTemplate
                                        .Replace("%saftypecontrol%", GetFormControlType(smartObject, property))
                                        .Replace("$safevalue$", GetPropertyBasedDataFieldValue(property, _instancePrefix))
                                        .Replace("$safecontrolname$", CleanValue(GetGridPropertyName(property.PropertyName, property.SmartObjType)) + "_" + GetFormControlType(smartObject, property))
                                        .Replace("$methodtype$", smartObject.MethodName)
                                        .Replace("$SOID$", smartObject.Id);
                                }
                            }
                            foreach (ASPNETProperty property in smartObject.MethodReturnProperties)
                            {
                                if (property.DefaultValue.Parts.Count > 0)
                                {
                                    insertedContent += SetPropertyBasedDataField(property, _instancePrefix);
                                }
                            }
                            invokeMethod = ".InsertItem(false);";
                            break;

                        case "update":
                            string tableName = string.Empty;
                            if (!smartObject.SmartObjectName.Contains("."))
                            {
                                tableName = smartObject.SmartObjectName;
                            }
                            // Update emits a call to the template's SetDatasourceSelectSQL with a
                            // SELECT text whose WHERE clause comes from BuildWhere over the unique
                            // input properties. Because this text contains "*", it matches the
                            // text-command treatment in CreateDataSource.
                            loadCode += "SetDatasourceSelectSQL(" + dataSourceName + ", \"SELECT * FROM [" + tableName + "] " + BuildWhere(smartObject, smartObject.MethodInputProperties, _instancePrefix) + " \"); \n";
                            foreach (ASPNETProperty property in smartObject.MethodInputProperties)
                            {
                                if (property.DefaultValue.Parts.Count > 0)
                                {
                                    controlAssignments += controlTemplate
                                        .Replace("%saftypecontrol%", GetFormControlType(smartObject, property))
                                        .Replace("$safevalue$", GetPropertyBasedDataFieldValue(property, _instancePrefix))
                                        .Replace("$safecontrolname$", CleanValue(GetGridPropertyName(property.PropertyName, property.SmartObjType)) + "_" + GetFormControlType(smartObject, property))
                                        .Replace("$methodtype$", smartObject.MethodName)
                                        .Replace("$SOID$", smartObject.Id);
                                }
                            }
                            // Update: return property values reach the workflow in the Updated
                            // handler, and UpdateItem(false) saves without validation.
                            foreach (ASPNETProperty property in smartObject.MethodReturnProperties)
                            {
                                if (property.DefaultValue.Parts.Count > 0)
                                {
                                    updatedContent += SetPropertyBasedDataField(property, _instancePrefix);
                                }
                            }
                            invokeMethod = ".UpdateItem(false);";
                            break;

                        case "delete":
                            // Delete also loads the row through a keyed SELECT text, pre-fills
                            // controls from inputs, copies return values back in the Deleted
                            // handler, and invokes DeleteItem.
                            loadCode += "SetDatasourceSelectSQL(" + dataSourceName + ", \"SELECT * FROM [" + smartObject.SmartObjectName + "] " + BuildWhere(smartObject, smartObject.MethodInputProperties, _instancePrefix) + " \"); \n";
                            foreach (ASPNETProperty property in smartObject.MethodInputProperties)
                            {
                                if (property.DefaultValue.Parts.Count > 0)
                                {
                                    controlAssignments += controlTemplate
                                        .Replace("%saftypecontrol%", GetFormControlType(smartObject, property))
                                        .Replace("$safevalue$", GetPropertyBasedDataFieldValue(property, _instancePrefix))
                                        .Replace("$safecontrolname$", CleanValue(GetGridPropertyName(property.PropertyName, property.SmartObjType)) + "_" + GetFormControlType(smartObject, property))
                                        .Replace("$methodtype$", smartObject.MethodName)
                                        .Replace("$SOID$", smartObject.Id);
                                }
                            }
                            foreach (ASPNETProperty property in smartObject.MethodReturnProperties)
                            {
                                if (property.DefaultValue.Parts.Count > 0)
                                {
                                    deletedContent += SetPropertyBasedDataField(property, _instancePrefix);
                                }
                            }
                            invokeMethod = ".DeleteItem();";
                            break;

                        // Read needs no invoke call. Each input with a default value sets the
                        // matching select parameter's DefaultValue, looked up by the uncleaned
                        // property name, before binding, and return values are copied back in the
                        // Selected handler.
                        case "read":
                            foreach (ASPNETProperty property in smartObject.MethodInputProperties)
                            {
                                if (property.DefaultValue.Parts.Count > 0)
                                {
                                    loadCode += dataSourceName + ".SelectParameters[\"" + property.PropertyName + "\"].DefaultValue = " + GetPropertyBasedDataFieldValue(property, _instancePrefix) + "; \n";
                                }
                            }
                            foreach (ASPNETProperty property in smartObject.MethodReturnProperties)
                            {
                                if (property.DefaultValue.Parts.Count > 0)
                                {
                                    selectedContent += SetPropertyBasedDataField(property, _instancePrefix);
                                }
                            }
                            break;

                        // List only sets SelectCommand to a SELECT text from GetSelectStatement.
                        // Its handlers stay empty and no invoke call is added.
                        case "list":
                            listSelectCode += "\n" + dataSourceName + ".SelectCommand = \"" + GetSelectStatement(smartObject, _instancePrefix) + "\";";
                            break;
                    }

                    // Only create, update and delete set invokeMethod, so only those add a
                    // FormView call, one line per smart object.
                    if (invokeMethod != string.Empty)
                    {
                        invokeCode += formViewName + invokeMethod + "\n";
                    }

                    eventsCode += insertedEvent.Replace("$safeeventcontent$", insertedContent);
                    eventsCode += selectedEvent.Replace("$safeeventcontent$", selectedContent);
                    eventsCode += deletedEvent.Replace("$safeeventcontent$", deletedContent);
                    eventsCode += updatedEvent.Replace("$safeeventcontent$", updatedContent);
                }
            }

            // $safeload1$ receives the data source SQL setup first, then the list select commands,
            // then the control pre-fills, in that order.
            TemplateControl_cs = TemplateControl_cs.Replace("$safeeventinvoke$", invokeCode);
            TemplateControl_cs = TemplateControl_cs.Replace("$safeload1$", loadCode + listSelectCode + controlAssignments);
            TemplateControl_cs = TemplateControl_cs.Replace("$safeevents$", eventsCode);

            // Expanding a repeater removes its closing tag, deletes the sample text, and replaces
            // the opening tag with the generated rows, in that order. Replacing the opening tag
            // last keeps the generated rows, which are built from the same sample, out of reach of
            // the deletion. Example: "A<SaveDataFieldRepeater>X
            // $SafeFieldName$</SaveDataFieldRepeater>B" with fields F1 and F2 becomes "AX F1X
            // F2B". The empty-section check matters because string.Replace throws when the old
            // value is empty.
            string saveDataFields = GenerateFieldSection(ASPNETPageGenerationProperties, Layout, ASPNETRepeaterTypes.SaveDataField);
            if (Layout.SaveDataFieldRepeater != string.Empty)
            {
                TemplateControl_cs = TemplateControl_cs.Replace("</SaveDataFieldRepeater>", "");
                TemplateControl_cs = TemplateControl_cs.Replace(Layout.SaveDataFieldRepeater, "");
                TemplateControl_cs = TemplateControl_cs.Replace("<SaveDataFieldRepeater>", saveDataFields);
            }

            string saveXmlFields = GenerateFieldSection(ASPNETPageGenerationProperties, Layout, ASPNETRepeaterTypes.SaveXmlField);
            if (Layout.SaveXmlFieldRepeater != string.Empty)
            {
                TemplateControl_cs = TemplateControl_cs.Replace("</SaveXmlFieldRepeater>", "");
                TemplateControl_cs = TemplateControl_cs.Replace(Layout.SaveXmlFieldRepeater, "");
                TemplateControl_cs = TemplateControl_cs.Replace("<SaveXmlFieldRepeater>", saveXmlFields);
            }

            string loadDataFields = GenerateFieldSection(ASPNETPageGenerationProperties, Layout, ASPNETRepeaterTypes.LoadDataField);
            if (Layout.LoadDataFieldRepeater != string.Empty)
            {
                TemplateControl_cs = TemplateControl_cs.Replace("</LoadDataFieldRepeater>", "");
                TemplateControl_cs = TemplateControl_cs.Replace(Layout.LoadDataFieldRepeater, "");
                TemplateControl_cs = TemplateControl_cs.Replace("<LoadDataFieldRepeater>", loadDataFields);
            }

            string loadXmlFields = GenerateFieldSection(ASPNETPageGenerationProperties, Layout, ASPNETRepeaterTypes.LoadXmlField);
            if (Layout.LoadXmlFieldRepeater != string.Empty)
            {
                TemplateControl_cs = TemplateControl_cs.Replace("</LoadXmlFieldRepeater>", "");
                TemplateControl_cs = TemplateControl_cs.Replace(Layout.LoadXmlFieldRepeater, "");
                TemplateControl_cs = TemplateControl_cs.Replace("<LoadXmlFieldRepeater>", loadXmlFields);
            }

            // Replaces any $safeitemname$ that is still left, including ones brought in by the
            // generated code.
            TemplateControl_cs = TemplateControl_cs.Replace("$safeitemname$", ClearString2(((K2FieldPart)ASPNETPageGenerationProperties.PageName).DesignTimeValue));
            return TemplateControl_cs;
        }

        /// <summary>
        /// Returns the index of the first layout whose name matches after trimming and lowercasing,
        /// or -1 when none does. A null list, which the loaders return on missing or incomplete
        /// folders, throws NullReferenceException instead of returning -1.
        /// </summary>
        private static int GetLayout(string LayoutName, List<ASPNETLayout> _listLayouts)
        {
            for (int index = 0; index < _listLayouts.Count; index++)
            {
                if (_listLayouts[index].Name.ToLower().Trim().Equals(LayoutName.ToLower().Trim()))
                {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        /// Turns spaces into underscores: "Leave Request" becomes "Leave_Request".
        /// </summary>
        public static string ClearString(string inStr)
        {
            return inStr.Replace(" ", "_");
        }

        /// <summary>
        /// Also turns hyphens into underscores: "Leave Request-2" becomes "Leave_Request_2". Page
        /// names pass through this before being used as file and class names.
        /// </summary>
        public static string ClearString2(string inStr)
        {
            return ClearString(inStr).Replace("-", "_");
        }

        /// <summary>
        /// Returns a WHERE clause fragment meant to sit inside a C# string literal in the generated
        /// code. Each unique property closes the literal, adds its run-time value with single
        /// quotes doubled, and reopens the literal. For unique property ID bound to data field
        /// OrderId under prefix k2Process, the fragment is ` Where [ID] = '"+(
        /// k2Process.DataFields["OrderId"].Value.ToString()).Replace("'", "''")+"'`. With no unique
        /// property the result is an empty string, giving an unfiltered SELECT.
        /// </summary>
        private static string BuildWhere(ASPNETSmartObjectSource SOsource, ASPNETPropertyCollection props, string _instancePrefix)
        {
            try
            {
                string whereClause = " Where ";
                foreach (ASPNETProperty property in props)
                {
                    // " And " is added only once the clause holds a condition, so the first unique
                    // property gets none, and properties that are not unique never add one.
                    if (whereClause != " Where " && property.IsUnique)
                    {
                        whereClause += " And ";
                    }
                    if (property.IsUnique)
                    {
                        string value = GetPropertyBasedDataFieldValue(property, _instancePrefix);
                        whereClause += "[" + property.PropertyName + "] =    '\"+(" + value + ").Replace(\"'\", \"''\")+\"'   ";
                    }
                }
                if (whereClause == " Where ")
                {
                    return "";
                }
                return whereClause;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Joins a "value != string.Empty" test for each unique property with "&amp;&amp;" and then
        /// cuts the last two characters, which removes the trailing "&amp;&amp;". Two unique
        /// properties give "a != string.Empty &amp;&amp;b != string.Empty ". With no unique
        /// property the cut throws, and the result is an empty string.
        /// </summary>
        private static string BuildIfPropertyCheckStatement(ASPNETSmartObjectSource SOsource, ASPNETPropertyCollection props, string _instancePrefix)
        {
            try
            {
                string statement = "";
                foreach (ASPNETProperty property in props)
                {
                    if (property.IsUnique)
                    {
                        string value = GetPropertyBasedDataFieldValue(property, _instancePrefix);
                        statement += value + " != string.Empty &&";
                    }
                }
                statement = statement.Substring(0, statement.Length - 2);
                return statement;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Builds the markup for each smart object in order: a heading, a SqlDataSource, and then a
        /// FormView for create, update, delete or read, or a GridView for list. Any exception
        /// discards the markup of every smart object and returns an empty string.
        /// </summary>
        private static string GenerateSmartObjectPageCode(ASPNETSinglePageGenerationProperties PageGenerationProperties)
        {
            try
            {
                string pageCode = "";
                if (PageGenerationProperties.SmartObjects.Count > 0)
                {
                    foreach (ASPNETSmartObjectSource smartObject in PageGenerationProperties.SmartObjects)
                    {
                        string sourceKey = smartObject.SmartObjectName + "_" + smartObject.MethodName + "_" + smartObject.Id;
                        string provider = "SourceCode.Data.SmartObjectsClient";
                        string dataSourceName = "SqlFormDataSource_" + sourceKey;
                        // The connection string is wrapped in literal double quotes here because
                        // CreateDataSource writes it after "ConnectionString=" without quotes.
                        // Host srv1, port 5555 and smart object Customer give "\"
                        // Server=srv1;Port=5555;AutoAlias=False;SmartObjects=Customer\"".
                        string serverString = ((K2FieldPart)smartObject.SmartObjectServer).DesignTimeValue;
                        string connectionString = "\" Server=" + GetServerName(serverString) + ";Port=" + GetServerPort(serverString) + ";AutoAlias=False;SmartObjects=" + smartObject.SmartObjectName + "\"";
                        string deleteCommand = "";
                        string selectCommand = "";
                        string insertCommand = "";
                        string updateCommand = "";
                        // "SmartObject.Method" is used as the stored-procedure command for the one
                        // command slot that matches the method type. List leaves every command
                        // empty; its SELECT text is set at run time by the code
                        // GenerateCodeBehindCode writes.
                        string methodCommand = smartObject.SmartObjectName + "." + smartObject.MethodName;

                        switch (smartObject.MethodType)
                        {
                            case "create":
                                insertCommand = methodCommand;
                                break;
                            case "update":
                                updateCommand = methodCommand;
                                break;
                            case "delete":
                                deleteCommand = methodCommand;
                                break;
                            case "read":
                                selectCommand = methodCommand;
                                break;
                            case "list":
                                selectCommand = "";
                                break;
                        }

                        string dataSourceCode = CreateDataSource(smartObject, "", provider, dataSourceName, connectionString, deleteCommand, insertCommand, selectCommand, updateCommand);

                        string formViewCode = "";
                        // Each non-list method gets a FormView bound to the data source: create
                        // opens in Insert mode, update in Edit mode, and delete and read in
                        // ReadOnly mode. When the smart object's fields are read-only, the
                        // template uses Labels instead of TextBoxes.
                        if (smartObject.MethodType.Equals("create") || smartObject.MethodType.Equals("update") || smartObject.MethodType.Equals("delete") || smartObject.MethodType.Equals("read"))
                        {
                            string defaultMode = "";
                            switch (smartObject.MethodType)
                            {
                                case "create":
                                    defaultMode = "DefaultMode=\"Insert\"";
                                    break;
                                case "update":
                                    defaultMode = "DefaultMode=\"Edit\"";
                                    break;
                                case "delete":
                                case "read":
                                    defaultMode = "DefaultMode=\"ReadOnly\"";
                                    break;
                            }

                            formViewCode += "<asp:FormView ID=\"FormView_" + sourceKey + "\" runat=\"server\" DataKeyNames=\"" + GetUniqueNames(smartObject) + "\" DataSourceID=\"" + dataSourceName + "\" " + defaultMode + " width=\"100%\">\n";

                            string controlType = "TextBox";
                            if (smartObject.IsFieldsReadOnly)
                            {
                                controlType = "Label";
                            }

                            // Create and update use Bind, which reads and writes values, over the
                            // input properties. Delete uses Eval over the inputs for display only,
                            // and read uses Eval over the return properties, since those carry the
                            // loaded data.
                            switch (smartObject.MethodType)
                            {
                                case "create":
                                    formViewCode += AddTemplate(smartObject.MethodInputProperties, smartObject, controlType, "Bind", "InsertItemTemplate", false, true, false);
                                    break;
                                case "update":
                                    formViewCode += AddTemplate(smartObject.MethodInputProperties, smartObject, controlType, "Bind", "EditItemTemplate", true, false, false);
                                    break;
                                case "delete":
                                    formViewCode += AddTemplate(smartObject.MethodInputProperties, smartObject, controlType, "Eval", "ItemTemplate", false, false, true);
                                    break;
                                case "read":
                                    formViewCode += AddTemplate(smartObject.MethodReturnProperties, smartObject, controlType, "Eval", "ItemTemplate", false, false, false);
                                    break;
                            }
                            formViewCode += "</asp:FormView>\n";
                        }

                        string gridViewCode = "";
                        if (smartObject.MethodType.Equals("list"))
                        {
                            // The grid gets one BoundField per return property, with hyperlink
                            // suffixes trimmed by GetGridPropertyName. Duplicate column names are
                            // skipped. Names are not passed through CleanValue here, unlike the
                            // form view controls.
                            gridViewCode = "<asp:GridView ID=\"GridView_" + sourceKey + "\" runat=\"server\" AutoGenerateColumns=\"False\" DataKeyNames=\"" + GetUniqueNames(smartObject) + "\" DataSourceID=\"" + dataSourceName + "\" AllowPaging=\"True\" AllowSorting=\"True\" >\n";
                            gridViewCode += " <Columns>\n";
                            List<string> addedColumns = new List<string>();
                            foreach (ASPNETProperty property in smartObject.MethodReturnProperties)
                            {
                                string columnName = GetGridPropertyName(property.PropertyName, property.SmartObjType);
                                if (!addedColumns.Contains(columnName))
                                {
                                    gridViewCode += " <asp:BoundField DataField=\"" + columnName + "\" HeaderText=\"" + columnName + "\"    SortExpression=\"" + columnName + "\" />\n";
                                    addedColumns.Add(columnName);
                                }
                            }
                            gridViewCode += "</Columns>\n";
                            gridViewCode += "</asp:GridView>\n";
                        }

                        pageCode += "<h5>" + smartObject.SmartObjectName + " (" + smartObject.MethodName + ")</h5>\n";
                        pageCode += dataSourceCode;
                        pageCode += formViewCode;
                        pageCode += gridViewCode;
                    }
                }
                return pageCode;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Returns text that is placed inside a C# string literal in the generated code. A run-time
        /// value is spliced in with "+expr+"; a property with only a design-time value is written
        /// in literally. For list method List of smart object Orders and a text property Region
        /// bound to data field Region, the result is `SELECT * FROM [Orders.List] WHERE  [Region] =
        /// '"+(k2Process... .ToString()).Replace("'", "''")+"'`.
        /// </summary>
        private static string GetSelectStatement(ASPNETSmartObjectSource smartobject, string InstancePrefix)
        {
            string whereClause = " WHERE ";
            string selectStatement = "SELECT * FROM [" + smartobject.SmartObjectName + "." + smartobject.MethodName + "]";
            int index = -1;
            foreach (ASPNETProperty property in smartobject.MethodInputProperties)
            {
                string value = GetPropertyBasedDataFieldValue(property, InstancePrefix);
                // The default value is cast to a field part to read the design-time text that is
                // used when no run-time expression exists.
                string designTimeValue = ((K2FieldPart)property.DefaultValue).DesignTimeValue;
                index++;
                // AND is placed only between conditions. The first property never gets one, and a
                // property with neither a run-time nor a design-time value does not start one.
                if (index >= 1 && (value != string.Empty || designTimeValue != string.Empty) && whereClause != " WHERE ")
                {
                    whereClause += " AND ";
                }

                string delimiter = GetCorrectDelim(property.PropertyType.ToString());
                if (value != string.Empty)
                {
                    if (delimiter == "'")
                    {
                        // Quoted values double their single quotes at run time so the value stays
                        // inside the SQL string.
                        value = "(" + value + ").Replace(\"'\", \"''\")";
                    }
                    else
                    {
                        // Unquoted values are kept only when they form a plain number or boolean.
                        value = "System.Text.RegularExpressions.Regex.Match(" + value + ", @\"^[-+]?[0-9]+([.,][0-9]+)?\\z|^(?i:true|false)\\z\").Value";
                    }
                    whereClause += " [" + property.PropertyName + "] = " + delimiter + "\"+" + value + "+\"" + delimiter;
                }
                else if (designTimeValue != string.Empty)
                {
                    whereClause += " [" + property.PropertyName + "] = " + delimiter + designTimeValue + delimiter;
                }
            }
            // With no conditions the statement is just "SELECT * FROM [SmartObject.Method] " with
            // no WHERE.
            if (whereClause == " WHERE ")
            {
                whereClause = " ";
            }
            return selectStatement + whereClause;
        }

        /// <summary>
        /// Repeats the layout's repeater sample once per field and joins the copies. Data field
        /// sections replace $SafeFieldName$ with the raw name and $SafeControlName$ with the same
        /// control ID the markup uses; XML sections also replace $SafeXPath$. For data field
        /// "Customer Name" these become "Customer Name" and "DataField_Customer_Name". A repeater
        /// type not listed returns an empty string.
        /// </summary>
        private static string GenerateFieldSection(ASPNETSinglePageGenerationProperties PageGenerationProperties, ASPNETLayout layout, ASPNETRepeaterTypes type)
        {
            string section = "";
            string fieldCode;
            switch (type)
            {
                case ASPNETRepeaterTypes.SaveDataField:
                    foreach (K2Field field in PageGenerationProperties.DataFields)
                    {
                        fieldCode = layout.SaveDataFieldRepeater;
                        fieldCode = fieldCode.Replace("$SafeFieldName$", GetDataFieldName(field, false));
                        fieldCode = fieldCode.Replace("$SafeControlName$", "DataField_" + GetDataFieldName(field, true));
                        section += fieldCode;
                    }
                    break;
                case ASPNETRepeaterTypes.SaveXmlField:
                    foreach (K2Field field in PageGenerationProperties.XmlFields)
                    {
                        fieldCode = layout.SaveXmlFieldRepeater;
                        fieldCode = fieldCode.Replace("$SafeFieldName$", GetXmlFieldName(field, false));
                        fieldCode = fieldCode.Replace("$SafeControlName$", "XmlField_" + GetXmlFieldText(field).Replace(":", "").Replace(" ", ""));
                        fieldCode = fieldCode.Replace("$SafeXPath$", GetXPath(field));
                        section += fieldCode;
                    }
                    break;
                case ASPNETRepeaterTypes.LoadDataField:
                    foreach (K2Field field in PageGenerationProperties.DataFields)
                    {
                        fieldCode = layout.LoadDataFieldRepeater;
                        fieldCode = fieldCode.Replace("$SafeFieldName$", GetDataFieldName(field, false));
                        fieldCode = fieldCode.Replace("$SafeControlName$", "DataField_" + GetDataFieldName(field, true));
                        section += fieldCode;
                    }
                    break;
                case ASPNETRepeaterTypes.LoadXmlField:
                    foreach (K2Field field in PageGenerationProperties.XmlFields)
                    {
                        fieldCode = layout.LoadXmlFieldRepeater;
                        fieldCode = fieldCode.Replace("$SafeFieldName$", GetXmlFieldName(field, false));
                        fieldCode = fieldCode.Replace("$SafeControlName$", "XmlField_" + GetXmlFieldText(field).Replace(":", "").Replace(" ", ""));
                        fieldCode = fieldCode.Replace("$SafeXPath$", GetXPath(field));
                        section += fieldCode;
                    }
                    break;
            }
            return section;
        }

        /// <summary>
        /// Reads the name from the first field part. A first part that is not a data field part
        /// makes `as` return null; that, or an empty part list, throws inside the try and returns
        /// an empty string. With clean set, spaces become underscores.
        /// </summary>
        private static string GetDataFieldName(K2Field Field, bool clean)
        {
            try
            {
                string name = (Field.Parts[0] as DataFieldPart).DataFieldName;
                if (clean)
                {
                    name = name.Replace(" ", "_");
                }
                return name;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Same pattern as GetDataFieldName, but for the XML field name. A first part of any other
        /// kind, or no parts, gives an empty string.
        /// </summary>
        private static string GetXmlFieldName(K2Field Field, bool clean)
        {
            try
            {
                string name = (Field.Parts[0] as XmlFieldPart).XmlFieldName;
                if (clean)
                {
                    name = name.Replace(" ", "_");
                }
                return name;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the field name, ": ", and the last XPath segment. "Order" with "/Root/Total"
        /// gives "Order: Total"; an XPath ending in "/" gives "Order: ". Failures give an empty
        /// string.
        /// </summary>
        private static string GetXmlFieldText(K2Field Field)
        {
            try
            {
                XmlFieldPart xmlPart = Field.Parts[0] as XmlFieldPart;
                string[] segments = xmlPart.XPath.Split('/');
                return xmlPart.XmlFieldName + ": " + segments[segments.Length - 1];
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the XPath of the first part, or an empty string when that part is missing or is
        /// not an XML field part.
        /// </summary>
        private static string GetXPath(K2Field Field)
        {
            try
            {
                return (Field.Parts[0] as XmlFieldPart).XPath;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// For hyperlink properties, case-insensitively, drops the text from the last dot onwards:
        /// "Home.Page.Url" gives "Home.Page". Other types, and names without a dot, are returned
        /// unchanged. A null Type throws.
        /// </summary>
        public static string GetGridPropertyName(string Name, string Type)
        {
            string name = Name;
            if (Type.Equals("hyperlink", StringComparison.InvariantCultureIgnoreCase) && name.Contains("."))
            {
                name = name.Substring(0, name.LastIndexOf("."));
            }
            return name;
        }

        /// <summary>
        /// Lowercases and trims the root once, and passes that exact string as both root and
        /// starting folder. GetFiles and GetDirectories return paths that begin with the path
        /// passed to them, so the Replace calls in RecurseDirectory can strip this prefix.
        /// </summary>
        private static void DrillIntoDirectory(string directory)
        {
            directory = directory.ToLower().Trim();
            RecurseDirectory(directory, directory);
        }

        /// <summary>
        /// Depth-first: files in the current folder first, then each subfolder. For root "c:\pkg"
        /// and the file "c:\pkg\bin\a.dll", the relative directory is "\bin" and the name "\a.dll";
        /// both keep their leading separator and are lowercased. Files directly in the root get an
        /// empty relative directory.
        /// </summary>
        private static void RecurseDirectory(string parentDirectoy, string childDirectoy)
        {
            foreach (string filePath in Directory.GetFiles(childDirectoy))
            {
                string fileName = filePath.Replace(childDirectoy, "").ToLower().Trim();
                string relativeDirectory = childDirectoy.Replace(parentDirectoy, "").ToLower().Trim();
                GotFile(filePath, parentDirectoy, relativeDirectory, fileName);
            }
            foreach (string subDirectory in Directory.GetDirectories(childDirectoy))
            {
                RecurseDirectory(parentDirectoy, subDirectory);
            }
        }

        /// <summary>
        /// Base64-encodes the file and appends one File element with its relative path, name and
        /// content to the shared XML string. No root element is added and nothing is reset here, so
        /// the caller builds the surrounding document.
        /// </summary>
        private static void GotFile(string filePathAndName, string fileRootDirectory, string fileRelativeDirectoryToRoot, string fileName)
        {
            string base64 = SourceCode.Workflow.Common.Encoding.Base64.FileToBase64String(filePathAndName);
            XML += "<File>";
            XML += "<Path>";
            XML += fileRelativeDirectoryToRoot;
            XML += "</Path>";
            XML += "<Name>";
            XML += fileName;
            XML += "</Name>";
            XML += "<Base64>";
            XML += base64;
            XML += "</Base64>";
            XML += "</File>";
        }

        /// <summary>
        /// Gives read and write access to the shared buffer GotFile appends to. Assigning an empty
        /// string starts a new set of entries.
        /// </summary>
        public static string XML
        {
            get { return _xml; }
            set { _xml = value; }
        }

        /// <summary>
        /// Combines the project folder with the project's IntermediateOutputPath property. The
        /// project must implement both the deployment properties and the folder container
        /// interfaces; a failed cast, or a null project reaching the else branch, throws inside the
        /// try and returns an empty string.
        /// </summary>
        private static string GetDeploymentPath(SourceCode.Framework.IProject Project)
        {
            try
            {
                string deploymentPath = string.Empty;
                if (Project != null)
                {
                    string intermediateOutputPath = ((SourceCode.Framework.Deployment.IDeploymentProperties)Project).GetProperty("IntermediateOutputPath");
                    deploymentPath = Path.Combine(((SourceCode.Framework.IProjectFoldersContainer)Project).FolderPath, intermediateOutputPath);
                }
                else
                {
                    deploymentPath = Path.Combine(((SourceCode.Framework.IProjectFoldersContainer)Project).FolderPath, "obj\\" + ((SourceCode.Framework.IBuildProject)Project).Name);
                }
                return deploymentPath;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Copies {project folder}\{source}\ into {deployment path}\Deployment\{source}, first
        /// deleting any earlier copy. A failed delete is ignored, and copyDirectory then overwrites
        /// files. All failures are swallowed and the method reports nothing back.
        /// </summary>
        public static void CreateDeploymentPackageWebsite(SourceCode.Framework.IProject Project, string source)
        {
            try
            {
                string sourceFolder = ((SourceCode.Framework.IProjectFoldersContainer)Project).FolderPath + "\\" + source + "\\";
                string deploymentFolder = GetDeploymentPath(Project) + "\\Deployment\\" + source;
                try
                {
                    if (Directory.Exists(deploymentFolder))
                    {
                        Directory.Delete(deploymentFolder, true);
                    }
                }
                catch (Exception)
                {
                }
                Directory.CreateDirectory(deploymentFolder);
                copyDirectory(sourceFolder, deploymentFolder);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies Src into Dst recursively, creating folders as needed and overwriting files. Dst
        /// must not be empty, because its last character is read. The trailing separator added
        /// first is what lets Dst + name form child paths. A file that fails to copy is skipped
        /// silently, while errors reading Src reach the caller.
        /// </summary>
        public static void copyDirectory(string Src, string Dst)
        {
            if (Dst[Dst.Length - 1] != Path.DirectorySeparatorChar)
            {
                Dst += Path.DirectorySeparatorChar.ToString();
            }
            if (!Directory.Exists(Dst))
            {
                Directory.CreateDirectory(Dst);
            }
            foreach (string entry in Directory.GetFileSystemEntries(Src))
            {
                if (Directory.Exists(entry))
                {
                    copyDirectory(entry, Dst + Path.GetFileName(entry));
                }
                else
                {
                    try
                    {
                        File.Copy(entry, Dst + Path.GetFileName(entry), true);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Removes every colon, asterisk, question mark, angle bracket, pipe, slash, backslash,
        /// double quote, square bracket and curly brace: "a:b/c?" becomes "abc".
        /// </summary>
        public static string ReplaceIt(string _value)
        {
            _value = _value.Replace(":", "");
            _value = _value.Replace("*", "");
            _value = _value.Replace("?", "");
            _value = _value.Replace("<", "");
            _value = _value.Replace(">", "");
            _value = _value.Replace("|", "");
            _value = _value.Replace("/", "");
            _value = _value.Replace("\\", "");
            _value = _value.Replace("\"", "");
            _value = _value.Replace("]", "");
            _value = _value.Replace("[", "");
            _value = _value.Replace("{", "");
            _value = _value.Replace("}", "");
            return _value;
        }

        /// <summary>
        /// Creates website, publish and precompile folders, loads the workflow integration layouts
        /// for the page type and picks the named one, throwing when it is missing. Then it writes
        /// the control and class files (only when a page name is set), one project file per
        /// template and the layout's extra files. The control is written as {page name}.ascx and
        /// its class as {page name}.ascx.cs, using the ClearString2 form of the name.
        /// </summary>
        public static void GenerateWorkflowIntegration(string ProjectName, string webProjectFolder, ASPNETSinglePageGenerationProperties ASPNETSinglePageGenerationProperties, ASPNETPageTypes TypeOfPage)
        {
            string websiteFolder = webProjectFolder + "\\website";
            string publishFolder = webProjectFolder + "\\publish";
            string precompileFolder = webProjectFolder + "\\precompile";
            SourceCode.Workflow.Common.IO.Directories.CreateDirectory(websiteFolder, true);
            SourceCode.Workflow.Common.IO.Directories.CreateDirectory(publishFolder, true);
            SourceCode.Workflow.Common.IO.Directories.CreateDirectory(precompileFolder, true);

            // Loading with TypeOfPage makes the repeater sections come from the same code-behind
            // that BuildClassFile fills below.
            List<ASPNETLayout> layouts = GetWorkflowIntegrationASPNETLayouts(TypeOfPage);
            int layoutIndex = GetLayout(((K2FieldPart)ASPNETSinglePageGenerationProperties.Layout).DesignTimeValue, layouts);
            if (layoutIndex == -1)
            {
                throw new Exception("Invalid page generation layout.");
            }
            ASPNETLayout layout = layouts[layoutIndex];

            if (((K2FieldPart)ASPNETSinglePageGenerationProperties.PageName).DesignTimeValue != string.Empty)
            {
                string pageCode = "";
                string classCode = "";
                switch (TypeOfPage)
                {
                    case ASPNETPageTypes.AssociationPage:
                        pageCode = layout.AssociationPage;
                        classCode = layout.AssociationCodeBehind;
                        break;
                    case ASPNETPageTypes.InstantiationPage:
                        pageCode = layout.InstantiationPage;
                        classCode = layout.InstantiationCodeBehind;
                        break;
                    case ASPNETPageTypes.TaskPage:
                        pageCode = layout.TaskPage;
                        classCode = layout.TaskCodeBehind;
                        break;
                }
                pageCode = BuildControlFile(ASPNETSinglePageGenerationProperties, layout, pageCode, TypeOfPage);
                classCode = BuildClassFile(classCode, ASPNETSinglePageGenerationProperties, layout, TypeOfPage);
                string pageName = ClearString2(((K2FieldPart)ASPNETSinglePageGenerationProperties.PageName).DesignTimeValue);
                SourceCode.Workflow.Common.IO.Files.WriteStringToFile(pageCode, websiteFolder + "\\" + pageName + ".ascx");
                SourceCode.Workflow.Common.IO.Files.WriteStringToFile(classCode, websiteFolder + "\\" + pageName + ".ascx.cs");
            }

            // Every file directly in the 1033 folder is treated as a project template, whatever
            // the UI culture. The output name is the text before the first dot, plus ".wdproj":
            // "WebDeployment_2008.wdproj" keeps its name and "a.b.c" becomes "a.wdproj".
            foreach (string projectTemplate in Directory.GetFiles(Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder, "Layouts\\workflowintegration\\CSharp\\1033")))
            {
                string projectName = Path.GetFileName(projectTemplate);
                if (projectName.Contains("."))
                {
                    projectName = projectName.Split('.')[0];
                }
                string projectFile = File.ReadAllText(projectTemplate);
                projectFile = BuildProjectFile(projectFile, "", websiteFolder, publishFolder, precompileFolder, ProjectName);
                SourceCode.Workflow.Common.IO.Files.WriteStringToFile(projectFile, Path.Combine(precompileFolder, projectName + ".wdproj"));
            }

            foreach (string moreFile in layout.MoreFiles)
            {
                try
                {
                    // File.Copy runs without overwrite, so an extra file whose name already exists
                    // in the website folder throws, the error is swallowed, and the existing file
                    // stays.
                    File.Copy(moreFile, Path.Combine(websiteFolder, Path.GetFileName(moreFile)));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Generates a standalone page from a client-event layout. A page name without ".aspx"
        /// (checked case-insensitively) is trimmed, has spaces turned into underscores and gets
        /// ".aspx" appended: "Order Form" becomes "Order_Form.aspx". A name that already contains
        /// ".aspx" is used unchanged.
        /// </summary>
        public static void GenerateStandard(string ProjectName, string InternetUrl, string webProjectFolder, ASPNETSinglePageGenerationProperties ASPNETPageGenerationProperties)
        {
            string pageFileName = ((K2FieldPart)ASPNETPageGenerationProperties.PageName).DesignTimeValue;
            if (!pageFileName.ToLower().Contains(".aspx"))
            {
                pageFileName = pageFileName.Trim().Replace(" ", "_") + ".aspx";
            }

            string websiteFolder = Path.Combine(webProjectFolder, "website");
            string publishFolder = Path.Combine(webProjectFolder, "publish");
            string precompileFolder = Path.Combine(webProjectFolder, "precompile");
            SourceCode.Workflow.Common.IO.Directories.CreateDirectory(websiteFolder, true);
            SourceCode.Workflow.Common.IO.Directories.CreateDirectory(publishFolder, true);
            SourceCode.Workflow.Common.IO.Directories.CreateDirectory(precompileFolder, true);

            List<ASPNETLayout> layouts = GetStandardASPNETLayouts();
            int layoutIndex = GetLayout(((K2FieldPart)ASPNETPageGenerationProperties.Layout).DesignTimeValue, layouts);
            if (layoutIndex == -1)
            {
                throw new Exception("Invalid page generation layout.");
            }
            ASPNETLayout layout = layouts[layoutIndex];

            // The page goes straight through GeneratePageCode, so, unlike BuildControlFile, any
            // $safeitemcode$ left in a standard layout stays in the output. The code-behind reads
            // workflow fields through "k2Worklist.ProcessInstance".
            string pageCode = GeneratePageCode(ASPNETPageGenerationProperties, layout.AssociationPage);
            string classCode = GenerateCodeBehindCode(ASPNETPageGenerationProperties, layout, layout.AssociationCodeBehind, "k2Worklist.ProcessInstance");
            SourceCode.Workflow.Common.IO.Files.WriteStringToFile(pageCode, Path.Combine(websiteFolder, pageFileName));
            // The code-behind is named after the page file with ".cs" appended, so the two match.
            SourceCode.Workflow.Common.IO.Files.WriteStringToFile(classCode, Path.Combine(websiteFolder, pageFileName + ".cs"));

            // As in GenerateWorkflowIntegration, each file in the fixed 1033 client-event folder
            // becomes one .wdproj in the precompile folder, named by the text before its first
            // dot.
            foreach (string projectTemplate in Directory.GetFiles(Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder, "Layouts\\ClientEvent\\CSharp\\1033")))
            {
                string projectName = Path.GetFileName(projectTemplate);
                if (projectName.Contains("."))
                {
                    projectName = projectName.Split('.')[0];
                }
                string projectFile = File.ReadAllText(projectTemplate);
                projectFile = BuildProjectFile(projectFile, InternetUrl, websiteFolder, publishFolder, precompileFolder, ProjectName);
                SourceCode.Workflow.Common.IO.Files.WriteStringToFile(projectFile, Path.Combine(precompileFolder, projectName + ".wdproj"));
            }

            foreach (string moreFile in layout.MoreFiles)
            {
                try
                {
                    // Same copy behaviour as for workflow integration: an existing target is left
                    // in place and the error is ignored.
                    File.Copy(moreFile, Path.Combine(websiteFolder, Path.GetFileName(moreFile)));
                }
                catch
                {
                }
            }
        }
    }
}
