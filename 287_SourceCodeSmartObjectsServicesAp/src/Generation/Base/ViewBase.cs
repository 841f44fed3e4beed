/*
 * Builds, adjusts and deploys view definitions for a generated application, and serves as a base
 * whose virtual Configure, Create and Update hooks can be overridden. A view comes from the auto
 * generator, fed a smart object whose properties are reordered through reflection. It is then
 * post-processed, and its controls, fields, parameters and rules are tracked in name-to-Guid maps
 * on an IntermediateView so later steps can refer to them by name. ViewDefinition must be set
 * before Deploy, which serializes it, and StoreDetails swaps in the IntermediateView whose
 * Category Deploy uses. Static helpers edit canvas layouts, toolbars, rules and the mappings for
 * save and create method calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Authoring.Styling;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.Framework;
using SourceCode.Logging;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.AppWizard.Debugging;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Base
{
    /// <summary>
    /// Holds the view being built (ViewDefinition) alongside its IntermediateView record. Instance
    /// steps read the app model and debug output through _appCreator, while the static helpers only
    /// touch the objects passed to them.
    /// </summary>
    class ViewBase : IArtifactBase, IDisposable
    {
        /// <summary>
        /// App model taken from the creator; supplies category, namespace, system name, style and
        /// app type for naming, styling and the internal-property rules. Cleared on dispose.
        /// </summary>
        protected IntermediateApp _iApp;
        /// <summary>
        /// Set once Dispose(bool) has run, so repeated calls return early.
        /// </summary>
        protected bool _disposed;
        /// <summary>
        /// Source of the app model and of the debug output used for logging and stopwatches in
        /// Deploy, GenerateView and CloneView.
        /// </summary>
        protected AppCreator _appCreator;
        /// <summary>
        /// The definition that Deploy serializes and sends; Create or derived code must set it
        /// before any deploy call, and it is disposed with this object.
        /// </summary>
        internal View ViewDefinition;
        /// <summary>
        /// Intermediate record for this view. It starts as a blank record with a new Guid and is
        /// replaced by StoreDetails or StoreDetailsNoSmartObject, after which its Category decides
        /// the deployment category.
        /// </summary>
        protected IntermediateView _iView;
        protected bool _isDeployed;

        /// <summary>
        /// Captures the creator and its app, and seeds a fresh IntermediateView with a new Guid; a
        /// non-empty Guid there is what the three-argument GenerateView stamps onto a generated
        /// view.
        /// </summary>
        internal ViewBase(AppCreator appCreator)
        {
            _appCreator = appCreator;
            this._iApp = appCreator.IApp;
            _iView = new IntermediateView();
            _iView.Guid = Guid.NewGuid();
        }

        /// <summary>
        /// Hook with no base behaviour.
        /// </summary>
        public virtual void Configure()
        {
        }

        /// <summary>
        /// Base creation only allocates an empty View; overriding code replaces or fills
        /// ViewDefinition before deployment.
        /// </summary>
        public virtual void Create()
        {
            ViewDefinition = new View();
        }

        public virtual void Update()
        {
        }

        /// <summary>
        /// Creates the definition and deploys it once; Create must come first because Deploy reads
        /// ViewDefinition.
        /// </summary>
        public void DeployNew()
        {
            this.Create();
            this.Deploy();
        }

        /// <summary>
        /// Deploys the freshly created view, lets Update change ViewDefinition, then deploys again.
        /// Update therefore runs after a first deployment, and the server ends up with the updated
        /// definition.
        /// </summary>
        public void DeployWithUpdate()
        {
            this.Create();
            this.Deploy();
            this.Update();
            this.Deploy();
        }

        /// <summary>
        /// Sends the view XML to the forms manager from ConnectionSettings under the given
        /// category; the final false is passed through unchanged.
        /// </summary>
        protected static void Deploy(View definition, string category)
        {
            var formsManager = ConnectionSettings.FormsManager;
            formsManager.DeployViews(definition.ToXml(), category, false);
        }

        /// <summary>
        /// Deploys ViewDefinition under the category stored on _iView and wraps the call with debug
        /// output: the XML is logged before sending, the elapsed time after, and then the
        /// definition is logged by its Guid.
        /// </summary>
        public void Deploy()
        {
            _appCreator.DebugOutput.WriteStringToDebugLog(ArtifactType.Artefact_View, this.ViewDefinition.ToXml(), DebugOutput.GetCurrentMethod(), ViewDefinition.Name, DebugOutput.GetLineNumber(), true);
            Stopwatch swDeployment = _appCreator.DebugOutput.NewStopwatch();
            // The category comes from the current _iView, so StoreDetails should already have
            // replaced the starting record for the intended category to apply.
            Deploy(this.ViewDefinition, _iView.Category);
            _appCreator.DebugOutput.WriteStopwatch(_isDeployed ? "Deployment" : "Redeployment", ViewDefinition.Name, swDeployment);
            _appCreator.DebugOutput.WriteDefinitionToDebugLog(ArtifactType.Artefact_View, this.ViewDefinition.Guid, DebugOutput.GetCurrentMethod(), ViewDefinition.Name, DebugOutput.GetLineNumber(), false);
        }

        #region IDisposable Members

        /// <summary>
        /// Finalizer path: passes false so ViewDefinition, another managed object, is not touched
        /// while finalizing; only the references are dropped.
        /// </summary>
        ~ViewBase()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Guarded by _disposed so it runs once. Passing true also disposes ViewDefinition; both
        /// paths null out the app, creator and intermediate view references.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                this.ViewDefinition.Dispose();
            }

            _appCreator = null;
            _iApp = null;
            _iView = null;

            _disposed = true;
        }

        #endregion

        /// <summary>
        /// Runs the auto generator against the named smart object, after reordering its properties
        /// so those in viewGenerator.InputProperties come first. It then turns every Calendar
        /// control bound to a DateTime field into a date-and-time picker. Dots in the smart object
        /// system name become underscores before the lookup, so "App.Orders" is fetched as
        /// "App_Orders". Generation time is written to the debug output under systemName.
        /// </summary>
        protected View GenerateView(ViewGenerator viewGenerator, string displayName, string systemName, string smartObjectSystemName)
        {
            Stopwatch swGeneration = _appCreator.DebugOutput.NewStopwatch();
            View generateView = new AutoGenerator(ConnectionSettings.CategoryServer.Connection).Generate(viewGenerator,
                GetWorkaroundSmartObject(smartObjectSystemName.Replace('.', '_'), viewGenerator.InputProperties),
                systemName);
            generateView.DisplayName = displayName;
            // Only Calendar controls with a DateTime field change; date-only and unbound calendars
            // keep their generated settings. Time format, one-minute and one-second steps, picker
            // mode and watermark are overwritten in place.
            foreach (Control c in generateView.Controls)
            {
                if(c.Type == "Calendar" && c.Field != null && c.Field.DataType == DataType.DateTime)
                {
                    RuleHelper.OverwriteProperty("PickerTimeFormat", "shorttime", c.Properties);
                    RuleHelper.OverwriteProperty("PickerMinInterval", "1", c.Properties);
                    RuleHelper.OverwriteProperty("PickerSecInterval", "1", c.Properties);
                    RuleHelper.OverwriteProperty("CalendarPicker", "dateTimePicker", "Date and Time", c.Properties);
                    RuleHelper.OverwriteProperty("WaterMarkText", "Select a date and time", c.Properties);
                    // Existing styles are dropped so the single Date format with pattern "F" is
                    // the only style on the control.
                    c.Styles.Clear();
                    c.Styles.Add(new Style { Format = new SourceCode.Forms.Authoring.Styling.Format{ Type = "Date", Pattern = "F"}});
                }
            }
            _appCreator.DebugOutput.WriteStopwatch("Generation", systemName, swGeneration);
            return generateView;
        }

        /// <summary>
        /// Generates from the intermediate record's names, then forces the record's Guid onto the
        /// view. It also adds the InstanceID, ApplicationID and SN number parameters and records
        /// each parameter Guid on iView.
        /// </summary>
        protected View GenerateView(ViewGenerator viewGenerator, IntermediateView iView, string smartObjectSystemName)
        {
            View generateView = GenerateView(viewGenerator, iView.FriendlyName, iView.SystemName, smartObjectSystemName);
            // The generated Guid is replaced by rewriting every occurrence of its string form in
            // the serialized XML and reloading it, so references inside the view that used that
            // Guid move to iView.Guid too. An empty iView.Guid keeps the generated one.
            if(iView.Guid != Guid.Empty)
                generateView.FromXml(generateView.ToXml().Replace(generateView.Guid.ToString(), iView.Guid.ToString()));
            // AddParameter records these names without a key check, so iView must not already hold
            // them.
            AddParameter("InstanceID", ParameterDataType.Number, "", generateView.Parameters, iView);
            AddParameter("ApplicationID", ParameterDataType.Number, "", generateView.Parameters, iView);
            AddParameter("SN", ParameterDataType.Number, "", generateView.Parameters, iView);
            return generateView;
        }

        /// <summary>
        /// Fetches the smart object and rebuilds its property collection through non-public
        /// members. The properties named in inputProperties come first, in that list's order,
        /// followed by the rest in their original order. Example: properties [ID, Title, Due] with
        /// inputs [Due, Title] give [Due, Title, ID]. Names with no matching property are ignored.
        /// The returned object is the one fetched, with its private _properties field replaced.
        /// </summary>
        protected static SmartObject GetWorkaroundSmartObject(string smartObjectSystemName, List<string> inputProperties)
        {
                SmartObject smartObject = ConnectionSettings.SmartObjectClientServer.GetSmartObject(smartObjectSystemName);
                // The first non-public instance constructor is invoked with the owning smart
                // object to produce an empty collection to fill.
                ConstructorInfo ctor = typeof (SmartPropertyCollection).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance).First();
                object newProperties = ctor.Invoke(new object[] {smartObject});

                foreach (string property in inputProperties)
                {
                    // Each matched property is removed from the original collection before it is
                    // added to the new one, so the final loop cannot add it a second time.
                    var pr = smartObject.Properties.Cast<SmartProperty>().FirstOrDefault(p => p.Name == property);
                    if (pr != null)
                    {
                        MethodInfo removeMethodInfo = typeof (SmartPropertyCollection).GetMethod("Remove",
                            BindingFlags.NonPublic | BindingFlags.Instance);
                        removeMethodInfo.Invoke(smartObject.Properties, new object[] {pr});
                        MethodInfo addMethodInfo = typeof (SmartPropertyCollection).GetMethod("Add",
                            BindingFlags.NonPublic | BindingFlags.Instance);
                        addMethodInfo.Invoke(newProperties, new object[] {pr});
                    }
                }

                // Whatever stayed in the original collection is appended after the requested
                // properties, keeping its relative order.
                foreach (SmartProperty property in smartObject.Properties)
                {
                    MethodInfo addMethodInfo = typeof(SmartPropertyCollection).GetMethod("Add", BindingFlags.NonPublic | BindingFlags.Instance);
                    addMethodInfo.Invoke(newProperties, new object[] { property });
                }

                // Replacing the private backing field makes smartObject.Properties return the
                // reordered collection when the generator reads it.
                var field = typeof(SmartObject).GetField("_properties", BindingFlags.NonPublic | BindingFlags.Instance);
                field.SetValue(smartObject, newProperties);

                return smartObject;
        }

        /// <summary>
        /// Makes a new IntermediateView carrying the three standard number parameters, added to
        /// generatedView, and registers it with the app component unless the component's list
        /// already contains it.
        /// </summary>
        protected static IntermediateView CreateIntermediateView(View generatedView, IntermediateAppComponent iAppComponent)
        {
            IntermediateView intermediateView = new IntermediateView();
            AddParameter("InstanceID", ParameterDataType.Number, "", generatedView.Parameters, intermediateView);
            AddParameter("ApplicationID", ParameterDataType.Number, "", generatedView.Parameters, intermediateView);
            AddParameter("SN", ParameterDataType.Number, "", generatedView.Parameters, intermediateView);
            if (!iAppComponent.IntermediateViews.Contains(intermediateView))
                iAppComponent.IntermediateViews.Add(intermediateView);
            return intermediateView;
        }

        /// <summary>
        /// Resolves the app component of the given type from the app model and delegates to the
        /// static overload.
        /// </summary>
        protected IntermediateView CreateIntermediateView(View generatedView, AppComponentType appComponentType)
        {
            return CreateIntermediateView(generatedView, _iApp.GetAppComponent(appComponentType));
        }

        /// <summary>
        /// Copies the smart object's names, ID, primary and parent columns, plus the view's type,
        /// subtype and Guid, onto iView. It then records control, field and parameter Guids and
        /// makes iView this instance's _iView.
        /// </summary>
        protected void StoreDetails(View generatedView, IntermediateView iView, AppComponentType appComponentType, IntermediateSmartObject iSmartObject, ViewType viewType, ViewSubType viewSubType, string systemName)
        {
            iView.ISmartObject = iSmartObject;
            // An existing category on iView wins; only a null one falls back to the app category.
            iView.Category = iView.Category ?? _iApp.Category;
            iView.FriendlyName = iSmartObject.FriendlyName;
            iView.SystemName = systemName;
            iView.ViewType = viewType;
            iView.ViewSubType = viewSubType;
            iView.ObjectName = iSmartObject.ObjectName;
            // The view's own Guid is copied, so iView.Guid matches generatedView even if it held
            // another value before.
            iView.Guid = generatedView.Guid;
            iView.IDColumnName = iSmartObject.IDColumn;

            // Ancestor ID column names, root first, with the topmost replaced by InstanceID; see
            // GetParentIdNames.
            iView.ParentObjectMappingNames = GetParentIdNames(iSmartObject);

            iView.PrimaryColumnName = iSmartObject.PrimaryColumn;

            StoreControlsFieldsParameters(generatedView, iView, iSmartObject.RequiredProperties);
            // From here on, Deploy and the instance StoreControlsFieldsParameters overloads work
            // on this record.
            _iView = iView;
        }

        /// <summary>
        /// Same as StoreDetails for views with no IntermediateSmartObject: names and required
        /// properties are passed in, and no ID, primary or parent columns are set.
        /// </summary>
        protected void StoreDetailsNoSmartObject(View generatedView, IntermediateView iView, AppComponentType appComponentType, ViewType viewType, ViewSubType viewSubType, string friendlyName, string systemName, string objectName, List<string> requiredProperties)
        {
            iView.Category = iView.Category ?? _iApp.Category;
            iView.FriendlyName = friendlyName;
            iView.SystemName = systemName;
            iView.ViewType = viewType;
            iView.ViewSubType = viewSubType;
            iView.ObjectName = objectName;
            iView.Guid = generatedView.Guid;

            StoreControlsFieldsParameters(generatedView, iView, requiredProperties);
            this._iView = iView;
        }

        /// <summary>
        /// Fills the three name-to-Guid maps on iView from the view's controls, source fields and
        /// parameters. Each store keeps the first Guid seen for a name, so calling again adds only
        /// new names.
        /// </summary>
        internal static void StoreControlsFieldsParameters(View viewDefinition,  IntermediateView iView, List<string> requiredProperties)
        {
            StoreControls(viewDefinition, iView, requiredProperties);
            StoreFields(viewDefinition.Source, iView);
            StoreParameters(viewDefinition.Parameters, iView);
        }

        /// <summary>
        /// Instance shortcut over ViewDefinition and _iView, so both must already be set.
        /// </summary>
        internal void StoreControlsFieldsParameters(List<string> requiredProperties)
        {
            StoreControlsFieldsParameters(this.ViewDefinition, this._iView, requiredProperties);
        }

        /// <summary>
        /// Same with an empty required list, so RequiredControlIds gains nothing.
        /// </summary>
        internal void StoreControlsFieldsParameters()
        {
            StoreControlsFieldsParameters(this.ViewDefinition, this._iView, new List<string>());
        }

        internal static void StoreParameters(ViewParameterCollection parameters,  IntermediateView iView)
        {
            foreach (ViewParameter iParameter in parameters)
            {
                if (!iView.ParameterDefinitionIds.Keys.Contains(iParameter.Name))
                    iView.ParameterDefinitionIds.Add(iParameter.Name, iParameter.Guid);
            }
        }

        /// <summary>
        /// A view without a source leaves the field map unchanged.
        /// </summary>
        internal static void StoreFields(Source source, IntermediateView iView)
        {
            if (source != null)
            {
                foreach (Field iField in source.Fields)
                {
                    if (!iView.FieldDefinitionIds.Keys.Contains(iField.FieldName))
                        iView.FieldDefinitionIds.Add(iField.FieldName, iField.Guid);
                }
            }
        }

        /// <summary>
        /// Records server-side view rules by friendly name. It takes only events whose
        /// RuleFriendlyName contains "viewrule", whose SubFormGuid is empty and whose type is
        /// Server. A name already in EventDefinitionIds keeps its first Guid.
        /// </summary>
        internal static void StoreViewrules(View viewDefinition,  IntermediateView iView)
        {
            foreach (SourceCode.Forms.Authoring.Eventing.Event iEvent in viewDefinition.Events.Cast<SourceCode.Forms.Authoring.Eventing.Event>().Where(e => e.Properties.Contains("RuleFriendlyName") && e.Properties["RuleFriendlyName"].Contains("viewrule") && e.SubFormGuid == Guid.Empty && e.EventType == EventType.Server))
            {
                string ruleName = iEvent.Properties["RuleFriendlyName"];
                if (!iView.EventDefinitionIds.Keys.Contains(ruleName))
                    iView.EventDefinitionIds.Add(ruleName, iEvent.DefinitionGuid);
            }
        }
        
        /// <summary>
        /// Builds the control map in two passes. The first maps field-bound input controls by field
        /// name, maps controls whose names start with "hidden " by their own name, and fills
        /// RequiredControlIds. The second adds field controls still unmapped and, for a fixed list
        /// of control types, keys other controls by display name or name.
        /// </summary>
        internal static void StoreControls(View generatedView, IntermediateView iView, List<string> requiredPropertyNames)
        {
            foreach (Control iControl in generatedView.Controls)
            {
                // Generated labels are skipped by name: with FieldDisplayName "Due Date", names
                // containing "Due Date Label" or "Due Date Data Label" are left out, so the input
                // control is the one mapped to FieldName.
                if (iControl.Field != null && iControl.Name.IndexOf(iControl.Field.FieldDisplayName + " Label") == -1 && iControl.Name.IndexOf(iControl.Field.FieldDisplayName + " Data Label") == -1)
                {
                    if (!iView.ControlDefinitionIds.Keys.Contains(iControl.Field.FieldName))
                        iView.ControlDefinitionIds.Add(iControl.Field.FieldName, iControl.Guid);
                    foreach (string property in requiredPropertyNames)
                    {
                        if (iControl.Field.FieldName == property)
                        {
                            if (!iView.RequiredControlIds.Keys.Contains(property))
                            {
                                // A required control is recorded when the view has no Display row,
                                // or when the control is not in that row; controls inside a list's
                                // Display row are therefore never marked required.
                                if (GetBodyGridRow("Display", generatedView.Canvas) == null || GetDisplayRowControl(iControl.Guid, generatedView.Canvas) == null)
                                {
                                    iView.RequiredControlIds.Add(property, iControl.Guid);
                                }
                            }
                        }
                    }
                }
                else if (iControl.Name.IndexOf("hidden ") == 0)
                {
                    // Hidden helper controls are keyed by their own name, e.g. "hidden Status";
                    // IndexOf returning 0 means the name starts with that text.
                    if (!iView.ControlDefinitionIds.Keys.Contains(iControl.Name))
                        iView.ControlDefinitionIds.Add(iControl.Name, iControl.Guid);
                }
            }
            // Second pass: an unmapped field control that is not a plain "<display> Label" is
            // added by field name. This picks up "Data Label" controls that the first pass
            // skipped, when no input control claimed the field.
            foreach (Control iControl in generatedView.Controls)
            {
                if (iControl.Field != null && !iView.ControlDefinitionIds.Keys.Contains(iControl.Field.FieldName) && iControl.Name.IndexOf(iControl.Field.FieldDisplayName + " Label") == -1)
                    iView.ControlDefinitionIds.Add(iControl.Field.FieldName, iControl.Guid);
                else if (!iView.ControlDefinitionIds.Keys.Contains(iControl.DisplayName ?? iControl.Name))
                {
                    // Only these types are keyed, by DisplayName or by Name when DisplayName is
                    // null; labels, layout controls and other types stay out of the map.
                    switch (iControl.Type)
                    {
                        case "Picture":
                        case "DataLabel":
                        case "Button":
                        case "ToolBarButton":
                        case "DropDown":
                        case "RadioButtonList":
                        case "MultiSelectCheckBox":
                        case "TextBox":
                        case "Memo":
                            iView.ControlDefinitionIds.Add(iControl.DisplayName ?? iControl.Name, iControl.Guid);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Clones a template view and renames it into the app's namespace. The description and the
        /// internal and system flags are cleared so the copy is an ordinary view, and the clone's
        /// XML and preparation time go to the debug output.
        /// </summary>
        protected View CloneView(View viewOriginal)
        {
            Stopwatch swClone = _appCreator.DebugOutput.NewStopwatch();

            var clonedView = new View();
            // Cloning happens under the shared AppOverseer.CloneLock, so only one thread holding
            // that lock clones at a time.
            lock (AppOverseer.CloneLock)
            {
                clonedView = (View)viewOriginal.Clone();
            }

            // The fixed framework prefix is stripped from the template name and the app namespace
            // and system name are put in front. Example: NameSpace "Acme", SystemName "Orders" and
            // a template named with that prefix plus ".List" give "Acme.Orders.List".
            clonedView.Name = _iApp.NameSpace + "." + _iApp.SystemName + clonedView.Name.Replace("com.K2.App.Framework.Core", "");
            clonedView.DisplayName = clonedView.DisplayName;
            clonedView.Description = "";
            clonedView.IsInternal = false;
            clonedView.IsSystem = false;

            // The view's own control shares the view's Guid; when present it is renamed to the new
            // view name, as is the ControlName property below.
            if(clonedView.Controls.Contains(clonedView.Guid))
                clonedView.Controls[clonedView.Guid].Name = clonedView.Name;

            clonedView.Properties["ControlName"] = clonedView.Name;

            _appCreator.DebugOutput.WriteStringToDebugLog(ArtifactType.Artefact_View, clonedView.ToXml(), DebugOutput.GetCurrentMethod(), clonedView.Name, DebugOutput.GetLineNumber(), true);
            _appCreator.DebugOutput.WriteStopwatch("Prep Clone", clonedView.Name, swClone);

            return clonedView;
        }

        /// <summary>
        /// Adds a number or other typed parameter to the view and records its new Guid under the
        /// same name on iView, with no existing-key check.
        /// </summary>
        protected static void AddParameter(string name, ParameterDataType type, string DefaultValue, ViewParameterCollection parameters, IntermediateView iView)
        {
            iView.ParameterDefinitionIds.Add(name, parameters.Add(name, type, DefaultValue).Guid);
        }

        /// <summary>
        /// Only secondary components get extra parameters: one number parameter for each ancestor
        /// ID column from GetParentIdNames. InstanceID is skipped because GenerateView and
        /// CreateIntermediateView already add it. Example: names [InstanceID, BID] add only BID.
        /// </summary>
        protected void AddRelativeParameters(View generatedView, AppComponentType appComponentType, IntermediateView intermediateView, IntermediateSmartObject iSmartObject)
        {
            if (appComponentType == AppComponentType.AppSecondary)
            {
                List<string> relativeIds = GetParentIdNames(iSmartObject);
                foreach (string name in relativeIds)
                {
                    if (name != "InstanceID")
                        intermediateView.ParameterDefinitionIds.Add(name,
                            generatedView.Parameters.Add(name, ParameterDataType.Number, "").Guid);
                }
            }
        }

        /// <summary>
        /// Walks the ParentObject chain through the app model, collecting each ancestor's IDColumn,
        /// and stops at an empty parent name or an object the app does not know. The last ID
        /// collected is then replaced by "InstanceID" and the list reversed to run root first.
        /// Example: C under B under A, with ID columns BID and AID, collects [BID, AID]; dropping
        /// AID and adding InstanceID gives [BID, InstanceID], reversed to [InstanceID, BID]. No
        /// parent yields an empty list.
        /// </summary>
        protected List<string> GetParentIdNames(IntermediateSmartObject iSmartObject)
        {
            List<string> parentIdNames = new List<string>();
            string currentParent = iSmartObject.ParentObject;
            while (!string.IsNullOrEmpty(currentParent))
            {
                IntermediateSmartObject matchingISmartObject = _iApp.GetSmartObjectByObjectName(currentParent);
                if (matchingISmartObject == null)
                    break;
                parentIdNames.Add(matchingISmartObject.IDColumn);
                currentParent = matchingISmartObject.ParentObject;
            }
            if (parentIdNames.Count > 0)
            {
                parentIdNames.RemoveAt(parentIdNames.Count - 1);
                parentIdNames.Add("InstanceID");
                parentIdNames.Reverse();
            }
            return parentIdNames;
        }

        /// <summary>
        /// Turns the control mapped as "UniqueName" into a single-select user picker fed by a
        /// cloned UMUser source. A rule runs Get_Users asynchronously when the control resolves.
        /// Requires ControlDefinitionIds to hold "UniqueName" and iView.ISmartObject to be set;
        /// returns the new source.
        /// </summary>
        protected static Source UniqueNameToPicker(View generatedView, IntermediateView iView)
        {
            Control uniqueName = RuleHelper.GetControl(iView.ControlDefinitionIds["UniqueName"], generatedView.Controls);
            // The source is cloned for this control's Guid and added to the view's sources before
            // the control refers to its SourceID.
            Source pickerSource = ControlCreator.CloneSource("UMUser", uniqueName.Guid);
            generatedView.Sources.Add(pickerSource);
            // Renaming also rewrites events that name the old control and moves its map entry from
            // the field name to the new name; the "UniqueName" key is put back near the end.
            RenameControl(uniqueName, "UniqueName AddEdit Picker", generatedView.Events, iView.ControlDefinitionIds);
            uniqueName.Type = "Picker";
            uniqueName.Properties.Add("AssociationSO", pickerSource.SourceID.ToString());
            uniqueName.Properties.Add("AssociationMethod", "Get_Users");
            RuleHelper.SetListControlFilterProperty(uniqueName.Properties, false, new string[] { "FQN", "DisplayName" });
            uniqueName.Properties.Add("ValueProperty", "FQN");
            // The display template renders each user as DisplayName followed by FQN in
            // parentheses.
            FunctionExpression displayTemplateFunctionExpression = new FunctionExpression("Template");
            displayTemplateFunctionExpression.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Source, "DisplayName", ExpressionType.String));
            displayTemplateFunctionExpression.Parameters.Add(RuleHelper.StringValueExpression(" ("));
            displayTemplateFunctionExpression.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Source, "FQN", ExpressionType.String));
            displayTemplateFunctionExpression.Parameters.Add(RuleHelper.StringValueExpression(")"));
            uniqueName.Properties.Add("DisplayTemplate", displayTemplateFunctionExpression.ToXml());
            uniqueName.Properties.Add("AllowMultipleSelections", "false");
            // Builds Mid(CurrentUserFQN, "0", Find(CurrentUserFQN, ":") - 1) as a named control
            // expression; the resolve rule below feeds it into Get_Users as Label_Name.
            FunctionExpression leftFunctionExpression = new FunctionExpression("Find");
            leftFunctionExpression.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.User, "CurrentUserFQN", ExpressionType.String));
            leftFunctionExpression.Parameters.Add(RuleHelper.StringValueExpression(":"));
            FunctionExpression rightSubFunctionExpression = new FunctionExpression("Minus");
            rightSubFunctionExpression.Parameters.Add(leftFunctionExpression);
            rightSubFunctionExpression.Parameters.Add(RuleHelper.StringValueExpression("1"));
            FunctionExpression rightFunctionExpression = new FunctionExpression("Mid");
            rightFunctionExpression.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.User, "CurrentUserFQN", ExpressionType.String));
            rightFunctionExpression.Parameters.Add(RuleHelper.StringValueExpression("0"));
            rightFunctionExpression.Parameters.Add(rightSubFunctionExpression);
            ControlExpression onlineUserControlExpression = new ControlExpression("Get UMUser Label", rightFunctionExpression);
            generatedView.Expressions.Add(onlineUserControlExpression);
            iView.ExpressionDefinitionIds.Add("Get UMUser Label", onlineUserControlExpression.Guid);
            // The rule fires while the picker is resolving; its If handler runs Get_Users with the
            // label input and maps the source result back to the picker control.
            Event ruleEvent = RuleHelper.WhenControlIsResolving(RuleType.View, uniqueName.Guid, uniqueName.Name, generatedView.Guid, generatedView.Name);
            generatedView.Events.Add(ruleEvent);
            int hIndex = ruleEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            List<Mapping> inputMappings = new List<Mapping>
            {
                RuleHelper.CreateBasicMapping(MappingTargetType.ObjectProperty, "Label_Name", MappingSourceType.Expression, onlineUserControlExpression.Guid.ToString(), Guid.Empty)
            };
            List<Mapping> outputMappings = new List<Mapping>
            {
                RuleHelper.CreateBasicMapping(MappingTargetType.ControlAttribute, uniqueName.Guid.ToString(), MappingSourceType.Source, pickerSource.SourceID.ToString(), Guid.Empty)
            };
            // The call is marked asynchronous and tied to this picker and view through its
            // ControlID and ViewID properties.
            SourceCode.Forms.Authoring.Eventing.Action executeMethodAction = RuleHelper.ExecuteSmartObjectMethod(RuleType.View, "Get_Users", Guid.Parse(pickerSource.SourceID), inputMappings, outputMappings);
            executeMethodAction.Properties.Add("ControlID", uniqueName.Guid.ToString());
            executeMethodAction.Properties.Add("ViewID", iView.Guid.ToString());
            executeMethodAction.ExecutionType = ActionExecutionType.Asynchronous;
            ruleEvent.Handlers[hIndex].Actions.Add(executeMethodAction);
            // RenameControl moved the Guid to the new name, so the field-name key is restored for
            // lookups by "UniqueName"; the required map follows when UniqueName is a required
            // property.
            iView.ControlDefinitionIds["UniqueName"] = uniqueName.Guid;
            if (iView.ISmartObject.RequiredProperties.Contains("UniqueName"))
                iView.RequiredControlIds["UniqueName"] = uniqueName.Guid;
            return pickerSource;
        }

        /// <summary>
        /// Fills InputProperties with the properties a generated view should show. ApprovalStatus
        /// and PendingApproval are included unless the app is a List app with a workflow. Any other
        /// property is included when it is not internal and either lacks "ID" anywhere in its name
        /// or has a RelatedLookup. Example: CustomerID with a RelatedLookup is kept, OrderID
        /// without one is dropped.
        /// </summary>
        protected void ExcludeInternalProperties(ViewGenerator viewGenerator, IntermediateSmartObject iSmartObject)
        {
            foreach (IntermediateProperty property in iSmartObject.Properties)
            {
                var propertyName = property.Name;
                if (propertyName == "ApprovalStatus" || propertyName == "PendingApproval")
                {
                    if (_iApp.AppType != AppType.List || _iApp.Workflow == null)
                        viewGenerator.InputProperties.Add(property.Name);
                }
                else if (!IsInternal(property.Name) && (!property.Name.Contains("ID") || !string.IsNullOrEmpty(property.RelatedLookup)))
                {
                    viewGenerator.InputProperties.Add(property.Name);
                }
            }
            // If nothing qualified, the count rule adds a few fallback names.
            EnforceViewPropertyCount(viewGenerator.InputProperties, iSmartObject.Properties, iSmartObject.RequiredProperties);

        }

        /// <summary>
        /// Adds, in the order of the properties argument, each name that exists among the smart
        /// object's properties; unknown names are ignored, and the count rule applies if none
        /// matched.
        /// </summary>
        protected static void OptInProperties(ViewGenerator viewGenerator, IntermediateSmartObject iSmartObject, string[] properties)
        {
            foreach (string propertyName in properties)
            {
                foreach (IntermediateProperty property in iSmartObject.Properties)
                {
                    if (propertyName == property.Name)
                        viewGenerator.InputProperties.Add(property.Name.ToString());
                }
            }
            EnforceViewPropertyCount(viewGenerator.InputProperties, iSmartObject.Properties, iSmartObject.RequiredProperties);
        }

        /// <summary>
        /// Acts only on an empty list, adding up to four names that lack "ID", taking required
        /// properties first and then all properties in order. Example: with no required names and
        /// properties [OrderID, Notes, Amount, Due, Owner, Status], OrderID is skipped and Notes,
        /// Amount, Due and Owner are added; Status is not, since the count has reached four.
        /// </summary>
        protected static void EnforceViewPropertyCount(List<string> inputProperties, List<IntermediateProperty> iProperties, List<string> requiredProperties)
        {
            if (inputProperties.Count == 0)
            {
                
                int c = 0;
                foreach (string propertyName in requiredProperties)
                {
                    if (c >= 4)
                        break;
                    if (!propertyName.Contains("ID"))
                    {
                        inputProperties.Add(propertyName);
                        c++;
                    }
                }
                foreach (IntermediateProperty property in iProperties)
                {
                    if (c >= 4)
                        break;
                    if (!property.Name.Contains("ID"))
                    {
                        inputProperties.Add(property.Name);
                        c++;
                    }
                }
            }
        }

        /// <summary>
        /// Names the audit, state and workflow bookkeeping properties that are kept out of
        /// generated inputs and method mappings; ApprovalStatus and PendingApproval count as
        /// internal only in List apps.
        /// </summary>
        protected bool IsInternal(string name)
        {
            return
                name == "CreatedByUniqueName" || name == "CreatedByDisplayName" || name == "CreatedOn" ||
                name == "ModifiedByUniqueName" || name == "ModifiedByDisplayName" || name == "ModifiedOn" ||
                name == "IsDeleted" || name == "ApplicationReference" ||
                name == "State" || name == "Stage" || name == "CompletedOn" || name == "IsSubmitted" ||
                name == "ProcessInstanceID" || (this._iApp.AppType == AppType.List &&
                (name == "ApprovalStatus" || name == "PendingApproval"));
        }

        /// <summary>
        /// True when name equals one of the dictionary's keys; a linear scan with the same result
        /// as a key lookup.
        /// </summary>
        protected static bool IsViewParameter(string name, Dictionary<string, Guid> parameterIds)
        {
            bool b = false;
            foreach (string parameterName in parameterIds.Keys)
            {
                if (name == parameterName)
                {
                    b = true;
                    break;
                }
            }
            return b;
        }

        protected static Guid AddDataLabelToView(View generatedItemView, string controlName)
        {
            Control dataLabel = new Control();
            dataLabel.Name = controlName;
            dataLabel.Type = "DataLabel";
            dataLabel.Properties.Add("ControlName", controlName);
            dataLabel.Properties.Add("DataType", "Text");
            dataLabel.Properties.Add("LiteralVal", "false");
            dataLabel.Properties.Add("Width", "60");
            dataLabel.Properties.Add("IsVisible", "false");
            // Creates a hidden Text data label named controlName and places it in the first cell
            // of the first row of the body grid, so the body flow layout must hold a grid as its
            // first item. Returns the new control's Guid.
            generatedItemView.Controls.Add(dataLabel);
            ((FlowLayout)((SourceCode.Forms.Authoring.GridLayout)((FlowLayout)((SectionLayout)generatedItemView.Canvas.Layout).Sections.Cast<Section>().First(sec => sec.SectionType==SectionType.Body).Layout).Items[0].Layout).Rows[0].Cells[0].Layout).Items.AddControl(dataLabel);
            return dataLabel.Guid;
        }

        /// <summary>
        /// Adds a 2-pixel red groove left border to the given style and returns the same object, so
        /// a control's default style can be passed straight in.
        /// </summary>
        protected static Style StyleRequiredBorder(Style style)
        {
            style.Border.Left = new Border();
            style.Border.Left.Style = BorderStyle.Groove;
            style.Border.Left.Color = "#ff0000";
            style.Border.Left.Width = new Unit(2, UnitType.Pixel);
            return style;
        }

        /// <summary>
        /// For each smart object property, finds the first control bound to it and, if that control
        /// sits in a grid cell, adds a description data label to the view and to that cell. Text is
        /// filled from the property description only when showDescriptionInView is set; otherwise
        /// the label is still added. Properties without such a control are skipped. Returns the
        /// labels added.
        /// </summary>
        protected List<Control> AddDescriptionControls(IntermediateSmartObject iSmo, ControlCollection controls, Canvas canvas)
        {
            IEnumerable<Control> allControls = controls.Cast<Control>();
            List<Control> descriptionControls = new List<Control>();
            foreach (IntermediateProperty property in iSmo.Properties)
            {
                Control c = allControls.FirstOrDefault(c0 => c0.Field != null && c0.Field.FieldName == property.Name);
                if (c != null)
                {
                    GridCell parentCell = RuleHelper.GetParentCell(c.Guid, canvas);
                    if (parentCell != null)
                    {
                        Control despLabel = ControlCreator.CreateFieldDescriptionDataLabel(property.Name, _iApp.AppStyle.FieldDescriptionTextColor);
                        controls.Add(despLabel);
                        if (property.showDescriptionInView)
                            RuleHelper.OverwriteProperty("Text", property.Description, despLabel.Properties);
                        parentCell.Items.AddControl(despLabel);
                        descriptionControls.Add(despLabel);
                    }
                }
            }
            return descriptionControls;
        }

        /// <summary>
        /// Post-processes every control by type, marks required controls, turns on wrapping in the
        /// Display row and, for list views, sets a default sort on the load rule's GetList call.
        /// isReadOnly forces IsReadOnly on every control; isItemView separates item views from list
        /// views.
        /// </summary>
        protected void ApplyStandards(bool isItemView, bool isReadOnly, View viewDefinition, IntermediateView iView)
        {
            foreach (Control control in viewDefinition.Controls)
            {
                if (isReadOnly)
                    RuleHelper.OverwriteProperty("IsReadOnly", "true", control.Properties);
                switch (control.Type)
                {
                    case "TextArea":
                        // A read-only text area, either forced or already flagged IsReadOnly,
                        // becomes a wrapping full-width data label inside a 1-pixel groove border
                        // on all sides, with 5-pixel side padding. The handler added to "viewrule
                        // Load" puts a single space in it when blank, so that event must already
                        // exist. Editable text areas get six rows instead.
                        if (isReadOnly || control.Properties.Cast<Property>().Any(p => p.Name == "IsReadOnly" && p.Value.ToLower() == "true"))
                        {
                            control.Type = "DataLabel";
                            control.Properties.Add("Width", "100%");
                            control.Properties.Add("WrapText", "true");
                            Style style = RuleHelper.GetDefaultStyle(control.Styles);
                            style.Border.Top = new Border();
                            style.Border.Top.Color = _iApp.AppStyle.ReadOnlyTextAreaBorderColor;
                            style.Border.Top.Style = BorderStyle.Groove;
                            style.Border.Top.Width = new Unit(1, UnitType.Pixel);
                            style.Border.Bottom = new Border();
                            style.Border.Bottom.Color = _iApp.AppStyle.ReadOnlyTextAreaBorderColor;
                            style.Border.Bottom.Style = BorderStyle.Groove;
                            style.Border.Bottom.Width = new Unit(1, UnitType.Pixel);
                            style.Border.Left = new Border();
                            style.Border.Left.Color = _iApp.AppStyle.ReadOnlyTextAreaBorderColor;
                            style.Border.Left.Style = BorderStyle.Groove;
                            style.Border.Left.Width = new Unit(1, UnitType.Pixel);
                            style.Border.Right = new Border();
                            style.Border.Right.Color = _iApp.AppStyle.ReadOnlyTextAreaBorderColor;
                            style.Border.Right.Style = BorderStyle.Groove;
                            style.Border.Right.Width = new Unit(1, UnitType.Pixel);
                            style.Padding.Left = new Unit(5, UnitType.Pixel);
                            style.Padding.Right = new Unit(5, UnitType.Pixel);
                            style.BackgroundColor = _iApp.AppStyle.ReadOnlyTextAreaBackgroundColor;
                            RuleHelper.GetEventByRuleName("viewrule Load", viewDefinition.Events).Handlers.Add(AddTranferBlankSpaceDataLabel(control.Guid, viewDefinition.Guid));
                        }
                        else
                            RuleHelper.OverwriteProperty("Rows", "6", control.Properties);
                        break;
                    case "DataLabel":
                        // Hidden data labels, with IsVisible compared case-insensitively to
                        // "false", keep their size; visible ones wrap and take full width.
                        if (!control.Properties.Cast<Property>().Any(prop => prop.Name.ToLower() == "isvisible" && prop.Value.ToLower() == "false"))
                        {
                            RuleHelper.OverwriteProperty("WrapText", "true", control.Properties);
                            RuleHelper.OverwriteProperty("Width", "100%", control.Properties);
                        }

                        // In list views a Bool field's data label shows "Yes" or "No": an If
                        // expression compares the field to true, the Field property is removed,
                        // and the expression is bound in its place.
                        if (!isItemView && control.Field != null && control.Field.DataType == DataType.Bool)
                        {
                            SourceCode.Forms.Authoring.Filters.FunctionExpression ifExpression = new SourceCode.Forms.Authoring.Filters.FunctionExpression("If");
                            ifExpression.Parameters.Add(new Equals(new PropertyExpression(PropertyExpressionSourceType.ViewField, control.Field.Guid.ToString(), ExpressionType.String), RuleHelper.BooleanValueExpression(true)));
                            ifExpression.Parameters.Add(RuleHelper.StringValueExpression("Yes"));
                            ifExpression.Parameters.Add(RuleHelper.StringValueExpression("No"));
                            var formatExpression = new ControlExpression("Format " + control.Field.FieldDisplayName + " Values", ifExpression);
                            viewDefinition.Expressions.Add(formatExpression);
                            control.Properties.Remove(RuleHelper.GetProperty("Field", control.Properties));
                            control.Expression = formatExpression;
                        }
                        break;
                    case "Picker":
                        RuleHelper.OverwriteProperty("AllowMultipleSelections", "false", control.Properties);
                        break;
                    // Text boxes without a MaxLength get 100, and number text boxes also get the
                    // fixed validation pattern id.
                    case "TextBox":
                        if (!control.Properties.Contains("MaxLength"))
                            RuleHelper.OverwriteProperty("MaxLength", "100", control.Properties);
                        if (control.Properties.Contains("DataType") && control.Properties["DataType"] == "Number")
                        {
                            RuleHelper.OverwriteProperty("ValidationPattern", "3a39124a-1f42-44d2-88fd-ba77d446992e", control.Properties);
                        }
                        break;
                    // List-view header labels: Date and Money headers get one left-aligned style
                    // replacing any others, and the audit headers lose their suffix, e.g. "Created
                    // By Display Name" becomes "Created By".
                    case "Label":
                        if (!isItemView && control.Field != null)
                        {
                            if (control.Field.DataType == DataType.Date || control.Field.DataType == DataType.Money)
                            {
                                Style s = new Style();
                                s.TextAlign = TextAlign.Left;
                                control.Styles.Clear();
                                control.Styles.Add(s);
                            }
                            Property textProperty = RuleHelper.GetProperty("Text", control.Properties);
                            if (textProperty != null)
                            {
                                string text = textProperty.Value;
                                if (text == "Created By Display Name" || text == "Created By Unique Name" || text == "Modified By Display Name" || text == "Modified By Unique Name")
                                {
                                    textProperty.Value = textProperty.Value.Replace(" Display Name", "");
                                    textProperty.Value = textProperty.Value.Replace(" Unique Name", "");
                                }
                            }
                        }
                        break;
                }
            }
            // Required controls get the red left border unless the whole view is read-only or the
            // control is flagged IsReadOnly; every Guid in RequiredControlIds must resolve to a
            // control in this view.
            if (!isReadOnly)
            {
                foreach (Guid item in iView.RequiredControlIds.Values)
                {
                    Control requiredControl = RuleHelper.GetControl(item, viewDefinition.Controls);
                    if (!requiredControl.Properties.Cast<Property>().Any(p => p.Name == "IsReadOnly" && p.Value.ToLower() == "true"))
                        StyleRequiredBorder(RuleHelper.GetDefaultStyle(requiredControl.Styles));
                }
            }
            // In the Display row, cells holding exactly one item get WrapText on that control if
            // it has none yet; views without a Display row skip this.
            GridRow row = GetBodyGridRow("Display", viewDefinition.Canvas);
            if (row != null)
            {
                foreach (GridCell cell in row.Cells.Cast<GridCell>())
                {
                    if (cell.Items != null && cell.Items.Count == 1)
                    {
                        Control control = cell.Items.FirstOrDefault()?.Control;
                        if (control != null && !control.Properties.Contains("WrapText"))
                            control.Properties.Add("WrapText", "true");
                    }
                }
            }

            // List views only: the first load-rule handler holding a GetList action for this view
            // decides the sort. An existing Order leaves it unchanged. Otherwise the list sorts
            // ascending by the leftmost Display column's field, or else descending by CreatedOn;
            // with neither, no sort is added. Example: a first column bound to Title gives Title
            // ascending.
            if (!isItemView)
            {
                Event viewLoadEvent = RuleHelper.GetEventByRuleName("viewrule Load", viewDefinition.Events);
                if (viewLoadEvent != null)
                {
                    SourceCode.Forms.Authoring.Eventing.Action getListAction = null;
                    foreach (Handler handler in viewLoadEvent.Handlers)
                    {
                        // Matches an action whose Method is GetList, whose ViewID is this view's
                        // Guid and whose Location is View; any missing property fails the match.
                        getListAction = handler.Actions.Cast<SourceCode.Forms.Authoring.Eventing.Action>().FirstOrDefault(a =>
                        {
                            if (a.Properties.Contains("Method") && a.Properties.Get("Method").Value == "GetList" && a.Properties.Contains("ViewID"))
                                if (a.Properties.Get("ViewID").Value == viewDefinition.Guid.ToString() && a.Properties.Contains("Location"))
                                    return a.Properties.Get("Location").Value == "View";
                            return false;
                        });
                        if (getListAction != null)
                        {
                            if(getListAction.Properties.Contains("Order"))
                                break;
                            string fieldName = GetLeftmostColumnField(viewDefinition);
                            if(!string.IsNullOrEmpty(fieldName))
                            {
                                RuleHelper.SortBy(getListAction.Properties, PropertyExpressionSourceType.Source, fieldName, SortDirection.Ascending);
                                return;
                            }
                            Field createdOnField = viewDefinition.Source.Fields.Cast<Field>().FirstOrDefault(f => f.FieldName == "CreatedOn");
                            if (createdOnField == null)
                                break;
                            RuleHelper.SortBy(getListAction.Properties,
                            PropertyExpressionSourceType.Source,
                            createdOnField.FieldName,
                            SortDirection.Descending);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Field name of the first item in the first cell of the Display row; null when there is no
        /// cell or that control has no field. The view must have a Display row.
        /// </summary>
        private static string GetLeftmostColumnField(View listViewDefinition)
        {
            GridRow row = GetBodyGridRow("Display", listViewDefinition.Canvas);
            GridCell cell = row.Cells.Cast<GridCell>().FirstOrDefault();
            return cell?.Items[0]?.Control?.Field?.FieldName;
        }

        /// <summary>
        /// Renames a control and its ControlName property, rewrites event source names and rule
        /// names equal to the old name, and re-keys its controlIds entry from the field name to the
        /// new name. The control must be bound to a field; an absent entry is left alone.
        /// </summary>
        protected static void RenameControl(Control control, string name, EventCollection events, Dictionary<string, Guid> controlIds)
        {
            string oldName = control.Name;
            control.Name = name;
            control.DisplayName = name;
            control.Properties["ControlName"] = name;
            foreach (SourceCode.Forms.Authoring.Eventing.Event iEvent in events)
            { 
                if (iEvent.SourceName == oldName)
                    iEvent.SourceName = name;
                if (iEvent.SourceDisplayName == oldName)
                    iEvent.SourceDisplayName = name;
                // Names are compared whole, so a rule whose name only contains the old name is
                // unchanged.
                if (iEvent.Properties["RuleFriendlyName"] == oldName)
                    iEvent.Properties["RuleFriendlyName"] = name;
                if (iEvent.Properties["RuleName"] == oldName)
                    iEvent.Properties["RuleName"] = name;
            }
            if (controlIds.ContainsKey(control.Field.FieldName))
            {
                Guid eventDefinitionId = controlIds[control.Field.FieldName];
                controlIds.Remove(control.Field.FieldName);
                controlIds.Add(name, eventDefinitionId);
            }
        }

        /// <summary>
        /// Empties a view down to its View and Form controls and rebuilds the canvas as a single
        /// body section with a flow layout. Data-sourced events are removed, and Init actions that
        /// map from any control attribute are dropped along with those controls. The new body
        /// section control shares the section's Guid.
        /// </summary>
        public static void ResetCanvas(ControlCollection controls, EventCollection events, Canvas canvas)
        {
            // Controls, events and actions are gathered first and removed after each loop, so no
            // collection changes while it is being enumerated.
            List<Control> controlsToRemove = new List<Control>();
            foreach (Control iControl in controls)
                if (iControl.Type != "View" && iControl.Type != "Form")
                    controlsToRemove.Add(iControl);
            foreach (Control iControlToRemove in controlsToRemove)
                controls.Remove(iControlToRemove);

            List<SourceCode.Forms.Authoring.Eventing.Event> eventsToRemove = new List<SourceCode.Forms.Authoring.Eventing.Event>();
            foreach (SourceCode.Forms.Authoring.Eventing.Event iEvent in events)
            {
                if (iEvent.SourceType == EventSourceType.Data)
                    eventsToRemove.Add(iEvent);
                if (iEvent.Name == "Init")
                {
                    foreach (Handler handler in iEvent.Handlers)
                    {
                        List<SourceCode.Forms.Authoring.Eventing.Action> actionsToRemove = new List<SourceCode.Forms.Authoring.Eventing.Action>();
                        foreach (SourceCode.Forms.Authoring.Eventing.Action action in handler.Actions)
                        {
                            if (action.Parameters.Cast<Mapping>().Any(map => map.SourceType == MappingSourceType.ControlAttribute))
                                actionsToRemove.Add(action);
                        }
                        foreach (SourceCode.Forms.Authoring.Eventing.Action actionToRemove in actionsToRemove)
                            handler.Actions.Remove(actionToRemove);
                    }
                }
            }
            foreach (SourceCode.Forms.Authoring.Eventing.Event eventToRemove in eventsToRemove)
                events.Remove(eventToRemove);
            
            canvas.Layout = new SectionLayout();
            var bodySection = ((SectionLayout)canvas.Layout).Sections.Add(SectionType.Body);
            bodySection.Layout = new FlowLayout();
            var bodySectionControl = new Control("Body Section", "Section");
            bodySectionControl.Properties.Add("Type", "Body");
            bodySectionControl.Properties.Add("ControlName", bodySectionControl.Name);
            bodySectionControl.SetGuid(bodySection.Guid);
            controls.Add(bodySectionControl);
        }

        /// <summary>
        /// Gets or creates the view's Init event and removes its GetList action through the
        /// overload.
        /// </summary>
        protected static void RemoveDefaultGetListFromInit(View generatedView)
        {
            RemoveDefaultGetListFromInit(RuleHelper.GetOrCreateInitEvent(RuleType.View, generatedView.Name,
                generatedView.Guid, generatedView.Events));
        }

        /// <summary>
        /// Removes the action RuleHelper finds with Method GetList from its own handler; no match
        /// leaves the event unchanged.
        /// </summary>
        protected static void RemoveDefaultGetListFromInit(SourceCode.Forms.Authoring.Eventing.Event eventInit)
        {
            var getListAction = RuleHelper.GetActionWithSpecificProperty("Method", "GetList", eventInit);
            if (getListAction != null)
            {
                getListAction.Handler.Actions.Remove(getListAction);
            }
        }

        /// <summary>
        /// Returns the body section's flow layout; the canvas layout must be a SectionLayout with a
        /// body section, otherwise the casts or First throw.
        /// </summary>
        public static FlowLayout GetFlowLayout(Canvas canvas)
        {
            return (FlowLayout)((SectionLayout)canvas.Layout).Sections.Cast<Section>().First(sec => sec.SectionType==SectionType.Body).Layout;
        }

        /// <summary>
        /// The first item of the body flow layout is taken to hold the body grid.
        /// </summary>
        public static SourceCode.Forms.Authoring.GridLayout GetBodyGridLayout(Canvas canvas)
        {
            return ((SourceCode.Forms.Authoring.GridLayout)GetFlowLayout(canvas).Items[0].Layout);
        }

        /// <summary>
        /// Returns the first control of the Display-row cell holding a control with this name, or
        /// null; that is the named control when it comes first in its cell. The Display row must
        /// exist.
        /// </summary>
        public static Control GetDisplayRowControl(string name, Canvas canvas)
        {
            foreach (GridCell cell in GetBodyGridRow("Display", canvas).Cells)
            {
                if (cell.Items.Any(item => item.Control.Name == name))
                return cell.Items[0].Control;
            }
            return null;
        }

        /// <summary>
        /// Same search by Guid; StoreControls uses it as a presence test for a control in the
        /// Display row.
        /// </summary>
        public static Control GetDisplayRowControl(Guid guid, Canvas canvas)
        {
            foreach (GridCell cell in GetBodyGridRow("Display", canvas).Cells)
            {
                if (cell.Items.Any(item => item.Control.Guid == guid))
                    return cell.Items[0].Control;
            }
            return null;
        }

        /// <summary>
        /// Returns the Display-row control bound to fieldName, searching every item of every cell,
        /// or null.
        /// </summary>
        public static Control GetDisplayRowControl(Canvas canvas, string fieldName)
        {
            FlowItem item = GetBodyGridRow("Display", canvas).Cells.Cast<GridCell>().SelectMany(cell => cell.Items).FirstOrDefault(item0 => item0.Control.Field != null && item0.Control.Field.FieldName == fieldName);
            if (item != null)
                return item.Control;
            return null;
        }

        /// <summary>
        /// Finds the body grid row whose Template property equals templateType, e.g. "Display", or
        /// null when none matches.
        /// </summary>
        public static GridRow GetBodyGridRow(string templateType, Canvas canvas)
        {
            foreach (GridRow row in GetBodyGridLayout(canvas).Rows)
            {
                if(row.Properties.Cast<Property>().Any(prop => prop.Name == "Template" && prop.Value == templateType))
                    return row;
            }
            return null;
        }

        /// <summary>
        /// Inserts a toolbar section ahead of the body section and builds a toolbar table inside it
        /// with one Display row and one cell, each paired with a Control whose Guid matches its
        /// layout element. Returns the cell's flow layout for toolbar controls.
        /// </summary>
        protected static FlowLayout CreateToolbar(Canvas canvas, ControlCollection controls)
        {
            SectionLayout sectionLayout = (SectionLayout)canvas.Layout;
            Section bodySection = sectionLayout.Sections.Cast<Section>().First(sec => sec.SectionType==SectionType.Body);
            // The body section is removed and re-added after the toolbar section is created, so
            // the toolbar comes first in section order.
            sectionLayout.Sections.Remove(bodySection);
            Section toolBarSection = sectionLayout.Sections.Add(SectionType.ToolBar);
            sectionLayout.Sections.Add(bodySection);
            FlowLayout toolBarSectionLayout = toolBarSection.Layout as FlowLayout;
            Control toolBarSectionControl = new Control
            {
                Type = "Section", 
                Name = "Section Name"
            };
            // SetGuid links each layout element to the control that represents it in the controls
            // collection.
            toolBarSectionControl.SetGuid(toolBarSection.Guid);
            controls.Add(toolBarSectionControl);
            Control toolBarControl = new Control
            {
                Type = "ToolbarTable",
                Name = "Toolbar Table"
            };
            controls.Add(toolBarControl);
            toolBarSectionLayout.Items.Add(new FlowItem(toolBarControl)
            {
                Layout = new SourceCode.Forms.Authoring.GridLayout()
            });
            GridRow toolBarRow = ((SourceCode.Forms.Authoring.GridLayout) toolBarSectionLayout.Items[0].Layout).Rows.Add();
            Control toolBarRowControl = new Control();
            toolBarRowControl.Properties.Add("Template", "Display");
            toolBarRowControl.Type = "Row";
            toolBarRowControl.Name = "Row Name";
            toolBarRowControl.SetGuid(toolBarRow.Guid);
            controls.Add(toolBarRowControl);
            GridCell toolBarCell = toolBarRow.Cells.Add();
            Control toolBarCellControl = new Control
            {
                Type = "Cell",
                Name = "Cell Name"
            };
            toolBarCellControl.SetGuid(toolBarCell.Guid);
            controls.Add(toolBarCellControl);
            FlowLayout toolBarCellLayout = new FlowLayout();
            toolBarCell.Layout = toolBarCellLayout;
            return toolBarCellLayout;
        }

        /// <summary>
        /// Adds the controls to the view first, then builds the toolbar and places them in its
        /// single cell in list order.
        /// </summary>
        protected static void AddToolbarControls(View generatedView, List<Control> controls)
        {
            foreach (Control control in controls)
            {
                generatedView.Controls.Add(control);
            }

            FlowItemCollection toolbarSectionLayout = CreateToolbar(generatedView.Canvas, generatedView.Controls).Items;
            foreach (Control control in controls)
            {
                toolbarSectionLayout.AddControl(control);
            }
        }

        /// <summary>
        /// Adds an unbound "viewrule Load" with an empty If handler and removes the default GetList
        /// from Init. Init's last conditionless handler then executes the new rule, so loading runs
        /// through "viewrule Load". Returns the rule so callers can add actions to it.
        /// </summary>
        protected static SourceCode.Forms.Authoring.Eventing.Event AddViewruleLoad(string viewName, Guid viewId, EventCollection events)
        {
            SourceCode.Forms.Authoring.Eventing.Event viewruleLoad = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Load", viewName, viewId);
            events.Add(viewruleLoad);
            viewruleLoad.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            SourceCode.Forms.Authoring.Eventing.Event initEvent = RuleHelper.GetOrCreateInitEvent(RuleType.View, viewName, viewId, events);
            RemoveDefaultGetListFromInit(initEvent);
            RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, initEvent).Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, viewruleLoad.DefinitionGuid));
            return viewruleLoad;
        }

        /// <summary>
        /// Adds "viewrule Refresh", whose single If handler first transfers empty values into each
        /// listed control and then executes "viewrule Load"; that rule must already be in events.
        /// </summary>
        protected static SourceCode.Forms.Authoring.Eventing.Event AddViewruleRefresh(string viewName, Guid viewId, EventCollection events, List<Guid> controlsToClear)
        {
            SourceCode.Forms.Authoring.Eventing.Event viewruleRefresh = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Refresh", viewName, viewId);
            events.Add(viewruleRefresh);
            var cancelMapping = new List<Mapping>();
            foreach (Guid guid in controlsToClear)
            {
                cancelMapping.Add(RuleHelper.CreateValueMapping(MappingTargetType.ControlAttribute, guid.ToString(), string.Empty));
            }
            Handler handler = RuleHelper.NewIfHandler(RuleType.View);
            viewruleRefresh.Handlers.Add(handler);
            handler.Actions.Add(RuleHelper.TransferData(RuleType.View, viewId, cancelMapping));
            handler.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, RuleHelper.GetEventByRuleName("viewrule Load", events).DefinitionGuid));
            return viewruleRefresh;
        }

        /// <summary>
        /// Adds a click rule for the control named controlName that executes the rule named
        /// unboundRuleName, looking both up in iView's maps, and records the click rule under its
        /// friendly name. Both names must be present.
        /// </summary>
        protected static SourceCode.Forms.Authoring.Eventing.Event AddUnboundRuleToButtonClick(IntermediateView iView, string controlName, string unboundRuleName)
        {
            var rule = RuleHelper.WhenControlClicked(RuleType.View, iView.Guid, iView.SystemName, iView.ControlDefinitionIds[controlName], controlName);
            int hIndex = rule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            rule.Handlers[hIndex].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, iView.EventDefinitionIds[unboundRuleName]));
            iView.EventDefinitionIds.Add(rule.Properties["RuleFriendlyName"], rule.DefinitionGuid);
            return rule;
        }

        /// <summary>
        /// Overload taking the control and the target rule's definition Guid directly; nothing is
        /// recorded in any map.
        /// </summary>
        protected static SourceCode.Forms.Authoring.Eventing.Event AddUnboundRuleToButtonClick(Control control, Guid eventDefinitionId, Guid targetId, string targetName)
        {
            var rule = RuleHelper.WhenControlClicked(RuleType.View, targetId, targetName, control);
            int hIndex = rule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            rule.Handlers[hIndex].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, eventDefinitionId));
            return rule;
        }

        /// <summary>
        /// Builds an If handler whose condition tests the control for blank and whose action
        /// transfers a single space into it; ApplyStandards adds it to "viewrule Load" for
        /// read-only text areas turned into data labels.
        /// </summary>
        protected static Handler AddTranferBlankSpaceDataLabel(Guid controlID, Guid viewID)
        {
            SourceCode.Forms.Authoring.Eventing.Handler blankTransferHandler = RuleHelper.NewIfHandler(RuleType.View);

            SourceCode.Forms.Authoring.Eventing.Condition blankControlCondition = new SourceCode.Forms.Authoring.Eventing.Condition();
            blankControlCondition.Properties.Add("Location", "View");
            blankControlCondition.Properties.Add("Name", "SimpleBlankControlCondition");

            SourceCode.Forms.Authoring.Filters.IsBlank Isblank = new SourceCode.Forms.Authoring.Filters.IsBlank();
            SourceCode.Forms.Authoring.Filters.PropertyExpression LeftPropertxExpression = new SourceCode.Forms.Authoring.Filters.PropertyExpression();
            LeftPropertxExpression.SourceID = controlID.ToString();
            LeftPropertxExpression.SourceType = SourceCode.Forms.Authoring.Filters.PropertyExpressionSourceType.Control;
            LeftPropertxExpression.ExpressionType = SourceCode.Forms.Authoring.Filters.ExpressionType.String;

            Isblank.Operands.Add(LeftPropertxExpression);

            blankControlCondition.Expressions.Add(Isblank);


            SourceCode.Forms.Authoring.Eventing.Action Transfer = new SourceCode.Forms.Authoring.Eventing.Action();
            Transfer.Properties.Add("Location", "View");
            Transfer.Properties.Add("ViewID", viewID.ToString());
            Transfer.ActionType = SourceCode.Forms.Authoring.Eventing.ActionType.Transfer;

            // The mapping writes the literal " " from the source collection into the control
            // attribute.
            Transfer.Parameters.Add(new SourceCode.Forms.Authoring.Eventing.Mapping()
            {
                SourceID = "Sources",
                SourceType = SourceCode.Forms.Authoring.Eventing.MappingSourceType.SourceCollection,
                TargetID = controlID.ToString(),
                TargetType = SourceCode.Forms.Authoring.Eventing.MappingTargetType.ControlAttribute,

                SourceValue = " "
            });

            blankTransferHandler.Conditions.Add(blankControlCondition);
            blankTransferHandler.Actions.Add(Transfer);

            return blankTransferHandler;
        }

        /// <summary>
        /// Builds the inputs for a save call: IsDeleted comes from its view field, and every other
        /// field goes through AddMethodMapping, which sets Modified values from system variables
        /// and skips the other internal fields such as the Created ones.
        /// </summary>
        protected void AddSaveMethodMappings(FieldCollection fields, Dictionary<string, Guid> parameterIds, SourceCode.Forms.Authoring.Eventing.MappingCollection actionParameters)
        {
            foreach (Field iField in fields)
            {
                if (iField.FieldName == "IsDeleted")
                    actionParameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, iField.FieldName, MappingSourceType.ViewField, iField.Guid.ToString(), Guid.Empty));
                else
                    AddMethodMapping(iField, parameterIds, actionParameters);
            }
        }

        /// <summary>
        /// Builds the inputs for a create call: IsDeleted is sent as "No", and the Created fields
        /// come from the current user and date. The ID column is never sent as an input; when the
        /// view has a parameter with that name, the returned ID is mapped back into it as a result.
        /// Other fields go through AddMethodMapping.
        /// </summary>
        protected void AddCreateMethodMappings(FieldCollection fields, Dictionary<string, Guid> parameterIds, SourceCode.Forms.Authoring.Eventing.MappingCollection actionParameters, SourceCode.Forms.Authoring.Eventing.MappingCollection actionResults, string idColumnName)
        {
            foreach (Field iField in fields)
            {
                switch(iField.FieldName)
                {
                   case "IsDeleted":
                        actionParameters.Add(RuleHelper.CreateValueMapping(MappingTargetType.Parameter, iField.FieldName, "No"));
                        break;
                    case "CreatedByUniqueName":
                        actionParameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, iField.FieldName, MappingSourceType.SystemVariable, SystemVariable.CurrentUserFQN.ToString(), Guid.Empty));
                        break;
                    case "CreatedByDisplayName":
                       actionParameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, iField.FieldName, MappingSourceType.SystemVariable, SystemVariable.CurrentUserDisplayName.ToString(), Guid.Empty));
                        break;
                    case "CreatedOn":
                        actionParameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, iField.FieldName, MappingSourceType.SystemVariable, SystemVariable.CurrentDate.ToString(), Guid.Empty));
                        break;
                    default:
                        if (iField.FieldName != idColumnName)
                        {
                            AddMethodMapping(iField, parameterIds, actionParameters);
                        }
                        else if (IsViewParameter(iField.FieldName, parameterIds))
                        {
                            actionResults.Add(RuleHelper.CreateBasicMapping(MappingTargetType.ViewParameter, idColumnName, MappingSourceType.ServiceObjectExecuteMethodResult, idColumnName, Guid.Empty));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Chooses each field's input source: Modified fields from system variables, internal
        /// fields skipped, fields named like a view parameter from that parameter, the app's
        /// primary ID from InstanceID, and anything else from the view field. Example: with
        /// parameters InstanceID and BID, field BID maps from the BID parameter.
        /// </summary>
        protected void AddMethodMapping(Field field, Dictionary<string, Guid> parameterIds, SourceCode.Forms.Authoring.Eventing.MappingCollection actionMappings)
        {
            switch(field.FieldName)
            {
                case "ModifiedByUniqueName":
                    actionMappings.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, field.FieldName, MappingSourceType.SystemVariable, SystemVariable.CurrentUserFQN.ToString(), Guid.Empty));
                    break;
                case "ModifiedByDisplayName":
                    actionMappings.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, field.FieldName, MappingSourceType.SystemVariable, SystemVariable.CurrentUserDisplayName.ToString(), Guid.Empty));
                    break;
                case "ModifiedOn":
                    actionMappings.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, field.FieldName, MappingSourceType.SystemVariable, SystemVariable.CurrentDate.ToString(), Guid.Empty));
                    break;
                default:
                    // Reached only for fields not handled above, so the Created fields, IsDeleted
                    // and the state and workflow fields get no mapping here.
                    if (IsInternal(field.FieldName))
                        break;
                    if (IsViewParameter(field.FieldName, parameterIds))
                        actionMappings.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, field.FieldName, MappingSourceType.ViewParameter, field.FieldName, Guid.Empty));
                    else if (field.FieldName == _iApp.GetPrimaryIdName())
                        actionMappings.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, field.FieldName, MappingSourceType.ViewParameter, "InstanceID", Guid.Empty));
                    else
                        actionMappings.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, field.FieldName, MappingSourceType.ViewField, field.Guid.ToString(), Guid.Empty));
                    break;
            }
        }

        /// <summary>
        /// Adds "viewrule Enable Items" for a list type. ReadOnly enables only the View button,
        /// Approval enables Edit, Delete and View, and any other type enables Edit and Delete.
        /// AddDisableItems applies the same choice with disabling.
        /// </summary>
        protected static SourceCode.Forms.Authoring.Eventing.Event AddEnableItems(IntermediateView iView, ListViewType type)
        {
            bool hasEditDeleteButtons = type != ListViewType.ReadOnly;
            bool hasViewButton = type == ListViewType.ReadOnly || type == ListViewType.Approval;

            return AddEnableOrDisableItems(true, iView, hasEditDeleteButtons, hasViewButton);
        }

        protected static SourceCode.Forms.Authoring.Eventing.Event AddDisableItems(IntermediateView iView, ListViewType type)
        {
            bool hasEditDeleteButtons = type != ListViewType.ReadOnly;
            bool hasViewButton = type == ListViewType.ReadOnly || type == ListViewType.Approval;

            return AddEnableOrDisableItems(false, iView, hasEditDeleteButtons, hasViewButton);
        }

        /// <summary>
        /// Adds one If handler with enable or disable actions for the toolbar buttons looked up by
        /// name, which must exist in ControlDefinitionIds for the chosen flags, and records the
        /// rule under its RuleName.
        /// </summary>
        protected static SourceCode.Forms.Authoring.Eventing.Event AddEnableOrDisableItems(bool enableItems, IntermediateView iView, bool hasEditDeleteButtons, bool hasViewButton)
        {
            string enableOrDisable = enableItems ? "Enable" : "Disable";
            var rule = RuleHelper.NewUnboundRule(RuleType.View, "viewrule " + enableOrDisable + " Items", iView.SystemName, iView.Guid);
            int hIndex = rule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            if (hasEditDeleteButtons)
            {
                rule.Handlers[hIndex].Actions.Add(RuleHelper.EnableDisableControl(RuleType.View, iView.ControlDefinitionIds["Edit ToolBar Button"], enableItems, iView.Guid));
                rule.Handlers[hIndex].Actions.Add(RuleHelper.EnableDisableControl(RuleType.View, iView.ControlDefinitionIds["Delete ToolBar Button"], enableItems, iView.Guid));
            }
            if (hasViewButton)
            {
                rule.Handlers[hIndex].Actions.Add(RuleHelper.EnableDisableControl(RuleType.View, iView.ControlDefinitionIds["View ToolBar Button"], enableItems, iView.Guid));
            }
            iView.EventDefinitionIds.Add(rule.Properties["RuleName"], rule.DefinitionGuid);
            return rule;
        }

        /// <summary>
        /// Variant for an explicit list of control Guids; the rule is returned without being added
        /// to any events or map, so the caller attaches it.
        /// </summary>
        protected static SourceCode.Forms.Authoring.Eventing.Event AddEnableOrDisableItems(bool enableItems, List<Guid> controlIds, string viewName, Guid viewId)
        {
            string enableOrDisable = enableItems ? "Enable" : "Disable";
            var rule = RuleHelper.NewUnboundRule(RuleType.View, "viewrule " + enableOrDisable + " Items", viewName, viewId);
            Handler handler = RuleHelper.NewIfHandler(RuleType.View);
            rule.Handlers.Add(handler);
            foreach (Guid guid in controlIds)
            {
                handler.Actions.Add(RuleHelper.EnableDisableControl(RuleType.View, guid, enableItems, viewId));
            }
            return rule;
        }

        /// <summary>
        /// Puts the validation control's own attribute first in the source mappings, then wraps the
        /// whole collection as raw XML in a mapping that targets that control.
        /// </summary>
        public static SourceCode.Forms.Authoring.Eventing.Mapping CreateValidationMapping(Guid validationControlId, SourceCode.Forms.Authoring.Eventing.SourceMappingCollection smc)
        {
            smc.Insert(0, RuleHelper.CreateBasicSourceMapping(SourceCode.Forms.Authoring.Eventing.MappingSourceType.ControlAttribute, validationControlId.ToString(), Guid.Empty));
            return RuleHelper.CreateRawValueMapping(SourceCode.Forms.Authoring.Eventing.MappingTargetType.ControlAttribute, validationControlId.ToString(), RuleHelper.SourceMappingToXml(smc));
        }

        /// <summary>
        /// Wraps a single source mapping in a new collection owned by a fresh Mapping before the
        /// main overload prepends the control attribute.
        /// </summary>
        public static SourceCode.Forms.Authoring.Eventing.Mapping CreateValidationMapping(Guid validationControlId, SourceCode.Forms.Authoring.Eventing.SourceMapping sourceMapping)
        {
            SourceCode.Forms.Authoring.Eventing.SourceMappingCollection smc = new SourceCode.Forms.Authoring.Eventing.SourceMappingCollection(new SourceCode.Forms.Authoring.Eventing.Mapping());
            smc.Add(sourceMapping);
            return CreateValidationMapping(validationControlId, smc);
        }

        /// <summary>
        /// Lets RuleHelper add the validation group handlers, then appends to the last handler a
        /// transfer whose mapping comes from CreateValidationMapping; the handlers collection must
        /// not be empty after that call.
        /// </summary>
        public static void CreateValidationGroupActionHandlers(Guid validationControlId, SourceCode.Forms.Authoring.Eventing.HandlerCollection handlers, Guid artifactId, string validationTargetName, ValidationGroup validationGroup, ValidationGroupCollection validationGroups)
        {
            SourceCode.Forms.Authoring.Eventing.SourceMapping sourceMapping = RuleHelper.CreateValidationGroupActionHandlers(
                RuleType.View, handlers, artifactId, validationTargetName, validationGroup, validationGroups
                );
            handlers[handlers.Count - 1].Actions.Add(RuleHelper.TransferData(RuleType.View, artifactId,
                CreateValidationMapping(validationControlId, sourceMapping)));
        }
    }
}
