/*
 * Builds a workflow process definition from two XML documents: the input data, whose named
 * Property values drive configuration, and the process description under Process/WebWorkflowView.
 * ProcessSetup adds the views and owners and creates property wizard definitions by reflection.
 * Depending on which definitions appear, it configures either list integration or a form template
 * and keeps them in the shared fields procDefWFI, procDefIP and FTI. CreateActivies and
 * ProcessCloseUp read those same fields afterwards, so their behaviour depends on what
 * ProcessSetup stored. The smaller helpers copy parts of the process XML into hidden data fields
 * or XML fields on the process or activity.
 */
using System;
using System.Linq;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using System.Net;
using SourceCode.Configuration;
using System.Xml;
using SourceCode.Workflow.Design; 
using SourceCode.Workflow.Design.Associations;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process;
using SourceCode.WebDesigner.Utils;
using System.Reflection;
using SourceCode.Workflow.Common.Authentication;
using SourceCode.Workflow.Common.InfoPath;
using SourceCode.Workflow.Design.InfoPath;

namespace SourceCode.WebDesigner.Authoring.SharePoint
{
	#region GenerateProcess 
	public partial class GenerateProcess
	{
		#region ProcessSetup

		/// <summary>
		/// Core Sub: Sets up the process views, owners, wizard definitions and property wizard definitions,
		/// then configures the workflow integration or form template settings and the item references.
		/// </summary>
		private void ProcessSetup(ref DefaultProcess newProcess, XmlDocument InputData, XmlDocument xmlProcess, string ProcessName, string ProjectName, string UserName)
        {
            SetupEnvironmentFields();
			// Setup each component of a workflow.
			var nProcessView = new ProcessView { Name = "ProcessView" };
			newProcess.Views.Add(nProcessView);
            // CreateActivies later fetches these views by the names "ProcessView" and "WebView".
            // Only the process view is named here, so the web view lookup depends on the default
            // name that WebView carries.
            WebView nWebView = new WebView();
            newProcess.Views.Add(nWebView);
            newProcess.CurrentView = nWebView;

			newProcess.BusinessOwner = "";
            newProcess.Description = GetXmlValue(xmlProcess, "Process/WebWorkflowView/Description");
			newProcess.MetaData = "";
			newProcess.Priority = 1;
			newProcess.TechnicalOwner = UserName;
			// The property wizard definitions created below are attached to this wizard
			// definition, and so is the associations definition.
			newProcess.WizardDefinition = new DefaultWizardDefinition(ConfigurationManager.Wizards["Default Process Wizard"]);

            
            XmlDocument xmlProcDef = new XmlDocument();
            // The ProcessDefinition property holds an XML string, not a node tree, so it is parsed
            // into its own document. If that property is absent, SelectSingleNode returns null and
            // reading InnerText throws a NullReferenceException.
            xmlProcDef.LoadXml(InputData.SelectSingleNode("/InputData/Property[Name='ProcessDefinition']/Value").InnerText);
			foreach (XmlNode nProcDef in xmlProcDef.SelectNodes("ProcessDefs/ProcessDef"))
            {
                object oProcDef = null;
                // The configured property wizard found under the Name node becomes the single
                // constructor argument for the type loaded from the Assembly and Object nodes.
                var pwe = ConfigurationManager.PropertyWizards[nProcDef.SelectSingleNode("Name").InnerText];
                oProcDef = SourceCode.WebDesigner.Utils.ReflectionUtils.GetAssemblyTypeInstance(nProcDef.SelectSingleNode("Assembly").InnerText, nProcDef.SelectSingleNode("Object").InnerText, new object[] { pwe });

                // The kind of definition is recognised by comparing ToString() with a full type
                // name. A match keeps the instance in procDefWFI, which later switches on the
                // integration block and the finish rule choice in ProcessCloseUp.
                if (oProcDef.ToString() == "SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process.WFIntegrationPropertyWizardDefinition")
                {
                    procDefWFI = (WFIntegrationPropertyWizardDefinition)oProcDef;
                }
                // A match here fills procDefIP, which selects the form template branch below and
                // the form template handling in CreateActivies and ProcessCloseUp.
                if (oProcDef.ToString() == "SourceCode.Workflow.Design.InfoPath.InfoPathProcessPropertyWizardDefinition")
                {
                    procDefIP = (InfoPathProcessPropertyWizardDefinition)oProcDef;
                }

                // Guards against adding a second definition with the same ToString() value. The
                // loop does not stop at a match, so every existing definition is scanned. The new
                // instance still gets its properties set below even when it is not added.
                bool bFound = false;
                foreach (PropertyWizardDefinition pcprop in newProcess.WizardDefinition.PropertyWizardDefinitions)
                {
                    if (pcprop.ToString() == oProcDef.ToString())
                    {
                        bFound = true;
                    }
                }
                if (bFound == false)
                {
                    newProcess.WizardDefinition.PropertyWizardDefinitions.Add((PropertyWizardDefinition)oProcDef);
                }
                foreach (XmlNode nProcDefProp in nProcDef.SelectNodes("ProcessDefProperties/Property"))
                {
                    // Each Property node names a public property on the definition. GetProperty
                    // returns null for an unknown name, and reading PropertyType on the next line
                    // would then throw.
                    PropertyInfo piProcDef = oProcDef.GetType().GetProperty(nProcDefProp.SelectSingleNode("Name").InnerText);
                    Type piType = piProcDef.PropertyType;

                    object newValue = null;
                    // The value is resolved by _dynamicEvents from the property node, the process
                    // XML and the target property type. No activity is involved because these are
                    // process-level settings.
                    newValue = _dynamicEvents.SetPropertyValue(oProcDef, nProcDefProp, xmlProcess, newProcess, (Activity)null, piType, piProcDef, (object)null, _CurrentEnvironment);
                    // There are three cases. With no Method node, the property is assigned
                    // directly. With a Method node and Type "Collection", the named method is
                    // called on the object returned by the property getter; for example, a method
                    // "Add" adds newValue to that list. In every other case the method is called
                    // on the definition itself.
                    if (nProcDefProp.SelectSingleNode("Method") != null)
                    {
                        // The method is looked up on the property's type by a single parameter of
                        // newValue's runtime type, so a null newValue throws here.
                        Type[] types = new Type[1] { newValue.GetType() };
                        MethodInfo methodInfo = piType.GetMethod(nProcDefProp.SelectSingleNode("Method").InnerText, types);
                        if (nProcDefProp.SelectSingleNode("Type") != null)
                        {
                            if (nProcDefProp.SelectSingleNode("Type").InnerText == "Collection")
                            {
                                object oListObject = piProcDef.GetGetMethod().Invoke(oProcDef, null);
                                methodInfo.Invoke(oListObject, new object[] { newValue });
                            }
                            else
                            {
                                methodInfo.Invoke(oProcDef, new object[] { newValue });
                            }
                        }
                        else
                        {
                            methodInfo.Invoke(oProcDef, new object[] { newValue });
                        }
                    }
                    else
                    {
                        piProcDef.SetValue(oProcDef, newValue, null);
                    }
                }
            }

            // This adds in the Associations wizard by default 
            bool AssocExist = false;
            // An associations definition that is already present is configured in place. Otherwise
            // the shared _associationsPropertyDefinition is configured and appended, so the
            // process ends up with one either way.
            foreach (PropertyWizardDefinition pw in newProcess.WizardDefinition.PropertyWizardDefinitions)
            {
                if (pw is AssociationsPropertyDefinition)
                {
                    ((AssociationsPropertyDefinition)pw).UseSmartObjectServicesDesignerMapping = false;
                    // Boolean.Parse accepts "true" or "false" in any letter case and throws a
                    // FormatException on other text. A missing property means no reporting
                    // SmartObjects.
                    if (InputData.SelectSingleNode("/InputData/Property[Name='ReportingSmartObjects']/Value") != null)
                    {
                        ((AssociationsPropertyDefinition)pw).CreateReportingSmartObjects = Boolean.Parse(InputData.SelectSingleNode("/InputData/Property[Name='ReportingSmartObjects']/Value").InnerText);
                    }
                    else
                    {
                        ((AssociationsPropertyDefinition)pw).CreateReportingSmartObjects = false;
                    }
                    AssocExist = true;
                }
            }

            // This is the fallback when no associations definition was found. It applies the same
            // two settings as the loop above before adding the shared instance.
            if (!AssocExist)
            {
                _associationsPropertyDefinition.UseSmartObjectServicesDesignerMapping = false;
                if (InputData.SelectSingleNode("/InputData/Property[Name='ReportingSmartObjects']/Value") != null)
                {
                    _associationsPropertyDefinition.CreateReportingSmartObjects = Boolean.Parse(InputData.SelectSingleNode("/InputData/Property[Name='ReportingSmartObjects']/Value").InnerText);
                }
                else
                {
                    _associationsPropertyDefinition.CreateReportingSmartObjects = false;
                }
                newProcess.WizardDefinition.PropertyWizardDefinitions.Add(_associationsPropertyDefinition);
            }

			// Assgin K2 Folio Data after all fields are added
            if (procDefWFI != null)
			{
                // The association name joins project and process with a backslash, for example
                // "Proj\Proc". It is set before BuildMetaDataXML is called.
                procDefWFI.AssociationName = new K2Field(new ValueTypePart(ProjectName + "\\" + ProcessName));
				procDefWFI.BuildMetaDataXML();
                procDefWFI.ExecutableItemType = SourceCode.Framework.ExecutableItemType.Worklist;
                string folio;
                folio = "";
                // The folio is built as one string, with a '|' between pieces. For a Text child
                // "Order " followed by an ExpressionField for field Title, the result is "Order
                // |[XmlField:SharePoint_Item:/MetaData/Items/Item/Title]".
                XmlNode xFolio = xmlProcess.SelectSingleNode("Process/WebWorkflowView/Settings/Folio");
                if (xFolio != null && xFolio.InnerXml != "")
                {
                    XmlNode xmlFolioExpression = xFolio.SelectSingleNode("Expression");
                    if (xmlFolioExpression != null)
                    {
                        foreach (XmlNode xmlFolioNode in xmlFolioExpression.ChildNodes)
                        {
                            if (xmlFolioNode.Name == "ExpressionField")
                            {
                                string strXMLFieldName = xmlFolioNode.SelectSingleNode("Template").InnerText;
                                // The template is split on '~'. Segment 1 picks the source,
                                // segment 2 is the field name and segment 4 holds an XPath
                                // followed by '|'. A template with fewer than three segments
                                // throws here, and the DocumentContext case needs at least five.
                                string strFieldName = strXMLFieldName.Split('~')[2];

                                //Check to see if this is a Document Context XML Field
                                if (strXMLFieldName.Split('~')[1] == "DocumentContext")
                                {
                                    // Only the part before the first '|' is used as the XPath into
                                    // the process field.
                                    string strXPath = strXMLFieldName.Split('~')[4];
                                    if (folio != "")
                                    {
                                        folio = folio + "|[XmlField:WFIProcessField:/" + strXPath.Split('|')[0] + "]";
                                    }
                                    else
                                    {
                                        folio = folio + "[XmlField:WFIProcessField:/" + strXPath.Split('|')[0] + "]";
                                    }
                                }
                                else
                                {
                                    if (folio != "")
                                    {
                                        folio = folio + @"|[XmlField:SharePoint_Item:/MetaData/Items/Item/" + strFieldName + "]";
                                    }
                                    else
                                    {
                                        folio = folio + @"[XmlField:SharePoint_Item:/MetaData/Items/Item/" + strFieldName + "]";
                                    }
                                }
                            }

                            if (xmlFolioNode.Name == "Text")
                            {
                                if (folio != "")
                                {
                                    folio = folio + "|" + xmlFolioNode.InnerText;
                                }
                                else
                                {
                                    folio += xmlFolioNode.InnerText;
                                }
                            }
                        }
                        // The whole folio string becomes one value part, and it replaces whatever
                        // parts the folio already had. When Settings/Folio or its Expression is
                        // missing, the existing folio is left unchanged.
                        ValueTypePart xmFPart = new ValueTypePart();
                        xmFPart.Value = folio;
                        procDefWFI.Folio.Parts.Clear();
                        procDefWFI.Folio.Parts.Add(xmFPart);
                    }
                }
                // Execute receives credentials for the design-time site URL. The three helpers
                // that follow add the start fields, the process data XML field and the runtime
                // start fields, and they run only in this integration branch.
                ADCredentials cSharePointCredentails = new ADCredentials();
                procDefWFI.Execute(newProcess, cSharePointCredentails.GetCredentials(procDefWFI.SiteURL.DesignTimeValue));
				AddSharePointFields(ref xmlProcess, ref newProcess);
                AddRuntimeDataFields(ref xmlProcess, ref newProcess);
                AddRuntimeFields(ref xmlProcess, ref newProcess);
			}

            if (procDefIP != null)
            {
                // A new form template item is created on each setup and kept in FTI, so that
                // CreateActivies can add activity XML fields and ProcessCloseUp can
                // workflow-enable it.
                FTI = new FormTemplateItem();
                CredentialCache objCredCache = new CredentialCache();
                ADCredentials objADCreds = new ADCredentials();
                objCredCache = objADCreds.GetCredentials(InputData.SelectSingleNode("/InputData/Property[Name='SPSiteURL']/Value").InnerText);
                FTI.Credentials = objCredCache;

                string strFormTemplate = "";
                // If a FormTemplatePath is given, the template is read from that UNC or HTTP path.
                // Otherwise it comes from the form library titled by FormLibraryTitle on the
                // SPSiteURL site.
                if (xmlProcess.SelectSingleNode("Process/WebWorkflowView/Settings/FormTemplatePath") != null)
                {
                    strFormTemplate = xmlProcess.SelectSingleNode("Process/WebWorkflowView/Settings/FormTemplatePath").InnerText;
                    FTI.Location = FormTemplateLocations.UncOrHttp;
                    FTI.Path = new K2Field(new ValueTypePart(strFormTemplate));
                }
                else
                {
                    FTI.Location = FormTemplateLocations.SharePoint;
                    FTI.SPSiteUrl = new K2Field(new ValueTypePart(InputData.SelectSingleNode("/InputData/Property[Name='SPSiteURL']/Value").InnerText));
                    FTI.FormLibraryTitle = new K2Field(new ValueTypePart(InputData.SelectSingleNode("/InputData/Property[Name='FormLibraryTitle']/Value").InnerText));
                }
                FTI.ContentTypeName = new K2Field(new ValueTypePart(InputData.SelectSingleNode("/InputData/Property[Name='FormContentTypeName']/Value").InnerText));
                // InitializeXsn runs after the location and content type are set.
                FTI.InitializeXsn(true);
                
                // DeployBrowserEnable is set to true in both branches. Only OpenAsWebPage follows
                // the parsed input value, and any text other than true or false throws a
                // FormatException.
                if (!Boolean.Parse(InputData.SelectSingleNode("/InputData/Property[Name='OpenAsWebPage']/Value").InnerText))
                {
                    FTI.DeployBrowserEnable = true;
                    FTI.OpenAsWebPage = false;
                }
                else
                {
                    FTI.DeployBrowserEnable = true;
                    FTI.OpenAsWebPage = true;
                }
                
                procDefIP.FormTemplates.Add(FTI);

                FTI.K2Server = new K2Field(new ValueTypePart(InputData.SelectSingleNode("/InputData/Property[Name='RuntimeServer']/Value").InnerText));
                FTI.AddAsContentType = false;

                // The template's own default view is kept unless Settings/View supplies a value
                // attribute. The chosen view is also used as the process start view.
                string strDefaultView = FTI.DefaultView;
                if (xmlProcess.SelectSingleNode("Process/WebWorkflowView/Settings/View") != null)
                {
                    strDefaultView = xmlProcess.SelectSingleNode("Process/WebWorkflowView/Settings/View").Attributes["value"].Value;
                }
                FTI.DefaultView = strDefaultView;
                procDefIP.StartView = strDefaultView;

                procDefIP.StartFormTemplate = FTI;
                // Deployment always targets the SharePoint site and form library from the input
                // data, even when the template was read from a UNC or HTTP path.
                FTI.DeploymentLocation = FormTemplateLocations.SharePoint;
                FTI.DeploymentSPSiteUrl = new K2Field(new ValueTypePart(InputData.SelectSingleNode("/InputData/Property[Name='SPSiteURL']/Value").InnerText));
                FTI.DeploymentFormLibraryTitle = new K2Field(new ValueTypePart(InputData.SelectSingleNode("/InputData/Property[Name='FormLibraryTitle']/Value").InnerText));
                // AddXmlField creates the process-level XML field. Its name is copied into
                // XmlFieldName and _dynamicEvents so that later property resolution can refer to
                // it.
                FTI.AddXmlField(newProcess, true);
                XmlFieldName = FTI.XmlFieldName;
                _dynamicEvents.XmlFieldName = FTI.XmlFieldName;

                //Add the XML Field to the XmlDoc for Mapping
                XmlNode xNode = xmlProcess.SelectSingleNode("Process/WebWorkflowView");
                // The field name is also written into the process XML as an InfoPathXmlField
                // element so that later mapping can find it. If WebWorkflowView is missing, xNode
                // is null and AppendChild throws.
                XmlNode xTempNode = xmlProcess.CreateElement("InfoPathXmlField");
                xTempNode.InnerText = XmlFieldName;
                xNode.AppendChild(xTempNode);

                //Build the Folio
                XmlNode xFolio = xmlProcess.SelectSingleNode("Process/WebWorkflowView/Settings/Folio");
                // Unlike the integration branch, this folio is a list of parts, and its existing
                // parts are cleared only when a non-empty Folio is present.
                if (xFolio != null && xFolio.InnerXml != "")
                {
                    procDefIP.FolioField.Parts.Clear();
                    XmlNode xmlFolioExpression = xFolio.SelectSingleNode("Expression");

                    if (xmlFolioExpression != null)
                    {
                        foreach (XmlNode xmlFolioNode in xmlFolioExpression.ChildNodes)
                        {
                            if (xmlFolioNode.Name == "ExpressionField")
                            {
                                // Segment 4 of the '~' template holds the XPath and the value
                                // type, separated by '|'. For example, "/my:root/my:Name|String"
                                // gives the XPath "/my:root/my:Name" and the type "String", and
                                // both feed an XmlFieldPart on the form's process XML field.
                                string strXMLFieldName = xmlFolioNode.SelectSingleNode("Template").InnerText.Split('~')[4];
                                string strXPath = strXMLFieldName.Split('|')[0];
                                string strValueType = strXMLFieldName.Split('|')[1];
                                XmlFieldPart xmFPart = new XmlFieldPart("Process", FTI.XmlFieldName, strValueType, strXPath);
                                procDefIP.FolioField.Parts.Add(xmFPart);
                            }

                            if (xmlFolioNode.Name == "Text")
                            {
                                // Literal text in the expression becomes a plain value part, so it
                                // keeps its position between field parts.
                                ValueTypePart vtpTechnicalOwnerPart = new ValueTypePart();
                                vtpTechnicalOwnerPart.Value = xmlFolioNode.InnerText;
                                procDefIP.FolioField.Parts.Add(vtpTechnicalOwnerPart);
                            }
                        }
                    }
                }
            }

            // Item references are stored in an XML field whose schema allows any number of
            // itemReference elements with type and name attributes. The field is created once, and
            // a later run only replaces its value, so no duplicate field is added.
            if (xmlProcess.SelectSingleNode("Process/itemReferences") != null)
            {
                if (!newProcess.XmlFields.Contains("ItemReferences"))
                {
                    string strSchema;
                    strSchema = "<xs:schema attributeFormDefault=\"unqualified\" elementFormDefault=\"qualified\" xmlns:xs=\"http://www.w3.org/2001/XMLSchema\">";
                    strSchema += "<xs:element name=\"itemReferences\">";
                    strSchema += "<xs:complexType>";
                    strSchema += "<xs:sequence>";
                    strSchema += "<xs:element name=\"itemReference\" maxOccurs=\"unbounded\">";
                    strSchema += "<xs:complexType>";
                    strSchema += "<xs:attribute name=\"type\" type=\"xs:string\" />";
                    strSchema += "<xs:attribute name=\"name\" type=\"xs:string\" />";
                    strSchema += "</xs:complexType>";
                    strSchema += "</xs:element>";
                    strSchema += "</xs:sequence>";
                    strSchema += "</xs:complexType>";
                    strSchema += "</xs:element>";
                    strSchema += "</xs:schema>";

                    XmlField xf = new XmlField("ItemReferences", strSchema);
                    xf.Hidden = false;
                    xf.Value = xmlProcess.SelectSingleNode("Process/itemReferences").OuterXml;
                    newProcess.XmlFields.Add(xf);
                }
                else
                {
                    newProcess.XmlFields["ItemReferences"].Value = xmlProcess.SelectSingleNode("Process/itemReferences").OuterXml;
                }
            }

            // The wizard is marked finished only after every definition and field above has been
            // configured.
            newProcess.WizardDefinition.Status = WizardStatus.VersionFinished;
        }

