/*
 * Drives a tree browser over a workflow process's data. It registers tree images, tracks which
 * field categories are shown, and uses each context change to decide whether to show itself and
 * reload the tree. Keyboard and drag-and-drop handlers add, delete, copy and move data fields and
 * XML fields between process and step collections, using copies made by CloneDataField. Before the
 * tree is queried, InitializeDefinition makes sure the context's process owns an associations
 * wizard definition and caches it. The static helpers read, build, edit and serialize XML schemas
 * for XML fields, map schema types to CLR types, and open designer transactions through the owning
 * process.
 */
using System;
using System.Windows;
using System.Windows.Input;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Associations;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Properties;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using WizardHost = SourceCode.Workflow.VisualDesigners.WizardHost;
using System.Collections.Generic;
using SourceCode.Framework;
using System.Configuration;
using SourceCode.Configuration;
using SourceCode.Categories.Client.Core;
using System.ComponentModel.Design;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using KeyStates = SourceCode.Workflow.Plugins.ObjectBrowser.KeyStates;
using DragDropEffects = SourceCode.Workflow.Plugins.ObjectBrowser.DragDropEffects;

namespace SourceCode.Workflow.Plugins.DataBrowser
{
    [PluginDescription("Data Browser")]
    public class DataBrowserPlugin : ObjectBrowserPlugin
    {
        //DataFields,DataField,Activities,Activity,XmlFields,XmlField
        internal const String IMGKEY_DATAVIEWER = "DataViewer";
        /// <summary>
        /// Keys into the Images and CollapsedImages maps that the constructor fills. The keys
        /// ending in Collapsed are registered only in CollapsedImages, and each is paired with the
        /// same root item type as its expanded counterpart.
        /// </summary>
        internal const String IMGKEY_DATAFIELDS = "ProcessDF_Open";
        internal const String IMGKEY_DATAFIELD = "DataField";
        internal const String IMGKEY_ACTIVITIES = "Activities";
        internal const String IMGKEY_ACTIVITY = "Activity";
        internal const String IMGKEY_XMLFIELDS = "XmlFields";
        internal const String IMGKEY_XMLFIELD = "XmlField";
        internal const String IMGKEY_XMLGROUP = "XmlGroup";
        internal const String IMGKEY_XMLITEM = "XmlItem";
        internal const String IMGKEY_XMLATTRIBUTEITEM = "XmlAttributeItem";
        internal const String IMGKEY_XMLITEM_REPEATING = "XmlItemRepeating";
        internal const String IMGKEY_XMLGROUP_REPEATING = "XmlGroupRepeating";
        internal const String IMGKEY_REFERENCESNODE = "References";
        internal const String IMGKEY_REFERENCE = "Reference";
        internal const String IMGKEY_REFERENCEPROP = "ReferenceProp";
        internal const String IMGKEY_ASSOCIATIONSNODE = "Associations";
        internal const String IMGKEY_ASSOCIATIONSITEM = "AssociationsItem";
        internal const String IMGKEY_DATAFIELDSCOLLAPSED = "DataFieldsCollapsed";
        internal const String IMGKEY_ACTIVITIESCOLLAPSED = "ActivitiesCollapsed";
        internal const String IMGKEY_XMLCOLLAPSED = "XmlFieldsCollapsed";
        internal const String IMGKEY_ASSOCIATIONSCOLLAPSED = "AssociationsCollapsed";
        internal const String IMGKEY_REFERENCESCOLLAPSED = "ReferencesCollapsed";
        /// <summary>
        /// Raised by OnFieldCategoryVisibilityChanged after every toggle, with this plugin as
        /// sender. It is a plain delegate field, so subscribers combine onto it directly. Dispose
        /// clears it.
        /// </summary>
        internal EventHandler<FieldCategoryVisibilityEventArgs> FieldCategoryVisibilityChanged = null;
        /// <summary>
        /// Filled by InitializeDefinition from the process's wizard definition, or created there
        /// when none exists. Every non-array context change resets it to null before the definition
        /// is rebuilt.
        /// </summary>
        private AssociationsPropertyDefinition _associationsPropertyDefinition = null;
        /// <summary>
        /// Maps category name to a shown flag. It is seeded from configuration in the constructor,
        /// so it is null only before LoadFieldCategoryVisibilityFlags runs or after Dispose.
        /// </summary>
        private Dictionary<String, bool> _fieldCategoryVisibility;
        /// <summary>
        /// Cached enclosing item of the current context. It is read and written through
        /// TopMostParent.
        /// </summary>
        private Object _topMostParent;
        /// <summary>
        /// Last context the browser accepted. OnContextChanged compares it by reference to skip
        /// repeated resets, and OnReset tests it for null to decide whether the tree may be
        /// queried.
        /// </summary>
        private Object _currentContext;

        internal Dictionary<String, bool> FieldCategoryVisibility
        {
            get { return _fieldCategoryVisibility; }
            private set { _fieldCategoryVisibility = value; }
        }

        /// <summary>
        /// A category missing from the map counts as visible, so only categories explicitly stored
        /// as false are hidden. For example, a configured "system" entry loaded as false is hidden,
        /// while a name that was never configured is shown.
        /// </summary>
        internal bool IsFieldCategoryVisible(String category)
        {
            return !FieldCategoryVisibility.ContainsKey(category) || FieldCategoryVisibility[category];
        }

        /// <summary>
        /// A missing category is first inserted as visible and then flipped, so the first toggle of
        /// an unknown name hides it. For example, toggling "Custom" stores true, flips it to false,
        /// and raises the event with false. A second toggle raises true.
        /// </summary>
        internal void ToggleFieldCategoryVisibility(String category)
        {
            if (!FieldCategoryVisibility.ContainsKey(category)) FieldCategoryVisibility.Add(category, true);
            FieldCategoryVisibility[category] = !FieldCategoryVisibility[category];
            OnFieldCategoryVisibilityChanged(category, FieldCategoryVisibility[category]);
        }

        internal Process ProcessContext
        {
            get
            {
                // A step context resolves to its owning process; other contexts resolve through
                // their containers, and a context with no owning process gives null, which makes
                // InitializeDefinition do nothing.
                if (this.Context == null) return null;
                if (this.Context is Activity) return (this.Context as Activity).Process;
                else if (this.Context is Process) return this.Context as Process;
                return FindContainer<Process>(this.Context);
            }
        }

        /// <summary>
        /// Null until InitializeDefinition finds or creates a definition for the current process,
        /// and null again after a context change to a non-array context.
        /// </summary>
        internal AssociationsPropertyDefinition AssociationsPropertyDefinition
        {
            get { return this._associationsPropertyDefinition; }
        }

