/*
 * Builds one tree-view node for a workflow event inside a document designer: an editable heading
 * for the event plus three child areas for actions, wizard and inheritance, each numbered as a
 * sub-item of the event. Heading edits flow back into the event itself (name, description) or into
 * the view's per-event layout data (area headings and descriptions). Textboxes and images added to
 * a heading are passed to the parent designer under a key built from "ROOT," and a Guid, and the
 * constructor reloads earlier objects under that same key. The node listens to the event's
 * PropertyChanged and ItemAdded so that headings, actions and the wizard item follow changes made
 * elsewhere. GetAllParagraphs turns the checked parts into document paragraphs, and Dispose
 * unhooks handlers and disposes child items.
 */
#region Using Directives

using System;
using SourceCode.Framework.Design;
using System.Windows.Media;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using SourceCode.Workflow.Design;
using System.Windows;
using System.Windows.Input;

#endregion

namespace SourceCode.Workflow.VisualDesigners
{
    /// <summary>
    /// Tree item for one event; its Items hold exactly the three area nodes, in the order actions,
    /// wizard, inheritance, as added by the constructor.
    /// </summary>
    public sealed class DocumentEvent : DocumentDesignerTreeViewItem, IDisposable
    {
        /// <summary>
        /// The authoring event shown by this node; it is also the source of the Guid used in every
        /// object key built here.
        /// </summary>
        private SourceCode.Workflow.Authoring.Event _event;
        private DocumentDesigner _parentDesigner;
        private DocumentActivity _parentActivity;
        private DocumentDesignerTreeViewItem _actionsArea;
        private DocumentDesignerTreeViewItem _wizardArea;
        private DocumentDesignerTreeViewItem _inheritanceArea;
        internal readonly int ActionsNumberIndex = 1;
        internal readonly int WizardNumberindex = 2;
        internal readonly int InheritanceNumberindex = 3;
        /// <summary>
        /// One-based position of the event in its activity's event list, taken once in the
        /// constructor and not recalculated afterwards.
        /// </summary>
        private int _numberIndex;
        private bool _isDisposed = false;

        public DocumentEvent(DocumentDesigner parentDesigner, DocumentActivity parentActivity, SourceCode.Workflow.Authoring.Event @event)
        {
            _event = @event;
            _parentActivity = parentActivity;
            _parentDesigner = parentDesigner;
            // IndexOf is zero-based, so the first event gets 1; an event not found in its
            // activity's list gets 0.
            _numberIndex = _event.Activity.Events.IndexOf(_event) + 1;

            // The number prefix joins the designer's activities index, the activity's number, the
            // activity's events index and this event's position; with 2, 1, 3 and 4 it reads
            // "2.1.3.4. ".
            DocumentDesignerHeadingStackPanel eventHeadingPanel = new DocumentDesignerHeadingStackPanel(parentDesigner.View, _event.Name, _event.Description,
                _parentDesigner.ActivitiesNumberIndex.ToString() + "." + _parentActivity.NumberIndex + "." + _parentActivity.EventsNumberindex + "." + _numberIndex + ". ", 60, this.GetIcon(), 12F, true, true);
            // The header must be assigned here because the area nodes, the double-click handler
            // and Dispose all read the heading panel back through this.Header.
            this.Header = eventHeadingPanel;

            // Assign references
            eventHeadingPanel.HeadingChanged += new EventHandler(_name_TextChanged);
            eventHeadingPanel.DescriptionChanged += new EventHandler(_description_TextChanged);
            eventHeadingPanel.TextboxAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_EventObjectAdded);
            eventHeadingPanel.ImageAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_EventObjectAdded);
            // The key "ROOT,{guid}" uses the braced "B" Guid format and must match the key in
            // DocumentDesigner_EventObjectAdded, so objects reloaded here are the ones saved
            // there.
            parentDesigner.PopulateAdditionalObjects("ROOT," + _event.Guid.ToString("B"), eventHeadingPanel);