        #region AddRuntimeFields
        /// <summary>
        /// Stores the Settings/RuntimeFields element as outer XML in the hidden XML data field
        /// WDRuntimeStartFields. The value is an empty string when that element is absent, and an
        /// existing field is updated instead of being added again.
        /// </summary>
        private void AddRuntimeFields(ref XmlDocument xmlProcess, ref DefaultProcess newProcess)
        {
            string strRuntimeFields = string.Empty;
            if (xmlProcess.SelectSingleNode("Process/WebWorkflowView/Settings/RuntimeFields") != null)
            {
                strRuntimeFields = xmlProcess.SelectSingleNode("Process/WebWorkflowView/Settings/RuntimeFields").OuterXml.ToString();
            }
            if (!newProcess.DataFields.Contains("WDRuntimeStartFields"))
            {
                DataField df = new DataField();
                df.Name = "WDRuntimeStartFields";
                df.Type = DataTypes.Xml;
                df.Hidden = true;
                df.Value = strRuntimeFields;
                newProcess.DataFields.Add(df);
            }
            else
            {
                newProcess.DataFields["WDRuntimeStartFields"].Value = strRuntimeFields;
            }
        }
        #endregion

        #region AddSharePointFields
        /// <summary>
        /// Adds the SharePoint process level start fields data field.
        /// </summary>
        /// <param name="xmlProcess">The xml process.</param>
        /// <param name="newProcess">The new process.</param>
		private void AddSharePointFields(ref XmlDocument xmlProcess, ref DefaultProcess newProcess)
        {
            // process level start fields
            DataField df = new DataField();
            // Holds the Settings/Fields element as outer XML, or an empty string when that element
            // is absent.
            df.Name = "WDSharePointStartFields";
            df.Type = DataTypes.Xml;
            df.Hidden = true;
            df.Value = string.Empty;
            if (xmlProcess.SelectSingleNode("Process/WebWorkflowView/Settings/Fields") != null)
            {
                df.Value = xmlProcess.SelectSingleNode("Process/WebWorkflowView/Settings/Fields").OuterXml.ToString();
            }
            // Unlike AddRuntimeFields, this method makes no existence check before adding the
            // field.
            newProcess.DataFields.Add(df);
        }
        #endregion

