/*
 * Acts as a wizard page that maps service instances and their lists to targets, hosting the
 * mapping, deployment-intent and learn-more controls built in InitializeComponent. SetProvider
 * must run with a non-null provider before Finish, since Finish, its helpers and GetService use
 * _provider and _session without null checks. Finish first runs DeployAsNewWorkflowCheck and stops
 * if the user cancels its warning. It then stores the chosen deployment intent as a session option
 * and queues ApplyChanges on the async task manager, pumping UI messages until that work ends.
 * Last, it rebuilds the next wizard page's model from the changed session. Target selections in
 * the mapping control mark the wizard UI dirty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Services;
using SourceCode.Deployment.Management;
using SourceCode.Management.Controls.Framework;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Map Service Instances Page.
    /// </summary>
    public partial class MapServiceInstance : System.Windows.Forms.UserControl, IPage
    {
        /// <summary>
        /// Stored by SetProvider even when null; Finish, the warning dialog and the explicit
        /// GetService all dereference it.
        /// </summary>
        private IServiceProvider _provider;
        /// <summary>
        /// Cleared when SetProvider receives null, which turns
        /// MapServicesInstanceControl_TargetSelected into a no-op.
        /// </summary>
        private IUIFrameworkService _uiService;
        /// <summary>
        /// Assigned only when SetProvider gets a non-null provider; a later null call leaves the
        /// previous session in place.
        /// </summary>
        private IClientSession _session;

        /// <summary>
        /// Gets or sets a value whether to set the minimum size the to initial size.
        /// </summary>
        public bool SetMinimumSizeToInitialSize { get; set; } = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="MapServiceInstance"/> class.
        /// </summary>
        public MapServiceInstance()
        {
            // Must run first, because the following lines use controls that InitializeComponent
            // creates.
            InitializeComponent();
            learnMoreControl.SetParent(this);
            // This view-model event is subscribed at construction. The control's own
            // TargetSelected event is subscribed later, in SetProvider.
            mapServicesInstanceControl.ViewModel.TargetSelected += this.ViewModel_TargetSelected;
            HelpID = 10;
        }

        private void ViewModel_TargetSelected(object sender, EventArgs e)
        {
            // Unlike the control-level handler, this one has no null guard on _uiService.
            this._uiService.SetUIDirty();
        }

        /// <summary>
        /// See <see cref="IPage.SetProvider(IServiceProvider)"/>.
        /// </summary>
        /// <param name="parentProvider">See <see cref="IPage.SetProvider(IServiceProvider)"/>.</param>
        public void SetProvider(IServiceProvider parentProvider)
        {
            // Kept even when null, so GetService forwards to whatever was passed last.
            _provider = parentProvider;
            if (_provider != null)
            {
                _uiService = _provider.GetRequiredService<SourceCode.Management.Controls.Framework.IUIFrameworkService>();
                _session = _provider.GetRequiredService<IClientSession>();
                _provider.GetRequiredService<IDialogHostService>();

                // The mapping control gets the same provider and the session's model, cast to the
                // concrete Model type.
                this.mapServicesInstanceControl.ServiceProvider = _provider;
                this.mapServicesInstanceControl.Model = (Model)_session.Model;
                // Each call with a non-null provider adds one more subscription; nothing here
                // removes it.
                mapServicesInstanceControl.TargetSelected += this.MapServicesInstanceControl_TargetSelected;
            }
            else
            {
                // Only the UI service is cleared; _session and the mapping control keep their
                // earlier values.
                _uiService = null;
            }
        }

        /// <summary>
        /// See <see cref="IPage.Activate"/>.
        /// </summary>
        public void Activate()
        {
            // Runs on each activation, so the title and the learn-more text are refreshed from
            // resources every time the page is shown.
            Text = Resources.MapServiceInstance;
            this.learnMoreControl.Description = Resources.MapServiceInstanceLearnMoreDescription;
        }

        /// <summary>
        /// See <see cref="IPage.Deactivate()"/>.
        /// </summary>
        public void Deactivate()
        {
        }

        /// <summary>
        /// See <see cref="IPage.IsDirty"/>.
        /// </summary>
        public bool IsDirty => false;

        /// <summary>
        /// Not Supported.
        /// </summary>
        public string Description
        {
            // Any read or write of Description throws NotSupportedException.
            get { throw new NotSupportedException(); }

            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// HelpId for this page.
        /// </summary>
        public int HelpID { get; set; }

        /// <summary>
        /// See <see cref="IPage.Cancel()"/>.
        /// </summary>
        /// <returns>True if cancelled.</returns>
        public bool Cancel()
        {
            // The page never blocks cancelling.
            return true;
        }

        /// <summary>
        /// See <see cref="IPage.Finish()"/>.
        /// </summary>
        /// <returns>True if finished.</returns>
        public bool Finish()
        {
            // Shared with the queued lambda through its closure. It stays true until ApplyChanges
            // ends, whether normally or by throwing, and the wait loop below polls it.
            var applyingChanges = true;
            // Read before queuing, so the background work uses this same list instance.
            var serviceInstanceMappings = mapServicesInstanceControl.ViewModel.ServiceInstanceMappings;

            // A true result means the user cancelled the existing-workflow warning, so Finish
            // returns false, sets no intent and applies nothing.
            if (DeployAsNewWorkflowCheck(serviceInstanceMappings))
            {
                return false;
            }

            // If neither option is checked, no intent is stored, and ApplyChanges later reads the
            // default Overwrite.
            if (this.deploymentIntentControl.CreateNewChecked)
            {
                this._session.SetOption("DeploymentIntent", DeploymentIntent.New);
            }
            else if (this.deploymentIntentControl.UpdateChecked)
            {
                this._session.SetOption("DeploymentIntent", DeploymentIntent.Update);
            }

            try
            {
                // The outer finally turns the spinner off again even if queuing or the wait
                // throws.
                mapServicesInstanceControl.ViewModel.SpinnerActive = true;

                // ApplyChanges runs as a queued task. The inner finally clears applyingChanges so
                // the wait loop below ends even when ApplyChanges throws.
                this._provider
                    .GetService<IAsyncTaskManagerService>()
                    .Enqueue(QueuePriority.Normal, () =>
                    {
                        try
                        {
                            ApplyChanges(serviceInstanceMappings);
                        }
                        finally
                        {
                            applyingChanges = false;
                        }
                    });

                // Busy-waits on the UI thread. Application.DoEvents processes pending window
                // messages on each pass, so the spinner and window keep responding while the
                // queued work runs, and Finish returns only after it completes.
                while (applyingChanges)
                {
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            finally
            {
                mapServicesInstanceControl.ViewModel.SpinnerActive = false;
            }

            var wizard = _provider.GetRequiredService<IWizardHostService>();
            // Requires a next page at CurrentPageIndex + 1 that is a ModelTreeControl. A last page
            // or another page type makes this throw.
            var nextPage = (ModelTreeControl)wizard.Pages[wizard.CurrentPageIndex + 1];

            // Built after ApplyChanges has finished, so the next page sees the refactored session
            // model.
            nextPage.SetModel(new ModelView(wizard, _session.Model, _session.GetRequiredService<IQueryContext>()));

            // The root node starts checked on the next page.
            nextPage.ViewModel.RootNode.Checked = System.Windows.Forms.CheckState.Checked;

            // Returning true lets the wizard move on.
            return true;
        }

        /// <summary>
        /// This checks whether all mappings are intended to be created as New items.
        /// If not show a warning that we need to update the existing items as target is targeting an existing workflow.
        /// </summary>
        /// <param name="serviceInstanceMappings">Service Instance Mappings collection.</param>
        private bool DeployAsNewWorkflowCheck(List<ServiceInstanceMapping> serviceInstanceMappings)
        {
            // Never reset inside the outer loop. Once one service mapping finds a workflow, the
            // dialog below also shows after each later service mapping until the user cancels.
            var existingWorkflowFound = false;

            foreach (var serviceMapping in serviceInstanceMappings)
            {
                foreach (var listMapping in serviceMapping.ListMappings)
                {
                    var listRef = listMapping.Source.Reference;
                    // Read before the null check on listRef, so every list mapping needs a
                    // non-null Target.Site.
                    var siteRef = listMapping.Target.Site.Reference;

                    if (listRef != null)
                    {
                        var sourceList = string.Empty;
                        var targetList = string.Empty;
                        var targetSite = string.Empty;

                        #region From Source Control

                        // Picks the first ListSetting complex type that references a List type
                        // whose name and namespace match the source list, both case-insensitively.
                        // ApplyChanges uses the same lookup.
                        var complexType = _session.Model.Members.OfType<ComplexType>().Where(x => x.IsInheritedFrom("ListSetting", "urn:SourceCode/SharePoint") &&
                                                                                             x.References.OfType<TypeRef>().Any(y => y.IsInheritedFrom("List", "urn:SourceCode/SharePoint") &&
                                                                                             y.Name.Equals(listRef.Name, StringComparison.OrdinalIgnoreCase) &&
                                                                                             y.Namespace.Equals(listRef.Namespace, StringComparison.OrdinalIgnoreCase))).FirstOrDefault();
                        if (complexType != null)
                        {
                            // Each WorkflowSetting referenced by that list setting is checked on
                            // its own, and a match on any of them sets the flag.
                            foreach (var typeRef in complexType.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("WorkflowSetting", "urn:SourceCode/SharePoint")))
                            {
                                // Loads the workflow setting with its references included, so its
                                // Process reference can be found below.
                                var model = _session.Model.GetItem(GetItemOptions.CreateInclude(typeRef, GetOptionFlags.References)).Result as ComplexType;

                                if (model != null)
                                {
                                    var result = false;
                                    var processResult = false;
                                    var originalProcessName = string.Empty;

                                    // get the process reference
                                    var processSettingRef = model.References.OfType<TypeRef>().FirstOrDefault(x => x.IsInheritedFrom("Process", "urn:SourceCode/Workflow"));

                                    if (processSettingRef == null)
                                    {
                                        // A workflow setting without a process is skipped, and
                                        // the scan goes on with the remaining mappings. The
                                        // same applies to the two checks below.
                                        continue;
                                    }

                                    var processSetting = _session.Model.GetItem(GetItemOptions.CreateInclude(processSettingRef, GetOptionFlags.References)).Result as ComplexType;

                                    if (processSetting == null)
                                    {
                                        continue;
                                    }

                                    sourceList = listMapping.Source.Reference.Name;
                                    targetList = listMapping.Target.Reference.Name;

                                    // This setting is skipped only when both names are empty. If just one
                                    // is empty, the comparison below is skipped.
                                    if (string.IsNullOrEmpty(sourceList) && string.IsNullOrEmpty(targetList))
                                    {
                                        continue;
                                    }

                                    // Both names go through the same cleaning and trimming so the
                                    // case-insensitive comparison below compares like with like.
                                    var cleanSourceList = ConfigureListSettingCommandHandler.GetCleanName(sourceList).Trim();
                                    var cleanTargetList = ConfigureListSettingCommandHandler.GetCleanName(targetList).Trim();

                                    // The test uses > 0, so a process name that starts with the
                                    // list name leaves originalProcessName empty and skips the
                                    // match. Example: "Team Site Tasks" with list "Tasks" gives
                                    // index 10, and Substring(0, 9) yields "Team Site", dropping
                                    // the separator just before the list name.
                                    if (processSetting.Name.IndexOf(cleanSourceList) > 0)
                                    {
                                        originalProcessName = processSetting.Name.Substring(0, processSetting.Name.IndexOf(cleanSourceList, StringComparison.OrdinalIgnoreCase) - 1);
                                    }

                                    // The target site's settings come from the session's GetItem,
                                    // not from the model.
                                    var targetSettings = (ComplexType)_session.GetItem(GetItemOptions.Create(siteRef)).Result;

                                    if (targetSettings != null)
                                    {
                                        // Members[0] requires at least one member. Its namespace
                                        // is the one used to find the Title property.
                                        var ns = targetSettings.Members[0].Namespace;
                                        targetSite = targetSettings.GetMember<Property>("Title", ns).Value.GetValueRefFromReference().Value.ToString();
                                    }

                                    // Case-insensitively check if they are the same
                                    if (!string.IsNullOrEmpty(cleanSourceList) &&
                                        !string.IsNullOrEmpty(cleanTargetList) &&
                                        !string.IsNullOrEmpty(originalProcessName) &&
                                        !string.IsNullOrEmpty(targetSite))
                                    {
                                        // Both tests must pass. The list names must match, and the
                                        // process-name prefix must equal the target site title.
                                        result = cleanSourceList.Equals(cleanTargetList, StringComparison.OrdinalIgnoreCase);
                                        processResult = originalProcessName.Equals(targetSite, StringComparison.OrdinalIgnoreCase);
                                    }

                                    if (result && processResult)
                                    {
                                        // Looks for a workflow type named after the process
                                        // setting. Any hit counts as an existing workflow.
                                        var dbModel = _session.FindItems(QueryItemOptions.Create(new TypeRef(processSetting.Name, "urn:SourceCode/Workflows"))).Result.FirstOrDefault();

                                        if (dbModel != null)
                                        {
                                            existingWorkflowFound = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                        #endregion
                }

                if (existingWorkflowFound)
                {
                    // The warning is a fixed-border dialog sized to its ExistingWorkflowFound
                    // page. Only Cancel stops Finish; any other result continues the scan.
                    using (var dlg = Framework.UIManagerService.CreateDialog(_provider))
                    {
                        dlg.CalculateSize = true;
                        dlg.Page = new ExistingWorkflowFound();
                        dlg.BorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;

                        if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                        {
                            // True tells Finish to stop before anything is applied.
                            return true;
                        }
                    }
                }
            }

            // Reached when no workflow was found, or when the user accepted every warning shown.
            return false;
        }

        #region From Source Control

        /// <summary>
        /// Runs from the task queued by Finish. For each service mapping, it first resolves the
        /// service conflict in favor of the target inside a changeset. It then refactors every list
        /// mapping and synchronizes the session after any refactor that reports success. GUID
        /// properties are refactored once at the end, after all mappings are done.
        /// </summary>
        private void ApplyChanges(List<ServiceInstanceMapping> serviceInstanceMappings)
        {
            // One changeset manager is shared by every refactor operation built below.
            var changesetManager = _session.Model.GetRequiredService<IChangesetManagerService>();

            foreach (var serviceInstanceMapping in serviceInstanceMappings)
            {
                // Apply Conflict resolution
                // Temporarily storing the comparisonResult because it will be removed as soon as the conflict is resolved.
                var comparisonResult = _session.ComparisonResults[serviceInstanceMapping.Source.Id];

                using (var changeset = _session.Model.CreateChangeset($"Resolve conflict on {serviceInstanceMapping.Source.Name}. Using target item {serviceInstanceMapping.Target.Name}"))
                {
                    // A missing comparison is computed here for the source item, so UseTarget
                    // always has a result to act on.
                    if (comparisonResult == null)
                    {
                        // We are using the UI and because of this the ComparedResults are only calculated when the user views the preview pages.
                        var item = _session.Model.GetModelItem<ITypedItem>(serviceInstanceMapping.Source.Id);
                        comparisonResult = _session.Compare(item);
                    }

                    comparisonResult.UseTarget(serviceInstanceMapping.Target.Reference);
                    // The commit follows UseTarget, so the conflict resolution is kept only if
                    // UseTarget returns without throwing.
                    changeset.Commit();
                }

                // The source name and the target name feed RefactorServiceObjectNameSpace for each
                // list mapping of this service.
                var serviceName = serviceInstanceMapping.Source.Name;
                var serviceNameSpace = serviceInstanceMapping.Target.Name;
                // These two sets are created once per service mapping and passed to every Refactor
                // call for its lists. Entries added for one list are therefore visible to the
                // next.
                var dictQueryWebUrl = new HashSet<uint>();
                var dictListGuidReference = new HashSet<uint>();

                // Apply Source control refactoring
                foreach (var listMapping in serviceInstanceMapping.ListMappings)
                {
                    var source = listMapping.Source.Reference;
                    // Runs for every list mapping, even when the source reference is null, before
                    // the null check below.
                    SourceCode.Management.Controls.ConfigureListSettingCommandHandler
                              .RefactorServiceObjectNameSpace(serviceName, serviceNameSpace, source, this._session);

                    var listRef = listMapping.Source.Reference;

                    if (listRef != null)
                    {
                        // From Source Control
                        var result = false;
                        // Passed by ref, so Refactor can replace the set it started with.
                        var processedItems = new HashSet<ITypedItem>();
                        var originalItem = string.Empty;
                        var oldWebUrl = string.Empty;
                        TypeRef sourceControlServerRef = null;
                        TypeRef sourceControlSiteRef = null;

                        var sourceControlModel = _session.Model.Members.OfType<ComplexType>().
                            Where(x => x.IsInheritedFrom("ListSetting", "urn:SourceCode/SharePoint") &&
                            x.References.OfType<TypeRef>().
                            Any(y => y.IsInheritedFrom("List", "urn:SourceCode/SharePoint") &&
                            y.Name.Equals(listRef.Name, StringComparison.OrdinalIgnoreCase) &&
                            y.Namespace.Equals(listRef.Namespace, StringComparison.OrdinalIgnoreCase))).FirstOrDefault();

                        if (sourceControlModel != null)
                        {
                            var refactoredItems = new Dictionary<Tuple<string, string>, TypeRef>();
                            var dictModelItems = new Dictionary<uint, ITypedItem>();
                            var refactoredItemsIds = new HashSet<uint>();
                            // The list's original name is the object-name part of the list
                            // setting's parsed namespace.
                            originalItem = FormalNamespace.Parse(sourceControlModel.Namespace).ObjectName;
                            oldWebUrl = sourceControlModel.GetMember<Property>(Resources.ListSiteRootwebUrlProperty).GetValue();
                            sourceControlServerRef = sourceControlModel.References.OfType<TypeRef>().
                                Where(x => x.IsInheritedFrom("Server", "urn:SourceCode/SharePoint")).FirstOrDefault();

                            sourceControlSiteRef = sourceControlModel.References.OfType<TypeRef>().
                                Where(x => x.IsInheritedFrom("Site", "urn:SourceCode/SharePoint")).FirstOrDefault();

                            // All four values are needed. If any is missing, nothing is
                            // refactored, result stays false and the session is not synchronized.
                            if (!string.IsNullOrEmpty(originalItem) && sourceControlServerRef != null && sourceControlSiteRef != null
                                && !string.IsNullOrEmpty(oldWebUrl))
                            {
                                var operation = new ConfigureListSettingCommandHandler.RefactorOperation
                                {
                                    OriginalListName = originalItem,
                                    ChangesetManager = changesetManager,
                                    QueryContext = _session,
                                    Target = listRef,
                                    SelectedList = listMapping.Target.Reference,
                                    ServerReference = sourceControlServerRef,
                                    SiteReference = sourceControlSiteRef,
                                    OldWebUrl = oldWebUrl,
                                    Session = _session
                                };

                                result = SourceCode.Management.Controls.ConfigureListSettingCommandHandler.Refactor(
                                    (Model)_session.Model,
                                    operation,
                                    ref processedItems,
                                    refactoredItemsIds,
                                    dictModelItems,
                                    refactoredItems,
                                    dictQueryWebUrl,
                                    dictListGuidReference);

                                // Reads back the intent stored by Finish, falling back to
                                // Overwrite when neither option was checked.
                                var deploymentIntent = _session.GetOption("DeploymentIntent", DeploymentIntent.Overwrite);
                                // Keeps the model items that Refactor collected but did not record
                                // as refactored. Only those are passed on for renaming.
                                var refactorCustomItems = dictModelItems.
                                    Where(x => !refactoredItemsIds.Contains(x.Key)).
                                    ToDictionary(x => x.Key, x => x.Value);

                                if (refactorCustomItems.Any())
                                {
                                    SourceCode.Management.Controls.ConfigureListSettingCommandHandler.RefactorCustomItemsToAppendSmoName(
                                        _session,
                                        refactorCustomItems,
                                        refactoredItems,
                                        deploymentIntent);
                                }
                            }
                        }
                        else if (listRef.ParentItem is PropertyRef parentProperty)
                        {
                            // Used when no list setting references the source list but the
                            // reference sits under a property. This refactor carries no server,
                            // site or old web URL.
                            result |= SourceCode.Management.Controls.ConfigureListSettingCommandHandler.ApplyConfigureList(
                                new SourceCode.Management.Controls.ConfigureListSettingCommandHandler.RefactorOperation
                                {
                                    ChangesetManager = changesetManager,
                                    QueryContext = this._session,
                                    Target = listRef,
                                    SelectedList = listMapping.Target.Reference,
                                    Session = _session
                                });
                        }

                        // The session is synchronized once per list mapping, and only when a
                        // refactor reported success.
                        if (result)
                        {
                            _session.Synchronize();
                        }
                    }
                }
            }

            // Runs once, after all service mappings are processed.
            SourceCode.Management.Controls.ConfigureListSettingCommandHandler.RefactorGuidProperties(this._session);
        }
        #endregion

        /// <summary>
        /// Get MapServiceInstanceControl.
        /// </summary>
        public MapServiceInstanceControl MapServiceInstanceControl
        {
            get
            {
                return this.mapServicesInstanceControl;
            }
        }

        /// <summary>
        /// See <see cref="IPage.ValidateAccept()"/>.
        /// </summary>
        /// <returns>True if valid.</returns>
        public bool ValidateAccept()
        {
            // Acceptance is decided entirely by the hosted mapping control.
            return this.mapServicesInstanceControl.ValidateAccept();
        }

        /// <summary>
        /// See <see cref="IPage.ValidateCancel()"/>.
        /// </summary>
        /// <returns>True if valid.</returns>
        public bool ValidateCancel()
        {
            return true;
        }

        /// <summary>
        /// See <see cref="IPage.ValidateClose()"/>.
        /// </summary>
        /// <returns>True if valid.</returns>
        public bool ValidateClose()
        {
            // The interface cast reaches the public ValidateCancel, so closing is always allowed.
            return ((IPage)this).ValidateCancel();
        }

        /// <summary>
        /// See <see cref="System.IServiceProvider.GetService(Type)"/>.
        /// </summary>
        /// <param name="serviceType">Service Type.</param>
        /// <returns>Service.</returns>
        object System.IServiceProvider.GetService(Type serviceType)
        {
            // Forwards to the provider given to SetProvider. Before that call, or after a null
            // one, _provider is null and this call fails.
            return this._provider.GetService(serviceType);
        }

        private void MapServicesInstanceControl_TargetSelected(object sender, EventArgs e)
        {
            // The null-conditional makes this a no-op after SetProvider(null) has cleared the UI
            // service.
            _uiService?.SetUIDirty();
        }
    }
}
