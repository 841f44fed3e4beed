/*
 * Runs a page-based wizard that adds a method to a SmartObject definition, or edits one, and binds
 * its data to service object methods. InitializeForNewExecution stores the target definition,
 * method and insert position in fields. It builds seven named pages, picks a mode and shows or
 * hides pages to match; the WizardModeChanged handler repeats that visibility step on every later
 * mode switch. MapServiceMethod reads a ServiceMethodMapping page's tables and routes each bound
 * row to Map or MapXml, which write into the stored definition and method. It therefore depends on
 * those fields having been set first. OnFinish lets the wizard close only when every visible page
 * validates.
 */
using System;
using System.Drawing;
using System.Xml;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.SmartObjects.Wizards.Methods.Pages;
using SourceCode.Workflow.VisualDesigners;

namespace SourceCode.SmartObjects.Wizards.Methods
{
    using SourceCode.SmartObjects.Authoring;
    using SourceCode.SmartObjects.Wizards.Associations.Resources;
    using SourceCode.Workflow.WizardFramework;
    using System.Windows;
    using System.Data;

    /// <summary>
    /// Wizard that adds a method to a SmartObject and maps it to one or more service object methods.
    /// </summary>
    [ToolboxBitmap(typeof(AssociationDefaultWizard), "Resources.__TemplateIcon.ico"), ConfigurationName("WizardSmartObject Event Wizard"), DisplayName("WizardSmartObject.Properties.Resources", "WizardSmartObjectDisplayName", typeof(AssociationDefaultWizard)), Description("WizardSmartObject.Properties.Resources", "WizardSmartObjectDescription", typeof(AssociationDefaultWizard))]
    public class SOMethodDefaultWizard : Wizard
    {
        #region Fields

        /// <summary>
        /// The definition that all mappings write into. It is taken from the method's owner
        /// whenever the parent is a method, so it is set in both parent cases.
        /// </summary>
        private SmartObjectDefinition _soDef;
        /// <summary>
        /// Null when the wizard was started on a definition rather than on an existing method. Map,
        /// MapXml and MapServiceMethod all dereference it.
        /// </summary>
        private SmartMethodDefinition _soMethod;
        /// <summary>
        /// Insert index copied from the initialize arguments; a negative value takes part in
        /// choosing Default mode.
        /// </summary>
        private Int32 _position;

        #endregion

        #region Properties

        internal SmartObjectDefinition SoDef
        {
            get
            {
                return _soDef;
            }
        }

        internal Int32 Position
        {
            get
            {
                return _position;
            }
        }