            // Layout data for this activity and event supplies the stored area headings and
            // descriptions; the Actions, Wizard and Inheritance handlers write edits back into the
            // same object.
            DocumentViewEventLayoutData eventData = parentDesigner.View.ActivityLayoutData(parentActivity.Activity).EventLayoutData(@event);
            // Actions
            _actionsArea = new DocumentDesignerTreeViewItem();
            // Same prefix as the event heading plus ActionsNumberIndex, so the area reads as a
            // sub-item of the event.
            _actionsArea.Header = DocumentDesigner.CreateHeader(parentDesigner.View, eventData.ActionsAreaHeading, eventData.ActionsAreaDescription,
                _parentDesigner.ActivitiesNumberIndex.ToString() + "." + _parentActivity.NumberIndex + "." + _parentActivity.EventsNumberindex + "." + _numberIndex + "." + this.ActionsNumberIndex + ". ", 70, 12F,true);
            (_actionsArea.Header as DocumentDesignerHeadingStackPanel).HeadingChanged += new EventHandler(ActionsHeadingChanged);
            (_actionsArea.Header as DocumentDesignerHeadingStackPanel).DescriptionChanged += new EventHandler(ActionsDescriptionChanged);
            // Double-clicks on the area node start editing only when the pointer is over the
            // area's own heading; see _actionsArea_MyMouseDoubleClicked.
            _actionsArea.MyMouseDoubleClicked += new EventHandler<MouseButtonEventArgs>(_actionsArea_MyMouseDoubleClicked);
            // Items are added in this order, so the actions area is always the event's first
            // child, the wizard area the second and the inheritance area the third.
            this.Items.Add(_actionsArea);
            (_actionsArea.Header as DocumentDesignerHeadingStackPanel).TextboxAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_ActionsObjectAdded);
            (_actionsArea.Header as DocumentDesignerHeadingStackPanel).ImageAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_ActionsObjectAdded);
            // The actions area keeps its added objects under "ROOT,ACTIONS_" plus the event Guid,
            // matching DocumentDesigner_ActionsObjectAdded.
            parentDesigner.PopulateAdditionalObjects("ROOT,ACTIONS_" + _event.Guid.ToString("B"), _actionsArea.Header as DocumentDesignerHeadingStackPanel);

            // Builds a DocumentAction for each action that exists now, in the event's order;
            // actions added later arrive through _event_ItemAdded.
            foreach (EventAction a in _event.Actions)
            {
                this.AddAction(a);
            }

            // Wizard
            _wizardArea = new DocumentDesignerTreeViewItem();
            // Wizard area heading, numbered with WizardNumberindex after the actions area.
            _wizardArea.Header = DocumentDesigner.CreateHeader(parentDesigner.View, eventData.WizardAreaHeading, eventData.WizardAreaDescription,
                _parentDesigner.ActivitiesNumberIndex.ToString() + "." + _parentActivity.NumberIndex + "." + _parentActivity.EventsNumberindex + "." + _numberIndex + "." + this.WizardNumberindex + ". ", 70, 12F,true);
            (_wizardArea.Header as DocumentDesignerHeadingStackPanel).HeadingChanged += new EventHandler(WizardHeadingChanged);
            (_wizardArea.Header as DocumentDesignerHeadingStackPanel).DescriptionChanged += new EventHandler(WizardDescriptionChanged);
            _wizardArea.MyMouseDoubleClicked += new EventHandler<MouseButtonEventArgs>(_wizardArea_MyMouseDoubleClicked);
            this.Items.Add(_wizardArea);
            (_wizardArea.Header as DocumentDesignerHeadingStackPanel).TextboxAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_WizardObjectAdded);
            (_wizardArea.Header as DocumentDesignerHeadingStackPanel).ImageAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_WizardObjectAdded);
            // Without a wizard definition the area shows only its heading, and no stored objects
            // are loaded because the key needs the wizard's Guid.
            if (_event.WizardDefinition != null)
            {
                // This key uses the wizard definition's Guid rather than the event's, so the added
                // objects stay with that wizard definition.
                parentDesigner.PopulateAdditionalObjects("ROOT,WIZARD_" + _event.WizardDefinition.Guid.ToString("B"), _wizardArea.Header as DocumentDesignerHeadingStackPanel);
                _wizardArea.Items.Add(new DocumentWizard(_parentDesigner, _event.WizardDefinition));
            }

            // Inheritance
            _inheritanceArea = new DocumentDesignerTreeViewItem();
            // Inheritance area heading, numbered with InheritanceNumberindex as the third child.
            _inheritanceArea.Header = DocumentDesigner.CreateHeader(parentDesigner.View, eventData.InheritanceAreaHeading, eventData.InheritanceAreaDescription,
                _parentDesigner.ActivitiesNumberIndex.ToString() + "." + _parentActivity.NumberIndex + "." + _parentActivity.EventsNumberindex + "." + _numberIndex + "." + this.InheritanceNumberindex + ". ", 70, 12F,true);
            (_inheritanceArea.Header as DocumentDesignerHeadingStackPanel).HeadingChanged += new EventHandler(_inheritanceAreaHeadingChanged);
            (_inheritanceArea.Header as DocumentDesignerHeadingStackPanel).DescriptionChanged += new EventHandler(_inheritanceAreaDescriptionChanged);
            _inheritanceArea.MyMouseDoubleClicked += new EventHandler<MouseButtonEventArgs>(_inheritanceArea_MyMouseDoubleClicked);
            this.Items.Add(_inheritanceArea);
            (_inheritanceArea.Header as DocumentDesignerHeadingStackPanel).TextboxAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_InheritObjectAdded);
            (_inheritanceArea.Header as DocumentDesignerHeadingStackPanel).ImageAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_InheritObjectAdded);
            // The inheritance area uses "ROOT,INHERIT_" plus the event Guid, matching
            // DocumentDesigner_InheritObjectAdded.
            parentDesigner.PopulateAdditionalObjects("ROOT,INHERIT_" + _event.Guid.ToString("B"), _inheritanceArea.Header as DocumentDesignerHeadingStackPanel);

            // Called only after _inheritanceArea exists and has been added, because the refresh
            // reads and fills its Items.
            this.RefreshExecutableItems();

            // Check run-time changes
            _event.PropertyChanged += this._event_PropertyChanged;
            // Subscribed after all children are built, so a notification cannot reach an area that
            // does not exist yet.
            _event.ItemAdded += this._event_ItemAdded;

            // Add event handlers
            this.MyMouseDoubleClicked += new EventHandler<MouseButtonEventArgs>(DocumentEvent_MyMouseDoubleClicked);
        }

        /// <summary>
        /// Uses the same wizard-Guid key as the constructor; when the event has no wizard
        /// definition, the added object is not passed to the designer.
        /// </summary>
        private void DocumentDesigner_WizardObjectAdded(object sender, ObjectAddedEventArgs e)
        {
            if (_event.WizardDefinition != null)
            {
                _parentDesigner.ProcessObjectAdded("ROOT,WIZARD_" + _event.WizardDefinition.Guid.ToString("B"), e);
            }
        }

        /// <summary>
        /// Passes an object added under the actions heading to the designer with the same key used
        /// to load it.
        /// </summary>
        private void DocumentDesigner_ActionsObjectAdded(object sender, ObjectAddedEventArgs e)
        {
            this._parentDesigner.ProcessObjectAdded("ROOT,ACTIONS_" + _event.Guid.ToString("B"), e);
        }

        /// <summary>
        /// Passes an object added under the inheritance heading to the designer with the same key
        /// used to load it.
        /// </summary>
        private void DocumentDesigner_InheritObjectAdded(object sender, ObjectAddedEventArgs e)
        {
            _parentDesigner.ProcessObjectAdded("ROOT,INHERIT_" + _event.Guid.ToString("B"), e);
        }

        /// <summary>
        /// Passes an object added under the event's own heading to the designer with the same key
        /// used to load it.
        /// </summary>
        private void DocumentDesigner_EventObjectAdded(object sender, ObjectAddedEventArgs e)
        {
            this._parentDesigner.ProcessObjectAdded("ROOT," + _event.Guid.ToString("B"), e);
        }

        /// <summary>
        /// Area heading and description edits are kept in the view's layout data, not in the event;
        /// each handler looks the layout data up again and expects the sender to be the edited
        /// TextLabel.
        /// </summary>
        private void _inheritanceAreaDescriptionChanged(object sender, EventArgs e)
        {
            _parentDesigner.View.ActivityLayoutData(this._parentActivity.Activity).EventLayoutData(_event).InheritanceAreaDescription = (sender as TextLabel).Text;
        }

        private void _inheritanceAreaHeadingChanged(object sender, EventArgs e)
        {
            _parentDesigner.View.ActivityLayoutData(this._parentActivity.Activity).EventLayoutData(_event).InheritanceAreaHeading = (sender as TextLabel).Text;
        }

        /// <summary>
        /// Starts editing the inheritance heading only when the pointer is over it, and marks the
        /// click handled so the double-click is not processed further.
        /// </summary>
        private void _inheritanceArea_MyMouseDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            DocumentDesignerHeadingStackPanel headingPanel = _inheritanceArea.Header as DocumentDesignerHeadingStackPanel;

            if (headingPanel.IsMouseOver)
            {
                headingPanel.StartEditing();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Stores the edited actions-area description in the event's layout data.
        /// </summary>
        private void ActionsDescriptionChanged(object sender, EventArgs e)
        {
            _parentDesigner.View.ActivityLayoutData(this._parentActivity.Activity).EventLayoutData(_event).ActionsAreaDescription = (sender as TextLabel).Text;
        }

        /// <summary>
        /// Stores the edited actions-area heading in the event's layout data.
        /// </summary>
        private void ActionsHeadingChanged(object sender, EventArgs e)
        {
            _parentDesigner.View.ActivityLayoutData(this._parentActivity.Activity).EventLayoutData(_event).ActionsAreaHeading = (sender as TextLabel).Text;
        }

        /// <summary>
        /// Stores the edited wizard-area description in the event's layout data.
        /// </summary>
        private void WizardDescriptionChanged(object sender, EventArgs e)
        {
            _parentDesigner.View.ActivityLayoutData(this._parentActivity.Activity).EventLayoutData(_event).WizardAreaDescription = (sender as TextLabel).Text;
        }

        /// <summary>
        /// Stores the edited wizard-area heading in the event's layout data.
        /// </summary>
        private void WizardHeadingChanged(object sender, EventArgs e)
        {
            _parentDesigner.View.ActivityLayoutData(this._parentActivity.Activity).EventLayoutData(_event).WizardAreaHeading = (sender as TextLabel).Text;
        }

        /// <summary>
        /// Same pattern as the other double-click handlers: editing starts only on the heading
        /// under the pointer.
        /// </summary>
        private void _actionsArea_MyMouseDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            DocumentDesignerHeadingStackPanel headingPanel = _actionsArea.Header as DocumentDesignerHeadingStackPanel;

            if (headingPanel.IsMouseOver)
            {
                headingPanel.StartEditing();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Starts editing the wizard-area heading when it is under the pointer.
        /// </summary>
        private void _wizardArea_MyMouseDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            DocumentDesignerHeadingStackPanel headingPanel = _wizardArea.Header as DocumentDesignerHeadingStackPanel;

            if (headingPanel.IsMouseOver)
            {
                headingPanel.StartEditing();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Builds the 16 by 16 icon shown in the event heading from the event's image, depending on
        /// how that image is stored.
        /// </summary>
        private Grid GetIcon()
        {
            Grid result = null;
            switch (_event.Image.Type)
            {
                case K2ImageType.None:
                // The blank icon is created at 64 by 64, but the lines after the switch resize it
                // to 16 by 16 like every other case.
                result = GetBlankIcon();
                break;
                case K2ImageType.Icon:
                result = new Grid();
                Image image1 = new Image();
                // Icon images are converted to a WPF bitmap source before being placed in an Image
                // element.
                image1.Source = CommonMethods.CreateBitmapSourceFromBitmap(_event.Image.Icon);
                result.Children.Add(image1);
                break;
                case K2ImageType.XamlBytes:
                // Both XAML kinds are loaded from XamlBytes.
                case K2ImageType.Xaml:
                result = new Grid();
                FrameworkElement element = KPREditorsContainer.GetXAMLObject(_event.Image.XamlBytes);
                // Scales the loaded element to 16 units each way; a 32 by 32 element gets a scale
                // of 0.5 on both axes.
                element.LayoutTransform = new System.Windows.Media.ScaleTransform(16.0 / element.Width, 16.0 / element.Height);
                result.Children.Add(element);
                break;
                case K2ImageType.Png:
                // OnLoad reads the whole PNG stream at decode time, and only the first frame is
                // shown.
                BitmapSource img = new PngBitmapDecoder(_event.Image.PngStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad)
               .Frames[0];
                result = new Grid();
                Image image3 = new Image();
                image3.Source = img;
                result.Children.Add(image3);
                break;
            }
            // A transparent background makes the whole 16 by 16 area respond to the mouse, and the
            // fixed size overrides the blank icon's 64.
            result.Background = Brushes.Transparent;
            result.Width = 16;
            result.Height = 16;
            return result;
        }

        /// <summary>
        /// The authoring event this node shows; RefreshExecutableItems compares its Guid with each
        /// executable item's parent.
        /// </summary>
        internal SourceCode.Workflow.Authoring.Event Event
        {
            get
            {
                return _event;
            }
        }

        /// <summary>
        /// Double-click on the event node itself starts editing its heading when the pointer is
        /// over that heading.
        /// </summary>
        private void DocumentEvent_MyMouseDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            DocumentDesignerHeadingStackPanel headingPanel = this.Header as DocumentDesignerHeadingStackPanel;

            if (headingPanel.IsMouseOver)
            {
                headingPanel.StartEditing();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Description edits go straight into the event, which can raise PropertyChanged and come
        /// back through _event_PropertyChanged.
        /// </summary>
        private void _description_TextChanged(object sender, EventArgs e)
        {
            _event.Description = (sender as TextLabel).Text;
        }

        /// <summary>
        /// Renaming the event can throw; the error is shown and the label goes back to its previous
        /// text, so the heading and the event name stay the same.
        /// </summary>
        private void _name_TextChanged(object sender, EventArgs e)
        {
            try
            {
                _event.Name = (sender as TextLabel).Text;
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex, false);
                (sender as TextLabel).Text = (sender as TextLabel).PreviousTextValue;
            }
        }

        /// <summary>
        /// Appends a DocumentAction for the action to the end of the actions area, passing this
        /// node so the action knows its event and activity.
        /// </summary>
        private void AddAction(EventAction action)
        {
            DocumentAction docAction = new DocumentAction(_parentDesigner, _parentActivity, this, action);
            this._actionsArea.Items.Add(docAction);
        }

        /// <summary>
        /// Only EventAction items are added; any other item type raised by the event is ignored.
        /// </summary>
        private void _event_ItemAdded(object sender, ItemChangeEventArgs e)
        {

            if (e.Item is EventAction)
            {
                AddAction(e.Item as EventAction);
            }
        }

        /// <summary>
        /// Keeps the heading and wizard area in step with changes to the event made outside this
        /// node; notifications from other events are dropped by comparing Guids.
        /// </summary>
        private void _event_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is SourceCode.Workflow.Authoring.Event)
            {
                if ((sender as SourceCode.Workflow.Authoring.Event).Guid == this.Event.Guid)
                {
                    switch (e.PropertyName)
                    {
                        // After a new heading text, heights and widths are recalculated so the
                        // panel fits it.
                        case "Name":
                            (this.Header as DocumentDesignerHeadingStackPanel).Heading = (string)e.NewValue;
                            (this.Header as DocumentDesignerHeadingStackPanel).UpdateHeights();
                            (this.Header as DocumentDesignerHeadingStackPanel).UpdateWidths();

                            break;
                        case "Description":
                            (this.Header as DocumentDesignerHeadingStackPanel).Description = (string)e.NewValue;
                            (this.Header as DocumentDesignerHeadingStackPanel).UpdateHeights();
                            (this.Header as DocumentDesignerHeadingStackPanel).UpdateWidths();
                            break;
                        // Replaces the wizard area's content; a null new value leaves the area
                        // with only its heading.
                        case "WizardDefinition":
                            this._wizardArea.Items.Clear();
                            if (e.NewValue != null)
                            {
                                this._wizardArea.Items.Add(new DocumentWizard(_parentDesigner, e.NewValue as WizardDefinition));
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Position of this event among its activity's events, as computed in the constructor.
        /// </summary>
        internal int NumberIndex
        {
            get
            {
                return _numberIndex;
            }
        }

        /// <summary>
        /// The finalizer passes false, so Dispose(bool) does none of its work from this path.
        /// </summary>
        ~DocumentEvent()
        {
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// Repeated calls return at once because _isDisposed is set after the first.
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
        /// Unhooks the handlers wired in the constructor, disposes the area headings and child
        /// items, and clears references. Removing a newly created delegate works because delegates
        /// compare equal by target and method.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The header is cast directly, so it must be a DocumentDesignerHeadingStackPanel
                // or the cast throws.
                if (this.Header != null)
                {
                    DocumentDesignerHeadingStackPanel eventHeadingPanel = (DocumentDesignerHeadingStackPanel)this.Header;

                    eventHeadingPanel.HeadingChanged -= new EventHandler(_name_TextChanged);
                    eventHeadingPanel.DescriptionChanged -= new EventHandler(_description_TextChanged);
                    eventHeadingPanel.TextboxAdded -= new EventHandler<ObjectAddedEventArgs>(this.DocumentDesigner_EventObjectAdded);
                    eventHeadingPanel.ImageAdded -= new EventHandler<ObjectAddedEventArgs>(this.DocumentDesigner_EventObjectAdded);
                    eventHeadingPanel.Dispose();
                }

                // Actions
                if (_actionsArea != null)
                {
                    DocumentDesignerHeadingStackPanel actionsAreaHeading = (DocumentDesignerHeadingStackPanel)_actionsArea.Header;
                    actionsAreaHeading.HeadingChanged -= new EventHandler(ActionsHeadingChanged);
                    actionsAreaHeading.DescriptionChanged -= new EventHandler(ActionsDescriptionChanged);
                    actionsAreaHeading.Dispose();
                    _actionsArea.MyMouseDoubleClicked -= new EventHandler<MouseButtonEventArgs>(_actionsArea_MyMouseDoubleClicked);
                    // Each child that implements IDisposable is disposed before Items is cleared.
                    foreach (object obj in _actionsArea.Items)
                    {
                        if (obj is IDisposable)
                            ((IDisposable)obj).Dispose();
                    }

                    _actionsArea.Items.Clear();
                }

                // Wizard
                if (_wizardArea != null)
                {
                    DocumentDesignerHeadingStackPanel wizardAreaHeading = (DocumentDesignerHeadingStackPanel)_wizardArea.Header;
                    wizardAreaHeading.HeadingChanged -= new EventHandler(WizardHeadingChanged);
                    wizardAreaHeading.DescriptionChanged -= new EventHandler(WizardDescriptionChanged);
                    wizardAreaHeading.TextboxAdded -= new EventHandler<ObjectAddedEventArgs>(this.DocumentDesigner_WizardObjectAdded);
                    wizardAreaHeading.ImageAdded -= new EventHandler<ObjectAddedEventArgs>(this.DocumentDesigner_WizardObjectAdded);
                    wizardAreaHeading.Dispose();
                    _wizardArea.MyMouseDoubleClicked -= new EventHandler<MouseButtonEventArgs>(_wizardArea_MyMouseDoubleClicked);
                    foreach (object obj in _wizardArea.Items)
                    {
                        if (obj is IDisposable)
                            ((IDisposable)obj).Dispose();
                    }
                    _wizardArea.Items.Clear();
                }

                // Inheritance
                if (_inheritanceArea != null)
                {
                    DocumentDesignerHeadingStackPanel inheritanceAreaHeading = (DocumentDesignerHeadingStackPanel)_inheritanceArea.Header;
                    inheritanceAreaHeading.HeadingChanged -= new EventHandler(_inheritanceAreaHeadingChanged);
                    inheritanceAreaHeading.DescriptionChanged -= new EventHandler(_inheritanceAreaDescriptionChanged);
                    inheritanceAreaHeading.TextboxAdded -= new EventHandler<ObjectAddedEventArgs>(this.DocumentDesigner_InheritObjectAdded);
                    inheritanceAreaHeading.ImageAdded -= new EventHandler<ObjectAddedEventArgs>(this.DocumentDesigner_InheritObjectAdded);
                    inheritanceAreaHeading.Dispose();
                    _inheritanceArea.MyMouseDoubleClicked -= new EventHandler<MouseButtonEventArgs>(_inheritanceArea_MyMouseDoubleClicked);
                    foreach (object obj in _inheritanceArea.Items)
                    {
                        if (obj is IDisposable)
                            ((IDisposable)obj).Dispose();
                    }
                    _inheritanceArea.Items.Clear();
                }

                // Stops event notifications from reaching this node once it is disposed.
                if (_event != null)
                {
                    _event.PropertyChanged -= this._event_PropertyChanged;
                    _event.ItemAdded -= this._event_ItemAdded;
                
                }

                // Remove event handlers
                this.MyMouseDoubleClicked -= new EventHandler<MouseButtonEventArgs>(DocumentEvent_MyMouseDoubleClicked);

                // Clearing references after unhooking keeps this node from holding the designer,
                // activity and event alive.
                _actionsArea = null;
                _inheritanceArea = null;
                _parentDesigner = null;
                _wizardArea = null;
                _parentActivity = null;
                _event = null;
            }
        }

        /// <summary>
        /// True after Dispose or the finalizer has run.
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Transparent placeholder used when the event has no image; GetIcon resizes it.
        /// </summary>
        internal Grid GetBlankIcon()
        {
            return new Grid() { Background = new SolidColorBrush(Colors.Transparent), Width = 64, Height = 64 };
        }

        /// <summary>
        /// Starts with the base paragraphs; only when the event heading is checked does it add a
        /// line break and each checked area. Area headings are indented one level deeper and their
        /// children two, e.g. indentIndex 0 gives 1 and 2.
        /// </summary>
        internal override List<Paragraph> GetAllParagraphs(int indentIndex)
        {
            List<Paragraph> retVal = base.GetAllParagraphs(indentIndex);

            DocumentDesignerHeadingStackPanel eventHeadingPanel = this.Header as DocumentDesignerHeadingStackPanel;
            if (eventHeadingPanel.Checked)
            {
                retVal.Add(DocumentDesigner.GetLineBreakParagraph());

                // An unchecked area adds neither its heading nor any of its children.
                if ((_actionsArea.Header as DocumentDesignerHeadingStackPanel).Checked)
                {
                    foreach (Paragraph paragraph in (_actionsArea.Header as DocumentDesignerHeadingStackPanel).GetAllParagraphs(indentIndex + 1))
                    {
                        retVal.Add(paragraph);
                    }

                    // Only DocumentAction children of the actions area contribute paragraphs.
                    foreach (object obj in _actionsArea.Items)
                    {
                        if (obj is DocumentAction)
                        {
                            foreach (Paragraph paragraph in (obj as DocumentAction).GetAllParagraphs(indentIndex + 2))
                            {
                                retVal.Add(paragraph);
                            }
                        }
                    }
                }

                if ((_wizardArea.Header as DocumentDesignerHeadingStackPanel).Checked)
                {
                    foreach (Paragraph paragraph in (_wizardArea.Header as DocumentDesignerHeadingStackPanel).GetAllParagraphs(indentIndex + 1))
                    {
                        retVal.Add(paragraph);
                    }

                    // Only DocumentWizard children of the wizard area contribute paragraphs.
                    foreach (object obj in _wizardArea.Items)
                    {
                        if (obj is DocumentWizard)
                        {
                            foreach (Paragraph paragraph in (obj as DocumentWizard).GetAllParagraphs(indentIndex + 2))
                            {
                                retVal.Add(paragraph);
                            }
                        }
                    }
                }

                if ((_inheritanceArea.Header as DocumentDesignerHeadingStackPanel).Checked)
                {
                    foreach (Paragraph paragraph in (_inheritanceArea.Header as DocumentDesignerHeadingStackPanel).GetAllParagraphs(indentIndex + 1))
                    {
                        retVal.Add(paragraph);
                    }

                    // Only DocumentExecutable children of the inheritance area contribute
                    // paragraphs.
                    foreach (object obj in _inheritanceArea.Items)
                    {
                        if (obj is DocumentExecutable)
                        {
                            foreach (Paragraph paragraph in (obj as DocumentExecutable).GetAllParagraphs(indentIndex + 2))
                            {
                                retVal.Add(paragraph);
                            }
                        }
                    }
                }
            }

            return retVal;

        }

        /// <summary>
        /// Rebuilds the inheritance area's list of execution layers that hold an executable item
        /// whose parent is this event. Layers are compared by their "B" Guid strings, and a layer
        /// is added at most once.
        /// </summary>
        internal void RefreshExecutableItems(ExecutableItem removingExecutableItem)
        {
            // Starting at 1 leaves the item at index 0 untouched; from index 1 on, every item must
            // be a DocumentExecutable.
            int itemIndex = 1;
            // Items not in the default execution layer are removed. The index advances only when
            // an item is kept, because a removal shifts the next item into the same index.
            while (this._inheritanceArea.Items.Count > itemIndex)
            {
                if ((this._inheritanceArea.Items[itemIndex] as DocumentExecutable).ExecutionLayer.Guid.ToString("B") !=
                    this._parentDesigner.View.Process.DefaultExecutionLayer.Guid.ToString("B"))
                    this._inheritanceArea.Items.Remove(this._inheritanceArea.Items[itemIndex]);
                else
                    itemIndex++;
            }

            // Walks every executable item of every layer in the process.
            foreach (ExecutionLayer ex in this._parentDesigner.View.Process.ExecutionLayers)
            {
                foreach (ExecutableItem item in ex.ExecutableItems)
                {
                    if (item.Parent != null)
                    {
                        if (item.Parent.Guid.ToString("B") == this.Event.Guid.ToString("B"))
                        {
                            // With a null argument every matching item counts; otherwise the given
                            // item is skipped, so its layer is added only if another item of this
                            // event uses it.
                            if (removingExecutableItem != null && removingExecutableItem != item || removingExecutableItem == null)
                            {
                                if (item.ExecutionLayer != null)
                                {
                                    // Skips a layer already shown, e.g. the default layer kept by
                                    // the removal loop, so each layer appears once.
                                    bool addLayer = true;
                                    foreach (object obj in this._inheritanceArea.Items)
                                    {
                                        if (obj is DocumentExecutable)
                                        {
                                            if ((obj as DocumentExecutable).ExecutionLayer.Guid.ToString("B") == item.ExecutionLayer.Guid.ToString("B"))
                                            {
                                                addLayer = false;
                                                break;
                                            }
                                        }
                                    }

                                    if (addLayer)
                                    {
                                        this._inheritanceArea.Items.Add(new DocumentExecutable(this._parentDesigner, item.ExecutionLayer));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes without excluding any item; the constructor uses this overload.
        /// </summary>
        internal void RefreshExecutableItems()
        {
            this.RefreshExecutableItems(null);
        }
    }
}