        /// <summary>
        /// Everything the base browser needs is set here before any context arrives. This includes
        /// image maps keyed by the constants above, the part types this browser contains, a root
        /// item built around this plugin, and the rule that the browser needs a context and stays
        /// hidden without one.
        /// </summary>
        public DataBrowserPlugin()
        {
            this.Images.Add(IMGKEY_DATAVIEWER, new ObjectBrowserImage(Resources.DataViewer, typeof(DataRootItem)));
            this.Images.Add(IMGKEY_DATAFIELDS, new ObjectBrowserImage(Resources.ProcessDF_Open, typeof(DataFieldRootItem)));
            this.CollapsedImages.Add(IMGKEY_DATAFIELDSCOLLAPSED, new ObjectBrowserImage(Resources.ProcessDF, typeof(DataFieldRootItem)));
            this.Images.Add(IMGKEY_DATAFIELD, new ObjectBrowserImage(Resources.DataField, typeof(DataFieldItem)));
            this.Images.Add(IMGKEY_ACTIVITIES, new ObjectBrowserImage(Resources.activities_open, typeof(ActivitiesRootItem)));
            this.CollapsedImages.Add(IMGKEY_ACTIVITIESCOLLAPSED, new ObjectBrowserImage(Resources.activities_closed, typeof(ActivitiesRootItem)));
            this.Images.Add(IMGKEY_ACTIVITY, new ObjectBrowserImage(Resources.Activity, typeof(ActivityRootItem)));
            this.Images.Add(IMGKEY_XMLFIELDS, new ObjectBrowserImage(Resources.ProcessXML_Open, typeof(XmlFieldsRootItem)));
            this.CollapsedImages.Add(IMGKEY_XMLCOLLAPSED, new ObjectBrowserImage(Resources.XmlDataCollection_closed, typeof(XmlFieldsRootItem)));
            this.Images.Add(IMGKEY_XMLFIELD, new ObjectBrowserImage(Resources.K2XmlField, typeof(XmlFieldItem)));
            this.Images.Add(IMGKEY_XMLGROUP, new ObjectBrowserImage(Resources.XmlGroup, typeof(XmlItem)));
            this.Images.Add(IMGKEY_XMLITEM, new ObjectBrowserImage(Resources.XmlFieldElement, typeof(XmlItem)));
            this.Images.Add(IMGKEY_XMLGROUP_REPEATING, new ObjectBrowserImage(Resources.XmlGroup_Repeating));
            this.Images.Add(IMGKEY_XMLITEM_REPEATING, new ObjectBrowserImage(Resources.XmlFieldElement_Repeating));
            this.Images.Add(IMGKEY_XMLATTRIBUTEITEM, new ObjectBrowserImage(Resources.XmlFieldAttribute));
            this.Images.Add(IMGKEY_REFERENCESNODE, new ObjectBrowserImage(Resources.SmartObjectBrowserRootItem, typeof(ReferencesRootItem)));
            this.CollapsedImages.Add(IMGKEY_REFERENCESCOLLAPSED, new ObjectBrowserImage(Resources.smartobjectservers_closed, typeof(ReferencesRootItem)));
            this.Images.Add(IMGKEY_REFERENCE, new ObjectBrowserImage(Resources.SmartObject, typeof(ReferenceItem)));
            this.Images.Add(IMGKEY_REFERENCEPROP, new ObjectBrowserImage(Resources.SmartObjectPropertyItem, typeof(ReturnProperty)));
            this.Images.Add(IMGKEY_ASSOCIATIONSNODE, new ObjectBrowserImage(Resources.SmartObjectBrowserRootItem, typeof(AssociationsRootItem)));
            this.CollapsedImages.Add(IMGKEY_ASSOCIATIONSCOLLAPSED, new ObjectBrowserImage(Resources.smartobjectservers_closed, typeof(AssociationsRootItem)));
            this.Images.Add(IMGKEY_ASSOCIATIONSITEM, new ObjectBrowserImage(Resources.SmartObject, typeof(AssociationsItem)));
            this.ContainedTypes = new Type[] { typeof(DataFieldPart), typeof(XmlFieldPart), typeof(ComplexTypeReferenceFieldPart) };
            this.RootItem = new DataRootItem(this, Resources.PluginName_DataBrowser);
            this.IsVisibleWithNoContext = false;
            this.RequiresContext = true;
            // Runs last, after the base state is set up. FieldCategoryVisibility stays null until
            // this call, so IsFieldCategoryVisible would fail if it were called earlier.
            this.LoadFieldCategoryVisibilityFlags();
        }

        /// <summary>
        /// Rebuilds the map from the configured field categories. A category named "system",
        /// matched regardless of case, starts hidden, and every other category starts shown.
        /// Dictionary.Add throws ArgumentException on a repeated name, and the keys compare
        /// case-sensitively, so "System" and "system" would become two separate entries.
        /// </summary>
        private void LoadFieldCategoryVisibilityFlags()
        {
            FieldCategoryVisibility = new Dictionary<string, bool>();
            foreach (FieldCategoryElement fce in SourceCode.Configuration.ConfigurationManager.FieldCategories)
            {
                if (fce.Name.Equals("system", StringComparison.InvariantCultureIgnoreCase))
                    FieldCategoryVisibility.Add(fce.Name, false);
                else
                    FieldCategoryVisibility.Add(fce.Name, true);
            }
        }

        /// <summary>
        /// AllowQuery follows whether a context is currently accepted. It is set before the base
        /// reset runs, so the reset sees the right value: after an unsupported context,
        /// _currentContext is null and the tree is not queried.
        /// </summary>
        protected override void OnReset(Object sender, EventArgs e)
        {
            if (this._currentContext == null)
                this.RootItem.AllowQuery = false;
            else
                this.RootItem.AllowQuery = true;
            base.OnReset(sender, e);
        }

        /// <summary>
        /// Runs InitializeDefinition on every activation, not only on context changes, so an active
        /// browser always has an associations definition for its process when one can be resolved.
        /// </summary>
        protected override void OnActivate()
        {
            this.InitializeDefinition();
        }

        /// <summary>
        /// Does nothing when there are no subscribers. Otherwise it passes the category and its new
        /// flag in the event arguments.
        /// </summary>
        protected internal void OnFieldCategoryVisibilityChanged(String category, bool visible)
        {
            if (this.FieldCategoryVisibilityChanged != null)
                this.FieldCategoryVisibilityChanged(this, new FieldCategoryVisibilityEventArgs(category, visible));
        }

        /// <summary>
        /// Walks upward from the context. It returns the context itself when it is already a T. An
        /// ExecutableItem recurses into its Parent. A PersistableObject first jumps to its nearest
        /// ExecutableItem container and continues from there, and only asks for a T container
        /// directly when there is no such item. Any other object gives null. For example, asking
        /// for a Process from an object inside an executable item climbs item parents until the
        /// first Process is reached.
        /// </summary>
        internal static T FindContainer<T>(Object context) where T : class
        {
            if (context == null) return null;
            if (context is T)
                return context as T;
            if (context is ExecutableItem)
                return FindContainer<T>((context as ExecutableItem).Parent);
            if (context is PersistableObject)
            {
                ExecutableItem parentEi = (context as PersistableObject).FindContainerOfType<ExecutableItem>();
                if (parentEi != null)
                    return FindContainer<T>(parentEi);
                else
                    return (context as PersistableObject).FindContainerOfType<T>();
            }
            return null;
        }

        /// <summary>
        /// Tries the container types in a fixed order: boundary Event, Activity, Line, then
        /// Process. The first non-null result wins, so a context inside an event that sits inside a
        /// step resolves to the event, which is the nearest match of the earliest type in the list.
        /// </summary>
        internal static Object GetTopmostParent(Object context)
        {
            if (context == null) return null;
            Object tmpContext = null;

            // Boundary Event
            tmpContext = FindContainer<SourceCode.Workflow.Authoring.Event>(context);
            if (tmpContext != null) return tmpContext;

            // Activity
            tmpContext = FindContainer<SourceCode.Workflow.Authoring.Activity>(context);
            if (tmpContext != null) return tmpContext;

            // Line
            tmpContext = FindContainer<SourceCode.Workflow.Authoring.Line>(context);
            if (tmpContext != null) return tmpContext;

            // Process
            tmpContext = FindContainer<SourceCode.Workflow.Authoring.Process>(context);
            if (tmpContext != null) return tmpContext;

            return null;
        }

