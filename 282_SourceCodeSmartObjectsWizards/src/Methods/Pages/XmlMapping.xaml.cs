/*
 * Lets the user pick one node of an XML schema and map it to a smart object parameter, property,
 * system value or literal value. The schema comes from either an XML service object property or an
 * XML method parameter, depending on which constructor was used. The constructors fill the combo
 * data tables and buttons. InitializeTree then walks the schema recursively through the element,
 * complex type, particle and attribute writers, building a TreeView whose item tooltips hold each
 * node's XPath. Selecting an item copies that path into _xpath, which the caller reads through
 * XPath once the OK button passes IsValidChoice and raises OKClicked. If SetCurrentMapping runs
 * before InitializeTree, the stored path is matched during the build, so that item is selected and
 * Loaded scrolls toward it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml;
using System.Xml.Schema;
using SourceCode.SmartObjects.Authoring;
using SourceCode.Framework;
using SourceCode.SmartObjects.Wizards.Methods.Resources;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Authoring;
using System.Xml.Linq;
using SourceCode.Workflow.WizardFramework.SOExtension;
using SourceCode.Common;

namespace SourceCode.SmartObjects.Wizards.Methods.Pages
{
    public partial class XmlMapping : Canvas, IDisposable
    {
        /// <summary>
        /// Host modal window, supplied through Window; the create dialog, error display and closing
        /// all go through it.
        /// </summary>
        private IModalWindow _window;
        /// <summary>
        /// Exactly one of _xmlProp and _xmlParam is set, chosen by the constructor; InitializeTree
        /// takes the schema from whichever is non-null.
        /// </summary>
        private XmlServiceObjectProperty _xmlProp;
        private XmlServiceObjectMethodParameter _xmlParam;
       
        /// <summary>
        /// Lists owned by the caller; the create dialog appends new definitions to them, so the
        /// caller sees every property or parameter created here.
        /// </summary>
        private List<SmartPropertyDefinition> _tempProperties;
        private List<SmartMethodParameterDefinition> _tempParameters;

        /// <summary>
        /// Holds the five tables bound to the combos: mappingTypes, propertyList, parameterList,
        /// systemValues and xmlMappingType.
        /// </summary>
        private DataSet _set;
        private WizardButtonCanvas _createButton;
        /// <summary>
        /// Content of the nested create dialog; the previous instance is disposed before a new one
        /// is built.
        /// </summary>
        private CreateItem _createItem;
        private SmartMethodDefinition _method;
        /// <summary>
        /// Schema being shown; its top-level Items are also searched for named complex types and
        /// attribute groups.
        /// </summary>
        private XmlSchema _xmlSchema;
        /// <summary>
        /// Hidden marker images, one for each node judged mappable while the tree is built;
        /// replaced with a fresh list on every rebuild.
        /// </summary>
        private List<Image> _mappableProps = new List<Image>();
        /// <summary>
        /// Complex types currently being expanded on the recursion path, used to stop a type that
        /// contains itself from expanding forever.
        /// </summary>
        private readonly List<XmlSchemaComplexType> _typesInProgress = new List<XmlSchemaComplexType>();
        /// <summary>
        /// Prefix and namespace pairs declared in the schema, used to write prefixed XPath steps.
        /// </summary>
        XmlQualifiedName[] _namespaces;
        /// <summary>
        /// XPath of the selected node, or of the mapping being restored; every built path is
        /// compared against it exactly.
        /// </summary>
        private string _xpath = "";
        /// <summary>
        /// Name text of the selected node; empty means nothing has been picked yet, which blocks
        /// the Create button.
        /// </summary>
        private string _xpathDisplay = "";
        private TreeViewItem _selectedItem = null;
        /// <summary>
        /// Running count of elements and attributes written during a build; _selectedLinePos keeps
        /// the count at the item that matched _xpath, for scrolling.
        /// </summary>
        private int _linepos = 0;
        private int _selectedLinePos = 0;
        private bool _isDisposed;

        internal event OnOKClicked OKClicked;
        internal IModalWindow Window { set { _window = value; } }

        internal string XPath
        {
            get { return _xpath; }
        }
        #region public XmlMapping(XmlServiceObjectProperty xmlProp, List<SmartPropertyDefinition> tempProperties, List<SmartMethodParameterDefinition> tempParameters, SmartMethodDefinition method, bool isAdvancedMethodMode)
		/// <summary>
		/// Order matters: the fields must be set before InitializeDataSet, which reads _method and
		/// the temp lists, and InitializeComponent must run before any named control is touched.
		/// </summary>
		public XmlMapping(XmlServiceObjectProperty xmlProp, List<SmartPropertyDefinition> tempProperties, List<SmartMethodParameterDefinition> tempParameters, SmartMethodDefinition method, bool isAdvancedMethodMode)
        {
            _xmlProp = xmlProp;
            _xmlParam = null;
			
            _tempParameters = tempParameters;
            _tempProperties = tempProperties;
            _method = method;
            InitializeComponent();
            InitializeDataSet();
            InitializeResources();
			// The cast to the base type gives access to Metadata, whose display name labels the
			// mapped item.
			XmlPropText.Text = ((ServiceObjectProperty)xmlProp).Metadata.DisplayName;
            Loaded += new RoutedEventHandler(XmlMapping_Loaded);
        }
        #endregion
        #region public XmlMapping(XmlServiceObjectMethodParameter xmlParam, List<SmartPropertyDefinition> tempProperties, List<SmartMethodParameterDefinition> tempParameters, SmartMethodDefinition method, bool isAdvancedMethodMode)
		/// <summary>
		/// Parameter variant; besides the shared setup it can hide the XML mapping type row when
		/// not in advanced method mode.
		/// </summary>
		public XmlMapping(XmlServiceObjectMethodParameter xmlParam, List<SmartPropertyDefinition> tempProperties, List<SmartMethodParameterDefinition> tempParameters, SmartMethodDefinition method, bool isAdvancedMethodMode)
        {
            _xmlProp = null;
            _xmlParam = xmlParam;
			
            _tempParameters = tempParameters;
            _tempProperties = tempProperties;
            _method = method;
            InitializeComponent();
            InitializeDataSet();
            InitializeResources();
			XmlPropText.Text = ((ServiceObjectMethodParameter)xmlParam).Metadata.DisplayName;
            Loaded += new RoutedEventHandler(XmlMapping_Loaded);
            if (!isAdvancedMethodMode)
            {
                XmlMappingTypeName.Visibility = Visibility.Collapsed;
                XmlMappingTypeCombo.Visibility = Visibility.Collapsed;
                // Zeroes the height of grid row index 2 so that it takes no space once the two
                // controls are collapsed.
                mainGrid.RowDefinitions[2].Height = new GridLength(0);
            }
        }
        #endregion
        #region internal void InitializeTree()
        /// <summary>
        /// Rebuilds the tree under a temporary "xml" root. The first global element is written in
        /// full. Each other global element appears only where a "ref:" placeholder names it, and is
        /// written in that placeholder's place. Last, the temporary root is stripped.
        /// </summary>
        internal void InitializeTree()
        {
            // Reset so the line count used for scrolling starts from the top of this build.
            _linepos = 0;
            if (_xmlProp != null)
            {
                _xmlSchema = _xmlProp.Schema;
            }
            else 
            {
                _xmlSchema = _xmlParam.Schema;
            }


            XmlTree.Items.Clear();
            // A fresh list, since the old markers belong to items that were just cleared.
            _mappableProps = new List<Image>();
            TreeViewItem parentNode = new TreeViewItem();
            parentNode.Header = "xml";
            parentNode.IsExpanded = true;
            XmlTree.Items.Add(parentNode);
            if (_xmlSchema != null)
            {
                _namespaces = _xmlSchema.Namespaces.ToArray();
                string xpath = "";
                // firstPos records which schema item was written in the first pass, so the second
                // pass skips it.
                int firstPos = -1;
                for (int i = 0; i < _xmlSchema.Items.Count; i++)
                {
                    if (_xmlSchema.Items[i] is XmlSchemaElement && firstPos == -1)
                    {
                        WriteXmlSchemaElement((XmlSchemaElement)_xmlSchema.Items[i], parentNode, xpath, 0, -1);
                        firstPos = i;
                        break;
                    }
                }
                // Example: items [Order, Customer], where Order holds a ref to Customer. Pass one
                // writes Order with a child labelled "ref:Customer". Here that placeholder is
                // found and swapped for the full Customer subtree under Order. A global element no
                // one references is never shown.
                for (int i = 0; i < _xmlSchema.Items.Count; i++)
                {
                    if (_xmlSchema.Items[i] is XmlSchemaElement && firstPos != i)
                    {
                        TreeViewItem TVItem = FindInTree((XmlSchemaElement)_xmlSchema.Items[i], parentNode);
                        if (TVItem != null)
                        {
                            int replacePos = ((TreeViewItem)TVItem.Parent).Items.IndexOf(TVItem);
                            int indent = 0;
                            TreeViewItem par;
                            // Counts ancestor items. For a placeholder under Order under the "xml"
                            // root, par visits Order (1) and the root (2). The root's parent is
                            // the TreeView, so the cast yields null and the loop stops; the
                            // decrement leaves 1, giving an indent of 19.
                            for (par = (TreeViewItem)(TVItem.Parent as TreeViewItem); par != null; par = par.Parent as TreeViewItem)
                            {
                                indent++;
                            }
                            if (indent > 0) indent--;

                            // Children[1] of the parent's header is the name TextBlock, and its
                            // tooltip is the parent's XPath, so the replacement element's path
                            // continues from it.
                            string parentXpath = ((TextBlock)(((TreeViewItem)TVItem.Parent).Header as DockPanel).Children[1]).ToolTip.ToString();
                            // Drops the parent's marker image (Children[2] of its header) from the
                            // mappable list before the replacement is written.
                            _mappableProps.Remove((Image)((DockPanel)((TreeViewItem)TVItem.Parent).Header).Children[2]);
                            // Passing replacePos makes WriteXmlSchemaElement remove the
                            // placeholder at that index and insert the new item in the same spot.
                            WriteXmlSchemaElement((XmlSchemaElement)_xmlSchema.Items[i], (TreeViewItem)TVItem.Parent, parentXpath, (indent * 19), replacePos);
                        }
                    }
                }
            }
            
            // The temporary root's first child is the first global element; the root's items are
            // cleared before re-adding so the element has one logical parent again.
            if (XmlTree.Items.Count > 0)
            {
                if (((TreeViewItem)XmlTree.Items[0]).Items.Count > 0)
                {
                    TreeViewItem firstElement = ((TreeViewItem)XmlTree.Items[0]).Items[0] as TreeViewItem;
                    ((TreeViewItem)XmlTree.Items[0]).Items.Clear();
                    XmlTree.Items.Clear();
                    XmlTree.Items.Add(firstElement);
                }
            }
            // Re-applies the selection recorded when a built path equalled _xpath.
            if (_selectedItem != null)
            {
                _selectedItem.IsSelected = true;
            }
        }
        #endregion
        #region internal TreeViewItem FindItem(TreeViewItem item, string path)
        /// <summary>
        /// Compares item and then each following sibling, but not descendants, against path by its
        /// name text; returns null after the last sibling. item must sit under a TreeViewItem,
        /// since its parent is cast to one.
        /// </summary>
        internal TreeViewItem FindItem(TreeViewItem item, string path)
        {
           
            
            // Headers built here keep the name TextBlock at index 1; index 0 is the fallback when
            // that child is not a TextBlock.
            TextBlock TextItem = (item.Header as DockPanel).Children[1] as TextBlock;

            if (TextItem == null)
            {
                TextItem = (item.Header as DockPanel).Children[0] as TextBlock;
            }

            if (TextItem.Text == path)
            {
               return item;
            }
            else 
            {
                int currentPos = ((TreeViewItem)item.Parent).Items.IndexOf(item);
                if (((TreeViewItem)item.Parent).Items.Count - 1 > currentPos)
                {
                    TreeViewItem found = FindItem((TreeViewItem)((TreeViewItem)item.Parent).Items[currentPos+1], path);
                    if (found != null)
                    {
                        return found;
                    }
                    else {
                        return null;
                    }
                    
                }
                else
                {
                    return null;
                }
            }
        }
        #endregion
        #region internal void SetCurrentMapping(string xpath, string name, string mappingType, string xmlMappingType)
        /// <summary>
        /// Restores the editor for an existing mapping. mappingType selects which value editor is
        /// shown and what name fills it. xpath is only stored here; it takes effect when the tree
        /// is built.
        /// </summary>
        internal void SetCurrentMapping(string xpath, string name, string mappingType, string xmlMappingType)
        {
            _xpath = xpath;
            XmlMappingTypeCombo.SelectedValue = xmlMappingType;
            switch (mappingType)
            {
                case "Parameter":
                    SOParameterCombo.SelectedValue = name;
                    HideAllOptions();
                    // _createButton exists because InitializeResources runs in the constructor.
                    _createButton.IsEnabled = true;
                    this.SOParameterCombo.Visibility = Visibility.Visible;
                    this.SOParameterName.Visibility = Visibility.Visible;
                    // Setting the type combo can raise MappingType_SelectionChanged, which hides
                    // and shows the same controls again.
                    MappingTypeCombo.SelectedValue = "Parameter";
                    break;
                case "Property":
                    SOPropertyCombo.SelectedValue = name;
                    HideAllOptions();
                    _createButton.IsEnabled = true;
                    this.SOPropertyCombo.Visibility = Visibility.Visible;
                    this.SOPropertyName.Visibility = Visibility.Visible;
                    MappingTypeCombo.SelectedValue = "Property";
                    break;
                // The type combo is left as it is; its table lists only Parameter, Property and
                // Value.
                case "System":
                    SystemCombo.SelectedValue = name;
                    HideAllOptions();
                    this.SystemCombo.Visibility = Visibility.Visible;
                    this.SystemName.Visibility = Visibility.Visible;
                    break;
                case "Value":
                    HideAllOptions();
                    this.ValueText.Visibility = Visibility.Visible;
                    this.ValueName.Visibility = Visibility.Visible;
                    // The combo is set before the value is written, because the selection handler
                    // runs HideAllOptions, which empties the value field.
                    MappingTypeCombo.SelectedValue = "Value";
                    // The field is read, its parts replaced by the single stored value, and
                    // assigned back to the control.
                    K2Field fld = this.ValueText.K2Field;
                    fld.Parts.Clear();
                    fld.Parts.Add(name);
                    this.ValueText.K2Field = fld;
                    break;

            }
        }
        #endregion

        #region private void InitializeResources()
        /// <summary>
        /// Sets label texts from resources and builds Create, OK and Cancel buttons in BottomGrid
        /// columns 0, 1 and 3. Only Create is kept in a field, because it is enabled elsewhere and
        /// disposed.
        /// </summary>
        private void InitializeResources()
        {
            MappingTypeName.Text = Resource.MappingTypeName;
            SOParameterName.Text = Resource.SOParameterName;
            SOPropertyName.Text = Resource.SOPropertyName;
            ValueName.Text = Resource.ValueName;
            SystemName.Text = Resource.SystemName;
            XmlPropName.Text = Resource.XmlPropName;
			xmlPath.Text = Resource.XmlSelector;
            XmlMappingTypeName.Text = Resource.XmlMappingTypeName;

            _createButton = new WizardButtonCanvas(Resource.CreateButton, 60, WizardButtonStyles.AllRounds);
            _createButton.Click += new RoutedEventHandler(createButton_Click);
            BottomGrid.Children.Add(_createButton);
            _createButton.HorizontalAlignment = HorizontalAlignment.Left;
            _createButton.Margin = new Thickness(4, 0, 0, 0);
            Grid.SetColumn(_createButton, 0);

            WizardButtonCanvas okButton = new WizardButtonCanvas(Resource.OkButton, 60, WizardButtonStyles.AllRounds);
            okButton.Click += new RoutedEventHandler(okButton_Click);
            okButton.HorizontalAlignment = HorizontalAlignment.Right;
            BottomGrid.Children.Add(okButton);
            Grid.SetColumn(okButton, 1);

            WizardButtonCanvas cancelButton = new WizardButtonCanvas(Resource.CancelButton, 60, WizardButtonStyles.AllRounds);
            cancelButton.Click += new RoutedEventHandler(cancelButton_Click);
            cancelButton.HorizontalAlignment = HorizontalAlignment.Right;
            BottomGrid.Children.Add(cancelButton);
            Grid.SetColumn(cancelButton, 3);

        }
        #endregion

        #region private TreeViewItem FindInTree(XmlSchemaElement element, TreeViewItem root)
        /// <summary>
        /// Resolves the element's name the same way WriteXmlSchemaElement does, then searches below
        /// root's first child for an item labelled "ref:" plus that name. root must already have at
        /// least one child.
        /// </summary>
        private TreeViewItem FindInTree(XmlSchemaElement element, TreeViewItem root)
        {
            string elemName = "";

            if (String.IsNullOrEmpty(element.QualifiedName.Namespace))
            {
                if (!String.IsNullOrEmpty(element.QualifiedName.Name))
                {
                    elemName = element.QualifiedName.Name;
                }
                else
                {
                    elemName = element.Name;
                }
            }
            else
            {
                elemName = element.QualifiedName.Name;
            }

            // An element written as a reference has no name of its own, so the referenced name is
            // used; ref="Customer" gives "Customer".
            if (elemName == null)
            {
                elemName = element.RefName.Name;
            }

            

            return FindInChildren(elemName, ((TreeViewItem)root.Items[0]));
        }
        #endregion
        #region private TreeViewItem FindInChildren(string name, TreeViewItem parentNode)
        /// <summary>
        /// Depth-first: each child's descendants are searched before the child itself is compared,
        /// and the first hit is returned. The comparison is an exact, case-sensitive match on the
        /// header's name TextBlock.
        /// </summary>
        private TreeViewItem FindInChildren(string name, TreeViewItem parentNode)
        {
            TreeViewItem childItem = null;
            foreach (TreeViewItem youngerSibling in parentNode.Items)
	        {
	            childItem = FindInChildren(name, youngerSibling);
			     if (childItem != null) break;
                 if (((youngerSibling.Header as DockPanel).Children[1] as TextBlock).Text.Equals("ref:" + name))
                 {
                     return youngerSibling;
                 }
             }
            return childItem;
        }
        #endregion
        #region private string GetNamespacePrefix(string fullyQualifiedNamespace)
        /// <summary>
        /// Matches the namespace URI case-insensitively and returns the first declared prefix. With
        /// pairs {("ns","urn:a")}, "urn:A" gives "ns". An empty result makes callers write an
        /// unprefixed step.
        /// </summary>
        private string GetNamespacePrefix(string fullyQualifiedNamespace)
        {
            foreach (XmlQualifiedName str in _namespaces)
            {
                if (string.Compare(fullyQualifiedNamespace, str.Namespace, true) == 0)
                {
                    return str.Name;
                }
            }
            return string.Empty;
        }
        #endregion

        #region private void WriteXmlSchemaElement(XmlSchemaElement element, TreeViewItem parentNode, string xpath, int indent, int replacePos)
        /// <summary>
        /// Appends this element's step to xpath and builds its tree item. A named global complex
        /// type, or an inline or compiled complex type, is expanded beneath it. The item goes in at
        /// the end of parentNode, or replaces the item at replacePos when that is not -1.
        /// </summary>
        private void WriteXmlSchemaElement(XmlSchemaElement element, TreeViewItem parentNode, string xpath, int indent, int replacePos)
        {
            // Counted before anything else, so placeholders and containers also advance the scroll
            // position.
            _linepos++;
            string elemName = "";
            // Unqualified elements add "/name". Qualified ones add "/prefix:name" when the schema
            // declares a prefix for the namespace, else just "/name".
            if (String.IsNullOrEmpty(element.QualifiedName.Namespace))
            {
                if (!String.IsNullOrEmpty(element.QualifiedName.Name))
                {
                    xpath = xpath + "/" + element.QualifiedName.Name;
                    elemName = element.QualifiedName.Name;
                }
                else
                {
                    if (element.Name != null)
                    {
                        xpath = xpath + "/" + element.Name;
                    }
                    elemName = element.Name;
                }
            }
            else
            {
                elemName = element.QualifiedName.Name;
                string namespacePrefix = GetNamespacePrefix(element.QualifiedName.Namespace);
                if (!String.IsNullOrEmpty(namespacePrefix))
                {
                    xpath += string.Format("/{0}:{1}", namespacePrefix, element.QualifiedName.Name);
                }
                else
                {
                    xpath = xpath + "/" + element.QualifiedName.Name;
                }
            }

            // Both name sources were null, so this is a reference. Its label gets "ref:" for
            // InitializeTree to find later. Example: parent "/Order", ref to Customer with prefix
            // "c" gives label "ref:Customer" and path "/Order/c:Customer".
            if (elemName == null)
            {
                elemName = "ref:" + element.RefName.Name;
                string namespacePrefix = GetNamespacePrefix(element.RefName.Namespace);
                if (!String.IsNullOrEmpty(namespacePrefix))
                {
                    xpath += string.Format("/{0}:{1}", namespacePrefix, element.RefName.Name);
                }
                else
                {
                    xpath = xpath + "/" + element.RefName.Name;
                }
            }
            // Looks up the element's named type among this schema's global complex types by name
            // and namespace; the first match is used, and types from other schemas are not found.
            XmlSchemaComplexType complexTypeUserDefinedRef = null;
            if (!element.SchemaTypeName.IsEmpty)
            {
                for (int i = 0; i < _xmlSchema.Items.Count; i++)
                {
                    if (_xmlSchema.Items[i] is XmlSchemaComplexType)
                    {
                        XmlSchemaComplexType complexTypeUserDefined = (XmlSchemaComplexType)_xmlSchema.Items[i];
                        string complexTypeName = "";
                        if (String.IsNullOrEmpty(complexTypeUserDefined.QualifiedName.Namespace))
                        {
                            if (!String.IsNullOrEmpty(element.QualifiedName.Name))
                            {
                                complexTypeName = complexTypeUserDefined.QualifiedName.Name;
                            }
                            else
                            {
                                complexTypeName = complexTypeUserDefined.Name;
                            }
                        }
                        else 
                        {
                            complexTypeName = element.QualifiedName.Name;
                        }
                        if (complexTypeName.Equals(element.SchemaTypeName.Name) && complexTypeUserDefined.QualifiedName.Namespace.Equals(element.SchemaTypeName.Namespace))
                        {
                            complexTypeUserDefinedRef = complexTypeUserDefined;
                            break;
                        }
                    }
                }
            }
            // Marks a leaf. "/text()" is appended when the type is not complex, or is complex with
            // a content model, and no global complex type was matched. An xs:decimal Price under
            // "/Order" becomes "/Order/Price/text()". ElementSchemaType is filled only after
            // schema compilation.
            if ((element.SchemaType is XmlSchemaComplexType && ((XmlSchemaComplexType)element.SchemaType).ContentModel is XmlSchemaContentModel) ||
                (element.ElementSchemaType is XmlSchemaComplexType && ((XmlSchemaComplexType)element.ElementSchemaType).ContentModel is XmlSchemaContentModel) || (!(element.SchemaType is XmlSchemaComplexType) && !(element.ElementSchemaType is XmlSchemaComplexType)))
            {
                if (complexTypeUserDefinedRef == null)
                {
                    xpath += "/text()";
                }
            }
           

            TreeViewItem item = new TreeViewItem();
            item.IsExpanded = true;
            // Exact string equality, so a restored path must match prefixes and the "/text()"
            // suffix exactly.
            if (_xpath != null && !String.IsNullOrEmpty(_xpath))
            {
            	if (_xpath == xpath)
            	{
                    _selectedItem = item;
                    _selectedLinePos = _linepos;
            	}
            }

            // Header layout is fixed: [0] icon, [1] name with XPath tooltip, [2] hidden marker,
            // [3] spacer. FindInChildren, InitializeTree and XmlTree_SelectionChanged index these
            // positions, so reordering breaks them.
            Panel dp = new DockPanel();
            Image itemImg = new Image();
            itemImg.Height = 16;
            itemImg.Width = 14;
            

            itemImg.Margin = new Thickness(2);
            TextBlock textBox = new TextBlock();
            // Leaves get the element icon, and everything else the folder icon.
            if (xpath.EndsWith("/text()"))
            {
                itemImg.Source = CommonMethods.CreateBitmapFromSource(SourceCode.SmartObjects.Wizards.Properties.WizardSmartObjectResources.element, System.Drawing.Imaging.ImageFormat.Gif);
            }
            else {
                itemImg.Source = CommonMethods.CreateBitmapFromSource(SourceCode.SmartObjects.Wizards.Properties.WizardSmartObjectResources.elementfolder, System.Drawing.Imaging.ImageFormat.Gif);
            }
            dp.Children.Add(itemImg);
            dp.Height = 18;
            textBox.Text = elemName;
            textBox.ToolTip = xpath;
            dp.Children.Add(textBox);
            Image markImg = new Image();
            markImg.Visibility = Visibility.Hidden;
            markImg.Height = 16;
            markImg.VerticalAlignment = VerticalAlignment.Top;
            dp.Children.Add(markImg);
            TextBlock spacer = new TextBlock();
            spacer.Text = "  ";
            dp.Children.Add(spacer);
            item.Header = dp;
            if (replacePos == -1)
            {
                parentNode.Items.Add(item);
            }
            else 
            {
                parentNode.Items.RemoveAt(replacePos);
                parentNode.Items.Insert(replacePos, item);
            }
            // An element whose type is complex with a content model is mappable, and so is a plain
            // leaf. A complex type without a content model, such as a sequence, only contains
            // children. Each level adds 19 to indent.
            if (element.SchemaType is XmlSchemaComplexType || element.ElementSchemaType is XmlSchemaComplexType)
            {
                if (element.SchemaType is XmlSchemaComplexType)
                {
                    if (((XmlSchemaComplexType)element.SchemaType).ContentModel != null)
                    {
                        _mappableProps.Add(markImg);
                    }
                    WriteXmlSchemaComplexType((XmlSchemaComplexType)element.SchemaType, item, xpath, indent + 19);
                }
                else if (element.ElementSchemaType is XmlSchemaComplexType)
                {
                    if (((XmlSchemaComplexType)element.ElementSchemaType).ContentModel != null)
                    {
                        _mappableProps.Add(markImg);
                    }
                    WriteXmlSchemaComplexType((XmlSchemaComplexType)element.ElementSchemaType, item, xpath, indent + 19);
                }
            }
            else
            {
                if (complexTypeUserDefinedRef != null)
                {
                    if (complexTypeUserDefinedRef.ContentModel != null)
                    {
                        _mappableProps.Add(markImg);
                    }
                    // if it is a custom type do the following
                    WriteXmlSchemaComplexType(complexTypeUserDefinedRef, item, xpath, indent + 19);
                }
                else
                {
                    _mappableProps.Add(markImg);
                }
            }
        }
        #endregion
        #region private void WriteXmlSchemaAttribute(XmlSchemaAttribute attribute, TreeViewItem parentNode, string xpath)
        private void WriteXmlSchemaAttribute(XmlSchemaAttribute attribute, TreeViewItem parentNode, string xpath)
        {
            _linepos++;
            string attrName = "";
            if (String.IsNullOrEmpty(attribute.QualifiedName.Namespace))
            {
                if (!String.IsNullOrEmpty(attribute.QualifiedName.Name))
                {
                    xpath = xpath + "/@" + attribute.QualifiedName.Name;
                    attrName = attribute.QualifiedName.Name;
                }
                else
                {
                    if (attribute.Name != null)
                    {
                        xpath = xpath + "/@" + attribute.Name;
                    }
                    attrName = attribute.Name;
                }
            }
            else
            {
                string namespacePrefix = GetNamespacePrefix(attribute.QualifiedName.Namespace);
                if (!String.IsNullOrEmpty(namespacePrefix))
                {
                    xpath += string.Format("/@{0}:{1}", namespacePrefix, attribute.QualifiedName.Name);
                }
                else
                {
                    xpath = xpath + "/@" + attribute.QualifiedName.Name;
                }
                attrName = attribute.QualifiedName.Name;
            }
            
            if (attrName == null)
            {
                attrName = attribute.RefName.Name;
                xpath = xpath + "/@" + attribute.RefName.Name;
            }
            
            TreeViewItem item = new TreeViewItem();
            item.IsExpanded = true;
            // The header holds only the icon and the name, so lookups of Children[2] or "ref:"
            // labels do not apply to attributes.
            Panel dp = new DockPanel();
            Image itemImg = new Image();
            itemImg.Height = 16;
            itemImg.Width = 14;
            TextBlock textBox = new TextBlock();
            itemImg.Margin = new Thickness(2);
            itemImg.Source = CommonMethods.CreateBitmapFromSource(SourceCode.SmartObjects.Wizards.Properties.WizardSmartObjectResources.attribute, System.Drawing.Imaging.ImageFormat.Gif);
            dp.Children.Add(itemImg);
            dp.Height = 18;
            textBox.Text = attrName;
            textBox.ToolTip = xpath;
            dp.Children.Add(textBox);
            item.Header = dp;

            parentNode.Items.Add(item);
            Image markImg = new Image();
            markImg.Visibility = Visibility.Hidden;
            markImg.Height = 16;
            markImg.VerticalAlignment = VerticalAlignment.Top;
            if (_xpath != null && !String.IsNullOrEmpty(_xpath))
            {
                if (_xpath == xpath)
                {
                    _selectedItem = item;
                    _selectedLinePos = _linepos;
                }
            }
            // Every attribute counts as mappable, but its marker image is kept only in the list.
            _mappableProps.Add(markImg);

        }
        #endregion
        #region private void WriteXmlSchemaComplexType(XmlSchemaComplexType complexType, TreeViewItem parentNode, string xpath, int indent)
        /// <summary>
        /// A content model is written only through its simple-content extension attributes.
        /// Otherwise the attributes are written first, then the particle. A type already being
        /// expanded on the current path is not expanded again.
        /// </summary>
        private void WriteXmlSchemaComplexType(XmlSchemaComplexType complexType, TreeViewItem parentNode, string xpath, int indent)
        {
            // Example: a Node type whose sequence holds a child element of type Node. The inner
            // expansion returns here, so the child shows as a folder with no children.
            if (_typesInProgress.Contains(complexType))
            {
                return;
            }
            if (complexType.ContentModel != null)
            {
                WriteXmlContentModel(complexType.ContentModel, parentNode, xpath, indent);
            }
            else
            {
                if (complexType.Attributes.Count > 0)
                {
                    WriteXmlSchemaAttributes(complexType.Attributes, parentNode, xpath);
                }
                if (complexType.Particle != null)
                {
                    // The type is marked only while its particle is written, and the finally
                    // removes it even if writing throws. Sibling branches can therefore still
                    // expand the same type.
                    _typesInProgress.Add(complexType);
                    try
                    {
                        WriteXmlSchemaParticle(complexType.Particle, parentNode, xpath, indent);
                    }
                    finally
                    {
                        _typesInProgress.Remove(complexType);
                    }
                }
            }

        }
        #endregion

        #region private void WriteXmlSchemaAttributes(XmlSchemaObjectCollection attributes, TreeViewItem parentNode, string xpath)
        /// <summary>
        /// Writes each attribute; an attribute group reference writes the attributes of the global
        /// group it names.
        /// </summary>
        private void WriteXmlSchemaAttributes(XmlSchemaObjectCollection attributes, TreeViewItem parentNode, string xpath)
        {
            // Groups are matched by local name only; every matching group is written, and nested
            // group references recurse.
            foreach (XmlSchemaObject obj in attributes)
            {
                if (obj is XmlSchemaAttribute)
                {
                    this.WriteXmlSchemaAttribute((XmlSchemaAttribute)obj, parentNode, xpath);
                }
                else if (obj is XmlSchemaAttributeGroupRef)
                {
                    foreach (XmlSchemaObject item in _xmlSchema.Items)
                    {
                        XmlSchemaAttributeGroup group = item as XmlSchemaAttributeGroup;
                        if (group != null && group.Name == ((XmlSchemaAttributeGroupRef)obj).RefName.Name)
                        {
                            WriteXmlSchemaAttributes(group.Attributes, parentNode, xpath);
                        }
                    }
                }
            }
        }
        #endregion

        #region private void WriteXmlContentModel(XmlSchemaContentModel xmlSchemaContentModel, TreeViewItem parentNode, string xpath, int indent)
        /// <summary>
        /// Only a simple-content extension contributes, and then only its own attributes.
        /// Restrictions and complex content add no items.
        /// </summary>
        private void WriteXmlContentModel(XmlSchemaContentModel xmlSchemaContentModel, TreeViewItem parentNode, string xpath, int indent)
        {
            XmlSchemaSimpleContentExtension simpleContent = xmlSchemaContentModel.Content as XmlSchemaSimpleContentExtension;
            if (simpleContent != null)
            {
                WriteXmlSchemaAttributes(simpleContent.Attributes, parentNode, xpath);
            }
        }
        #endregion

        #region private void WriteXmlSchemaParticle(XmlSchemaParticle particle, TreeViewItem parentNode, string xpath, int indent)
        /// <summary>
        /// Sequences are flattened into the same parent, so their elements appear as siblings.
        /// Other particle kinds, such as choice or all, add no items.
        /// </summary>
        private void WriteXmlSchemaParticle(XmlSchemaParticle particle, TreeViewItem parentNode, string xpath, int indent)
        {

            if (particle is XmlSchemaElement)
            {
                WriteXmlSchemaElement((XmlSchemaElement)particle, parentNode, xpath, indent, -1);
            }
            else if (particle is XmlSchemaSequence)
            {
                foreach (XmlSchemaObject obj in ((XmlSchemaSequence)particle).Items)
                {
                    XmlSchemaParticle childParticle = (XmlSchemaParticle)obj;
                    WriteXmlSchemaParticle(childParticle, parentNode, xpath, indent);
                }
            }
            else
            {
                Console.WriteLine("Not Implemented for this type: {0}", particle.ToString());
            }
        }
        #endregion

        #region private void InitializeDataSet()
        /// <summary>
        /// Builds the tables behind the combos. Columns added by name are string columns, which is
        /// why other methods compare selected values with strings such as "Parameter".
        /// </summary>
        private void InitializeDataSet()
        {
            _set = new DataSet();
            
            DataTable mappingTypes = new DataTable("mappingTypes");
            mappingTypes.Columns.Add("mappingType");
            mappingTypes.Columns.Add("mappingTypeDisplay");
            _set.Tables.Add(mappingTypes);
            MappingTypeValue.Text = Resource.MappingPropertyInList;
			DataRow row = mappingTypes.NewRow();
            row["mappingType"] = PropertyMappingType.Parameter;
            row["mappingTypeDisplay"] = Resource.MappingParameterInList;
            mappingTypes.Rows.Add(row);
            row = mappingTypes.NewRow();
            row["mappingType"] = PropertyMappingType.Property;
            row["mappingTypeDisplay"] = Resource.MappingPropertyInList;
            mappingTypes.Rows.Add(row);
			row = mappingTypes.NewRow();
            row["mappingType"] = PropertyMappingType.Value;
            row["mappingTypeDisplay"] = Resource.MappingValueInList;
            mappingTypes.Rows.Add(row);

            DataTable propertyList = new DataTable("propertyList");
            propertyList.Columns.Add("name");
            propertyList.Columns.Add("displayname");
            // The property list joins the definition's properties with the temporary ones;
            // duplicate names are kept.
            for (int i = 0; i < _method.SmartObjectDefinition.Properties.Count; i++)
            {
                row = propertyList.NewRow();
                row["name"] = _method.SmartObjectDefinition.Properties[i].Name;
                row["displayname"] = _method.SmartObjectDefinition.Properties[i].Metadata.DisplayName;
                propertyList.Rows.Add(row);
            }

            for (int i = 0; i < _tempProperties.Count; i++)
            {
                row = propertyList.NewRow();
                row["name"] = _tempProperties[i].Name;
                row["displayname"] = _tempProperties[i].Metadata.DisplayName;
                propertyList.Rows.Add(row);
            }
            // Select with an empty filter returns every row sorted by display name; those rows are
            // copied into a new table, so the bound list is alphabetical ("Zip", "Amount" becomes
            // Amount, Zip).
            DataRow[] SOProperties = propertyList.Select("", "displayname");
            propertyList = new DataTable("propertyList");
            propertyList.Columns.Add("name");
            propertyList.Columns.Add("displayname");
            _set.Tables.Add(propertyList);
            for (int i = 0; i < SOProperties.Length; i++)
            {
                propertyList.Rows.Add(SOProperties[i].ItemArray);
            }
            
            
            
            DataTable parameterList = new DataTable("parameterList");
            parameterList.Columns.Add("name");
            parameterList.Columns.Add("displayname");
            for (int i = 0; i < _method.Parameters.Count; i++)
            {
                row = parameterList.NewRow();
                row["name"] = _method.Parameters[i].Name;
                row["displayname"] = _method.Parameters[i].Metadata.DisplayName;
                parameterList.Rows.Add(row);
            }

            for (int i = 0; i < _tempParameters.Count; i++)
            {
                row = parameterList.NewRow();
                row["name"] = _tempParameters[i].Name;
                row["displayname"] = _tempParameters[i].Metadata.DisplayName;
                parameterList.Rows.Add(row);
            }
            // Same sorting copy for parameters: method parameters plus temporary ones, ordered by
            // display name.
            DataRow[] SOParameters = parameterList.Select("", "displayname");
            parameterList = new DataTable("parameterList");
            parameterList.Columns.Add("name");
            parameterList.Columns.Add("displayname");
            _set.Tables.Add(parameterList);
            for (int i = 0; i < SOParameters.Length; i++)
            {
                parameterList.Rows.Add(SOParameters[i].ItemArray);
            }
            

            // Each system option stores the SystemType name as its value, with a resource string
            // to show.
            DataTable systemValues = new DataTable("systemValues");
            systemValues.Columns.Add("systemValue");
            systemValues.Columns.Add("displayname");
            _set.Tables.Add(systemValues);
            row = systemValues.NewRow();
			row["systemValue"] = SourceCode.SmartObjects.Authoring.SystemType.ThisSmartObjectDisplayName.ToString();
            row["displayname"] = Resource.SystemSODisplayName;
            systemValues.Rows.Add(row);
            row = systemValues.NewRow();
            row["systemValue"] = SourceCode.SmartObjects.Authoring.SystemType.ThisSmartObjectGuid.ToString();
            row["displayname"] = Resource.SystemSOGuid;
            systemValues.Rows.Add(row);
            row = systemValues.NewRow();
            row["systemValue"] = SourceCode.SmartObjects.Authoring.SystemType.ThisSmartObjectName.ToString();
            row["displayname"] = Resource.SystemSOName;
            systemValues.Rows.Add(row);
            row = systemValues.NewRow();
            row["systemValue"] = SourceCode.SmartObjects.Authoring.SystemType.ConnectedUserFQN.ToString();
            row["displayname"] = Resource.SystemSOConnectedUser;
            systemValues.Rows.Add(row);
            row = systemValues.NewRow();
            row["systemValue"] = SourceCode.SmartObjects.Authoring.SystemType.ConnectedUserEmail.ToString();
            row["displayname"] = Resource.SystemSOConnectedUserEmail;
            systemValues.Rows.Add(row);
            row = systemValues.NewRow();
            row["systemValue"] = SourceCode.SmartObjects.Authoring.SystemType.ConnectedUserName.ToString();
            row["displayname"] = Resource.SystemSOConnectedUserName;
            systemValues.Rows.Add(row);
            row = systemValues.NewRow();
            row["systemValue"] = SourceCode.SmartObjects.Authoring.SystemType.ConnectedUserDisplayName.ToString();
            row["displayname"] = Resource.SystemSOConnectedUserDisplayName;
            systemValues.Rows.Add(row);
            row = systemValues.NewRow();
            row["systemValue"] = SourceCode.SmartObjects.Authoring.SystemType.ConnectedUserManager.ToString();
            row["displayname"] = Resource.SystemSOConnectedUserManager;
            systemValues.Rows.Add(row);
            row = systemValues.NewRow();
            row["systemValue"] = SourceCode.SmartObjects.Authoring.SystemType.ServerDate.ToString();
            row["displayname"] = Resource.SystemSOServerDate;
            systemValues.Rows.Add(row);
            row = systemValues.NewRow();
            row["systemValue"] = SourceCode.SmartObjects.Authoring.SystemType.ServerTime.ToString();
            row["displayname"] = Resource.SystemSOServerTime;
            systemValues.Rows.Add(row);
            row = systemValues.NewRow();
            row["systemValue"] = SourceCode.SmartObjects.Authoring.SystemType.ServerDateTime.ToString();
            row["displayname"] = Resource.SystemSOServerDateTime;
            systemValues.Rows.Add(row);

            // The two XML mapping choices, stored as the XmlMappingType names Text and XML.
            DataTable xmlMappingType = new DataTable("xmlMappingType");
            xmlMappingType.Columns.Add("name");
            xmlMappingType.Columns.Add("displayname");
            
            row = xmlMappingType.NewRow();
            row["name"] = SourceCode.SmartObjects.Authoring.XmlMappingType.Text.ToString();
            row["displayname"] = "Text";
            xmlMappingType.Rows.Add(row);
            row = xmlMappingType.NewRow();
            row["name"] = SourceCode.SmartObjects.Authoring.XmlMappingType.XML.ToString();
            row["displayname"] = "Xml";
            xmlMappingType.Rows.Add(row);
            _set.Tables.Add(xmlMappingType);
            

            // Each combo gets its table as DataContext; rows added later, as the create dialog
            // does, reach the bound combo.
            MappingTypeCombo.DataContext = _set.Tables["mappingTypes"];
            SOPropertyCombo.DataContext = _set.Tables["propertyList"];
            SOParameterCombo.DataContext = _set.Tables["parameterList"];
            SystemCombo.DataContext = _set.Tables["systemValues"];
            XmlMappingTypeCombo.DataContext = _set.Tables["xmlMappingType"];
        }
        #endregion

        #region private void HideAllOptions()
        /// <summary>
        /// Collapses all four value editors and their labels and empties the value field, so
        /// switching type discards any typed value.
        /// </summary>
        private void HideAllOptions()
        {
            SOParameterCombo.Visibility = Visibility.Collapsed;
            SOParameterName.Visibility = Visibility.Collapsed;
            SOPropertyCombo.Visibility = Visibility.Collapsed;
            SOPropertyName.Visibility = Visibility.Collapsed;
            SystemCombo.Visibility = Visibility.Collapsed;
            SystemName.Visibility = Visibility.Collapsed;
            this.ValueText.Visibility = Visibility.Collapsed;
            ValueName.Visibility = Visibility.Collapsed;
            
            K2Field fld = this.ValueText.K2Field;
            fld.Parts.Clear();
            this.ValueText.K2Field = fld;
        }
        #endregion

        #region private void createButton_Click(object sender, RoutedEventArgs e)
        /// <summary>
        /// Needs a selected node, since its name text becomes the default for the new item. Only
        /// Property and Parameter build a create dialog, each passing its own table first; other
        /// types return without showing anything.
        /// </summary>
        private void createButton_Click(object sender, RoutedEventArgs e)
        {

            if (!(String.IsNullOrEmpty(_xpathDisplay)))
            {
                if (_createItem != null)
                {
                    _createItem.Dispose();
                    _createItem = null;
                }
                if (MappingTypeCombo.SelectedValue.ToString() == "Property")
                {
                    _createItem = new CreateItem((PropertyMappingType)Enum.Parse(typeof(PropertyMappingType), MappingTypeCombo.SelectedValue.ToString()), _xpathDisplay, _set.Tables["propertyList"], _set.Tables["parameterList"], _method);
                }
                else if (MappingTypeCombo.SelectedValue.ToString() == "Parameter")
                {
                    _createItem = new CreateItem((PropertyMappingType)Enum.Parse(typeof(PropertyMappingType), MappingTypeCombo.SelectedValue.ToString()), _xpathDisplay, _set.Tables["parameterList"], _set.Tables["propertyList"], _method);
                }
                if (_createItem == null)
                {
                    return;
                }
                // The modal window is hosted under this page's window handle;
                // createWindow_OKClicked handles its OK, and it is disposed once Show returns.
                IModalWindow newWindow = ModalWindow.ShowModalWindow(_window.WindowHandle, _createItem, new System.Windows.Size(_createItem.Width, _createItem.Height), false);
                _createItem.Window = (ModalWindow)newWindow;
                newWindow.CreateButtonArea(true);
                newWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(createWindow_OKClicked);
                // The title uses the display name of the service object that owns the XML property
                // or parameter.
                if (_xmlProp != null)
                {
                    newWindow.SetTitle(string.Format(Resource.MapProperty, ((ServiceObjectProperty)_xmlProp).ServiceObject.Metadata.DisplayName));
                }
                else 
                {
                    newWindow.SetTitle(string.Format(Resource.MapProperty, ((ServiceObjectMethodParameter)_xmlParam).ServiceObjectMethod.ServiceObject.Metadata.DisplayName));
                }
                newWindow.ShowButton(ModalWindowButtonTypes.OK);
                newWindow.ShowButton(ModalWindowButtonTypes.Cancel);
                newWindow.Show();
                newWindow.Dispose();
                newWindow = null;
            }
            else
            {
                ModalWindow.ShowMessage(_window.WindowHandle, ModalWindowIconTypes.Warning, Resource.WarningHead, string.Format(Resource.NoXmlNodeSelected), new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
            }
            
        }
        #endregion
        #region private void createWindow_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
        /// <summary>
        /// Reads the type combo again to decide what to create. The display name keeps the typed
        /// text, and the system name comes from FormatSystemName. The new row is appended unsorted
        /// and selected at once. On invalid input the dialog content is kept so it can be
        /// corrected.
        /// </summary>
        private void createWindow_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            if (_createItem.IsValidValue())
            {
                if (MappingTypeCombo.SelectedValue.ToString() == "Property")
                {
                    SmartPropertyDefinition newSmartProperty = new SmartPropertyDefinition();
                    newSmartProperty.Metadata.DisplayName = _createItem.CreatedValue.Text;
                    newSmartProperty.Name = FormatSmartObject.FormatSystemName(_createItem.CreatedValue.Text);

                    // Added to the caller's list as well as the table, so the new definition
                    // survives after this page closes.
                    _tempProperties.Add(newSmartProperty);

                    DataRow row = _set.Tables["propertyList"].NewRow();
                    row["name"] = newSmartProperty.Name;
                    row["displayname"] = newSmartProperty.Metadata.DisplayName;
                    _set.Tables["propertyList"].Rows.Add(row);
                    SOPropertyCombo.SelectedValue = newSmartProperty.Name;
                }
                else
                {
                    SmartMethodParameterDefinition newSmartParameter = new SmartMethodParameterDefinition();
                    newSmartParameter.Metadata.DisplayName = _createItem.CreatedValue.Text;
                    newSmartParameter.Name = FormatSmartObject.FormatSystemName(_createItem.CreatedValue.Text);

                    _tempParameters.Add(newSmartParameter);

                    DataRow row = _set.Tables["parameterList"].NewRow();
                    row["name"] = newSmartParameter.Name;
                    row["displayname"] = newSmartParameter.Metadata.DisplayName;
                    _set.Tables["parameterList"].Rows.Add(row);
                    SOParameterCombo.SelectedValue = newSmartParameter.Name;
                }
                if (_createItem != null)
                {
                    _createItem.Dispose();
                    _createItem = null;
                }
            }
            else
            {
                ModalWindow.ShowMessage(_window.WindowHandle, ModalWindowIconTypes.Error, Resource.ErrorHead, string.Format(Resource.InvalidNameMessage, _createItem.CreatedValue.Text), new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
            }
        }
        #endregion
        #region private void cancelButton_Click(object sender, RoutedEventArgs e)
        /// <summary>
        /// Closes without raising OKClicked, so the caller's mapping is left unchanged.
        /// </summary>
        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (_window != null)
            {
                _window.Close();
            }
        }
        #endregion
        #region private void okButton_Click(object sender, RoutedEventArgs e)
        /// <summary>
        /// The event fires only after validation; subscribers read XPath and the combos before the
        /// window closes.
        /// </summary>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            if (IsValidChoice())
            {
                if (OKClicked != null)
                {
                    OKClicked();
                }
                if (_window != null)
                {
                    _window.Close();
                }
            }
        }
        #endregion

		#region private bool IsValidChoice()
	    /// <summary>
	    /// Checks for a selected node first, then for a value in the editor matching the chosen
	    /// type. Each failure points the window's error display at the control concerned, while an
	    /// unknown type fails with no message.
	    /// </summary>
	    private bool IsValidChoice()
        {
            if (String.IsNullOrEmpty(_xpath))
            {
                _window.ShowK2Error(XmlTree, Resource.Err_NodeUnselected);
                return false;
            }
            switch (MappingTypeCombo.SelectedValue.ToString())
			{
			    case "Parameter":
				{
				    if (SOParameterCombo.SelectedValue != null && !String.IsNullOrEmpty(SOParameterCombo.SelectedValue.ToString())) 
						{
							return true; 
						}
						else
						{
                            _window.ShowK2Error(SOParameterCombo, Resource.Err_ParameterEmpty);
                            return false;
						}
				}
			    case "Property":
				{
				    if (SOPropertyCombo.SelectedValue != null && !String.IsNullOrEmpty(SOPropertyCombo.SelectedValue.ToString())) 
						{
							return true; 
						}
						else
						{
						    _window.ShowK2Error(SOPropertyCombo, Resource.Err_PropertyEmpty);
						    return false;
						}
				}
				case "System":
				{
				    if (SystemCombo.SelectedValue != null && !String.IsNullOrEmpty(SystemCombo.SelectedValue.ToString()))
						{
							return true; 
						}
						else
						{
							_window.ShowK2Error(SystemCombo, Resource.Err_SystemEmpty);
							return false;
						}
				}
				case "Value":
				{
				    if (!this.ValueText.IsEmpty) 
						{
							return true;
						}
						else
						{
							_window.ShowK2Error(this.ValueText, Resource.Err_ValueEmpty);
							return false;
						}
				}
			    default:
				{
				    return false;
				}
			}
        }
        #endregion

		#region Event Handlers
        #region private void MappingType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		/// <summary>
		/// Clears earlier errors and shows only the editor for the new type; Parameter and Property
		/// also enable Create. A null selection is ignored.
		/// </summary>
		private void MappingType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (MappingTypeCombo.SelectedValue != null)
			{
                HideK2Errors();
				switch (MappingTypeCombo.SelectedValue.ToString())
				{
					case "Parameter":
						{
							HideAllOptions();
							_createButton.IsEnabled = true;
							this.SOParameterCombo.Visibility = Visibility.Visible;
							this.SOParameterName.Visibility = Visibility.Visible;
							break;
						}
					case "Property":
						{
							HideAllOptions();
							_createButton.IsEnabled = true;
							this.SOPropertyCombo.Visibility = Visibility.Visible;
							this.SOPropertyName.Visibility = Visibility.Visible;
							break;
						}
					case "System":
						{
							HideAllOptions();
							this.SystemCombo.Visibility = Visibility.Visible;
							this.SystemName.Visibility = Visibility.Visible;
							break;
						}
					case "Value":
						{
							HideAllOptions();
							this.ValueText.Visibility = Visibility.Visible;
							this.ValueName.Visibility = Visibility.Visible;
							break;
						}
				}
			}
		}
        #endregion

        #region private void XmlTree_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		/// <summary>
		/// The tooltip of the name TextBlock holds the XPath written during the build, so selecting
		/// an item sets both the path and the display name. Headers that are not DockPanels are
		/// ignored.
		/// </summary>
		private void XmlTree_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if(e.NewValue != null)
			{
				
				DockPanel item = ((HeaderedItemsControl)e.NewValue).Header as DockPanel;
				if (item != null)
				{
					TextBlock text = item.Children[1] as TextBlock;
					if (text == null)
					{
						text = item.Children[0] as TextBlock;
					}
					
					_xpath = text.ToolTip.ToString();
					_xpathDisplay = text.Text;
					_selectedItem = e.NewValue as TreeViewItem;
				}		
			}
		}
        #endregion

        #region private void XmlMapping_Loaded(object sender, RoutedEventArgs e)
        /// <summary>
        /// Scrolls by lines toward the restored item; with the tenth written node selected,
        /// LineDown runs 14 times. Nothing happens unless a build before loading found a match.
        /// </summary>
        private void XmlMapping_Loaded(object sender, RoutedEventArgs e)
        {
            if (_selectedItem != null)
            {
                for (int i = 0; i < _selectedLinePos + 4; i++)
                {
                    scroller.LineDown();
                }

            }
        }
        #endregion
		#endregion

        #region internal delegate void OnOKClicked()
        /// <summary>
        /// Parameterless; subscribers pull the result through XPath and the page's controls.
        /// </summary>
        internal delegate void OnOKClicked();
        #endregion
        #region ~XmlMapping()
        /// <summary>
        /// Runs only when Dispose was not called, and releases nothing managed; Dispose(false) just
        /// drops references.
        /// </summary>
        ~XmlMapping()
        {
            Dispose(false);
            _isDisposed = true;
        }
        #endregion
        #region public void Dispose()
        /// <summary>
        /// A second call returns at once, and the finalizer is suppressed after the managed
        /// cleanup.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }
        #endregion
        #region protected virtual void Dispose(bool disposing)
        /// <summary>
        /// With disposing true, the data set, create item, Create button and value field are
        /// disposed and the value field leaves the grid. Both paths then drop every reference, so
        /// no other method works after this.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_set != null)
                {
                    _set.Dispose();
                }
                if (_createItem != null)
                {
                    _createItem.Dispose();
                }
                if (_createButton != null)
                {
                    _createButton.Dispose();
                }

                if (_mappableProps != null)
                {
                    // Each entry is nulled before the list is cleared.
                    for (int i = 0; i < _mappableProps.Count; i++)
                    {
                        _mappableProps[i] = null;
                    }
                    _mappableProps.Clear();
                }
				
				if(_namespaces != null)
				{
				    for (int i = 0; i < _namespaces.Length; i++)
				    {
				        _namespaces[i] = null;
				    }  
				}
				
                _xpath = "";
                _xpathDisplay = "";
                if (ValueText != null)
                {
                    ValueText.Dispose();
                    if (mainGrid != null)
                    {
                        mainGrid.Children.Remove(ValueText);
                    }
                }
            }
            _window = null;
            _xmlProp = null;
            _xmlParam = null;
            _tempParameters = null;
            _tempProperties = null;
            _selectedItem = null;
            _namespaces = null;
            _mappableProps = null;
            _createItem = null;
            _method = null;
            _xmlSchema = null;
            _createButton = null;
            _set = null;
            ValueText = null;
        }
        #endregion
        #region public bool IsDisposed
        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }
        #endregion

        #region private void HideK2Errors()
        /// <summary>
        /// Clears error marks from the value editors and the type combo; does nothing before a
        /// window is assigned.
        /// </summary>
        private void HideK2Errors()
        {
            if (_window != null)
            {
                _window.HideK2Error(SOParameterCombo);
                _window.HideK2Error(SOPropertyCombo);
                _window.HideK2Error(MappingTypeCombo);
                _window.HideK2Error(SystemCombo);
                _window.HideK2Error(ValueText);
            }
        }
        #endregion
    }
}
