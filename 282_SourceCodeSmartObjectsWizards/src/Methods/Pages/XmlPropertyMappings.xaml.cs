/*
 * Edits the table that maps XML paths to bindings for one XML service object property or one XML
 * method parameter, as a wizard page whose list view is bound to the caller's DataTable. Each
 * constructor stores the target, the shared temp property and parameter lists and the method, then
 * Initialize copies the rows so the caller can put them back on cancel. The add, edit, delete,
 * create-all and auto-map handlers change rows in place. Add and edit open an XmlMapping page in a
 * modal window and copy its choices into a row when its OKClicked event fires. Rows are keyed by
 * the raw XPath in propsystemname, and the Window setter must be called before any handler that
 * shows a dialog or message.
 */
using System;
using System.Data;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using SourceCode.Workflow.WizardFramework;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Wizards;
using SourceCode.SmartObjects.Wizards.Methods;
using SourceCode.SmartObjects.Wizards.Methods.Resources;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework.Controls;
using System.Windows.Controls.Primitives;
using SourceCode.Common;
using SourceCode.SmartObjects.Wizards.Properties;
using SourceCode.SmartObjects.Management;

namespace SourceCode.SmartObjects.Wizards.Methods.Pages
{
    /// <summary>
    /// Interaction logic for XmlPropertyMappings.xaml
    /// </summary>
    public partial class XmlPropertyMappings : WizardPage
    {
        #region Fields

        /// <summary>
        /// Parent modal window. Its WindowHandle owns every message box and child dialog opened
        /// here, so it must be set before any handler that shows one runs.
        /// </summary>
        private ModalWindow _window;
        /// <summary>
        /// Set when the page edits an XML property; each constructor nulls the other target.
        /// Handlers test _xmlProp to choose between property and parameter behaviour.
        /// </summary>
        private XmlServiceObjectProperty _xmlProp;
        private XmlServiceObjectMethodParameter _xmlParam;
        private XmlServiceObjectProperty _mappedXmlProp; //the new prop that was created to map to the xml prop
        /// <summary>
        /// Lists passed in by the caller and shared with every XmlMapping page built here.
        /// Create-all appends new definitions to them, and the uniqueness helpers compare names
        /// against them.
        /// </summary>
        private List<SmartPropertyDefinition> _tempProperties;
        private List<SmartMethodParameterDefinition> _tempParameters;
        /// <summary>
        /// Editor page that is open or was last built. Add_Mapping releases its editor after the
        /// dialog closes. Edit, create-all and auto-map leave theirs here until it is replaced or
        /// Dispose runs.
        /// </summary>
        private XmlMapping _mapping;
        private SmartMethodDefinition _method;
        /// <summary>
        /// Table bound to listView1 and returned by XmlMappings. Its columns are propname (dotted
        /// display path), propsystemname (raw XPath, the lookup key), propboundtosystemname,
        /// propboundtoname, boundtosodef (the name prefix that marks the binding kind) and
        /// xmlmappingtype.
        /// </summary>
        private DataTable _xmlMappings;
        /// <summary>
        /// Separate copy of the rows as they stood when Initialize ran; no edit on this page
        /// changes it.
        /// </summary>
        private DataTable _origxmlMappings;
        /// <summary>
        /// Dialog opened by Add_Mapping. It is disposed and cleared as soon as Show returns.
        /// </summary>
        private ModalWindow _propWindow;
        /// <summary>
        /// Passed to every XmlMapping page created here; the parameter constructor forces it to
        /// false.
        /// </summary>
        private bool _isAdvancedMethodMode;
        #endregion Fields

        #region Constructors

        #region XmlPropertyMappings

        /// <summary>
        /// Constructor that takes an xmlprop
        /// </summary>
        /// <param name="xmlmappings"></param>
        /// <param name="tempProperties"></param>
        /// <param name="tempParameters"></param>
        /// <param name="method"></param>
        public XmlPropertyMappings(DataTable xmlMappings, XmlServiceObjectProperty xmlProp, List<SmartPropertyDefinition> tempProperties, List<SmartMethodParameterDefinition> tempParameters, SmartMethodDefinition method, bool isAdvancedMethodMode)
        {
            // _xmlMappings must be assigned before Initialize, which copies the table and binds it
            // to the list view.
            _xmlProp = xmlProp;
            _xmlParam = null;
            _xmlMappings = xmlMappings;
            _tempParameters = tempParameters;
            _tempProperties = tempProperties;
            _method = method;
            Initialize();
            // The title puts the property's display name into a resource format string, so xmlProp
            // must not be null.
            TitleBarContent = string.Format(System.Globalization.CultureInfo.InvariantCulture, SourceCode.SmartObjects.Wizards.Methods.Resources.Resource.XmlPropMapHead, xmlProp.Metadata.DisplayName);
            // Assigned after Initialize, which does not read it; only XmlMapping pages created
            // later use it.
            _isAdvancedMethodMode = isAdvancedMethodMode;
        }
        #endregion XmlPropertyMappings

        #region XmlPropertyMappings

        /// <summary>
        /// Constructor that takes an xmlparam
        /// </summary>
        /// <param name="tempProperties"></param>
        /// <param name="tempParameters"></param>
        /// <param name="method"></param>
        public XmlPropertyMappings(DataTable xmlMappings, XmlServiceObjectMethodParameter xmlParam, List<SmartPropertyDefinition> tempProperties, List<SmartMethodParameterDefinition> tempParameters, SmartMethodDefinition method)
        {
            // Parameter variant. It follows the same order as the property constructor, with
            // advanced mode fixed to false.
            _xmlParam = xmlParam;
            _xmlProp = null;
            _xmlMappings = xmlMappings;
            _tempParameters = tempParameters;
            _tempProperties = tempProperties;
            _method = method;
            Initialize();
            TitleBarContent = string.Format(System.Globalization.CultureInfo.InvariantCulture, SourceCode.SmartObjects.Wizards.Methods.Resources.Resource.XmlPropMapHead, xmlParam.Metadata.DisplayName);
            _isAdvancedMethodMode = false;
        }
        #endregion XmlPropertyMappings

        #endregion Constructors

        #region Properties

        #region Window 

        /// <summary>
        /// Sets the window to a given modal window
        /// </summary>
        internal ModalWindow Window
        {
            // Write-only. Handlers read _window.WindowHandle, so this must be set before the page
            // is used.
            set
            {
                _window = value;
            }
        }
        #endregion Window

        #region XmlMappings

        /// <summary>
        /// Returns the xmlMappings datatable
        /// </summary>
        internal DataTable XmlMappings
        {
            // Returns the live table, including every edit made on this page.
            get
            {
                return _xmlMappings;
            }
        }
        #endregion XmlMappings

        #region OrigXmlMappings

        /// <summary>
        /// Returns the orginal xmlMappings datatable, used if cancel is clicked
        /// </summary>
        internal DataTable OrigXmlMappings
        {
            // Built once in Initialize and disposed with the page, so a caller must read it before
            // Dispose.
            get
            {
                return _origxmlMappings;
            }
        }
        #endregion xmlOrigMappings