        #region AddRuntimeDataFields
        /// <summary>
        /// Adds the runtime XML fields.
        /// </summary>
        /// <param name="newProcess">The new process.</param>
		private void AddRuntimeDataFields(ref XmlDocument xmlProcess, ref DefaultProcess newProcess)
        {
            if (xmlProcess.SelectSingleNode("Process/WebWorkflowView/Settings/DataFields") != null)
            {
                // The field is added only when Settings/DataFields exists. Nothing is created
                // otherwise.
                XmlField XmlItem = new XmlField("WI_ProcessFields", Resources.DataFieldsSchema);
                XmlItem.Hidden = true;
                // The DataFields element is wrapped in a Fields root, so the value reads like
                // "<Fields><DataFields>…</DataFields></Fields>".
                XmlItem.Value = "<Fields>" + xmlProcess.SelectSingleNode("Process/WebWorkflowView/Settings/DataFields").OuterXml.ToString() + "</Fields>";
                newProcess.XmlFields.Add(XmlItem);
            }
        }
        #endregion

        #region AddRuntimeActivityDataFields
        /// <summary>
        /// Adds the runtime XML fields.
        /// </summary>
        /// <param name="newActivity">The new activity.</param>
        private void AddRuntimeActivityDataFields(ref XmlNode activity, ref Activity newActivity)
        {
            if (activity.SelectSingleNode("What/DataFields") != null)
            {
                // The field name is built from the activity name. An activity named "Approve"
                // gives "WI_TaskFields_Approve_SharePointEvent".
                string strXMLFieldName = "WI_TaskFields_" + newActivity.Name + "_SharePointEvent";
                XmlField XmlItem = new XmlField(strXMLFieldName, Resources.DataFieldsSchema);
                XmlItem.Hidden = true;
                XmlItem.Value = "<Fields>" + activity.SelectSingleNode("What/DataFields").OuterXml.ToString() + "</Fields>";
                // The field is added to the owning process's XmlFields, not to the activity, so
                // each activity name must be unique to keep the field names distinct.
                newActivity.Process.XmlFields.Add(XmlItem);
            }
        }
        #endregion