        /// <summary>
        /// The getter is lazy. When the field is null it resolves it from the current Context and
        /// keeps the result. OnContextChanged overwrites it for each new context, and a null result
        /// there means the next read resolves it again from Context.
        /// </summary>
        internal Object TopMostParent
        {
            get
            {
                if (this._topMostParent == null)
                    this._topMostParent = GetTopmostParent(this.Context);
                return this._topMostParent;
            }
            set { this._topMostParent = value; }
        }

        /// <summary>
        /// There are two accepted paths, a Process array and a single object inside a supported
        /// item. Both run InitializeDefinition and make the browser visible before comparing
        /// contexts. An unchanged context returns early and skips base.OnContextChanged, so no
        /// query or reset is requested.
        /// </summary>
        protected override void OnContextChanged(object sender, ContextChangedEventArgs e)
        {
            // The check is on the exact runtime type object[]. A typed array such as Process[] has
            // a different runtime type and falls through to the single-object branch, where
            // GetTopmostParent gives null and the browser hides.
            if (e.Context != null && e.Context.GetType() == typeof(object[]) && IsValidArrayContextType(e.Context as object[]))
            {
                this.InitializeDefinition();
                this.IsVisible = true;
                // A repeat of the same context reference stops here. The tree keeps its current
                // items and the base handler is not called.
                if (this._currentContext == e.Context)
                    return;
                this._currentContext = e.Context;
                // Requests a re-query and a reset. Because _currentContext was just set, OnReset
                // will then allow the root item to query.
                e.QueryItem = true;
                this.ResetPending = true;
            }
            else
            {
                // The top-level item is recomputed for every non-array context. The cached
                // associations definition is dropped so that InitializeDefinition, which runs only
                // for accepted contexts, rebuilds it for the right process.
                this.TopMostParent = GetTopmostParent(e.Context);
                this._associationsPropertyDefinition = null;
                // Only these item kinds keep the browser visible. Anything else, including a null
                // context, takes the hiding branch below.
                if ((this.TopMostParent is Process ||
                    this.TopMostParent is Activity ||
                    this.TopMostParent is Event ||
                    this.TopMostParent is Line ||
                    this.TopMostParent is LineRule ||
                    this.TopMostParent is SucceedingRule))
                {
                    InitializeDefinition();
                    this.IsVisible = true;
                    if (this._currentContext == e.Context)
                        return;
                    this._currentContext = e.Context;
                    e.QueryItem = true;
                    this.ResetPending = true;
                }
                else
                {
                    // An unsupported context still requests a reset, so the tree is emptied.
                    // OnReset sees the null context and disables querying, and the browser is
                    // hidden.
                    this._currentContext = null;
                    e.QueryItem = true;
                    this.ResetPending = true;
                    this.IsVisible = false;
                }
            }
            // Reached only when the context is new or unsupported, because the accepted paths
            // return early for a context they already hold.
            base.OnContextChanged(sender, e);
        }

        /// <summary>
        /// Same rule as SupportsContext. The array must be non-empty and every element must be a
        /// Process. A null element fails, because the is test is false for null.
        /// </summary>
        private bool IsValidArrayContextType(Object[] contexts)
        {
            if (contexts == null || contexts.Length == 0)
                return false;

            foreach (Object obj in contexts)
            {
                if (!(obj is Authoring.Process))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Delete removes the selected data field or XML field from its owner after confirmation.
        /// Insert opens an add dialog that depends on the selected node. The base handler runs
        /// afterwards in every case except when the user declines a deletion.
        /// </summary>
        protected internal override void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                if (sender is DataFieldItem)
                {
                    // Only Shift on its own skips the confirmation; no modifiers, or Shift with
                    // another key, still asks. Answering No returns before base.OnKeyDown is
                    // called.
                    if (System.Windows.Input.Keyboard.Modifiers != ModifierKeys.Shift)
                    {
                        if (WizardHost.ModalWindow.ShowMessage(this.WindowHandle, Framework.ModalWindowIconTypes.Question,
                            Resources.MessageBoxTitle_General, Resources.MessageBoxMessage_DataFieldRemove,
                            Framework.ModalWindowButtonTypes.Yes, Framework.ModalWindowButtonTypes.No) == Framework.ModalWindowButtonTypes.No)
                        {
                            return;
                        }
                    }
                    DataField dataField = (sender as DataFieldItem).DataField;
                    // The field is removed from whichever Process or Activity collection holds it.
                    // A field whose parent is null or of another type is left in place, with no
                    // message.
                    if (dataField.Parent != null)
                    {
                        if (dataField.Parent is Process)
                        {
                            (dataField.Parent as Process).DataFields.Remove(dataField as Authoring.DataField);
                        }
                        else if (dataField.Parent is Activity)
                        {
                            (dataField.Parent as Activity).DataFields.Remove(dataField as Authoring.DataField);
                        }
                    }
                }
                else if (sender is XmlFieldItem)
                {
                    if (System.Windows.Input.Keyboard.Modifiers != ModifierKeys.Shift)
                    {
                        if (WizardHost.ModalWindow.ShowMessage(this.WindowHandle, Framework.ModalWindowIconTypes.Question,
                            Resources.MessageBoxTitle_General, Resources.MessageBoxMessage_XmlFieldRemove,
                            Framework.ModalWindowButtonTypes.Yes, Framework.ModalWindowButtonTypes.No) == Framework.ModalWindowButtonTypes.No)
                        {
                            return;
                        }
                    }
                    XmlField xmlField = (sender as XmlFieldItem).XmlField;
                    if (xmlField.Parent != null)
                    {
                        if (xmlField.Parent is Process)
                        {
                            (xmlField.Parent as Process).XmlFields.Remove(xmlField as Authoring.XmlField);
                        }
                        else if (xmlField.Parent is Activity)
                        {
                            (xmlField.Parent as Activity).XmlFields.Remove(xmlField as Authoring.XmlField);
                        }
                    }
                }
            }
            else if (e.Key == Key.Insert)
            {
                // On a root node, Insert picks the data field or XML field dialog from the node's
                // collection type. The dialog is given the owning process, or the step in the
                // branch below, as the place the new field will belong to.
                if (sender is ProcessRootItem)
                {
                    if ((sender as ProcessRootItem).Type == CollectionType.DataFields)
                    {
                        DataFieldAddEditForm3 formControl = new DataFieldAddEditForm3((sender as ProcessRootItem).Process);
                        // The window is created first and configured before Show opens it. The
                        // form receives the window reference before it is displayed.
                        IModalWindow frm = WizardHost.ModalWindow.ShowModalWindow(this.RootItem.ObjectBrowserPlugin.WindowHandle, formControl, new Size(440, 380),false);
                        formControl.thisWindows = frm;
                        frm.SetTitle(Resources.FormTitleAdd_DataFieldAddEditForm);
                        frm.IsDefaultButtonBehaviourEnabled = true;
                        frm.CreateButtonArea(true);
                        frm.ShowButton(Framework.ModalWindowButtonTypes.OK);
                        frm.ShowButton(Framework.ModalWindowButtonTypes.Cancel);
                        frm.Show();
                    }
                    else if ((sender as ProcessRootItem).Type == CollectionType.XmlFields)
                    {
                        // Same sequence for an XML field. This form takes its window reference
                        // through ThisWindow.
                        XmlFieldAddEditForm3 formControl = new XmlFieldAddEditForm3((sender as ProcessRootItem).Process);
                        IModalWindow frm = WizardHost.ModalWindow.ShowModalWindow(this.RootItem.ObjectBrowserPlugin.WindowHandle, formControl, new Size(440, 380),false);
                        formControl.ThisWindow = frm;
                        frm.SetTitle(Resources.FormTitleAdd_XmlFieldAddEditForm);
                        frm.IsDefaultButtonBehaviourEnabled = true;
                        frm.CreateButtonArea(true);
                        frm.ShowButton(Framework.ModalWindowButtonTypes.OK);
                        frm.ShowButton(Framework.ModalWindowButtonTypes.Cancel);
                        frm.Show();
                    }
                }
                else if (sender is ActivityRootItem)
                {
                    if ((sender as ActivityRootItem).Type == CollectionType.DataFields)
                    {
                        // Same dialogs as in the process branch, but owned by the step, so the new
                        // field lands in the step's collection.
                        DataFieldAddEditForm3 formControl = new DataFieldAddEditForm3((sender as ActivityRootItem).Activity);
                        IModalWindow frm = WizardHost.ModalWindow.ShowModalWindow(this.RootItem.ObjectBrowserPlugin.WindowHandle, formControl, new Size(440, 380),false);
                        formControl.thisWindows = frm;
                        frm.SetTitle(Resources.FormTitleAdd_DataFieldAddEditForm);
                        frm.IsDefaultButtonBehaviourEnabled = true;
                        frm.CreateButtonArea(true);
                        frm.ShowButton(Framework.ModalWindowButtonTypes.OK);
                        frm.ShowButton(Framework.ModalWindowButtonTypes.Cancel);
                        frm.Show();
                    }
                    else if ((sender as ActivityRootItem).Type == CollectionType.XmlFields)
                    {
                        XmlFieldAddEditForm3 formControl = new XmlFieldAddEditForm3((sender as ActivityRootItem).Activity);
                        IModalWindow frm = WizardHost.ModalWindow.ShowModalWindow(this.RootItem.ObjectBrowserPlugin.WindowHandle, formControl, new Size(440, 380),false);
                        formControl.ThisWindow = frm;
                        frm.SetTitle(Resources.FormTitleAdd_XmlFieldAddEditForm);
                        frm.IsDefaultButtonBehaviourEnabled = true;
                        frm.CreateButtonArea(true);
                        frm.ShowButton(Framework.ModalWindowButtonTypes.OK);
                        frm.ShowButton(Framework.ModalWindowButtonTypes.Cancel);
                        frm.Show();
                    }
                }
                else if (sender is XmlItem)
                {
                    // On a schema node, opens the smaller dialog for adding a field or group under
                    // that schema object. This form is not given a window reference.
                    AddFieldOrGroupForm2 formControl = new AddFieldOrGroupForm2((sender as XmlItem).XmlSchemaObject);
                    IModalWindow frm = WizardHost.ModalWindow.ShowModalWindow(this.RootItem.ObjectBrowserPlugin.WindowHandle, formControl, new Size(400, 191),false);
                    frm.SetTitle(Resources.FormTitleAdd_XmlFieldGroupAddForm);
                    frm.IsDefaultButtonBehaviourEnabled = true;
                    frm.CreateButtonArea(true);
                    frm.ShowButton(Framework.ModalWindowButtonTypes.OK);
                    frm.ShowButton(Framework.ModalWindowButtonTypes.Cancel);
                    frm.Show();
                }
            }
            // Runs after the handling above, so the base browser still sees Delete and Insert.
            base.OnKeyDown(sender, e);
        }