        #region TempProperties

        /// <summary>
        /// ReadOnly TempProperties
        /// </summary>
        internal List<SmartPropertyDefinition> TempProperties
        {
            // The same list instance passed in, including any properties CreateAll_Mappings
            // appended.
            get
            {
                return _tempProperties;
            }
        }
        #endregion TempProperties

        #region TempParameters

        /// <summary>
        /// ReadOnly TempParameters
        /// </summary>
        internal List<SmartMethodParameterDefinition> TempParameters
        {
            get
            {
                return _tempParameters;
            }
        }
        #endregion TempParameters

        #endregion Properties

        #region Methods

        #region Dispose

        /// <summary>
        /// Disposes all the fields
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Owned objects are released only on explicit disposal; the fields are cleared in
            // either case.
            if (disposing)
            {
                if (_mapping != null)
                {
                    // Both handlers are detached because an edit attaches _mappingEdit_OKClicked
                    // while an add attaches _mapping_OKClicked. A new delegate to the same method
                    // on the same instance compares equal, so the removal matches.
                    _mapping.OKClicked -= new XmlMapping.OnOKClicked(_mapping_OKClicked);
                    _mapping.OKClicked -= new XmlMapping.OnOKClicked(_mappingEdit_OKClicked);
                    _mapping.Dispose();
                }
                // Only the copy made in Initialize is cleared and disposed; _xmlMappings just
                // loses its reference.
                if (_origxmlMappings != null)
                {
                    _origxmlMappings.Rows.Clear();
                    _origxmlMappings.Dispose();
                }
                if (_propWindow != null)
                {
                    _propWindow.Dispose();
                }
            }
            // References are dropped even when disposing is false.
            _window = null;
            _xmlProp = null;
            _xmlParam = null;
            _mappedXmlProp = null;
            _tempProperties = null;
            _tempParameters = null;
            _mapping = null;
            _method = null;
            _xmlMappings = null;
            _origxmlMappings = null;
            _propWindow = null;
            base.Dispose(disposing);
        }
        #endregion Dispose

        #region IsValidMappings

        /// <summary>
        /// Checks if all the XmlMappings have been mapped correctly
        /// </summary>
        /// <returns></returns>
        internal bool IsValidMappings()
        {
            // Returns true for every table state; no row is inspected.
            return true;
        }
        #endregion IsValidMappings

        #region Initialize

