/*
 * Hosts the WPF visual editor for one SmartObjectDefinition and keeps its grid view in step with
 * it. Initialize must run first: it hooks the definition's events and the component change
 * service, makes sure a grid view exists, and, for a definition with no properties and no methods,
 * fetches a default service instance. When the change service reports the definition and then its
 * grid view being added, the heading section and the grid designer are built into a three-row
 * inner grid. Item add and remove events mirror properties, methods and execution blocks into the
 * current grid view. Renaming the display name starts a background pass that renames associations
 * in other project files. Dispose unhooks everything that Initialize hooked.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Utilities;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Plugins;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.SmartObjects.Management;
using SourceCode.EnvironmentSettings.Client;
using IDShared = SourceCode.SmartObjects.Designer.Shared;

namespace SourceCode.SmartObjects.VisualDesigners
{
    /// <summary>
    /// Canvas that owns the heading section and the grid designer, forwards toolbar and keyboard
    /// commands to them, and resizes them to follow the hosting SODDesigner.
    /// </summary>
    public class SODContentDesigner : Canvas, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Created in Initialize; GetDefaultServiceInstance opens and closes its connection, and
        /// Dispose closes it again if it is still set.
        /// </summary>
        private SmartObjectManagementServer _server;
        /// <summary>
        /// True when the definition had no methods and no properties at Initialize;
        /// InitializeMainDesigner clears it after creating the object, so
        /// InitializeGridViewDesigner takes its new-object branch only if it runs before that.
        /// </summary>
        private bool _isNewSO;
        private SmartObjectDefinition _soDef;
        /// <summary>
        /// Set only for new definitions, and null if GetDefaultServiceInstance failed; a new
        /// definition with a null instance makes both inner initializers return without building
        /// anything.
        /// </summary>
        private ServiceInstance _svcInstance;
        private HeadingSection _soHeading;
        private SOContentGridDesigner _gridDesigner;
        private Grid _innerGrid;
        /// <summary>
        /// Armed by Ctrl+A in OnPreviewKeyDown so that a following Ctrl+P, Ctrl+T or Ctrl+C acts as
        /// the second key of a chord.
        /// </summary>
        private bool _isControlDown;
        private SODDesigner _designer;
        private bool _showTopToolbar;
        private bool _isAdvanced;
        /// <summary>
        /// Lower bounds applied in des_SizeChanged; the canvas never shrinks below 760 by 500 even
        /// if the hosting designer does.
        /// </summary>
        private const int MinDesignerHeight = 500;
        private const int MinDesignerWidth = 760;
        private bool _isDisposed;
        /// <summary>
        /// Old and new display names captured in Metadata_PropertyChanged and read later by
        /// UpdateProjectAssociations on the async window's work callback.
        /// </summary>
        private string _oldNameValue = String.Empty;
        private string _newNameValue = String.Empty;

        #endregion

        #region Internal Properties

        /// <summary>
        /// Null until Initialize has been given a SmartObjectDefinition.
        /// </summary>
        internal SmartObjectManagementServer Server
        {
            get { return _server; }
        }

        /// <summary>
        /// Only set for new definitions; for existing definitions it stays null.
        /// </summary>
        internal ServiceInstance SvcInstance
        {
            get { return _svcInstance; }
        }

        #endregion

        #region Constructors

        public SODContentDesigner()
        {

        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Raised by the designer's component change service; the definition builds the heading and
        /// inner grid, and a grid view adds its designer into that grid, so the definition must
        /// arrive first or _innerGrid is still null.
        /// </summary>
        private void changeService_ComponentAdded(object sender, ComponentEventArgs e)
        {
            IComponent component = e.Component;
            if (component is SmartObjectDefinition)
            {
                this.InitializeMainDesigner();
            }
            else if (component is SmartObjectGridView)
            {
                this.InitializeGridViewDesigner(component);
            }
        }

        private void Metadata_PropertyChanged(object sender, SourceCode.Framework.PropertyChangedEventArgs e)
        {
            // Only DisplayName and Description are mirrored into the heading; other metadata
            // changes are ignored here.
            switch (e.PropertyName)
            {
                case "DisplayName":
                    _soHeading.SetDisplayname((string)e.NewValue);
                    _oldNameValue = (string)e.OldValue;
                    _newNameValue = (string)e.NewValue;
                    // The association rename runs through AsyncWindow with
                    // UpdateProjectAssociations as its work, parented to the hosting designer's
                    // dialog handle.
                    AsyncWindow.ShowDialog(this.getHandle(), new AsyncWindowSetup
                    {
                        Title = SourceCode.SmartObjects.VisualDesigners.Properties.SmartObjectResources.RenameSmartObjectAssociationsTitle,
                        Description = SourceCode.SmartObjects.VisualDesigners.Properties.SmartObjectResources.RenameSmartObjectAssociationsDecription,
                        StartWork = UpdateProjectAssociations
                    });
                    break;
                case "Description":
                    _soHeading.SetDescription((string)e.NewValue);
                    break;
            }
        }

        /// <summary>
        /// Mirrors items added to the definition into the current grid view; nothing happens when
        /// the current view is not a SmartObjectGridView.
        /// </summary>
        private void _soDef_AnyItemAdded(object sender, ItemChangeEventArgs e)
        {
            IComponent component = e.Item;
            // Properties named in the lookup's key or display lists are left out of the grid view.
            if (component is SmartPropertyDefinition)
            {
                // Add property to only BB SOs.
                if (!_soDef.Lookup.LookupKeyProperties.Contains(((SmartPropertyDefinition)component).Name) &&
                    !_soDef.Lookup.LookupDisplayProperties.Contains(((SmartPropertyDefinition)component).Name))
                {
                    SmartPropertyDefinition prop = (SmartPropertyDefinition)component;
                    SmartObjectGridView view = _soDef.CurrentView as SmartObjectGridView;
                    if (view != null)
                    {
                        SmartObjectDefinition def = sender as SmartObjectDefinition;

                        if (def != null)
                        {
                            bool inserted = false;

                            // The grid row is placed at the property's own index in the
                            // definition; for example, a property at index 2 of def.Properties is
                            // inserted at grid index 2, and if it is not found it is appended.
                            for (int counter = 0; counter < def.Properties.Count; counter++)
                            {
                                if (def.Properties[counter].Equals(prop))
                                {
                                    view.GridViewProperties.Insert(counter, new SmartObjectGridViewProperty(prop));
                                    inserted = true;
                                    break;
                                }
                            }

                            if (!inserted)
                            {
                                view.GridViewProperties.Add(new SmartObjectGridViewProperty(prop));
                            }
                        }
                        else
                        {
                            // When the sender is not a definition there is no order to follow, so
                            // the property is appended.
                            view.GridViewProperties.Add(new SmartObjectGridViewProperty(prop));
                        }
                    }
                }
            }
            else if (component is SmartMethodDefinition)
            {
                SmartMethodDefinition meth = (SmartMethodDefinition)component;
                SmartObjectGridView view = _soDef.CurrentView as SmartObjectGridView;
                if (view != null)
                {
                    // New methods are always appended at the end of the grid view's method list.
                    view.GridViewMethods.Add(new SmartObjectGridViewMethod(meth));
                }
            }
            else if (component is ExecutionBlock)
            {
                // An added execution block is attached to the grid method whose Method is the same
                // object as the block's container; if none matches, the block is not shown.
                SmartObjectGridViewServiceMethod method = new SmartObjectGridViewServiceMethod((ExecutionBlock)component);
                SmartMethodDefinition meth = (SmartMethodDefinition)e.Item.Container;
                SmartObjectGridViewMethod fieldmethod = null;
                SmartObjectGridView view = _soDef.CurrentView as SmartObjectGridView;

                if (view != null)
                {
                    // Matching is by reference, not by name, so the container must be the same
                    // method instance that the grid method wraps.
                    for (int counter = 0; counter < view.GridViewMethods.Count; counter++)
                    {
                        if (view.GridViewMethods[counter].Method == meth)
                        {
                            fieldmethod = view.GridViewMethods[counter];
                            break;
                        }
                    }

                    if (fieldmethod != null)
                    {
                        fieldmethod.ServiceMethods.Add(method);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors removals from the definition into the current grid view, running before the item
        /// is gone so its name and container can still be read.
        /// </summary>
        private void _soDef_AnyItemRemoving(object sender, ItemChangeEventArgs e)
        {
            IComponent component = e.Item;
            if (component is SmartPropertyDefinition)
            {
                // Remove property to only BB SOs.
                if (!_soDef.Lookup.LookupKeyProperties.Contains(((SmartPropertyDefinition)component).Name) &&
                    !_soDef.Lookup.LookupDisplayProperties.Contains(((SmartPropertyDefinition)component).Name))
                {
                    SmartPropertyDefinition prop = (SmartPropertyDefinition)component;

                    // if the user is moving a property up or down, link its new order within the methods
                    // to the property. We can't disallow the designer to remove the property because it
                    // doesn't knows how new property is being inserted (it won't even guess the index where
                    // it is being inserted).
                    if (this._gridDesigner != null && this._gridDesigner.PropertiesSection != null &&
                        !this._gridDesigner.PropertiesSection.IsMovingProperty)
                    {
                        this.RemovePropertyFromMethods(prop);
                    }

                    SmartObjectGridView view = _soDef.CurrentView as SmartObjectGridView;
                    if (view != null)
                    {
                        // Grid view properties are removed by name, so the grid property must
                        // still carry the definition property's name at this point.
                        view.GridViewProperties.Remove(view.GridViewProperties[prop.Name]);
                    }
                }
            }
            else if (component is SmartMethodDefinition)
            {
                SmartMethodDefinition meth = (SmartMethodDefinition)component;

                // A method with an empty or null name is skipped and nothing is removed from the
                // grid view.
                if (!String.IsNullOrEmpty(meth.Name))
                {
                    SmartObjectGridView view = _soDef.CurrentView as SmartObjectGridView;
                    if (view != null)
                    {
                        view.GridViewMethods.Remove(view.GridViewMethods[meth.Name]);
                    }
                }
            }
            else if (component is ExecutionBlock)
            {
                // For a removed execution block, the owning method comes from the event's
                // container, then the first service method whose execution block has the same name
                // is removed from that grid method.
                SmartMethodDefinition meth = (SmartMethodDefinition)e.Container;
                SmartObjectGridViewMethod fieldmethod = null;
                SmartObjectGridView view = _soDef.CurrentView as SmartObjectGridView;
                if (view != null)
                {
                    for (int counter = 0; counter < view.GridViewMethods.Count; counter++)
                    {
                        if (view.GridViewMethods[counter].Method == meth)
                        {
                            fieldmethod = view.GridViewMethods[counter];
                            break;
                        }
                    }

                    if (fieldmethod != null)
                    {
                        SmartObjectGridViewServiceMethod method = null;
                        ExecutionBlock execBlock = e.Item as ExecutionBlock;

                        for (int counter = 0; counter < fieldmethod.ServiceMethods.Count; counter++)
                        {
                            if (fieldmethod.ServiceMethods[counter].ExecutionBlock.Name == execBlock.Name)
                            {
                                method = fieldmethod.ServiceMethods[counter];
                                break;
                            }
                        }

                        if (method != null)
                        {
                            fieldmethod.ServiceMethods.Remove(method);
                        }
                    }
                }
            }
        }

        #endregion

        #region Methods

        internal void Associations()
        {
            _soHeading.OpenAssociations();
        }

        internal void Settings()
        {
            _soHeading.OpenSettings();
        }

        #region Property Methods

        internal void AddProperty()
        {
            _gridDesigner.PropertiesSection.AddProperty();
        }

        internal void EditProperty()
        {
            _gridDesigner.PropertiesSection.EditProperty();
        }

        internal void RemoveProperty()
        {
            _gridDesigner.PropertiesSection.RemoveProperty();
        }

        internal void RemoveAllProperties()
        {
            _gridDesigner.PropertiesSection.RemoveProperties();
        }

        internal void SmartBoxPropertySettings()
        {
            _gridDesigner.PropertiesSection.SmartBoxPropertySettings();
        }

        internal void MovePropertyUp()
        {
            _gridDesigner.PropertiesSection.MovePropertyUp();
        }

        internal void MovePropertyDown()
        {
            _gridDesigner.PropertiesSection.MovePropertyDown();
        }

        #endregion

        #region Method Methods

        internal void AddMethod()
        {
            _gridDesigner.MethodsSection.AddMethod();
        }

        internal void EditMethod()
        {
            _gridDesigner.MethodsSection.EditMethod();
        }

        internal void RemoveMethod()
        {
            _gridDesigner.MethodsSection.RemoveMethod();
        }

        internal void RemoveAllMethods()
        {
            _gridDesigner.MethodsSection.RemoveMethods();
        }

        internal void CreateSmartBoxMethods()
        {
            _gridDesigner.MethodsSection.CreateSmartBoxMethods();
        }

        #endregion

        internal void ToggleTopToolbar(bool showToolbar)
        {
            this._soHeading.ToggleToolbar(showToolbar);
        }

        internal void TogglePropertyToolbar(bool showToolbar)
        {
            this._gridDesigner.PropertiesSection.ToggleToolbar(showToolbar);
        }

        internal void ToggleMethodToolbar(bool showToolbar)
        {
            this._gridDesigner.MethodsSection.ToggleToolbar(showToolbar);
        }

        /// <summary>
        /// Routes a command state query by numeric ID: below 4 to the heading, 4 to 10 to the
        /// properties section, and anything else to the methods section. For example, ID 7 goes to
        /// the properties section and ID 12 to the methods section.
        /// </summary>
        internal QueryCommandResult CheckStatus(DesignerCommandId commandId)
        {
            if (commandId.ID < 4)
            {
                //GridView Designer
                if (_soHeading != null)
                {
                    // Before the heading exists, heading commands report Supported instead of a
                    // live state.
                    return _soHeading.QueryState(commandId);
                }

                return QueryCommandResult.Supported;
            }

            if (commandId.ID > 3 && commandId.ID < 11)
            {
                // This branch and the next assume the grid designer has already been created.
                return _gridDesigner.PropertiesSection.QueryState(commandId);
            }
            else
            {
                return _gridDesigner.MethodsSection.QueryState(commandId);
            }
        }

        /// <summary>
        /// Must be called before the component change service raises ComponentAdded, since it is
        /// what subscribes to that event; any component other than a SmartObjectDefinition is
        /// ignored.
        /// </summary>
        internal void Initialize(IComponent component)
        {
            if (component is SmartObjectDefinition)
            {
                _soDef = component as SmartObjectDefinition;
                _server = new SmartObjectManagementServer();
                _showTopToolbar = true;

                _soDef.Metadata.PropertyChanged += this.Metadata_PropertyChanged;
                _soDef.AnyItemRemoving += this._soDef_AnyItemRemoving;
                _soDef.AnyItemAdded += this._soDef_AnyItemAdded;

                IComponentChangeService csvc = _soDef.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
                if (csvc != null)
                {
                    csvc.ComponentAdded += new ComponentEventHandler(changeService_ComponentAdded);
                }

                // A definition with no methods and no properties counts as new, whatever views it
                // already has.
                if ((_soDef.Methods.Count == 0) && (_soDef.Properties.Count == 0)) // new
                {
                    // Fetched here so that InitializeMainDesigner can pass it to Create; if it
                    // comes back null, the designer stays empty apart from the error label.
                    _svcInstance = GetDefaultServiceInstance();

                    _isNewSO = true;
                    if (_soDef.Views.Count == 0)
                    {
                        SmartObjectGridView view = new SmartObjectGridView();
                        _soDef.Views.Add(view);
                        _soDef.CurrentView = view;
                    }
                }
                else // existing SO
                {
                    _isNewSO = false;

                    // For an existing definition without views, a default grid view is built that
                    // lists every property and every method in definition order.
                    if (_soDef.Views.Count == 0) // it means it doesnt have field mapping, so create one
                    {
                        SmartObjectGridView defaultView = new SmartObjectGridView();
                        _soDef.Views.Add(defaultView);
                        _soDef.CurrentView = defaultView;

                        for (int i = 0; i < _soDef.Properties.Count; i++)
                        {
                            defaultView.GridViewProperties.Add(new SmartObjectGridViewProperty(_soDef.Properties[i]));
                        }

                        for (int i = 0; i < _soDef.Methods.Count; i++)
                        {
                            defaultView.GridViewMethods.Add(new SmartObjectGridViewMethod(_soDef.Methods[i]));
                        }
                    }
                }

                // new and opened
                if (_soDef.Site != null)
                {
                    // Resize events from the hosting SODDesigner drive des_SizeChanged, which
                    // keeps this canvas at least the minimum size.
                    IDesignerHost host = _soDef.Site.GetService(typeof(IDesignerHost)) as IDesignerHost;

                    if (host != null)
                    {
                        _designer = host.GetDesigner(_soDef) as SODDesigner;
                        _designer.SizeChanged += this.des_SizeChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the service instance used for new definitions: the GUID comes from the
        /// configuration setting, the connection string from the current environment's default
        /// SmartObject field, and the instance from the management server. On any failure the
        /// canvas content is replaced by an error label and null is returned.
        /// </summary>
        internal ServiceInstance GetDefaultServiceInstance()
        {
            ServiceInstance svcInstance = null;
            Guid guid = new Guid((string)ConfigurationManager.Settings["SmartObject Default ServiceInstance GUID"].Value);

            EnvironmentField envField = null;
            try
            {
                if (_soDef != null)
                {
                    // The project's environment library service is used when available; otherwise
                    // a settings manager is built from the configured host server.
                    EnvironmentLibraryService service = _soDef.Project.GetService(typeof(EnvironmentLibraryService)) as EnvironmentLibraryService;
                    EnvironmentSettingsManager esm = null;
                    if (service != null)
                    {
                        esm = service.EnvironmentSettingsManager;
                    }
                    else
                    {
                        esm = new EnvironmentSettingsManager(false);
                        String hostServer = ConfigurationManager.HostServer;
                        esm.ConnectionString = hostServer;

                        bool isEmpty = String.IsNullOrEmpty(hostServer);

                        esm.InitializeSettingsManager(false);
                        // Templates are fetched from the server only when a host server is set and
                        // none were loaded locally; the connection is dropped right after
                        // reloading.
                        if (!isEmpty && esm.EnvironmentTemplates.Count <= 0)
                        {
                            esm.ConnectToServer();
                            esm.InitializeSettingsManager(true);
                            esm.Disconnect();
                        }
                    }

                    if (esm != null)
                    {
                        envField = esm.CurrentEnvironment.GetDefaultField(typeof(SourceCode.Workflow.Design.EnvironmentSettings.SmartObjectField));
                    }
                }
            }
            catch (Exception ex)
            {
                Label error = new Label();

                // Clearing Children removes anything already drawn so that only the error message
                // is shown.
                this.Children.Clear();
                this.Children.Add(error);
                error.Content = SourceCode.SmartObjects.VisualDesigners.Properties.SmartObjectResources.ErrorCannotConnect
                                + "\n\r" + ex.Message;
                return null;
            }

            try
            {
                _server.CreateConnection();
                // Without an environment field there is no connection string, so control jumps to
                // the catch and shows the same error label as a failed connection.
                if (envField != null)
                {
                    _server.Connection.Open(envField.Value);
                    // The connection is open only for this single lookup and is closed straight
                    // after it succeeds.
                    svcInstance = ServiceInstance.Create(_server.GetServiceInstanceForExtend(guid, ""));
                    _server.Connection.Close();
                }
                else
                {
                    throw new Exception("");
                }
                return svcInstance;
            }
            catch (Exception ex)
            {
                Label error = new Label();

                this.Children.Clear();
                this.Children.Add(error);
                error.Content = SourceCode.SmartObjects.VisualDesigners.Properties.SmartObjectResources.ErrorCannotConnect
                                + "\n\r" + ex.Message;
            }
            return null;
        }

        internal void ChangeMode(bool isAdvanced)
        {
            _soHeading.ChangeMode(isAdvanced);
        }

        /// <summary>
        /// Returns true if the definition has any of these traits: a method with zero or more than
        /// one execution block; a first block whose service instance GUID differs from the base
        /// instance, whose first service object name differs from the base object name, or whose
        /// first service method name differs from the method's name; a system property; a property
        /// missing from the extending object; or an extending-object property with service
        /// elements. For example, a method with two execution blocks is enough to return true.
        /// </summary>
        internal bool IsAdvancedSO()
        {
            Guid defaultGUID = _soDef.GetBaseServiceInstanceGuid();
            bool isAdvanced = false;

            if (!isAdvanced)
            {
                foreach (SmartMethodDefinition method in _soDef.Methods)
                {
                    if (method.ExecutionBlocks.Count > 1 |
                            method.ExecutionBlocks.Count == 0)
                    {
                        isAdvanced = true;
                    }

                    if (method.ExecutionBlocks.Count > 0)
                    {
                        Guid svcInstance = method.ExecutionBlocks[0].ServiceInstance.Guid;
                        if (!svcInstance.Equals(defaultGUID))
                        {
                            isAdvanced = true;
                        }
                    }

                    if (method.ExecutionBlocks.Count > 0 && _soDef.GetBaseServiceObjectName() != null &&
                            !_soDef.GetBaseServiceObjectName().Equals(method.ExecutionBlocks[0].ServiceInstance.ServiceObjects[0].Name))
                    {
                        isAdvanced = true;
                    }

                    // The name mismatch test stops the method scan at the first hit.
                    if (method.ExecutionBlocks.Count > 0 &&
                            !method.Name.Equals(method.ExecutionBlocks[0].ServiceInstance.ServiceObjects[0].Methods[0].Name))
                    {
                        isAdvanced = true;
                        break;
                    }
                }
            }

            if (!isAdvanced)
            {
                // Property checks run only when no method already marked the object as advanced.
                foreach (SmartPropertyDefinition property in _soDef.Properties)
                {
                    if (property.IsSystem)
                    {
                        isAdvanced = true;
                        break;
                    }

                    if ((_soDef.ExtendingObject != null) &&
                        !_soDef.ExtendingObject.Properties.Contains(property.Name))
                    {
                        isAdvanced = true;
                        break;
                    }

                    if ((_soDef.ExtendingObject != null) &&
                        _soDef.ExtendingObject.Properties[property.Name].Metadata.ServiceElements.Count > 0)
                    {
                        isAdvanced = true;
                    }
                }
            }

            return isAdvanced;
        }

        /// <summary>
        /// Runs on the async window after a display name change and renames every association in
        /// other SODX project files that points at this definition. Files open in the editor are
        /// updated in memory; closed files are loaded, changed, saved to disk and closed again.
        /// </summary>
        internal void UpdateProjectAssociations(AsyncWindow window)
        {
            // Nothing is done when no old name was recorded or the name did not actually change.
            if (String.IsNullOrEmpty(_oldNameValue) || _oldNameValue.Equals(_newNameValue))
            {
                return;
            }

            IDocumentService dm = _soDef.Project.GetService(typeof(IDocumentService)) as IDocumentService;
            if (dm == null)
            {
                return; // no document manager
            }

            // Project documents that are opened are not closed after updating the association
            foreach (IProjectFile file in _soDef.Project.GetAllFiles("SODX", true))
            {
                if (file != null)
                {
                    var editable = dm.IsDocumentEditable(file.FullFileName);
                    var isOpen = dm.IsWindowOpen(file.FullFileName);
                    // Set only on the closed-file path, so the close at the end applies only to
                    // files this method loaded itself.
                    var wasLoaded = false; // If the document wasn't loaded before, we want to unload it when it's done

                    object content = file.Content; // get from memory first
                    if (isOpen)
                    {
                        // For open windows the editor's live content is used when the project file
                        // holds none in memory.
                        if (file.Content == null)
                        {
                            // Gets the SerializableDocument from memory
                            content = dm.GetWindowContent(file.FullFileName);
                        }
                    }
                    else
                    {
                        if (content == null)
                        {
                            // The document will be opened, updated and written in memory
                            file.Open(false);
                            content = file.Content;
                            wasLoaded = true;
                        }
                    }

                    if (content != null)
                    {
                        // Update the project file, in memory if it's opened or on disk if it's not
                        SmartObjectDefinition referencingSmartObject = content as SmartObjectDefinition;
                        // The definition being edited is skipped, and closed again if it was
                        // loaded here, so it is not written as a second copy.
                        if (referencingSmartObject.Equals(_soDef))
                        {
                            // Do not update the current SO, otherwise two copies will be generated
                            if (wasLoaded)
                            {
                                file.Close();
                            }
                            continue;
                        }

                        foreach (AssociationDefinition association in referencingSmartObject.Associations)
                        {
                            // Associations are matched by GUID, so only links to this definition
                            // get the new display name.
                            if (association.Guid.Equals(this._soDef.Guid))
                            {
                                association.Metadata.DisplayName = this._newNameValue;
                            }
                        }

                        // Open, non-editable documents are left unchanged.
                        if (isOpen)
                        {
                            // in memory update
                            if (editable)
                            {
                                //Get XML representation of the SmartObject
                                using (SerializationInfoProvider xmlprov = new SerializationInfoProvider(referencingSmartObject))
                                {
                                    using (StringWriter cnt = new StringWriter())
                                    {
                                        // The writer is flushed and closed before ToString is
                                        // read, and the resulting XML replaces the open window's
                                        // content.
                                        xmlprov.Save(referencingSmartObject, cnt);
                                        cnt.Flush();
                                        cnt.Close();
                                        try
                                        {
                                            dm.SetWindowContent(file.FullFileName, cnt.ToString());
                                        }
                                        catch (NotImplementedException)
                                        {
                                            // Editors that do not support SetWindowContent are
                                            // skipped; because the file was open, wasLoaded is
                                            // false and no close is missed.
                                            continue;
                                        }
                                    }
                                }

                            }
                        }
                        else
                        {//  just file, so need to close and save the document
                            // Closed files get the updated object as content and are saved, which
                            // writes the change to disk.
                            file.Content = referencingSmartObject;
                            file.Save();

                        }
                    }

                    if (wasLoaded)
                    {
                        // Close as it was initially not loaded
                        file.Close();
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Follows the hosting designer's size, clamped to the minimums: a designer 600 wide gives
        /// a canvas 760 wide, one 900 wide gives 900.
        /// </summary>
        private void des_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_designer.Width > MinDesignerWidth)
            {
                Width = _designer.Width;
            }
            else
            {
                Width = MinDesignerWidth;
            }

            if (_designer.Height > MinDesignerHeight)
            {
                Height = _designer.Height;
            }
            else
            {
                Height = MinDesignerHeight;
            }

            // The layout pass runs before ChangeSize so that ActualHeight reflects the new Height.
            UpdateLayout();
            ChangeSize();
        }

        /// <summary>
        /// Does nothing until both the heading and the grid designer exist; the grid gets whatever
        /// height the heading leaves, for example 700 minus a 120 heading gives 580.
        /// </summary>
        private void ChangeSize()
        {
            if (_soHeading != null && _gridDesigner != null)
            {
                _soHeading.SetWidth(Width);
                _gridDesigner.Width = Width;
                _gridDesigner.Height = ActualHeight - _soHeading.ActualHeight;
                _gridDesigner.ChangeSize();
            }
        }

        /// <summary>
        /// Clears every mapping to the given property in the first service object of each execution
        /// block of each method, both on the service object property and on the block.
        /// </summary>
        private void RemovePropertyFromMethods(SmartPropertyDefinition property)
        {
            foreach (SmartMethodDefinition method in this._soDef.Methods)
            {
                foreach (ExecutionBlock eb in method.ExecutionBlocks)
                {
                    // Runs from the last index to the first so clearing mappings while looping
                    // does not disturb the indexes still to be visited.
                    for (int i = eb.ServiceInstance.ServiceObjects[0].Properties.Count - 1; i >= 0; i--)
                    {
                        ServiceObjectProperty ob = eb.ServiceInstance.ServiceObjects[0].Properties[i];
                        if (ob.Map != null && ob.Map.Name == property.Name)
                        {
                            ob.ClearMapping();
                            eb.ClearPropertyMapping(property.Name);
                        }
                    }
                }
            }
        }

        #region Inner Designer Methods

        /// <summary>
        /// Builds the heading and the inner grid when the definition component is added; a new
        /// definition without a service instance returns early and leaves the canvas empty apart
        /// from any error label.
        /// </summary>
        private void InitializeMainDesigner()
        {
            if (_isNewSO && (_svcInstance == null))
            {
                return;
            }

            // shutoff all the new OB initializations from middle of no where with contexts null
            if (_soDef.Site != null)
            {
                object browser = _soDef.Site.GetService(typeof(IObjectBrowserService));
                if (browser is IObjectBrowserService)
                {
                    ((IObjectBrowserService)browser).Context = null;
                }
            }

            _innerGrid = new Grid();

            // Three rows: row 0 sizes to the heading, row 1 takes 0.8 star for the grid designer,
            // and row 2 keeps the default single star.
            _innerGrid.ColumnDefinitions.Add(new ColumnDefinition());
            _innerGrid.RowDefinitions.Add(new RowDefinition());
            _innerGrid.RowDefinitions.Add(new RowDefinition());
            _innerGrid.RowDefinitions.Add(new RowDefinition());

            _innerGrid.RowDefinitions[0].Height = GridLength.Auto;
            _innerGrid.RowDefinitions[1].Height = new GridLength(0.8, GridUnitType.Star);

            Children.Add(_innerGrid);

            _isAdvanced = (this._soDef.Mode == SmartObjectDefinitionMode.Advanced);
            Background = System.Windows.Media.Brushes.White;
            this.ClipToBounds = true;

            Grid innerHeadingGrid = new Grid();
            innerHeadingGrid.ColumnDefinitions.Add(new ColumnDefinition());
            innerHeadingGrid.RowDefinitions.Add(new RowDefinition());

            _soHeading = new HeadingSection(Width, _soDef, _showTopToolbar);
            _soHeading.Margin = new Thickness(0, 0, 0, 0);
            innerHeadingGrid.Children.Add(_soHeading);
            Grid.SetRow(_soHeading, 0);

            _innerGrid.Children.Add(innerHeadingGrid);
            Grid.SetRow(innerHeadingGrid, 0);

            // A definition with a name but no display name gets its name as display name, in both
            // the heading and the metadata.
            if (String.IsNullOrEmpty(_soDef.Metadata.DisplayName) &&
                !String.IsNullOrEmpty(_soDef.Name))
            {
                _soHeading.SetDisplayname(_soDef.Name);
                _soDef.Metadata.DisplayName = _soDef.Name;
            }

            if (_isNewSO)
            {
                // A new object is named after its file, for example "Customer.sodx" becomes
                // "Customer", and created on the default service instance.
                string defaultname = Path.GetFileNameWithoutExtension(_soDef.FileName);

                _soDef.Create(this._svcInstance, defaultname);
                _soDef.Metadata.DisplayName = defaultname;

                _soHeading.SetHeading(_soDef.Metadata);

                // Returning here means the mode handling below applies only to existing
                // definitions.
                _isNewSO = false;
                return;
            }
            else
            {
                // existing SmartObject
                _soHeading.SetHeading(_soDef.Metadata);

                ChangeMode(this._isAdvanced);

                // Only a definition in Advanced mode whose contents also pass IsAdvancedSO has its
                // mode switch locked.
                if (_isAdvanced)
                {
                    if (IsAdvancedSO())
                    {
                        //This check required to allow simple edit menu to remain disabled.
                        _methodsSection_AdvancedMethodSetting();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the grid view component's designer from the designer host, sets it up for a new or
        /// an existing object, and puts it in row 1 of the inner grid built by
        /// InitializeMainDesigner.
        /// </summary>
        private void InitializeGridViewDesigner(IComponent component)
        {
            if (_isNewSO && (_svcInstance == null))
            {
                return;
            }

            //  create the grid view designer and add it to the inner grid
            IDesignerHost host = _soDef.Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                _gridDesigner = host.GetDesigner(component) as SOContentGridDesigner;
                _gridDesigner.IsAdvanced = this._isAdvanced;
                // The width is copied now; height is set later by ChangeSize once the heading has
                // been measured.
                _gridDesigner.Width = Width;

                if (_isNewSO)
                {
                    _gridDesigner.Initialize(_soDef.CurrentView);
                    _gridDesigner.SetNewSOSettings();
                }
                else
                {
                    _gridDesigner.Initialize(_soDef.CurrentView);
                    _gridDesigner.SetExtendibleSettings(_soDef.IsExtendible);
                }

                _innerGrid.Children.Add(_gridDesigner);
                Grid.SetRow(_gridDesigner, 1);
            }
        }

        #endregion

        /// <summary>
        /// Supplies the parent handle for AsyncWindow dialogs from the hosting SODDesigner, or
        /// IntPtr.Zero when no designer host is found.
        /// </summary>
        private IntPtr getHandle()
        {
            IDesignerHost host = _soDef.Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                SODDesigner designer = host.GetDesigner(_soDef) as SODDesigner;
                return designer.DialogHandle;
            }

            return IntPtr.Zero;
        }


        /// <summary>
        /// Locks the heading's mode switch and shows the dimmed advanced image and the simple-edit
        /// text, so the user cannot switch the object to simple mode.
        /// </summary>
        private void _methodsSection_AdvancedMethodSetting()
        {
            _soHeading.AllowModeChange = false;
            _soHeading.ModeImage.Source = SOImage.GetItemPicture("advanced_edit_dim.gif");
            _soHeading.ModeText.Content = SourceCode.SmartObjects.VisualDesigners.Properties.SmartObjectResources.SimpleEditSO;
            _soHeading.ModeButton.IsEnabled = false;
        }

        /// <summary>
        /// Two-key chords: Ctrl+A arms the chord, then Ctrl+P adds a property, Ctrl+T adds a method
        /// and Ctrl+C shows associations. A non-matching key leaves the chord armed, and only a
        /// completed chord marks the event handled.
        /// </summary>
        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.A && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                _isControlDown = true;
            }
            else if (_isControlDown && e.Key == System.Windows.Input.Key.P && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                _gridDesigner.PropertiesSection.AddProperty();
                e.Handled = true;
                _isControlDown = false;
            }
            else if (_isControlDown && e.Key == System.Windows.Input.Key.T && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                _gridDesigner.MethodsSection.AddMethod();
                e.Handled = true;
                _isControlDown = false;
            }
            else if (_isControlDown && e.Key == System.Windows.Input.Key.C && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                _soHeading.ShowAssociations();
                e.Handled = true;
                _isControlDown = false;
            }
            base.OnKeyDown(e);
        }
        #region Dispose Stuffs
        /// <summary>
        /// Finalizer path: only drops references, because the managed objects may already have been
        /// finalized and must not be touched.
        /// </summary>
        ~SODContentDesigner()
        {
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// Repeated calls return early; the first call cleans up and stops the finalizer from
        /// running.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            this.Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// With disposing true, event handlers are removed before the children are disposed, and
        /// the service instance, connection and grid contents are released; both paths then null
        /// every reference.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_soDef != null)
                {
                    _soDef.AnyItemRemoving -= this._soDef_AnyItemRemoving;
                    _soDef.AnyItemAdded -= this._soDef_AnyItemAdded;

                    if (_soDef.Metadata != null)
                    {
                        _soDef.Metadata.PropertyChanged -= Metadata_PropertyChanged;
                    }

                    IComponentChangeService csvc = _soDef.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
                    if (csvc != null)
                    {
                        // Removing a new delegate works because delegate equality compares target
                        // and method, so this matches the handler added in Initialize.
                        csvc.ComponentAdded -= new ComponentEventHandler(changeService_ComponentAdded);
                    }
                }

                if (_soHeading != null)
                {
                    _soHeading.Dispose();
                }

                if (_designer != null)
                {
                    _designer.SizeChanged -= new SizeChangedEventHandler(des_SizeChanged);
                }

                if (_svcInstance != null)
                {
                    _svcInstance.Dispose();
                }

                if (_server != null)
                {
                    if (_server.Connection != null)
                    {
                        _server.Connection.Close();
                    }
                }
                if (_innerGrid != null)
                    _innerGrid.Children.Clear();

                if (_gridDesigner != null)
                {
                    _gridDesigner.Dispose();
                }

            }

            _innerGrid = null;
            _server = null;
            _soDef = null;
            _svcInstance = null;
            _designer = null;
            _soHeading = null;
            _gridDesigner = null;
        }

        /// <summary>
        /// Set by Dispose or the finalizer; owners can check it before using the designer again.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                return this._isDisposed;
            }
        }

        #endregion
        #endregion
    }
}