        /// <summary>
        /// Sets an effect only for a data field dragged onto a process or step root with the left
        /// button held. Dropping onto the field's own parent node gives None, Ctrl gives Copy, and
        /// anything else gives Move. Other pairs leave Effect as it was, and the base handler is
        /// not called.
        /// </summary>
        protected internal override void OnDragOver(object sender, ObjectBrowserDragEventArgs e)
        {
            if ((e.KeyState & KeyStates.LeftMouse) == KeyStates.LeftMouse)
            {
                if (sender != null || e.Data != null)
                {
                    if (sender is ActivityRootItem)
                    {
                        if (e.Data is DataFieldItem)
                        {
                            DataFieldItem dfi = e.Data as DataFieldItem;
                            // Compares by reference against the target node. A drop onto the same
                            // node would add a clone with the same name into the same collection.
                            if (sender == dfi.Parent)
                            {
                                e.Effect = DragDropEffects.None;
                                return;
                            }
                            if ((e.KeyState & KeyStates.CtrlKey) == KeyStates.CtrlKey)
                            {
                                e.Effect = DragDropEffects.Copy;
                            }
                            else
                            {
                                e.Effect = DragDropEffects.Move;
                            }
                            return;
                        }
                    }
                    else if (sender is ProcessRootItem)
                    {
                        if (e.Data is DataFieldItem)
                        {
                            DataFieldItem dfi = e.Data as DataFieldItem;
                            if (sender == dfi.Parent)
                            {
                                e.Effect = DragDropEffects.None;
                                return;
                            }
                            if ((e.KeyState & KeyStates.CtrlKey) == KeyStates.CtrlKey)
                            {
                                e.Effect = DragDropEffects.Copy;
                            }
                            else
                            {
                                e.Effect = DragDropEffects.Move;
                            }
                            return;
                        }
                    }
                }
            }
            else
            {
                // With the left button up, no drop is offered.
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Applies the effect that OnDragOver chose. A clone is always built first. Copy adds the
        /// clone to the target collection, and Move adds the clone and then removes the original
        /// from its owner. Any other effect changes nothing.
        /// </summary>
        protected internal override void OnDragDrop(object sender, ObjectBrowserDragEventArgs e)
        {
            if (sender != null || e.Data != null)
            {
                if (sender is ActivityRootItem)
                {
                    ActivityRootItem ari = sender as ActivityRootItem;
                    if (e.Data is DataFieldItem)
                    {
                        try
                        {
                            DataFieldItem dfi = e.Data as DataFieldItem;
                            DataFieldCollection dest = (ari.Activity as Authoring.Activity).DataFields;
                            // A clone is used rather than the original, because the original still
                            // belongs to its source collection. The clone has no parent until Add
                            // places it in the target.
                            Authoring.DataField field = CloneDataField(dfi.DataField);
                            if (e.Effect == DragDropEffects.Copy)
                            {
                                (sender as ActivityRootItem).Activity.DataFields.Add(field as Authoring.DataField);
                            }
                            else if (e.Effect == DragDropEffects.Move)
                            {
                                (sender as ActivityRootItem).Activity.DataFields.Add(field as Authoring.DataField);
                                // The original is removed only after the clone has been added. If
                                // Add throws, for example on a duplicate name, control jumps to
                                // the handlers below and the source collection is left untouched.
                                if (dfi.DataField.Parent is Process)
                                {
                                    (dfi.DataField.Parent as Process).DataFields.Remove(dfi.DataField as Authoring.DataField);
                                }
                                else if (dfi.DataField.Parent is Activity)
                                {
                                    (dfi.DataField.Parent as Activity).DataFields.Remove(dfi.DataField as Authoring.DataField);
                                }
                            }
                        }
                        catch (Framework.DuplicateNameException)
                        {
                            // A name clash in the target collection gets its own message instead
                            // of the generic error.
                            WizardHost.ModalWindow.ShowMessage(this.WindowHandle, Framework.ModalWindowIconTypes.Exclamation,
                            Resources.MessageBoxTitle_General, Resources.ExceptionMessage_DataFieldDuplicateName,
                            Framework.ModalWindowButtonTypes.OK);
                        }
                        catch (Exception exc)
                        {
                            // Other failures are shown with the inner exception's message when
                            // there is one, looking only one level deep, and otherwise with the
                            // exception's own message.
                            WizardHost.ModalWindow.ShowMessage(this.WindowHandle, Framework.ModalWindowIconTypes.Exclamation,
                            Resources.ExceptionMessage_Unexpected, (exc.InnerException != null ? exc.InnerException.Message : exc.Message),
                            Framework.ModalWindowButtonTypes.OK);
                        }
                    }
                }
                else if (sender is ProcessRootItem)
                {
                    ProcessRootItem pri = sender as ProcessRootItem;
                    if (e.Data is DataFieldItem)
                    {
                        try
                        {
                            DataFieldItem dfi = e.Data as DataFieldItem;
                            DataFieldCollection dest = (pri.Process as Authoring.Process).DataFields;
                            Authoring.DataField field = CloneDataField(dfi.DataField);
                            if (e.Effect == DragDropEffects.Copy)
                            {
                                (sender as ProcessRootItem).Process.DataFields.Add(field as Authoring.DataField);
                            }
                            else if (e.Effect == DragDropEffects.Move)
                            {
                                (sender as ProcessRootItem).Process.DataFields.Add(field as Authoring.DataField);
                                if (dfi.DataField.Parent is Process)
                                {
                                    (dfi.DataField.Parent as Process).DataFields.Remove(dfi.DataField as Authoring.DataField);
                                }
                                else if (dfi.DataField.Parent is Activity)
                                {
                                    (dfi.DataField.Parent as Activity).DataFields.Remove(dfi.DataField as Authoring.DataField);
                                }
                            }
                        }
                        catch (Framework.DuplicateNameException)
                        {
                            WizardHost.ModalWindow.ShowMessage(this.WindowHandle, Framework.ModalWindowIconTypes.Exclamation,
                            Resources.MessageBoxTitle_General, Resources.ExceptionMessage_DataFieldDuplicateName,
                            Framework.ModalWindowButtonTypes.OK);
                        }
                        catch (Exception exc)
                        {
                            WizardHost.ModalWindow.ShowMessage(this.WindowHandle, Framework.ModalWindowIconTypes.Exclamation,
                            Resources.ExceptionMessage_Unexpected, (exc.InnerException != null ? exc.InnerException.Message : exc.Message),
                            Framework.ModalWindowButtonTypes.OK);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For example, an array holding one process gives true, an empty array gives false, and an
        /// array holding a process and a null gives false.
        /// </summary>
        public Boolean SupportsContext(Object[] value)
        {
            if (value == null || value.Length == 0)
                return false;
            else
            {
                foreach (Object obj in value)
                {
                    if (!(obj is Authoring.Process))
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Makes sure the context's process has a wizard definition that contains an associations
        /// definition, and caches that definition. Repeated calls are harmless: the first call adds
        /// the definition and later calls find it. A process with no wizard definition gets a
        /// default one built from configuration, and then receives a new associations definition.
        /// Errors are shown in a message box rather than thrown.
        /// </summary>
        private void InitializeDefinition()
        {
            try
            {
                if (this.ProcessContext != null)
                {
                    bool isAssociationWizard = false;
                    // Looked up by a fixed configuration key on every call. The element is used
                    // only when a new associations definition has to be created.
                    PropertyWizardElement associationsPropertyWizardElement = SourceCode.Configuration.ConfigurationManager.PropertyWizards["2124FC5B-E0CF-49D9-8331-DF2B47F2A93E"];
                    if ((this.ProcessContext as Process).WizardDefinition == null)
                    {
                        (this.ProcessContext as Process).WizardDefinition = new DefaultWizardDefinition(SourceCode.Configuration.ConfigurationManager.Wizards["Default Process Wizard"]);
                    }
                    else
                    {
                        // The loop does not stop at the first match, so when several associations
                        // definitions exist the last one is cached.
                        foreach (PropertyWizardDefinition wizardDefintion in (this.ProcessContext as Process).WizardDefinition.PropertyWizardDefinitions)
                        {
                            if (wizardDefintion is AssociationsPropertyDefinition)
                            {
                                isAssociationWizard = true;
                                this._associationsPropertyDefinition = wizardDefintion as AssociationsPropertyDefinition;
                            }
                        }
                    }
                    // Covers both a freshly created default definition and an existing one that
                    // lacks associations. The new definition is cached and added to the process,
                    // so the next call finds it.
                    if (!isAssociationWizard)
                    {
                        this._associationsPropertyDefinition = new AssociationsPropertyDefinition(associationsPropertyWizardElement);
                        (this.ProcessContext as Process).WizardDefinition.PropertyWizardDefinitions.Add(this._associationsPropertyDefinition);
                    }
                }
            }
            catch (Exception exc)
            {
                // Shows only the exception's own message under the general title.
                WizardHost.ModalWindow.ShowMessage(this.WindowHandle, Framework.ModalWindowIconTypes.Exclamation,
                 Resources.MessageBoxTitle_General, exc.Message.ToString(),
                 Framework.ModalWindowButtonTypes.OK);
            }
        }

        /// <summary>
        /// The category map is emptied and the associations definition is disposed only when
        /// disposing is true. All references and the event are cleared in either case, before the
        /// base class disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._fieldCategoryVisibility != null)
                {
                    this._fieldCategoryVisibility.Clear();
                }

                if (this._associationsPropertyDefinition != null)
                {
                    this._associationsPropertyDefinition.Dispose();
                }
            }

            this.FieldCategoryVisibilityChanged = null;
            this._fieldCategoryVisibility = null;
            this._associationsPropertyDefinition = null;
            this._currentContext = null;
            this._topMostParent = null;
            base.Dispose(disposing);
        }

        #region Clone methods

        internal static Authoring.DataField CloneDataField(Authoring.DataField dataField)
        {
            // Creates an instance of the source's runtime type, so a derived field type stays
            // derived. This needs a public parameterless constructor; without one,
            // Activator.CreateInstance throws MissingMethodException.
            Authoring.DataField retVal = (Authoring.DataField)Activator.CreateInstance(dataField.GetType());
            // Six properties are carried over. Every other property keeps the new instance's
            // default, and the clone has no parent until it is added to a collection.
            retVal.Name = dataField.Name;
            retVal.Audit = dataField.Audit;
            retVal.Description = dataField.Description;
            retVal.Hidden = dataField.Hidden;
            retVal.MetaData = dataField.MetaData;
            retVal.Value = dataField.Value;
            return retVal;
        }

        internal static Authoring.DataField CloneDataField(Authoring.DataField dataField, DataTypes newType)
        {
            return null;
        }

        #endregion

        /// <summary>
        /// The schema is compiled in a fresh set before anything is stored. Compile throws
        /// XmlSchemaException on an invalid schema, and that happens before SchemaURI is assigned,
        /// so a bad schema leaves the field unchanged. SchemaURI then holds the serialized schema
        /// text.
        /// </summary>
        internal static void SaveSchema(XmlField xmlField, XmlSchema schema)
        {
            XmlSchemaSet schemaSet = new XmlSchemaSet();
            schemaSet.Add(schema);
            schemaSet.Compile();
            xmlField.SchemaURI = GetSchemaString(schema);
        }

        /// <summary>
        /// Writes the schema into memory and reads it back as text. The Seek is required, because
        /// writing leaves the position at the end; reading without it would give an empty string.
        /// </summary>
        internal static string GetSchemaString(XmlSchema schema)
        {
            MemoryStream memStream = new MemoryStream();
            schema.Write(memStream);
            memStream.Flush();
            memStream.Seek(0, SeekOrigin.Begin);
            StreamReader sr = new StreamReader(memStream);
            string schemaString = sr.ReadToEnd();
            sr.Close();
            memStream.Close();
            return schemaString;
        }

        #region XmlSchema Extension Methods

        /// <summary>
        /// Builds a schema with one top-level element whose inline complex type has an empty
        /// sequence. This is the shape AddGroup and AddElementField append into. The schema is not
        /// compiled here.
        /// </summary>
        internal static XmlSchema CreateBlankSchema(string rootElementName)
        {
            XmlSchema schema = new XmlSchema();
            XmlSchemaComplexType complextype = new XmlSchemaComplexType();
            XmlSchemaSequence sequence = new XmlSchemaSequence();
            complextype.Particle = sequence;
            XmlSchemaElement element = new XmlSchemaElement();
            element.SchemaType = complextype;
            element.Name = rootElementName;
            schema.Items.Add(element);
            return schema;
        }

        /// <summary>
        /// Returns a compiled set holding the field's schema or schemas. The out flag tells the
        /// caller whether the schema was inferred from MetaData instead of read from SchemaURI.
        /// </summary>
        internal static XmlSchemaSet GetSchemas(XmlField xmlField, out bool isK22003Schema)
        {
            XmlSchemaSet schemaSet = new XmlSchemaSet();
            isK22003Schema = false;
            // Missing schema text gives an empty, uncompiled set with the flag false.
            if (string.IsNullOrEmpty(xmlField.SchemaURI) || xmlField.SchemaURI.Length == 0)
                return schemaSet;
            // Text beginning with the <Schemas> wrapper marks the field as a schema set. The flag
            // is written onto the field itself, so it persists after this call.
            if (!xmlField.IsSchemaSet && xmlField.SchemaURI.StartsWith("<Schemas>"))
            {
                xmlField.IsSchemaSet = true;
            }
            if (xmlField.IsSchemaSet)
            {
                XmlDocument schemasDoc = new XmlDocument();
                // With no resolver, loading the wrapper document fetches no external resources.
                schemasDoc.XmlResolver = null;
                schemasDoc.LoadXml(xmlField.SchemaURI);

                // Each child node of the wrapper is treated as one complete schema, taken from its
                // inner text.
                foreach (XmlNode xn in schemasDoc.DocumentElement)
                {
                    // Because a handler is supplied, problems found while reading are passed to
                    // SchemaValidationEventHandler rather than thrown.
                    XmlSchema schema = XmlSchema.Read(new StringReader(xn.InnerText), new ValidationEventHandler(SchemaValidationEventHandler));
                    schemaSet.Add(schema);
                }
            }
            else
            {
                XmlSchema schema = XmlSchema.Read(new StringReader(xmlField.SchemaURI), new ValidationEventHandler(SchemaValidationEventHandler));
                // Add can throw XmlSchemaException. Only an error whose message carries the marker
                // tested below, together with metadata that IsK22003InfoPathSchema accepts,
                // replaces the set. Any other schema exception is swallowed, and the set stays
                // empty.
                try
                {
                    schemaSet.Add(schema);
                }
                catch (XmlSchemaException xExc)
                {
                    if (xExc.Message.Contains("0x3A") &&
                        !string.IsNullOrEmpty(xmlField.MetaData) &&
                        IsK22003InfoPathSchema(xmlField.MetaData))
                    {
                        // The whole set is replaced by one inferred from the metadata document.
                        // The out flag tells the caller where the schema came from.
                        schemaSet = FixK22003Schema(xmlField.MetaData);
                        isK22003Schema = true;
                    }
                }
            }
            // Compiles whichever set is returned, whether it was built from the wrapper, from a
            // single schema, or by inference, or was left empty.
            schemaSet.Compile();
            return schemaSet;
        }

        /// <summary>
        /// Searches the metadata text case-insensitively for the processing-instruction marker.
        /// Null or empty text gives false.
        /// </summary>
        internal static bool IsK22003InfoPathSchema(string schema)
        {
            if (string.IsNullOrEmpty(schema))
                return false;
            if (schema.IndexOf("<?mso-infoPathSolution", 0, StringComparison.InvariantCultureIgnoreCase) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The input is an XML instance document, not a schema. XmlSchemaInference derives a schema
        /// from the document's element and attribute structure, and the result is compiled before
        /// it is returned. Malformed XML makes the reader throw XmlException.
        /// </summary>
        internal static XmlSchemaSet FixK22003Schema(string brokenSchema)
        {
            XmlReader reader = XmlReader.Create(new StringReader(brokenSchema));
            XmlSchemaInference inference = new XmlSchemaInference();
            XmlSchemaSet schemaSet = inference.InferSchema(reader);
            schemaSet.Compile();
            return schemaSet;
        }

        /// <summary>
        /// Receives the warnings and errors that XmlSchema.Read reports and ignores them, so
        /// reading continues past them.
        /// </summary>
        static private void SchemaValidationEventHandler(object sender, ValidationEventArgs e)
        {
        }

        /// <summary>
        /// Renames elements and attributes only. A null item or any other schema object is left
        /// unchanged.
        /// </summary>
        internal static void ChangeXmlSchemaObjectName(XmlSchemaObject item, string name)
        {
            if (item != null)
            {
                if (item is XmlSchemaElement)
                {
                    (item as XmlSchemaElement).Name = name;
                    return;
                }
                if (item is XmlSchemaAttribute)
                {
                    (item as XmlSchemaAttribute).Name = name;
                    return;
                }
            }
        }

        /// <summary>
        /// Uses "ComplexType" as the default name.
        /// </summary>
        internal static XmlSchemaObject CreateComplexType(XmlSchemaObject parent)
        {
            return CreateComplexType(parent, "ComplexType");
        }

        /// <summary>
        /// Nothing is attached to the parent here; the caller must add the result. A null parent
        /// gives null. A schema parent gets a named complex type. Any other parent gets an element
        /// that wraps an anonymous complex type with an empty sequence.
        /// </summary>
        internal static XmlSchemaObject CreateComplexType(XmlSchemaObject parent, string name)
        {
            XmlSchemaObject retVal = null;
            XmlSchemaComplexType type = new XmlSchemaComplexType();
            XmlSchemaSequence sequence = new XmlSchemaSequence();
            type.Particle = sequence;
            type.Name = name;

            if (parent != null)
            {
                if (parent is XmlSchema)
                {
                    // Return only the complex type
                    retVal = type;
                }
                else
                {
                    // Return an element containing this complex type
                    type.Name = null;
                    // The type's name was cleared just above, because XSD allows a named complex
                    // type only at the schema's top level. The name moves to the wrapping element.
                    XmlSchemaElement element = new XmlSchemaElement();
                    element.SchemaType = type;
                    element.Name = name;
                    retVal = element;
                }
            }

            return retVal;
        }

        /// <summary>
        /// By default this builds an element named "SimpleType" whose content extends xs:string.
        /// </summary>
        internal static XmlSchemaObject CreateSimpleType(XmlSchemaObject parent)
        {
            return CreateSimpleType(parent, "SimpleType", "string");
        }

        /// <summary>
        /// Builds an element whose complex type has simple content extending an XSD built-in type,
        /// so the element holds text and can later take attributes through AddAttributeField's
        /// simple-content branch. For example, the name "Price" with type "decimal" gives element
        /// Price with content extending xs:decimal. The element is returned unattached.
        /// </summary>
        internal static XmlSchemaObject CreateSimpleType(XmlSchemaObject parent, string name, string type)
        {
            // Return a simple element containing this element
            XmlSchemaElement element = new XmlSchemaElement();
            element.Name = name;
            XmlSchemaSimpleContent ssc = new XmlSchemaSimpleContent();
            XmlSchemaSimpleContentExtension sce = new XmlSchemaSimpleContentExtension();
            sce.BaseTypeName = new XmlQualifiedName(type, "http://www.w3.org/2001/XMLSchema");
            ssc.Content = sce;
            XmlSchemaComplexType sct = new XmlSchemaComplexType();
            sct.ContentModel = ssc;
            element.SchemaType = sct;

            return element;
        }

        /// <summary>
        /// Reads the compiled types, ElementSchemaType and AttributeSchemaType, which are filled
        /// only after the schema has been compiled, for example by GetSchemas. For example, an
        /// element of type xs:int gives Int32 through Datatype.ValueType, and simple content
        /// extending xs:decimal gives Decimal through GetCLRType. Other shapes give null.
        /// </summary>
        internal static System.Type GetXmlSchemaObjectType(XmlSchemaObject schemaObj)
        {
            System.Type retVal = null;
            if (schemaObj is XmlSchemaElement)
            {
                XmlSchemaElement element = schemaObj as XmlSchemaElement;
                if (element.ElementSchemaType is XmlSchemaComplexType)
                {
                    XmlSchemaComplexType ct = element.ElementSchemaType as XmlSchemaComplexType;
                    if ((ct.ContentModel is XmlSchemaSimpleContent) &&
                        (ct.ContentModel as XmlSchemaSimpleContent).Content is XmlSchemaSimpleContentExtension)
                    {
                        retVal = GetCLRType(((((ct.ContentModel as XmlSchemaSimpleContent).Content as XmlSchemaSimpleContentExtension) as XmlSchemaContent) as XmlSchemaSimpleContentExtension).BaseTypeName.Name);
                    }
                }
                else if (element.ElementSchemaType is XmlSchemaSimpleType)
                {
                    XmlSchemaSimpleType st = element.ElementSchemaType as XmlSchemaSimpleType;
                    // Without a compiled datatype, the base type's local name is mapped instead.
                    if (st.Datatype != null)
                    {
                        retVal = st.Datatype.ValueType;
                    }
                    else
                    {
                        retVal = GetCLRType(st.BaseXmlSchemaType.QualifiedName.Name);
                    }
                }
            }
            else if (schemaObj is XmlSchemaAttribute)
            {
                // Attributes always have simple types, so the same datatype-or-base-name rule
                // applies to them.
                XmlSchemaSimpleType st = (schemaObj as XmlSchemaAttribute).AttributeSchemaType;
                if (st.Datatype != null)
                {
                    retVal = st.Datatype.ValueType;
                }
                else
                {
                    retVal = GetCLRType(st.BaseXmlSchemaType.QualifiedName.Name);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Maps an XSD built-in local name to a CLR type, ignoring case; unknown names give null.
        /// For example, "gYear" gives DateTime, and "unsignedInt" becomes "unsignedint" and gives
        /// UInt32. The unbounded integer family maps to Decimal, and "byte" maps to SByte because
        /// XSD byte is signed.
        /// </summary>
        internal static System.Type GetCLRType(string schemaTypeName)
        {

            switch (schemaTypeName.ToLowerInvariant())
            {
                case "string":
                case "normalizedstring":
                    return typeof(System.String);
                case "datetime":
                case "date":
                case "time":
                case "gyear":
                case "gyearmonth":
                case "gmonth":
                case "gmonthday":
                case "gday":
                    return typeof(System.DateTime);
                case "int":
                    return typeof(System.Int32);
                case "decimal":
                case "integer":
                case "positiveinteger":
                case "negativeinteger":
                case "nonpositiveinteger":
                case "nonnegativeinteger":
                    return typeof(System.Decimal);
                case "float":
                    return typeof(System.Single);
                case "double":
                    return typeof(System.Double);
                case "short":
                    return typeof(System.Int16);
                case "long":
                    return typeof(System.Int64);
                case "unsignedbyte":
                    return typeof(System.Byte);
                case "byte":
                    return typeof(System.SByte);
                case "boolean":
                    return typeof(System.Boolean);
                case "unsignedshort":
                    return typeof(System.UInt16);
                case "unsignedint":
                    return typeof(System.UInt32);
                case "unsignedlong":
                    return typeof(System.UInt64);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only an element with an inline complex type is handled. When that type has simple
        /// content, the attribute is removed from the extension's list; otherwise it is removed
        /// from the complex type's own attributes.
        /// </summary>
        internal static void RemoveAttributeField(XmlSchemaObject attribute, XmlSchemaObject parent)
        {
            if (parent is XmlSchemaElement)
            {
                XmlSchemaElement element = parent as XmlSchemaElement;
                // An element that uses only a named type has no inline type, so nothing is
                // removed.
                if (element.SchemaType == null) return;
                if ((element.SchemaType as XmlSchemaComplexType).ContentModel != null &&
                    (element.SchemaType as XmlSchemaComplexType).ContentModel is XmlSchemaSimpleContent)
                {
                    XmlSchemaSimpleContent ssc = (element.SchemaType as XmlSchemaComplexType).ContentModel as XmlSchemaSimpleContent;
                    if (ssc.Content != null && ssc.Content is XmlSchemaSimpleContentExtension)
                    {
                        ((((ssc.Content as XmlSchemaSimpleContentExtension) as XmlSchemaContent) as XmlSchemaSimpleContentExtension).Attributes).Remove(attribute);
                    }
                }
                else
                {
                    (element.SchemaType as XmlSchemaComplexType).Attributes.Remove(attribute);
                }
            }
        }

        /// <summary>
        /// A top-level group is removed from the schema's items, and a nested group from its
        /// parent's inline sequence. Other parents are ignored.
        /// </summary>
        internal static void RemoveGroup(System.Xml.Schema.XmlSchemaObject group, System.Xml.Schema.XmlSchemaObject parent)
        {
            if (parent is XmlSchema)
            {
                (parent as XmlSchema).Items.Remove(group);
            }
            else if (parent is XmlSchemaElement)
            {
                ((((parent as XmlSchemaElement).SchemaType as XmlSchemaComplexType).Particle as XmlSchemaSequence).Items).Remove(group);
            }
        }

        /// <summary>
        /// Removal works only when the parent element has an inline complex type built on a
        /// sequence, the shape that AddGroup and CreateBlankSchema produce.
        /// </summary>
        internal static void RemoveElementField(XmlSchemaObject element, XmlSchemaObject parent)
        {
            if (parent is XmlSchemaElement)
            {
                (((parent as XmlSchemaElement).SchemaType as XmlSchemaComplexType).Particle as XmlSchemaSequence).Items.Remove(element);
            }
        }

        /// <summary>
        /// Creates an element with an inline complex type and an empty sequence, then attaches it
        /// to the schema's top level or to the parent element's inline sequence. With any other
        /// parent the element is still returned, but unattached.
        /// </summary>
        internal static XmlSchemaObject AddGroup(XmlSchemaObject parent, string name, bool repeating, bool required, bool isRootElement)
        {
            XmlSchemaObject retVal = null;
            XmlSchemaElement element = new XmlSchemaElement();

            element.Name = name;

            // Repeating sets MaxOccurs to unbounded. Otherwise MaxOccurs keeps the XSD default of
            // one.
            if (repeating)
            {
                element.MaxOccursString = "unbounded";
            }

            // Root elements are always optional, whatever required says. For example, required
            // true with isRootElement true gives MinOccurs 0, while required true with
            // isRootElement false gives 1.
            if (required && !isRootElement)
            {
                element.MinOccurs = 1;
            }
            else
            {
                element.MinOccurs = 0;
            }

            XmlSchemaComplexType type = new XmlSchemaComplexType();
            XmlSchemaSequence seq = new XmlSchemaSequence();

            type.Particle = seq;
            element.SchemaType = type;

            if (parent is XmlSchema)
            {
                (parent as XmlSchema).Items.Add(element);
            }
            else if (parent is XmlSchemaElement)
            {
                ((((parent as XmlSchemaElement).SchemaType as XmlSchemaComplexType).Particle as XmlSchemaSequence)).Items.Add(element);
            }
            retVal = element;
            return retVal;
        }

        internal static XmlSchemaObject AddElementField(XmlSchemaObject parent, string name, string type, bool repeating, bool required, string defaultValue)
        {
            // Adding this example ...
            // <xs:element name="symbol" type="xs:string" maxOccurs="unbounded"/>

            XmlSchemaObject retVal = null;
            XmlSchemaElement element = new XmlSchemaElement();

            element.Name = name;
            // The type is taken as a built-in XSD local name, so "string" becomes xs:string.
            element.SchemaTypeName = new XmlQualifiedName(type, "http://www.w3.org/2001/XMLSchema");

            if (repeating)
            {
                element.MaxOccursString = "unbounded";
            }

            if (required)
            {
                element.MinOccurs = 1;
            }
            else
            {
                element.MinOccurs = 0;
            }

            // An empty or null default means no default is written.
            if (!string.IsNullOrEmpty(defaultValue))
            {
                element.DefaultValue = defaultValue;
            }

            if (parent is XmlSchemaElement)
            {
                XmlSchemaElement parentElement = parent as XmlSchemaElement;
                // The parent's inline type is preferred. Otherwise the compiled type is used, and
                // that exists only after the schema has been compiled. With any other kind of
                // parent, the element is returned unattached.
                if (parentElement.SchemaType != null)
                {
                    ((((parentElement.SchemaType as XmlSchemaComplexType).Particle as XmlSchemaSequence)).Items).Add(element);
                }
                else
                {
                    (((parentElement.ElementSchemaType as XmlSchemaComplexType).Particle as XmlSchemaSequence)).Items.Add(element);
                }

            }

            retVal = element;
            return retVal;
        }

        /// <summary>
        /// Builds an attribute typed as a built-in XSD type, with an optional default, and attaches
        /// it according to the parent element's current shape. A parent that is not an element
        /// leaves the attribute unattached, but it is still returned.
        /// </summary>
        internal static XmlSchemaObject AddAttributeField(XmlSchemaObject parent, string name, string type, bool required, string defaultValue)
        {
            // Adding this example ...
            // <xs:attribute name="Page" type="xs:positiveInteger" use="optional" default="1"/>

            XmlSchemaObject retVal = null;
            XmlSchemaAttribute attribute = new XmlSchemaAttribute();

            attribute.Name = name;
            attribute.SchemaTypeName = new XmlQualifiedName(type, "http://www.w3.org/2001/XMLSchema");

            if (!string.IsNullOrEmpty(defaultValue))
            {
                attribute.DefaultValue = defaultValue;
            }

            if (parent is XmlSchemaElement)
            {
                XmlSchemaElement parentElement = parent as XmlSchemaElement;
                // When the compiled type is null and there is no inline complex type, the parent
                // element is taken to be a simple element not yet compiled. Its named type becomes the base of a simple-content
                // extension so it can carry the attribute. The name is copied before
                // SchemaTypeName is cleared, because the element may not have both a type name and
                // an inline type.
                if (parentElement.ElementSchemaType == null && !(parentElement.SchemaType is XmlSchemaComplexType))
                {
                    // This element is simple, but now we need to add an attribute 
                    // to it, so we need to make it complex ...
                    XmlSchemaComplexType complextype = new XmlSchemaComplexType();
                    XmlSchemaSimpleContent simplecontent = new XmlSchemaSimpleContent();

                    XmlSchemaSimpleContentExtension simplecontentext = new XmlSchemaSimpleContentExtension();
                    simplecontentext.BaseTypeName = parentElement.SchemaTypeName;

                    parentElement.SchemaTypeName = null;

                    simplecontent.Content = simplecontentext;
                    complextype.ContentModel = simplecontent;
                    parentElement.SchemaType = complextype;

                    simplecontentext.Attributes.Add(attribute);
                }
                else if (parentElement.ElementSchemaType is XmlSchemaSimpleType)
                {
                    // This element is simple, but now we need to add an attribute 
                    // to it, so we need to make it complex ...
                    XmlSchemaComplexType complextype = new XmlSchemaComplexType();
                    XmlSchemaSimpleContent simplecontent = new XmlSchemaSimpleContent();

                    XmlSchemaSimpleContentExtension simplecontentext = new XmlSchemaSimpleContentExtension();
                    simplecontentext.BaseTypeName = parentElement.SchemaTypeName;

                    parentElement.SchemaTypeName = null;

                    simplecontent.Content = simplecontentext;
                    complextype.ContentModel = simplecontent;
                    parentElement.SchemaType = complextype;

                    simplecontentext.Attributes.Add(attribute);
                }
                else
                {
                    // A parent whose compiled type, or inline type when not yet compiled, is not
                    // complex gets no attribute, though the attribute is still returned.
                    XmlSchemaComplexType complextype = (parentElement.ElementSchemaType ?? parentElement.SchemaType) as XmlSchemaComplexType;
                    if (complextype != null)
                    {
                        XmlSchemaSimpleContent simpleContent = complextype.ContentModel as XmlSchemaSimpleContent;
                        if (simpleContent != null)
                        {
                            // We are dealing with a Simple Type with an attribute
                            // Add the attribute to the complex type's SimpleContent
                            (((simpleContent.Content as XmlSchemaContent) as XmlSchemaSimpleContentExtension)).Attributes.Add(attribute);
                        }
                        else
                        {
                            // We are dealing with a Complex Type with an atrribute
                            // Add the attribute directly to the attribute collection
                            complextype.Attributes.Add(attribute);
                        }
                    }
                }
            }
            retVal = attribute;
            return retVal;
        }

        #endregion

        /// <summary>
        /// Returns the owning process as the service provider. For a field on a step, this is the
        /// step's process. A field with no parent, another kind of parent, or a step with no
        /// process gives null.
        /// </summary>
        internal static IServiceProvider GetServiceProvider(XmlField xmlField)
        {
            if (xmlField.Parent == null)
                return null;
            if (xmlField.Parent is Process)
                return (xmlField.Parent as Process) as IServiceProvider;
            else if (xmlField.Parent is Activity)
            {
                if ((xmlField.Parent as Activity).Process != null)
                    return (xmlField.Parent as Activity).Process;
            }
            return null;
        }

        /// <summary>
        /// Same rule as the XML field overload: the owning process directly, or through the step
        /// that holds the field.
        /// </summary>
        internal static IServiceProvider GetServiceProvider(DataField dataField)
        {
            if (dataField.Parent == null)
                return null;
            if (dataField.Parent is Process)
                return (dataField.Parent as Process) as IServiceProvider;
            else if (dataField.Parent is Activity)
            {
                if ((dataField.Parent as Activity).Process != null)
                    return (dataField.Parent as Activity).Process;
            }
            return null;
        }

        /// <summary>
        /// Returns null when there is no provider or no IDesignerHost service, so callers must
        /// check for null. Otherwise it returns the host's new transaction, which is closed by
        /// calling Commit or Cancel.
        /// </summary>
        internal static DesignerTransaction CreateTransaction(string transactionDescription, IServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
                return null;
            IDesignerHost designerhost = serviceProvider.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (designerhost == null)
                return null;
            return designerhost.CreateTransaction(transactionDescription);
        }
    }
}
