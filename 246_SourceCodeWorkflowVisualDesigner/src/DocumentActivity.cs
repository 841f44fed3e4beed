/*
 * Builds one process activity's entry in a document-style designer tree and keeps it in step with
 * the workflow model. The header is a heading panel with the activity's name, description, icon
 * and number prefix. Outside basic view, seven child areas follow: events, start lines, finish
 * lines, data fields, XML fields, the wizard, and execution layers that inherit from the activity.
 * Model events from the activity, the process and the component change service add, remove or
 * refresh child nodes. Edits in heading panels are written back to the activity or its layout
 * data. GetAllParagraphs walks the checked parts in tree order, and Dispose detaches the handlers
 * and disposes the child areas.
 */
using System;
using System.Collections.Generic;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;
using System.Windows.Documents;
using System.Windows.Controls;
using SourceCode.Framework.Design;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Media.Effects;
using SourceCode.Workflow.WizardFramework.Controls;
using System.Windows.Input;
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Markup;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.VisualDesigners
{
    /// <summary>
    /// Instances subscribe to events on the process and the change service, and those publishers
    /// hold references to the handlers. Dispose is what removes those subscriptions.
    /// </summary>
    public class DocumentActivity : DocumentDesignerTreeViewItem, IDisposable
    {
        #region Variables...
        /// <summary>
        /// The activity shown by this node. Its Guid, in "B" form, is the key used to match events,
        /// executable items and stored heading objects.
        /// </summary>
        private Activity _activity;
        private DocumentDesigner _parentDesigner;
        private DocumentEventsArea _eventsArea;
        private DocumentStartLinesArea _startLinesArea;
        private DocumentFinishLinesArea _finishLinesArea;
        private DocumentDataFieldsArea _dataFieldsArea;
        private DocumentXMLFieldsArea _xmlFieldsArea;
        private DocumentDesignerTreeViewItem _wizardArea;
        private DocumentDesignerTreeViewItem _inheritanceArea;
        /// <summary>
        /// One-based position of the activity in its process's Activities list, used in the
        /// numbering prefixes of the heading and of the areas.
        /// </summary>
        private int _numberIndex;
        /// <summary>
        /// When true, only the heading panel is built. Every area field stays null, so handlers
        /// that touch areas test this flag or the field first.
        /// </summary>
        private bool _isBasicView;
        /// <summary>
        /// Fixed sub-numbers for the seven areas. Only the wizard and inheritance values are used
        /// in this class, as the third part of a heading prefix.
        /// </summary>
        internal readonly int EventsNumberindex = 1;
        internal readonly int StartLinesNumberindex = 2;
        internal readonly int FinishLinesNumberindex = 3;
        internal readonly int DataFieldsNumberindex = 4;
        internal readonly int XMLFieldsNumberindex = 5;
        internal readonly int WizardNumberindex = 6;
        internal readonly int InheritanceNumberindex = 7;
        /// <summary>
        /// Set by Dispose and by the finalizer. Dispose returns early once it is set, so a second
        /// call does nothing.
        /// </summary>
        private bool _isDisposed;
        #endregion

        public DocumentActivity(DocumentDesigner parentDesigner, Activity activity, bool isBasicView)
        {
            _isBasicView = isBasicView;
            _activity = activity;
            _parentDesigner = parentDesigner;

            // Layout data is read once here to seed the wizard and inheritance headings. Later
            // edits look it up again through ActivityLayoutData instead of keeping this reference.
            DocumentViewActivityLayoutData layoutData = _parentDesigner.View.ActivityLayoutData(_activity);

            // IndexOf is zero-based, so the activity at position 2 gets number 3. With a parent
            // ActivitiesNumberIndex of 4, the full view heading prefix becomes "4.3. ".
            _numberIndex = _activity.Process.Activities.IndexOf(activity) + 1;
            DocumentDesignerHeadingStackPanel panel;
            // Basic view uses an empty number prefix and a 12-point heading. The full view uses
            // the numbered prefix and 14 points.
            if (isBasicView)
            {
                panel = new DocumentDesignerHeadingStackPanel(parentDesigner.View, activity.DisplayName, activity.Description, "", 40, GetIcon(), 12, false, true);

            }
            else
            {
                panel = new DocumentDesignerHeadingStackPanel(parentDesigner.View, activity.DisplayName, activity.Description, _parentDesigner.ActivitiesNumberIndex + "." + _numberIndex + ". ", 40, GetIcon(), 14, false, true);
            }

            // The panel becomes the tree item's header before any handler is attached. Later code
            // casts Header back to DocumentDesignerHeadingStackPanel.
            Header = panel;
            panel.HeadingChanged += new EventHandler(_name_TextChanged);
            panel.DescriptionChanged += new EventHandler(_description_TextChanged);
            panel.TextboxAdded += DocumentDesigner_ActivityObjectAdded;
            panel.ImageAdded += DocumentDesigner_ActivityObjectAdded;

            // Restores extra text boxes and images for this heading. They are keyed "ROOT," plus
            // the activity Guid in braces, the same key DocumentDesigner_ActivityObjectAdded uses
            // when new ones are added.
            parentDesigner.PopulateAdditionalObjects("ROOT," + activity.Guid.ToString("B"), panel);

            // The areas are added to Items in the same order GetAllParagraphs emits them, so the
            // tree and the generated document match.
            if (!isBasicView)
            {
                _eventsArea = new DocumentEventsArea(_parentDesigner, this, _numberIndex);

                Items.Add(_eventsArea);

                _startLinesArea = new DocumentStartLinesArea(_parentDesigner, this, _numberIndex);

                Items.Add(_startLinesArea);

                _finishLinesArea = new DocumentFinishLinesArea(_parentDesigner, this, _numberIndex);

                Items.Add(_finishLinesArea);

                _dataFieldsArea = new DocumentDataFieldsArea(_parentDesigner, this, _numberIndex);

                Items.Add(_dataFieldsArea);

                _xmlFieldsArea = new DocumentXMLFieldsArea(_parentDesigner, this, _numberIndex);

                Items.Add(_xmlFieldsArea);

                // The wizard and inheritance areas are plain tree items with headers built by
                // CreateHeader. For activity 3 under section 4, the wizard prefix is "4.3.6. " and
                // the inheritance prefix is "4.3.7. ".
                _wizardArea = new DocumentDesignerTreeViewItem();
                _wizardArea.Header = DocumentDesigner.CreateHeader(_parentDesigner.View,
                    layoutData.WizardAreaHeading, layoutData.WizardAreaDescription,
                    _parentDesigner.ActivitiesNumberIndex + "." + _numberIndex + "." + WizardNumberindex + ". ", 50, 14, true);

                ((_wizardArea.Header as DocumentDesignerHeadingStackPanel)).HeadingChanged += new EventHandler(_wizardAreaHeadingChanged);

                (_wizardArea.Header as DocumentDesignerHeadingStackPanel).DescriptionChanged += new EventHandler(_wizardAreaDescriptionChanged);

                (_wizardArea.Header as DocumentDesignerHeadingStackPanel).TextboxAdded += DocumentDesigner_WizardObjectAdded;
                (_wizardArea.Header as DocumentDesignerHeadingStackPanel).ImageAdded += DocumentDesigner_WizardObjectAdded;

                // The double-click handler starts heading editing only when the pointer is over
                // the header, so double-clicks on child nodes pass through.
                _wizardArea.MyMouseDoubleClicked += new EventHandler<MouseButtonEventArgs>(_wizardArea_MyMouseDoubleClicked);

                Items.Add(_wizardArea);

                // A DocumentWizard child exists only while the activity has a wizard definition.
                // _activity_PropertyChanged replaces it when WizardDefinition changes.
                if (activity.WizardDefinition != null)
                {
                    // The wizard heading's stored objects are keyed by the wizard definition's
                    // Guid with a "WIZARD_" prefix, not by the activity Guid.
                    _parentDesigner.PopulateAdditionalObjects("ROOT,WIZARD_" + activity.WizardDefinition.Guid.ToString("B"), _wizardArea.Header as DocumentDesignerHeadingStackPanel);

                    _wizardArea.Items.Add(new DocumentWizard(parentDesigner, _activity.WizardDefinition));
                }

                // The inheritance area holds one DocumentExecutable per execution layer that has
                // executable items parented to this activity. RefreshExecutableItems maintains
                // that set.
                _inheritanceArea = new DocumentDesignerTreeViewItem();
                _inheritanceArea.Header = DocumentDesigner.CreateHeader(_parentDesigner.View,
                    layoutData.InheritanceAreaHeading, layoutData.InheritanceAreaDescription,
                    _parentDesigner.ActivitiesNumberIndex + "." + _numberIndex + "." + InheritanceNumberindex + ". ", 50, 14, true);

                (_inheritanceArea.Header as DocumentDesignerHeadingStackPanel).HeadingChanged += new EventHandler(_inheritanceAreaHeadingChanged);

                (_inheritanceArea.Header as DocumentDesignerHeadingStackPanel).DescriptionChanged += new EventHandler(_inheritanceAreaDescriptionChanged);

                _inheritanceArea.MyMouseDoubleClicked += new EventHandler<MouseButtonEventArgs>(_inheritanceArea_MyMouseDoubleClicked);

                Items.Add(_inheritanceArea);

                (_inheritanceArea.Header as DocumentDesignerHeadingStackPanel).TextboxAdded += DocumentDesigner_InheritObjectAdded;
                (_inheritanceArea.Header as DocumentDesignerHeadingStackPanel).ImageAdded += DocumentDesigner_InheritObjectAdded;

                // Inheritance heading objects are keyed "ROOT,INHERIT_" plus the activity Guid.
                // DocumentDesigner_InheritObjectAdded uses the same key.
                _parentDesigner.PopulateAdditionalObjects("ROOT,INHERIT_" + activity.Guid.ToString("B"), _inheritanceArea.Header as DocumentDesignerHeadingStackPanel);

                // Fills the inheritance area for the first time. It must come after
                // _inheritanceArea exists, because RefreshExecutableItems reads its Items. Passing
                // null excludes no executable item.
                RefreshExecutableItems((ExecutableItem)null);
            }

            if (!isBasicView)
            {
                // The change service comes from the root editor's process. Without it, building a
                // full view node throws, so full view requires that service.
                IComponentChangeService icgs = (IComponentChangeService)_parentDesigner.KPRContainer.RootEditor.Process.GetService(typeof(IComponentChangeService));

                if (icgs == null)
                    throw new InvalidOperationException(String.Format(VisualDesigners.Resources.MissingServiceException, typeof(IComponentChangeService).FullName));

                // These handlers add or remove DocumentEvent nodes when Event components are added
                // or removed anywhere in the process. They filter for this activity's events.
                icgs.ComponentAdded += new ComponentEventHandler(icgs_ComponentAdded);
                icgs.ComponentRemoving += new ComponentEventHandler(icgs_ComponentRemoving);
            }

            // Property changes are handled in both views, so renames and description edits made
            // elsewhere always reach this heading.
            _activity.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(_activity_PropertyChanged);

            if (!isBasicView)
            {
                // Item add and remove handlers touch the data field and XML field areas, which
                // exist only in full view. So they are attached only there.
                _activity.ItemAdded += new EventHandler<ItemChangeEventArgs>(_activity_ItemAdded);
                _activity.ItemRemoving += new EventHandler<ItemChangeEventArgs>(_activity_ItemRemoving);
            }

            // These process-wide subscriptions are made in both views. Their handlers check
            // _isBasicView themselves, because _eventsArea is null in basic view.
            _parentDesigner.KPRContainer.RootEditor.Process.AnyItemAdded += new EventHandler<ItemChangeEventArgs>(Process_AnyItemAdded);
            _parentDesigner.KPRContainer.RootEditor.Process.AnyItemRemoving += new EventHandler<ItemChangeEventArgs>(Process_AnyItemRemoving);

            MyMouseDoubleClicked += new EventHandler<MouseButtonEventArgs>(DocumentActivity_MyMouseDoubleClicked);
        }

        /// <summary>
        /// Reports a text box or image added to the activity heading under the same key used to
        /// restore them at construction.
        /// </summary>
        void DocumentDesigner_ActivityObjectAdded(object sender, ObjectAddedEventArgs e)
        {
            _parentDesigner.ProcessObjectAdded("ROOT," + _activity.Guid.ToString("B"), e);
        }

        void DocumentDesigner_WizardObjectAdded(object sender, ObjectAddedEventArgs e)
        {
            // WizardDefinition is read again at the time of the event. Without a definition there
            // is no wizard key, so nothing is recorded.
            if (_activity.WizardDefinition != null)
                _parentDesigner.ProcessObjectAdded("ROOT,WIZARD_" + _activity.WizardDefinition.Guid.ToString("B"), e);
        }

        /// <summary>
        /// Uses the same "ROOT,INHERIT_" key as the restore call in the constructor, so added
        /// objects reload into the inheritance heading.
        /// </summary>
        void DocumentDesigner_InheritObjectAdded(object sender, ObjectAddedEventArgs e)
        {
            _parentDesigner.ProcessObjectAdded("ROOT,INHERIT_" + _activity.Guid.ToString("B"), e);
        }



        /// <summary>
        /// Runs before an item leaves the process. Any executable item whose parent is an Event
        /// makes the matching DocumentEvent refresh, with the item passed so it can be left out
        /// while it is still present.
        /// </summary>
        void Process_AnyItemRemoving(object sender, ItemChangeEventArgs e)
        {
            if (!_isBasicView)
            {
                if (e.Item is ExecutableItem)
                {
                    ExecutableItem item = e.Item as ExecutableItem;
                    if (item.Parent is Event)
                    {
                        foreach (object o in _eventsArea.Items)
                        {
                            if (o is DocumentEvent)
                            {
                                DocumentEvent de = o as DocumentEvent;
                                // Guids are compared through their "B" string form. Two Guids
                                // match exactly when these strings are equal.
                                if (de.Event.Guid.ToString("B") == item.Parent.Guid.ToString("B"))
                                {
                                    de.RefreshExecutableItems(item);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// After an executable item under an Event is added, the matching DocumentEvent is rebuilt
        /// through its parameterless refresh, since the new item is already in the model.
        /// </summary>
        void Process_AnyItemAdded(object sender, ItemChangeEventArgs e)
        {
            if (!_isBasicView)
            {
                if (e.Item is ExecutableItem)
                {
                    ExecutableItem item = e.Item as ExecutableItem;
                    if (item.Parent is Event)
                    {
                        foreach (object o in _eventsArea.Items)
                        {
                            if (o is DocumentEvent)
                            {
                                DocumentEvent de = o as DocumentEvent;
                                if (de.Event.Guid.ToString("B") == item.Parent.Guid.ToString("B"))
                                {
                                    de.RefreshExecutableItems();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The sender is the TextLabel that was edited. Its text is stored in the activity's layout
        /// data rather than on the activity.
        /// </summary>
        private void _wizardAreaDescriptionChanged(object sender, EventArgs e)
        {
            _parentDesigner.View.ActivityLayoutData(_activity).WizardAreaDescription = (sender as TextLabel).Text;
        }

        private void _wizardAreaHeadingChanged(object sender, EventArgs e)
        {
            _parentDesigner.View.ActivityLayoutData(_activity).WizardAreaHeading = (sender as TextLabel).Text;
        }

        /// <summary>
        /// Marking the event handled stops the double-click from also reaching the activity node's
        /// own double-click handler.
        /// </summary>
        void _wizardArea_MyMouseDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            if ((_wizardArea.Header as DocumentDesignerHeadingStackPanel).IsMouseOver)
            {
                (_wizardArea.Header as DocumentDesignerHeadingStackPanel).StartEditing();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Stores the edited inheritance area description in the activity's layout data, like the
        /// wizard handlers do.
        /// </summary>
        private void _inheritanceAreaDescriptionChanged(object sender, EventArgs e)
        {
            _parentDesigner.View.ActivityLayoutData(_activity).InheritanceAreaDescription = (sender as TextLabel).Text;
        }

        private void _inheritanceAreaHeadingChanged(object sender, EventArgs e)
        {
            _parentDesigner.View.ActivityLayoutData(_activity).InheritanceAreaHeading = (sender as TextLabel).Text;
        }

        /// <summary>
        /// Starts editing the inheritance heading only when the pointer is over it, then marks the
        /// event handled.
        /// </summary>
        void _inheritanceArea_MyMouseDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            if ((_inheritanceArea.Header as DocumentDesignerHeadingStackPanel).IsMouseOver)
            {
                (_inheritanceArea.Header as DocumentDesignerHeadingStackPanel).StartEditing();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Builds a 16 by 16 icon from the activity's image, whichever of the four handled image
        /// forms it is stored in. Each case puts one element in a Grid, and the size is applied
        /// after the switch.
        /// </summary>
        private Grid GetIcon()
        {
            Grid icon = null;
            switch (_activity.Image.Type)
            {
                case K2ImageType.None:
                    // GetBlankIcon returns a 64 by 64 grid. Lines after the switch shrink it to 16
                    // by 16 like the others.
                    icon = GetBlankIcon();
                    break;
                case K2ImageType.Icon:
                    icon = new Grid();
                    Image i = new Image();
                    i.Source = CommonMethods.CreateBitmapSourceFromBitmap(_activity.Image.Icon);
                    icon.Children.Add(i);
                    break;
                case K2ImageType.Xaml:
                case K2ImageType.XamlBytes:
                    icon = new Grid();
                    FrameworkElement fe = KPREditorsContainer.GetXAMLObject(_activity.Image.XamlBytes);
                    // Scales the XAML element to 16 units whichever way it was drawn. A 32 by 48
                    // element gets scale factors of 0.5 and about 0.33.
                    fe.LayoutTransform = new ScaleTransform(16 / fe.Width, 16 / fe.Height);
                    icon.Children.Add(fe);

                    break;
                case K2ImageType.Png:
                    // OnLoad makes WPF decode the whole image when the frame is created. Only the
                    // first frame is used.
                    PngBitmapDecoder png = new System.Windows.Media.Imaging.PngBitmapDecoder(_activity.Image.PngStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);

                    BitmapSource img = png.Frames[0];
                    icon = new Grid();
                    Image imgTemp = new Image();
                    imgTemp.Source = img;
                    icon.Children.Add(imgTemp);
                    break;
            }

            // A transparent brush, unlike no background, makes the whole 16 by 16 area respond to
            // the mouse in WPF.
            icon.Background = Brushes.Transparent;
            icon.Width = 16;
            icon.Height = 16;

            return icon;
        }

        /// <summary>
        /// Removes the tree node of a data field or XML field that is being removed from the
        /// activity. It matches them by Guid.
        /// </summary>
        private void _activity_ItemRemoving(object sender, ItemChangeEventArgs e)
        {
            if (e.Item is DataField)
            {
                foreach (object o in _dataFieldsArea.Items)
                {
                    if (o is DocumentDataField)
                    {
                        DocumentDataField tvi = o as DocumentDataField;

                        if (tvi.DataField.Guid.ToString("B") == (e.Item as DataField).Guid.ToString("B"))
                        {
                            _dataFieldsArea.Items.Remove(o);
                            // The loop stops right after Remove, because changing Items during a
                            // foreach would break the enumeration. Only the first matching node is
                            // removed.
                            break;
                        }
                    }
                }
            }
            else if (e.Item is XmlField)
            {
                foreach (object o in _xmlFieldsArea.Items)
                {
                    if (o is DocumentXMLField)
                    {
                        DocumentXMLField tvi = o as DocumentXMLField;

                        if (tvi.XMLField.Guid.ToString("B") == (e.Item as XmlField).Guid.ToString("B"))
                        {
                            _xmlFieldsArea.Items.Remove(o);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// New data fields and XML fields are handed to their areas, which build and insert the
        /// nodes.
        /// </summary>
        private void _activity_ItemAdded(object sender, ItemChangeEventArgs e)
        {
            if (e.Item is DataField)
            {
                _dataFieldsArea.AddDataField(e.Item as DataField);
            }
            else if (e.Item is XmlField)
            {
                _xmlFieldsArea.AddXMLField(e.Item as XmlField);
            }
        }

        internal Activity Activity
        {
            get { return _activity; }
        }

        /// <summary>
        /// The description is written straight to the activity. The activity's PropertyChanged then
        /// feeds it back to the heading through _activity_PropertyChanged.
        /// </summary>
        private void _description_TextChanged(object sender, EventArgs e)
        {
            _activity.Description = (sender as TextLabel).Text;
        }

        /// <summary>
        /// The DisplayName setter can throw when the activity rejects the new name. In that case
        /// the error is shown and the label is put back to its previous text, so the heading never
        /// shows a name the model refused.
        /// </summary>
        private void _name_TextChanged(object sender, EventArgs e)
        {
            try
            {
                _activity.DisplayName = (sender as TextLabel).Text;
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex, false);
                (sender as TextLabel).Text = (sender as TextLabel).PreviousTextValue;
            }
        }

        /// <summary>
        /// Double-clicking the activity heading puts it into edit mode, but only when the pointer
        /// is over the heading itself.
        /// </summary>
        private void DocumentActivity_MyMouseDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            if ((Header as DocumentDesignerHeadingStackPanel).IsMouseOver)
            {
                (Header as DocumentDesignerHeadingStackPanel).StartEditing();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Turns model changes into UI updates. After the heading or description text is replaced,
        /// heights and widths are recomputed so the panel fits the new text.
        /// </summary>
        void _activity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "DisplayName":
                    (this.Header as DocumentDesignerHeadingStackPanel).Heading = (string)e.NewValue;
                    (this.Header as DocumentDesignerHeadingStackPanel).UpdateHeights();
                    (this.Header as DocumentDesignerHeadingStackPanel).UpdateWidths();
                    break;
                case "Description":
                    (this.Header as DocumentDesignerHeadingStackPanel).Description = (string)e.NewValue;
                    (this.Header as DocumentDesignerHeadingStackPanel).UpdateHeights();
                    (this.Header as DocumentDesignerHeadingStackPanel).UpdateWidths();
                    break;
                // The wizard area is null in basic view, hence the checks. A new definition
                // replaces the old child. A null value leaves the area empty.
                case "WizardDefinition":
                    if (_wizardArea != null)
                        _wizardArea.Items.Clear();
                    if (e.NewValue != null && _wizardArea != null)
                    {
                        _wizardArea.Items.Add(new DocumentWizard(_parentDesigner, e.NewValue as WizardDefinition));
                    }
                    break;
                default:
                    break;
            }
        }

        internal int NumberIndex
        {
            get { return _numberIndex; }
        }

        /// <summary>
        /// The change service reports Event components for the whole process, so each activity node
        /// keeps only events whose Activity has the same Guid as its own.
        /// </summary>
        void icgs_ComponentAdded(object sender, ComponentEventArgs e)
        {
            if (e.Component is Event && (e.Component as Event).Activity != null && _activity != null)
            {
                if ((e.Component as Event).Activity.Guid.ToString("B") == _activity.Guid.ToString("B"))
                {
                    DocumentEvent de = new DocumentEvent(_parentDesigner, this, e.Component as Event);
                    _eventsArea.Items.Add(de);
                }
            }
        }

        /// <summary>
        /// Removes the DocumentEvent whose event is being removed. It breaks after the first match,
        /// for the same enumeration reason as in _activity_ItemRemoving.
        /// </summary>
        void icgs_ComponentRemoving(object sender, ComponentEventArgs e)
        {
            if (e.Component is Event && (e.Component as Event).Activity != null && _activity != null)
            {
                if ((e.Component as Event).Activity.Guid.ToString("B") == _activity.Guid.ToString("B"))
                {
                    foreach (object o in _eventsArea.Items)
                    {
                        if (o is DocumentEvent)
                        {
                            DocumentEvent tvi = o as DocumentEvent;

                            if (tvi.Event.Guid.ToString("B") == (e.Component as Event).Guid.ToString("B"))
                            {
                                _eventsArea.Items.Remove(o);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the base item's paragraphs, then everything under the activity if its heading is
        /// checked. For indentIndex 0, each checked area is emitted at indent 1. Wizard and
        /// inheritance children go to indent 2, under their header paragraphs at indent 1.
        /// </summary>
        internal override List<Paragraph> GetAllParagraphs(int indentIndex)
        {
            List<Paragraph> returnList = base.GetAllParagraphs(indentIndex);

            // An unchecked activity heading hides all of its areas from the output, even areas
            // that are themselves checked.
            if ((this.Header as DocumentDesignerHeadingStackPanel).Checked)
            {
                returnList.Add(DocumentDesigner.GetLineBreakParagraph());

                if (!_isBasicView)
                {
                    if ((_eventsArea.Header as DocumentDesignerHeadingStackPanel).Checked)
                    {
                        foreach (Paragraph p in _eventsArea.GetAllParagraphs(indentIndex + 1))
                        {
                            returnList.Add(p);
                        }
                    }

                    if ((_startLinesArea.Header as DocumentDesignerHeadingStackPanel).Checked)
                    {
                        foreach (Paragraph p in _startLinesArea.GetAllParagraphs(indentIndex + 1))
                        {
                            returnList.Add(p);
                        }
                    }

                    if ((_finishLinesArea.Header as DocumentDesignerHeadingStackPanel).Checked)
                    {
                        foreach (Paragraph p in _finishLinesArea.GetAllParagraphs(indentIndex + 1))
                        {
                            returnList.Add(p);
                        }
                    }

                    if ((_dataFieldsArea.Header as DocumentDesignerHeadingStackPanel).Checked)
                    {
                        foreach (Paragraph p in _dataFieldsArea.GetAllParagraphs(indentIndex + 1))
                        {
                            returnList.Add(p);
                        }
                    }

                    if ((_xmlFieldsArea.Header as DocumentDesignerHeadingStackPanel).Checked)
                    {
                        foreach (Paragraph p in _xmlFieldsArea.GetAllParagraphs(indentIndex + 1))
                        {
                            returnList.Add(p);
                        }
                    }

                    if ((_wizardArea.Header as DocumentDesignerHeadingStackPanel).Checked)
                    {
                        // The wizard and inheritance areas are plain tree items, so their heading
                        // text comes from the header panel and their children are walked here.
                        foreach (Paragraph p in (_wizardArea.Header as DocumentDesignerHeadingStackPanel).GetAllParagraphs(indentIndex + 1))
                        {
                            returnList.Add(p);
                        }

                        foreach (object o in _wizardArea.Items)
                        {
                            if (o is DocumentWizard)
                            {
                                foreach (Paragraph p in (o as DocumentWizard).GetAllParagraphs(indentIndex + 2))
                                {
                                    returnList.Add(p);
                                }
                            }
                        }
                    }

                    if ((_inheritanceArea.Header as DocumentDesignerHeadingStackPanel).Checked)
                    {
                        foreach (Paragraph p in (_inheritanceArea.Header as DocumentDesignerHeadingStackPanel).GetAllParagraphs(indentIndex + 1))
                        {
                            returnList.Add(p);
                        }

                        foreach (object o in _inheritanceArea.Items)
                        {
                            if (o is DocumentExecutable)
                            {
                                foreach (Paragraph p in (o as DocumentExecutable).GetAllParagraphs(indentIndex + 2))
                                {
                                    returnList.Add(p);
                                }
                            }
                        }
                    }
                }
            }
            return returnList;
        }

        /// <summary>
        /// The finalizer passes false, and Dispose(bool) does work only for true. So no handlers or
        /// managed objects are touched on the finalizer thread.
        /// </summary>
        ~DocumentActivity()
        {
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// Dispose detaches event handlers and disposes child areas. GC.SuppressFinalize skips the
        /// finalizer once that is done.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Order matters. Handlers are removed from the heading panels, the change service, the
        /// activity and the process before the areas are disposed and the fields are nulled, since
        /// those handlers read the fields.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Header != null)
                {
                    DocumentDesignerHeadingStackPanel tsp = Header as DocumentDesignerHeadingStackPanel;
                    tsp.HeadingChanged -= new EventHandler(_name_TextChanged);
                    tsp.DescriptionChanged -= new EventHandler(_description_TextChanged);
                    tsp.TextboxAdded -= DocumentDesigner_ActivityObjectAdded;
                    tsp.ImageAdded -= DocumentDesigner_ActivityObjectAdded;
                    tsp.Dispose();
                }

                if (_activity != null)
                {
                    // The change service is looked up through the root process used at subscription
                    // time, so the handlers are removed even if the activity is no longer sited.
                    if (_parentDesigner != null)
                    {
                        IComponentChangeService icgs = (IComponentChangeService)_parentDesigner.KPRContainer.RootEditor.Process.GetService(typeof(IComponentChangeService));

                        if (icgs != null)
                        {
                            icgs.ComponentAdded -= new ComponentEventHandler(icgs_ComponentAdded);
                            icgs.ComponentRemoving -= new ComponentEventHandler(icgs_ComponentRemoving);
                        }
                    }
                    _activity.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(_activity_PropertyChanged);
                    _activity.ItemAdded -= new EventHandler<ItemChangeEventArgs>(_activity_ItemAdded);
                    _activity.ItemRemoving -= new EventHandler<ItemChangeEventArgs>(_activity_ItemRemoving);

                    // Process events are detached through the activity's own Process reference,
                    // and only when it is not null.
                    if (_activity.Process != null)
                    {
                        _activity.Process.AnyItemAdded -= new EventHandler<ItemChangeEventArgs>(Process_AnyItemAdded);
                        _activity.Process.AnyItemRemoving -= new EventHandler<ItemChangeEventArgs>(Process_AnyItemRemoving);
                    }
                }

                if (_wizardArea != null)
                {
                    _wizardArea.MyMouseDoubleClicked -= new EventHandler<MouseButtonEventArgs>(_wizardArea_MyMouseDoubleClicked);
                    DocumentDesignerHeadingStackPanel tsp = _wizardArea.Header as DocumentDesignerHeadingStackPanel;
                    tsp.HeadingChanged -= new EventHandler(_wizardAreaHeadingChanged);
                    tsp.DescriptionChanged -= new EventHandler(_wizardAreaDescriptionChanged);
                    tsp.TextboxAdded -= DocumentDesigner_WizardObjectAdded;
                    tsp.ImageAdded -= DocumentDesigner_WizardObjectAdded;

                    // Wizard children are disposed before Items is cleared, so their own
                    // subscriptions are released while they can still be reached.
                    foreach (object o in _wizardArea.Items)
                    {
                        if (o is IDisposable)
                        {
                            (o as IDisposable).Dispose();
                        }
                    }

                    _wizardArea.Items.Clear();
                }

                if (_inheritanceArea != null)
                {
                    _inheritanceArea.MyMouseDoubleClicked -= new EventHandler<MouseButtonEventArgs>(_inheritanceArea_MyMouseDoubleClicked);
                    DocumentDesignerHeadingStackPanel tsp = _inheritanceArea.Header as DocumentDesignerHeadingStackPanel;
                    tsp.HeadingChanged -= new EventHandler(_inheritanceAreaHeadingChanged); ;
                    tsp.DescriptionChanged -= new EventHandler(_inheritanceAreaDescriptionChanged);
                    tsp.TextboxAdded -= DocumentDesigner_InheritObjectAdded;
                    tsp.ImageAdded -= DocumentDesigner_InheritObjectAdded;

                    foreach (object o in _inheritanceArea.Items)
                    {
                        if (o is IDisposable)
                        {
                            (o as IDisposable).Dispose();
                        }
                    }

                    _inheritanceArea.Items.Clear();

                    // These disposals and the nulling below sit inside the inheritance area check.
                    // In basic view every area field is null, so nothing here applies.
                    if (_dataFieldsArea != null)
                    {
                        _dataFieldsArea.Dispose();
                    }
                    if (_eventsArea != null)
                    {
                        _eventsArea.Dispose();
                    }
                    if (_finishLinesArea != null)
                    {
                        _finishLinesArea.Dispose();
                    }
                    if (_startLinesArea != null)
                    {
                        _startLinesArea.Dispose();
                    }
                    if (_xmlFieldsArea != null)
                    {
                        _xmlFieldsArea.Dispose();
                    }

                    // Nulling the fields drops this node's references to the designer and the
                    // model once every subscription has been removed.
                    _startLinesArea = null;
                    _dataFieldsArea = null;
                    _eventsArea = null;
                    _finishLinesArea = null;
                    _inheritanceArea = null;
                    _parentDesigner = null;
                    _wizardArea = null;
                    _xmlFieldsArea = null;
                    _activity = null;

                    MyMouseDoubleClicked -= new EventHandler<MouseButtonEventArgs>(DocumentActivity_MyMouseDoubleClicked);
                }
            }
        }
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        #region Private Methods...

        /// <summary>
        /// A transparent 64 by 64 placeholder. GetIcon resizes it to 16 by 16.
        /// </summary>
        internal Grid GetBlankIcon()
        {
            return new Grid() { Background = new SolidColorBrush(Colors.Transparent), Width = 64, Height = 64 };
        }

        internal DocumentStartLinesArea DocumentStartLinesArea
        {
            get { return _startLinesArea; }
        }

        internal DocumentFinishLinesArea DocumentFinishLinesArea
        {
            get { return _finishLinesArea; }
        }

        /// <summary>
        /// Rebuilds the inheritance area from the process's execution layers. Items at index 1 and
        /// above whose layer is not the process default layer are removed. Then one
        /// DocumentExecutable is added for each layer that holds an executable item parented to
        /// this activity, unless a node for that layer is already present. For example, two items
        /// in layer A and one in layer B give two nodes.
        /// </summary>
        internal void RefreshExecutableItems(ExecutableItem removingExecutableItem)
        {
            //First remove all stuff
            int index = 1;
            // The index advances only when an item is kept, because Remove shifts the following
            // items down into the current slot. Index 0 is never examined, so the first item
            // always stays.
            while (_inheritanceArea.Items.Count > index)
            {
                // Every item from index 1 on is cast to DocumentExecutable, so the inheritance
                // area is expected to hold only such nodes there.
                if ((_inheritanceArea.Items[index] as DocumentExecutable).ExecutionLayer.Guid.ToString("B") != _parentDesigner.View.Process.DefaultExecutionLayer.Guid.ToString("B"))
                {
                    _inheritanceArea.Items.Remove(_inheritanceArea.Items[index]);
                }
                else
                {
                    index++;
                }
            }

            //Then retrieve all stuff related to this activity
            foreach (ExecutionLayer l in _parentDesigner.View.Process.ExecutionLayers)
            {
                foreach (ExecutableItem ei in l.ExecutableItems)
                {
                    if (ei.Parent != null)
                    {
                        if (ei.Parent.Guid.ToString("B") == _activity.Guid.ToString("B"))
                        {
                            // This is true whenever the item is not the one being removed,
                            // compared by reference. With null, every item qualifies. With item X,
                            // X alone is skipped, so its layer is left out unless another item of
                            // this activity lives there.
                            if ((removingExecutableItem != null && removingExecutableItem != ei) || removingExecutableItem == null)
                            {
                                bool add = true;
                                foreach (object o in _inheritanceArea.Items)
                                {
                                    if (o is DocumentExecutable)
                                    {
                                        DocumentExecutable de = o as DocumentExecutable;
                                        // An item with no execution layer is never added. This
                                        // check covers the case where some DocumentExecutable
                                        // exists, and the condition at the Add covers the case
                                        // where none does.
                                        if (ei.ExecutionLayer == null)
                                        {
                                            add = false;
                                            break;
                                        }
                                        else if (de.ExecutionLayer.Guid.ToString("B") == ei.ExecutionLayer.Guid.ToString("B"))
                                        {
                                            add = false;
                                            break;
                                        }
                                    }
                                }

                                if (add && ei.ExecutionLayer != null) _inheritanceArea.Items.Add(new DocumentExecutable(_parentDesigner, ei.ExecutionLayer));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes with nothing excluded.
        /// </summary>
        internal void RefreshExecutableItems()
        {
            RefreshExecutableItems(null);
        }

        /// <summary>
        /// Adds a DocumentEvent for every event the activity already has. The constructor does not
        /// do this, so the caller runs it once after construction. It needs the full view, because
        /// _eventsArea is null in basic view. Each call appends without checking for nodes that
        /// already exist.
        /// </summary>
        internal void LoadItems()
        {
            if (_activity.Events.Count > 0)
            {
                foreach (Event ce in _activity.Events)
                {
                    DocumentEvent de = new DocumentEvent(_parentDesigner, this, ce);
                    _eventsArea.Items.Add(de);
                }
            }
        }

        #endregion
    }
}