        /// <summary>
        /// Settable, so code other than initialization can change which method later mapping calls
        /// target.
        /// </summary>
        internal SmartMethodDefinition SoMethod
        {
            get
            {
                return _soMethod;
            }
            set
            {
                _soMethod = value;
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Constructs a new instance of the SOMethodDefaultWizard object.
        /// </summary>
        public SOMethodDefaultWizard()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// The base finish runs before validation. If any visible page fails, an error is shown and
        /// false is returned whatever the base returned; otherwise the base result is passed
        /// through.
        /// </summary>
        protected override Boolean OnFinish(IWizardHostService host)
        {
            var finish = base.OnFinish(host);

            if (!HasValidPages(host))
            {
                WizardHost.ModalWindow.ShowMessage(host.WindowHandle, ModalWindowIconTypes.Error, Resource.ErrorHead, Resource.InvalidFinishMessage, ModalWindowButtonTypes.OK);
                return false;
            }

            return finish;
        }

        /// <summary>
        /// Parent is cast both ways, so exactly one of def or method is non-null for a definition
        /// or method parent. Example: a SmartMethodDefinition parent gives def null, and _soDef
        /// becomes that method's SmartObjectDefinition. Pages get the local method, which stays
        /// null for a definition parent.
        /// </summary>
        public override void InitializeForNewExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewExecution(e);

            _position = e.InsertIndex;

            var def = e.Parent as SmartObjectDefinition;
            var method = e.Parent as SmartMethodDefinition;

            _soMethod = method;
            _soDef = def;

            if (_soMethod != null)
            {
                _soDef = _soMethod.SmartObjectDefinition;
            }

            this.Pages.Add(new WelcomePage(method));
            this.Pages.Add(new MethodDetailsPage(_soDef, method));
            this.Pages.Add(new ParametersPage(method));
            this.Pages.Add(new ServiceMethodMapping(_soDef, method));
            this.Pages.Add(new SvcMethodsPage(_soDef, method));
            this.Pages.Add(new EditSvcJoin(method));
            this.Pages.Add(new FinishPage());

            // These names are the keys ChangePagesForMode looks up, and the indexes follow the Add
            // order above. Reordering the Adds without renaming here would hide or show the wrong
            // pages.
            this.Pages[0].Name = "Welcome";
            this.Pages[1].Name = "MethodDetails";
            this.Pages[2].Name = "Parameters";
            this.Pages[3].Name = "SingleSvcMethod";
            this.Pages[4].Name = "SvcMethods";
            this.Pages[5].Name = "SvcJoins";
            this.Pages[6].Name = "Finish";

            ((IPropertyWizard)this).WizardModeChanged += SOMethodDefaultWizard_WizardModeChanged;

            // Example: InsertIndex 0 with two execution blocks gives AddServiceBranch. InsertIndex
            // -1, or one block, gives Default. The left test runs first, so a -1 index never reads
            // ExecutionBlocks.
            if (e.InsertIndex > -1 && _soMethod.ExecutionBlocks.Count > 1)
            {
                this.SetWizardMode(WizardModes.AddServiceBranch);
            }
            else
            {
                this.SetWizardMode(WizardModes.Default);
            }

            // Visibility is applied directly from the current mode here; later switches reach the
            // same method through the handler subscribed above.
            ChangePagesForMode(WizardMode);
        }

        /// <summary>
        /// Cancel adds nothing to the base behaviour.
        /// </summary>
        protected override Boolean OnCancel(IWizardHostService host)
        {
            return base.OnCancel(host);
        }

        /// <summary>
        /// Removes the handler added in InitializeForNewExecution. The field references are cleared
        /// whether or not disposing is true, before the base dispose runs.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing && this != null)
            {
                // Unsubscribe to events
                ((IPropertyWizard)this).WizardModeChanged -= SOMethodDefaultWizard_WizardModeChanged;
            }

            _soDef = null;
            _soMethod = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Temporary properties and parameters are added first so that the name lookups in Map find
        /// them. Then the tables are walked in a fixed order: input properties, return properties,
        /// input parameters. Rows with an empty bound-to type are skipped, and rows whose type is
        /// "xml" go to MapXml.
        /// </summary>
        internal void MapServiceMethod(ServiceMethodMapping mapping, String executionName)
        {
            //Add properties
            foreach (SmartPropertyDefinition prop in mapping.TempProperties)
            {
                // Temporary properties are added only when the definition lacks that name, so a
                // second mapping pass never duplicates one.
                if (!_soDef.Properties.Contains(prop.Name))
                {
                    _soDef.Properties.Add(prop);
                }
            }

            //Add input params that the method does not have yet.
            foreach (SmartMethodParameterDefinition param in mapping.TempParameters)
            {
                // Deduplicates by name as the property loop does, so a parameter already on the
                // method keeps its existing instance.
                if (!_soMethod.Parameters.Contains(param.Name))
                    _soMethod.Parameters.Add(param);
            }

            //Map Svc properties and params.
            for (Int32 i = 0; i < mapping.SvcInputProperties.Rows.Count; i++)
            {
                //Property.
                if (!String.IsNullOrEmpty(mapping.SvcInputProperties.Rows[i]["propboundtotype"].ToString()) && mapping.SvcInputProperties.Rows[i]["propboundtotype"].ToString() != "xml")
                {
                    // The bound-to type must be an exact PropertyMappingType member name;
                    // Enum.Parse here is case-sensitive and throws on anything else, and nothing
                    // in this method catches it.
                    var mapType = (PropertyMappingType)Enum.Parse(typeof(PropertyMappingType), mapping.SvcInputProperties.Rows[i]["propboundtotype"].ToString());
                    // Only non-xml input-property rows check the deleted flag. The flag must read
                    // exactly "True" to skip the row.
                    if (mapping.SvcInputProperties.Rows[i]["isdeleted"].ToString() != "True")
                        Map(mapping.SvcInputProperties.Rows[i], mapType, executionName, true, mapping.SvcMethod);
                }
                else if (mapping.SvcInputProperties.Rows[i]["propboundtotype"].ToString() == "xml")
                {
                    //Xml.
                    MapXml(mapping.SvcInputProperties.Rows[i], executionName, mapping.SvcMethod, mapping, false);
                }
            }

            // A return row is skipped when an input row has the same propsystemname, or the same
            // propname for xml rows, so a field bound as input is not bound again as return.
            // Single quotes are doubled for the DataTable.Select filter: O'Brien becomes
            // 'O''Brien'.
            for (Int32 i = 0; i < mapping.SvcReturnProperties.Rows.Count; i++)
            {
                //Property.
                if (!String.IsNullOrEmpty(mapping.SvcReturnProperties.Rows[i]["propboundtotype"].ToString()) && mapping.SvcReturnProperties.Rows[i]["propboundtotype"].ToString() != "xml" && mapping.SvcInputProperties.Select("propsystemname ='" + mapping.SvcReturnProperties.Rows[i]["propsystemname"].ToString().Replace("'", "''") + "'").Length == 0)
                {
                    // Return rows are mapped as service properties, with isProperty true, like the
                    // input properties.
                    var mapType = (PropertyMappingType)Enum.Parse(typeof(PropertyMappingType), mapping.SvcReturnProperties.Rows[i]["propboundtotype"].ToString());
                    Map(mapping.SvcReturnProperties.Rows[i], mapType, executionName, true, mapping.SvcMethod);
                }
                else if (mapping.SvcReturnProperties.Rows[i]["propboundtotype"].ToString() == "xml" && mapping.SvcInputProperties.Select("propname ='" + mapping.SvcReturnProperties.Rows[i]["propname"].ToString().Replace("'", "''") + "'").Length == 0)
                {
                    //Xml.
                    MapXml(mapping.SvcReturnProperties.Rows[i], executionName, mapping.SvcMethod, mapping, false);
                }
            }

            // Input parameters pass isProperty false, so Map takes the source from the service
            // method's parameters. Their xml rows reach MapXml with isParam true.
            for (Int32 i = 0; i < mapping.SvcInputParameters.Rows.Count; i++)
            {
                //Parameter.
                if (!String.IsNullOrEmpty(mapping.SvcInputParameters.Rows[i]["propboundtotype"].ToString()) && mapping.SvcInputParameters.Rows[i]["propboundtotype"].ToString() != "xml")
                {
                    var mapType = (PropertyMappingType)Enum.Parse(typeof(PropertyMappingType), mapping.SvcInputParameters.Rows[i]["propboundtotype"].ToString());
                    Map(mapping.SvcInputParameters.Rows[i], mapType, executionName, false, mapping.SvcMethod);
                }
                else if (mapping.SvcInputParameters.Rows[i]["propboundtotype"].ToString() == "xml")
                {
                    //Xml.
                    MapXml(mapping.SvcInputParameters.Rows[i], executionName, mapping.SvcMethod, mapping, true);
                }
            }
        }

        /// <summary>
        /// Finds the property type row whose display name matches, then parses that row's name
        /// column into the enum. If no row matches, the result array is empty and indexing it
        /// throws.
        /// </summary>
        internal SmartObjects.Authoring.PropertyDefinitionType GetSystemType(String propertyDefinitionType)
        {
            var vartype = Common.CreatePropertyTypes().Select("displayname = '" + propertyDefinitionType + "'");
            return (PropertyDefinitionType)Enum.Parse(typeof(PropertyDefinitionType), vartype[0]["name"].ToString());
        }

        /// <summary>
        /// Pages are checked in order, and only visible ones are checked. The first that fails
        /// stops the loop, so later pages are neither activated nor validated.
        /// </summary>
        internal Boolean HasValidPages(IWizardHostService host)
        {
            if (host == null)
                throw new ArgumentNullException("host");

            IWizardPage invalidPage = null;

            foreach (IWizardPage page in host.CurrentWizard.Pages)
            {
                if (page.Visible)
                {
                    // Each visible page is activated immediately before its own Validate call.
                    page.Activate();

                    if (!page.Validate())
                    {
                        invalidPage = page;
                        break;
                    }
                }
            }

            // Moving to the failing page puts the user on the page that needs correction.
            if (invalidPage != null)
                host.CurrentWizard.CurrentPage = invalidPage;

            return invalidPage == null;
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Maps every row of the xml table named after the service field. Each row goes to a
        /// definition property when its bound-to label contains the definition's display name
        /// followed by a colon, to a method parameter when it contains the method's, and otherwise
        /// by name alone. Any exception, such as a missing table or field, stops the mapping of
        /// the remaining rows and is shown to the user as a warning.
        /// </summary>
        private void MapXml(DataRow dataRow, String executionName, ServiceObjectMethod svcMethod, ServiceMethodMapping mapping, Boolean isParam)
        {
            try
            {
                if (!isParam)
                {
                    // The xml data table shares the service field's system name. Each of its rows
                    // supplies one xpath and the name of the field it is bound to.
                    var svcProp = (XmlServiceObjectProperty)svcMethod.ServiceObject.Properties[dataRow["propsystemname"].ToString()];
                    var xmlDataTable = mapping.XmlSet.Tables[dataRow["propsystemname"].ToString()];

                    for (int i = 0; i < xmlDataTable.Rows.Count; i++)
                    {
                        var xPath = xmlDataTable.Rows[i]["propsystemname"].ToString();
                        var soPropName = xmlDataTable.Rows[i]["propboundtosystemname"].ToString();

                        // Text is kept when the row's xml mapping type is empty or not a member
                        // name; the parse ignores case.
                        XmlMappingType type = XmlMappingType.Text;
                        try { type = (XmlMappingType)Enum.Parse(typeof(XmlMappingType), xmlDataTable.Rows[i]["xmlmappingtype"].ToString(), true); }
                        catch { }

                        // The test is a substring match on the display name plus a colon. A method
                        // label that happens to contain the definition's name with a colon is
                        // therefore routed to the definition.
                        if (xmlDataTable.Rows[i]["boundtosodef"].ToString().Contains(_soDef.Metadata.DisplayName + ":"))
                        {
                            _soDef.MapXmlField(_soDef.Properties[soPropName], svcProp, xPath, executionName, _soMethod.Name, type); //Map it to Service Object Definition field.
                        }
                        else if (xmlDataTable.Rows[i]["boundtosodef"].ToString().Contains(_soMethod.Metadata.DisplayName + ":"))
                        {
                            _soMethod.MapXmlParameter(svcProp, xPath, _soMethod.Parameters[soPropName], executionName); //Map it to Service Object Method Param field.
                        }
                        else
                            _soDef.MapXmlField(soPropName, svcProp, xPath, executionName, _soMethod.Name, type); //Map it to none.
                    }
                }
                else
                {
                    // The parameter branch reads the source from the service method's parameters
                    // and passes no xml mapping type to MapXmlField or MapXmlParameter.
                    var svcMethodParam = (XmlServiceObjectMethodParameter)svcMethod.Parameters[dataRow["propsystemname"].ToString()];
                    var xmlDataTable = mapping.XmlSet.Tables[dataRow["propsystemname"].ToString()];

                    for (int i = 0; i < xmlDataTable.Rows.Count; i++)
                    {
                        var xPath = xmlDataTable.Rows[i]["propsystemname"].ToString();
                        var soPropName = xmlDataTable.Rows[i]["propboundtosystemname"].ToString();

                        if (xmlDataTable.Rows[i]["boundtosodef"].ToString().Contains(_soDef.Metadata.DisplayName + ":"))
                            _soDef.MapXmlField(_soDef.Properties[soPropName], svcMethodParam, xPath, executionName, _soMethod.Name); //Map it to Service Object Definition field.
                        else if (xmlDataTable.Rows[i]["boundtosodef"].ToString().Contains(_soMethod.Metadata.DisplayName + ":"))
                            _soMethod.MapXmlParameter(svcMethodParam, xPath, _soMethod.Parameters[soPropName], executionName); //Map it to Service Object Method Param field.
                        else
                            _soDef.MapXmlField(soPropName, svcMethodParam, xPath, executionName, _soMethod.Name); //Map it to none.
                    }
                }
            }
            catch (Exception ex)
            {
                // The warning uses the Host property's window handle, because this method receives
                // no host argument.
                WizardHost.ModalWindow.ShowMessage(Host.WindowHandle, ModalWindowIconTypes.Warning, Resource.WarningHead, ex.Message, ModalWindowButtonTypes.OK);
            }

        }

        /// <summary>
        /// Maps one row by its bound-to kind. Property targets a definition property,
        /// Parameter a method parameter, System a SystemType value parsed from the row, and
        /// Value the raw bound-to string. isProperty chooses between a service object
        /// property and a service method parameter as the source. Any other mapping type does
        /// nothing.
        /// </summary>
        private void Map(DataRow dataRow, PropertyMappingType mapType, String executionName, Boolean isProperty, ServiceObjectMethod svcMethod)
        {
            // For Property, Parameter and Value the row's propboundtosystemname is used as a name
            // or literal. For System it is an enum member name.
            var svcObject = svcMethod.ServiceObject;

            if (mapType == PropertyMappingType.Property)
            {
                //Own Prop
                var objectProperty = _soDef.Properties[dataRow["propboundtosystemname"].ToString()];

                if (isProperty)
                {
                    //Svc Prop
                    var svcProperty = svcObject.Properties[dataRow["propsystemname"].ToString()];
                    // Both Property branches look up the target by name in the definition's
                    // collection, including properties just added from the mapping's temporary
                    // list.
                    _soDef.MapProperty(objectProperty, svcProperty, executionName, _soMethod.Name);
                }
                else
                {
                    //Svc Protocol Parameter.
                    var svcProtoParam = svcMethod.Parameters[dataRow["propsystemname"].ToString()];
                    _soDef.MapParameter(objectProperty, svcProtoParam, executionName, _soMethod.Name);
                }
            }
            else if (mapType == PropertyMappingType.Parameter)
            {
                // Method Parameter
                var methodParameter = _soMethod.Parameters[dataRow["propboundtosystemname"].ToString()];

                if (isProperty)
                {
                    //Svc Prop
                    var svcProperty = svcObject.Properties[dataRow["propsystemname"].ToString()];
                    // Parameter targets are mapped through the method itself rather than the
                    // definition, using the method's own parameter collection.
                    _soMethod.MapParameter(svcProperty, methodParameter, executionName);
                }
                else
                {
                    //Svc Protocol Parameter
                    var svcProtoParam = svcMethod.Parameters[dataRow["propsystemname"].ToString()];
                    _soMethod.MapParameter(svcProtoParam, methodParameter, executionName);
                }
            }
            else if (mapType == PropertyMappingType.System)
            {
                // The parse is case-sensitive and uncaught, so an unknown system name throws back
                // through MapServiceMethod to its caller.
                var systemProperty = (SystemType)Enum.Parse(typeof(SystemType), dataRow["propboundtosystemname"].ToString());

                if (isProperty)
                {
                    var svcProperty = svcObject.Properties[dataRow["propsystemname"].ToString()];
                    _soDef.MapProperty(systemProperty, svcProperty, executionName, _soMethod.Name);
                }
                else
                {
                    //Svc Protocol Parameter
                    var svcProtoParam = svcMethod.Parameters[dataRow["propsystemname"].ToString()];
                    _soDef.MapParameter(systemProperty, svcProtoParam, executionName, _soMethod.Name);
                }
            }
            else if (mapType == PropertyMappingType.Value)
            {
                // The string is passed on unchanged as the mapped value.
                var contextProperty = dataRow["propboundtosystemname"].ToString();

                if (isProperty)
                {
                    var svcProperty = svcObject.Properties[dataRow["propsystemname"].ToString()];
                    _soDef.MapProperty(contextProperty, svcProperty, executionName, _soMethod.Name);
                }
                else
                {
                    //Svc Protocol Parameter
                    var svcProtoParam = svcMethod.Parameters[dataRow["propsystemname"].ToString()];
                    // Service parameters use MapParameterValue, while service properties use the
                    // MapProperty overload that takes the string.
                    _soDef.MapParameterValue(contextProperty, svcProtoParam, executionName, _soMethod.Name);
                }
            }
        }

        /// <summary>
        /// The lookup is the reverse of GetSystemType. It filters on the enum's name and returns
        /// the second column of the first match as text, throwing if nothing matches.
        /// </summary>
        private Object GetDisplayType(PropertyDefinitionType propertyDefinitionType)
        {
            var vartype = Common.CreatePropertyTypes().Select("name = '" + propertyDefinitionType + "'");
            return vartype[0][1].ToString();
        }

        /// <summary>
        /// Only four pages are toggled, so Welcome, MethodDetails and Finish keep their visibility.
        /// Default shows the single-method mapping page alone; every other mode shows the
        /// multi-method, parameters and joins pages instead.
        /// </summary>
        private void ChangePagesForMode(WizardModes wizardModes)
        {
            if (wizardModes == WizardModes.Default)
            {
                Pages["SingleSvcMethod"].Visible = true;
                Pages["SvcMethods"].Visible = false;
                Pages["Parameters"].Visible = false;
                Pages["SvcJoins"].Visible = false;
            }
            else
            {
                Pages["SingleSvcMethod"].Visible = false;
                Pages["SvcMethods"].Visible = true;
                Pages["Parameters"].Visible = true;
                Pages["SvcJoins"].Visible = true;
            }
        }

        /// <summary>
        /// Keeps page visibility in step with mode switches made after initialization.
        /// </summary>
        private void SOMethodDefaultWizard_WizardModeChanged(Object sender, EventArgs e)
        {
            ChangePagesForMode(WizardMode);
        }

        #endregion

    }
}
