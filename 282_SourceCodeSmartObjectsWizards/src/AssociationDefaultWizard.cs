/*
 * Drives a wizard that creates or edits an association between two SmartObjectDefinition
 * instances: the current object and an associated object, passed in as a two-element array.
 * InitializeForNewExecution builds one shared AssociationItem, seeds it from both objects and,
 * when editing, from the existing association, then hands it to every page. OnFinish validates the
 * pages and makes the alias unique. When editing it removes the old association first. It then
 * builds a manual, plain-property, service-object or composite many-to-many association, mirrored
 * onto the associated object's project file when found. The project lookups open files on demand
 * and report through closeFile whether the caller should close them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows;
using SourceCode.Common;
using SourceCode.Configuration;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Framework;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Wizards.Associations.Resources;
using SourceCode.SmartObjects.Wizards.Pages;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Plugins;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.SmartObjects.Wizards
{
    /// <summary>
    /// Association default wizard
    /// </summary>
    [ToolboxBitmap(typeof(AssociationDefaultWizard), "Associations.Resources.AssociationDefaultWizard.ico")]
    [ConfigurationName("WizardSmartObject Event Wizard")]
    [DisplayName("WizardSmartObject.Properties.Resources", "WizardSmartObjectDisplayName", typeof(AssociationDefaultWizard))]
    [Description("WizardSmartObject.Properties.Resources", "WizardSmartObjectDescription", typeof(AssociationDefaultWizard))]
    public class AssociationDefaultWizard : Wizard
    {
        #region Class Members

        /// <summary>
        /// The object the association is defined on. It comes from element 0 of the array passed as
        /// e.Parent, and it owns the Associations list that OnFinish edits and reorders.
        /// </summary>
        private SmartObjectDefinition _SoDef;
        /// <summary>
        /// The other side of the association, from element 1 of e.Parent. It keeps its previous
        /// value when that element is null, yet OnFinish and the creation helpers dereference it,
        /// so finishing needs it set.
        /// </summary>
        private SmartObjectDefinition _AssocDef;
        /// <summary>
        /// True while OnFinish is doing its work, from just before the last page is deactivated;
        /// read through OnFinishing.
        /// </summary>
        private bool _OnFinish;

        /// <summary>
        /// The single AssociationItem that every page receives in its constructor. Pages write the
        /// user's choices into it, and OnFinish and the creation helpers read them back, so it is
        /// the state the whole wizard shares.
        /// </summary>
        private AssociationItem _AssociationEventEvent;
        /// <summary>
        /// Kept so OnFinish can activate this page directly when CompositeProperties is still null
        /// for a non-manual many-to-many association.
        /// </summary>
        private Pages.AddCompositePropertiesPage _addCompositePropertiesPage;

        internal SmartObjectDefinition SoDef
        {
            get { return _SoDef; }
            set { _SoDef = value; }
        }

        internal SmartObjectDefinition AssocDef
        {
            get { return _AssocDef; }
            set { _AssocDef = value; }
        }
#endregion
        /// <summary>
        /// Exposes the flag set by OnFinish, so other code can see whether a finish is under way
        /// rather than ordinary page navigation.
        /// </summary>
        internal bool OnFinishing
        {
            get { return _OnFinish; }
        }
        #region Constructors
        /// <summary>
        /// Constructs an association default Wizard.
        /// </summary>
        public AssociationDefaultWizard()
        {
            //	initialize the PropertyWizardDefinition
            Definition = new AssociationsWizardDefinition();
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Initializes the AssociationDefaultWizard for a new wizard execution.
        /// </summary>
        public override void InitializeForNewExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewExecution(e);

            // A fresh AssociationItem is made per execution. IsAssocOnCurrent and
            // IsPropertyJustExtended start true, so a new association defaults to adding a plain
            // property on the current object unless a page or the edit branch below changes them.
            // EditPosition takes InsertIndex, which is -1 for a new association and the index into
            // _SoDef.Associations when editing.
            _AssociationEventEvent = new AssociationItem();
            _AssociationEventEvent.IsAssocOnCurrent = true;
            _AssociationEventEvent.PropertyTypes = CreatePropertyTypes();
            _AssociationEventEvent.EditPosition = e.InsertIndex;
            _AssociationEventEvent.IsPropertyJustExtended = true;

            // e.Parent must be a SmartObjectDefinition array with at least two elements. Index 0
            // is the current object and is used without a null check; index 1 is the associated
            // object or null. Any other type makes this cast throw InvalidCastException.
            SmartObjectDefinition[] myparams = (SmartObjectDefinition[])e.Parent;

            _SoDef = myparams[0];
            if (myparams[1] != null)
                _AssocDef = myparams[1];

            //Select an object in the grid by default
            for (int i = 0; i < myparams[0].Properties.Count; i++)
            {
                // The first property marked IsUnique becomes the default key on each side, and the
                // loop breaks at once so later unique properties are ignored. If an object has no
                // unique property, its key stays unset.
                if (myparams[0].Properties[i].IsUnique)
                {
                    _AssociationEventEvent.CurrentObjectKey = myparams[0].Properties[i].Name;
                    break;
                }
            }
            if (myparams[1] != null)
            {
                for (int i = 0; i < myparams[1].Properties.Count; i++)
                {
                    if (myparams[1].Properties[i].IsUnique)
                    {
                        _AssociationEventEvent.AssociatedObjectKey = myparams[1].Properties[i].Name;
                        break;
                    }
                }
            }

            // System and display names of both objects are copied into the shared item; the
            // associated ones only when element 1 is present.
            _AssociationEventEvent.CurrentSmartObjectName = myparams[0].Name;
            _AssociationEventEvent.CurrentSmartObjectDisplayName = myparams[0].Metadata.DisplayName;

            if (myparams[1] != null)
            {
                _AssociationEventEvent.AssociatedSmartObjectName = myparams[1].Name;
                _AssociationEventEvent.AssociatedSmartObjectDisplayName = myparams[1].Metadata.DisplayName;
            }

            //initialize all the wizard Pages and add them to Pages collection.
            Pages.Add(new Pages.WelcomePage());
            // Pages are added in a fixed order because the names assigned below are set by index.
            // Inserting or reordering a page here shifts every name and breaks the name lookups in
            // ChangePagesForMode. Two SummaryPage instances are added: the first is named
            // AdvancedFinish and the second ManualFinish.
            Pages.Add(new Pages.ChoiceManyManyPage(_AssociationEventEvent, myparams[0]));
            Pages.Add(new Pages.ManualAutoChoicePage(_AssociationEventEvent));
            Pages.Add(new Pages.AutoSettingsPage(_AssociationEventEvent));
            Pages.Add(new Pages.MapMethodsPage(_AssociationEventEvent, myparams[0]));
            Pages.Add(new Pages.ManualMappingPage(_AssociationEventEvent, myparams[0]));
            _addCompositePropertiesPage = new Pages.AddCompositePropertiesPage(_AssociationEventEvent, myparams[0], myparams[1]);
            Pages.Add(_addCompositePropertiesPage);
            Pages.Add(new Pages.SummaryPage());
            Pages.Add(new Pages.SummaryPage());

            Pages[0].Name = "Welcome";
            Pages[1].Name = "ChoiceType";
            Pages[2].Name = "ChoiceManualAuto";
            Pages[3].Name = "AutoSettings";
            Pages[4].Name = "MapMethods";
            Pages[5].Name = "ManualMapping";
            Pages[6].Name = "ExtraProperties";
            Pages[7].Name = "AdvancedFinish";
            Pages[8].Name = "ManualFinish";

            //set Pages for the mode specified
            ChangePagesForMode(WizardModes.NewPath);

            ((IPropertyWizard)this).WizardModeChanged += new EventHandler(AssociationDefaultWizard_WizardModeChanged);

            //if it is editing a valid Assoc
            if (e.InsertIndex > -1)
            {
                // Editing branch. The stored association type is turned back into the two many
                // flags the pages work with. ManyToOne means the current side is many and the
                // associated side is one, OneToMany the reverse, OneToOne clears both and
                // ManyToMany sets both.
                if ((SmartObjects.Authoring.AssociationType.ManyToOne == _SoDef.Associations[e.InsertIndex].AssociationType))
                {
                    _AssociationEventEvent.IsCurrentObjectManyAssociation = true;
                    _AssociationEventEvent.IsAssociatedObjectManyAssociation = false;
                }
                else if ((SmartObjects.Authoring.AssociationType.OneToMany == _SoDef.Associations[e.InsertIndex].AssociationType))
                {
                    _AssociationEventEvent.IsCurrentObjectManyAssociation = false;
                    _AssociationEventEvent.IsAssociatedObjectManyAssociation = true;
                }
                else if ((SmartObjects.Authoring.AssociationType.OneToOne == _SoDef.Associations[e.InsertIndex].AssociationType))
                {
                    _AssociationEventEvent.IsCurrentObjectManyAssociation = false;
                    _AssociationEventEvent.IsAssociatedObjectManyAssociation = false;
                }
                else if ((SmartObjects.Authoring.AssociationType.ManyToMany == _SoDef.Associations[e.InsertIndex].AssociationType))
                {
                    _AssociationEventEvent.IsCurrentObjectManyAssociation = true;
                    _AssociationEventEvent.IsAssociatedObjectManyAssociation = true;
                }

                // The existing alias system and display names are carried over, and OnFinish keeps
                // them because it runs its unique-alias search only when EditPosition is -1. For
                // OneToOne and ManyToOne a null AssociationServiceObject selects the manual view;
                // otherwise the service-object view is shown against _SoDef.
                _AssociationEventEvent.AssocAliasName = _SoDef.Associations[e.InsertIndex].Name;
                _AssociationEventEvent.AssocAliasDisplayName = _SoDef.Associations[e.InsertIndex].AssociationDisplay.DisplayName;

                //manual
                if (_SoDef.Associations[e.InsertIndex].AssociationType == SmartObjects.Authoring.AssociationType.OneToOne || _SoDef.Associations[e.InsertIndex].AssociationType == SmartObjects.Authoring.AssociationType.ManyToOne)
                {
                    // see if they have a service instance, if so not manual otherwise is.
                    if (_SoDef.Associations[e.InsertIndex].AssociationServiceObject == null)
                        ShowManualAssoc(_SoDef.Associations[e.InsertIndex]);
                    else
                        ShowOneManyAssoc(_SoDef.Associations[e.InsertIndex], _SoDef);
                }
                else if (_SoDef.Associations[e.InsertIndex].AssociationType == SmartObjects.Authoring.AssociationType.OneToMany)
                {
                    // see if they have a service instance, if so not manual otherwise is.

                    bool closeFile = false;
                    // For OneToMany, any service object sits on the matching association of the
                    // other object. The project file named after this association's
                    // Metadata.DisplayName is looked up and searched for an association with the
                    // same Name. closeFile reports whether that lookup opened the file.
                    SmartObjectDefinition currentAssoc = GetDefinitioninProject(_SoDef.Project, _SoDef.Associations[e.InsertIndex].Metadata.DisplayName, out closeFile);
                    AssociationDefinition otherAssociationdefinition = null;
                    try
                    {
                        // A null currentAssoc or an unknown association name raises an exception
                        // that is swallowed here. otherAssociationdefinition then stays null and
                        // the manual view is shown instead.
                        otherAssociationdefinition = currentAssoc.Associations[_SoDef.Associations[e.InsertIndex].Name];
                    }
                    catch { }
                    if (otherAssociationdefinition != null && otherAssociationdefinition.AssociationServiceObject != null)
                    {
                        // ShowOneManyAssoc sets IsAssocOnCurrent to true, so the false assignment
                        // must come after it. It records that the service-object association
                        // belongs to the associated object, which sends OnFinish down its else
                        // branch.
                        ShowOneManyAssoc(otherAssociationdefinition, _AssocDef);
                        _AssociationEventEvent.IsAssocOnCurrent = false;
                    }
                    else
                    {
                        ShowManualAssoc(_SoDef.Associations[e.InsertIndex]);
                    }


                    // The definition was borrowed from the project, so its file is closed only
                    // when the lookup above opened it and it has a ProjectFile.
                    if (currentAssoc != null)
                    {
                        if (currentAssoc.ProjectFile != null && closeFile)
                        {
                            currentAssoc.ProjectFile.Close();
                        }
                        currentAssoc = null;
                    }
                }
                else if (_SoDef.Associations[e.InsertIndex].AssociationType == SmartObjects.Authoring.AssociationType.ManyToMany)
                {
                    // Many-to-many associations are shown from their composite object, which
                    // ShowManyManyAssoc finds in the project by system name.
                    ShowManyManyAssoc(_SoDef.Associations[e.InsertIndex]);
                }
            }
        }

        /// <summary>
        /// Cancels the wizard execution.
        /// </summary>
        /// <param name="host">The IWizardHostServices instance to use to perform actions on the EditorWindow.</param>
        /// <returns><c>true</c> if everything went ok else <c>false</c></returns>
        protected override bool OnCancel(IWizardHostService host)
        {
            //clean the context for the object browser.
            (_SoDef.GetService(typeof(IObjectBrowserService)) as IObjectBrowserService).Context = null;

            return base.OnCancel(host);
        }

        /// <summary>
        /// Finishes the wizard execution.
        /// </summary>
        /// <param name="host">The IWizardHostServices instance to use to perform actions on the EditorWindow.</param>
        /// <returns><c>true</c> if everything went ok else <c>false</c></returns>
        protected override bool OnFinish(IWizardHostService host)
        {
            // success carries the outcome of CreateManyMany; only that call can turn it false. A
            // false result stops the finish before base.OnFinish runs.
            bool success = true;
            //clean the context for the object browser.
            (_SoDef.GetService(typeof(IObjectBrowserService)) as IObjectBrowserService).Context = null;
            // Set before the last page is deactivated, so anything that reads OnFinishing during
            // that deactivation already sees true.
            _OnFinish = true;
            host.CurrentWizard.CurrentPage.Deactivate();//save the last page's user input
            // When editing, only the pages before the current one are validated, because
            // HasValidPages stops at this page. When adding, oldPage stays null and every visible
            // page is validated.
            IWizardPage oldPage = null;
            if (_AssociationEventEvent.EditPosition > -1)
            {
                //save last page viewed
                oldPage = host.CurrentWizard.CurrentPage;
            }
            if (HasValidPages(host, oldPage))
            {
                // A non-manual many-to-many needs composite property rows, because CreateManyMany
                // reads CompositeProperties.Rows. If none exist yet, the composite page is
                // activated. A missing composite display name defaults to both display names
                // joined by a space: 'Student' and 'Course' give 'Student Course'.
                if (_AssociationEventEvent.IsManualAssociation == false && _AssociationEventEvent.IsAssociatedObjectManyAssociation == true
                    && _AssociationEventEvent.IsCurrentObjectManyAssociation == true)
                {
                    if (null == _AssociationEventEvent.CompositeProperties)
                    {
                        this._addCompositePropertiesPage.Activate();
                    }
                    if (string.IsNullOrEmpty(_AssociationEventEvent.CompositeObjectDisplayName))
                    {
                        _AssociationEventEvent.CompositeObjectDisplayName = _SoDef.Metadata.DisplayName + " " + _AssocDef.Metadata.DisplayName;
                    }//giving the compound object a default name in case someone else missed it
                }
                // For non-manual associations that are not many-to-many, an empty new-property
                // name gets a default. This happens only when a plain property is added on the
                // current object. The default is the associated object's display name plus its key
                // property's display name: 'Customer' and 'Customer ID' give 'Customer Customer
                // ID'.
                if (string.IsNullOrEmpty(_AssociationEventEvent.AssocNewProperty)
                    && !_AssociationEventEvent.IsManualAssociation
                    && !(this._AssociationEventEvent.IsAssociatedObjectManyAssociation == true && this._AssociationEventEvent.IsCurrentObjectManyAssociation == true))
                //giving him the default name in case he goofs
                {
                    if (this._AssociationEventEvent.IsPropertyJustExtended && this._AssociationEventEvent.IsAssocOnCurrent)
                    {
                        _AssociationEventEvent.AssocNewProperty = _AssocDef.Metadata.DisplayName + " " + _AssocDef.Properties[_AssociationEventEvent.AssociatedObjectKey].Metadata.DisplayName;
                    }
                }

                // Editing rebuilds the association: the old one is removed here, a new one is
                // created below, and the new one is finally moved back to the edited position.
                if (_AssociationEventEvent.EditPosition > -1)
                {
                    //editing a valid association
                    if (this._AssociationEventEvent.IsAssociatedObjectManyAssociation == true && this._AssociationEventEvent.IsCurrentObjectManyAssociation == true)
                    {
                        // Runs before the old association is removed. CreateManyMany skips its
                        // duplicate check when EditPosition is set, and a failure returns here
                        // before anything is removed. The later CreateManyMany calls run only for
                        // new associations, so an edit builds the composite once.
                        success = CreateManyMany(host);
                        if (!success)
                            return success;
                    }
                    // Remove the designed and cascaded changes
                    SmartObjects.Authoring.AssociationDefinition editAssociation = _SoDef.Associations[_AssociationEventEvent.EditPosition];

                    // A OneToMany association has a same-named entry on the associated object,
                    // which is removed as well. The three-argument RemoveAssociation overload is
                    // used whenever a service object backs the association being removed.
                    if (editAssociation.AssociationType == Authoring.AssociationType.OneToMany)
                    {
                        int index = _AssocDef.Associations.FindItemIndexByName(editAssociation.Name);
                        if (index > -1)
                        {
                            if (_AssocDef.Associations[index].AssociationServiceObject != null)
                                _AssocDef.RemoveAssociation(_AssocDef.Associations[index], true, true);
                            else
                                _AssocDef.RemoveAssociation(_AssocDef.Associations[index]);
                        }
                    }

                    // The edited association is removed from the current object last. Removing it
                    // shifts every later association up by one position.
                    if (_SoDef.Associations[_AssociationEventEvent.EditPosition].AssociationServiceObject == null)
                        _SoDef.RemoveAssociation(_SoDef.Associations[_AssociationEventEvent.EditPosition]);
                    else
                        _SoDef.RemoveAssociation(_SoDef.Associations[_AssociationEventEvent.EditPosition], true, true);

                }
                else
                {
                    //new Assocciation, we need to find a unique alias name.
                    int count = 1;
                    // For a new association, the alias system name is derived from the display
                    // name when no page set one. It is then suffixed _1, _2 and so on until it is
                    // free on the current object. If 'Orders' and 'Orders_1' exist, the loop tries
                    // Orders_1, then Orders_2, and exits with count 3.
                    if (string.IsNullOrEmpty(_AssociationEventEvent.AssocAliasName))
                    {
                        _AssociationEventEvent.AssocAliasName = FormatSmartObject.FormatSystemName(_AssociationEventEvent.AssocAliasDisplayName);
                    }

                    string uniqueAlias = _AssociationEventEvent.AssocAliasName;
                    string uniqueAliasDisplayName = _AssociationEventEvent.AssocAliasDisplayName;
                    while (_SoDef.Associations.FindItemIndexByName(uniqueAlias) > -1)
                    {
                        //the name entered by user has already been used, therefore create new name.
                        uniqueAlias = _AssociationEventEvent.AssocAliasName + "_" + count;
                        count++;
                    }

                    // A second uniqueness pass runs against the management server for the current
                    // object's environment. Any exception from opening the connection is
                    // swallowed, and the server pass is skipped when the connection is not open.
                    SmartObjectManagementServer managementServer = new SmartObjectManagementServer();

                    EnvironmentField environmentField = Common.InitializeEnvironment(_SoDef);

                    managementServer.CreateConnection();
                    try
                    {
                        managementServer.Connection.Open(environmentField.Value);
                    }
                    catch { }//a failed connection is ignored here

                    int countforname = -1;
                    if (managementServer.Connection.IsConnected)
                    {
                        // countforname changes only when GetUniqueAliasName increments an existing
                        // numeric suffix; it stays -1 when the name was already unique on the
                        // server.
                        uniqueAlias = GetUniqueAliasName(uniqueAlias, managementServer, ref countforname);
                    }

                    // The display name gets the number used in the chosen suffix. The server
                    // number is used first, otherwise count - 1 from the local loop, otherwise the
                    // name stays unchanged. In the example above, 3 - 1 gives 'Orders(2)'.
                    if (countforname > -1)
                    {
                        _AssociationEventEvent.AssocAliasDisplayName = uniqueAliasDisplayName + "(" + countforname + ")";
                    }
                    else if (count > 1)
                    {
                        _AssociationEventEvent.AssocAliasDisplayName = uniqueAliasDisplayName + "(" + (count - 1) + ")";
                    }
                    else
                    {
                        _AssociationEventEvent.AssocAliasDisplayName = uniqueAliasDisplayName;
                    }
                    _AssociationEventEvent.AssocAliasName = uniqueAlias;
                    managementServer.Connection.Close();
                }

                // Non-manual associations that are not many-to-many get type OneToMany unless both
                // sides are one, which makes them OneToOne.
                if (_AssociationEventEvent.IsManualAssociation == false)
                {
                    //at this point we are creating new non manual associations
                    if (_AssociationEventEvent.IsAssociatedObjectManyAssociation == true && _AssociationEventEvent.IsCurrentObjectManyAssociation == true)
                    {
                        // When editing, CreateManyMany already ran before the removals above, so
                        // here it runs only for a new association.
                        if (_AssociationEventEvent.EditPosition == -1)
                            success = CreateManyMany(host);
                    }
                    else
                    {
                        AssociationType type = AssociationType.OneToMany;

                        if (_AssociationEventEvent.IsAssociatedObjectManyAssociation == false && _AssociationEventEvent.IsCurrentObjectManyAssociation == false)
                            type = AssociationType.OneToOne;

                        // IsAssocOnCurrent decides which object gets the new property and any
                        // service object: the current object in this branch, the associated object
                        // in the else branch.
                        if (_AssociationEventEvent.IsAssocOnCurrent)
                        {
                            // CreateOneToMany adds a property and an association on the current
                            // object. The mirror association is then added to the associated
                            // object's project copy and saved. That copy is closed only if the
                            // lookup opened it, and no mirror is written when the associated
                            // object is not in the project.
                            SmartPropertyDefinition prop = CreateOneToMany(_SoDef, _AssocDef,
                                                                           _SoDef.Properties[_AssociationEventEvent.CurrentObjectKey],
                                                                           _AssocDef.Properties[_AssociationEventEvent.AssociatedObjectKey]);
                            bool closeFile = false;
                            SmartObjectDefinition soDef = GetDefinitioninProject(_SoDef.Project, _AssocDef.Metadata.DisplayName, out closeFile);
                            if (soDef != null)
                            {
                                string formattedName = FormatSmartObject.FormatSystemName(_AssociationEventEvent.AssocAliasName);
                                Display display = new Display(_AssociationEventEvent.AssocAliasDisplayName);
                                soDef.AddAssociation(_SoDef, prop, _AssocDef.Properties[_AssociationEventEvent.AssociatedObjectKey], type, formattedName, display);
                                if (null != soDef.ProjectFile)
                                {
                                    soDef.ProjectFile.Save();
                                    soDef.Save();

                                    if (closeFile)
                                        soDef.ProjectFile.Close();
                                }
                                soDef = null;
                            }
                        }
                        else
                        {
                            bool closeFile = false;
                            SmartObjectDefinition soDef = GetDefinitioninProject(_SoDef.Project, _AssocDef.Metadata.DisplayName, out closeFile);
                            SmartPropertyDefinition prop;
                            // For different objects, the new property and association are created
                            // on the associated object's project copy. For a self-association, a
                            // plain property is added to _SoDef instead. Its auto types become
                            // stored types (AutoGuid to Guid, Autonumber to Number), and its
                            // display and system names are made unique.
                            if (_SoDef.Name != _AssocDef.Name)
                            {
                                prop = CreateOneToMany(soDef, _SoDef,
                                                       soDef.Properties[_AssociationEventEvent.AssociatedObjectKey],
                                                       _SoDef.Properties[_AssociationEventEvent.CurrentObjectKey]);
                            }
                            else
                            {
                                prop = new SmartPropertyDefinition();
                                prop.Name = FormatSmartObject.FormatSystemName(_AssociationEventEvent.AssocNewProperty);
                                prop.Metadata.DisplayName = _AssociationEventEvent.AssocNewProperty;
                                prop.Type = _SoDef.Properties[_AssociationEventEvent.CurrentObjectKey].Type;

                                if (prop.Type == SmartObjects.Authoring.PropertyDefinitionType.AutoGuid)
                                    prop.Type = Authoring.PropertyDefinitionType.Guid;

                                if (prop.Type == SmartObjects.Authoring.PropertyDefinitionType.Autonumber)
                                    prop.Type = Authoring.PropertyDefinitionType.Number;

                                CreateUniquePropDispName(prop, _SoDef);
                                CreateUniquePropName(prop, _SoDef);

                                _SoDef.AddSmartObjectProperties(new SmartPropertyDefinition[] { prop });
                            }
                            string formattedName = FormatSmartObject.FormatSystemName(_AssociationEventEvent.AssocAliasName);
                            Display display = new Display(_AssociationEventEvent.AssocAliasDisplayName);
                            // The current object's association points at the associated object's
                            // project copy and links the new property to the current key.
                            _SoDef.AddAssociation(soDef, prop, _SoDef.Properties[_AssociationEventEvent.CurrentObjectKey], type, formattedName, display);
                            if (null != soDef.ProjectFile)
                            {
                                // Handles case where we are creating cascaded one way assoc. - collection not showing properties on double click.
                                SmartMethodDefinition method = new SmartMethodDefinition(); // Create a method and remove straight away to cause refresh.
                                method.Name = "SC_HIDDEN";

                                // Add returns the index of the new method, so RemoveAt removes
                                // exactly that method and leaves Methods with its previous
                                // contents before the save.
                                int index = soDef.Methods.Add(method);

                                soDef.Methods.RemoveAt(index); // Remove.

                                soDef.ProjectFile.Save();
                                soDef.Save();
                                if (closeFile)
                                    soDef.ProjectFile.Close();
                            }
                            soDef = null;
                        }
                    }

                }
                else
                {
                    // Manual many-to-many associations still go through CreateManyMany, for new
                    // ones only. Other manual shapes are built row by row from the mapping grid in
                    // CreateManualAssociation.
                    if (_AssociationEventEvent.IsAssociatedObjectManyAssociation == true && _AssociationEventEvent.IsCurrentObjectManyAssociation == true)
                    {
                        if (_AssociationEventEvent.EditPosition == -1)
                            success = CreateManyMany(host);
                    }
                    else
                    {
                        CreateManualAssociation();
                    }
                }

                // The last entry of _SoDef.Associations is taken as the newly created association
                // and moved to the edited slot. Editing index 1 of three: removal leaves two,
                // creation appends a third at index 2, and it is moved back to index 1.
                if (_AssociationEventEvent.EditPosition > -1 && success)
                {
                    AssociationDefinition tmp = _SoDef.Associations[_SoDef.Associations.Count - 1];
                    _SoDef.Associations.RemoveAt(_SoDef.Associations.Count - 1);
                    _SoDef.Associations.Insert(_AssociationEventEvent.EditPosition, tmp);
                }
                _OnFinish = false;
                if (!success)
                    return success;
                return base.OnFinish(host);
            }
            // Reached when a visible page fails validation. HasValidPages has already made that
            // page current before this warning is shown.
            ModalWindow.ShowMessage(host.WindowHandle, ModalWindowIconTypes.Warning, Resource.ErrorHead, Resource.InvalidFinishMessage, ModalWindowButtonTypes.Ok);
            _OnFinish = false;
            return false;
        }

        /// <summary>
        /// Disposes the AssociationDefaultWizard
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Unhooks the handler attached in InitializeForNewExecution and disposes the shared
            // item. The three field references are cleared for either value of disposing before
            // the base runs.
            if (disposing)
            {
                // Remove event handler
                if (this != null)
                {
                    ((IPropertyWizard)this).WizardModeChanged -= new EventHandler(AssociationDefaultWizard_WizardModeChanged);
                }

                _AssociationEventEvent.Dispose();
            }
            _SoDef = null;
            _AssocDef = null;
            _AssociationEventEvent = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Writes soDef into the given project as DisplayName.sodx and returns the new file's
        /// content. A 'folder' service element is split on backslashes, and every segment but the
        /// last becomes a nested project folder, reused if present or created. 'Sales\Orders\Order'
        /// yields Sales, then Orders, and the file goes in Orders; without it the file goes at the
        /// project root.
        /// </summary>
        internal SmartObjectDefinition GetLocalSODefinition(SmartObjectDefinition soDef, IBuildProject project)
        {
            try
            {
                IProjectFolder folderini = null;
                if (soDef.Metadata.ServiceElements.GetIndexByName("folder") > -1)
                {
                    string[] folders = soDef.Metadata.ServiceElements["folder"].Value.Split('\\');
                    for (int i = 0; i < folders.Length - 1; i++)
                    {
                        if (folderini == null)
                        {
                            IProjectFolder folder;
                            if (project.Folders.Contains(folders[i]))
                                folder = project.Folders[folders[i]];
                            else
                            {
                                folder = project.CreateNewFolder();
                                folder.Name = folders[i];
                                project.Folders.Add(folder);
                            }
                            folderini = folder;
                        }
                        else
                        {
                            if (folderini != null)
                            {
                                IProjectFolder folder;
                                if (folderini.Folders.Contains(folders[i]))
                                    folder = folderini.Folders[folders[i]];
                                else
                                {
                                    folder = folderini.CreateNewFolder();
                                    folder.Name = folders[i];
                                    folderini.Folders.Add(folder);
                                }
                                folderini = folder;
                            }
                        }
                    }
                }
                if (folderini == null)
                {
                    IProjectFile file = project.CreateNewFile();
                    file.FileName = soDef.Metadata.DisplayName + ".sodx";
                    file.Content = soDef;

                    // The disk path that is deleted and recreated empty is always DisplayName.sodx
                    // directly under _SoDef.Project.FolderPath, whichever project folder the file
                    // is added to.
                    if (File.Exists(Path.Combine(_SoDef.Project.FolderPath, file.FileName)))
                    {
                        File.Delete(Path.Combine(_SoDef.Project.FolderPath, file.FileName));
                    }
                    if (!File.Exists(Path.Combine(_SoDef.Project.FolderPath, file.FileName)))
                    {
                        using (File.Create(Path.Combine(_SoDef.Project.FolderPath, file.FileName))) { }
                    }
                    project.Files.Add(file);
                    file.Save();
                    return file.Content as SmartObjectDefinition;
                }
                else
                {
                    IProjectFile file = folderini.CreateNewFile();
                    file.FileName = soDef.Metadata.DisplayName + ".sodx";
                    file.Content = soDef;
                    if (File.Exists(Path.Combine(_SoDef.Project.FolderPath, file.FileName)))
                    {
                        File.Delete(Path.Combine(_SoDef.Project.FolderPath, file.FileName));
                    }
                    if (!File.Exists(Path.Combine(_SoDef.Project.FolderPath, file.FileName)))
                    {
                        using (File.Create(Path.Combine(_SoDef.Project.FolderPath, file.FileName))) { }
                    }
                    folderini.Files.Add(file);
                    file.Save();
                    return file.Content as SmartObjectDefinition;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Finds a definition by file name, name + '.sodx'. The project's root files are searched
        /// first, then its folders depth-first through GetFolderFile; null is returned if nothing
        /// matches. A matching closed file is opened with Open(false) before its Content is
        /// returned.
        /// </summary>
        internal SmartObjectDefinition GetDefinitioninProject(IBuildProject project, string name, out bool closeFile)
        {
            closeFile = false;
            for (int i = 0; i < project.Files.Count; i++)
            {
                if (project.Files[i].FileName == name + ".sodx")
                {
                    // A root-level match reports closeFile false even when the file was opened
                    // just above; only folder matches report true.
                    closeFile = false;
                    if (!project.Files[i].IsOpen)
                    {
                        project.Files[i].Open(false);
                    }
                    return project.Files[i].Content as SmartObjectDefinition;
                }
            }

            IProjectFolderCollection folders = project.Folders;
            SmartObjectDefinition tempSO = GetFolderFile(folders, name, out closeFile);
            return tempSO;
        }

        /// <summary>
        /// Depth-first search in which each folder's files are checked before its subfolders, and
        /// the first match ends the whole search. closeFile is true only when the matching file was
        /// opened here, including inside a recursive call.
        /// </summary>
        private SmartObjectDefinition GetFolderFile(IProjectFolderCollection folders, string name, out bool closeFile)
        {
            closeFile = false;
            if (folders != null)
            {
                for (int i = 0; i < folders.Count; i++)
                {
                    for (int j = 0; j < folders[i].Files.Count; j++)
                    {
                        if (folders[i].Files[j].FileName == name + ".sodx")
                        {
                            if (!folders[i].Files[j].IsOpen)
                            {
                                closeFile = true;
                                folders[i].Files[j].Open(false);
                            }
                            return folders[i].Files[j].Content as SmartObjectDefinition;
                        }
                    }
                    if (folders[i].Folders != null)
                    {
                        if (folders[i].Folders.Count != 0)
                        {
                            SmartObjectDefinition obj = GetFolderFile(folders[i].Folders, name, out closeFile);
                            if (obj != null)
                                return obj;
                        }
                    }

                }
            }
            return null;
        }

        /// <summary>
        /// Looks up a definition by its system Name rather than by file name. Each root file whose
        /// ContentType is SmartObjectDefinition is opened if needed and compared. Non-matching
        /// files opened here are closed again and closeFile is reset. On a match, closeFile tells
        /// whether the caller must close it. Folders are searched afterwards through
        /// GetFolderFileByName.
        /// </summary>
        internal SmartObjectDefinition GetDefinitioninProjectByName(IBuildProject project, string systemname, out bool closeFile)
        {
            closeFile = false;
            SmartObjectDefinition obj = null;

            for (int i = 0; i < project.Files.Count; i++)
            {
                if (project.Files[i].ContentType == typeof(SmartObjectDefinition))
                {
                    if (!project.Files[i].IsOpen)
                    {
                        project.Files[i].Open(false);
                        closeFile = true;
                    }
                    if (null != project.Files[i].Content)
                    {
                        if ((project.Files[i].Content as SmartObjectDefinition).Name == systemname)
                        {
                            obj = project.Files[i].Content as SmartObjectDefinition;
                        }
                    }
                    if (obj != null)
                    {
                        return obj;
                    }
                    else
                    {
                        if (closeFile)
                        {
                            project.Files[i].Close();
                            closeFile = false;
                        }
                    }

                }
            }
            IProjectFolderCollection folders = project.Folders;
            SmartObjectDefinition tempSO = GetFolderFileByName(folders, systemname, out closeFile);
            return tempSO;
        }

        /// <summary>
        /// Performs the same name search inside folders: each folder's files first, then its
        /// subfolders. Every non-matching file opened here is closed again.
        /// </summary>
        private SmartObjectDefinition GetFolderFileByName(IProjectFolderCollection folders, string name, out bool closeFile)
        {
            closeFile = false;
            SmartObjectDefinition obj = null;
            if (folders != null)
            {
                for (int i = 0; i < folders.Count; i++)
                {
                    for (int j = 0; j < folders[i].Files.Count; j++)
                    {
                        if (folders[i].Files[j].ContentType == typeof(SmartObjectDefinition))
                        {
                            if (!folders[i].Files[j].IsOpen)
                            {
                                closeFile = true;
                                folders[i].Files[j].Open(false);
                            }
                            if ((folders[i].Files[j].Content as SmartObjectDefinition).Name == name)
                            {
                                obj = folders[i].Files[j].Content as SmartObjectDefinition;
                            }
                            if (null != obj)
                            {
                                return obj;
                            }
                            else
                            {
                                if (closeFile)
                                {
                                    folders[i].Files[j].Close();
                                    closeFile = false;
                                }
                            }
                        }
                    }
                    // The subfolder search runs after the file loop, and its closeFile result
                    // overwrites the caller's value.
                    if (folders[i].Folders.Count != 0)
                    {
                        SmartObjectDefinition tempSO = GetFolderFileByName(folders[i].Folders, name, out closeFile);
                        if (tempSO != null)
                            return tempSO;
                    }

                }
            }
            return null;
        }

        /// <summary>
        /// Builds the grid for manual mapping, with one row per property of soDef in property
        /// order. Each row holds the property's display name, localized type and system name. The
        /// mapped columns start empty and mappedObject is left unset; ShowManualAssoc fills them
        /// when editing.
        /// </summary>
        internal DataTable CreateMappedPropertiesTable(SmartObjectDefinition soDef)
        {
            DataTable tableNew = new DataTable("tableName");
            tableNew.Columns.Add("name");
            tableNew.Columns.Add("type");
            tableNew.Columns.Add("mappedName");
            tableNew.Columns.Add("mappedType");
            tableNew.Columns.Add("systemName");
            tableNew.Columns.Add("MappedsystemName");
            tableNew.Columns.Add("mappedObject");

            for (int i = 0; i < soDef.Properties.Count; i++)
            {

                DataRow newRow = tableNew.NewRow();
                // Columns are written by position here, so the order of the Columns.Add calls
                // above must match these indices.
                newRow[0] = soDef.Properties[i].Metadata.DisplayName; //DisplayName
                newRow[1] = GetDisplayType(soDef.Properties[i].Type); //Type translated in string
                newRow[2] = ""; //MappedName
                newRow[3] = ""; //MappedType
                newRow[4] = soDef.Properties[i].Name; //SystemName
                newRow[5] = ""; //MappedSystemName

                tableNew.Rows.Add(newRow);
            }

            return tableNew;
        }

        /// <summary>
        /// Reverses GetDisplayType. The PropertyTypes row whose displayname equals the text is
        /// found, with single quotes doubled for the Select filter and null treated as empty. Its
        /// name column is parsed back into the enum. Text not in the table leaves rows empty, and
        /// rows[0] then throws.
        /// </summary>
        internal PropertyDefinitionType GetSystemType(string propertyDefinitionType)
        {
            DataRow[] rows = _AssociationEventEvent.PropertyTypes.Select("displayname = '" + (propertyDefinitionType ?? "").Replace("'", "''") + "'");
            return (PropertyDefinitionType)Enum.Parse(typeof(PropertyDefinitionType), rows[0]["name"].ToString());
        }

        /// <summary>
        /// Builds the method grid for the service-object path, with one row per method. Each row
        /// holds the method's name, display name, raw type and localized type. mappedname,
        /// mappeddisplayname and linkedsvcobj start as DBNull. CreateOneToMany later treats a row
        /// as mapped only when mappedname.ToString() is not empty, which excludes these unfilled
        /// rows.
        /// </summary>
        internal DataTable CreateMappedMethodsTable(SmartObjectDefinition _currentDef)
        {
            DataTable tableNew = new DataTable("methodlist");
            tableNew.Columns.Add("name");
            tableNew.Columns.Add("displayname");
            tableNew.Columns.Add("type");
            tableNew.Columns.Add("typedisplay");
            tableNew.Columns.Add("mappedname");
            tableNew.Columns.Add("mappeddisplayname");
            tableNew.Columns.Add("linkedsvcobj");

            for (int i = 0; i < _currentDef.Methods.Count; i++)
            {
                DataRow newRow = tableNew.NewRow();

                newRow["name"] = _currentDef.Methods[i].Name;
                newRow["displayname"] = _currentDef.Methods[i].Metadata.DisplayName;
                newRow["type"] = _currentDef.Methods[i].Type;
                newRow["typedisplay"] = GetMethodTypeDisplay(_currentDef.Methods[i].Type);

                tableNew.Rows.Add(newRow);
            }

            return tableNew;
        }

        // Localisation of method type.
        private object GetMethodTypeDisplay(MethodDefinitionType methodDefinitionType)
        {
            // The enum name is lowercased and matched against six method kinds; any other value
            // falls back to the Execute label.
            switch (methodDefinitionType.ToString().ToLower())
            {
                case "read":
                    return Resource.MethodTypeRead;
                case "list":
                    return Resource.MethodTypeList;
                case "create":
                    return Resource.MethodTypeCreate;
                case "update":
                    return Resource.MethodTypeUpdate;
                case "delete":
                    return Resource.MethodTypeDelete;
                case "execute":
                    return Resource.MethodTypeExecute;
                default:
                    return Resource.MethodTypeExecute;
            }
        }

        /// <summary>
        /// Fills the mapped columns of a method table from an association's service object; nothing
        /// happens when the association has none. A method's execution block counts as the link
        /// when its service instance Guid matches the association's and its first service object
        /// has the same Name. The same-named row then gets that service object's first method.
        /// </summary>
        internal void BuildMethodMapping(SmartObjectDefinition soDef, DataTable table, AssociationDefinition associationDefinition)
        {
            if (associationDefinition.AssociationServiceObject != null)
            {
                SmartMethodDefinition[] currentMethods = soDef.GetSmartMethodsForServiceObject(associationDefinition.AssociationServiceObject);

                for (int i = 0; i < currentMethods.Length; i++)
                {
                    for (int k = 0; k < currentMethods[i].ExecutionBlocks.Count; k++)
                    {
                        if (currentMethods[i].ExecutionBlocks[k].ServiceInstance.Guid == associationDefinition.AssociationServiceObject.ServiceInstance.Guid &&
                            currentMethods[i].ExecutionBlocks[k].ServiceInstance.ServiceObjects[0].Name == associationDefinition.AssociationServiceObject.Name)
                        {
                            DataRow[] rows = table.Select("name='" + (currentMethods[i].Name ?? "").Replace("'", "''") + "'");
                            if (rows.Length != 0)
                            {
                                rows[0]["mappedname"] = currentMethods[i].ExecutionBlocks[k].ServiceInstance.ServiceObjects[0].Methods[0].Name;
                                rows[0]["mappeddisplayname"] = currentMethods[i].ExecutionBlocks[k].ServiceInstance.ServiceObjects[0].Methods[0].Metadata.DisplayName;

                                // linkedsvcobj is the composite display name followed by ': ', for
                                // example 'Orders: ', so CompositeObjectDisplayName must be set
                                // before this method runs, as ShowOneManyAssoc does.
                                rows[0]["linkedsvcobj"] = _AssociationEventEvent.CompositeObjectDisplayName + ": ";
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the default service instance Guid from the 'SmartObject Default ServiceInstance
        /// GUID' setting. It opens a management connection for the current object's environment and
        /// asks it for that instance in extend form. Unlike the alias search in OnFinish,
        /// exceptions from parsing the Guid or from Open are not caught here. Each call opens and
        /// closes its own connection.
        /// </summary>
        internal ServiceInstance GetDefaultServiceInstance()
        {
            Guid guid = new Guid(ConfigurationManager.Settings["SmartObject Default ServiceInstance GUID"].Value);
            EnvironmentField environmentField = Common.InitializeEnvironment(_SoDef);

            SmartObjectManagementServer managementServer = new SmartObjectManagementServer();

            managementServer.CreateConnection();
            managementServer.Connection.Open(environmentField.Value);
            ServiceInstance instance = ServiceInstance.Create(managementServer.GetServiceInstanceForExtend(guid, ""));

            managementServer.Connection.Close();

            return instance;
        }

        /// <summary>
        /// Walks the wizard's pages in order up to, but not including, currentPage. The first
        /// visible page whose Validate returns false becomes the current page, and false is
        /// returned. Hidden pages are never validated, and with currentPage null every page is
        /// checked. A null host throws ArgumentNullException.
        /// </summary>
        internal bool HasValidPages(IWizardHostService host, IWizardPage currentPage)
        {

            if (host == null)
            {
                throw new ArgumentNullException("host");
            }

            IWizardPage badPage = null;

            foreach (IWizardPage page in host.CurrentWizard.Pages)//All the pages in the wizard
            {
                if (page == currentPage)
                {
                    break;
                }

                if (page.Visible && !page.Validate())
                {
                    badPage = page;
                    break;
                }
            }

            if (badPage != null)
            {
                host.CurrentWizard.CurrentPage = badPage;
            }
            return (badPage == null);
        }

        // All property display names need to be unique on a smart object.
        private void CreateUniquePropDispName(SmartPropertyDefinition property, SmartObjectDefinition soDef)
        {
            // Compares display names case-insensitively against every property of soDef. On a
            // clash, a trailing '(n)' is incremented or '(1)' is appended, and the check restarts
            // by recursion. 'Customer ID' clashing twice becomes 'Customer ID(1)', then 'Customer
            // ID(2)'. Only the last parentheses count, so 'Total (net)' becomes 'Total (net)(1)'.
            for (int count_prop = 0; count_prop < soDef.Properties.Count; count_prop++)
            {
                if (String.Compare(soDef.Properties[count_prop].Metadata.DisplayName, property.Metadata.DisplayName, true) == 0)
                {
                    //the name entered by user has already been used, therefore create new name.
                    int indexopen = property.Metadata.DisplayName.LastIndexOf('(');
                    int indexclose = property.Metadata.DisplayName.LastIndexOf(')');
                    int i;
                    if (indexopen > -1 && indexclose > indexopen && property.Metadata.DisplayName.Length >= 2 && int.TryParse(property.Metadata.DisplayName.Substring(indexopen + 1, indexclose - indexopen - 1), out i)) // number found.
                    {
                        i++;
                        property.Metadata.DisplayName = property.Metadata.DisplayName.Substring(0, indexopen) + "(" + i + ")";
                        CreateUniquePropDispName(property, soDef);
                        return;
                    }
                    else // number not found, create new one.
                    {
                        property.Metadata.DisplayName = property.Metadata.DisplayName + "(1)";
                        CreateUniquePropDispName(property, soDef);
                        return;
                    }
                }
            }
        }

        // All property names need to be unique on a smart object.
        private void CreateUniquePropName(SmartPropertyDefinition property, SmartObjectDefinition soDef)
        {
            // Contains on soDef.Properties tests the system name. A trailing '_n' is incremented,
            // otherwise '_1' is appended, and the check repeats: 'OrderID' becomes 'OrderID_1',
            // then 'OrderID_2'. A non-numeric part after the last underscore does not count, so
            // 'Order_Date' becomes 'Order_Date_1'.
            if (soDef.Properties.Contains(property.Name))
            {
                //the name entered by user has already been used, therefore create new name.
                int indexopen = property.Name.LastIndexOf('_');
                int i;
                if (indexopen > -1 && int.TryParse(property.Name.Substring(indexopen + 1), out i)) // number found.
                {
                    i++;
                    property.Name = property.Name.Substring(0, indexopen) + "_" + i;
                    CreateUniquePropName(property, soDef);
                    return;
                }
                else // number not found, create new one.
                {
                    property.Name = property.Name + "_1";
                    CreateUniquePropName(property, soDef);
                    return;
                }
            }
        }

        private object GetDisplayType(SmartObjects.Authoring.PropertyDefinitionType propertyDefinitionType)
        {
            object returnValue;
            // Looks up the type's enum name in PropertyTypes and returns column 1, the localized
            // label. A type not listed in CreatePropertyTypes has no row, and rows[0] then throws.
            DataRow[] rows = _AssociationEventEvent.PropertyTypes.Select("name = '" + propertyDefinitionType.ToString() + "'");
            returnValue = rows[0][1].ToString();

            return returnValue;
        }

        private void ShowOneManyAssoc(SmartObjects.Authoring.AssociationDefinition associationDefinition, SmartObjectDefinition soDef)
        {
            // Loads a service-object association into the shared item for editing.
            // AssocNewProperty becomes the display name of the soDef property that the first
            // associated property maps to. IsPropertyJustExtended turns false, so CreateOneToMany
            // later takes its service-object path. The composite name comes from the association's
            // service object.
            _AssociationEventEvent.IsManualAssociation = false;
            _AssociationEventEvent.IsAssocOnCurrent = true;
            _AssociationEventEvent.AssocNewProperty = soDef.Properties[associationDefinition.AssociatedProperties[0].MapTo].Metadata.DisplayName;
            _AssociationEventEvent.IsPropertyJustExtended = false;
            _AssociationEventEvent.CompositeObjectDisplayName = associationDefinition.AssociationServiceObject.Metadata.DisplayName;

            DataTable mappedmethods = CreateMappedMethodsTable(soDef);

            BuildMethodMapping(soDef, mappedmethods, associationDefinition); //some methods are able to map

            _AssociationEventEvent.MappedMethods = mappedmethods;

            // The method grid is prefilled by BuildMethodMapping before it is stored, and only
            // then is the wizard switched to EditingPath.
            SetWizardMode(WizardModes.EditingPath);
        }

        /// <summary>
        /// Loads a manual association for editing. Each associated property's MapTo selects a row
        /// by _SoDef system name, and its Name fills the mapped columns from _AssocDef. A
        /// KeyNotFoundException from an _AssocDef lookup is swallowed, and the loop moves on to the
        /// next associated property.
        /// </summary>
        private void ShowManualAssoc(AssociationDefinition association)
        {
            _AssociationEventEvent.IsManualAssociation = true;
            SetWizardMode(WizardModes.EditingPath);

            DataTable mappedproperties = CreateMappedPropertiesTable(_SoDef);

            for (int i = 0; i < association.AssociatedProperties.Count; i++)
            {
                string mappedSystemName = association.AssociatedProperties[i].Name;
                string systemName = association.AssociatedProperties[i].MapTo;

                // Single quotes are doubled so that a name containing one does not break the
                // Select filter expression; null is treated as empty.
                DataRow[] result = mappedproperties.Select("systemName = '" + (systemName ?? "").Replace("'", "''") + "'");

                try
                {
                    if (result.Length != 0)
                    {
                        result[0]["MappedsystemName"] = mappedSystemName;
                        result[0]["mappedName"] = _AssocDef.Properties[mappedSystemName].Metadata.DisplayName;
                        result[0]["mappedType"] = _AssocDef.Properties[mappedSystemName].Type;
                        result[0]["mappedObject"] = _AssocDef.Metadata.DisplayName + " : ";

                    }
                }
                catch (KeyNotFoundException)
                {
                }
            }
            _AssociationEventEvent.MappedProperties = mappedproperties;
        }

        /// <summary>
        /// Loads a many-to-many association for editing from its composite object. That object is
        /// found in the project by the system name held in association.CompositeObject. One row per
        /// composite property is built with the columns name, description, type, key and
        /// systemname. The composite display name is also copied into the shared item.
        /// </summary>
        private void ShowManyManyAssoc(AssociationDefinition association)
        {
            _AssociationEventEvent.IsManualAssociation = false;
            SetWizardMode(WizardModes.EditingPath);

            DataTable tableNew = new DataTable("tableName");
            tableNew.Columns.Add("name");
            tableNew.Columns.Add("description");
            tableNew.Columns.Add("type");
            tableNew.Columns.Add("key");
            tableNew.Columns.Add("systemname");

            bool closeFile = false;
            SmartObjectDefinition MoMSO = GetDefinitioninProjectByName(_SoDef.Project, association.CompositeObject, out closeFile);

            for (int i = 0; i < MoMSO.Properties.Count; i++)
            {
                DataRow newRow = tableNew.NewRow();
                newRow["systemname"] = MoMSO.Properties[i].Name;
                newRow["description"] = MoMSO.Properties[i].Metadata.Description;
                newRow["name"] = MoMSO.Properties[i].Metadata.DisplayName;
                //do a well formed type
                newRow["type"] = GetDisplayType(MoMSO.Properties[i].Type);
                // The key column holds IsUnique, which CreateManyMany later reads back by
                // comparing its text with 'true' case-insensitively.
                newRow["key"] = MoMSO.Properties[i].IsUnique;
                tableNew.Rows.Add(newRow);
            }

            _AssociationEventEvent.MappedProperties = tableNew;
            _AssociationEventEvent.CompositeObjectDisplayName = MoMSO.Metadata.DisplayName;

            // The composite file is closed only when the lookup opened it, and the local reference
            // is dropped either way.
            if (MoMSO.ProjectFile != null)
            {
                if (closeFile)
                {
                    MoMSO.ProjectFile.Close();
                }
            }
            MoMSO = null;
        }

        /// <summary>
        /// Populates the property type column with the list of types
        /// </summary>
        /// <returns></returns>
        private DataTable CreatePropertyTypes()
        {
            // Rows pair each PropertyDefinitionType enum name (column 'name') with its localized
            // label (column 'displayname'). GetDisplayType and GetSystemType translate in both
            // directions through this table, so a type missing here can neither be shown nor
            // parsed back. Fifteen types are listed.
            DataTable tableNew = new DataTable("typeList");
            tableNew.Columns.Add("name");
            tableNew.Columns.Add("displayname");

            DataRow newRow = tableNew.NewRow();
            newRow[0] = SmartObjects.Authoring.PropertyDefinitionType.Autonumber.ToString();
            newRow[1] = Resource.PropTypeAutonumber;
            tableNew.Rows.Add(newRow);

            newRow = tableNew.NewRow();
            newRow[0] = SmartObjects.Authoring.PropertyDefinitionType.AutoGuid.ToString();
            newRow[1] = Resource.PropTypeAutoGuid;
            tableNew.Rows.Add(newRow);

            newRow = tableNew.NewRow();
            newRow[0] = SmartObjects.Authoring.PropertyDefinitionType.DateTime.ToString();
            newRow[1] = Resource.PropTypeDateTime;
            tableNew.Rows.Add(newRow);

            newRow = tableNew.NewRow();
            newRow[0] = SmartObjects.Authoring.PropertyDefinitionType.Decimal.ToString();
            newRow[1] = Resource.PropTypeDecimal;
            tableNew.Rows.Add(newRow);

            newRow = tableNew.NewRow();
            newRow[0] = SmartObjects.Authoring.PropertyDefinitionType.File.ToString();
            newRow[1] = Resource.PropTypeFile;
            tableNew.Rows.Add(newRow);

            newRow = tableNew.NewRow();
            newRow[0] = SmartObjects.Authoring.PropertyDefinitionType.Guid.ToString();
            newRow[1] = Resource.PropTypeGuid;
            tableNew.Rows.Add(newRow);

            newRow = tableNew.NewRow();
            newRow[0] = SmartObjects.Authoring.PropertyDefinitionType.HyperLink.ToString();
            newRow[1] = Resource.PropTypeLink;
            tableNew.Rows.Add(newRow);

            newRow = tableNew.NewRow();
            newRow[0] = SmartObjects.Authoring.PropertyDefinitionType.Image.ToString();
            newRow[1] = Resource.PropTypeImage;
            tableNew.Rows.Add(newRow);

            newRow = tableNew.NewRow();
            newRow[0] = SmartObjects.Authoring.PropertyDefinitionType.Memo.ToString();
            newRow[1] = Resource.PropTypeMemo;
            tableNew.Rows.Add(newRow);

            newRow = tableNew.NewRow();
            newRow[0] = SmartObjects.Authoring.PropertyDefinitionType.MultiValue.ToString();
            newRow[1] = Resource.PropTypeMultivalue;
            tableNew.Rows.Add(newRow);

            newRow = tableNew.NewRow();
            newRow[0] = SmartObjects.Authoring.PropertyDefinitionType.Number.ToString();
            newRow[1] = Resource.PropTypeNumber;
            tableNew.Rows.Add(newRow);

            newRow = tableNew.NewRow();
            newRow[0] = SmartObjects.Authoring.PropertyDefinitionType.Text.ToString();
            newRow[1] = Resource.PropTypeText;

            tableNew.Rows.Add(newRow);

            newRow = tableNew.NewRow();
            newRow[0] = SmartObjects.Authoring.PropertyDefinitionType.YesNo.ToString();
            newRow[1] = Resource.PropTypeYesNo;
            tableNew.Rows.Add(newRow);

            newRow = tableNew.NewRow();
            newRow[0] = SmartObjects.Authoring.PropertyDefinitionType.Date.ToString();
            newRow[1] = Resource.PropTypeDate;
            tableNew.Rows.Add(newRow);

            newRow = tableNew.NewRow();
            newRow[0] = SmartObjects.Authoring.PropertyDefinitionType.Time.ToString();
            newRow[1] = Resource.PropTypeTime;
            tableNew.Rows.Add(newRow);

            return tableNew;
        }
        #endregion Methods

        #region Events

        /// <summary>
        /// Handles the WizardModeChanged event of the PropertyWizard class to change the pages as per the mode.
        /// </summary>
        /// <param name="sender">Expecting the AssociationDefaultWizard instance.</param>
        /// <param name="e">EventArgs object containing event data.</param>
        private void AssociationDefaultWizard_WizardModeChanged(object sender, EventArgs e)
        {
            // The mode is read from the wizard's own WizardMode property rather than from the
            // event arguments.
            ChangePagesForMode(WizardMode);
        }

        /// <summary>
        /// Sets the visibility of the wizard pages for each wizard mode.
        /// </summary>
        /// <param name="wizardModes">Wizard mode for which the wizard pages are to be modified.</param>
        private void ChangePagesForMode(SourceCode.Framework.WizardModes wizardModes)
        {
            // Every listed page is made visible whatever mode is passed, so the mode has no effect
            // on page visibility. The lookups depend on the names assigned in
            // InitializeForNewExecution.
            Pages["ChoiceManualAuto"].Visible = true;
            Pages["ManualMapping"].Visible = true;
            Pages["ExtraProperties"].Visible = true;
            Pages["AdvancedFinish"].Visible = true;
            Pages["ManualFinish"].Visible = true;
            Pages["MapMethods"].Visible = true;
            Pages["AutoSettings"].Visible = true;
        }

        #endregion Events

        /// <summary>
        /// Functions to Create the Many to Many Association, implements a compound SO
        /// </summary>
        /// <returns></returns>
        private bool CreateManyMany(IWizardHostService host)
        {

            // When adding, a second ManyToMany association from the current object to the same
            // associated object is refused with a warning, and false is returned. Editing skips
            // this check because OnFinish calls this method while the edited association is still
            // in the list.
            for (int i = 0; i < _SoDef.Associations.Count; i++)
            {
                if (_SoDef.Associations[i].SmartObjectName == _AssociationEventEvent.AssociatedSmartObjectName && _SoDef.Associations[i].AssociationType == AssociationType.ManyToMany && _AssociationEventEvent.EditPosition == -1)
                {
                    ModalWindow.ShowMessage(host.WindowHandle, ModalWindowIconTypes.Warning,
                            Resource.ErrorHead, string.Format(Resource.InvalidManyToManyAssoc, this._AssociationEventEvent.AssociatedSmartObjectDisplayName), ModalWindowButtonTypes.Ok);

                    return false;
                }
            }

            // Create new SO
            SmartObjectManagementServer server = new SmartObjectManagementServer();

            // The rest runs only when both sides are many; otherwise true is returned and nothing
            // is created.
            if (_AssociationEventEvent.IsAssociatedObjectManyAssociation == true && _AssociationEventEvent.IsCurrentObjectManyAssociation == true)
            {

                EnvironmentField env = Common.InitializeEnvironment(_SoDef);

                server.CreateConnection();
                server.Connection.Open(env.Value);
                List<SmartPropertyDefinition> propList = new List<SmartPropertyDefinition>();

                // Each CompositeProperties row becomes a composite property, read from the columns
                // systemname, name, description, systemtype and key. systemtype is parsed
                // case-insensitively, and auto types become stored types. The key counts as unique
                // only when its text is 'true' in any case. Row order matters: property 0 links to
                // the current object and property 1 to the associated one.
                for (int i = 0; i < _AssociationEventEvent.CompositeProperties.Rows.Count; i++)
                {
                    SmartPropertyDefinition prop = new SmartPropertyDefinition();
                    propList.Add(prop);
                    prop.Name = _AssociationEventEvent.CompositeProperties.Rows[i]["systemname"].ToString();
                    prop.Metadata.DisplayName = _AssociationEventEvent.CompositeProperties.Rows[i]["name"].ToString();
                    prop.Metadata.Description = _AssociationEventEvent.CompositeProperties.Rows[i]["description"].ToString();
                    prop.Type = (PropertyDefinitionType)Enum.Parse(typeof(PropertyDefinitionType), _AssociationEventEvent.CompositeProperties.Rows[i]["systemtype"].ToString(), true);

                    if (prop.Type == SmartObjects.Authoring.PropertyDefinitionType.Autonumber)
                        prop.Type = Authoring.PropertyDefinitionType.Number;

                    if (prop.Type == Authoring.PropertyDefinitionType.AutoGuid)
                        prop.Type = Authoring.PropertyDefinitionType.Guid;

                    if (_AssociationEventEvent.CompositeProperties.Rows[i]["key"].ToString().ToLower() == "true")
                        prop.IsUnique = true;
                    else
                        prop.IsUnique = false;
                }

                // For a self-association, the second link property gets '_1' and '(1)', so
                // 'Employee_ID' becomes 'Employee_ID_1'. This step needs at least two rows.
                if (_SoDef.Name == _AssocDef.Name)
                {
                    propList[1].Name = propList[1].Name + "_1";
                    propList[1].Metadata.DisplayName = propList[1].Metadata.DisplayName + "(1)";
                }

                ExtendObject extendinstance = GetDefaultServiceInstance().GetCreateExtender();

                string suggestedName = _AssociationEventEvent.CompositeObjectDisplayName;
                Guid guid = Guid.Empty;
                // A new composite object gets a name not yet used on the server, through
                // CreateUniqueSOName. When editing, the name is kept and the Guid of the existing
                // composite file in the project is read. That Guid is assigned to the rebuilt
                // definition below, so it keeps its identity.
                if (_AssociationEventEvent.EditPosition == -1)
                {
                    suggestedName = CreateUniqueSOName(suggestedName, server);
                }
                else
                {
                    bool closeFile = false;
                    SmartObjectDefinition MoMDef = GetDefinitioninProject(_SoDef.Project, suggestedName, out closeFile);
                    if (MoMDef != null)
                    {
                        guid = MoMDef.Guid;
                        if (null != MoMDef.ProjectFile)
                        {
                            if (closeFile)
                                MoMDef.ProjectFile.Close();
                        }
                        MoMDef = null;
                    }
                }
                _AssociationEventEvent.CompositeObjectDisplayName = suggestedName;

                SmartObjectDefinition MoMDefinition = new SmartObjectDefinition();

                string formattedAlias = FormatSmartObject.FormatSystemName(_AssociationEventEvent.AssocAliasName);
                Display displayAlias = new Display(_AssociationEventEvent.AssocAliasDisplayName);

                // Each link from the composite to one side is named after the composite name plus
                // that side's display name. 'Student Course' plus 'Student' gives 'Student Course
                // Student'.
                string formattedAliasCompound = FormatSmartObject.FormatSystemName(_AssociationEventEvent.CompositeObjectDisplayName + " " + _SoDef.Metadata.DisplayName);
                Display displayAliasCompound = new Display(_AssociationEventEvent.CompositeObjectDisplayName + " " + _SoDef.Metadata.DisplayName);

                bool closeFile2 = false;
                // A non-manual composite is created from propList with the extender. A manual
                // composite is loaded from the project by CompositeSmartObjectName instead. The
                // current object is then flagged with a 'ManuallyAssociated' service element set
                // to 'True', added or overwritten.
                if (_AssociationEventEvent.IsManualAssociation == false && _AssociationEventEvent.IsAssociatedObjectManyAssociation == true && _AssociationEventEvent.IsCurrentObjectManyAssociation == true)
                {
                    MoMDefinition = new SmartObjectDefinition();
                    MoMDefinition.Create(this._AssociationEventEvent.CompositeObjectDisplayName, propList, extendinstance, true);

                    if (!guid.Equals(Guid.Empty))
                    {
                        MoMDefinition.Guid = guid;
                    }
                }
                else if (_AssociationEventEvent.IsManualAssociation)
                {
                    if (this._AssociationEventEvent.IsAssociatedObjectManyAssociation == true && this._AssociationEventEvent.IsCurrentObjectManyAssociation == true)
                    {
                        MoMDefinition = GetDefinitioninProject(_SoDef.Project, this._AssociationEventEvent.CompositeSmartObjectName, out closeFile2);
                        if (!_SoDef.Metadata.ServiceElements.ContainsName("ManuallyAssociated"))
                        {
                            _SoDef.Metadata.AddServiceElement("ManuallyAssociated", "True");
                        }
                        else
                        {
                            _SoDef.Metadata.ServiceElements["ManuallyAssociated"].Value = "True";
                        }
                    }
                }

                // Links composite property 0 to the current key and property 1 to the associated
                // key. These indices must match the row order of CompositeProperties.
                MoMDefinition.AddAssociation(_SoDef,
                    this._SoDef.Properties[this._AssociationEventEvent.CurrentObjectKey],
                    MoMDefinition.Properties[0],
                    formattedAliasCompound,
                    displayAliasCompound,
                    formattedAlias);


                formattedAliasCompound = FormatSmartObject.FormatSystemName(_AssociationEventEvent.CompositeObjectDisplayName + " " + _AssocDef.Metadata.DisplayName);
                displayAliasCompound = new Display(this._AssociationEventEvent.CompositeObjectDisplayName + " " + this._AssocDef.Metadata.DisplayName);

                MoMDefinition.AddAssociation(_AssocDef,
                      _AssocDef.Properties[this._AssociationEventEvent.AssociatedObjectKey],
                      MoMDefinition.Properties[1],
                      formattedAliasCompound,
                      displayAliasCompound,
                      formattedAlias);


                // For a non-manual composite, any project file with the same name is removed from
                // the project and closed, and its disk file is deleted. An empty file is then
                // created on disk, and the new definition is added and saved as
                // CompositeObjectDisplayName.sodx.
                if (!(_AssociationEventEvent.IsManualAssociation) && _AssociationEventEvent.IsAssociatedObjectManyAssociation == true
                    && _AssociationEventEvent.IsCurrentObjectManyAssociation == true)
                {
                    IProjectFile file = _SoDef.Project.CreateNewFile();

                    file.FileName = this._AssociationEventEvent.CompositeObjectDisplayName + ".sodx";
                    file.Content = MoMDefinition;

                    bool closeFile = false;
                    SmartObjectDefinition MoMDef = GetDefinitioninProject(_SoDef.Project, this._AssociationEventEvent.CompositeObjectDisplayName, out closeFile);
                    if (MoMDef != null)
                    {
                        if (null != MoMDef.ProjectFile)
                        {
                            _SoDef.Project.Files.Remove(MoMDef.ProjectFile);
                            MoMDef.ProjectFile.Close();
                        }
                        MoMDef = null;
                        File.Delete(Path.Combine(_SoDef.Project.FolderPath, file.FileName));

                    }
                    if (!File.Exists(Path.Combine(_SoDef.Project.FolderPath, file.FileName)))
                    {
                        using (File.Create(Path.Combine(_SoDef.Project.FolderPath, file.FileName))) { }
                    }
                    _SoDef.Project.Files.Add(file);
                    file.Save();
                }

                // The current object gets a ManyToMany association through the composite using
                // property 0. The associated object gets the mirror using property 1 when it is in
                // the project. That copy is saved and then closed only if the lookup opened it.
                _SoDef.AddAssociation(_AssocDef,//adding the association to the second SO
                    MoMDefinition,
                    _AssocDef.Properties[this._AssociationEventEvent.AssociatedObjectKey],
                    _SoDef.Properties[this._AssociationEventEvent.CurrentObjectKey],
                    MoMDefinition.Properties[0],
                    AssociationType.ManyToMany,
                    formattedAlias,
                    displayAlias);

                bool closeFile3 = false;
                SmartObjectDefinition associatedSO = GetDefinitioninProject(this._SoDef.Project, _AssocDef.Metadata.DisplayName, out closeFile3);
                if (associatedSO != null)
                {
                    associatedSO.AddAssociation(_SoDef,//we add it to the target if local
                        MoMDefinition,
                        _SoDef.Properties[this._AssociationEventEvent.CurrentObjectKey],
                        _AssocDef.Properties[this._AssociationEventEvent.AssociatedObjectKey],
                        MoMDefinition.Properties[1],
                        AssociationType.ManyToMany,
                        formattedAlias,
                        displayAlias);

                    if (associatedSO.ProjectFile != null)
                    {
                        associatedSO.ProjectFile.Save();
                        associatedSO.Save();

                        if (closeFile3)
                        {
                            associatedSO.ProjectFile.Close();
                        }
                        associatedSO = null;
                    }

                }

                // A manual composite was loaded rather than created, so it is saved here. Its file
                // is closed again only when it was not open before saving.
                if (this._AssociationEventEvent.IsManualAssociation)
                {
                    if (this._AssociationEventEvent.IsAssociatedObjectManyAssociation == true && this._AssociationEventEvent.IsCurrentObjectManyAssociation == true)
                    {
                        if (null != MoMDefinition)
                        {
                            if (null != MoMDefinition.ProjectFile)
                            {
                                bool fileWasOpen = MoMDefinition.ProjectFile.IsOpen;
                                MoMDefinition.ProjectFile.Save();
                                MoMDefinition.Save();
                                if (!fileWasOpen)
                                {
                                    MoMDefinition.ProjectFile.Close();
                                }
                                MoMDefinition = null;
                            }
                        }
                    }
                }


                // An exception from opening the server connection at the start ends the method
                // before any definition has been changed.
                propList.Clear();
                server.Connection.Close();
                return true;
            }
            else
            {
                return true;
            }

        }

        #region" name autogeneration functions "

        /// <summary>
        /// create a new unique name for the SO based on the display name, if not unique should be (1) instead of (display name)
        /// </summary>
        /// <param name="displayname"></param>
        /// <param name="server"></param>
        /// <returns></returns>
        private string CreateUniqueSOName(string displayname, SmartObjectManagementServer server)
        {
            // The system-name form of displayname is checked on the server. While a smart object
            // with that name exists, a trailing '(n)' is incremented or '(1)' is appended, and the
            // check repeats. If 'Student Course' is taken and 'Student Course(1)' is free, the
            // latter is returned. The display form is returned, not the system name.
            string temp = FormatSmartObject.FormatSystemName(displayname);
            if (server.GetSmartObjects(temp).SmartObjects.Count == 0)
            {
                return displayname;
            }
            //the name entered by user has already been used, therefore create new name.
            int indexopen = displayname.LastIndexOf('(');
            int indexclose = displayname.LastIndexOf(')');
            int i;
            if (indexopen > -1 && indexclose > indexopen && displayname.Length >= 2 && int.TryParse(displayname.Substring(indexopen + 1, indexclose - indexopen - 1), out i)) // number found.
            {
                i++;
                displayname = displayname.Substring(0, indexopen) + "(" + i + ")";
                return CreateUniqueSOName(displayname, server);
            }
            displayname += "(1)";
            return CreateUniqueSOName(displayname, server);
        }


        private string CreateUniqueSvcObjName(string displayname, Guid instGuid, SmartObjectManagementServer server, SmartObjectDefinition soDef)
        {
            // Makes a service object display name unique in two places. It is checked first
            // against the default service instance on the server, then against the service objects
            // of soDef's own associations. A clash in either place adds or increments a trailing
            // '(n)', and both checks run again on the new name.
            string assocName = FormatSmartObject.FormatSystemName(displayname);
            Guid guid = new Guid(ConfigurationManager.Settings["SmartObject Default ServiceInstance GUID"].Value);
            if (server.CheckServiceInstanceForServiceObject(guid, assocName) == false)
            {
                // Check if in same sodef.
                for (int i = 0; i < soDef.Associations.Count; i++)
                {
                    if (soDef.Associations[i].AssociationServiceObject != null &&
                        soDef.Associations[i].AssociationServiceObject.Metadata.DisplayName == displayname)
                    {
                        int numb;
                        // the name entered by user has already been used, therefore create new name.
                        int indexopen = displayname.LastIndexOf('(');
                        int indexclose = displayname.LastIndexOf(')');

                        if (indexopen > -1 && indexclose > indexopen && displayname.Length >= 2 && int.TryParse(displayname.Substring(indexopen + 1, indexclose - indexopen - 1), out numb)) // number found.
                        {
                            numb++;
                            displayname = displayname.Substring(0, indexopen) + "(" + numb + ")";
                            return CreateUniqueSvcObjName(displayname, instGuid, server, soDef);
                        }
                        else // number not found, create new one.
                        {
                            displayname = displayname + "(1)";

                            return CreateUniqueSvcObjName(displayname, instGuid, server, soDef);
                        }
                    }
                }
                return displayname;
            }
            // the name entered by user has already been used, therefore create new name.
            int number;
            int index = displayname.LastIndexOf('(');
            int close = displayname.LastIndexOf(')');
            if (index > -1 && close > index && displayname.Length >= 2 && int.TryParse(displayname.Substring(index + 1, close - index - 1), out number)) // number found.
            {
                number++;
                displayname = displayname.Substring(0, index) + "(" + number + ")";
                return CreateUniqueSvcObjName(displayname, instGuid, server, soDef);
            }
            else // number not found, create new one.
            {
                displayname = displayname + "(1)";
                return CreateUniqueSvcObjName(displayname, instGuid, server, soDef);
            }
        }

        /// <summary>
        /// Returns name when the server reports it unique as a smart object system name. Otherwise
        /// a trailing '_n' is incremented or '_1' appended, and the check repeats. numberRef
        /// changes only when an existing suffix is incremented. With 'Orders' and 'Orders_1' taken,
        /// 'Orders_1' is tried with numberRef unchanged, then 'Orders_2' with numberRef 2.
        /// </summary>
        internal string GetUniqueAliasName(string name, SmartObjectManagementServer server, ref int numberRef)
        {
            if (server.IsSystemNameUniqueSmartObject(name))
            {
                return name;
            }
            else
            {
                int number;
                int index = name.LastIndexOf('_');
                if (index > -1 && int.TryParse(name.Substring(index + 1), out number))
                {
                    number++;
                    name = name.Substring(0, index) + "_" + number;
                    numberRef = number;
                    name = GetUniqueAliasName(name, server, ref numberRef);
                }
                else
                {
                    name = name + "_1";
                    number = 1;
                    name = GetUniqueAliasName(name, server, ref numberRef);
                }
                return name;
            }
        }

        #endregion

        /// <summary>
        /// Creates a new property on soDef that carries the associated key, adds the association
        /// and returns that property. The type is OneToOne when both sides are one, otherwise
        /// ManyToOne, regardless of the caller's type. With IsPropertyJustExtended only a plain
        /// property and association are added. Otherwise a new service object on the default
        /// service instance backs the association, and the chosen methods are mapped to it.
        /// </summary>
        private SmartPropertyDefinition CreateOneToMany(SmartObjectDefinition soDef, SmartObjectDefinition assocSoDef, SmartPropertyDefinition soProp, SmartPropertyDefinition assocSoProp)
        {
            AssociationType type = AssociationType.ManyToOne;

            if (this._AssociationEventEvent.IsAssociatedObjectManyAssociation == false &&
                this._AssociationEventEvent.IsCurrentObjectManyAssociation == false)
                type = AssociationType.OneToOne;

            if (_AssociationEventEvent.IsPropertyJustExtended)
            {
                SmartObjectManagementServer server = new SmartObjectManagementServer();

                SmartPropertyDefinition newProperty = new SmartPropertyDefinition();
                newProperty.Name = FormatSmartObject.FormatSystemName(_AssociationEventEvent.AssocNewProperty);
                newProperty.Metadata.DisplayName = _AssociationEventEvent.AssocNewProperty;
                newProperty.Type = assocSoProp.Type;
                if (newProperty.Type == SmartObjects.Authoring.PropertyDefinitionType.AutoGuid)
                    newProperty.Type = Authoring.PropertyDefinitionType.Guid;

                if (newProperty.Type == SmartObjects.Authoring.PropertyDefinitionType.Autonumber)
                    newProperty.Type = Authoring.PropertyDefinitionType.Number;

                // Create unique new name for new property.
                CreateUniquePropDispName(newProperty, soDef);
                CreateUniquePropName(newProperty, soDef);

                soDef.AddSmartObjectProperties(new SmartPropertyDefinition[] { newProperty });

                // One-to-one marks the new property as unique on the extending object through a
                // 'unique' service element.
                if (type == AssociationType.OneToOne)
                    soDef.ExtendingObject.Properties[newProperty.Name].Metadata.AddServiceElement("unique", "true");

                string formattedAlias = FormatSmartObject.FormatSystemName(this._AssociationEventEvent.AssocAliasName);
                Display displayAlias = new Display(this._AssociationEventEvent.AssocAliasDisplayName);
                soDef.AddAssociation(assocSoDef, assocSoProp, newProperty, type, formattedAlias, displayAlias);
                return newProperty;
            }

            SmartObjectManagementServer managementServer = new SmartObjectManagementServer();

            EnvironmentField environmentField = Common.InitializeEnvironment(_SoDef);

            managementServer.CreateConnection();
            managementServer.Connection.Open(environmentField.Value);

            // The service object gets two properties. Index 0 holds soProp, named
            // soDef.Name_soProp.Name, as an alternative key; index 1 holds assocSoProp as the
            // lookup for selection. Case-insensitive name clashes get '_1' and '(1)'. A
            // self-association on 'Employee' keyed by 'ID' gives 'Employee_ID' and
            // 'Employee_ID_1'.
            SmartObjects.Authoring.ExtendObjectProperty[] extendobjectProperties = new SmartObjects.Authoring.ExtendObjectProperty[2];
            extendobjectProperties[0] = new SmartObjects.Authoring.ExtendObjectProperty();
            extendobjectProperties[1] = new SmartObjects.Authoring.ExtendObjectProperty();

            extendobjectProperties[0].Name = soDef.Name + "_" + soProp.Name;
            extendobjectProperties[0].Type = soProp.Type;
            if (extendobjectProperties[0].Type == SmartObjects.Authoring.PropertyDefinitionType.Autonumber)
                extendobjectProperties[0].Type = Authoring.PropertyDefinitionType.Number;

            if (extendobjectProperties[0].Type == SmartObjects.Authoring.PropertyDefinitionType.AutoGuid)
                extendobjectProperties[0].Type = Authoring.PropertyDefinitionType.Guid;

            extendobjectProperties[0].Metadata.DisplayName = soDef.Metadata.DisplayName + " " + soProp.Metadata.DisplayName;
            extendobjectProperties[0].Metadata.Description = soProp.Metadata.Description;
            extendobjectProperties[0].ExtendType = SmartObjects.Authoring.ExtendPropertyType.GetAlternativeKey;

            extendobjectProperties[1].Name = assocSoDef.Name + "_" + assocSoProp.Name;
            if (extendobjectProperties[1].Name.ToLower() == extendobjectProperties[0].Name.ToLower())
            {
                extendobjectProperties[1].Name = extendobjectProperties[1].Name + "_1";
            }
            extendobjectProperties[1].Metadata.DisplayName = assocSoDef.Metadata.DisplayName + " " + assocSoProp.Metadata.DisplayName;
            if (extendobjectProperties[1].Metadata.DisplayName.ToLower() == extendobjectProperties[0].Metadata.DisplayName.ToLower())
            {
                extendobjectProperties[1].Metadata.DisplayName += "(1)";
            }

            extendobjectProperties[1].Type = assocSoProp.Type;
            if (extendobjectProperties[1].Type == SmartObjects.Authoring.PropertyDefinitionType.Autonumber)
                extendobjectProperties[1].Type = Authoring.PropertyDefinitionType.Number;

            if (extendobjectProperties[1].Type == SmartObjects.Authoring.PropertyDefinitionType.AutoGuid)
                extendobjectProperties[1].Type = Authoring.PropertyDefinitionType.Guid;

            extendobjectProperties[1].Metadata.Description = assocSoProp.Metadata.Description;
            extendobjectProperties[1].ExtendType = SmartObjects.Authoring.ExtendPropertyType.GetLookupAndAssociationForSelection;

            SmartPropertyDefinition newProp = new SmartPropertyDefinition();
            // The new property takes the associated key's type, with auto types turned into stored
            // types. Its display and system names are made unique on soDef before it is added.
            newProp.Name = FormatSmartObject.FormatSystemName(_AssociationEventEvent.AssocNewProperty);
            newProp.Metadata.DisplayName = _AssociationEventEvent.AssocNewProperty;
            newProp.Type = assocSoProp.Type;
            if (newProp.Type == SmartObjects.Authoring.PropertyDefinitionType.AutoGuid)
                newProp.Type = Authoring.PropertyDefinitionType.Guid;

            if (newProp.Type == SmartObjects.Authoring.PropertyDefinitionType.Autonumber)
                newProp.Type = Authoring.PropertyDefinitionType.Number;

            CreateUniquePropDispName(newProp, soDef);

            CreateUniquePropName(newProp, soDef);

            soDef.Properties.Add(newProp);

            // Only a new association picks a fresh service object name. An edit keeps the
            // composite name loaded by ShowOneManyAssoc.
            if (_AssociationEventEvent.EditPosition == -1)
            {
                _AssociationEventEvent.CompositeObjectDisplayName = CreateUniqueSvcObjName(_AssociationEventEvent.CompositeObjectDisplayName,
                                               new Guid(ConfigurationManager.Settings["SmartObject Default ServiceInstance GUID"].Value), managementServer, soDef);
            }

            string formattedAlias2 = FormatSmartObject.FormatSystemName(_AssociationEventEvent.AssocAliasName);
            Display displayAlias2 = new Display(_AssociationEventEvent.AssocAliasDisplayName);
            AssociationDefinition tmp = soDef.AddAssociation(assocSoDef, assocSoProp, newProp, type, formattedAlias2,
                                                               GetDefaultServiceInstance(), _AssociationEventEvent.CompositeObjectDisplayName,
                                                               extendobjectProperties, displayAlias2);

            if (type == AssociationType.OneToOne)
                tmp.AssociationServiceObject.Properties[extendobjectProperties[1].Name].Metadata.AddServiceElement("unique", "true");

            // For each method row with a mapped name, the soDef method is mapped to the service
            // object method; Map returns the name of the resulting execution block. soProp and the
            // new property are then mapped to service object properties 0 and 1 within that block.
            for (int i = 0; i < _AssociationEventEvent.MappedMethods.Rows.Count; i++)
            {
                if (_AssociationEventEvent.MappedMethods.Rows[i]["mappedname"].ToString() != "")
                {
                    SmartMethodDefinition methodName = soDef.Methods[_AssociationEventEvent.MappedMethods.Rows[i]["name"].ToString()];

                    string name = methodName.Map(tmp.AssociationServiceObject.Methods[_AssociationEventEvent.MappedMethods.Rows[i]["mappedname"].ToString()]);
                    soDef.MapProperty(soProp, tmp.AssociationServiceObject.Properties[0], name, methodName.Name);
                    soDef.MapProperty(newProp, tmp.AssociationServiceObject.Properties[1], name, methodName.Name);

                    // For list methods with more than one block, every block but the last is
                    // searched for an input property mapped as a Parameter named after soProp. The
                    // first one found is joined to the mapped block on service object property 0.
                    // When the method has no joins yet, that property's service object becomes the
                    // join start.
                    if (methodName.Type == MethodDefinitionType.list && methodName.ExecutionBlocks.Count > 1)
                    {
                        ServiceObjectProperty foundProp = null;
                        string sblockname = "";
                        for (int j = 0; j < methodName.ExecutionBlocks.Count - 1; j++)
                        {
                            ServiceObject svcObj = methodName.ExecutionBlocks[j].ServiceInstance.ServiceObjects[0];
                            if (null != foundProp)
                            {//if found break the loop.
                                break;
                            }
                            for (int input = 0; input < svcObj.Properties.Count; input++)
                            {
                                if (null != svcObj.Properties[input].Map && svcObj.Properties[input].Map.MappingType == PropertyMappingType.Parameter)
                                {
                                    if (svcObj.Properties[input].Map.Name == soProp.Name)
                                    {
                                        foundProp = svcObj.Properties[input];
                                        sblockname = methodName.ExecutionBlocks[j].Name;
                                        break;
                                    }
                                }
                            }
                        }
                        if (null != foundProp)
                        {
                            ServiceJoin serviceJoin = new ServiceJoin();
                            serviceJoin.From = methodName.ExecutionBlocks[sblockname].ServiceInstance.ServiceObjects[0];
                            serviceJoin.FromResultName = sblockname;
                            serviceJoin.To = methodName.ExecutionBlocks[name].ServiceInstance.ServiceObjects[0];
                            serviceJoin.ToResultName = name;
                            serviceJoin.AddCondition("0", tmp.AssociationServiceObject.Properties[0], foundProp);


                            if (methodName.JoinDetails.ServiceJoins.Count > 0)
                            {
                                methodName.JoinDetails.ServiceJoins.Add(serviceJoin);
                            }
                            else
                            {
                                methodName.JoinDetails.From = foundProp.ServiceObject;
                                methodName.JoinDetails.ServiceJoins.Add(serviceJoin);
                            }

                        }
                    }

                }
            }

            managementServer.Connection.Close();
            return newProp;
        }

        /// <summary>
        /// Creates a manual association from the mapping grid; nothing happens when
        /// MappedProperties is null. Each row with a mapped system name adds one association entry
        /// on the current object, from the row's current property to its mapped associated
        /// property. A mirror is added on the associated object's project copy when one is found.
        /// </summary>
        private void CreateManualAssociation()
        {
            if (null != _AssociationEventEvent.MappedProperties)
            {
                AssociationType typeToAssoc = AssociationType.ManyToOne;
                AssociationType actualType = AssociationType.OneToMany;

                // typeToAssoc is stored on the current object and actualType on the mirror.
                // Current many with associated one gives ManyToOne here and OneToMany on the
                // mirror, and current one with associated many gives the reverse. Equal sides give
                // OneToOne or ManyToMany on both.
                if (_AssociationEventEvent.IsCurrentObjectManyAssociation == true && _AssociationEventEvent.IsAssociatedObjectManyAssociation == true)
                {
                    typeToAssoc = AssociationType.ManyToMany;
                    actualType = AssociationType.ManyToMany;
                }
                else if (_AssociationEventEvent.IsCurrentObjectManyAssociation == false && _AssociationEventEvent.IsAssociatedObjectManyAssociation == false)
                {
                    typeToAssoc = AssociationType.OneToOne;
                    actualType = AssociationType.OneToOne;
                }
                else if (_AssociationEventEvent.IsCurrentObjectManyAssociation == true && _AssociationEventEvent.IsAssociatedObjectManyAssociation == false)
                {
                    typeToAssoc = AssociationType.ManyToOne;
                    actualType = AssociationType.OneToMany;
                }
                else
                {
                    typeToAssoc = AssociationType.OneToMany;
                    actualType = AssociationType.ManyToOne;
                }
                bool closingfile = false;
                SmartObjectDefinition assocDef = GetDefinitioninProject(_SoDef.Project, this._AssocDef.Metadata.DisplayName, out closingfile);

                for (int i = 0; i < _AssociationEventEvent.MappedProperties.Rows.Count; i++)
                {
                    // The column was added as 'MappedsystemName'. DataTable column lookup falls
                    // back to a case-insensitive match, so 'mappedSystemName' finds it, and DBNull
                    // reads as empty.
                    if (!(string.IsNullOrEmpty(this._AssociationEventEvent.MappedProperties.Rows[i]["mappedSystemName"].ToString())))
                    {
                        string formattedAlias = FormatSmartObject.FormatSystemName(this._AssociationEventEvent.AssocAliasName);
                        Display displayAlias = new Display(this._AssociationEventEvent.AssocAliasDisplayName);

                        this._SoDef.AddAssociation(this._AssocDef, this._AssocDef.Properties[this._AssociationEventEvent.MappedProperties.Rows[i]["mappedSystemName"].ToString()],
                            this._SoDef.Properties[this._AssociationEventEvent.MappedProperties.Rows[i]["systemName"].ToString()],
                            typeToAssoc, formattedAlias, displayAlias);

                        if (assocDef != null)
                        {
                            assocDef.AddAssociation(this._SoDef, this._SoDef.Properties[this._AssociationEventEvent.MappedProperties.Rows[i]["systemName"].ToString()],
                                this._AssocDef.Properties[this._AssociationEventEvent.MappedProperties.Rows[i]["mappedSystemName"].ToString()],
                                actualType, formattedAlias, displayAlias);
                        }
                    }
                }

                // The mirror copy is saved only when it has a project file, and it is closed only
                // when the lookup opened it.
                if (assocDef != null)
                {
                    if (null != assocDef.ProjectFile)
                    {
                        assocDef.ProjectFile.Save();
                        assocDef.Save();

                        if (closingfile)
                            assocDef.ProjectFile.Close();


                    }
                    assocDef = null;
                }
            }
        }
    }
}
