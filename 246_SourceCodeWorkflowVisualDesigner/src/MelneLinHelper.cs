/*
 * Turns tree view nodes dropped onto a workflow process designer into configured wizards and
 * process settings, reading the nodes from a custom drag data format. Drag tests decide from the
 * tree's Tag and the node text whether a leaf node may be dropped. A drop on the start activity
 * edits the process's property wizard definitions directly, for workflow integration, SharePoint
 * events or an InfoPath start form. Other drops run a wizard through the designer, picked by node
 * text for SharePoint nodes. Before a run, the site, the library or list, and the action are
 * copied from the node's ancestors into the wizard definition's InitArgs; the document and list
 * item handlers later read those InitArgs, fill in the event, and set them back to null. The
 * SharePoint handlers expect the selected node's parent to name the list or library, its
 * grandparent the category and its great-grandparent the site URL, and they share one XML process
 * field made by DefaultField.CreateXMLField and found again by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Workflow.Authoring;
using System.Windows.Forms;
using System.Windows;
using SourceCode.Framework;
using SourceCode.Configuration;
using SourceCode.Workflow.VisualDesigners.ProcessHelper;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Common.WorkflowIntegration;
using SourceCode.Workflow.Common.InfoPath;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Common.SharePoint;
using SourceCode.Workflow.Common.SharePoint.Events;
using SourceCode.Workflow.Design.SharePoint.Events;
using SourceCode.Workflow.Design.SharePoint.ListItems;
using SourceCode.Workflow.Design.InfoPath;
using SourceCode.Workflow.Design.InfoPath.FormTemplate;
using SourceCode.Workflow.Design.SharePoint.ProcessFields;
using SourceCode.Workflow.Design.SharePoint.Documents;
using SourceCode.Workflow.Design.SimpleRules;
using DragEventArgs = System.Windows.DragEventArgs;
using DragDropEffects = System.Windows.DragDropEffects;

namespace SourceCode.Workflow.VisualDesigners
{
    /// <summary>
    /// Stateless helpers: all state lives in the tree view inside the drag data and in the process
    /// objects passed in.
    /// </summary>
    public static class MelneLinHelper
    {
        /// <summary>
        /// Runs a wizard for a node dropped on the canvas or on a non-start activity, then adjusts
        /// the event the wizard created. Every path returns false, including any exception, so the
        /// result gives callers no success signal; the work is done through side effects on the
        /// designer and the process. A tree with a Tag takes the SharePoint branch and always
        /// returns inside it, so only a tree whose Tag is null reaches the InfoPath code further
        /// down.
        /// </summary>
        public static bool CheckProcessHelperOnDrop(DragEventArgs e, Process process, Activity activity, ProcessDesigner ProcessDesigner)
        {
            // The catch-all turns every failure into a plain false, for example a node with too
            // few ancestors for the Parent chains below.
            try
            {
                //first try the k2 format
                Object t = e.Data.GetData(MelneLinResource.k2PersObjectFormat);
                // Drag data of any other kind skips everything and reaches the final return false.
                if (t is TreeView)
                {
                    TreeView _treeView = t as TreeView;
                    // A non-null Tag marks a SharePoint tree. Node text that names none of the
                    // task, check, copy, move or delete actions is refused with no drop effect.
                    if (_treeView.Tag != null)
                    {

                        //send the sharepoint integration wizard as it requires user input
                        if (_treeView.SelectedNode.Text.ToLower().Contains(MelneLinResource.k2task) ||
                            _treeView.SelectedNode.Text.ToLower().Contains(MelneLinResource.k2check) ||
                            _treeView.SelectedNode.Text.ToLower().Contains(MelneLinResource.k2copy) ||
                            _treeView.SelectedNode.Text.ToLower().Contains(MelneLinResource.k2move) ||
                            _treeView.SelectedNode.Text.ToLower().Contains(MelneLinResource.k2delete))
                        {
                            // Stays empty unless one of the checks below matches. The checks run
                            // in order, so a later match replaces an earlier one. An empty name
                            // ends the drop with false before any wizard is created.
                            string WizardName = "";
                            if (_treeView.SelectedNode.Text.ToLower().Contains(MelneLinResource.k2task))
                            {
                                WizardName = MelneLinResource.k2ClientEvent;
                            }

                            // check documents
                            string selectedLibItem = _treeView.SelectedNode.Parent.Parent.Text;
                            // The grandparent is the category node and the great-grandparent is
                            // the site. A node fewer than three levels deep throws in these Parent
                            // chains, and the catch turns that into false.
                            string selectedSiteUrl = _treeView.SelectedNode.Parent.Parent.Parent.Text;

                            // The category text is lowercased and then compared exactly, so the
                            // resource value must be lowercase to match. Under libraries, the
                            // copy, move and delete document actions and the check actions switch
                            // to the documents wizard.
                            if (selectedLibItem.ToLower().Equals(MelneLinResource.k2libraries))
                            {
                                if (_treeView.SelectedNode.Text.ToLower().Contains(MelneLinResource.k2copydocument) ||
                                    _treeView.SelectedNode.Text.ToLower().Contains(MelneLinResource.k2movedocument) ||
                                    _treeView.SelectedNode.Text.ToLower().Contains(MelneLinResource.k2deletedocument) ||
                                     _treeView.SelectedNode.Text.ToLower().Contains(MelneLinResource.k2check))
                                {
                                    WizardName = MelneLinResource.k2DocumentsWizard;
                                }
                            }

                            // Under lists only copy item and delete item are mapped. A move or
                            // check node under a list leaves the name empty unless its text also
                            // contains the task text.
                            if (selectedLibItem.ToLower().Equals(MelneLinResource.k2lists))
                            {
                                if (_treeView.SelectedNode.Text.ToLower().Contains(MelneLinResource.k2copyitem) ||
                                    _treeView.SelectedNode.Text.ToLower().Contains(MelneLinResource.k2deleteitem))
                                {
                                    WizardName = MelneLinResource.k2ListItemsWizard;
                                }
                            }

                            if (WizardName == string.Empty)
                                return false;


                            // Creates the wizard from the configured wizard entry registered under
                            // the chosen name.
                            SourceCode.Framework.IWizard wizard = ConfigurationManager.CreateInstance(ConfigurationManager.Wizards[WizardName]);
                            // InitArgs are attached before RunWizard. The documents and list item
                            // InitArgs set here are the ones that
                            // CheckSharePointDocumentsDropEvent and
                            // CheckSharePointListItemsDropEvent read back from the definition.
                            if (wizard.Definition != null)
                            {
                                // The client event wizard gets fresh, empty integration args and
                                // no node data.
                                if (WizardName == MelneLinResource.k2ClientEvent && wizard.Definition is ClientEventWizardDefinition)
                                {
                                    (wizard.Definition as ClientEventWizardDefinition).InitArgs = new WorkflowIntegrationInitilzationArgs();
                                }

                                if (WizardName == MelneLinResource.k2DocumentsWizard
                                    && wizard.Definition is Design.SharePoint.Documents.DocumentWizardDefinition)
                                {
                                    
                                    Design.SharePoint.Documents.DocumentWizardDefinition dwd = wizard.Definition as Design.SharePoint.Documents.DocumentWizardDefinition;
                                    dwd.InitArgs = new Design.SharePoint.Documents.DocumentsInitilzationArgs();
                                    // Action is the lowercased node text, which the documents
                                    // handler later matches with Contains. Library comes from the
                                    // parent node and SiteUrl from the great-grandparent, both
                                    // lowercased.
                                    dwd.InitArgs.Action = _treeView.SelectedNode.Text.ToLower();
                                    dwd.InitArgs.Library = _treeView.SelectedNode.Parent.Text.ToLower();
                                    dwd.InitArgs.SiteUrl = _treeView.SelectedNode.Parent.Parent.Parent.Text.ToLower();                                  
                                }

                                if (WizardName == MelneLinResource.k2ListItemsWizard
                                    && wizard.Definition is Design.SharePoint.ListItems.ListItemWizardDefinition)
                                {
                                    Design.SharePoint.ListItems.ListItemWizardDefinition lwd = wizard.Definition as Design.SharePoint.ListItems.ListItemWizardDefinition;
                                    lwd.InitArgs = new Design.SharePoint.ListItems.ListItemsInitilzationArgs();
                                    // For list items the parent node becomes the list name, with
                                    // the same lowercasing.
                                    lwd.InitArgs.Action = _treeView.SelectedNode.Text.ToLower();
                                    lwd.InitArgs.List = _treeView.SelectedNode.Parent.Text.ToLower();
                                    lwd.InitArgs.SiteUrl = _treeView.SelectedNode.Parent.Parent.Parent.Text.ToLower();
                                }
                            }

                            // The drop point is taken relative to the designer and passed on, so
                            // the wizard's result is placed where the node was released.
                            System.Windows.Point position = e.GetPosition(ProcessDesigner);
                            // The activity is checked after the process, so when both are given
                            // the activity becomes the target. When both are null, the wizard runs
                            // with a null target and null init args.
                            IK2Object k2Object = null;
                            WizardInitializeArgs initArgs = null;
                            if (process != null)
                            {
                                k2Object = process;
                                initArgs = new WizardInitializeArgs(process, false, 0);
                            }
                            if (activity != null)
                            {
                                k2Object = activity;
                                initArgs = new WizardInitializeArgs(activity, false, 0);
                            }

                            ProcessDesigner.RunWizard(wizard, initArgs, k2Object, false, position, true, false);

                            // A set Parent means the wizard produced an event. For the client
                            // event that event is cast to SharePointEvent, and any other type
                            // throws and is caught.
                            if (wizard.Definition.Parent != null && wizard.Definition is ClientEventWizardDefinition)
                            {
                                SharePointEvent clientEvent = (SharePointEvent)wizard.Definition.Parent;

                                //set the destination rule
                                if (clientEvent.Activity != null)
                                {
                                    // The event's activity becomes a single instance with one
                                    // slot. The destination rule is cast to SimpleDestinationRule,
                                    // which throws for any other rule type.
                                    SimpleDestinationRule destinationRule = (Design.SimpleRules.SimpleDestinationRule)clientEvent.Activity.DestinationRule;
                                    destinationRule.SingleInstance = false;
                                    destinationRule.Slots = new K2Field(new ValueTypePart(1));

                                    clientEvent.Activity.Type = Authoring.ActivityTypes.SingleInstance;
                                }
                            }
                        }
                        else
                        {
                            // Sets no effect, so the drag shows that the node is refused.
                            e.Effects = DragDropEffects.None;
                            return false;
                        }
                    
                        // Reached after a wizard has run for a SharePoint node, so the InfoPath
                        // code below never runs for a tree that has a Tag.
                        return false;
                    }


                    // The node Tag holds semicolon-separated form data. A node without a Tag
                    // throws here, and the drop returns false.
                    string infopathData = _treeView.SelectedNode.Tag.ToString().ToString();

                    string netPath = "";
                    string infopathviewName = "";
                    bool IsWeb = false;
                    // The first part is the form path. The view name is the fourth part when there
                    // are at least four parts, and the second part otherwise: both "p;a;b;v" and
                    // "p;v" give "v". Data without a semicolon leaves both strings empty.
                    if (infopathData.Contains(";"))
                    {
                        netPath = infopathData.Split(';')[0];

                        if (infopathData.Split(';').Length >= 4)
                        {
                            infopathviewName = infopathData.Split(';')[3];
                        }
                        else
                        {
                            infopathviewName = infopathData.Split(';')[1];
                        }
                    }

                    // Any "http" in the data marks a web-hosted form. For such a form the event
                    // below only gets its view set.
                    if (infopathData.Contains("http"))
                    {
                        IsWeb = true;
                    }
                    else
                    {
                        FilePath(netPath);
                    }


                    // Creates the InfoPath wizard and gives it the parsed view name before it
                    // runs.
                    SourceCode.Framework.IWizard wizard1 = ConfigurationManager.CreateInstance(ConfigurationManager.Wizards[MelneLinResource.k2ipName]);

                    //cast to the actual wizard
                    if (wizard1.Definition != null && wizard1.Definition is InfoPathWizardDefinition)
                    {
                        InfoPathWizardDefinition proc = wizard1.Definition as InfoPathWizardDefinition;
                        proc.InitArgs = new InfoPathInitilzationArgs();
                        proc.InitArgs.View = infopathviewName;
                    }
                    // This branch always targets the process, even when an activity was passed in.
                    WizardInitializeArgs initArgs1 = new WizardInitializeArgs(process, false, 0);
                    System.Windows.Point position4 = e.GetPosition(ProcessDesigner);
                    ProcessDesigner.RunWizard(wizard1, initArgs1, process, false, position4, true, false);



                    // Web forms only get their view set. Other forms also get the single-instance
                    // activity with one slot, as in the client event branch.
                    if (IsWeb)
                    {
                        if (wizard1.Definition.Parent != null)
                            ((InfoPathClientEvent)wizard1.Definition.Parent).EventItem.FormTemplateView = infopathviewName;
                    }
                    else
                    {
                        if (wizard1.Definition.Parent != null)
                        {
                            SourceCode.Workflow.Design.InfoPath.InfoPathClientEvent ipEvent = (SourceCode.Workflow.Design.InfoPath.InfoPathClientEvent)wizard1.Definition.Parent;
                            ipEvent.EventItem.FormTemplateView = infopathviewName;

                            SourceCode.Workflow.Design.SimpleRules.SimpleDestinationRule destinationRule = (Design.SimpleRules.SimpleDestinationRule)ipEvent.Activity.DestinationRule;
                            destinationRule.SingleInstance = false;
                            destinationRule.Slots = new K2Field(new ValueTypePart(1));

                            ipEvent.Activity.Type = Authoring.ActivityTypes.SingleInstance;
                        }
                    }

                    //set the object name and event item name

                    if (wizard1.Definition.Parent != null
                        && wizard1.Definition.Parent is InfoPathClientEvent)
                    {
                        ((InfoPathClientEvent)wizard1.Definition.Parent as InfoPathClientEvent).Name = infopathviewName;
                        // The event was named after the view just above. Its activity, if present,
                        // gets that name made unique within the process by GetGeneratedName.
                        if (((InfoPathClientEvent)wizard1.Definition.Parent as InfoPathClientEvent).Activity != null)
                            ((InfoPathClientEvent)wizard1.Definition.Parent as InfoPathClientEvent).Activity.Name = GetGeneratedName(infopathviewName, process);
                    }

                    // Returns false even though the wizard ran and the event was adjusted.
                    return false;
                }
            }
            catch
            {
                return false;
            }



            return false;
        }

        /// <summary>
        /// Returns Name unchanged when Activities.Contains does not find it. Otherwise it appends a
        /// counter starting at 1 and returns the first candidate that is not found. With "Review"
        /// and "Review1" taken, it tries "Review1", then "Review2", and returns "Review2". A null
        /// process throws.
        /// </summary>
        private static string GetGeneratedName(string Name, Process process)
        {
            if (process.Activities.Contains(Name))
            {
                int counter = 1;
                string Tempstr = Name + counter.ToString().Trim();
                while (process.Activities.Contains(Tempstr))
                {
                    ++counter;
                    Tempstr = Name + counter.ToString().Trim();
                }
                return Tempstr;
            }
            return Name;
        }

        /// <summary>
        /// A drop on the start activity edits process settings directly. A drop on any other
        /// activity runs a wizard against that activity's own process.
        /// </summary>
        public static bool CheckProcessHelperActivityOnDrop(DragEventArgs e, Activity _activity, ProcessDesigner _parentDesigner)
        {
            if (_activity is StartActivity)
            {
                return CheckStartDrop(e, _activity);
            }

            return CheckProcessHelperOnDrop(e, _activity.Process, _activity, _parentDesigner);
        }

        /// <summary>
        /// Sets a wait cursor and restores the default before each return. The Tag is tested with
        /// Contains, "WFI" first, so a Tag containing both words goes to workflow integration. A
        /// Tag matching neither returns false, and a null Tag means an InfoPath form. Handled is
        /// set once a handler has run, so the event goes no further. There is no catch here, so
        /// exceptions rethrown by the InfoPath handler reach the caller.
        /// </summary>
        private static bool CheckStartDrop(DragEventArgs e, Activity _activity)
        {
            //single activity edit
            Object t = e.Data.GetData(MelneLinResource.k2PersObjectFormat);

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            //first try the k2 format
            if (t is TreeView)
            {
                if ((t as TreeView).Tag != null)
                {
                    if ((t as TreeView).Tag.ToString().Contains("WFI"))
                    {
                        WorkflowIntegrationDropEvent(t as TreeView, _activity);
                    
                        e.Handled = true;

                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                        return true;
                    }
                    else
                    {
                        if ((t as TreeView).Tag.ToString().Contains("EVENTS"))
                        {
                            EventsIntegrationDropEvent(t as TreeView, _activity);
                            e.Handled = true;

                            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                            return true;
                        }
                    }



                }
                else
                {
                    InfoPathDropEvent(t as TreeView, _activity);
                    e.Handled = true;
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    return true;
                }
            }
            else
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return false;
            }
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            return false;
        }

        /// <summary>
        /// Turns documents InitArgs, such as those set by CheckProcessHelperOnDrop, into one
        /// concrete document action on the event. The XML process field is created first, before
        /// any branch looks it up by name. Branches are tried in the order check out, check in,
        /// copy, delete, move, each with Contains on the lowercased action, so the first match
        /// wins. Each branch names the activity uniquely, sets the selected action, adds one item
        /// bound to the process field, clears InitArgs and returns true. Null args or no match
        /// return false, so a second call after InitArgs is cleared also returns false.
        /// </summary>
        public static bool CheckSharePointDocumentsDropEvent(Design.SharePoint.Documents.DocumentEvent DocumentEvent)
        {
            // The cast requires the event's wizard definition to be a DocumentWizardDefinition and
            // throws otherwise.
            Design.SharePoint.Documents.DocumentsInitilzationArgs args = ((Design.SharePoint.Documents.DocumentWizardDefinition)DocumentEvent.WizardDefinition).InitArgs;
            DefaultField.CreateXMLField(DocumentEvent.Activity.Process, MelneLinResource.k2WFIProcessField);

            //workflow context field
            if (args != null)
            {
                // Check out. The action is lowercased and tested with Contains, so the resource
                // value must be lowercase to match. The item records the site URL beside the
                // process field.
                if (args.Action.ToLower().Contains(MelneLinResource.k2checkout))
                {
                    DocumentEvent.Activity.Name = GetGeneratedName(MelneLinResource.k2CheckOutDocument, DocumentEvent.Activity.Process);
                    DocumentEvent.Name = MelneLinResource.k2CheckOutDocument;

                    CheckOutItem item = new CheckOutItem();
                    K2Field Field = new K2Field();
                    DocumentEvent.EventItem.SelectedAction.Parts.Clear();
                    // SelectedAction is emptied first, so the event holds exactly one action part.
                    DocumentEvent.EventItem.SelectedAction.Parts.Add(new ValueTypePart(MelneLinResource.k2CheckOut1));
                    ((Design.SharePoint.Documents.DocumentWizardDefinition)DocumentEvent.WizardDefinition).SelectedAction = Common.SharePoint.Document.ActionTypes.CheckOut;
                    ((Design.SharePoint.Documents.DocumentWizardDefinition)DocumentEvent.WizardDefinition).SubActionType = SubActionTypes.SaveUserNameToSPO;
                    // Besides finding the field by name, GetXMLField resets the field's schema URI
                    // from an embedded resource.
                    Field.Parts.Add(new XmlFieldPart(GetXMLField(MelneLinResource.k2WFIProcessField, DocumentEvent.Activity.Process)));
                    item.ProcessField = Field;


                    Field = new K2Field();
                    Field.Parts.Add(new ValueTypePart(args.SiteUrl));
                    item.SPSUrl = Field;

                    Field = new K2Field();
                    Field.Parts.Add(new ValueTypePart(args.Library));
                    // UsePartOfProcessItems together with ProcessFieldName ties the item to the
                    // shared process field by its name.
                    item.UsePartOfProcessItems = true;
                    item.ProcessFieldName = MelneLinResource.k2WFIProcessField;
                    DocumentEvent.EventItem.CheckOutColl.Add(item);
                    ((Design.SharePoint.Documents.DocumentWizardDefinition)DocumentEvent.WizardDefinition).InitArgs = null;

                    // InitArgs was set to null just above, so these settings are applied only
                    // once.
                    return true;
                }
                else if (args.Action.ToLower().Contains(MelneLinResource.k2checkin1))
                {
                    // Check in follows the same steps as check out, adding its item to
                    // CheckInColl.
                    DocumentEvent.Activity.Name = GetGeneratedName(MelneLinResource.k2CheckInDocument, DocumentEvent.Activity.Process);
                    DocumentEvent.Name = MelneLinResource.k2CheckInDocument;

                    CheckInItem item = new CheckInItem();
                    K2Field Field = new K2Field();
                    DocumentEvent.EventItem.SelectedAction.Parts.Clear();
                    DocumentEvent.EventItem.SelectedAction.Parts.Add(new ValueTypePart(MelneLinResource.k2CheckIn));
                    ((Design.SharePoint.Documents.DocumentWizardDefinition)DocumentEvent.WizardDefinition).SelectedAction = Common.SharePoint.Document.ActionTypes.CheckIn;
                    ((Design.SharePoint.Documents.DocumentWizardDefinition)DocumentEvent.WizardDefinition).SubActionType = SubActionTypes.SaveUserNameToSPO;
                    Field.Parts.Add(new XmlFieldPart(GetXMLField(MelneLinResource.k2WFIProcessField, DocumentEvent.Activity.Process)));
                    item.ProcessField = Field;


                    Field = new K2Field();
                    Field.Parts.Add(new ValueTypePart(args.SiteUrl));
                    item.SPSUrl = Field;

                    Field = new K2Field();
                    Field.Parts.Add(new ValueTypePart(args.Library));
                    item.UsePartOfProcessItems = true;
                    item.ProcessFieldName = MelneLinResource.k2WFIProcessField;
                    DocumentEvent.EventItem.CheckInColl.Add(item);

                    ((Design.SharePoint.Documents.DocumentWizardDefinition)DocumentEvent.WizardDefinition).InitArgs = null;

                    return true;
                }
                else if (args.Action.ToLower().Contains(MelneLinResource.k2copydocument))
                {
                    // Copy records the site and the library from the args as the target of the
                    // copy.
                    DocumentEvent.Activity.Name = GetGeneratedName(MelneLinResource.k2copydocument, DocumentEvent.Activity.Process);
                    DocumentEvent.Name = MelneLinResource.k2copydocument;

                    Design.SharePoint.Documents.CopyItem item = new Design.SharePoint.Documents.CopyItem();
                    K2Field Field = new K2Field();
                    DocumentEvent.EventItem.SelectedAction.Parts.Clear();
                    DocumentEvent.EventItem.SelectedAction.Parts.Add(new ValueTypePart(MelneLinResource.k2copy1));
                    ((Design.SharePoint.Documents.DocumentWizardDefinition)DocumentEvent.WizardDefinition).SelectedAction = Common.SharePoint.Document.ActionTypes.Copy;
                    ((Design.SharePoint.Documents.DocumentWizardDefinition)DocumentEvent.WizardDefinition).SubActionType = SubActionTypes.SaveUserNameToSPO;
                    Field.Parts.Add(new XmlFieldPart(GetXMLField(MelneLinResource.k2WFIProcessField, DocumentEvent.Activity.Process)));
                    item.ProcessField = Field;


                    Field = new K2Field();
                    Field.Parts.Add(new ValueTypePart(args.SiteUrl));
                    item.TargetSiteUrl = Field;

                    Field = new K2Field();
                    Field.Parts.Add(new ValueTypePart(args.Library));
                    item.TargetDocLibName = Field;

                    item.UsePartOfProcessItems = true;
                    item.ProcessFieldName = MelneLinResource.k2WFIProcessField;
                    DocumentEvent.EventItem.CopyColl.Add(item);

                    ((Design.SharePoint.Documents.DocumentWizardDefinition)DocumentEvent.WizardDefinition).InitArgs = null;

                    return true;
                }
                else if (args.Action.ToLower().Contains(MelneLinResource.k2delete))
                {
                    // Delete matches on the shorter delete text and records only the process
                    // field, with no site or library.
                    DocumentEvent.Activity.Name = GetGeneratedName(MelneLinResource.k2deletedocument, DocumentEvent.Activity.Process);
                    DocumentEvent.Name = MelneLinResource.k2deletedocument;

                    Design.SharePoint.Documents.DeletionItem item = new Design.SharePoint.Documents.DeletionItem();
                    K2Field Field = new K2Field();
                    DocumentEvent.EventItem.SelectedAction.Parts.Clear();
                    DocumentEvent.EventItem.SelectedAction.Parts.Add(new ValueTypePart(MelneLinResource.k2delete1));
                    ((Design.SharePoint.Documents.DocumentWizardDefinition)DocumentEvent.WizardDefinition).SelectedAction = Common.SharePoint.Document.ActionTypes.Delete;
                    ((Design.SharePoint.Documents.DocumentWizardDefinition)DocumentEvent.WizardDefinition).SubActionType = SubActionTypes.SaveUserNameToSPO;
                    Field.Parts.Add(new XmlFieldPart(GetXMLField(MelneLinResource.k2WFIProcessField, DocumentEvent.Activity.Process)));
                    item.ProcessField = Field;
                    item.ProcessFieldName = MelneLinResource.k2WFIProcessField;
                    item.UsePartOfProcessItems = true;
                    DocumentEvent.EventItem.DeletionColl.Add(item);

                    ((Design.SharePoint.Documents.DocumentWizardDefinition)DocumentEvent.WizardDefinition).InitArgs = null;

                    return true;
                }
                else if (args.Action.ToLower().Contains(MelneLinResource.k2move))
                {
                    // Move, like copy, records the target site and library.
                    DocumentEvent.Activity.Name = GetGeneratedName(MelneLinResource.k2movedocument, DocumentEvent.Activity.Process);
                    DocumentEvent.Name = MelneLinResource.k2movedocument;

                    Design.SharePoint.Documents.MoveItem item = new Design.SharePoint.Documents.MoveItem();
                    K2Field Field = new K2Field();
                    DocumentEvent.EventItem.SelectedAction.Parts.Clear();
                    DocumentEvent.EventItem.SelectedAction.Parts.Add(new ValueTypePart(MelneLinResource.k2move1));
                    ((Design.SharePoint.Documents.DocumentWizardDefinition)DocumentEvent.WizardDefinition).SelectedAction = Common.SharePoint.Document.ActionTypes.Move;
                    ((Design.SharePoint.Documents.DocumentWizardDefinition)DocumentEvent.WizardDefinition).SubActionType = SubActionTypes.SaveUserNameToSPO;
                    Field.Parts.Add(new XmlFieldPart(GetXMLField(MelneLinResource.k2WFIProcessField, DocumentEvent.Activity.Process)));
                    item.ProcessField = Field;

                    Field = new K2Field();
                    Field.Parts.Add(new ValueTypePart(args.SiteUrl));
                    item.TargetSiteUrl = Field;

                    Field = new K2Field();
                    Field.Parts.Add(new ValueTypePart(args.Library));
                    item.TargetDocLibName = Field;
                    item.ProcessFieldName = MelneLinResource.k2WFIProcessField;
                    item.UsePartOfProcessItems = true;
                    DocumentEvent.EventItem.MoveColl.Add(item);

                    ((Design.SharePoint.Documents.DocumentWizardDefinition)DocumentEvent.WizardDefinition).InitArgs = null;

                    return true;
                }
            }
            // Reached when args is null or when the action matches no branch.
            return false;
        }

        /// <summary>
        /// Applies the same pattern to list items, with two actions tried in the order copy item,
        /// then delete. After adding the item, CreateSaveData is called on the event item before
        /// InitArgs is cleared. Returns true when a branch ran and false otherwise, including on a
        /// repeat call after InitArgs was cleared.
        /// </summary>
        public static bool CheckSharePointListItemsDropEvent(Design.SharePoint.ListItems.ListItemEvent ListItemEvent)
        {
            // The cast requires a ListItemWizardDefinition and throws for any other wizard
            // definition.
            Design.SharePoint.ListItems.ListItemsInitilzationArgs args = ((Design.SharePoint.ListItems.ListItemWizardDefinition)ListItemEvent.WizardDefinition).InitArgs;
            DefaultField.CreateXMLField(ListItemEvent.Activity.Process, MelneLinResource.k2WFIProcessField);


            //workflow context field
            if (args != null)
            {
                if (args.Action.ToLower().Contains(MelneLinResource.k2copyitem))
                {
                    ListItemEvent.Activity.Name = GetGeneratedName(MelneLinResource.k2CopyListItem, ListItemEvent.Activity.Process);
                    ListItemEvent.Name = MelneLinResource.k2CopyListItem;
                    Design.SharePoint.ListItems.CopyItem item = new Design.SharePoint.ListItems.CopyItem();

                    K2Field Field = new K2Field();
                    ListItemEvent.EventItem.SelectedAction.Parts.Clear();
                    ListItemEvent.EventItem.SelectedAction.Parts.Add(new ValueTypePart(MelneLinResource.k2copy1));
                    ((Design.SharePoint.ListItems.ListItemWizardDefinition)ListItemEvent.WizardDefinition).SelectedAction = Common.SharePoint.ListItem.ActionTypes.Copy;
                    ((Design.SharePoint.ListItems.ListItemWizardDefinition)ListItemEvent.WizardDefinition).SubActionType = SubActionTypes.SaveUserNameToSPO;
                    Field.Parts.Add(new XmlFieldPart(GetXMLField(MelneLinResource.k2WFIProcessField, ListItemEvent.Activity.Process)));
                    item.ProcessField = Field;

                    Field = new K2Field();
                    Field.Parts.Add(new ValueTypePart(args.SiteUrl));
                    // The copy target is the site from the args and the list named by args.List.
                    item.TargetSiteURL = Field;

                    Field = new K2Field();
                    Field.Parts.Add(new ValueTypePart(args.List));
                    item.TargetListName = Field;
                    item.UsePartOfProcessItems = true;
                    item.ProcessFieldName = MelneLinResource.k2WFIProcessField;
                    ListItemEvent.EventItem.CopyColl.Add(item);
                    // CreateSaveData runs after the new item has been added to the collection.
                    ListItemEvent.EventItem.CreateSaveData();
                    ((Design.SharePoint.ListItems.ListItemWizardDefinition)ListItemEvent.WizardDefinition).InitArgs = null;
                    return true;
                }
                else if (args.Action.ToLower().Contains(MelneLinResource.k2delete))
                {

                    // Delete records only the process field, with no target site or list.
                    ListItemEvent.Activity.Name = GetGeneratedName(MelneLinResource.k2DeleteListItem, ListItemEvent.Activity.Process);
                    ListItemEvent.Name = MelneLinResource.k2DeleteListItem;

                    Design.SharePoint.ListItems.DeletionItem item = new Design.SharePoint.ListItems.DeletionItem();
                    K2Field Field = new K2Field();
                    ListItemEvent.EventItem.SelectedAction.Parts.Clear();
                    ListItemEvent.EventItem.SelectedAction.Parts.Add(new ValueTypePart(MelneLinResource.k2delete1));
                    ((Design.SharePoint.ListItems.ListItemWizardDefinition)ListItemEvent.WizardDefinition).SelectedAction = Common.SharePoint.ListItem.ActionTypes.Delete;
                    ((Design.SharePoint.ListItems.ListItemWizardDefinition)ListItemEvent.WizardDefinition).SubActionType = SubActionTypes.SaveUserNameToSPO;
                    Field.Parts.Add(new XmlFieldPart(GetXMLField(MelneLinResource.k2WFIProcessField, ListItemEvent.Activity.Process)));
                    item.ProcessField = Field;
                    item.ProcessFieldName = MelneLinResource.k2WFIProcessField;
                    item.UsePartOfProcessItems = true;
                    ListItemEvent.EventItem.DeletionColl.Add(item);
                    ListItemEvent.EventItem.CreateSaveData();
                    ((Design.SharePoint.ListItems.ListItemWizardDefinition)ListItemEvent.WizardDefinition).InitArgs = null;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Configures every workflow integration property wizard definition of the process from the
        /// node dropped on the start activity. The node's parent names the list, library or content
        /// type, its grandparent the category, and its great-grandparent the site. Any exception is
        /// swallowed, so a failed drop keeps whatever settings were changed before the failure.
        /// </summary>
        public static void WorkflowIntegrationDropEvent(TreeView _treeView, Activity _activity)
        {
            try
            {
                // Ensures the shared XML process field exists before the wizard settings are
                // changed.
                DefaultField.CreateXMLField(_activity.Process, MelneLinResource.k2WFIProcessField);
                //add process wizard
                foreach (object o in _activity.Process.WizardDefinition.PropertyWizardDefinitions)
                {
                    if (o is WFIntegrationPropertyWizardDefinition)
                    {
                        // These returns leave the whole method rather than skip only this
                        // definition.
                        if (_treeView.SelectedNode == null)
                            return;

                        if (_treeView.SelectedNode.Text.ToLower().Contains(MelneLinResource.k2task))
                            return;

                        WFIntegrationPropertyWizardDefinition wizardDef = o as WFIntegrationPropertyWizardDefinition;

                        K2Field kf = new K2Field();
                        // kf carries the parent node's text, which becomes the list title or the
                        // content type name below.
                        kf.Parts.Add(new ValueTypePart(_treeView.SelectedNode.Parent.Text));

                        K2Field kf1 = new K2Field();
                        // The association name is the project and process names joined with a
                        // backslash, for example "Proj\Proc".
                        kf1.Parts.Add(new ValueTypePart(_activity.Project.Name + @"\" + _activity.Process.Name));
                        wizardDef.AssociationName = kf1;

                        string libItem = _treeView.SelectedNode.Parent.Parent.Text;
                        string siteURL = _treeView.SelectedNode.Parent.Parent.Parent.Text;
                        // Content types are matched case-sensitively against the raw grandparent
                        // text, unlike the lowercased lists check below.
                        if (libItem == MelneLinResource.k2ContentTypes)
                        {

                            // A content type target uses action 1; the list branch below uses
                            // action 0.
                            wizardDef.SelectedAction = 1;
                            wizardDef.TargetType = TargetTypes.ContentType;

                            wizardDef.AssociatedContentType.Name = kf;
                        }
                        else
                        {
                            // A lists category binds the association as a list. Any other
                            // category, libraries included, binds it as a document library.
                            if (libItem.ToLower() == MelneLinResource.k2lists)
                                new Design.MelneLin.MelneLinHelper().BindTypeOfListAsList(wizardDef.AssociatedList);
                            else
                                new Design.MelneLin.MelneLinHelper().BindTypeOfListAsDocumentLibrary(wizardDef.AssociatedList);

                            wizardDef.SelectedAction = 0;
                            wizardDef.TargetType = TargetTypes.List;

                            wizardDef.AssociatedList.Title = kf;

                            // The site URL is replaced only when it differs ignoring case, so an
                            // equal URL keeps its existing field.
                            if (!wizardDef.SiteURL.DesignTimeValue.ToLower().Equals(siteURL.ToLower()))
                            {
                                K2Field k2fsiteURL = new K2Field();
                                k2fsiteURL.Parts.Add(new ValueTypePart(siteURL));
                                wizardDef.SiteURL = k2fsiteURL;
                            }
                        }

                        wizardDef.BuildMetaDataXML();


                        // The description is rebuilt from scratch. It starts as the start text,
                        // each enabled start option is then appended, and a comma goes before
                        // every option after the first.
                        _activity.Description = MelneLinResource.k2Startworkflow;


                        // Node text is compared exactly and case-sensitively. These flags are only
                        // ever set to true here, so options enabled by earlier drops stay on.
                        if (_treeView.SelectedNode.Text.Equals(MelneLinResource.k2Startwhennewitemcreated))
                            wizardDef.AllowStartOnItemCreated = true;


                        if (_treeView.SelectedNode.Text.Equals(MelneLinResource.k2Startwhenitemchanged))
                            wizardDef.AllowStartOnItemChanged = true;


                        if (_treeView.SelectedNode.Text.Equals(MelneLinResource.k2Startworkflowmanually))
                            wizardDef.AllowStartManually = true;

                        // For example, with item creation already allowed from an earlier drop and
                        // a "changed" node dropped now, the description becomes the start text,
                        // the when-created text, a comma, and the when-changed text.
                        if (wizardDef.AllowStartOnItemCreated)
                        {
                            if (!_activity.Description.Equals(MelneLinResource.k2Startworkflow))
                                _activity.Description += ",";

                            _activity.Description += MelneLinResource.k2whenitemcreated;
                        }

                        if (wizardDef.AllowStartOnItemChanged)
                        {
                            if (!_activity.Description.Equals(MelneLinResource.k2Startworkflow))
                                _activity.Description += ",";

                            _activity.Description += MelneLinResource.k2whenitemchanged;
                        }

                        if (wizardDef.AllowStartManually)
                        {
                            if (!_activity.Description.Equals(MelneLinResource.k2Startworkflow))
                                _activity.Description += ",";

                            _activity.Description += MelneLinResource.k2manually;
                        }

                        // A finish rule is added only when the process has none, so an existing
                        // rule is kept.
                        if (_activity.Process.FinishRule == null)
                        {
                            _activity.Process.FinishRule = new ProcessWorkflowIntegrationProcessFinishRule();
                        }
                    }
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Points every events property wizard definition of the process at the dropped event node,
        /// replacing any events it held with a single one. Exceptions are swallowed, so a node with
        /// too few ancestors keeps any changes made before the failure.
        /// </summary>
        public static void EventsIntegrationDropEvent(TreeView _treeView, Activity _activity)
        {
            try
            {
                DefaultField.CreateXMLField(_activity.Process, MelneLinResource.k2WFIProcessField);
                //add process wizard
                foreach (object o in _activity.Process.WizardDefinition.PropertyWizardDefinitions)
                {
                    if (o is Design.SharePoint.Events.EventsPropertyWizardDefinition)
                    {
                        if (_treeView.SelectedNode == null)
                            return;

                        if (_treeView.SelectedNode.Text.ToLower().Contains(MelneLinResource.k2task))
                            return;

                        Design.SharePoint.Events.EventsPropertyWizardDefinition wizardDef = o as Design.SharePoint.Events.EventsPropertyWizardDefinition;

                        K2Field siteURLField = new K2Field();
                        K2Field listField = new K2Field();

                        // The lowercased grandparent is the category. It selects the action type
                        // below and is also passed to CreateSPEventItem.
                        string selectedNodeParent = _treeView.SelectedNode.Parent.Parent.Text;
                        selectedNodeParent = selectedNodeParent.ToLower();


                        // The site comes from the great-grandparent and the list from the parent;
                        // the selected events are the node's own text.
                        siteURLField.Parts.Add(new ValueTypePart(_treeView.SelectedNode.Parent.Parent.Parent.Text));
                        listField.Parts.Add(new ValueTypePart(_treeView.SelectedNode.Parent.Text));

                        SPEventItem SPEvent = new Design.MelneLin.MelneLinHelper().CreateSPEventItem(selectedNodeParent);
                        SPEvent.SiteURL = siteURLField;
                        SPEvent.List = listField;
                        SPEvent.SelectedEvents = _treeView.SelectedNode.Text;

                        // Clearing first keeps exactly one SharePoint event on the definition.
                        wizardDef.SharePointEvents.Clear();
                        wizardDef.SharePointEvents.Add(SPEvent);

                        // Same project-backslash-process form as the workflow integration
                        // association name.
                        wizardDef.WorkflowFullName = _activity.Project.Name + @"\" + _activity.Process.Name;

                        // Libraries give document events with action 1. Any other category gives
                        // item events with action 2.
                        if (selectedNodeParent.ToLower().Equals(MelneLinResource.k2libraries))
                        {
                            wizardDef.ActionType = Common.SharePoint.Events.ActionTypes.Document;
                            wizardDef.SelectedAction = 1;
                        }
                        else
                        {
                            wizardDef.ActionType = Common.SharePoint.Events.ActionTypes.Item;
                            wizardDef.SelectedAction = 2;
                        }

                        // A node with the text "Item Added", for example, gives the description
                        // "Start workflow when Item Added".
                        _activity.Description = "Start workflow when " + _treeView.SelectedNode.Text;
                    }
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Copies the InfoPath form named by the node into the project's form template folder. It
        /// then makes that form the process start form on every InfoPath process property wizard
        /// definition. The node Tag holds the form location in one of three formats, parsed below.
        /// Unlike the other start-drop handlers, it rethrows every exception, so parsing or file
        /// failures reach the caller.
        /// </summary>
        public static void InfoPathDropEvent(TreeView _treeView, Activity _activity)
        {
            try
            {
                string ProcessPath = "";
                InfoPathProcessPropertyWizardDefinition  ip1 = null;

                //loop trough the property wizard definition for event
                foreach (object o in _activity.Process.WizardDefinition.PropertyWizardDefinitions)
                {
                    if (o is InfoPathProcessPropertyWizardDefinition)
                    {
                        ip1 = o as InfoPathProcessPropertyWizardDefinition;
                        // Returning here stops the whole method, not just this definition.
                        if (_treeView.SelectedNode == null)
                            return;

                        string infopathData = _treeView.SelectedNode.Tag.ToString().ToString();
                        string viewName = "";
                        string netPath = "";
                        string netFilePath = "";
                        string filePath = "";
                        string displayName = "";
                        string infopathFile = "";

                        // The project folder is the root for the local copy of the form saved
                        // below.
                        ProcessPath = _activity.Process.Project.FolderPath;

                        bool IsWeb = false;
                        // Web format: "http" with no "|". The parts are site URL, library, file
                        // name and display name, and netPath joins the first three with slashes:
                        // for site S, library L and file F it is "S/L/F". Without a semicolon, all
                        // of these strings stay empty.
                        if (infopathData.Contains("http") && !infopathData.Contains("|"))
                        {
                            IsWeb = true;
                            filePath = netFilePath;
                            if (infopathData.Contains(";"))
                            {
                                filePath = infopathData.Split(';')[0];
                                netFilePath = infopathData.Split(';')[1];
                                infopathFile = infopathData.Split(';')[2];
                                displayName = infopathData.Split(';')[3];
                                netPath = filePath + "/" + netFilePath + "/" + infopathFile;
                            }
                        }
                        else
                        {
                            // Pipe format, "path|view;display". For "C:\forms\a.xsn|View1;Start"
                            // it gives netPath "C:\forms\a.xsn", view "View1", display "Start" and
                            // file "a.xsn". Without a semicolon, reading the display part throws.
                            if (infopathData.Contains("|"))
                            {
                                netPath = infopathData.Split('|')[0];//web url
                                viewName = infopathData.Split(';')[0].Split('|')[1];//infoapth view name
                                displayName = infopathData.Split(';')[1];//display Name
                                infopathFile = FileNameVar(netPath);

                            } 
                            else if (infopathData.Contains(";"))
                            {
                                // Plain format, "path;display": the file name comes from the path
                                // and no view is set.
                                netPath = infopathData.Split(';')[0];
                                displayName = infopathData.Split(';')[1];
                                infopathFile = FileNameVar(netPath);
                            }

                            filePath = FilePath(netPath);
                        }





                        // The form is opened from the SharePoint form library for web data and
                        // from the network path otherwise.
                        Solution OTemp = null;
                        if (IsWeb)
                        {
                            // Find the Document library
                            
                            OTemp = new Design.InfoPath.FormTemplate.Solution(new SPFormLibraryLocation(filePath, netFilePath, false, false, new System.Net.CredentialCache(), infopathFile));
                        }
                        else
                        {
                            OTemp = new Design.InfoPath.FormTemplate.Solution(new NetworkLocation(netPath, true));
                        }

                        // The form is opened, saved as a copy under "InfoPath Form Templates" in
                        // the project folder, and closed. That copy's path is the one the template
                        // settings below point to.
                        OTemp.Open(false);
                        OTemp.SaveAs(ProcessPath + @"\InfoPath Form Templates\"+ infopathFile, false);
                        OTemp.Close();

                        _activity.Description = displayName;

                        K2Field kf = new K2Field();
                        kf.Parts.Add(new ValueTypePart(_activity.Process.Name));
                        // The folio is set to the process name.
                        ip1.FolioField = kf;


                        //if there is already a event wizard remove it
                        FormTemplateItem ip = null;
                        // An existing first template is kept and reused; only the process XML
                        // field named after it is removed. The loop stops right after removing a
                        // field, so it does not go on enumerating the collection it just changed.
                        if (ip1.FormTemplates.Count >= 1)
                        {
                            ip = ip1.FormTemplates[0];
                            foreach (XmlField field in _activity.Process.XmlFields)
                            {
                                if (field.Name.ToLower().Equals(ip1.FormTemplates[0].XmlFieldName.ToLower()))
                                {
                                    _activity.Process.XmlFields.Remove(field);
                                    break;
                                }
                            }
                        }

                        //clear
                        if (ip == null)
                        {
                            // Only a new template is configured here. When a template already
                            // exists this block is skipped, and only the enabling and view steps
                            // below apply.
                            ip = new FormTemplateItem();

                            if (IsWeb)
                            {
                                // Find the Document library
                                K2Field kf4 = new K2Field();
                                kf4.Parts.Add(new ValueTypePart(filePath));
                                K2Field kf1 = new K2Field();
                                kf1.Parts.Add(new ValueTypePart(netFilePath));

                                K2Field kf3 = new K2Field();
                                kf3.Parts.Add(new ValueTypePart(infopathFile));
                                K2Field kf2 = new K2Field();
                                kf2.Parts.Add(new ValueTypePart(ProcessPath + @"\InfoPath Form Templates\"+ infopathFile));

                                // OpenAsWebPage comes from the second comma part of the metadata
                                // value: "x,true" gives true. Text that bool.Parse rejects throws,
                                // and the exception is rethrown.
                                if (ip1.DesignTimeValues != null && ip1.DesignTimeValues.MetaData != null && ip1.DesignTimeValues.MetaData.Parts.Count > 0
                                    && ip1.DesignTimeValues.MetaData.DesignTimeValue.Contains(","))
                                {
                                    ip.OpenAsWebPage = bool.Parse(ip1.DesignTimeValues.MetaData.DesignTimeValue.Split(',')[1]);
                                    ip.DeployBrowserEnable = ip.OpenAsWebPage;
                                }

                                // A web template is kept in the workflow server at the local copy
                                // and deployed to the SharePoint form library named by the site
                                // and library fields.
                                ip.Path = kf2;
                                ip.Location = FormTemplateLocations.InWorkflowServer;
                                ip.FormLibraryTitle = kf1.Clone<K2Field>();

                                ip.DeploymentLocation = FormTemplateLocations.InSharePointForm;
                                ip.DeploymentSPSiteUrl = kf4;
                                ip.DeploymentFormLibraryTitle = kf1.Clone<K2Field>();
                                ip.DeploymentPath = kf2;
                            }
                            else
                            {
                                // A non-web template is kept and deployed in the workflow server.
                                // Its deployment path is the parsed view name when there is one,
                                // and the original network path otherwise.
                                string filename = ProcessPath + @"\InfoPath Form Templates\"+ infopathFile;
                                K2Field k2Field = new K2Field();
                                k2Field.Parts.Add(new ValueTypePart(filename));

                                ip.Location = FormTemplateLocations.InWorkflowServer;
                                ip.Path = k2Field;

                                k2Field = new K2Field();
                                if (viewName != string.Empty)
                                {
                                    k2Field.Parts.Add(new ValueTypePart(viewName));
                                }
                                else
                                {
                                    k2Field.Parts.Add(new ValueTypePart(netPath));
                                }

                                ip.DeploymentLocation = FormTemplateLocations.InWorkflowServer;
                                ip.DeploymentPath = k2Field;


                            }

                            // The new template is initialised and then replaces everything in the
                            // template list.
                            ip.InitializeXsn(false);
                            ip1.FormTemplates.Clear();

                            ip1.FormTemplates.Add(ip);
                        }



                        // Runs for new and reused templates alike.
                        ip.WorkflowEnableFormTemplate();

                        ip1.StartFormTemplate = ip;

                        //Set the default View to be the view in the metadata
                        ip1.StartFormTemplate.DefaultView = displayName;
                        // Both the template's default view and the start view take the display
                        // name parsed from the node.
                        ip1.StartView = displayName;

                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Finds a process XML field by a case-insensitive name match. On each match it sets the
        /// field's schema URI from an embedded resource before returning the field, and it returns
        /// null when no name matches.
        /// </summary>
        private static XmlField GetXMLField(string value, Process Process)
        {
            foreach (XmlField field in Process.XmlFields)
            {
                if (field.Name.ToLower().Equals(value.ToLower()))
                {
                    field.SchemaURI = StaticClass.GetEmbeddedResource("SourceCode.Workflow.Design.SharePoint.ProcessFields.DefaultField.xml");
                    return field;
                }
            }
            return null;
        }



        /// <summary>
        /// Returns the last backslash-separated segment: "C:\forms\a.xsn" gives "a.xsn". A string
        /// without backslashes, such as a forward-slash URL, comes back whole. A null path throws
        /// inside the try and is returned as null.
        /// </summary>
        public static string FileNameVar(string path)
        {
            try
            {
                string[] final = path.Split('\\');

                return final[final.Length - 1];
            }
            catch
            {
                return path;
            }
        }

        /// <summary>
        /// Lowercases the path and removes the file name, leaving the folder with its trailing
        /// backslash: "C:\Forms\A.xsn" gives "c:\forms\". The result is always lowercase.
        /// </summary>
        public static string FilePath(string path)
        {
            try
            {
                path = path.ToLower();
                string fileName = FileNameVar(path);
                return path.Replace(fileName, "");
            }
            catch
            {
                return path;
            }
        }

        /// <summary>
        /// Drag test for the canvas: only leaf TreeView nodes pass. A null Tag always passes, and
        /// so does any Tag other than "WFI". A "WFI" tree passes only for the listed actions: copy,
        /// move and delete document are compared exactly, and the others by Contains.
        /// </summary>
        public static bool PerformDragTestForProcess(DragEventArgs e)
        {
            Object t = e.Data.GetData(MelneLinResource.k2PersObjectFormat);

            if (t is TreeView)
            {
                TreeView _treeView = t as TreeView;

                // A selected node that has children is refused.
                if (_treeView.SelectedNode.Nodes.Count == 0)
                {
                    if (_treeView.Tag == null)
                        return true;

                    if (_treeView.Tag.Equals("WFI"))
                    {
                        if (_treeView.SelectedNode.Text.ToLower().Equals(MelneLinResource.k2copydocument) ||
                            _treeView.SelectedNode.Text.ToLower().Equals(MelneLinResource.k2movedocument) ||
                            _treeView.SelectedNode.Text.ToLower().Equals(MelneLinResource.k2deletedocument) ||
                            _treeView.SelectedNode.Text.ToLower().Contains(MelneLinResource.k2checkin1) ||
                            _treeView.SelectedNode.Text.ToLower().Contains(MelneLinResource.k2checkout) ||
                            _treeView.SelectedNode.Text.ToLower().Contains(MelneLinResource.k2task) ||
                            _treeView.SelectedNode.Text.ToLower().Contains(MelneLinResource.k2copyitem) ||
                            _treeView.SelectedNode.Text.ToLower().Contains(MelneLinResource.k2deleteitem))
                            return true;
                    }
                    else
                    {
                        return true;
                    }

                    return false;
                }
                else return false;
            }
            else return false;

        }

        /// <summary>
        /// Drag test for an activity: only leaf TreeView nodes pass, and a null Tag passes.
        /// </summary>
        public static bool PerformDragTestForActivity(DragEventArgs e)
        {
            Object t = e.Data.GetData(MelneLinResource.k2PersObjectFormat);

            if (t is TreeView)
            {
                TreeView _treeView = t as TreeView;

                if (_treeView.SelectedNode.Nodes.Count == 0)
                {
                    if (_treeView.Tag == null)
                        return true;

                    // Here the Tag must equal "WFI" exactly. Such a node passes only when its text
                    // contains the start-workflow text, and any other Tag passes unconditionally.
                    if (_treeView.Tag.Equals("WFI"))
                    {
                        if (_treeView.SelectedNode.Text.Contains(MelneLinResource.k2Startworkflow))
                            return true;
                    }
                    else
                    {
                        return true;
                    }

                    return false;
                }
                else return false;
            }
            else return false;

        }
    }
}
