/*
 * A user control that holds one context field, chosen by dragging a ContextRuleTemplate onto the
 * CompareValue box. Initialize parses saved XML into that template, and OnDrop replaces it.
 * GetResultXml writes it back in the same ActionControl shape. If the saved XML lacks a Field
 * element, Initialize first rebuilds it into that shape. The _selectedItem field is the shared
 * state: CanFinish, GetResultXml, CheckPlugins and the focus handlers all read it. Initialize,
 * OnDrop and the Delete/Backspace handler set or clear it, and then adjust the box, placeholder
 * and icon to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using SourceCode.WebDesigner.Designer.ObjectModel;
using static Sourcecode.WebDesigner.Designer.Page;
using Sourcecode.WebDesigner.Designer.WizardIcons;

namespace SourceCode.WebDesigner.DesignerPlugin.SharepointInfoPath
{
    public partial class WherePluginControl : UserControl, IPlugin, IDragDrop
    {
        #region Private Fields

        /// <summary>
        /// The one selected field; null means nothing is chosen. CanFinish returns false and
        /// GetResultXml returns an empty string while it is null.
        /// </summary>
        ContextRuleTemplate _selectedItem;
        /// <summary>
        /// The box's original text colour, captured before any selection turns it white, so
        /// clearing the selection can restore it.
        /// </summary>
        Color _oldColor;
        bool _isDisposed;

        #endregion Private Fields

        #region Public Events

        /// <summary>
        /// Raised from DropDownData_KeyDown with this control as sender.
        /// </summary>
        public event EventHandler<KeyEventArgs> KeyDown;

        #endregion Public Events

        #region Constructor

        public WherePluginControl()
        {
            InitializeComponent();
            _oldColor = (CompareValue.Foreground as SolidColorBrush).Color;
            DragOrTypeValueRight.Text = "Drag Value";
            MainFrame.Text = SharepointInfoPath.Resources.InfopathSettings_Text6;
            Heading.Text = SharepointInfoPath.Resources.InfopathSettings_Text7;

            // Only under Safari is an extra KeyUp handler added, with handledEventsToo set to
            // true. It therefore runs even after the TextBox has marked the key event handled, and
            // Backspace_KeyUp then deletes text by hand.
            if (HtmlPage.BrowserInformation.ProductName == "Safari")
            {
                CompareValue.AddHandler(TextBox.KeyUpEvent, new KeyEventHandler(Backspace_KeyUp), true);
            }
        }

        #endregion Constructor

        #region Implementation of IPluginControl

        public bool ShowDataFieldsInContextBrowser
        {
            get { return false; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return false; }
        }

        private void DropDownData_KeyDown(object sender, KeyEventArgs e)
        {
            if (KeyDown != null)
            { KeyDown(this, e); }
        }

        public string ContextBrowserType
        {
            get { return string.Empty; }
        }

        public bool RequiresContextBrowser
        {
            get { return true; }
        }

        public void Initialize(string xmlData, string objectData)
        {
            XDocument doc = null;
            // With null or empty objectData, doc stays null, so _selectedItem keeps whatever value
            // it already had.
            if (!string.IsNullOrEmpty(objectData))
            {
                doc = XDocument.Parse(objectData);
            }

            if (doc != null)
            {
                XElement root = doc.Root;
                // The saved form without a Field child is rebuilt into the ActionControl shape.
                // Example: a root with text "abc" and value="v" becomes FieldName "abc" and Field
                // "System.String~InfoPathContext~abc~abc~v". If that root has no "value"
                // attribute, Attribute returns null and reading .Value throws.
                if (root.Element("Field") == null)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("<ActionControl>");
                    sb.Append("<FieldName><![CDATA[" + root.Value + "]]></FieldName>");
                    sb.Append("<Field><![CDATA[System.String~InfoPathContext~" + root.Value + "~" + root.Value + "~" + root.Attribute("value").Value + "]]></Field>");

                    sb.Append("<FieldImage>InfoPathContext16.png</FieldImage>");
                    sb.Append("</ActionControl>");

                    doc = XDocument.Parse(sb.ToString());
                    root = doc.Root;
                }

                string fieldTemplate = "<Field><Name>{NAME}</Name><Title>{TITLE}</Title><Type>{TYPE}</Type><ExtraData>{EXTRA}</ExtraData>{LOOKUP}</Field>";
                // Field splits on '~' into type, resolver class, name, title and extra data
                // (indices 0 to 4), the order GetResultXml writes. Single throws unless exactly
                // one Field and one FieldName exist, and fewer than five parts makes the index
                // reads throw.
                string[] data = root.Elements().Single(tmp => tmp.Name == "Field").Value.Split('~');
                string name = root.Elements().Single(tmp => tmp.Name == "FieldName").Value;
                // Each value is HTML-encoded before it is put into the template, so characters
                // such as '<' or '&' cannot break the field XML handed to ContextRuleTemplate.
                fieldTemplate = fieldTemplate.Replace("{NAME}", HttpUtility.HtmlEncode(name)).Replace("{TITLE}", HttpUtility.HtmlEncode(data[3])).Replace("{TYPE}", HttpUtility.HtmlEncode(data[0])).Replace("{EXTRA}", HttpUtility.HtmlEncode(data[4]));

                string imageName = string.Empty;
                // FieldImage is optional; without it the template gets an empty image name.
                imageName = root.Elements().Count(tmp => tmp.Name == "FieldImage") > 0 ? root.Element("FieldImage").Value : string.Empty;

                var contextRuleTemplate = new ContextRuleTemplate(data[1], imageName, fieldTemplate);
                _selectedItem = contextRuleTemplate;
            }

            // The rest of this method repeats the display steps of OnDrop, so a loaded selection
            // looks the same as a dropped one.
            CompareValue.IsReadOnly = true;
            if (_selectedItem != null)
            {
                CompareValue.Text = _selectedItem.Title;
                ToolTipService.SetToolTip(CompareValue, _selectedItem.Title);
                CompareValue.IsReadOnly = true;
                CompareValueGrid.Visibility = Visibility.Visible;
                DragOrTypeValueRight.Visibility = Visibility.Collapsed;
                CompareValueDropped.Visibility = Visibility.Visible;
                CompareValue.Foreground = new SolidColorBrush(Colors.White);
                CheckPlugins();
            }
            else
            {
                DragOrTypeValueRight.Visibility = Visibility.Visible;
            }
        }

        public bool CanFinish(bool showMessage)
        {
            // The message is shown only when showMessage is true. The return value depends only on
            // whether a field is selected.
            if (_selectedItem == null & showMessage)
            { MainPage.ShowMessage(SharepointInfoPath.Resources.Message_SelectActionControl, false); }

            return _selectedItem != null;
        }

        public string GetResultXml()
        {
            // With nothing selected the result is an empty string, not an empty ActionControl
            // element.
            StringBuilder sb = new StringBuilder();
            if (_selectedItem != null)
            {
                sb.Append("<ActionControl>");
                sb.Append("<FieldName><![CDATA[" + (_selectedItem != null ? _selectedItem.Name : "") + "]]></FieldName>");
                // The parts are joined with '~' in the order Initialize splits them, so the XML
                // written here can be read back by Initialize.
                sb.Append("<Field><![CDATA[" + (_selectedItem != null ? (_selectedItem.Type + "~" + _selectedItem.ResolverClass + "~" + _selectedItem.Name + "~" + _selectedItem.Title + "~" + _selectedItem.ExtraData) : "") + "]]></Field>");
                sb.Append("<FieldImage>" + (_selectedItem != null ? _selectedItem.ImageName : string.Empty) + "</FieldImage>");
                sb.Append("</ActionControl>");
            }

            return sb.ToString();
        }

        public string GetResultDisplayText()
        {
            return string.Empty;
        }

        public int HelpId
        {
            get { return 10168; }
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Dispose only sets the flag that IsDisposed reports.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
        }

        #region Drag & Drop

        /// <summary>
        /// Only ContextRuleTemplate payloads are accepted, and only while the pointer is strictly
        /// inside CompareValueGrid. Returning this marks the control as the drop target, and null
        /// declines the drop. Example: on a 200×30 grid, a point at X = 0 or Y = 30 sits on the
        /// edge and is rejected.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            if (dragData is ContextRuleTemplate)
            {
                Point position = e.GetPosition(CompareValueGrid);
                if (position.X > 0 && position.X < CompareValueGrid.ActualWidth && position.Y > 0 && position.Y < CompareValueGrid.ActualHeight)
                {
                    return this;
                }
            }

            return null;
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Clears the selection and undoes the icon layout by removing the icon button and
        /// restoring padding 2. The CheckPlugins call then only sets the box read-only, because
        /// _selectedItem is null.
        /// </summary>
        private void ResetCompareValuePlugin()
        {
            CompareValue.IsReadOnly = true;
            _selectedItem = null;
            CompareValue.Cursor = Cursors.Arrow;
            EditCompareValuePlugin.Visibility = Visibility.Collapsed;
            CompareValue.Padding = new Thickness(2, 2, 2, 2);
            CheckPlugins();
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
            if (dragData is ContextRuleTemplate)
            {
                CompareValue.IsReadOnly = true;
                // The old selection's icon and padding are cleared first, so CheckPlugins below
                // rebuilds them for the new template only.
                ResetCompareValuePlugin();
                DragOrTypeValueRight.Visibility = Visibility.Collapsed;

                ContextRuleTemplate template = dragData as ContextRuleTemplate;
                _selectedItem = template;
                CompareValue.Text = template.Title;
                ToolTipService.SetToolTip(CompareValue, template.Title);
                CompareValue.IsReadOnly = true;
                CompareValueGrid.Visibility = Visibility.Visible;
                CompareValueDropped.Visibility = Visibility.Visible;
                CompareValue.Foreground = new SolidColorBrush(Colors.White);
                CheckPlugins();
            }
        }

        private void CheckPlugins()
        {
            CompareValue.IsReadOnly = true;

            if (_selectedItem != null)
            {
                // A left padding of 20 keeps the text clear of the 16-pixel icon button shown at
                // the box's left. ResetCompareValuePlugin puts the padding back to 2.
                CompareValue.Padding = new Thickness(20, CompareValue.Padding.Top, CompareValue.Padding.Right, CompareValue.Padding.Bottom);
                EditCompareValuePlugin.Visibility = Visibility.Visible;
                // The icon is looked up by the template's image name at the 16-pixel size.
                UserControl icon = new ServerWizardIcon(_selectedItem.ImageName, ServerWizardIconSizes.s16);
                icon.Width = icon.Height = 16;
                EditCompareValuePlugin.Content = icon;
            }
        }

        #endregion Drag & Drop

        /// <summary>
        /// Clicking the "Drag Value" placeholder hides it and focuses the box. Marking the event
        /// handled stops it from bubbling further.
        /// </summary>
        private void DragOrTypeValueRight_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragOrTypeValueRight.Visibility = Visibility.Collapsed;
            CompareValue.Focus();
            e.Handled = true;
        }

        private void CompareValue_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void CompareValue_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete and Backspace clear the whole selection rather than editing text: the colour
            // is restored, the text emptied and the placeholder hidden. ResetCompareValuePlugin
            // then sets IsReadOnly back to true, so the box ends read-only despite the line above.
            if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                CompareValue.IsReadOnly = true;
                CompareValue.Foreground = new SolidColorBrush(_oldColor);
                CompareValue.Text = "";
                CompareValueGrid.Visibility = Visibility.Visible;
                CompareValue.IsReadOnly = false;
                CompareValueDropped.Visibility = Visibility.Collapsed;
                ResetCompareValuePlugin();
            }
        }

        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
        }

        public void OnPageSizeMaximized(Size newSize)
        {
            return;
        }

        public void OnPageSizeRestored()
        {
            return;
        }

        /// <summary>
        /// When focus leaves an empty box, the "Drag Value" placeholder comes back; with a
        /// selection it stays hidden.
        /// </summary>
        private void CompareValue_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_selectedItem == null)
            {
                DragOrTypeValueRight.Visibility = Visibility.Visible;
            }
            else
            {
                DragOrTypeValueRight.Visibility = Visibility.Collapsed;
            }
        }

        #endregion Implementation of IPluginControl

        #region IPluginControl2

        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        public void OnActivate(object wizardContainer, object parent, object[] allPages)
        {
            (wizardContainer as WizardContainer).Focus();
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public string GetResultReturnType()
        {
            return string.Empty;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, object onFinishedMethod)
        {
        }

        public void SetParentType(string parentType, bool parentExtendedStringDragDrop)
        {
        }

        /// <summary>
        /// Nothing loads asynchronously, so the host's completion callback is invoked at once.
        /// </summary>
        public void NotifyHostWhenInitialized(object onInitializationCompleted)
        {
            (onInitializationCompleted as OnPluginInitializationCompleted)();
        }

        /// <summary>
        /// Only registered under Safari. Example: with text "hello!", caret at 5 and no selection,
        /// the character at index 4 is removed and the caret moves to 4. With a selection, the
        /// selected range is removed and the caret stays at its start. With the caret at 0 and no
        /// selection, the else branch removes zero characters.
        /// </summary>
        private void Backspace_KeyUp(object sender, KeyEventArgs e)
        {
            TextBox textBox = (TextBox)sender;

            if (e.Key == Key.Back && textBox.Text.Length > 0)
            {
                int cursorPos = textBox.SelectionStart;
                if (textBox.SelectionLength == 0 && textBox.SelectionStart != 0)
                {
                    textBox.Text = textBox.Text.Remove(cursorPos - 1, 1);
                    textBox.SelectionStart = cursorPos - 1;
                }
                else
                {
                    textBox.Text = textBox.Text.Remove(cursorPos, textBox.SelectionLength);
                    textBox.SelectionStart = cursorPos;
                }
            }
        }

        #endregion IPluginControl2
    }
}