        #region ProcessCloseUp

        /// <summary>
        /// Core Sub: workflow-enables the form template, or sets the workflow integration finish rule.
        /// </summary>
		private void ProcessCloseUp(ref DefaultProcess newProcess)
        {
            // The form template branch takes priority. Whenever procDefIP is null, the integration
            // finish rule is set, whether or not procDefWFI was created.
            if (procDefIP != null)
            {
                if (FTI != null)
                {
                    // FTI is checked separately because procDefIP and FTI are separate fields that
                    // are set at different points.
                    FTI.WorkflowEnableFormTemplate();
                }
            }
            else
            {
                newProcess.FinishRule = new ProcessWorkflowIntegrationProcessFinishRule();
            }
        }
        #endregion

        #region CreateActivies

        /// <summary>
        /// Core Sub: Loops thru each activity in the XML.
        /// </summary>
        private void CreateActivies(XmlDocument xmlInputData, XmlDocument xmlProcess, ref DefaultProcess newProcess, string UserName)
        {
            string sPath;
            XmlNode ndActivities;
            sPath = "Process/Activities";
            ndActivities = xmlProcess.SelectSingleNode(sPath);
            // When Process/Activities is absent, no activities are created and the process keeps
            // only its start activity.
            if (ndActivities != null)
            {
                ProcessView pv = null;
                pv = (ProcessView)newProcess.Views["ProcessView"];

                WebView wv = null;
                wv = (WebView)newProcess.Views["WebView"];

                int i = 0;
                foreach (XmlNode activity in ndActivities.ChildNodes)
                {
                    // The first child configures the existing StartActivity instead of creating a
                    // new one. It receives only its settings and layout: no destinations, events,
                    // merge rule or activity XML field.
                    if (i == 0)
                    {
                        // First activity that the process would start. Must use the Start Activity
                        CreateActivity(activity, newProcess.StartActivity, xmlProcess, newProcess);
                        CreateActivityProcessLayout(xmlProcess, activity, newProcess.StartActivity, pv, true);
                        CreateActivityWebViewLayout(xmlProcess, activity, newProcess.StartActivity, wv);
                    }
                    else
                    {
                        // The activity is added to the process before CreateActivity fills it, so
                        // the activity is already part of the process while it is being
                        // configured.
                        Activity newActivity = new DefaultActivity();
                        newProcess.Activities.Add(newActivity);
                        CreateActivity(activity, newActivity, xmlProcess, newProcess);
                        // Every activity after the first must carry a templatetype attribute, or
                        // this line throws. "ClientSide" activities get destinations and client
                        // events, and all other types get dynamic events.
                        if (activity.Attributes["templatetype"].Value == "ClientSide")
                        {
                            // Make Destinations
                            CreateDestinations(activity, newActivity, xmlProcess, newProcess);
                            // Make client events
                            if (activity.SelectSingleNode("CustomClient") != null && activity.SelectSingleNode("CustomClient").InnerText.ToLower() == "true")
                            {
                                // The CustomClient text is compared after ToLower, so "True" and
                                // "TRUE" also select the plugin path.
                                CreateDynamicClientEvents(xmlProcess, xmlInputData, activity, newActivity, newProcess, UserName);
                            }
                            else
                            {
                                CreateClientEvents(xmlProcess, xmlInputData, activity, newActivity, newProcess, UserName);
                            }
                            if (procDefIP != null)
                            {
                                // With a form template in use, each client-side activity also
                                // receives its own XML field from the template.
                                FTI.AddXmlField(newActivity, true);
                            }
                        }
                        else
                        {
                            CreateDynamicEvents(xmlProcess, activity, newActivity, newProcess, UserName);

                        }
                        if (activity.SelectSingleNode("MergeRule") != null)
                        {
                            // Merge rule data fields and the merge rule are created only for type
                            // "All". The activity's position i is passed along with them.
                            if (activity.SelectSingleNode("MergeRule").Attributes["type"].Value == "All")
                            {
                                AddMergeRuleDataFields(newProcess, newActivity);
                                CreateActivityMergeRule(activity, newActivity, xmlProcess, newProcess, i);
                            }
                        }

                        CreateActivityProcessLayout(xmlProcess, activity, newActivity, pv, false);
                        CreateActivityWebViewLayout(xmlProcess, activity, newActivity, wv);
                    }
                    // i counts every child node processed, so only the very first child is treated
                    // as the start activity.
                    i++;
                }
            }
        }

