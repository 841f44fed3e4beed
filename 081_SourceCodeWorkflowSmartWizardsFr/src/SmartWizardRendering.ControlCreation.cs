/*
 * Turns one XML element of a wizard definition, read through an XPathNavigator, into a positioned
 * WPF control. The lowercased tag name picks the control kind and its own setup, and every branch
 * leaves its result in one shared local that a common tail then finishes with Tag, size, margin
 * and enablement. Declared actions are not run here. Their names are stored in _actionMappings
 * under the element's Name, or the Name plus a suffix such as "_Uncheck", "_Drilldown" or "_load",
 * and the class's generic event handlers look them up later. Other class-level collections gather
 * validation rules, spinner texts, confirm texts and service-instance controls for use after
 * creation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.SmartObjects.Filter;
using Path = System.IO.Path;
using Image = System.Windows.Controls.Image;


namespace SourceCode.Workflow.SmartWizards.Framework
{
    public sealed partial class SmartWizardRendering : IDisposable
    {
        #region Private Methods

        /// <summary>
        /// Builds and returns the control for the element the navigator is positioned on. It throws
        /// when the Name attribute is empty and when a static Values list is malformed. The switch
        /// sets element and, for most kinds, controlHeight. Kinds that leave controlHeight at 0
        /// (image, k2data, both grids, breadcrumbs, modal dialog, pickers, filter grid) end up 0
        /// high unless a Height attribute parses. The tail after the switch runs whenever element
        /// is not null.
        /// </summary>
        private FrameworkElement CreateControlFromXPathNavigator(XPathNavigator xpathnavigator)
        {
            FrameworkElement element = null;
            // Fallback height for the chosen kind; the tail uses it only when the Height attribute
            // does not parse as an integer.
            var controlHeight = 0;
            WizardListItem item = null;
            var key = string.Empty;
            // Besides holding item text inside the list loops, text is later written into the Tag
            // as SavedValue. Only the listbox and combobox loops change it, so it carries the
            // display text of the last static item there and stays empty for every other kind.
            var text = string.Empty;
            var value = string.Empty;
            var defaultValue = false;
            List<string> keys = null;
            var elName = xpathnavigator.GetAttribute("Name", "");
            // The raw Required string goes into every control's Tag as "Required=...". Where a
            // control has IsRequired, it counts as required only when it equals "true" in any
            // letter case.
            var required = xpathnavigator.GetAttribute("Required", "");

            // The name is mandatory because it keys the action mappings and validations and
            // becomes the WPF Name of the control.
            if (string.IsNullOrEmpty(elName))
            {
                throw new Exception(string.Format(Resource.NameRequiredError, xpathnavigator.Name));
            }

            // Matching is on the lowercased tag, so "TextBox" and "textbox" take the same branch;
            // unrecognised tags fall through to default.
            switch (xpathnavigator.Name.ToLower())
            {
                case "k2returnmapping":
                case "k2textbox":
                case "textbox":
                    
                    controlHeight = 20;
                    // Only "k2textbox" yields a K2TextBoxEx; "k2returnmapping" and "textbox" both
                    // yield a K2FieldMapping, and the rest of the branch sets them up identically.
                    var addedTextBox = xpathnavigator.Name.ToLower() == "k2textbox" ? new K2TextBoxEx() : new K2FieldMapping();
                    // ReturnsList counts only when it equals "true" ignoring case; any other
                    // value, or no attribute, gives false. The flag is set on both the control and
                    // its field.
                    var isList = string.Compare(xpathnavigator.GetAttribute("ReturnsList", ""), "true", true) == 0;

                    addedTextBox.K2FieldIsList = isList;
                    // The field starts as a single ValueTypePart holding the Text attribute, so
                    // Text seeds the box's initial value.
                    addedTextBox.K2Field = new K2Field(new K2FieldPart[] { new ValueTypePart(xpathnavigator.GetAttribute("Text", "")) })
                    {
                        IsList = isList
                    };

                    addedTextBox.IsRequired = string.Compare(required, "true", true) == 0;

                    var waterMarkText = xpathnavigator.GetAttribute("WatermarkText", "");
                    if (!string.IsNullOrEmpty(waterMarkText))
                    {
                        addedTextBox.OverrideInfoMessage = true;
                        addedTextBox.WaterMarkText = waterMarkText;
                    }

                    var lostFocusEventClick = xpathnavigator.GetAttribute("LostFocus", "");
                    if (!string.IsNullOrEmpty(lostFocusEventClick))
                    {
                        // The LostFocus action is keyed by the bare element name.
                        // generic_ControlHandler is attached only when such an action is declared.
                        _actionMappings.Add(elName, lostFocusEventClick);
                        addedTextBox.LostFocus += new RoutedEventHandler(generic_ControlHandler);
                    }

                    addedTextBox.BindableParentWindow = _parentWindow;
                    addedTextBox.Context = _context;

                    var maxLength = int.MaxValue;
                    // When MaxLength is missing or not an integer, no handler is attached and the
                    // box has no length limit.
                    if (int.TryParse(xpathnavigator.GetAttribute("MaxLength", ""), out maxLength))
                    {
                        addedTextBox.TextChanged += (s, e) =>
                        {
                            // After each change, content longer than maxLength is cut to its first
                            // maxLength characters and rebuilt as one ValueTypePart, then the
                            // caret moves to the end. With MaxLength 5, typing "f" after "abcde"
                            // gives "abcdef", which is cut back to "abcde".
                            if (addedTextBox.K2Field.Text.Length > maxLength)
                            {
                                addedTextBox.K2Field = new K2Field(new K2FieldPart[] { new ValueTypePart(addedTextBox.K2Field.Text.Substring(0, maxLength)) });
                                addedTextBox.MoveCaretToEnd();
                            }
                        };
                    }

                    // If name exists in references, disable drop and enable paste on control
                    if (_xpathnavigator.Select("/SmartWizard/References/Reference[@SystemName='" + "{" + elName + "}" + "']").MoveNext())
                    {
                        // The query runs against the whole wizard document held in
                        // _xpathnavigator, not the current element. It matches a Reference whose
                        // SystemName is the element name in braces, for example "{Customer}" for
                        // Name "Customer". Matching boxes also route DragOver and FieldPartsPasted
                        // to the k2box handlers.
                        addedTextBox.AllowDrop = false;
                        addedTextBox.DragOver += new DragEventHandler(k2box_DragOver);
                        addedTextBox.FieldPartsPasted += new FieldPartsPastedHandler(k2box_FieldPartsPasted);
                    }

                    var allowUserInput = xpathnavigator.GetAttribute("AllowUserInput", "");
                    // User input defaults to allowed when the attribute is absent. A present but
                    // unparsable value such as "yes" yields false, because bool.TryParse writes
                    // false on failure.
                    bool userInput = true;
                    if (!string.IsNullOrEmpty(allowUserInput))
                    {
                        bool.TryParse(allowUserInput, out userInput);
                    }

                    addedTextBox.AllowUserInput = userInput;

                    element = addedTextBox;
                    break;
                case "button":

                    controlHeight = 20;
                    var addedButton = new System.Windows.Controls.Button();
                    var content = xpathnavigator.GetAttribute("Text", "");
                    object finalContent = null;
                    var buttonClick = xpathnavigator.GetAttribute("Click", "");
                    if (!string.IsNullOrEmpty(buttonClick))
                    {
                        // The Click action is keyed by the element name and reaches
                        // generic_ControlHandler through the button's Click event.
                        _actionMappings.Add(elName, buttonClick);
                        var confirmText = xpathnavigator.GetAttribute("ConfirmText", "");
                        // ConfirmText is recorded only for buttons that have a Click action, keyed
                        // by the button instance; the ContainsKey guard keeps one entry per
                        // button.
                        if(!string.IsNullOrEmpty(confirmText) && !_buttonsWithConfirmText.ContainsKey(addedButton))
                            _buttonsWithConfirmText.Add(addedButton, confirmText);
                        addedButton.Click += new RoutedEventHandler(generic_ControlHandler);
                    }

                    var iconPath = xpathnavigator.GetAttribute("Icon", "");

                    // With an Icon, the content becomes a horizontal panel of a 12x12 image and a
                    // text block, aligned left. Without one, the Text attribute is the content.
                    if (!string.IsNullOrEmpty(iconPath))
                    {
                        var panel = new StackPanel() { Orientation = Orientation.Horizontal };
                        Image image = null;

                        try
                        {
                            // The icon path is the wizard folder, a backslash and the Icon
                            // attribute, parsed as an absolute Uri. If building the image throws,
                            // the catch substitutes the placeholder resource image at the same
                            // size.
                            image = new Image()
                            {
                                Source = new BitmapImage(new Uri(_wizardpath + "\\" + iconPath, UriKind.Absolute)),
                                Width = 12,
                                Height = 12,
                                Stretch = System.Windows.Media.Stretch.Uniform,
                                Margin = new Thickness(0)
                            };
                        }
                        catch
                        {
                            var image16 = new BitmapImage();
                            using (var memStream = new MemoryStream())
                            {
                                // The placeholder bitmap is turned into an icon through its handle
                                // and saved into the memory stream so that BitmapImage can decode
                                // it.
                                System.Drawing.Icon.FromHandle(Resource.PlaceHolder16.GetHicon()).Save(memStream);
                                // Save leaves the stream positioned at its end. Rewinding to 0
                                // lets the decoder read the icon data from the start.
                                memStream.Position = 0;
                                image16.BeginInit();
                                image16.StreamSource = memStream;
                                image16.EndInit();
                                // Freezing makes the decoded placeholder read-only before it is
                                // assigned to the Image.
                                image16.Freeze();
                                image = new Image
                                {
                                    Source = image16,
                                    Width = 12,
                                    Height = 12,
                                    Stretch = System.Windows.Media.Stretch.Uniform,
                                    Margin = new Thickness(0)
                                };
                            }
                        }

                        // The text block beside the icon is given empty text, so an icon button
                        // shows only its icon.
                        var textBlock = new TextBlock()
                        {
                            FontFamily = new System.Windows.Media.FontFamily("verdana"),
                            FontSize = 12,
                            Text = ""
                        };

                        panel.Children.Add(image);
                        panel.Children.Add(textBlock);
                        finalContent = panel;
                        addedButton.HorizontalContentAlignment = HorizontalAlignment.Left;
                    }
                    else
                    {
                        finalContent = content;
                    }

                    addedButton.Content = finalContent;
                    element = addedButton;
                    break;
                case "k2button":

                    controlHeight = 20;
                    // K2Button exposes its own OnClick delegate, so its Click action goes to
                    // generic_k2buttonHandler rather than generic_ControlHandler. buttonClick is
                    // the variable declared in the button branch, reassigned here.
                    var k2Button = new K2Button();
                    k2Button.Content = xpathnavigator.GetAttribute("Text", "");
                    buttonClick = xpathnavigator.GetAttribute("Click", "");
                    if (!string.IsNullOrEmpty(buttonClick))
                    {
                        _actionMappings.Add(elName, buttonClick);
                        k2Button.Click += new K2Button.OnClick(generic_k2buttonHandler);
                    }

                    element = k2Button;
                    break;
                case "label":

                    // Labels are single-line TextBlocks 22 units high, and text too wide for the
                    // set width is trimmed at a word boundary with an ellipsis.
                    controlHeight = 22;
                    element = new TextBlock()
                    {
                        Text = xpathnavigator.GetAttribute("Text", ""),
                        IsEnabled = true,
                        TextTrimming = TextTrimming.WordEllipsis,
                        TextWrapping = TextWrapping.NoWrap
                    };
                    break;
                case "checkbox":

                    controlHeight = 20;
                    var myCheckBox = new CheckBox();
                    var checked1 = false;
                    // A missing or unparsable Checked attribute leaves the box unchecked.
                    bool.TryParse(xpathnavigator.GetAttribute("Checked", ""), out checked1);
                    myCheckBox.IsChecked = checked1;
                    myCheckBox.Content = xpathnavigator.GetAttribute("Text", "");
                    myCheckBox.VerticalContentAlignment = VerticalAlignment.Top;
                    myCheckBox.Checked += new RoutedEventHandler(checkbox_Checked);
                    myCheckBox.Unchecked += new RoutedEventHandler(checkbox_Unchecked);
                    if (!string.IsNullOrEmpty(xpathnavigator.GetAttribute("CheckBoxGroup", "")))
                    {
                        // The group is recorded in the Tag with a trailing separator, for example
                        // "CheckBoxGroup=Opts&". The tail later puts Required and SavedValue in
                        // front of it.
                        myCheckBox.Tag = String.Concat("CheckBoxGroup=", xpathnavigator.GetAttribute("CheckBoxGroup", ""), "&");
                    }

                    var ClickEventHandler = xpathnavigator.GetAttribute("Click", "");
                    if (!string.IsNullOrEmpty(ClickEventHandler))
                    {
                        // The Click and Uncheck actions are only recorded here, under elName and
                        // elName + "_Uncheck". The events wired on this control are Checked and
                        // Unchecked, which go to checkbox_Checked and checkbox_Unchecked.
                        _actionMappings.Add(elName, ClickEventHandler);
                    }

                    var uncheckEventHandler = xpathnavigator.GetAttribute("Uncheck", "");
                    if (!string.IsNullOrEmpty(uncheckEventHandler))
                    {
                        _actionMappings.Add(elName + "_Uncheck", uncheckEventHandler);
                    }

                    element = myCheckBox;
                    break;
                case "togglebutton":

                    controlHeight = 20;
                    var myToggleButton = new K2Toggle()
                    {
                        VerticalContentAlignment = VerticalAlignment.Top
                    };

                    // toggleButton_Checked is attached to every toggle, whether or not an
                    // OnToggled action is declared; that action is stored under elName +
                    // "_OnToggled".
                    myToggleButton.Click += new RoutedEventHandler(toggleButton_Checked);

                    var onToggledHandler = xpathnavigator.GetAttribute("OnToggled", "");
                    if (!string.IsNullOrEmpty(onToggledHandler))
                    {
                        _actionMappings.Add(elName + "_OnToggled", onToggledHandler);
                    }

                    element = myToggleButton;
                    break;
                case "radiobutton":

                    controlHeight = 20;
                    var myRadioButton = new RadioButton();
                    var radioButtonChecked = false;
                    bool.TryParse(xpathnavigator.GetAttribute("Checked", ""), out radioButtonChecked);
                    myRadioButton.IsChecked = radioButtonChecked;
                    myRadioButton.Content = xpathnavigator.GetAttribute("Text", "");
                    myRadioButton.VerticalContentAlignment = VerticalAlignment.Top;
                    myRadioButton.HorizontalContentAlignment = HorizontalAlignment.Right;
                    // WPF makes radio buttons that share a GroupName mutually exclusive, and an
                    // empty GroupName groups them by their parent panel instead.
                    myRadioButton.GroupName = xpathnavigator.GetAttribute("RadioButtonGroup", "");
                    // Radio buttons reuse the checkbox handlers for their Checked and Unchecked
                    // events.
                    myRadioButton.Checked += new RoutedEventHandler(checkbox_Checked);
                    myRadioButton.Unchecked += new RoutedEventHandler(checkbox_Unchecked);

                    var radioClickEvent = xpathnavigator.GetAttribute("Click", "");
                    if (!string.IsNullOrEmpty(radioClickEvent))
                    {
                        _actionMappings.Add(elName, radioClickEvent);
                    }

                    element = myRadioButton;
                    break;
                case "listbox":

                    controlHeight = 20;
                    var listbox = new ListBox();

                    var clickEvent = xpathnavigator.GetAttribute("Click", "");
                    if (!string.IsNullOrEmpty(clickEvent))
                    {
                        _actionMappings.Add(elName, clickEvent);
                        // For a list box the Click action fires on SelectionChanged, not on a
                        // mouse click.
                        listbox.SelectionChanged += new SelectionChangedEventHandler(generic_ControlHandler);
                    }

                    // Static items come from a child "Values" element whose children each become
                    // one item. The node is re-parsed into an XElement from its OuterXml.
                    var xmlContent = xpathnavigator.SelectSingleNode("Values");
                    if (xmlContent != null)
                    {
                        var el = XElement.Parse(xmlContent.OuterXml);
                        keys = new List<string>();

                        foreach (var listboxItem in el.Elements())
                        {
                            // The linkage check sits inside the loop, so it throws only when at
                            // least one static item exists; an empty Values element passes.
                            if (checkIfListControlIsLinkedToSmartObjectMappings(elName))
                            {
                                throw new Exception(string.Format(Resource.StaticValuesError, elName));
                            }
                            // For <Item Key="A">Alpha</Item> the key is "A" and the text "Alpha".
                            // A missing Key attribute gives null, which the empty check below
                            // rejects.
                            key = listboxItem.Attribute("Key") == null ? null : listboxItem.Attribute("Key").Value;
                            text = listboxItem.Value;
                            // bool.TryParse on a missing Default attribute (null) gives false, so
                            // items are not preselected unless marked.
                            bool.TryParse(listboxItem.Attribute("Default") == null ? null : listboxItem.Attribute("Default").Value, out defaultValue);

                            if (string.IsNullOrEmpty(key))
                            {
                                throw new Exception(Resource.ListBoxItemError);
                            }
                            // Keys must be unique within one control. A second Key="A" in the same
                            // Values list throws DuplicateStaticKeysError.
                            if (!keys.Contains(key))
                            {
                                keys.Add(key);
                            }
                            else
                            {
                                throw new Exception(string.Format(Resource.DuplicateStaticKeysError, key, elName));
                            }
                            // An item with no inner text shows its key, so <Item Key="B"/>
                            // displays "B".
                            if (string.IsNullOrEmpty(text))
                            {
                                text = key;
                            }

                            item = new WizardListItem(key, text);
                            listbox.Items.Add(item);

                            // Each Default item is assigned in turn, so when several are marked,
                            // the last one becomes the SelectedItem.
                            if (defaultValue)
                            {
                                listbox.SelectedItem = item;
                            }
                        }
                    }
                    element = listbox;
                    break;
                case "combobox":
                case "k2combobox":

                    controlHeight = 24;
                    var combobox = new K2ReferencesComboBox();
                    // The combo box is set not editable, with drop and user input off; its entries
                    // come only from the Values list or from whatever fills it later.
                    combobox.IsEditable = false;
                    combobox.AllowDrop = false;
                    combobox.AllowUserInput = false;
                    combobox.IsRequired = string.Compare(xpathnavigator.GetAttribute("Required", ""), "true", true) == 0;

                    clickEvent = xpathnavigator.GetAttribute("Click", "");
                    if (!string.IsNullOrEmpty(clickEvent))
                    {
                        _actionMappings.Add(elName, clickEvent);
                        // The Click action drives two handlers, one when the drop-down closes and
                        // one when the selection changes.
                        combobox.DropDownClosed += new EventHandler(k2combobox_DropDownClosed);
                        combobox.SelectionChanged += new SelectionChangedEventHandler(k2combobox_SelectionChanged);
                    }

                    xmlContent = xpathnavigator.SelectSingleNode("Values");
                    item = null;
                    key = string.Empty;
                    text = string.Empty;
                    value = string.Empty;
                    defaultValue = false;

                    if (xmlContent != null)
                    {
                        // Static items follow the same rules as the list box: Key required and
                        // unique, text defaults to key, and a Default flag selects the item.
                        var el = XElement.Parse(xmlContent.OuterXml);
                        keys = new List<string>();

                        foreach (var listboxItem in el.Elements())
                        {
                            if (checkIfListControlIsLinkedToSmartObjectMappings(elName))
                            {
                                throw new Exception(string.Format(Resource.StaticValuesError, elName));
                            }
                            key = listboxItem.Attribute("Key") == null ? null : listboxItem.Attribute("Key").Value;
                            text = listboxItem.Value;
                            bool.TryParse(listboxItem.Attribute("Default") == null ? null : listboxItem.Attribute("Default").Value, out defaultValue);

                            if (string.IsNullOrEmpty(key))
                            {
                                throw new Exception(Resource.ListBoxItemError);
                            }
                            if (!keys.Contains(key))
                            {
                                keys.Add(key);
                            }
                            else
                            {
                                throw new Exception(string.Format(Resource.DuplicateStaticKeysError, key, elName));
                            }
                            if (string.IsNullOrEmpty(text))
                            {
                                text = key;
                            }

                            item = new WizardListItem(key, text);
                            combobox.Items.Add(item);

                            if (defaultValue)
                            {
                                combobox.SelectedItem = item;
                            }
                        }
                    }

                    element = combobox;
                    break;
                case "image":

                    var addedImage = new Image();
                    try
                    {
                        var logo = new BitmapImage();
                        logo.BeginInit();
                        var fileName = xpathnavigator.GetAttribute("Source", "");
                        // Source is resolved against the wizard folder with Path.Combine. A rooted
                        // Source replaces the folder, because Path.Combine returns the second path
                        // when it is rooted.
                        logo.UriSource = new Uri(Path.Combine(_wizardpath, fileName));
                        logo.EndInit();
                        addedImage.Source = logo;
                        addedImage.Stretch = Stretch.Uniform;
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // Any failure while loading is swallowed, and the finally block still
                        // returns the Image, empty when the bitmap could not be set.
                        element = addedImage;
                    }
                    break;
                case "k2data":

                    // Hidden, unlike Collapsed, keeps the label's layout space while not drawing
                    // it; its content is the Text attribute.
                    element = new Label()
                    {
                        Content = xpathnavigator.GetAttribute("Text", ""),
                        Visibility = System.Windows.Visibility.Hidden,
                        IsEnabled = true
                    };
                    break;
               case "k2inputmappinggrid":

                    element = createDynamicDataGrid();
                    break;
                
                case "k2returnmappinggrid":

                    // The return-mapping grid is built by the same helper as the input grid, with
                    // true passed in.
                    element = createDynamicDataGrid(true);
                    break;
                
                case "k2referencelist":

                    controlHeight = 20;
                    var referencelist = new K2ReferenceList();
                    // Required is re-read from the same element, so it holds the same value as at
                    // method start.
                    required = xpathnavigator.GetAttribute("Required", "");
                    var clickEventHandler = xpathnavigator.GetAttribute("Click", "");
                    if (!string.IsNullOrEmpty(clickEventHandler))
                    {
                        _actionMappings.Add(elName, clickEventHandler);
                        referencelist.SelectionChanged += new SelectionChangedEventHandler(generic_ControlHandler);
                    }

                    var refLoad = elName + "_refload";
                    var serviceType = xpathnavigator.GetAttribute("ServiceType", "");
                    var serviceObjectType = xpathnavigator.GetAttribute("ServiceObjectType", "");
                    referencelist.ServiceType = serviceType;
                    referencelist.ServiceObjectType = serviceObjectType;

                    // A load action is always registered for a reference list, with key and value
                    // both equal, for example "Accounts_refload" for Name "Accounts".
                    _actionMappings.Add(refLoad, refLoad);

                    referencelist.IsEditable = false;
                    referencelist.IsEnabled = true;
                    referencelist.AllowDrop = false;
                    referencelist.AllowUserInput = false;
                    referencelist.IsRequired = string.Compare(required, "true", true) == 0;
                    element = referencelist;
                    break;
                case "breadcrumb":
                case "folderbreadcrumb":
                    var bread = new BreadCrumb();
                    bread.ExpandedContent = true;
                    // The branch is chosen by the tag name, ignoring case. Folder breadcrumbs use
                    // folder-style paths (Name, Id, Path); otherwise the paths are the SmartObject
                    // name and category fields.
                    if (string.Equals(xpathnavigator.Name, "folderbreadcrumb", StringComparison.OrdinalIgnoreCase))
                    {
                        bread.IsFolderBreadCrumb = true;
                        bread.DisplayValuePaths.AddRange(new List<string> { "Name", "ParentId" });
                        bread.IdValuePaths.AddRange(new List<string> { "Id", "Path" });
                        bread.AllowDrillDownPaths.AddRange(new List<string> { "Path" });
                        bread.DescriptionValuePaths.AddRange(new List<string> { "Description" });
                    }
                    else
                    {
                        bread.DisplayValuePaths.AddRange(new List<string> { "SmartObjectDisplayName", "ParentCategory" });
                        bread.IdValuePaths.AddRange(new List<string> { "SmartObjectName", "ParentCategoryFullPath" });
                        bread.DescriptionValuePaths.AddRange(new List<string> { "SmartObjectDescription" });
                        bread.AllowDrillDownPaths.AddRange(new List<string> { "ParentCategoryFullPath" });
                    }
                    bread.AutoDrillDown = true;
                    // Both image URIs are the wizard folder plus a backslash and the attribute
                    // value, CategoryIcon for crumbs that can drill down and Icon for those that
                    // cannot.
                    bread.DrillDownImageUri = _wizardpath + "\\" + xpathnavigator.GetAttribute("CategoryIcon", "");
                    bread.NoDrillDownImageUri = _wizardpath + "\\" + xpathnavigator.GetAttribute("Icon", "");
                    bread.CategoryType = xpathnavigator.GetAttribute("CategoryType", "");

                    clickEvent = xpathnavigator.GetAttribute("Click", "");
                    if (!string.IsNullOrEmpty(clickEvent))
                    {
                        _actionMappings.Add(elName, clickEvent);
                        // Click becomes a selected-item action keyed by elName, and Drilldown
                        // becomes a crumb-change action keyed by elName + "_Drilldown".
                        bread.SelectedItemChanged += new EventHandler<EventArgs>(breadCrumb_SelectedItemChanged);
                    }

                    clickEvent = xpathnavigator.GetAttribute("Drilldown", "");
                    if (!string.IsNullOrEmpty(clickEvent))
                    {
                        _actionMappings.Add(elName + "_Drilldown", clickEvent);
                        bread.SelectedCrumbChanged += new EventHandler<EventArgs>(breadCrumb_SelectedCrumbChanged);
                    }
                    element = bread;
                    break;
                case "modaldialogcontrol":
                    var breadcrumb = new BreadCrumb();

                    // The inner breadcrumb gets its own derived name, for example
                    // "Picker_breadCrumb" for Name "Picker". The dialog itself is named elName in
                    // the tail.
                    breadcrumb.Name = elName + "_breadCrumb";

                    breadcrumb.ExpandedContent = true;
                    // Here the folder or SmartObject layout is chosen by the BreadCrumbType
                    // attribute, compared ignoring case, rather than by the tag name.
                    if (string.Equals(xpathnavigator.GetAttribute("BreadCrumbType", "").ToString(), "FolderBreadCrumb", StringComparison.OrdinalIgnoreCase))
                    {
                        breadcrumb.IsFolderBreadCrumb = true;
                        breadcrumb.DisplayValuePaths.AddRange(new List<string> { "Name", "ParentId" });
                        breadcrumb.IdValuePaths.AddRange(new List<string> { "Id", "Path" });
                        breadcrumb.AllowDrillDownPaths.AddRange(new List<string> { "Path" });
                        breadcrumb.DescriptionValuePaths.AddRange(new List<string> { "Description" });
                    }
                    else
                    {
                        breadcrumb.DisplayValuePaths.AddRange(new List<string> { "SmartObjectDisplayName", "ParentCategory" });
                        breadcrumb.IdValuePaths.AddRange(new List<string> { "SmartObjectName", "ParentCategoryFullPath" });
                        breadcrumb.DescriptionValuePaths.AddRange(new List<string> { "SmartObjectDescription" });
                        breadcrumb.AllowDrillDownPaths.AddRange(new List<string> { "ParentCategoryFullPath" });
                    }
                    breadcrumb.AutoDrillDown = true;

                    breadcrumb.DrillDownImageUri = _wizardpath + "\\" + xpathnavigator.GetAttribute("CategoryIcon", "");
                    breadcrumb.NoDrillDownImageUri = _wizardpath + "\\" + xpathnavigator.GetAttribute("Icon", "");
                    breadcrumb.CategoryType = xpathnavigator.GetAttribute("CategoryType", "");

                    clickEvent = xpathnavigator.GetAttribute("Browse", "");
                    if (!string.IsNullOrEmpty(clickEvent))
                    {
                        // The Browse action is stored under elName + "_Browse", the same suffix
                        // modalDialogControl_BrowseButtonClicked passes on.
                        _actionMappings.Add(elName + "_Browse", clickEvent);
                        breadcrumb.SelectedItemChanged += new EventHandler<EventArgs>(breadCrumb_SelectedItemChanged);
                    }

                    clickEvent = xpathnavigator.GetAttribute("Drilldown", "");
                    if (!string.IsNullOrEmpty(clickEvent))
                    {
                        // The Drilldown action is stored under both the inner breadcrumb's name
                        // and the dialog's name, so a lookup keyed by either sender's name finds
                        // the same action.
                        _actionMappings.Add(breadcrumb.Name + "_Drilldown", clickEvent);
                        _actionMappings.Add(elName + "_Drilldown", clickEvent);
                        breadcrumb.SelectedCrumbChanged += new EventHandler<EventArgs>(breadCrumb_SelectedCrumbChanged);
                    }

                    // The dialog wraps the breadcrumb built above. Its IsRequired comes from the
                    // Required value read at method start.
                    var addedModalPopUpControl = new ModalDialog(breadcrumb) { Visibility = System.Windows.Visibility.Visible };
                    addedModalPopUpControl.IsRequired = string.Compare(required, "true", true) == 0;
                    addedModalPopUpControl.BrowseButtonClicked += new EventHandler(modalDialogControl_BrowseButtonClicked);
                    addedModalPopUpControl.PopUpClosed += new ModalDialogWindow.ModalWindowEventHandler(modalDialogControl_PopUpClosed);
                    addedModalPopUpControl.Title = xpathnavigator.GetAttribute("Text", "").ToString();
                    element = addedModalPopUpControl;
                    break;

                case "k2datepicker":

                    element = new SourceCode.Workflow.WizardFramework.Controls.K2DatePicker.DateControls.DatePicker();
                    var dateFormat = xpathnavigator.GetAttribute("DateFormat", "");

                    if (string.IsNullOrEmpty(dateFormat))
                    {
                        // With no DateFormat, Tag stays null, and the tail writes only Required
                        // and SavedValue.
                        break;
                    }

                    // A format such as "dd/MM/yyyy" gives Tag "DateFormat=dd/MM/yyyy". The tail
                    // turns it into "Required=&SavedValue=&DateFormat=dd/MM/yyyy" when Required is
                    // absent.
                    element.Tag = "DateFormat=" + dateFormat;
                    break;

                case "k2timepicker":

                    element = new TimePicker();
                    var timeFormat = xpathnavigator.GetAttribute("TimeFormat", "");

                    if (string.IsNullOrEmpty(timeFormat))
                    {
                        break;
                    }

                    // Same pattern as the date picker: the format is recorded only when present
                    // and later follows the Required and SavedValue pairs in the Tag.
                    element.Tag = "TimeFormat=" + timeFormat;
                    break;
                case "k2filtergrid":
                    element = new FilterView();
                    break;

                case "smartobjectpicker":
                    var smartObjectPicker = new JalteTecObjectPicker();
                    required = xpathnavigator.GetAttribute("Required", "");
                    smartObjectPicker.IsRequired = string.Compare(required, "true", true) == 0;
                    clickEvent = xpathnavigator.GetAttribute("Click", "");
                    if (!string.IsNullOrEmpty(clickEvent))
                    {
                        _actionMappings.Add(elName, clickEvent);
                        // The picker's Click action fires on SelectionChanged through
                        // generic_ControlHandler.
                        smartObjectPicker.SelectionChanged += new SelectionChangedEventHandler(generic_ControlHandler);
                    }
                    element = smartObjectPicker;
                    break;

                default:

                    // Unrecognised tags still produce a visible label. An element <Slider
                    // Name="s1"> shows "Slider - s1", with the tag's original casing.
                    element = new Label()
                    {
                        Content = xpathnavigator.Name + " - " + elName
                    };
                    break;
            }

            if (element != null)
            {
                var resultType = xpathnavigator.GetAttribute("ResultType", "");
                // Only the exact, case-sensitive value "ServiceInstance" adds the control to
                // _serviceInstanceControls.
                if (!string.IsNullOrEmpty(resultType) && resultType == "ServiceInstance")
                {
                    _serviceInstanceControls.Add(element);
                }

                var spinnerText = xpathnavigator.GetAttribute("SpinnerText", "");
                if (!string.IsNullOrEmpty(spinnerText))
                {
                    // The spinner text is keyed by the control instance itself.
                    _controlsWithBusyText.Add(element, spinnerText);
                }

                // The Tag is an '&'-separated list of key=value pairs. A checkbox in group "Opts"
                // with Required "true" gets "Required=true&SavedValue=&CheckBoxGroup=Opts&".
                if (element.Tag == null)
                {
                    element.Tag = "Required=" + required + "&" + "SavedValue=" + text;
                }
                else
                {
                    element.Tag = "Required=" + required + "&" + "SavedValue=" + text + "&" + element.Tag;
                }

                var autoHideIfNoItems = xpathnavigator.GetAttribute("AutoHideIfNoItems", "");
                if (!string.IsNullOrEmpty(autoHideIfNoItems))
                {
                    // Optional pairs are added at the front. With LinkedToControl "x", the
                    // previous example becomes
                    // "LinkedToControl=x&Required=true&SavedValue=&CheckBoxGroup=Opts&".
                    element.Tag = "AutoHideIfNoItems=" + autoHideIfNoItems + "&" + element.Tag;
                }

                var linkedToControl = xpathnavigator.GetAttribute("LinkedToControl", "");
                if (!string.IsNullOrEmpty(linkedToControl))
                {
                    element.Tag = "LinkedToControl=" + linkedToControl + "&" + element.Tag;
                }

                // Top-left alignment with a left/top Margin places each control at fixed
                // coordinates inside its parent.
                element.VerticalAlignment = VerticalAlignment.Top;
                element.HorizontalAlignment = HorizontalAlignment.Left;
                element.Name = elName;

                var controlWidth = 25;
                Int32.TryParse(xpathnavigator.GetAttribute("Width", ""), out controlWidth);
                element.Width = controlWidth;
                var height = 20;
                // A parsable Height attribute wins; otherwise the kind's controlHeight from the
                // switch applies.
                if (Int32.TryParse(xpathnavigator.GetAttribute("Height", ""), out height))
                {
                    element.Height = height;
                }
                else
                {
                    element.Height = controlHeight;
                }

                var controlMaxHeight = 0;
                // MaxHeight is applied only when the attribute parses, so controls without it keep
                // WPF's default.
                if (Int32.TryParse(xpathnavigator.GetAttribute("MaxHeight", ""), out controlMaxHeight))
                {
                    element.MaxHeight = controlMaxHeight;
                }

                var left = 15;
                var controlLeft = Int32.TryParse(xpathnavigator.GetAttribute("Left", ""), out left);
                var top = 15;
                var controlTop = Int32.TryParse(xpathnavigator.GetAttribute("Top", ""), out top);
                var isEnabled = true;
                // A missing or unparsable IsEnabled leaves the control enabled.
                if (Boolean.TryParse(xpathnavigator.GetAttribute("IsEnabled", ""), out isEnabled))
                {
                    element.IsEnabled = isEnabled;
                }
                else
                {
                    element.IsEnabled = true;
                }

                element.Margin = new Thickness(left, top, 0, 0);

                // Add control validation to dictionary if defined
                var controlValidation = xpathnavigator.GetAttribute("Validation", "");
                if (!string.IsNullOrEmpty(controlValidation))
                {
                    // The validation expression is keyed by the control's Name, which equals
                    // elName.
                    _controlValidations.Add(element.Name, controlValidation);
                }

                var loadEvent = xpathnavigator.GetAttribute("Load", "");
                if (!string.IsNullOrEmpty(loadEvent))
                {
                    // The Load action is stored under the name plus "_load", for example
                    // "Accounts_load".
                    _actionMappings.Add(element.Name + "_load", loadEvent);
                }

                if (element is Selector)
                {
                    // showOrHideControls runs once at creation for ListBox and any other created
                    // Selector, with the control as it stands, including any Default selection
                    // made above.
                    showOrHideControls(element, null);
                }
            }
            return element;
        }

        private void modalDialogControl_PopUpClosed(object sender, ModalWindowEventArgs e)
        {
        }

        private void modalDialogControl_BrowseButtonClicked(object sender, EventArgs e)
        {
            // Forwards to HandleGenericEvent with the "_Browse" suffix, matching the key under
            // which the dialog's Browse action was registered.
            HandleGenericEvent(sender as FrameworkElement, "_Browse");
        }
        #endregion
    }
}
