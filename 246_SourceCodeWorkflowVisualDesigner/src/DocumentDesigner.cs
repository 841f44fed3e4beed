/*
 * Builds an editable documentation view of a workflow process as a tree: a process heading,
 * numbered sections for activities, lines, data fields and XML fields, where each header can carry
 * extra text and image objects kept in the view's layout data under comma-separated keys. A
 * checkbox in the root editor's extra-content area turns the designer on and off. Turning it on
 * recreates the view's data and rebuilds the whole tree; turning it off unhooks handlers, disposes
 * items and shows a placeholder message. While enabled, handlers on the process and on the
 * component change service keep the tree in step as activities, lines, fields and executable items
 * are added or removed, and header edits write back to the process or the view. GetRTF gathers the
 * checked sections into a FlowDocument, serializes it as RTF, and the save path writes the result
 * to a file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.DesignerFramework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.VisualDesigners
{
  /// <summary>
  /// Hosts the document tree inside the root editor's container and keeps it in step with the
  /// process until the designer is disabled or disposed.
  /// </summary>
  public sealed class DocumentDesigner : BaseDesigner
  {

    #region Private Fields

    /// <summary>
    /// Tree that holds every section; the constructor makes one, and each CreateDocumentDesigner
    /// call makes a fresh one and adds it to Children.
    /// </summary>
    private DocumentDesignerTreeView                            _allContainer;
    /// <summary>
    /// Tree item whose header shows the process name and description; edits to it write to the
    /// process itself, and its extra objects use the "ROOT,PROCESS" key prefix.
    /// </summary>
    private DocumentDesignerTreeViewItem                        _processArea;
    /// <summary>
    /// Section holding one DocumentActivity per process activity; it is also searched by GUID
    /// whenever lines or executable items change.
    /// </summary>
    private DocumentDesignerTreeViewItem                        _activitiesArea;
    /// <summary>
    /// Section holding one DocumentLine per process line; its extra objects use the "ROOT,LINES"
    /// key prefix.
    /// </summary>
    private DocumentDesignerTreeViewItem                        _linesArea;

    /// <summary>
    /// Field sections receive this designer and their section number; on teardown they are disposed
    /// as a whole rather than item by item.
    /// </summary>
    private DocumentDataFieldsArea                              _dataFieldsArea;
    private DocumentXMLFieldsArea                               _xmlFieldsArea;

    /// <summary>
    /// Small rounded "To RTF" canvas button; a left click runs the same save-file sequence as
    /// SaveToRTF.
    /// </summary>
    private Canvas                                              _saveRTF;
    /// <summary>
    /// Checkbox placed in the root editor's extra-content grid; its Checked and Unchecked handlers
    /// build and tear down the whole designer.
    /// </summary>
    private CheckBox                                            _chjaldaVexEnabled;

    /// <summary>
    /// The DocumentView given to Initialize, passed to each new tree view built in
    /// CreateDocumentDesigner.
    /// </summary>
    private System.ComponentModel.IComponent                     _component;

    /// <summary>
    /// True once the designer has been fitted to the root editor; Loaded only sizes while it is
    /// false, and the unchecked path resets it so a later rebuild can size again.
    /// </summary>
    private bool                                                _contentHasBeenSized;
    /// <summary>
    /// Becomes true at the end of the first Loaded; the Checked handler passes it as the size flag,
    /// so a rebuild before loading skips sizing.
    /// </summary>
    private bool                                                _hasLoaded;
    /// <summary>
    /// Whether the enable checkbox and its extra-content strip are shown; read by OnKPRContainerSet
    /// and by the public property.
    /// </summary>
    private bool                                                _showDocumentEnabledCheckbox;
    /// <summary>
    /// Set at the end of OnKPRContainerSet; until then the ShowDocumentEnabledCheckBox setter only
    /// stores the value and does not touch the root editor.
    /// </summary>
    private bool                                                _onKPREditorSet;

    //used when loading properties that are changed through designer, because we don't need to call on change method on load.
    private bool                                                _disablePropertyChangeEvent;

    /// <summary>
    /// Section numbers. The activities and lines numbers become heading prefixes, for example 1
    /// gives "1. ", and the field sections receive theirs through their constructors.
    /// </summary>
    internal readonly int                                       ActivitiesNumberIndex = 1;
    internal readonly int                                       LinesNumberIndex = 2;
    internal readonly int                                       DataFieldsNumberIndex = 3;
    internal readonly int                                       XMLFieldsNumberIndex = 4;

    #endregion Private Fields

    #region Constructors

    /// <summary>
    /// Builds the checkbox and an empty tree and waits for Loaded; the tree's contents arrive later
    /// through CreateDocumentDesigner, called from OnKPRContainerSet or the checkbox.
    /// </summary>
    public DocumentDesigner()
    {
      _showDocumentEnabledCheckbox = true;
      _contentHasBeenSized = false;
      _hasLoaded = false;

      _chjaldaVexEnabled = new CheckBox();
      _chjaldaVexEnabled.Content = "Designer Enabled";
      _chjaldaVexEnabled.FontFamily = new FontFamily("Arial");
      _chjaldaVexEnabled.FontSize = 11;
      _chjaldaVexEnabled.Foreground = Brushes.Black;
      _chjaldaVexEnabled.VerticalAlignment = VerticalAlignment.Center;
      _chjaldaVexEnabled.Margin = new Thickness(10, 0, 0, 0);

      _allContainer = new DocumentDesignerTreeView((_component as DocumentView));
      _allContainer.BorderBrush = null;
      // Wheel events from the tree are passed on to the root editor so scrolling still works while
      // the pointer is over the tree.
      _allContainer.MyMouseWheel += new EventHandler<MouseWheelEventArgs>(_allContainer_MyMouseWheel);
      this.Children.Add(_allContainer);


      // Sizing reads the root editor's dimensions, so it happens in Loaded rather than here.
      this.Loaded += new RoutedEventHandler(DocumentDesigner_Loaded);

    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Once OnKPRContainerSet has run, setting this immediately shows or hides the editor's
    /// extra-content strip; before that the value is only stored for OnKPRContainerSet to read.
    /// </summary>
    public Boolean ShowDocumentEnabledCheckBox
    {
      get
      {
        return _showDocumentEnabledCheckbox;
      }
      set
      {
        _showDocumentEnabledCheckbox = value;

        // The root editor is only reached through KPRContainer after it has been set, which this
        // flag records.
        if (_onKPREditorSet)
        {
          if (value)
          {
            KPRContainer.RootEditor.ShowExtraContent(24);
          }
          else
          {
            KPRContainer.RootEditor.HideExtraContent();
          }
        }
      }
    }
    #endregion


    #region Private Methods

    /// <summary>
    /// Fits the designer to the root editor once. Each dimension loses a margin (20 wide, 100
    /// high), and the editor size is first raised to 200 if subtracting would go below 200.
    /// Example: an editor width of 150 gives 130, which is under 200, so width becomes 200 and
    /// Width is 180; a width of 500 gives Width 480.
    /// </summary>
    private void DocumentDesigner_Loaded(object sender, RoutedEventArgs e)
    {
      if (!_contentHasBeenSized)
      {
        if (_allContainer != null)
        {
          double width = KPRContainer.RootEditor.Width;
          double height = KPRContainer.RootEditor.Height;

          // If the editor is 20 wide or less, Width keeps its current value and that value is
          // still copied to the containers below.
          if (width > 20)
          {
            if (width - 20 < 200)
              width = 200;

            Width = width - 20;
          }

          // Same rule for height with a 100 margin: an editor height of 250 gives 150, which is
          // under 200, so Height becomes 100.
          if (height > 100)
          {
            if (height - 100 < 200)
              height = 200;

            Height = height - 100;
          }

          KPRContainer.Width = Width;
          KPRContainer.Height = Height;
          _allContainer.Width = Width;
          _allContainer.Height = Height;
          // The tree recalculates its children's widths after receiving its new size.
          _allContainer.UpdateWidths();
          _contentHasBeenSized = true;
        }
      }

      // The toolbar item follows the view's enabled state on every load, not only the first.
      if (this.View != null)
      {
        SetRibbonItem(this.View.IsEnabled);
      }

      _hasLoaded = true;
    }

    /// <summary>
    /// Update the child objects to the same size
    /// </summary>
    /// <param name="width"></param>
    /// <param name="height"></param>
    public void UpdateSize(double width, double height)
    {
      // Applies the given sizes exactly, with no margin or floor, and leaves _contentHasBeenSized
      // unchanged.
      KPRContainer.Width = width;
      KPRContainer.Height = height;
      _allContainer.Width = width;
      _allContainer.Height = height;
      _allContainer.UpdateWidths();
    }

    /// <summary>
    /// Enables or disables the properties toolbar's item only when the toolbar holds exactly one
    /// item; with none or several, nothing changes.
    /// </summary>
    private void SetRibbonItem(bool value)
    {
        if (KPRContainer.RootEditor.PropertiesToolBar.Items.Count == 1)
        {
            (KPRContainer.RootEditor.PropertiesToolBar.Items[0] as UIElement).IsEnabled = value;
        }
    }

    /// <summary>
    /// Asks for confirmation before disabling. On Yes it marks the view disabled, greys the toolbar
    /// item, tears down the tree, resets the sized flag and clears the view's data; on No it puts
    /// the tick back.
    /// </summary>
    private void _chjaldaVexEnabled_Unchecked(object sender, RoutedEventArgs e)
    {
      if (K2MessageBox.ShowMessage(KPRContainer.ParentHandle, DocumentDesignerResources.DisableDesignerTitle, DocumentDesignerResources.DisableDesignerMessage,
          null, ModalWindowIconTypes.Question, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No }) ==
          ModalWindowButtonTypes.Yes)
      {
        this.View.IsEnabled = false;

        SetRibbonItem(false);
        // Teardown must come before ClearData, because RemoveDesigner unhooks handlers from the
        // view's process while that process is still reachable.
        RemoveDesigner();
        this._contentHasBeenSized = false;
        View.ClearData();
      }
      else
      {
        // The Checked handler is detached while the tick is restored; otherwise setting IsChecked
        // would raise Checked and rebuild the whole designer.
        _chjaldaVexEnabled.Checked -= _chjaldaVexEnabled_Checked;
        _chjaldaVexEnabled.IsChecked = true;
        _chjaldaVexEnabled.Checked += _chjaldaVexEnabled_Checked;
      }
    }

    /// <summary>
    /// Re-enables the view and toolbar item, removes the placeholder message left by
    /// RemoveDesigner, recreates the view data and rebuilds with data loaded, sizing only if Loaded
    /// has already run.
    /// </summary>
    private void _chjaldaVexEnabled_Checked(object sender, RoutedEventArgs e)
    {

      this.View.IsEnabled = true;

      SetRibbonItem(true);

      // Children still holds the disabled-message TextBlock, which has to go before the new tree
      // is added.
      this.Children.Clear();
      View.CreateData();
      CreateDocumentDesigner(true, _hasLoaded);
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// The base view cast to DocumentView, or null if it is any other type; Initialize accepts only
    /// DocumentView components.
    /// </summary>
    public DocumentView View
    {
      get
      {
        return base.View as DocumentView;
      }
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Rejects any component that is not a DocumentView before base initialization runs; the
    /// component is stored only after the base has accepted it.
    /// </summary>
    public override void Initialize(IComponent component)
    {
      if (!(component is DocumentView))
      {
        throw new ArgumentException();
      }

      base.Initialize(component);

      this._component = component;
    }

    /// <summary>
    /// Undoes CreateDocumentDesigner. It unsubscribes the tree, section headers, save button,
    /// change service, process and view Delete handlers, disposes section contents, and then
    /// replaces all children with a grey disabled message at canvas position (10, 10).
    /// </summary>
    private void RemoveDesigner()
    {
      if (_allContainer != null)
      {
        _allContainer.MyMouseWheel -= _allContainer_MyMouseWheel;
      }

      if (_activitiesArea != null)
      {
        DocumentDesignerHeadingStackPanel header = _activitiesArea.Header as DocumentDesignerHeadingStackPanel;
        header.HeadingChanged -= ActivitiesHeadingChanged;
        header.DescriptionChanged -= ActivitiesDescriptionChanged;
        header.TextboxAdded -= DocumentDesigner_ActivitiesTextboxAdded;
        header.ImageAdded -= DocumentDesigner_ActivitiesImageAdded;
        _activitiesArea.MyMouseDoubleClicked -= _actionsArea_MyMouseDoubleClicked;

        // Only items that implement IDisposable are disposed; the activities collection itself is
        // not cleared here.
        foreach (Object oItem in _activitiesArea.Items)
        {
          if (oItem is System.IDisposable)
            ((System.IDisposable)oItem).Dispose();
        }
      }

      if (_linesArea != null)
      {
        DocumentDesignerHeadingStackPanel header = _linesArea.Header as DocumentDesignerHeadingStackPanel;
        header.HeadingChanged -= LinesHeadingChanged;
        header.DescriptionChanged -= LinesDescriptionChanged;
        header.TextboxAdded -= DocumentDesigner_LinesTextboxAdded;
        header.ImageAdded -= DocumentDesigner_LinesImageAdded;
        _linesArea.MyMouseDoubleClicked -= _linesArea_MyMouseDoubleClicked;

        foreach (Object oItem in _linesArea.Items)
        {
          if (oItem is System.IDisposable)
            ((System.IDisposable)oItem).Dispose();
        }

        // The lines section is emptied after its items are disposed.
        _linesArea.Items.Clear();
      }

      if (_saveRTF != null)
      {
        _saveRTF.MouseLeftButtonDown -= _saveRTF_MouseLeftButtonDown;
      }

      if (View != null)
      {
        if (View.Site != null)
        {
          // Removing these handlers stops component add and remove events from reaching a tree
          // that is being discarded.
          IComponentChangeService ccs = View.Site.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
          if (ccs != null)
          {
            ccs.ComponentAdded -= icgs_ComponentAdded;
            ccs.ComponentRemoving -= icgs_ComponentRemoving;
          }
        }

        // Detaches all five process subscriptions made in CreateDocumentDesigner.
        if (View.Process != null)
        {
          View.Process.ItemAdded -= Process_ItemAdded;
          View.Process.ItemRemoving -= Process_ItemRemoving;
          View.Process.PropertyChanged -= Process_PropertyChanged;
          View.Process.AnyItemAdded -= Process_AnyItemAdded;
          View.Process.AnyItemRemoving -= Process_AnyItemRemoving;
        }

        View.Delete -= View_Delete;
      }


      if (_dataFieldsArea != null)
      {
        _dataFieldsArea.Dispose();
      }

      if (_xmlFieldsArea != null)
      {
        _xmlFieldsArea.Dispose();
      }

      // Clears the tree so only the placeholder message remains visible.
      this.Children.Clear();

      TextBlock tblock = new TextBlock();
      tblock.FontFamily = new FontFamily("Arial");
      tblock.FontSize = 14;
      tblock.Foreground = Brushes.LightGray;
      tblock.Text = DocumentDesignerResources.DisabledMessage;
      Canvas.SetTop(tblock, 10);
      Canvas.SetLeft(tblock, 10);
      this.Children.Add(tblock);
    }

    //Does no need to Dispose prior to calling create as stuff that is created in 
    //remove designer will have been already disposed of.
    private void CreateDocumentDesigner(bool loadData, bool size)
    {
      // Builds a fresh tree: the process header (font 18, no prefix), the numbered Activities and
      // Lines sections (font 16, 30-wide prefix), the data and XML field sections, and the save
      // button. It then subscribes to the change service, the process and the view's Delete
      // command. loadData fills activities and lines from the process, and size fits the designer
      // to the root editor the way Loaded does.
      _allContainer = new DocumentDesignerTreeView((_component as DocumentView));
      _allContainer.BorderBrush = null;
      _allContainer.MyMouseWheel += new EventHandler<MouseWheelEventArgs>(_allContainer_MyMouseWheel);
      this.Children.Add(_allContainer);

      //Process
      _processArea = new DocumentDesignerTreeViewItem();
      
      // The process header shows the process's own name and description, while the other section
      // headers use texts stored on the view.
      this._processArea.Header = CreateHeader(this.View, this.View.Process.Name, this.View.Process.Description, "", 0, 18, true);
      (this._processArea.Header as DocumentDesignerHeadingStackPanel).HeadingChanged += processName_HeadingChanged;
      (this._processArea.Header as DocumentDesignerHeadingStackPanel).DescriptionChanged += processName_DescriptionChanged;
      (this._processArea.Header as DocumentDesignerHeadingStackPanel).TextboxAdded += processName_TextboxAdded;
      (this._processArea.Header as DocumentDesignerHeadingStackPanel).ImageAdded += processName_ImageAdded;
      this._processArea.MyMouseDoubleClicked += process_MyMouseDoubleClicked;
      _allContainer.Items.Add(_processArea);
      // Restores saved extra text and images whose key starts with "ROOT,PROCESS"; the Activities
      // and Lines sections do the same below with their own prefixes.
      PopulateAdditionalObjects("ROOT,PROCESS", _processArea.Header as DocumentDesignerHeadingStackPanel);

      //Activities
      _activitiesArea = new DocumentDesignerTreeViewItem();
      // Activities heading prefix is "1. " because ActivitiesNumberIndex is 1.
      _activitiesArea.Header = CreateHeader(this.View, this.View.ActivitiesHeading, this.View.ActivitiesDescription, ActivitiesNumberIndex + ". ", 30, 16, true);
      (this._activitiesArea.Header as DocumentDesignerHeadingStackPanel).HeadingChanged += ActivitiesHeadingChanged;
      (this._activitiesArea.Header as DocumentDesignerHeadingStackPanel).DescriptionChanged += ActivitiesDescriptionChanged;
      (this._activitiesArea.Header as DocumentDesignerHeadingStackPanel).TextboxAdded += DocumentDesigner_ActivitiesTextboxAdded;
      (this._activitiesArea.Header as DocumentDesignerHeadingStackPanel).ImageAdded += DocumentDesigner_ActivitiesImageAdded;
      this._activitiesArea.MyMouseDoubleClicked += _actionsArea_MyMouseDoubleClicked;
      _allContainer.Items.Add(_activitiesArea);
      PopulateAdditionalObjects("ROOT,ACTIVITIES", _activitiesArea.Header as DocumentDesignerHeadingStackPanel);

      //Lines
      _linesArea = new DocumentDesignerTreeViewItem();
      _linesArea.Header = CreateHeader(this.View, this.View.LinesHeading, this.View.LinesDescription, LinesNumberIndex + ". ", 30, 16, true);
      (this._linesArea.Header as DocumentDesignerHeadingStackPanel).HeadingChanged += LinesHeadingChanged;
      (this._linesArea.Header as DocumentDesignerHeadingStackPanel).DescriptionChanged += LinesDescriptionChanged;
      (this._linesArea.Header as DocumentDesignerHeadingStackPanel).TextboxAdded += DocumentDesigner_LinesTextboxAdded;
      (this._linesArea.Header as DocumentDesignerHeadingStackPanel).ImageAdded += DocumentDesigner_LinesImageAdded;
      this._linesArea.MyMouseDoubleClicked += _linesArea_MyMouseDoubleClicked;
      _allContainer.Items.Add(_linesArea);
      PopulateAdditionalObjects("ROOT,LINES", _linesArea.Header as DocumentDesignerHeadingStackPanel);

      //Data Fields to documentation
      _dataFieldsArea = new DocumentDataFieldsArea(this, null, DataFieldsNumberIndex);
      // Field sections get this designer, a null second argument and their section number (3 and
      // 4).
      _allContainer.Items.Add(_dataFieldsArea);

      _xmlFieldsArea = new DocumentXMLFieldsArea(this, null, XMLFieldsNumberIndex);
      _allContainer.Items.Add(_xmlFieldsArea);

      //Button to Save the text to RTF
      _saveRTF = new Canvas();
      // Button face: a 60 by 20 rounded rectangle with the label drawn at offset (5, 5).
      _saveRTF.Width = 60;
      _saveRTF.Height = 20;
      _saveRTF.Background = Brushes.Transparent;
      _saveRTF.Cursor = Cursors.Hand;
      _saveRTF.MouseLeftButtonDown += _saveRTF_MouseLeftButtonDown;

      System.Windows.Shapes.Rectangle rectangle = new System.Windows.Shapes.Rectangle();
      rectangle.Width = 60;
      rectangle.Height = 20;
      rectangle.RadiusX = 5;
      rectangle.RadiusY = 5;
      rectangle.Stroke = Brushes.LightGray;
      rectangle.Fill = Brushes.WhiteSmoke;

      _saveRTF.Children.Add(rectangle);

      TextBlock textBlock = new TextBlock();
      textBlock.FontFamily = new FontFamily("Arial");
      textBlock.FontSize = 11 ;
      textBlock.FontWeight = FontWeights.Bold;
      textBlock.Foreground = Brushes.Black;
      textBlock.Text = "To RTF";
      Canvas.SetLeft(textBlock, 5);
      Canvas.SetTop(textBlock, 5);
      _saveRTF.Children.Add(textBlock);

      // Places the button 200 from the left edge when it sits on a Canvas.
      Canvas.SetLeft(_saveRTF, 200);

      // Without the change service the designer cannot follow added or removed activities and
      // lines, so building stops with an InvalidOperationException naming the missing service
      // type.
      IComponentChangeService changeService = base.View.Process.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
      if (changeService == null)
      {
        throw new InvalidOperationException(string.Format(VisualDesigners.Resources.MissingServiceException, typeof(IComponentChangeService).FullName));
      }

      // New activities and lines reach the tree through these two handlers.
      changeService.ComponentAdded += new ComponentEventHandler(icgs_ComponentAdded);
      changeService.ComponentRemoving += new ComponentEventHandler(icgs_ComponentRemoving);


      // ItemAdded and ItemRemoving cover fields and executable items; the AnyItem events route
      // executable items to either the activity or the line that owns them.
      View.Process.ItemAdded += Process_ItemAdded;
      View.Process.ItemRemoving += Process_ItemRemoving;
      View.Process.PropertyChanged += Process_PropertyChanged;
      View.Process.AnyItemAdded += Process_AnyItemAdded;
      View.Process.AnyItemRemoving += Process_AnyItemRemoving;

      // The view's Delete command removes selected extra text and images from the layout data.
      View.Delete += View_Delete;

      if (loadData)
      {

        // Loads the process's existing activities and lines into the sections just created.
        AddItemsToDesigner();
      }

      // Same margins and floor as Loaded: an editor height of 900 gives Height 800, and a height
      // of 250 gives Height 100.
      if (size)
      {
        double width = KPRContainer.RootEditor.Width;
        double height = KPRContainer.RootEditor.Height;

        if (width > 20)
        {
          if (width - 20 < 200)
            width = 200;

          Width = width - 20;
        }

        if (height > 100)
        {
          if (height - 100 < 200)
            height = 200;

          Height = height - 100;
        }

        KPRContainer.Width = Width;
        KPRContainer.Height = Height;
        _allContainer.Width = Width;
        _allContainer.Height = Height;
        _allContainer.UpdateWidths();
        _contentHasBeenSized = true;

      }
    }

    /// <summary>
    /// Runs once the container is known. When the checkbox is to be shown, it becomes the only
    /// child of the extra-content grid, is ticked from View.IsEnabled, and the designer is then
    /// built or torn down to match; otherwise the strip is hidden if the editor's current view is a
    /// document view.
    /// </summary>
    internal override void OnKPRContainerSet()
    {
      base.OnKPRContainerSet();

      if ((KPRContainer != null) && (KPRContainer.RootEditor != null))
      {
        if (_showDocumentEnabledCheckbox)
        {
          // The strip is opened only for a document view, but the checkbox is placed and the
          // designer built or torn down in either case.
          if (KPRContainer.RootEditor.Process.CurrentView is DocumentView)
          {
            KPRContainer.RootEditor.ShowExtraContent(24);
          }

          KPRContainer.RootEditor.grdExtraContent.Children.Clear();
          KPRContainer.RootEditor.grdExtraContent.Children.Add(_chjaldaVexEnabled);

          // The tick is set before the handlers are attached, so this initial state does not fire
          // Checked and build the designer a second time alongside EnableDocument.
          _chjaldaVexEnabled.IsChecked = this.View.IsEnabled;
          _chjaldaVexEnabled.Checked += new RoutedEventHandler(_chjaldaVexEnabled_Checked);
          _chjaldaVexEnabled.Unchecked += new RoutedEventHandler(_chjaldaVexEnabled_Unchecked);

          if (this.View.IsEnabled)
          {
            EnableDocument();
          }
          else
          {
            DisableDocument();
          }

        }
        else
        {
          if (KPRContainer.RootEditor.Process.CurrentView is DocumentView)
          {
            KPRContainer.RootEditor.HideExtraContent();
          }
        }
      }

      // From now on ShowDocumentEnabledCheckBox acts on the root editor directly.
      _onKPREditorSet = true;
    }

    /// <summary>
    /// Clears children, recreates the view data and builds with data but without sizing; sizing
    /// comes later from Loaded or OnContainerSizeChanged.
    /// </summary>
    public void EnableDocument()
    {
      this.Children.Clear();

      this.View.CreateData();
      CreateDocumentDesigner(true, false);
    }

    /// <summary>
    /// Disables without asking. It marks the view disabled, zeroes the render size, tears down the
    /// tree and clears the view's data, but leaves the toolbar item and the sized flag alone.
    /// </summary>
    public void DisableDocument()
    {
      this.View.IsEnabled = false;
      this.RenderSize = new Size(0,0);
      RemoveDesigner();
      this.View.ClearData();
    }

    #endregion

    #region Event Handling Methods

    /// <summary>
    /// Copies process Name and Description changes into the process header, then recalculates the
    /// header's heights and widths.
    /// </summary>
    private void Process_PropertyChanged(object sender, SourceCode.Framework.PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case "Name":
          {
            // While the flag is set, the header's change handlers return early, so the new value
            // is not written straight back to the process.
            _disablePropertyChangeEvent = true;
            (this._processArea.Header as DocumentDesignerHeadingStackPanel).Heading = (string)e.NewValue;
            (this._processArea.Header as DocumentDesignerHeadingStackPanel).UpdateHeights();
            (this._processArea.Header as DocumentDesignerHeadingStackPanel).UpdateWidths();
            _disablePropertyChangeEvent = false;
            break;
          }
        case "Description":
          {
            _disablePropertyChangeEvent = true;
            (this._processArea.Header as DocumentDesignerHeadingStackPanel).Description = (string)e.NewValue;
            (this._processArea.Header as DocumentDesignerHeadingStackPanel).UpdateHeights();
            (this._processArea.Header as DocumentDesignerHeadingStackPanel).UpdateWidths();
            _disablePropertyChangeEvent = false;
            break;
          }
        // Other process properties do not appear in this designer.
        default:
          {
            break;
          }
      }
    }
  
    /// <summary>
    /// For each selected DocumentSelectedItem, it takes the layout entry from the Tag of its text
    /// label or image, removes that entry from the view's layout list, removes the element from its
    /// parent container and drops it from the selection. Other selected components are ignored.
    /// </summary>
    private void View_Delete(object sender, ViewCommandEventArgs args)
    {
      foreach (Object oItem in this.View.Selection.GetSelectedComponents())
      {
        if (oItem is DocumentSelectedItem)
        {
          DocumentViewAdditionalObjectLayoutData documentViewAdditionalObjectLayoutData = null;

          if (((DocumentSelectedItem)oItem).SelectedItem is TextLabel)
          {
            documentViewAdditionalObjectLayoutData = (((DocumentSelectedItem)oItem).SelectedItem as TextLabel).Tag as DocumentViewAdditionalObjectLayoutData;
          }
          else
          {
            // Any selected element that is not a TextLabel is treated as an Image.
            documentViewAdditionalObjectLayoutData = (((DocumentSelectedItem)oItem).SelectedItem as System.Windows.Controls.Image).Tag as DocumentViewAdditionalObjectLayoutData;
          }


          (this.View.AdditionalObjectsLayoutData).Remove(documentViewAdditionalObjectLayoutData);

          ((DocumentSelectedItem)oItem).ParentContainer.Children.Remove(((DocumentSelectedItem)oItem).Item);
          
          this.View.Selection.SetSelectedComponents(new Object[] { oItem }, SelectionTypes.Remove);

        }
      }
    }

    /// <summary>
    /// A double-click starts editing the process header only when the pointer is over the header
    /// itself; the event is then marked handled.
    /// </summary>
    private void process_MyMouseDoubleClicked(object sender, MouseButtonEventArgs e)
    {
      if ((_processArea.Header as DocumentDesignerHeadingStackPanel).IsMouseOver)
      {
        (_processArea.Header as DocumentDesignerHeadingStackPanel).StartEditing();
        e.Handled = true;
      }
    }

    /// <summary>
    /// Images and text added under the process header are both recorded under the "ROOT,PROCESS"
    /// prefix.
    /// </summary>
    private void processName_ImageAdded(object sender, ObjectAddedEventArgs e)
    {
      ProcessObjectAdded("ROOT,PROCESS", e);
    }

    private void processName_TextboxAdded(object sender, ObjectAddedEventArgs e)
    {
      ProcessObjectAdded("ROOT,PROCESS", e);
    }

    /// <summary>
    /// Ignored while Process_PropertyChanged is pushing a value into the header.
    /// </summary>
    private void processName_DescriptionChanged(object sender, EventArgs e)
    {
      if (_disablePropertyChangeEvent)
        return;

      View.Process.Description = (sender as TextLabel).Text;
    }

    /// <summary>
    /// If assigning the name throws, the error is shown and the label goes back to its previous
    /// text, so the header never shows a name the process refused.
    /// </summary>
    private void processName_HeadingChanged(object sender, EventArgs e)
    {
      if (_disablePropertyChangeEvent)
        return;

      try
      {
        View.Process.Name = (sender as TextLabel).Text;
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex, false);

        (sender as TextLabel).Text = (sender as TextLabel).PreviousTextValue;
      }
    }

    /// <summary>
    /// Re-adds stored extra objects to a header. Each stored key is split on commas and its first
    /// two parts are compared with shortKey, so "ROOT,ACTIVITIES,x" matches "ROOT,ACTIVITIES".
    /// Matches are added in stored order, as base64-decoded images or as text, with their position
    /// and indent, -1 as the index argument and the full key as the name. Stored keys need at least
    /// two parts.
    /// </summary>
    internal void PopulateAdditionalObjects(string shortKey, DocumentDesignerHeadingStackPanel container)
    {
      foreach (DocumentViewAdditionalObjectLayoutData documentViewAdditionalObjectLayoutData in this.View.AdditionalObjectsLayoutData)
      {
        string[] part1 = shortKey.Split(',');
        string[] part2 = documentViewAdditionalObjectLayoutData.Name.Split(',');
        if ((part2[0] == part1[0]) && (part2[1] == part1[1]))
        {
          if (documentViewAdditionalObjectLayoutData.IsImage)
          {
            container.AddImage(
              Utilities.GetImageFromBase64(documentViewAdditionalObjectLayoutData.Data),
              documentViewAdditionalObjectLayoutData.IsAbove,
              documentViewAdditionalObjectLayoutData.TabIndent,
              -1,
              documentViewAdditionalObjectLayoutData.Name);
          }
          else
          {
            container.AddText(
              documentViewAdditionalObjectLayoutData.Data,
              documentViewAdditionalObjectLayoutData.IsAbove,
              documentViewAdditionalObjectLayoutData.TabIndent,
              -1,
              documentViewAdditionalObjectLayoutData.Name);
          }
        }
      }
    }

    internal void ProcessObjectAdded(string shortKey, ObjectAddedEventArgs e)
    {

      // The key joins the section prefix and the event's GUID, for example "ROOT,LINES" and g give
      // "ROOT,LINES,g".
      string additionalKey = shortKey + "," + e.GUID;

      // Fetches the view's layout entry for this key, then fills it in from the added object.
      DocumentViewAdditionalObjectLayoutData documentViewAdditionalObjectLayoutData = this.View.AdditionalObjectLayoutData(additionalKey);

      if (e.ObjectIsImage)
      {
        // Images are stored as base64 text; PopulateAdditionalObjects decodes them back when the
        // designer is rebuilt.
        documentViewAdditionalObjectLayoutData.Data = Utilities.ConvertImageToBase64(e.Object as System.Windows.Controls.Image);
        documentViewAdditionalObjectLayoutData.IsImage = true;
      }
      else
      {
        documentViewAdditionalObjectLayoutData.Data = (e.Object as TextLabel).Text;
        documentViewAdditionalObjectLayoutData.IsImage = false;
      }

      documentViewAdditionalObjectLayoutData.TabIndent = e.TabIndent;

      // The key is handed back to whoever raised the event through e.Key.
      e.Key = additionalKey;

    }

    /// <summary>
    /// The activities and lines headers record their extra objects the same way, each under its own
    /// prefix.
    /// </summary>
    private void DocumentDesigner_ActivitiesImageAdded(object sender, ObjectAddedEventArgs e)
    {
      this.ProcessObjectAdded("ROOT,ACTIVITIES", e);
    }

    private void DocumentDesigner_ActivitiesTextboxAdded(object sender, ObjectAddedEventArgs e)
    {
      ProcessObjectAdded("ROOT,ACTIVITIES", e);
    }

    private void DocumentDesigner_LinesImageAdded(object sender, ObjectAddedEventArgs e)
    {
      ProcessObjectAdded("ROOT,LINES", e);
    }

    private void DocumentDesigner_LinesTextboxAdded(object sender, ObjectAddedEventArgs e)
    {
      ProcessObjectAdded("ROOT,LINES", e);
    }

    /// <summary>
    /// Activities and lines heading edits go straight into the view's settings, with no suppression
    /// flag like the one used for the process header.
    /// </summary>
    private void ActivitiesDescriptionChanged(object sender, EventArgs e)
    {
      this.View.ActivitiesDescription = (sender as TextLabel).Text;
    }

    private void ActivitiesHeadingChanged(object sender, EventArgs e)
    {
      this.View.ActivitiesHeading = (sender as TextLabel).Text;
    }

    private void LinesDescriptionChanged(object sender, EventArgs e)
    {
      this.View.LinesDescription = (sender as TextLabel).Text;
    }

    private void LinesHeadingChanged(object sender, EventArgs e)
    {
      this.View.LinesHeading = (sender as TextLabel).Text;
    }

    /// <summary>
    /// Asks for an .rtf path in a WinForms save dialog, writes GetRTF's output with
    /// Encoding.Default, overwriting any existing file, and then confirms with the file name.
    /// Cancelling does nothing, and any exception, including one from GetRTF, is displayed rather
    /// than rethrown.
    /// </summary>
    internal void SaveToRTF()
    {
      try
      {
        using (System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog())
        {
          saveFileDialog.Filter = "RTF Files (*.rtf)|*.rtf";
          if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
          {
            // The false argument replaces the file instead of appending to it.
            using (StreamWriter streamReader = new StreamWriter(saveFileDialog.FileName, false, Encoding.Default))
            {
              streamReader.Write(GetRTF());
            }

            K2MessageBox.ShowMessage(KPRContainer.RootEditor.ParentHandle, DocumentDesignerResources.DocumentDesignerName,
                string.Format(DocumentDesignerResources.ExprortToRTFSucceeded, saveFileDialog.FileName), null, ModalWindowIconTypes.Information,
                new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
          }
        }
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
    }

    /// <summary>
    /// Clicking the button canvas runs the same dialog, write and confirmation sequence as
    /// SaveToRTF.
    /// </summary>
    private void _saveRTF_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {

      try
      {
        using (System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog())
        {
          saveFileDialog.Filter = "RTF Files (*.rtf)|*.rtf";
          if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
          {
            using (StreamWriter streamReader = new StreamWriter(saveFileDialog.FileName, false, Encoding.Default))
            {
              streamReader.Write(GetRTF());
            }

            K2MessageBox.ShowMessage(KPRContainer.RootEditor.ParentHandle, DocumentDesignerResources.DocumentDesignerName,
                string.Format(DocumentDesignerResources.ExprortToRTFSucceeded, saveFileDialog.FileName), null, ModalWindowIconTypes.Information,
                new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
          }
        }
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
    }

    /// <summary>
    /// A removed data or XML field takes its item out of the matching section, comparing GUIDs in
    /// braced "B" form. A removed executable item refreshes the DocumentActivity of its parent,
    /// passing in the item that is being removed.
    /// </summary>
    private void Process_ItemRemoving(object sender, ItemChangeEventArgs e)
    {
      //Data fields
      if (e.Item is Authoring.DataField)
      {
        foreach (Object oItem in _dataFieldsArea.Items)
        {
          if (oItem is DocumentDataField)
          {
            DocumentDataField dataField = oItem as DocumentDataField;
            if (dataField.DataField.Guid.ToString("B") == (e.Item as Authoring.DataField).Guid.ToString("B"))
            {
              // Returning right after Remove means the loop never moves on in a collection that
              // has just changed, which would throw.
              _dataFieldsArea.Items.Remove(dataField);
              return;
            }
          }
        }
      }
      //XML fields
      else if (e.Item is Authoring.XmlField)
      {
        foreach (Object oItem in _xmlFieldsArea.Items)
        {
          if (oItem is DocumentXMLField)
          {
            DocumentXMLField xmlField = oItem as DocumentXMLField;
            if (xmlField.XMLField.Guid.ToString("B") == (e.Item as Authoring.XmlField).Guid.ToString("B"))
            {
              _xmlFieldsArea.Items.Remove(xmlField);
              return;
            }
          }
        }
      }
      else if (e.Item is ExecutableItem)
      {

        // Items with no parent are skipped, and every activity control whose GUID matches the
        // parent is refreshed, not just the first.
        Authoring.ExecutableItem item = e.Item as Authoring.ExecutableItem;
        //Find the activity associated with the event
        foreach (Object oItem in this._activitiesArea.Items)
        {
          if (oItem is DocumentActivity)
          {
            DocumentActivity control = oItem as DocumentActivity;
            if (item.Parent != null)
            {
              if (control.Activity.Guid.ToString("B") == item.Parent.Guid.ToString("B"))
              {
                control.RefreshExecutableItems(item);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Routes a removed executable item by its parent's type: an activity parent refreshes the
    /// activities section and a line parent refreshes the lines section; any other parent is
    /// ignored.
    /// </summary>
    private void Process_AnyItemRemoving(object sender, ItemChangeEventArgs e)
    {
      if (e.Item is ExecutableItem)
      {
        Authoring.ExecutableItem item = e.Item as Authoring.ExecutableItem;
        if (item.Parent is Activity)
        {
          foreach (Object oItem in this._activitiesArea.Items)
          {
            if (oItem is DocumentActivity)
            {
              DocumentActivity control = oItem as DocumentActivity;
              if (control.Activity.Guid.ToString("B") == item.Parent.Guid.ToString("B"))
              {
                control.RefreshExecutableItems(item);
              }
            }
          }
        }
        else if (item.Parent is Line)
        {
          foreach (Object oItem in this._linesArea.Items)
          {
            if (oItem is DocumentLine)
            {
              DocumentLine control = oItem as DocumentLine;
              if (control.Line.Guid.ToString("B") == item.Parent.Guid.ToString("B"))
              {
                control.RefreshExecutableItems(item);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Adds a new data or XML field to its section. For a new executable item, it refreshes the
    /// parent activity's control with no argument, so that control rebuilds from its activity.
    /// </summary>
    private void Process_ItemAdded(object sender, ItemChangeEventArgs e)
    {
      //Data fields
      if (e.Item is Authoring.DataField)
      {
        _dataFieldsArea.AddDataField(e.Item as Authoring.DataField);
      }
      //XML fields
      else if (e.Item is Authoring.XmlField)
      {
        _xmlFieldsArea.AddXMLField(e.Item as Authoring.XmlField);
      }
      else if (e.Item is ExecutableItem)
      {
        Authoring.ExecutableItem item = e.Item as Authoring.ExecutableItem;
        //Find the activity associated with the event
        foreach (Object oItem in _activitiesArea.Items)
        {
          if (oItem is DocumentActivity)
          {
            DocumentActivity control = oItem as DocumentActivity;
            if (item.Parent != null)
            {
              if (control.Activity.Guid.ToString("B") == item.Parent.Guid.ToString("B"))
              {
                control.RefreshExecutableItems();
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Routes an added executable item to the control of its activity or line, as AnyItemRemoving
    /// does, but calls the refresh with no argument.
    /// </summary>
    private void Process_AnyItemAdded(object sender, ItemChangeEventArgs e)
    {
      if (e.Item is ExecutableItem)
      {
        Authoring.ExecutableItem item = e.Item as Authoring.ExecutableItem;
        if (item.Parent is Activity)
        {

          foreach (Object oItem in _activitiesArea.Items)
          {
            if (oItem is DocumentActivity)
            {
              DocumentActivity control = oItem as DocumentActivity;
              if (control.Activity.Guid.ToString("B") == item.Parent.Guid.ToString("B"))
              {
                control.RefreshExecutableItems();
              }
            }
          }

        }
        else if (item.Parent is Line)
        {
          foreach (Object oItem in this._linesArea.Items)
          {
            if (oItem is DocumentLine)
            {
              DocumentLine control = oItem as DocumentLine;
              if (control.Line.Guid.ToString("B") == item.Parent.Guid.ToString("B"))
              {
                control.RefreshExecutableItems();
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// This method converts a TextRange into a string, using the RTF dataformat
    /// </summary>
    /// <param name="textRange">The TextRange to convert</param>
    /// <returns>A string containing the TextRange in the RTF DataFormat</returns>
    internal static string ConvertTextRangeToDataFormat(TextRange textRange)
    {
      // RTF shortcut used by GetRTF.
      return ConvertTextRangeToDataFormat(textRange, DataFormats.Rtf);
    }

    /// <summary>
    /// This method converts a TextRange into a string, using a given dataformat
    /// </summary>
    /// <param name="textRange">The TextRange to convert</param>
    /// <param name="dataFormat">The DataFormat used to convert the TextRange</param>
    /// <returns>A string containing the TextRange in the specified DataFormat</returns>
    internal static string ConvertTextRangeToDataFormat(TextRange textRange, string dataFormat)
    {
      // Saves the range into memory in the requested format and reads it back as one string.
      using (MemoryStream memoryStream = new MemoryStream())
      {
        textRange.Save(memoryStream, dataFormat);
        // Without rewinding, the reader would start at the end of the stream and return an empty
        // string.
        memoryStream.Seek(0, SeekOrigin.Begin);
        using (StreamReader streamReader = new StreamReader(memoryStream))
        {
          return streamReader.ReadToEnd();
        }
      }
    }

    /// <summary>
    /// Returns one Arial black paragraph with the given size and weight, followed by
    /// lineBreaksAtEndOfTextCount empty paragraphs; a count of 2 gives three paragraphs, and zero
    /// or a negative count gives only the text paragraph.
    /// </summary>
    internal static List<Paragraph> GetParagrapfsFromText(string text, double fontSize, bool bold, int lineBreaksAtEndOfTextCount)
    {
      List<Paragraph> paragraphs = new List<Paragraph>();
      Paragraph paragraph = new Paragraph();
      paragraph.FontFamily = new FontFamily("Arial");
      paragraph.FontSize = fontSize;
      paragraph.FontWeight = bold ? FontWeights.Bold : FontWeights.Normal;
      paragraph.Foreground = Brushes.Black;
      paragraph.Inlines.Add(text);
      paragraphs.Add(paragraph);

      for (int i = 0; i < lineBreaksAtEndOfTextCount; i++)
      {
        paragraphs.Add(GetLineBreakParagraph());
      }

      return paragraphs;
    }

    /// <summary>
    /// An empty paragraph serves as a blank line in the exported document.
    /// </summary>
    internal static Paragraph GetLineBreakParagraph()
    {
      return new Paragraph();
    }


    /// <summary>
    /// Appends the paragraphs to the document in list order.
    /// </summary>
    internal static void AddParagrapfListToFlowDockBlocks(ref FlowDocument flowDoc, List<Paragraph> paragraphs)
    {
      foreach (Paragraph p in paragraphs)
      {
        flowDoc.Blocks.Add(p);
      }
    }

    /// <summary>
    /// Builds a FlowDocument from the sections whose header is checked, in a fixed order: process,
    /// activities then each activity item, lines then each line item, data fields, XML fields.
    /// Headers are asked for paragraphs with 0 and section items with 1, and blank paragraphs
    /// separate the parts.
    /// </summary>
    public string GetRTF()
    {
      FlowDocument flowDoc = new FlowDocument();

      if ((_processArea.Header as DocumentDesignerHeadingStackPanel).Checked)
      {
        foreach (Paragraph p in (this._processArea.Header as DocumentDesignerHeadingStackPanel).GetAllParagraphs(0))
        {
          flowDoc.Blocks.Add(p);
        }

        flowDoc.Blocks.Add(DocumentDesigner.GetLineBreakParagraph());
      }

      if ((_activitiesArea.Header as DocumentDesignerHeadingStackPanel).Checked)
      {
        foreach (Paragraph p in (this._activitiesArea.Header as DocumentDesignerHeadingStackPanel).GetAllParagraphs(0))
        {
          flowDoc.Blocks.Add(p);
        }

        flowDoc.Blocks.Add(DocumentDesigner.GetLineBreakParagraph());

        foreach (Object ob in this._activitiesArea.Items)
        {
          // Each item in the activities section is cast to DocumentDesignerTreeViewItem, so an
          // item of any other type would throw here.
          foreach (Paragraph p in ((DocumentDesignerTreeViewItem)ob).GetAllParagraphs(1))
          {
            flowDoc.Blocks.Add(p);
          }

          flowDoc.Blocks.Add(DocumentDesigner.GetLineBreakParagraph());
        }
      }

      if ((_linesArea.Header as DocumentDesignerHeadingStackPanel).Checked)
      {
        // The lines section starts with a blank paragraph of its own, which the activities section
        // does not have.
        flowDoc.Blocks.Add(DocumentDesigner.GetLineBreakParagraph());

        foreach (Paragraph p in (this._linesArea.Header as DocumentDesignerHeadingStackPanel).GetAllParagraphs(0))
        {
          flowDoc.Blocks.Add(p);
        }

        flowDoc.Blocks.Add(DocumentDesigner.GetLineBreakParagraph());

        foreach (Object ob in this._linesArea.Items)
        {
          foreach (Paragraph p in ((DocumentDesignerTreeViewItem)ob).GetAllParagraphs(1))
          {
            flowDoc.Blocks.Add(p);
          }

          flowDoc.Blocks.Add(DocumentDesigner.GetLineBreakParagraph());
        }

      }

      if ((_dataFieldsArea.Header as DocumentDesignerHeadingStackPanel).Checked)
      {
        flowDoc.Blocks.Add(DocumentDesigner.GetLineBreakParagraph());

        // In the field sections a blank paragraph follows every returned paragraph, not only each
        // field.
        foreach (Paragraph p in _dataFieldsArea.GetAllParagraphs(0))
        {
          flowDoc.Blocks.Add(p);
          flowDoc.Blocks.Add(DocumentDesigner.GetLineBreakParagraph());
        }
      }

      if ((_xmlFieldsArea.Header as DocumentDesignerHeadingStackPanel).Checked)
      {
        flowDoc.Blocks.Add(DocumentDesigner.GetLineBreakParagraph());

        foreach (Paragraph p in _xmlFieldsArea.GetAllParagraphs(0))
        {
          flowDoc.Blocks.Add(p);
          flowDoc.Blocks.Add(DocumentDesigner.GetLineBreakParagraph());
        }
      }

      // Serializes the whole document, from start to end, as RTF.
      return DocumentDesigner.ConvertTextRangeToDataFormat(new TextRange(flowDoc.ContentStart, flowDoc.ContentEnd));
    }

    /// <summary>
    /// Starts editing the lines heading only when the pointer is over the header, and marks the
    /// double-click handled.
    /// </summary>
    private void _linesArea_MyMouseDoubleClicked(object sender, MouseButtonEventArgs e)
    {
      if ((_linesArea.Header as DocumentDesignerHeadingStackPanel).IsMouseOver)
      {
        (_linesArea.Header as DocumentDesignerHeadingStackPanel).StartEditing();
        e.Handled = true;
      }
    }

    /// <summary>
    /// Same as the lines handler, for the activities heading.
    /// </summary>
    private void _actionsArea_MyMouseDoubleClicked(object sender, MouseButtonEventArgs e)
    {
      if ((_activitiesArea.Header as DocumentDesignerHeadingStackPanel).IsMouseOver)
      {
          (_activitiesArea.Header as DocumentDesignerHeadingStackPanel).StartEditing();
        e.Handled = true;
      }
    }

    /// <summary>
    /// Every header made in this file goes through this overload, so each gets a checkbox.
    /// </summary>
    internal static DocumentDesignerHeadingStackPanel CreateHeader(View view, string headerText, string descriptionText, string prefix, double prefixWidth, double fontSize, bool bold)
    {
      return CreateHeader(view, headerText, descriptionText, prefix, prefixWidth, fontSize, bold, true);
    }

    internal static DocumentDesignerHeadingStackPanel CreateHeader(View view, string headerText, string descriptionText, string prefix, double prefixWidth, double fontSize, bool bold, bool addCheckBox)
    {
      // The sixth constructor argument is passed as null.
      DocumentDesignerHeadingStackPanel stackPanel = new DocumentDesignerHeadingStackPanel(view, headerText, descriptionText, prefix, prefixWidth, null, fontSize, bold, addCheckBox);

      return stackPanel;
    }

    /// <summary>
    /// Adds a DocumentActivity for each process activity and loads its items, then adds a
    /// DocumentLine for each line and registers it with its start and finish activity controls.
    /// Activities must come first, because registering a line searches the activities section for
    /// them.
    /// </summary>
    private void AddItemsToDesigner()
    {

      //
      //Added the activities to the tree.
      foreach (Activity activity in this.View.Process.Activities)
      {
        DocumentActivity docAct = new DocumentActivity(this, activity, false);
        this._activitiesArea.Items.Add(docAct);
        // Items are loaded after the control is in the section.
        docAct.LoadItems();
      }

      //
      //Add the lines to the tree.
      foreach (Line line in this.View.Process.Lines)
      {
        DocumentLine docLine = new DocumentLine(this, line, false);
        this._linesArea.Items.Add(docLine);

        // A null old activity means the line is only added, to its start activity's list here and
        // its finish activity's list below.
        UpdateActivityStartLines(null, line.StartActivity, line);
        UpdateActivityFinishLines(null, line.FinishActivity, line);
      }
    }

    /// <summary>
    /// Keeps the tree in step with components added in the design surface: an activity gets a new
    /// DocumentActivity, and a line gets a DocumentLine plus registration with its start and finish
    /// activities. Other components are ignored.
    /// </summary>
    private void icgs_ComponentAdded(object sender, ComponentEventArgs e)
    {
      if (e.Component is Activity)
      {
        DocumentActivity docAct = new DocumentActivity(this, e.Component as Activity, false);
        this._activitiesArea.Items.Add(docAct);
      }
      else if (e.Component is Line)
      {
        DocumentLine docLine = new DocumentLine(this, e.Component as Line, false);
        this._linesArea.Items.Add(docLine);

        UpdateActivityStartLines(null, (e.Component as Line).StartActivity, e.Component as Line);
        UpdateActivityFinishLines(null, (e.Component as Line).FinishActivity, e.Component as Line);
      }
    }

    /// <summary>
    /// Removes the control whose GUID matches the component being removed. A line is first detached
    /// from its start and finish activities, while its own properties can still be read, and then
    /// removed. Returning straight after the removal keeps the loop off a changed collection.
    /// </summary>
    private void icgs_ComponentRemoving(object sender, ComponentEventArgs e)
    {
      if (e.Component is Activity)
      {
        //Find the item
        foreach (Object oItem in _activitiesArea.Items)
        {
          if (oItem is DocumentActivity)
          {
            DocumentActivity activity = oItem as DocumentActivity;
            if (activity.Activity.Guid.ToString("B") == (e.Component as Activity).Guid.ToString("B"))
            {
              _activitiesArea.Items.Remove(activity);
              return;
            }
          }
        }

      }
      else if (e.Component is Line)
      {
        //Find the item
        foreach (Object oItem in _linesArea.Items)
        {
          if (oItem is DocumentLine)
          {
            DocumentLine line = oItem as DocumentLine;
            if (line.Line.Guid.ToString("B") == (e.Component as Line).Guid.ToString("B"))
            {
              // A null new activity means the line is only removed.
              this.UpdateActivityStartLines(line.Line.StartActivity, null, line.Line);
              this.UpdateActivityFinishLines(line.Line.FinishActivity, null, line.Line);

              _linesArea.Items.Remove(line);
              return;
            }
          }
        }
      }
    }

    /// <summary>
    /// Refits the designer only while the view is enabled, with margins of 30 wide and 60 high and
    /// the same 200 raise as Loaded. Example: a new width of 180 gives 150, which is under 200, so
    /// Width is 170; a height of 1000 gives Height 940. The base receives the values after any
    /// raise, for example 200 instead of 180.
    /// </summary>
    public override void OnContainerSizeChanged(Double newWidth, Double newHeight)
    {
      if (this.View.IsEnabled)
      {
        if (newWidth > 30)
        {
          if (newWidth - 30 < 200)
            newWidth = 200;

          Width = newWidth - 30;
        }

        if (newHeight > 60)
        {
          if (newHeight - 60 < 200)
            newHeight = 200;

          Height = newHeight - 60;
        }

        KPRContainer.Width = Width;
        KPRContainer.Height = Height;
        _allContainer.Width = Width;
        _allContainer.Height = Height;
        _allContainer.UpdateWidths();
        _contentHasBeenSized = true;
      }

      base.OnContainerSizeChanged(newWidth, newHeight);
    }

    #endregion Methods

    /// <summary>
    /// When disposing, it unhooks everything CreateDocumentDesigner, the constructor and
    /// OnKPRContainerSet attached, including the process header handlers, disposes section contents
    /// and field areas, and then clears the references. The base Dispose runs in both cases.
    /// </summary>
    protected override void Dispose(bool disposing)
    {

      if (disposing)
      {
        this.Loaded -= DocumentDesigner_Loaded;

        if (_chjaldaVexEnabled != null)
        {
          _chjaldaVexEnabled.Checked -= _chjaldaVexEnabled_Checked;
          _chjaldaVexEnabled.Unchecked -= _chjaldaVexEnabled_Unchecked;
        }

        if (_allContainer != null)
        {
          _allContainer.MyMouseWheel -= _allContainer_MyMouseWheel;
        }

        if (this._processArea != null)
        {
          DocumentDesignerHeadingStackPanel header = this._processArea.Header as DocumentDesignerHeadingStackPanel;
          header.HeadingChanged -= processName_HeadingChanged;
          header.DescriptionChanged -= processName_DescriptionChanged;
          header.TextboxAdded -= processName_TextboxAdded;
          header.ImageAdded -= processName_ImageAdded;
          this._processArea.MyMouseDoubleClicked -= process_MyMouseDoubleClicked;
        }

        if (_activitiesArea != null)
        {
          DocumentDesignerHeadingStackPanel header = _activitiesArea.Header as DocumentDesignerHeadingStackPanel;
          header.HeadingChanged -= ActivitiesHeadingChanged;
          header.DescriptionChanged -= ActivitiesDescriptionChanged;
          header.TextboxAdded -= DocumentDesigner_ActivitiesTextboxAdded;
          header.ImageAdded -= DocumentDesigner_ActivitiesImageAdded;
          _activitiesArea.MyMouseDoubleClicked -= _actionsArea_MyMouseDoubleClicked;

          foreach (Object oItem in _activitiesArea.Items)
          {
            if (oItem is System.IDisposable)
              ((System.IDisposable)oItem).Dispose();
          }
        }

        if (_linesArea != null)
        {
          DocumentDesignerHeadingStackPanel header = _linesArea.Header as DocumentDesignerHeadingStackPanel;
          header.HeadingChanged -= LinesHeadingChanged;
          header.DescriptionChanged -= LinesDescriptionChanged;
          header.TextboxAdded -= DocumentDesigner_LinesTextboxAdded;
          header.ImageAdded -= DocumentDesigner_LinesImageAdded;
          _linesArea.MyMouseDoubleClicked -= _linesArea_MyMouseDoubleClicked;


          foreach (Object oItem in _linesArea.Items)
          {
            if (oItem is System.IDisposable)
              ((System.IDisposable)oItem).Dispose();
          }

          _linesArea.Items.Clear();
        }

        if (_saveRTF != null)
        {
          _saveRTF.MouseLeftButtonDown -= _saveRTF_MouseLeftButtonDown;
        }

        if (View != null)
        {
          if (View.Site != null)
          {
            System.ComponentModel.Design.IComponentChangeService changeService = View.Site.GetService(typeof(System.ComponentModel.Design.IComponentChangeService)) as System.ComponentModel.Design.IComponentChangeService;
            if (changeService != null)
            {
              changeService.ComponentAdded -= icgs_ComponentAdded;
              changeService.ComponentRemoving -= icgs_ComponentRemoving;
            }
          }

          if (View.Process != null)
          {
            View.Process.ItemAdded -= Process_ItemAdded;
            View.Process.ItemRemoving -= Process_ItemRemoving;
            View.Process.PropertyChanged -= Process_PropertyChanged;
            View.Process.AnyItemAdded -= Process_AnyItemAdded;
            View.Process.AnyItemRemoving -= Process_AnyItemRemoving;
          }

          View.Delete -= View_Delete;
        }

        if (_dataFieldsArea != null)
        {
          _dataFieldsArea.Dispose();
        }

        if (_xmlFieldsArea != null)
        {
          _xmlFieldsArea.Dispose();
        }

        // The references are dropped only after every unsubscription above, since those steps read
        // these fields.
        _activitiesArea = null;
        _allContainer = null;
        _chjaldaVexEnabled = null;
        _dataFieldsArea = null;
        _linesArea = null;
        _processArea = null;
        _saveRTF = null;
        _xmlFieldsArea = null;
        _component = null;
      }

      base.Dispose(disposing);
    }

    /// <summary>
    /// Callers here pass exactly one of oldActivity and newActivity. The scan updates the
    /// start-lines area of the first activity control whose GUID matches, removing or adding the
    /// line, and then stops.
    /// </summary>
    internal void UpdateActivityStartLines(Activity oldActivity, Activity newActivity, Line line)
    {
      foreach (Object oItem in _activitiesArea.Items)
      {
        if (oItem is DocumentActivity)
        {
          DocumentActivity control = oItem as DocumentActivity;
          if (oldActivity != null)
          {
            if (control.Activity.Guid.ToString("B") == oldActivity.Guid.ToString("B"))
            {
              control.DocumentStartLinesArea.RemoveLineFromStartActivities(line);
              return;
            }
          }

          if (newActivity != null)
          {
            if (control.Activity.Guid.ToString("B") == newActivity.Guid.ToString("B"))
            {
              control.DocumentStartLinesArea.AddLineToStartActivities(line);
              return;
            }
          }
        }
      }
    }

    /// <summary>
    /// Same scan as UpdateActivityStartLines, applied to the finish-lines area of the matching
    /// activity control.
    /// </summary>
    internal void UpdateActivityFinishLines(Activity oldActivity, Activity newActivity, Line line)
    {
      foreach (Object oItem in _activitiesArea.Items)
      {
        if (oItem is DocumentActivity)
        {
          DocumentActivity control = oItem as DocumentActivity;

          if (oldActivity != null)
          {
            if (control.Activity.Guid.ToString("B") == oldActivity.Guid.ToString("B"))
            {
              control.DocumentFinishLinesArea.RemoveLineFromFinishActivities(line);
              return;
            }
          }

          if (newActivity != null)
          {
            if (control.Activity.Guid.ToString("B") == newActivity.Guid.ToString("B"))
            {
              control.DocumentFinishLinesArea.AddLineToFinishActivities(line);
              return;
            }
          }
        }
      }
    }

    /// <summary>
    /// Passes the tree's wheel events on to the root editor.
    /// </summary>
    private void _allContainer_MyMouseWheel(object sender, MouseWheelEventArgs e)
    {
      KPRContainer.RootEditor.DoMouseWheelEvent(e);
    }

    /// <summary>
    /// Wheel events over the designer itself also reach the root editor after the base handling.
    /// </summary>
    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
      base.OnMouseWheel(e);
      KPRContainer.RootEditor.DoMouseWheelEvent(e);
    }
  }
}