        #region CreateDynamicClientEvents
        /// <summary>
        /// Loads the activity's form plugin class from Plugin/FormPlugin/EventWizard and calls its
        /// CreateDynamicClientEvent method. The eleven arguments must match that method's parameter
        /// order.
        /// </summary>
        private void CreateDynamicClientEvents(XmlDocument xmlProcess, XmlDocument xmlInputData, XmlNode activity, Activity newActivity, Process newProcess, string UserName)
        {
            object plugin = null;
            try
            {
                if (activity.SelectSingleNode("Plugin/FormPlugin/EventWizard/Assembly") == null)
                {
                    // A missing Assembly node is reported with the activity's displayname. A
                    // missing Class node or displayname attribute throws a NullReferenceException
                    // instead.
                    throw new MissingFieldException(string.Format(Resources.ActivityPluginMissing, activity.Attributes["displayname"].Value));
                }

                plugin = SourceCode.WebDesigner.Utils.ReflectionUtils.GetAssemblyTypeInstance(activity.SelectSingleNode("Plugin/FormPlugin/EventWizard/Assembly").InnerText, activity.SelectSingleNode("Plugin/FormPlugin/EventWizard/Class").InnerText);
				// Exceptions thrown inside the plugin arrive wrapped in a
				// TargetInvocationException from MethodInfo.Invoke. The finally block only clears
				// the local reference and lets any exception propagate.
				ReflectionUtils.GetMethodByType(plugin.GetType(), "CreateDynamicClientEvent").Invoke(plugin, new object[] { xmlProcess, xmlInputData, activity, newActivity, newProcess, UserName, _dynamicEvents, SmartObjectServer, smartObjectServer, _ContextType, _CurrentEnvironment });
			}
			finally
			{
				plugin = null;
			}
			
		}
        #endregion 
        #endregion 
		#endregion

    }
	#endregion
}