        /// <summary>
        /// Initializes all components to the correct state
        /// </summary>
        private void Initialize()
        {
            // Help topic index for this page.
            PageHelpIndex = "42007";
            // InitializeComponent must run before any named control is touched.
            InitializeComponent();
            // InitializeResources dims Remove All and disables Delete All. The next block turns
            // them back on when the table already has rows.
            InitializeResources();
            if (_xmlMappings != null && _xmlMappings.Rows.Count > 0)
            {
                RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAll, ImageFormat.Gif);
                DeleteAllButton.IsEnabled = true;
            }
            _origxmlMappings = null;
            // Clone copies only the schema, so each row is rebuilt value by value below. The copy
            // then holds its own DataRow objects, which later edits to _xmlMappings leave alone.
            _origxmlMappings = _xmlMappings.Clone();
            for (int i = 0; i < _xmlMappings.Rows.Count; i++)
            {
                DataRow newRow = _origxmlMappings.NewRow();
                for (int j = 0; j < _xmlMappings.Columns.Count; j++)
                {
                    newRow[j] = _xmlMappings.Rows[i][j];
                }
                _origxmlMappings.Rows.Add(newRow);
            }            
            // Binding the list view to the table makes rows that handlers add, change or remove
            // show at once.
            listView1.DataContext = _xmlMappings;
            InfoBarContent = SourceCode.SmartObjects.Wizards.Methods.Resources.Resource.XmlPropertyMappingsInfo;
        }
        #endregion Initialize

        #region InitializeResources

        /// <summary>
        /// Initializes all resources
        /// </summary>
        private void InitializeResources()
        {
            // Edit and Remove start dimmed and disabled until a row is selected; Create All and
            // Auto Map are always available.
            AddImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.Add, ImageFormat.Gif);
            EditImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.EditDim, ImageFormat.Gif);
            RemoveImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveDim, ImageFormat.Gif);
            DeleteButton.IsEnabled = false;
            EditButton.IsEnabled = false;
            RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAllDim, ImageFormat.Gif);
            DeleteAllButton.IsEnabled = false;
            CreateAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.CreateAll, ImageFormat.Gif);
            CreateAllButton.IsEnabled = true;
            AutoMap.IsEnabled = true;
            AutoMapImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.Automap, ImageFormat.Gif);
            ParamAdd.Content = Resource.ParamAdd;
            ParamEdit.Content = Resource.ParamEdit;
            ParamRemove.Content = Resource.ParamRemove;
            ParamRemoveAll.Content = Resource.ParamRemoveAll;
            CreateAll.Content = Resource.PropCreateAll;

            // The GridView must have at least two columns: the XML path and the bound-to target.
            GridView gridView = (GridView)listView1.View;
            gridView.Columns[0].Header = Resource.XmlPath;
            gridView.Columns[1].Header = Resource.BoundTo;

            // Single selection lets Edit and Delete act on SelectedItem alone.
            listView1.SelectionMode = SelectionMode.Single;
        }
        #endregion InitializeResources

        #region ShowMapping

        /// <summary>
        /// Shows an XmlMapping to the ListView
        /// </summary>
        /// <param name="mapping"></param>
        private void ShowMapping(SourceCode.SmartObjects.Authoring.Mapping mapping, DataRow row)
        {
            // Fills a row from an authoring Mapping rather than from the open editor; the raw
            // XPath becomes the row key.
            row["propsystemname"] = mapping.XPath;
            string xPath;
            xPath = mapping.XPath;
            // Turns the XPath, which must not be empty, into a dotted display path.
            // "/Order/Item/text()" drops its first character to give "Order/Item/text()". "text()"
            // is found at 11, so Remove(10) cuts the slash before it, leaving "Order/Item".
            // Slashes then become dots: "Order.Item". The same steps recur wherever propname is
            // set.
            xPath = xPath.Substring(1, xPath.Length - 1);
            if (xPath.IndexOf("text()") > -1)
            {
                xPath = xPath.Remove(xPath.IndexOf("text()") - 1);
            }
            xPath = xPath.Replace('/', '.'); 
            row["propname"] = xPath;

            // Property and Parameter mappings both take the display name from the SmartObject's
            // Properties collection. Both set boundtosodef to the SmartObject display name plus ":
            // ".
            switch (mapping.MappingType)
            {
                case PropertyMappingType.Property:
                    row["propboundtosystemname"] = mapping.Name;
                    row["propboundtoname"] = _method.SmartObjectDefinition.Properties[mapping.Name].Metadata.DisplayName;
                    row["boundtosodef"] = _method.SmartObjectDefinition.Metadata.DisplayName + ": ";
                    break;
                case PropertyMappingType.Parameter:
                    row["propboundtosystemname"] = mapping.Name;
                    row["propboundtoname"] = _method.SmartObjectDefinition.Properties[mapping.Name].Metadata.DisplayName;
                    row["boundtosodef"] = _method.SmartObjectDefinition.Metadata.DisplayName + ": ";
                    break;
                // System and Value cases read the name from the editor held in _mapping, so
                // _mapping must be set when these cases run; boundtosodef is left as it was.
                case PropertyMappingType.System:
                    row["propboundtosystemname"] = _mapping.Name;
                    row["propboundtoname"] = _mapping.Name;
                    break;
                case PropertyMappingType.Value:
                    row["propboundtosystemname"] = _mapping.Name;
                    row["propboundtoname"] = _mapping.Name;
                    break;
            }
        }
        #endregion ShowMapping

        #region ShowXmlMapping

        /// <summary>
        /// Shows an XmlPropertyMapping
        /// </summary>
        /// <param name="mapping"></param>
        private void ShowXmlMapping(DataRow row)
        {
            // Copies the open editor's current choices into row; _mapping must be the editor whose
            // OK was clicked.
            string xPath = _mapping.XPath;
            xPath = xPath.Substring(1, xPath.Length - 1);
            if (xPath.IndexOf("text()") > -1)
            {
                xPath = xPath.Remove(xPath.IndexOf("text()") - 1);
            }
            xPath = xPath.Replace('/', '.');  
            row["propname"] = xPath;
            row["propsystemname"] = _mapping.XPath;
            // The XML mapping type is stored as the combo's SelectedValue; Edit_Mapping later
            // passes it back to SetCurrentMapping.
            row["xmlmappingtype"] = _mapping.XmlMappingTypeCombo.SelectedValue;
            // The switch compares the mapping type combo's SelectedValue as a string. A value
            // matching none of the four cases leaves the binding columns unchanged.
            switch (_mapping.MappingTypeCombo.SelectedValue.ToString())
            {
                case "Property":
                    row["propboundtosystemname"] = _mapping.SOPropertyCombo.SelectedValue;
                    row["propboundtoname"] = _mapping.SOPropertyCombo.Text;
                    // Edit_Mapping searches for the SmartObject display name followed by ":" to
                    // reopen this row as a Property mapping.
                    row["boundtosodef"] = _method.SmartObjectDefinition.Metadata.DisplayName + ": ";
                    break;
                case "Parameter":
                    row["propboundtosystemname"] = _mapping.SOParameterCombo.SelectedValue;
                    row["propboundtoname"] = _mapping.SOParameterCombo.Text;
                    // Parameter rows carry the method display name instead, which Edit_Mapping
                    // tests second.
                    row["boundtosodef"] = _method.Metadata.DisplayName + ": ";
                    break;
                // System and Value rows do not write boundtosodef. A row whose prefix names
                // neither the SmartObject nor the method reopens in Edit_Mapping as a Value
                // mapping.
                case "System":
                    row["propboundtosystemname"] = _mapping.SystemCombo.SelectedValue;
                    row["propboundtoname"] = _mapping.SystemCombo.Text;
                    break;
                case "Value":
                    // Value mappings store the literal text in both the system-name and
                    // display-name columns.
                    row["propboundtosystemname"] = _mapping.ValueText;
                    row["propboundtoname"] = _mapping.ValueText;
                    break;
            }
        }
        #endregion ShowXmlMapping

        #region GetUniqueDisplayName

        /// <summary>
        /// Returns a unique System Name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private string GetUniqueDisplayName(string name)
        {
            // Adds or raises a "(n)" suffix until the name is free, checking first the
            // SmartObject's property and parameter display names. If "Item" is taken it becomes
            // "Item(1)". "Total(3)" has "(" at 5 and ")" at 7; the "3" between them parses, so it
            // becomes "Total(4)". Each rename recurses, so the returned name has passed every
            // check.
            if (_method.SmartObjectDefinition.Properties.ContainsDisplayName(name) || _method.SmartObjectDefinition.CheckForParameterDisplayName(name))
            {
                int val;
                int openParan = name.LastIndexOf('(');
                int closeParan = name.LastIndexOf(')');
                if (openParan > -1 && closeParan > openParan && name.Length >= 2 && int.TryParse(name.Substring(openParan + 1, closeParan - openParan - 1), out val))
                {
                    val = val + 1;
                    name = name.Substring(0, openParan) + "(" + val + ")";
                    name = GetUniqueDisplayName(name);
                }
                else
                {
                    // When the text between the last parentheses is not a number, or there are
                    // none, "(1)" is appended, so "Item(a)" becomes "Item(a)(1)".
                    name = name + "(1)";
                    name = GetUniqueDisplayName(name);
                }
            }
            // Then compares case-insensitively against the pending temp properties; temp
            // parameters are not consulted here. The recursive call rechecks every list with the
            // new name, so the loop stops after the first clash.
            for (int i = 0; i < _tempProperties.Count; i++)
            {
                if (((SmartPropertyDefinition)_tempProperties[i]).Metadata.DisplayName.ToLower() == name.ToLower())
                {
                    int val;
                    int openParan = name.LastIndexOf('(');
                    int closeParan = name.LastIndexOf(')');
                    if (openParan > -1 && closeParan > openParan && name.Length >= 2 && int.TryParse(name.Substring(openParan + 1, closeParan - openParan - 1), out val))
                    {
                        val = val + 1;
                        name = name.Substring(0, openParan) + "(" + val + ")";
                        name = GetUniqueDisplayName(name);
                        break;
                    }
                    else
                    {
                        name = name + "(1)";
                        name = GetUniqueDisplayName(name);
                        break;
                    }
                }
            }
            return name;
        }
        #endregion CheckSystemName

        #region TraverseTree

        /// <summary>
        /// Recursively gets the XPath's from the Tree, where its a TextNode
        /// </summary>
        /// <param name="treeView"></param>
        /// <param name="paths"></param>
        private void TraverseTree(TreeViewItem treeView, List<string> paths)
        {
            // Depth-first walk that collects the paths of leaf items only, in tree order; inner
            // nodes add nothing themselves.
            int i;
            if (treeView.Items.Count > 0)
            {
                for (i = 0; i < treeView.Items.Count; i++)
                {
                    TraverseTree((TreeViewItem)treeView.Items[i], paths);
                }
            }
            else
            {
                // A leaf whose header is not a DockPanel is skipped. The panel needs at least two
                // children, because index 1 is read first. The path is taken from the second
                // child's ToolTip when that child is a TextBlock, otherwise from the first
                // child's.
                DockPanel pan = treeView.Header as DockPanel;
                if (pan != null)
                {
                    TextBlock text = pan.Children[1] as TextBlock;
                    if (text == null)
                    {
                        text = pan.Children[0] as TextBlock;
                    }
                    paths.Add(text.ToolTip.ToString());
                }
            }
            return;
        }
        #endregion TraverseTree

        #region MouseDownCLick

        /// <summary>
        /// Handles the Return or Delete Key Press
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Preview_KeyDown(object sender, KeyEventArgs e)
        {
            // Return opens the editor and Delete asks to remove the row; both do nothing without a
            // selection. e.Handled is not set for either key.
            if (e.Key == Key.Return)
            {
                Edit_Mapping(sender, e);
            }
            else if (e.Key == Key.Delete)
            {
                Delete_Mapping(sender, e);
            }
        }
        #endregion MouseDownClick

        #region ListView_SelectionChanged

        /// <summary>
        /// Handles what bitmap to display when the selection is changed/
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListView_SelectionChanged(object sender, EventArgs e)
        {
            // Only enables Edit and Remove. Clearing the selection does not dim them again; that
            // happens only in the delete handlers, once the table is empty.
            if (listView1.SelectedIndex > -1)
            {
                EditImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.Edit, ImageFormat.Gif);
                RemoveImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.Remove, ImageFormat.Gif);
                DeleteButton.IsEnabled = true;
                EditButton.IsEnabled = true;
            }
        }
        #endregion ListView_SelectionChanged

        #region Event Handlers

        #region Add_Mapping

        /// <summary>
        /// Shows the XmlMapping page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Add_Mapping(object sender, EventArgs e)
        {
            // Builds a fresh editor for each add. The property page starts with a Property binding
            // and the parameter page with a Parameter binding, both with empty XPath and target
            // and "Text" as the XML mapping type.
            if (_xmlProp != null)
            {
                _mapping = new XmlMapping(_xmlProp, _tempProperties, _tempParameters, _method, _isAdvancedMethodMode);
                _mapping.SetCurrentMapping("", "", "Property", "Text");
            }
            else
            {
                _mapping = new XmlMapping(_xmlParam, _tempProperties, _tempParameters, _method, _isAdvancedMethodMode);
                _mapping.SetCurrentMapping("", "", "Parameter", "Text");
            }
            // The tree is built before the dialog shows the page.
            _mapping.InitializeTree();
            // The dialog is sized to the editor page and opened against _window's handle.
            _propWindow = (ModalWindow)ModalWindow.ShowModalWindow(_window.WindowHandle, _mapping, new Size(_mapping.Width, _mapping.Height), false);
            _propWindow.SetTitle(SourceCode.SmartObjects.Wizards.Methods.Resources.Resource.AddXmlPropMapping);
            _mapping.Window = _propWindow;
            // OKClicked is attached before Show, so an OK inside the dialog runs
            // _mapping_OKClicked. It is detached after Show returns and before the editor is
            // disposed, leaving _propWindow and _mapping null again.
            _mapping.OKClicked += new XmlMapping.OnOKClicked(_mapping_OKClicked);
            _propWindow.Show();
            _propWindow.Dispose();
            _propWindow = null;
            _mapping.OKClicked -= new XmlMapping.OnOKClicked(_mapping_OKClicked);
            _mapping.Dispose();
            _mapping = null;
        }
        #endregion Add_Mapping

        #region _mapping_OKClicked

        /// <summary>
        /// Handles an OK being clicked on the map page
        /// </summary>
        private void _mapping_OKClicked()
        {
            // Looks for a row with the same raw XPath. Single quotes are doubled so the value
            // stays one literal inside the DataTable filter: "/a'b" becomes propsystemname
            // ='/a''b'.
            if (_xmlMappings.Select("propsystemname ='" + _mapping.XPath.Replace("'", "''") + "'").Length == 0)
            {
                // No duplicate: a new row is filled from the editor and added. Remove All is
                // enabled because the table now has at least one row.
                DataRow row = _xmlMappings.NewRow();
                ShowXmlMapping(row);
                _xmlMappings.Rows.Add(row);
                if (_xmlMappings != null && _xmlMappings.Rows.Count > 0)
                {
                    RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAll, ImageFormat.Gif);
                    DeleteAllButton.IsEnabled = true;
                }
            }
            else
            {
                // Duplicate XPath: the warning shows the dotted path. OK overwrites the first
                // matching row in place; Cancel leaves the table unchanged and drops the editor's
                // choices.
                ModalWindowButtonTypes[] buttons = new ModalWindowButtonTypes[2];
                buttons[0] = ModalWindowButtonTypes.OK;
                buttons[1] = ModalWindowButtonTypes.Cancel;
                string xPath = _mapping.XPath;
                xPath = xPath.Substring(1, xPath.Length - 1);
                if (xPath.IndexOf("text()") > -1)
                {
                    xPath = xPath.Remove(xPath.IndexOf("text()") - 1);
                }
                xPath = xPath.Replace('/', '.');  
                if (ModalWindow.ShowMessage(_window.WindowHandle, ModalWindowIconTypes.Warning, SourceCode.SmartObjects.Wizards.Methods.Resources.Resource.WarningHead, string.Format(System.Globalization.CultureInfo.InvariantCulture, SourceCode.SmartObjects.Wizards.Methods.Resources.Resource.AlreadyXmlMappingMessage, xPath), buttons) == ModalWindowButtonTypes.OK)
                {
                    // The filter is run again because the first result was only counted.
                    DataRow[] rows = _xmlMappings.Select("propsystemname ='" + _mapping.XPath.Replace("'", "''") + "'");
                    ShowXmlMapping(rows[0]);
                    if (_xmlMappings != null && _xmlMappings.Rows.Count > 0)
                    {
                        RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAll, ImageFormat.Gif);
                        DeleteAllButton.IsEnabled = true;
                    }
                }
            }
        }
        #endregion _mapping_OKClicked

        #region ListView1_DoubleClick

        private void ListView1_DoubleClick(object sender, MouseEventArgs e)
        {
            // Ignores double-clicks with nothing selected. Only an OriginalSource that is a
            // Border, TextBlock or CheckBox opens the editor, and a Border painted with a
            // LinearGradientBrush does not.
            if (listView1.SelectedIndex > -1)
            {
                if (e.OriginalSource is Border || e.OriginalSource is TextBlock || e.OriginalSource is CheckBox)
                {
                    if (!(e.OriginalSource is Border) || !(((Border)e.OriginalSource).Background is LinearGradientBrush))
                    {
                        Edit_Mapping(sender, e);
                    }
                }
            }
        }
        #endregion ListView1_DoubleClick

        #region Edit_Mapping

        /// <summary>
        /// Creates an XmlMapping Page with the correct data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Edit_Mapping(object sender, EventArgs e)
        {
            // Any editor left in _mapping, for example from create-all or an earlier edit, has its
            // edit handler detached and is disposed before a new one is built.
            if (listView1.SelectedIndex > -1)
            {
                if (_mapping != null)
                {
                    _mapping.OKClicked -= new XmlMapping.OnOKClicked(_mappingEdit_OKClicked);
                    _mapping.Dispose();
                    _mapping = null;
                }
                if (_xmlProp != null)
                {
                    _mapping = new XmlMapping(_xmlProp, _tempProperties, _tempParameters, _method, _isAdvancedMethodMode);
                }
                else
                {
                    _mapping = new XmlMapping(_xmlParam, _tempProperties, _tempParameters, _method, _isAdvancedMethodMode);
                }
                // The dialog is created first; the selected row's values are loaded into the
                // editor and its tree is built before Show.
                ModalWindow propertyWindow = (ModalWindow)ModalWindow.ShowModalWindow(_window.WindowHandle, _mapping, new Size(_mapping.Width, _mapping.Height), false);
                DataRowView row = (DataRowView)listView1.SelectedItem;
                propertyWindow.SetTitle(SourceCode.SmartObjects.Wizards.Methods.Resources.Resource.EditXmlPropMapping);
                string lookup = "";
                // Recovers the binding kind from the boundtosodef prefix. The SmartObject name
                // followed by ":" means Property, the method name followed by ":" means Parameter,
                // and anything else reopens as Value. The SmartObject name is tested first, so it
                // wins when both names match.
                if (row.Row["boundtosodef"].ToString().Contains(_method.SmartObjectDefinition.Metadata.DisplayName + ":"))
                {
                    lookup = "Property";
                }
                else if (row.Row["boundtosodef"].ToString().Contains(_method.Metadata.DisplayName + ":"))
                {
                    lookup = "Parameter";
                }
                else
                {
                    lookup = "Value";
                }
                // Passes the raw XPath, bound system name, kind and XML mapping type in the same
                // order Add_Mapping uses.
                _mapping.SetCurrentMapping(row.Row["propsystemname"].ToString(), row.Row["propboundtosystemname"].ToString(), lookup, row.Row["xmlmappingtype"].ToString());
                _mapping.InitializeTree();
                _mapping.Window = propertyWindow;
                // Unlike Add_Mapping, the handler stays attached and _mapping stays set after the
                // dialog closes. The next Edit_Mapping call or Dispose detaches it.
                _mapping.OKClicked += new XmlMapping.OnOKClicked(_mappingEdit_OKClicked);
                propertyWindow.Show();
                propertyWindow.Dispose();
                propertyWindow = null;
            }
        }
        #endregion Edit_Mapping

        #region _mappingEdit_OKClicked

        /// <summary>
        /// Handles what occurs when the OK button is clicked within the MapWindow
        /// </summary>
        private void _mappingEdit_OKClicked()
        {
            // Rewrites whichever row is selected when OK fires, so the selection must still be the
            // row Edit_Mapping opened.
            DataRowView dataRow = (DataRowView)listView1.SelectedItem;
            ShowXmlMapping(dataRow.Row);
        }
        #endregion _mappingEdit_OKClicked

        #region Delete_Mapping

        /// <summary>
        /// Deletes the selected mapping
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Delete_Mapping(object sender, EventArgs e)
        {
            // Asks Yes or No, showing the row's dotted path, before removing it. When the last row
            // goes, every button that needs rows is dimmed and disabled.
            if (listView1.SelectedIndex > -1)
            {
                ModalWindowButtonTypes[] buttons = new ModalWindowButtonTypes[2];
                buttons[0] = ModalWindowButtonTypes.Yes;
                buttons[1] = ModalWindowButtonTypes.No;
                DataRowView dataRow = (DataRowView)listView1.SelectedItem;
                if (ModalWindow.ShowMessage(_window.WindowHandle, ModalWindowIconTypes.Warning, SourceCode.SmartObjects.Wizards.Methods.Resources.Resource.WarningHead, string.Format(System.Globalization.CultureInfo.InvariantCulture, SourceCode.SmartObjects.Wizards.Methods.Resources.Resource.ClearXmlMappingMessage, dataRow.Row["propname"].ToString()), buttons) == ModalWindowButtonTypes.Yes)
                {
                    // Rows.Remove takes the row out of the table entirely, so it leaves the bound
                    // view and later Select filters.
                    _xmlMappings.Rows.Remove(dataRow.Row);
                    if (_xmlMappings.Rows.Count == 0)
                    {
                        RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAllDim, ImageFormat.Gif);
                        DeleteAllButton.IsEnabled = false;
                        EditImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.EditDim, ImageFormat.Gif);
                        RemoveImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveDim, ImageFormat.Gif);
                        DeleteButton.IsEnabled = false;
                        EditButton.IsEnabled = false;
                    }
                }
            }
        }
        #endregion Delete_Mapping

        #region DeleteAll_Mappings

        /// <summary>
        /// Deletes all the mappings
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteAll_Mappings(object sender, EventArgs e)
        {
            // Clears every row after one Yes/No prompt and returns the buttons to their no-rows
            // state; the copy in _origxmlMappings is unaffected.
            ModalWindowButtonTypes[] buttons = new ModalWindowButtonTypes[2];
            buttons[0] = ModalWindowButtonTypes.Yes;
            buttons[1] = ModalWindowButtonTypes.No;
            if (ModalWindow.ShowMessage(_window.WindowHandle, ModalWindowIconTypes.Warning, SourceCode.SmartObjects.Wizards.Methods.Resources.Resource.WarningHead, SourceCode.SmartObjects.Wizards.Methods.Resources.Resource.ClearXmlMappingsMessage, buttons) == ModalWindowButtonTypes.Yes)
            {
                _xmlMappings.Rows.Clear();
                RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAllDim, ImageFormat.Gif);
                DeleteAllButton.IsEnabled = false;
                EditImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.EditDim, ImageFormat.Gif);
                RemoveImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveDim, ImageFormat.Gif);
                DeleteButton.IsEnabled = false;
                EditButton.IsEnabled = false;
            }
        }
        #endregion DeleteAll_Mappings

        #region CreateAll_Mappings

        /// <summary>
        /// Creates all the Property and Parameters required for the XmlMapping
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CreateAll_Mappings(object sender, EventArgs e)
        {
            // rows becomes true only when the table already has rows and the user confirms; it
            // then allows rows with an existing XPath to be overwritten. With an empty table no
            // prompt appears, and every path gets a new row anyway. Cancel still adds rows for
            // paths not yet in the table.
            bool rows = false;
            if (_xmlMappings != null && _xmlMappings.Rows.Count > 0)
            {
                ModalWindowButtonTypes[] buttons = new ModalWindowButtonTypes[2];
                buttons[0] = ModalWindowButtonTypes.OK;
                buttons[1] = ModalWindowButtonTypes.Cancel;
                if (ModalWindow.ShowMessage(_window.WindowHandle, ModalWindowIconTypes.Warning, SourceCode.SmartObjects.Wizards.Methods.Resources.Resource.WarningHead, SourceCode.SmartObjects.Wizards.Methods.Resources.Resource.AlreadyXmlMappingsMessage, buttons) == ModalWindowButtonTypes.OK)
                {
                    rows = true;
                }
            }
            // A new editor builds the XML tree so its leaf paths can be collected; the editor
            // stays in _mapping afterwards.
            List<string> paths = new List<string>();
            if (_xmlProp != null)
            {
                _mapping = new XmlMapping(_xmlProp, _tempProperties, _tempParameters, _method, _isAdvancedMethodMode);
            }
            else
            {
                _mapping = new XmlMapping(_xmlParam, _tempProperties, _tempParameters, _method, _isAdvancedMethodMode);
            }
            _mapping.InitializeTree();
            // Walks the first root item, so InitializeTree must have produced at least one item.
            TraverseTree(_mapping.XmlTree.Items[0] as TreeViewItem, paths);
            if (_xmlProp != null)
            {
                for (int i = 0; i < paths.Count; i++)
                {
                    SmartPropertyDefinition smartProp = new SmartPropertyDefinition();
                    // The system name comes from the full path and the display name from its last
                    // element. "/Order/Item/text()" loses "/text()" at index 11, giving
                    // "/Order/Item". The text after the last slash, at 6, is "Item", which
                    // GetUniqueDisplayName may turn into "Item(1)".
                    smartProp.Name = FormatSmartObject.FormatSystemName(paths[i]);
                    string displayName = paths[i];
                    if (displayName.IndexOf("/text()") > -1)
                    {
                        displayName = displayName.Remove(displayName.IndexOf("/text()"));
                    }
                    displayName = displayName.Substring(displayName.LastIndexOf('/') + 1);
                    displayName = GetUniqueDisplayName(displayName);
                    smartProp.Metadata.DisplayName = displayName;
                    // A system name unknown to both the SmartObject and the temp list becomes a
                    // new temp property, renamed first if a parameter already uses it. A known
                    // name takes the existing display name instead, replacing the unique one
                    // computed above.
                    if (!_method.SmartObjectDefinition.Properties.Contains(smartProp.Name) && !TempPropertiesContains(smartProp.Name))
                    {
                        if (_method.SmartObjectDefinition.CheckForParameterName(smartProp.Name))
                        {
                            // Clash with a SmartObject parameter name: "Order_Item", having no
                            // numeric tail, becomes "Order_Item_1", and the display name gets a
                            // "(n)" suffix the same way.
                            smartProp.Name = CreateUniquePropName(smartProp.Name);
                            smartProp.Metadata.DisplayName = CreateUniquePropDispName(smartProp.Metadata.DisplayName);
                        }
                        _tempProperties.Add(smartProp);
                    }
                    else if (_method.SmartObjectDefinition.Properties.Contains(smartProp.Name))
                    {
                        smartProp.Metadata.DisplayName = _method.SmartObjectDefinition.Properties[smartProp.Name].Metadata.DisplayName;
                    }
                    else
                    {
                        smartProp.Metadata.DisplayName = GetTempProperty(smartProp.Name).Metadata.DisplayName;
                    }
                    // Reuses the row for this XPath when one exists; otherwise a new row is added
                    // to the table before it is filled.
                    DataRow newRow = null;
                    bool exists = false;
                    DataRow[] selectedRows = _xmlMappings.Select("propsystemname ='" + paths[i].Replace("'", "''") + "'");
                    if (selectedRows.Length == 0)
                    {
                        newRow = _xmlMappings.NewRow();
                        _xmlMappings.Rows.Add(newRow);
                    }
                    else
                    {
                        exists = true;
                        newRow = selectedRows[0];
                    }
                    string xPath = paths[i];
                    xPath = xPath.Substring(1, xPath.Length - 1);
                    if (xPath.IndexOf("text()") > -1)
                    {
                        xPath = xPath.Remove(xPath.IndexOf("text()") - 1);
                    }
                    xPath = xPath.Replace('/', '.');  
                    // A new row is always filled. An existing row is overwritten only when the
                    // user confirmed; otherwise it keeps its binding.
                    if (rows || !exists)
                    {
                        newRow["propname"] = xPath;
                        newRow["propsystemname"] = paths[i];
                        newRow["propboundtosystemname"] = smartProp.Name;
                        newRow["propboundtoname"] = smartProp.Metadata.DisplayName;
                        newRow["boundtosodef"] = _method.SmartObjectDefinition.Metadata.DisplayName + ": ";
                    }
                }
            }
            else
            {
                // Parameter case: it mirrors the property case but checks the method's Parameters
                // and the temp parameters. The row prefix uses the method display name, so
                // Edit_Mapping reopens it as a Parameter.
                for (int i = 0; i < paths.Count; i++)
                {
                    SmartMethodParameterDefinition smartParam = new SmartMethodParameterDefinition();
                    smartParam.Name = FormatSmartObject.FormatSystemName(paths[i]);
                    string displayName = paths[i];
                    if (displayName.IndexOf("/text()") > -1)
                    {
                        displayName = displayName.Remove(displayName.IndexOf("/text()"));
                    }
                    displayName = displayName.Substring(displayName.LastIndexOf('/') + 1);
                    displayName = GetUniqueDisplayName(displayName);
                    smartParam.Metadata.DisplayName = displayName;
                    if (!_method.Parameters.Contains(smartParam.Name) && !TempParametersContains(smartParam.Name))
                    {
                        if (_method.SmartObjectDefinition.CheckForParameterName(smartParam.Name))
                        {
                            smartParam.Name = CreateUniquePropName(smartParam.Name);
                            smartParam.Metadata.DisplayName = CreateUniquePropDispName(smartParam.Metadata.DisplayName);
                        }
                        _tempParameters.Add(smartParam);
                    }
                    else if (_method.Parameters.Contains(smartParam.Name))
                    {
                        smartParam.Metadata.DisplayName = _method.Parameters[smartParam.Name].Metadata.DisplayName;
                    }
                    else
                    {
                        smartParam.Metadata.DisplayName = GetTempParameter(smartParam.Name).Metadata.DisplayName;
                    }
                    DataRow newRow = null;
                    bool exists = false;
                    DataRow[] selectedRows = _xmlMappings.Select("propsystemname ='" + paths[i].Replace("'", "''") + "'");
                    if (selectedRows.Length == 0)
                    {
                        newRow = _xmlMappings.NewRow();
                        _xmlMappings.Rows.Add(newRow);
                    }
                    else
                    {
                        exists = true;
                        newRow = selectedRows[0];
                    }
                    string xPath = paths[i];
                    xPath = xPath.Substring(1, xPath.Length - 1);
                    if (xPath.IndexOf("text()") > -1)
                    {
                        xPath = xPath.Remove(xPath.IndexOf("text()") - 1);
                    }
                    xPath = xPath.Replace('/', '.');  
                    if (rows || !exists)
                    {
                        newRow["propname"] = xPath;
                        newRow["propsystemname"] = paths[i];
                        newRow["propboundtosystemname"] = smartParam.Name;
                        newRow["propboundtoname"] = smartParam.Metadata.DisplayName;
                        newRow["boundtosodef"] = _method.Metadata.DisplayName + ": ";
                    }
                }
            }
            // Enables Remove All if any row now exists; Edit and Remove still wait for a
            // selection.
            if (_xmlMappings != null && _xmlMappings.Rows.Count > 0)
            {
                RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAll, ImageFormat.Gif);
                DeleteAllButton.IsEnabled = true;
            }
        }
        #endregion CreateAll_Mappings

        #region TempPropertiesContains

        /// <summary>
        /// Checks if the temp Properties already has an entry with the same System Name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private bool TempPropertiesContains(string name)
        {
            // Exact, case-sensitive system-name match; the uniqueness helpers compare
            // case-insensitively instead.
            for (int i = 0; i < _tempProperties.Count; i++)
            {
                if (_tempProperties[i].Name == name)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion TempPropertiesContains

        #region TempParametersContains

        /// <summary>
        /// Checks if the temp Parameters already has an entry with the same System Nme
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private bool TempParametersContains(string name)
        {
            for (int i = 0; i < _tempParameters.Count; i++)
            {
                if (_tempParameters[i].Name == name)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion TempParametersContains

        #region CreateUniquePropDispName

        /// <summary>
        /// Creates a unique display name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private string CreateUniquePropDispName(string name)
        {
            // Works like GetUniqueDisplayName but also checks temp parameters and compares with
            // ToLowerInvariant. If "Qty" is held by a temp parameter it becomes "Qty(1)". If that
            // is a SmartObject property display name, the recursive call raises it to "Qty(2)".
            if (_method.SmartObjectDefinition.Properties.ContainsDisplayName(name) || _method.SmartObjectDefinition.CheckForParameterDisplayName(name))
            {
                int val;
                int openParan = name.LastIndexOf('(');
                int closeParan = name.LastIndexOf(')');
                if (openParan > -1 && closeParan > openParan && name.Length >= 2 && int.TryParse(name.Substring(openParan + 1, closeParan - openParan - 1), out val))
                {
                    val = val + 1;
                    name = name.Substring(0, openParan) + "(" + val + ")";
                    name = CreateUniquePropDispName(name);
                }
                else
                {
                    name = name + "(1)";
                    name = CreateUniquePropDispName(name);
                }
            }
            // The loops keep running after a rename and compare the remaining entries with the new
            // name; the recursive call has already rechecked every list.
            for (int i = 0; i < _tempProperties.Count; i++)
            {
                if (_tempProperties[i].Metadata.DisplayName.ToLowerInvariant() == name.ToLowerInvariant())
                {
                    int val;
                    int openParan = name.LastIndexOf('(');
                    int closeParan = name.LastIndexOf(')');
                    if (openParan > -1 && closeParan > openParan && name.Length >= 2 && int.TryParse(name.Substring(openParan + 1, closeParan - openParan - 1), out val))
                    {
                        val = val + 1;
                        name = name.Substring(0, openParan) + "(" + val + ")";
                        name = CreateUniquePropDispName(name);
                    }
                    else
                    {
                        name = name + "(1)";
                        name = CreateUniquePropDispName(name);
                    }
                }
            }
            for (int i = 0; i < _tempParameters.Count; i++)
            {
                if (_tempParameters[i].Metadata.DisplayName.ToLowerInvariant() == name.ToLowerInvariant())
                {
                    int val;
                    int openParan = name.LastIndexOf('(');
                    int closeParan = name.LastIndexOf(')');
                    if (openParan > -1 && closeParan > openParan && name.Length >= 2 && int.TryParse(name.Substring(openParan + 1, closeParan - openParan - 1), out val))
                    {
                        val = val + 1;
                        name = name.Substring(0, openParan) + "(" + val + ")";
                        name = CreateUniquePropDispName(name);
                    }
                    else
                    {
                        name = name + "(1)";
                        name = CreateUniquePropDispName(name);
                    }
                }
            }
            return name;
        }
        #endregion CreateUniquePropDispName

        #region CreateUniquePropName

        /// <summary>
        /// Creates a Unique Prop Name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private string CreateUniquePropName(string name)
        {
            // System names get a numeric "_n" tail instead of parentheses. "Order_Item" splits at
            // its last underscore; "Item" does not parse, so "_1" is appended. "Order_Item_1"
            // parses 1 and becomes "Order_Item_2". A name with no underscore, such as "Price",
            // becomes "Price_1".
            if (_method.SmartObjectDefinition.Properties.Contains(name) || _method.SmartObjectDefinition.CheckForParameterName(name))
            {
                int val;
                int index = name.LastIndexOf('_');
                if (index > -1 && int.TryParse(name.Substring(index + 1), out val))
                {
                    val = val + 1;
                    name = name.Substring(0, index) + "_" + val;
                    name = CreateUniquePropName(name);
                }
                else
                {
                    name = name + "_1";
                    name = CreateUniquePropName(name);
                }
            }
            // Temp properties and temp parameters are compared case-insensitively with the
            // invariant culture, so "Price" clashes with a pending "PRICE".
            for (int i = 0; i < _tempProperties.Count; i++)
            {
                if (((SmartPropertyDefinition)_tempProperties[i]).Name.ToLowerInvariant() == name.ToLowerInvariant())
                {
                    int val;
                    int index = name.LastIndexOf('_');
                    if (index > -1 && int.TryParse(name.Substring(index + 1), out val))
                    {
                        val = val + 1;
                        name = name.Substring(0, index) + "_" + val;
                        name = CreateUniquePropName(name);
                    }
                    else
                    {
                        name = name + "_1";
                        name = CreateUniquePropName(name);
                    }
                }
            }
            for (int i = 0; i < _tempParameters.Count; i++)
            {
                if (((SmartMethodParameterDefinition)_tempParameters[i]).Name.ToLowerInvariant() == name.ToLowerInvariant())
                {
                    int val;
                    int index = name.LastIndexOf('_');
                    if (index > -1 && int.TryParse(name.Substring(index + 1), out val))
                    {
                        val = val + 1;
                        name = name.Substring(0, index) + "_" + val;
                        name = CreateUniquePropName(name);
                    }
                    else
                    {
                        name = name + "_1";
                        name = CreateUniquePropName(name);
                    }
                }
            }
            return name;
        }
        #endregion CreateUniquePropName

        #region GetTempProperty

        /// <summary>
        /// Returns the temp property with the same System Name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private SmartPropertyDefinition GetTempProperty(string name)
        {
            // Exact, case-sensitive match that returns null when absent. Callers use it only after
            // TempPropertiesContains has returned true.
            for (int i = 0; i < _tempProperties.Count; i++)
            {
                if (((SmartPropertyDefinition)_tempProperties[i]).Name == name)
                {
                    return (SmartPropertyDefinition)_tempProperties[i];
                }
            }
            return null;
        }
        #endregion GetTempProperty

        #region GetTempParameter

        /// <summary>
        /// Returns the temp parameter with the same System Name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private SmartMethodParameterDefinition GetTempParameter(string name)
        {
            // Same contract as GetTempProperty, for the temp parameter list.
            for (int i = 0; i < _tempParameters.Count; i++)
            {
                if (((SmartMethodParameterDefinition)_tempParameters[i]).Name == name)
                {
                    return (SmartMethodParameterDefinition)_tempParameters[i];
                }
            }
            return null;
        }
        #endregion GetTempParameter

        #region AutoMap_Mappings

        /// <summary>
        /// Automatically maps same XPaths with the same System Name
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AutoMap_Mappings(object sender, EventArgs e)
        {
            // Same overwrite prompt as create-all: rows is true only after the user confirms over
            // a non-empty table.
            bool rows = false;
            if (_xmlMappings != null && _xmlMappings.Rows.Count > 0)
            {
                ModalWindowButtonTypes[] buttons = new ModalWindowButtonTypes[2];
                buttons[0] = ModalWindowButtonTypes.OK;
                buttons[1] = ModalWindowButtonTypes.Cancel;
                if (ModalWindow.ShowMessage(_window.WindowHandle, ModalWindowIconTypes.Warning, SourceCode.SmartObjects.Wizards.Methods.Resources.Resource.WarningHead, SourceCode.SmartObjects.Wizards.Methods.Resources.Resource.AlreadyXmlMappingsMessage, buttons) == ModalWindowButtonTypes.OK)
                {
                    rows = true;
                }
            }
            List<string> paths = new List<string>();
            if (_xmlProp != null)
            {
                _mapping = new XmlMapping(_xmlProp, _tempProperties, _tempParameters, _method, _isAdvancedMethodMode);
            }
            else
            {
                _mapping = new XmlMapping(_xmlParam, _tempProperties, _tempParameters, _method, _isAdvancedMethodMode);
            }
            _mapping.InitializeTree();
            TraverseTree(_mapping.XmlTree.Items[0] as TreeViewItem, paths);
            // Unlike create-all, auto-map never creates definitions. A leaf path is mapped only
            // when its system name already exists on the SmartObject or among the temp properties;
            // other paths are skipped.
            if (_xmlProp != null)
            {
                for (int i = 0; i < paths.Count; i++)
                {
                    SmartPropertyDefinition smartProp = new SmartPropertyDefinition();
                    smartProp.Name = FormatSmartObject.FormatSystemName(paths[i]);
                    string displayName = paths[i];
                    if (displayName.IndexOf("/text()") > -1)
                    {
                        displayName = displayName.Remove(displayName.IndexOf("/text()"));
                    }
                    displayName = displayName.Substring(displayName.LastIndexOf('/') + 1);
                    displayName = GetUniqueDisplayName(displayName);
                    // The bound display name comes from the SmartObject property when there is
                    // one, otherwise from the temp property.
                    if (_method.SmartObjectDefinition.Properties.Contains(smartProp.Name) || TempPropertiesContains(smartProp.Name))
                    {
                        if (_method.SmartObjectDefinition.Properties.Contains(smartProp.Name))
                        {
                            smartProp.Metadata.DisplayName = _method.SmartObjectDefinition.Properties[smartProp.Name].Metadata.DisplayName;
                        }
                        else
                        {
                            smartProp.Metadata.DisplayName = GetTempProperty(smartProp.Name).Metadata.DisplayName;
                        }
                        // Row lookup and overwrite rules match CreateAll_Mappings: a new XPath
                        // gets a new row, and an existing row is rewritten only when rows is true.
                        DataRow newRow = null;
                        bool exists = false;
                        DataRow[] selectedRows = _xmlMappings.Select("propsystemname ='" + paths[i].Replace("'", "''") + "'");
                        if (selectedRows.Length == 0)
                        {
                            newRow = _xmlMappings.NewRow();
                            _xmlMappings.Rows.Add(newRow);
                        }
                        else
                        {
                            exists = true;
                            newRow = selectedRows[0];
                        }
                        string xPath = paths[i];
                        xPath = xPath.Substring(1, xPath.Length - 1);
                        if (xPath.IndexOf("text()") > -1)
                        {
                            xPath = xPath.Remove(xPath.IndexOf("text()") - 1);
                        }
                        xPath = xPath.Replace('/', '.');  
                        if (rows || !exists)
                        {
                            newRow["propname"] = xPath;
                            newRow["propsystemname"] = paths[i];
                            newRow["propboundtosystemname"] = smartProp.Name;
                            newRow["propboundtoname"] = smartProp.Metadata.DisplayName;
                            newRow["boundtosodef"] = _method.SmartObjectDefinition.Metadata.DisplayName + ": ";
                        }
                    }
                }
            }
            else
            {
                // Parameter case: a path is mapped only when its system name is already a method
                // parameter or a temp parameter, with the method display name as the row prefix.
                for (int i = 0; i < paths.Count; i++)
                {
                    SmartMethodParameterDefinition smartParam = new SmartMethodParameterDefinition();
                    smartParam.Name = FormatSmartObject.FormatSystemName(paths[i]);
                    string displayName = paths[i];
                    if (displayName.IndexOf("/text()") > -1)
                    {
                        displayName = displayName.Remove(displayName.IndexOf("/text()"));
                    }
                    displayName = displayName.Substring(displayName.LastIndexOf('/') + 1);
                    displayName = GetUniqueDisplayName(displayName);
                    if (_method.Parameters.Contains(smartParam.Name) || TempParametersContains(smartParam.Name))
                    {
                        if (_method.Parameters.Contains(smartParam.Name))
                        {
                            smartParam.Metadata.DisplayName = _method.Parameters[smartParam.Name].Metadata.DisplayName;
                        }
                        else
                        {
                            smartParam.Metadata.DisplayName = GetTempParameter(smartParam.Name).Metadata.DisplayName;
                        }
                        DataRow newRow = null;
                        bool exists = false;
                        DataRow[] selectedRows = _xmlMappings.Select("propsystemname ='" + paths[i].Replace("'", "''") + "'");
                        if (selectedRows.Length == 0)
                        {
                            newRow = _xmlMappings.NewRow();
                            _xmlMappings.Rows.Add(newRow);
                        }
                        else
                        {
                            exists = true;
                            newRow = selectedRows[0];
                        }
                        string xPath = paths[i];
                        xPath = xPath.Substring(1, xPath.Length - 1);
                        if (xPath.IndexOf("text()") > -1)
                        {
                            xPath = xPath.Remove(xPath.IndexOf("text()") - 1);
                        }
                        xPath = xPath.Replace('/', '.');  
                        if (rows || !exists)
                        {
                            newRow["propname"] = xPath;
                            newRow["propsystemname"] = paths[i];
                            newRow["propboundtosystemname"] = smartParam.Name;
                            newRow["propboundtoname"] = smartParam.Metadata.DisplayName;
                            newRow["boundtosodef"] = _method.Metadata.DisplayName + ": ";
                        }
                    }
                }
            }
            // Enables Remove All when the table holds any row after auto-mapping.
            if (_xmlMappings != null && _xmlMappings.Rows.Count > 0)
            {
                RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAll, ImageFormat.Gif);
                DeleteAllButton.IsEnabled = true;
            }
        }
        #endregion AutoMap_Mappings
        #endregion Event Handlers
        #endregion Methods

    }
}
