/*
 * A combo box built from an editable text box, a square drop-down button and a popup list, which
 * can also act as a drag-and-drop target. Entries are kept in a dictionary keyed by trimmed
 * display text and mirrored into a list control shown in a popup; each time the popup closes, that
 * list control is thrown away and rebuilt from the dictionary. Picking an entry, matching stored
 * data in Select, or typing a valid number in numeric mode stores the chosen data and raises
 * Selected. A drop that OnDragOver accepts goes through OnDrop and SetAsDropped into a read-only
 * "dropped" look, and SetIcon then draws it as a chip with LeftText and RightText on either side.
 * Reset returns every one of these states to the plain default, and the SmartObject properties
 * read method details from the process's reference fields using the selected data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Windows.Controls.Primitives;
using System.Windows.Browser;
using System.Xml.Linq;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class DropDownCombo : UserControl, MVC.IDropdownParent, IDisposable, IDragDrop
    {
        /// <summary>
        /// Maps each trimmed display text to every data entry added under it. It is the source used
        /// to rebuild _dropDown after each popup close, and ItemCount counts its keys, not its
        /// entries.
        /// </summary>
        private Dictionary<string, List<DropDownData>> _items;
        /// <summary>
        /// Replaced by a new instance every time the popup closes, so its ItemSelected handler is
        /// re-attached each time.
        /// </summary>
        private DropDownListControl _dropDown;
        /// <summary>
        /// Set only while the popup is open; the closed handler sets it back to null.
        /// </summary>
        private Popup _popUp;
        private Color _defaultTextColor;
        private Thickness _iconOriginalMargin;
        private Thickness _selectionTextOriginalMargin;
        /// <summary>
        /// Set once a list item is picked and not cleared by Reset; while true,
        /// SelectionText_TextChanged skips numeric auto-completion.
        /// </summary>
        private bool _hasSelectedSomething;
        /// <summary>
        /// Words that, when typed exactly (case-insensitive, current culture), are left as typed in
        /// numeric mode instead of being forced to "0".
        /// </summary>
        private List<string> _numericSkips = new List<string>();
        /// <summary>
        /// Holds the picked item's tag, the typed text in numeric mode, or the raw drag payload
        /// after a drop.
        /// </summary>
        private object _selectedItemData;
        private bool _isDropdownOpen;
        private bool _allowIconClick;
        private bool _isNumeric;
        private bool _isDisposed;
        /// <summary>
        /// When true, the text box stays editable until an item is picked, then becomes read-only
        /// until Back or Delete calls Reset.
        /// </summary>
        private bool _allowItemSelectionWithFreeType;
        private bool _allowDrop;
        private bool _hasDroppedData;
        /// <summary>
        /// An empty value means OnDragOver accepts any rule type.
        /// </summary>
        private string _allowedDropType = String.Empty;

        public DropDownCombo()
        {
            // InitializeComponent must run first: the steps below read the named parts' colors and
            // margins and wire their handlers.
            InitializeComponent();

            SelectionText.Text = "";
            Watermark.Text = Sourcecode.WebDesigner.Designer.Resources.DropDown_Default;
            _items = new Dictionary<string, List<DropDownData>>();
            _dropDown = new DropDownListControl(false, this);
            _dropDown.ItemSelected += _dropDown_ItemSelected;

            Loaded += DropDownCombo_Loaded;
            SizeChanged += DropDownCombo_SizeChanged;
            // Captured so Reset can restore the normal text color after SetAsDropped turns it
            // white. The cast works only while Foreground is a SolidColorBrush.
            _defaultTextColor = ((SolidColorBrush)SelectionText.Foreground).Color;
            CheckWatermark();
            // Starting margins; SetIcon and Reset later overwrite the text margin snapshot with
            // their own layouts.
            _iconOriginalMargin = Icon.Margin;
            _selectionTextOriginalMargin = SelectionText.Margin;

            // On Safari, SafariBackspaceHandler.Backspace_KeyUp is registered for key-up on all
            // four text boxes, with true so it runs even for events already marked handled.
            if (HtmlPage.BrowserInformation.ProductName == "Safari")
            {
                Watermark.AddHandler(KeyUpEvent, new KeyEventHandler(SafariBackspaceHandler.Backspace_KeyUp), true);
                SelectionText.AddHandler(KeyUpEvent, new KeyEventHandler(SafariBackspaceHandler.Backspace_KeyUp), true);
                LeftText.AddHandler(KeyUpEvent, new KeyEventHandler(SafariBackspaceHandler.Backspace_KeyUp), true);
                RightText.AddHandler(KeyUpEvent, new KeyEventHandler(SafariBackspaceHandler.Backspace_KeyUp), true);
            }
        }


        /// <summary>
        /// Keeps the button square and reserves room for it on the right of the text. For example,
        /// an actual height of 22 gives a width of 22 and a right text margin of 23.
        /// </summary>
        void DropDownCombo_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DropDownButton.Width = DropDownButton.ActualHeight;
            SelectionText.Margin = new Thickness(SelectionText.Margin.Left, SelectionText.Margin.Top, DropDownButton.Width + 1, SelectionText.Margin.Bottom);
        }

        /// <summary>
        /// For compact controls of 20 px or less, the button is squared and the horizontal text
        /// padding is tightened to 2.
        /// </summary>
        void DropDownCombo_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.ActualHeight <= 20)
            {
                DropDownButton.Width = DropDownButton.ActualHeight;
                SelectionText.Padding = new Thickness(2, 0, 2, 0);
            }
        }

        /// <summary>
        /// Clears the selection and shows the given text as the watermark. Opacity 0.6 keeps later
        /// typed text dimmed until a selection or SelectedItemText sets it back to 1.
        /// </summary>
        public void SetDefaultText(string defaultText)
        {
            _selectedItemData = null;
            Watermark.Text = defaultText;
            SelectionText.Text = "";
            SelectionText.Opacity = 0.6;
            CheckWatermark();
        }

        void _dropDown_ItemSelected(object sender, EventArgs e)
        {
            _popUp.IsOpen = false;
            // Reset clears the data and the text, so it has to run before the new values are
            // assigned below.
            Reset();
            _selectedItemData = _dropDown.SelectedItem.Tag;
            // In free-type mode the text is locked after a pick; Back or Delete in
            // SelectionText_KeyDown unlocks it through Reset.
            if (_allowItemSelectionWithFreeType)
                SelectionText.IsReadOnly = true;
            _hasSelectedSomething = true;
            SelectionText.Text = _dropDown.SelectedItem.Text;
            SelectionText.Opacity = 1;

            if (Selected != null)
            {
                Selected(this, EventArgs.Empty);
            }
            CheckWatermark();
        }

        /// <summary>
        /// Re-applies the stored _selectedItemData by comparing its ToString with each list item's
        /// tag's ToString. On a match it stores the string form rather than the original object,
        /// shows the item text and raises Selected. Because the comparison is textual, an int 5
        /// matches a tag "5". Nothing happens when no data is stored.
        /// </summary>
        public void Select()
        {
            if (_selectedItemData != null)
            {
                foreach (DropDownListItemControl item in _dropDown.ItemsStack.Children)
                {
                    if (item.Tag != null)
                    {
                        var itemText = item.Tag.ToString();
                        var selectedText = _selectedItemData.ToString();
                        if (itemText == selectedText)
                        {
                            Reset();
                            _selectedItemData = itemText;
                            if (_allowItemSelectionWithFreeType)
                                SelectionText.IsReadOnly = true;
                            SelectionText.Text = item.Text;
                            SelectionText.Opacity = 1;
                            if (Selected != null)
                            {
                                Selected(this, EventArgs.Empty);
                            }
                            CheckWatermark();
                        }
                    }
                }
            }
        }

        public object SelectedItemData
        {
            get { return _selectedItemData; }
            set { _selectedItemData = value; }
        }

        public int SelectionTextMaxLength
        {
            get { return SelectionText.MaxLength; }
            set { SelectionText.MaxLength = value; }
        }

        /// <summary>
        /// The setter trims carriage returns, line feeds and spaces at both ends, so " Name\r\n"
        /// becomes "Name". It leaves _selectedItemData unchanged.
        /// </summary>
        public string SelectedItemText
        {
            get { return SelectionText.Text; }
            set
            {
                SelectionText.Text = value.Trim('\r', ' ', '\n');
                SelectionText.Opacity = 1;
                CheckWatermark();
            }
        }

        /// <summary>
        /// Looks through the current process's reference fields for one whose Name equals
        /// SelectedItemData and whose Type is "SmartObjectItem". It returns the objectName child of
        /// the first "method" element in its EnumSettings. String.Equals(object) is false for
        /// non-string data, so such data always yields an empty string.
        /// </summary>
        public string SmartObjectName
        {
            get
            {
                foreach (ReferenceField refField in MainApplication.MainApplicationControl.Process.ReferenceFields)
                {
                    if (refField.Name.Equals(SelectedItemData) & refField.Type.Equals("SmartObjectItem"))
                    {
                        foreach (var obj in refField.EnumSettings)
                            if (obj.Name.ToString().Equals("method"))
                                return obj.Element("objectName").Value;
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Same lookup as SmartObjectName, returning the methodName child instead.
        /// </summary>
        public string MethodName
        {
            get
            {
                foreach (ReferenceField refField in MainApplication.MainApplicationControl.Process.ReferenceFields)
                {
                    if (refField.Name.Equals(SelectedItemData) & refField.Type.Equals("SmartObjectItem"))
                    {
                        foreach (var obj in refField.EnumSettings)
                            if (obj.Name.ToString().Equals("method"))
                                return obj.Element("methodName").Value;
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Same lookup, returning the methodType child text.
        /// </summary>
        public string MethodType
        {
            get
            {
                foreach (ReferenceField refField in MainApplication.MainApplicationControl.Process.ReferenceFields)
                {
                    if (refField.Name.Equals(SelectedItemData) & refField.Type.Equals("SmartObjectItem"))
                    {
                        foreach (var obj in refField.EnumSettings)
                            if (obj.Name.ToString().Equals("method"))
                                return obj.Element("methodType").Value;
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the string "false" only when the matched method type equals "list" ignoring
        /// case, so "List" gives "false". It returns "true" when no field or no method element
        /// matches.
        /// </summary>
        public string MethodTypeIsNotList
        {
            get
            {
                foreach (ReferenceField refField in MainApplication.MainApplicationControl.Process.ReferenceFields)
                {
                    if (refField.Name.Equals(SelectedItemData) & refField.Type.Equals("SmartObjectItem"))
                    {
                        foreach (var obj in refField.EnumSettings)
                            if (obj.Name.ToString().Equals("method"))
                            {
                                if (obj.Element("methodType").Value.ToLowerInvariant().Equals("list"))
                                    return "false";
                                else
                                    return "true";
                            }

                    }
                }
                return "true";
            }
        }

        /// <summary>
        /// Opens the popup under Border, 2 px wider and offset by (2,2). If the popup is already
        /// open, it only refreshes the icon; closing is left to the popup itself, CancelDropdown or
        /// a key press.
        /// </summary>
        private void DropDownButton_Click(object sender, RoutedEventArgs e)
        {
            if (!_isDropdownOpen)
            {
                _dropDown.FixLastItemIconMargin();
                SelectionText.Focus();
                _isDropdownOpen = true;
                _dropDown.Width = Border.ActualWidth + 2;
                _popUp = Page.MainPage.ShowPopup(_dropDown, Border,false,new Point(2,2), PopupAnimations.Slide);
                // Declared as null first so the lambda can unsubscribe itself from Closed.
                EventHandler closedEvent = null;
                closedEvent = (a, b) => 
                {
                    // The closed popup's list control is disposed and a new one is filled from
                    // _items, keeping each entry's data, list icon, alignment and italics.
                    _dropDown.ItemSelected -= _dropDown_ItemSelected;
                    _dropDown.ClearItems();
                    _dropDown.Dispose();
                    _dropDown = null;
                    _dropDown = new DropDownListControl(false, this);
                    _dropDown.ItemSelected += _dropDown_ItemSelected;
                    foreach (var item in _items)
                    {
                        foreach (var d in item.Value)
                        {
                            _dropDown.AddItem(item.Key, d.Data, d.ListIcon, d.AlignLeft, d.IsItalic);
                        }
                    }
                    // Unhooks and forgets the popup, then clears the open flag so the next click
                    // opens it again. CheckIcon then shows the icon of whatever is now selected.
                    _popUp.Closed -= closedEvent;
                    _popUp = null;
                    _isDropdownOpen = false;
                    SelectionText.Focus();
                    closedEvent = null;
                    CheckIcon();
                };
                _popUp.Closed += closedEvent;
            }
            else
            {
                CheckIcon();
            }
        }

        /// <summary>
        /// Closing the popup runs the same closed handler that rebuilds the list.
        /// </summary>
        public void CancelDropdown()
        {
            if(_popUp!=null)
                _popUp.IsOpen = false;
        }
        /// <summary>
        /// These shorter overloads all call the six-argument form; the defaults are no icons, left
        /// alignment and no italics.
        /// </summary>
        public void AddItem(string text, object data)
        {
            AddItem(text, data, null, null, true, false);
        }

        public void AddItem(string text, object data, bool isItalic)
        {
            AddItem(text, data, null, null, true, isItalic);
        }

        public void AddItem(string text, object data, UserControl listIcon, UserControl selectedItemIcon)
        {
            AddItem(text, data, listIcon, selectedItemIcon, true, false);
        }

        public void AddItem(string text, object data, UserControl listIcon, bool alignLeft)
        {
            AddItem(text, data, listIcon, null, alignLeft, false);
        }

        public void AddItem(string text, object data, UserControl listIcon, bool alignLeft, bool isItalic)
        {
            AddItem(text, data, listIcon, null, alignLeft, isItalic);
        }

        public void AddItem(string text, object data, UserControl listIcon, UserControl selectedItemIcon, bool alignLeft)
        {
            AddItem(text, data, listIcon, selectedItemIcon, alignLeft, false);
        }

        /// <summary>
        /// Text is trimmed before it is used as the key, so " A" and "A" share a key and collect
        /// several data entries. The list control still gets one row per call. The selected-item
        /// icon is stored only in _items, where CheckIcon reads it.
        /// </summary>
        public void AddItem(string text, object data, UserControl listIcon, UserControl selectedItemIcon, bool alignLeft, bool isItalic)
        {
            var txt = text.Trim(' ', '\r', '\n');
            if (!_items.ContainsKey(txt))
                _items.Add(txt, new List<DropDownData>());

            _items[txt].Add(new DropDownData(data, listIcon, selectedItemIcon, alignLeft, isItalic));
            _dropDown.AddItem(txt, data, listIcon, alignLeft, isItalic);
        }

        /// <summary>
        /// Counts distinct texts; adding "A" twice with different data still gives 1.
        /// </summary>
        public int ItemCount
        {
            get { return _items.Count; }
        }

        public void ClearItems()
        {
            _items.Clear();
            _dropDown.ClearItems();
        }

        /// <summary>
        /// Returns the field itself, so changes to it show up at the next popup rebuild but not in
        /// the list currently shown.
        /// </summary>
        public Dictionary<string, List<DropDownData>> GetItems()
        {
            return _items;
        }

        /// <summary>
        /// Unlike a user pick, this sets neither _hasSelectedSomething nor raises Selected.
        /// </summary>
        public void SelectFirst()
        {
            _dropDown.SelectFirst();
            if (_dropDown.SelectedItem != null)
            {
                _selectedItemData = _dropDown.SelectedItem.Tag;
                SelectionText.Text = _dropDown.SelectedItem.Text;
                SelectionText.Opacity = 1;
                CheckIcon();
            }
            CheckWatermark();
        }

        /// <summary>
        /// Shows the given icon and moves the text 22 px to the right, recording that as the new
        /// original margin. allowClick gives a hand cursor and lets clicks raise IconClicked. When
        /// data has been dropped, it draws the value as a chip instead of a plain icon.
        /// </summary>
        public void SetIcon(UserControl icon, bool allowClick)
        {
            _allowIconClick = allowClick;
            Icon.Visibility = Visibility.Visible;
            IconBackground.Visibility = Visibility.Visible;
            SelectionText.Margin = new Thickness(22, SelectionText.Margin.Top, SelectionText.Margin.Right, SelectionText.Margin.Bottom);
            _selectionTextOriginalMargin = SelectionText.Margin;
            SelectionText.BorderThickness = new Thickness(1);
            Icon.Content = icon;
            SelectionText.Cursor = Cursors.IBeam;
            DroppedForeground.Visibility = Visibility.Collapsed;
            Icon.Margin = _iconOriginalMargin;
            SelectionText.Margin = _selectionTextOriginalMargin;
            Icon.Cursor = Cursors.Arrow;
            if (_allowIconClick)
            {
                Icon.Cursor = Cursors.Hand;
            }

            LeftText.Visibility = Visibility.Collapsed;
            RightText.Visibility = Visibility.Collapsed;

            // Chip layout: icon and text move 5 px right, the border goes away and the chip is
            // sized to the text. For example, with a text margin of 27 and a text 80 px wide,
            // DroppedBackground is 106 wide and RightText starts at 107.
            if (_hasDroppedData)
            {
                DroppedForeground.Visibility = Visibility.Visible;
                SelectionText.BorderThickness = new Thickness(0);
                SelectionText.Cursor = Cursors.Hand;
                IconBackground.Visibility = Visibility.Collapsed;
                Icon.Margin = new Thickness(_iconOriginalMargin.Left + 5, _iconOriginalMargin.Top, _iconOriginalMargin.Right, _iconOriginalMargin.Bottom);
                SelectionText.Margin = new Thickness(_selectionTextOriginalMargin.Left + 5, _selectionTextOriginalMargin.Top, _selectionTextOriginalMargin.Right, _selectionTextOriginalMargin.Bottom);

                // A temporary TextBlock with the text box's font is used only to measure how wide
                // the displayed text is.
                TextBlock blk = new TextBlock() 
                {
                    FontFamily = SelectionText.FontFamily,
                    FontSize = SelectionText.FontSize,
                    Text = SelectionText.Text
                };

                LayoutRoot.Children.Add(blk);

                // Forces a layout pass so blk.ActualWidth holds a real value before it is read and
                // the block is removed.
                this.UpdateLayout();
                DroppedBackground.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                DroppedForeground.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                DroppedForeground.Width = blk.ActualWidth;
                DroppedBackground.Width = blk.ActualWidth + 26;
                DroppedForeground.Margin = new Thickness(SelectionText.Margin.Left, 0, 0, 0);
                DroppedBackground.Margin = new Thickness(6, 2, 2, 2);

                RightText.Margin = new Thickness(SelectionText.Margin.Left + blk.ActualWidth, 0, 0, 0);
                RightText.Width = Border.ActualWidth;


                // These boxes sit around the chip; their TextChanged handlers empty them and Back
                // or Delete in them calls Reset, so typing next to a chip clears it.
                LeftText.Visibility = RightText.Visibility=Visibility.Visible;

                LayoutRoot.Children.Remove(blk);
            }
        }

        /// <summary>
        /// Hides the icon, then shows it again for the first entry that matches. An entry matches
        /// by object == (reference identity) on the stored data or, when there is no data, by its
        /// key equal to the text. The break only leaves the inner loop, so entries under later keys
        /// can still match and set the icon.
        /// </summary>
        public void CheckIcon()
        {
            //icons are not checked on dropped data
            if (!_hasDroppedData)
            {
                // Puts the text back flush left; it is moved to 22 only if a matching entry
                // supplies an icon.
                SelectionText.Margin = new Thickness(1, SelectionText.Margin.Top, SelectionText.Margin.Right, SelectionText.Margin.Bottom);
                Icon.Visibility = Visibility.Collapsed;
                IconBackground.Visibility = Visibility.Collapsed;
                foreach (var item in _items)
                {
                    foreach (var d in item.Value)
                    {
                        if ((_selectedItemData != null && _selectedItemData == d.Data)
                            || (_selectedItemData == null && item.Key == SelectionText.Text))
                        {
                            if (d.SelectedItemIcon == null)
                                break;
                            Icon.Visibility = Visibility.Visible;
                            IconBackground.Visibility = Visibility.Visible;
                            SelectionText.Margin = new Thickness(22, SelectionText.Margin.Top, SelectionText.Margin.Right, SelectionText.Margin.Bottom);
                            Icon.Content = d.SelectedItemIcon;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While the popup is open, any key just closes it and is not forwarded to KeyDown
        /// listeners.
        /// </summary>
        private void SelectionText_KeyDown(object sender, KeyEventArgs e)
        {
            //close popup on any keypress
            if (_isDropdownOpen)
            {
                _popUp.IsOpen = false;
            }
            else if (KeyDown != null)
                KeyDown(sender, e);

            // A read-only box in free-type mode means a list pick is locked in; Back or Delete
            // clears it so typing can start again.
            if (SelectionText.IsReadOnly && _allowItemSelectionWithFreeType)
            {
                if (e.Key == Key.Back || e.Key == Key.Delete)
                {
                    Reset();
                }
            }
        }

        /// <summary>
        /// Returns the control to its default look and clears the dropped state, the data and the
        /// text. The text becomes read-only unless free-type selection is on, and numeric mode
        /// makes it editable again. Icon clicks are turned off, but _hasSelectedSomething stays as
        /// it was.
        /// </summary>
        public void Reset()
        {
            _allowIconClick = false;
            DefaultBorder.Visibility = Visibility.Visible;
            SelectionText.Margin = new Thickness(1, SelectionText.Margin.Top, SelectionText.Margin.Right, SelectionText.Margin.Bottom);
            _selectionTextOriginalMargin = SelectionText.Margin;
            LeftText.Visibility = RightText.Visibility = Visibility.Collapsed;
            DroppedForeground.Visibility = Visibility.Collapsed;
            Icon.Visibility = Visibility.Collapsed;
            IconBackground.Visibility = Visibility.Collapsed;
            _hasDroppedData = false;
            DefaultBackground.Visibility = Visibility.Visible;
            DroppedBackground.Visibility = Visibility.Collapsed;
            SelectionText.Foreground = new SolidColorBrush(_defaultTextColor);
            SelectionText.IsReadOnly = !_allowItemSelectionWithFreeType;
            _selectedItemData = null;
            SelectionText.Text = "";

            if (_isNumeric)
                EnableNumeric();

            CheckWatermark();
        }

        /// <summary>
        /// Turns on numeric mode and makes the text editable. Text that does not parse as Int64 is
        /// cleared, so "abc" and "" become "" while "42" stays.
        /// </summary>
        public void EnableNumeric()
        {
            _isNumeric = true;
            SelectionText.IsReadOnly = false;
            long temp = 0;
            if (!Int64.TryParse(SelectionText.Text, out temp))
            {
                SelectionText.Text = "";
                SelectionText.Opacity = 1;
                CheckWatermark();
            }
        }

        /// <summary>
        /// Reports whether the text box is currently editable, whichever method set it.
        /// </summary>
        public bool AllowFreeType
        {
            get
            {
                return !SelectionText.IsReadOnly;
            }
        }

        /// <summary>
        /// Leaves numeric mode; the current text is kept as it is.
        /// </summary>
        public void EnableText()
        {
            _isNumeric = false;
            SelectionText.IsReadOnly = false;
        }

        public void AddNumericSkip(string wordToSkip)
        {
            _numericSkips.Add(wordToSkip);
        }

        /// <summary>
        /// Numeric auto-completion only runs before any drop or list pick. Non-empty text that is
        /// not a skip word and does not parse as Int64 becomes "0", so "12a" turns into "0". The
        /// accepted text becomes the selected data, and Selected is raised on each such change.
        /// </summary>
        private void SelectionText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_hasDroppedData && !_hasSelectedSomething)
            {
                if (_isNumeric)
                {
                    if (!string.IsNullOrEmpty(SelectionText.Text.Trim()))
                    {
                        bool allowAutoCompletion = true;
                        // For example, with "Any" added as a skip word, typing "any" leaves the
                        // text as typed, stores nothing and does not raise Selected.
                        foreach (string wordToSkip in _numericSkips)
                        {
                            int wordComparison = string.Compare(wordToSkip, SelectionText.Text, StringComparison.CurrentCultureIgnoreCase);
                            if (wordComparison == 0)
                            {
                                allowAutoCompletion = false;
                                break;
                            }
                        }

                        if (allowAutoCompletion)
                        {
                            long temp = 0;
                            if (!Int64.TryParse(SelectionText.Text, out temp))
                            {
                                SelectionText.Text = "0";
                                SelectionText.Opacity = 1;
                            }
                            _selectedItemData = SelectionText.Text;
                            CheckIcon();
                            if (Selected != null)
                            {
                                Selected(this, EventArgs.Empty);
                            }
                        }
                    }
                }
            }
            // Raised on every change, in all modes, after any numeric adjustment.
            if (TextChanged != null)
            {
                TextChanged(this, EventArgs.Empty);
            }
            CheckWatermark();
        }

        private void CheckWatermark()
        {
            if (string.IsNullOrEmpty(SelectionText.Text))
            {
                Watermark.Visibility = Visibility.Visible;
            }
            else
            {
                Watermark.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Forwards button key presses with the control itself as sender, while
        /// SelectionText_KeyDown passes the text box.
        /// </summary>
        private void DropDownButton_KeyDown(object sender, KeyEventArgs e)
        {
            if (KeyDown != null)
                KeyDown(this, e);
        }

        public event EventHandler Selected;
        public event EventHandler DragDropped;

        /// <summary>
        /// Only the button is disabled; the text box stays as editable as it was.
        /// </summary>
        internal void Disable()
        {
            DropDownButton.IsEnabled = false;
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Marks the control disposed and empties both the item dictionary and the list control,
        /// after detaching from the list's selection event.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            Icon.Content = null;
            _dropDown.ItemSelected -= _dropDown_ItemSelected;
            _dropDown.ClearItems();
            _dropDown.Dispose();
            _items.Clear();
        }

        /// <summary>
        /// Points the IconBackground field at the GrayIconBackground element, so later visibility
        /// changes through IconBackground act on that element.
        /// </summary>
        internal void ResetIconBackground()
        {
            IconBackground = GrayIconBackground;
        }

        /// <summary>
        /// Only sets the flag; it takes effect at the next Reset or item pick.
        /// </summary>
        public void AllowItemSelectionWithFreeType()
        {
            _allowItemSelectionWithFreeType = true;
        }

        /// <summary>
        /// Enables drops and switches the watermark to the drag-and-drop default text.
        /// </summary>
        public void AllowDrop()
        {
            _allowDrop = true;
            Watermark.Text = Sourcecode.WebDesigner.Designer.Resources.DropDown_DefaultDragDrop;
        }

        /// <summary>
        /// Returns this to accept the drag, or null to refuse it. Only ContextRuleTemplate payloads
        /// are considered, with the pointer strictly inside the control's bounds.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop allowDrop = null;
            if (_allowDrop)
            {
                var mousePos = e.GetPosition(this);
                if (dragData is ContextRuleTemplate && mousePos.X > 0 && mousePos.X < this.ActualWidth && mousePos.Y > 0 && mousePos.Y < this.ActualHeight)
                {
                    var ruleData = dragData as ContextRuleTemplate;
                    var dataType = ruleData.Type;
                    var extraData = ruleData.ExtraData.Split(new char[1] { '|' });

                    //if string is empty, then we know that its most likely comming from a Core Data/New Data, but those shouldnt control validations
                    var comingFromSmartObject = string.Empty;
                    // The part at index 6 is read only when there are more than eight
                    // '|'-separated parts: nine parts use index 6, eight parts leave it empty.
                    if (extraData.GetUpperBound(0) > 7)
                        comingFromSmartObject = extraData[6];

                    //if its a date then it should just accept whatever it gets
                    if (string.Equals(_allowedDropType, "date", StringComparison.OrdinalIgnoreCase) && string.Equals(comingFromSmartObject, "date", StringComparison.OrdinalIgnoreCase))
                        allowDrop = this;
                    else if (!string.IsNullOrEmpty(_allowedDropType))
                    {
                        //if dataType is empty, then its most likely concerning core data which should be allowed
                        if (string.IsNullOrEmpty(dataType)
                            || (Utilities.IsNumeric(_allowedDropType) && (Utilities.IsNumeric(dataType) || Utilities.IsObject(dataType))
                            || (Utilities.IsString(_allowedDropType) && (Utilities.IsString(dataType) || Utilities.IsObject(dataType))
                            || (Utilities.IsDateTime(_allowedDropType) && (Utilities.IsDateTime(dataType) || Utilities.IsObject(dataType))
                            || (Utilities.IsBoolean(_allowedDropType) && (Utilities.IsBoolean(dataType) || Utilities.IsObject(dataType))
                            || _allowedDropType == dataType)))))
                        {
                            // Accepted when the rule has no type, when its type is in the same
                            // category (numeric, string, date-time, boolean) as the allowed type
                            // or is an object type, or when it equals the allowed type exactly.
                            allowDrop = this;
                        }
                    }
                    else //_allowedDropType is empty, so allow whatever it gets, and let the VM sanitize it
                        allowDrop = this;
                }
            }
            return allowDrop;
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Switches to the dropped look: white read-only text on DroppedBackground. The chip sizing
        /// is done by SetIcon, which checks _hasDroppedData.
        /// </summary>
        public void SetAsDropped()
        {
            _hasDroppedData = true;
            DefaultBorder.Visibility = Visibility.Collapsed;
            SelectionText.IsReadOnly = true;
            DefaultBackground.Visibility = Visibility.Collapsed;
            DroppedBackground.Visibility = Visibility.Visible;
            SelectionText.Foreground = new SolidColorBrush(Colors.White);
        }

        /// <summary>
        /// Stores the raw drag payload as the selected data, leaving the text unchanged, and raises
        /// DragDropped.
        /// </summary>
        public void OnDrop(object dragData, MouseEventArgs e)
        {
            SetAsDropped();
            _selectedItemData = dragData;
            if (DragDropped != null)
            {
                DragDropped(this, EventArgs.Empty);
            }
        }

        public string AllowedDropType
        {
            get
            {
                return _allowedDropType;
            }
            set
            {
                _allowedDropType = value;
            }
        }

        public event EventHandler IconClicked;
        public event EventHandler TextChanged;
        public event EventHandler<KeyEventArgs> KeyDown;

        /// <summary>
        /// Holds one entry's data and display options. Values are fixed at construction; CheckIcon
        /// reads SelectedItemIcon and the popup rebuild reads the rest.
        /// </summary>
        public class DropDownData
        {
            private object _data;
            private UserControl _listIcon;
            private UserControl _selectedItemIcon;
            private bool _alignLeft;
            private bool _isItalic;

            public DropDownData(object data, UserControl listIcon, UserControl selectedItemIcon, bool alignLeft, bool isItalic)
            {
                _isItalic = isItalic;
                _data = data;
                _listIcon = listIcon;
                _selectedItemIcon = selectedItemIcon;
                _alignLeft = alignLeft;
            }

            public object Data
            {
                get { return _data; }
            }

            public UserControl ListIcon
            {
                get { return _listIcon; }
            }

            public UserControl SelectedItemIcon
            {
                get { return _selectedItemIcon; }
            }

            public bool AlignLeft
            {
                get { return _alignLeft; }
            }

            public bool IsItalic
            {
                get { return _isItalic; }
            }
        }

        /// <summary>
        /// Raises IconClicked only when SetIcon allowed it; Reset turns this off again.
        /// </summary>
        private void Icon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_allowIconClick)
            {
                if (IconClicked != null)
                {
                    IconClicked(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Hides the watermark while it has focus; its LostFocus handler brings it back only if no
        /// text was entered.
        /// </summary>
        private void Watermark_GotFocus(object sender, RoutedEventArgs e)
        {
            Watermark.Visibility = Visibility.Collapsed;
        }

        private void Watermark_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(SelectionText.Text))
                Watermark.Visibility = Visibility.Visible;
            else
                Watermark.Visibility = Visibility.Collapsed;
        }

        private void SelectionText_GotFocus(object sender, RoutedEventArgs e)
        {
            Watermark.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Besides restoring the watermark, this shows the chip overlay again when icon clicks are
        /// enabled, after DroppedBackground_MouseLeftButtonDown hid it.
        /// </summary>
        private void SelectionText_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(SelectionText.Text))
                Watermark.Visibility = Visibility.Visible;
            else
                Watermark.Visibility = Visibility.Collapsed;
            if (_allowIconClick)
                DroppedForeground.Visibility = Visibility.Visible;
        }

        public void MakeReadonly()
        {
            SelectionText.IsReadOnly = true;
        }

        /// <summary>
        /// Clicking the chip hides its overlay and focuses the text box underneath; IconClicked is
        /// raised only when icon clicks are allowed.
        /// </summary>
        private void DroppedBackground_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DroppedForeground.Visibility = Visibility.Collapsed;
            SelectionText.Focus();
            if (_allowIconClick)
            {
                if (IconClicked != null)
                {
                    IconClicked(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Back or Delete beside a dropped chip clears the whole value through Reset.
        /// </summary>
        private void LeftText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                Reset();
            }
        }

        private void LeftText_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Emptying the box on every change keeps text typed beside the chip from building up.
        /// </summary>
        private void LeftText_TextChanged(object sender, TextChangedEventArgs e)
        {
            LeftText.Text = "";
        }

        /// <summary>
        /// Same as LeftText_KeyDown, for the box to the right of the chip.
        /// </summary>
        private void RightText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                Reset();
            }
        }

        private void RightText_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Same as LeftText_TextChanged, for the right-hand box.
        /// </summary>
        private void RightText_TextChanged(object sender, TextChangedEventArgs e)
        {
            RightText.Text = "";
        }
    }
}
