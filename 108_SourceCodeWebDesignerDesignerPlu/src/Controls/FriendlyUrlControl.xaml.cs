/*
 * Edits a URL and a description in two expression boxes, each with a watermark label shown while
 * that box is empty. GetFriendlyUrl merges both into one simple expression: the URL parts, then a
 * ", " text element, then the description parts. Databind splits an expression held in Datasource
 * back apart at its first ", " text element. Drag-over goes to whichever box is under the pointer.
 * The watermark and focus handlers hide the watermark and send focus back to the box through a
 * one-shot timer.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Xml.Linq;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
    public partial class FriendlyUrlControl : UserControl,IDragDrop
    {
        /// <summary>
        /// Set at the end of the constructor; until then, ReturnUrlFocus and ReturnDescriptionFocus
        /// start no timer.
        /// </summary>
        private Boolean _isLoaded;

        /// <summary>
        /// Both boxes get simple expressions and the string type before _isLoaded is set, so focus
        /// or text events raised during setup cannot start a focus timer.
        /// </summary>
        public FriendlyUrlControl()
        {
            InitializeComponent();
            txtDescription.EnableSimpleExpressions();
            txtUrl.EnableSimpleExpressions();
            watermarkDescription.Text = General.Resources.WatermarkDropTypeUrlDescription;
            watermarkUrl.Text = General.Resources.WatermarkDropTypeUrl;
            txtDescription.ExpressionType = "system.string";
            txtUrl.ExpressionType = "system.string";
            txtDescription.SetParentType("system.string", true);
            txtUrl.SetParentType("system.string", true);
            _isLoaded = true;
        }
        

        #region Implementation of IDragDrop
        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Both boxes are tested in turn, and the watermark of any box under the pointer is hidden.
        /// If both contain the point, the URL box's result wins because it is assigned last.
        /// Returns null when neither box contains the pointer.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop result = null;
            Point posDescription = e.GetPosition(txtDescription);
            if (posDescription.X > 0 &&
                posDescription.X < txtDescription.ActualWidth &&
                posDescription.Y > 0 &&
                posDescription.Y <= txtDescription.ActualHeight)
            {
                watermarkDescription.Visibility = Visibility.Collapsed;
                result = txtDescription.OnDragOver(dragData, e);
            }

            Point posUrl = e.GetPosition(txtUrl);
            if (posUrl.X > 0 &&
                posUrl.X < txtUrl.ActualWidth &&
                posUrl.Y > 0 &&
                posUrl.Y <= txtUrl.ActualHeight)
            {
                watermarkUrl.Visibility = Visibility.Collapsed;
                result = txtUrl.OnDragOver(dragData, e);
            }
            return result;
        }

        /// <summary>
        /// Drops are not accepted on this control itself; the call always throws
        /// NotSupportedException.
        /// </summary>
        public void OnDrop(object dragData, MouseEventArgs e)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Example: URL box holding Text "x" and description holding Text "y" give an Expression
        /// with Text "x", Text ", ", Text "y". With only a description, an empty simple Expression
        /// takes the URL's place so the separator still comes first. With only a URL, its
        /// expression is returned without a separator. With both boxes empty, the result is null.
        /// </summary>
        public String GetFriendlyUrl()
        {
            XDocument url = null;
            XDocument friendlyUrl = null;
            try
            {
                if(!txtDescription.IsEmpty())
                {
                    // Here url holds the description box's expression, and friendlyUrl holds the
                    // URL box's.
                    url = XDocument.Parse(txtDescription.GetXml());
                }
                if(!txtUrl.IsEmpty())
                {
                    friendlyUrl = XDocument.Parse(txtUrl.GetXml());
                }
                // When the description has content but the URL is empty, an empty URL expression
                // is used ahead of the separator.
                if (!txtDescription.IsEmpty())
                {
                    if (friendlyUrl == null)
                        friendlyUrl = new XDocument(XElement.Parse("<Expression Simple=\"True\" RichText=\"False\" MailTemplate=\"False\"></Expression>"));
                    // The separator and then each description element are appended to the URL
                    // expression's root, giving the order that Databind expects.
                    friendlyUrl.Root.Add(XElement.Parse("<Text><![CDATA[, ]]></Text>"));
                    foreach (XElement item in url.Root.Elements())
                        friendlyUrl.Root.Add(item);
                }
                // When both boxes are empty, friendlyUrl is null and null is returned.
                return friendlyUrl == null ? null : friendlyUrl.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (friendlyUrl != null)
                    friendlyUrl = null;
                if (url != null)
                    url = null;
            }
        }
        #endregion

        /// <summary>
        /// Must hold a document with a root before Databind runs, because Databind walks its root
        /// elements directly.
        /// </summary>
        public XDocument Datasource { get; set; }
        public void Databind()
        {
            XDocument url = null;
            XElement urlExpressionElement = null;

            XDocument friendlyUrl = null;
            XElement friendlyUrlExpressionElement = null;
            try
            {
                Boolean UrlProcessed = false;
                // Two empty simple Expression roots collect the URL part and the description part
                // during the walk below.
                url = new XDocument();
                urlExpressionElement = XElement.Parse("<Expression Simple=\"True\" RichText=\"False\" MailTemplate=\"False\"></Expression>");
                url.Add(urlExpressionElement);
                friendlyUrl = new XDocument();
                friendlyUrlExpressionElement = XElement.Parse("<Expression Simple=\"True\" RichText=\"False\" MailTemplate=\"False\"></Expression>");
                friendlyUrl.Add(friendlyUrlExpressionElement);
                Boolean ignoreTheSeparatedText = false;
                foreach (XElement item in Datasource.Root.Elements())
                {
                    // The first Text element whose value is exactly ", " is the split point and is
                    // itself dropped. Later ", " elements go into the description. Example: Text
                    // a, ", ", b, ", ", c gives URL a and description b, ", ", c.
                    if (item.Name == "Text" && !UrlProcessed && item.Value == ", ")
                    {
                        ignoreTheSeparatedText = true;
                        UrlProcessed = true;
                    }
                    if (!ignoreTheSeparatedText)
                    {
                        if (!UrlProcessed)
                        {
                            urlExpressionElement.Add(item);
                        }
                        else
                        {
                            friendlyUrlExpressionElement.Add(item);
                        }
                    }
                    // Resetting the flag each round means only the one separator element is
                    // skipped.
                    ignoreTheSeparatedText = false;
                }
                // A box is set only when its part has elements, so an empty part leaves that box's
                // current content in place.
                if (urlExpressionElement.Elements().Count<XElement>() > 0)
                    txtUrl.SetValue(urlExpressionElement);

                if (friendlyUrlExpressionElement.Elements().Count<XElement>() > 0)
                    txtDescription.SetValue(friendlyUrlExpressionElement);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (url != null)
                    url = null;
                if (urlExpressionElement != null)
                    urlExpressionElement = null;

                if (friendlyUrl != null)
                    friendlyUrl = null;
                if (friendlyUrlExpressionElement != null)
                    friendlyUrlExpressionElement = null;
            }
        }

        /// <summary>
        /// Shows the URL watermark again when focus leaves an empty URL box.
        /// </summary>
        private void txtUrl_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtUrl.IsEmpty())
            {
                watermarkUrl.Visibility = Visibility.Visible;
            }
        }

        private void txtDescription_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtDescription.IsEmpty())
            {
                watermarkDescription.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Clicking the watermark over an empty box hides it and queues focus back into that box.
        /// </summary>
        private void watermarkUrl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (txtUrl.IsEmpty())
            {
                watermarkUrl.Visibility = Visibility.Collapsed;
                ReturnUrlFocus();
            }
        }

        /// <summary>
        /// One timer is shared by both focus requests, so while one is pending, a request from
        /// either box is ignored.
        /// </summary>
        DispatcherTimer _focusTimer;
        private void ReturnUrlFocus()
        {
            if (_isLoaded && _focusTimer == null)
            {
                _focusTimer = new DispatcherTimer();
                // The box is focused 100 ms later on the dispatcher, not at once.
                _focusTimer.Interval = TimeSpan.FromMilliseconds(100);
                _focusTimer.Tick += _focusUrlTimer_Tick;
                _focusTimer.Start();
            }
        }
        /// <summary>
        /// The timer is unhooked, stopped and cleared before focusing, so the tick runs only once
        /// and a new request can be queued.
        /// </summary>
        private void _focusUrlTimer_Tick(object sender, EventArgs e)
        {
            _focusTimer.Tick -= _focusUrlTimer_Tick;
            _focusTimer.Stop();
            _focusTimer = null;
            txtUrl.Focus();
        }
        private void ReturnDescriptionFocus()
        {
            if (_isLoaded && _focusTimer == null)
            {
                _focusTimer = new DispatcherTimer();
                _focusTimer.Interval = TimeSpan.FromMilliseconds(100);
                _focusTimer.Tick += _focusDescriptionTimer_Tick;
                _focusTimer.Start();
            }
        }
        /// <summary>
        /// Same one-shot pattern as the URL tick, but it focuses the description box.
        /// </summary>
        private void _focusDescriptionTimer_Tick(object sender, EventArgs e)
        {
            _focusTimer.Tick -= _focusDescriptionTimer_Tick;
            _focusTimer.Stop();
            _focusTimer = null;
            txtDescription.Focus();
        }


        private void watermarkDescription_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (txtDescription.IsEmpty())
            {
                watermarkDescription.Visibility = Visibility.Collapsed;
                ReturnDescriptionFocus();
            }
        }

        /// <summary>
        /// When the URL box is empty, this collapses the URL watermark.
        /// </summary>
        private void watermarkUrl_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtUrl.IsEmpty())
            {
                watermarkUrl.Visibility = Visibility.Collapsed;
            }
        }

        private void watermarkDescription_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtDescription.IsEmpty())
            {
                watermarkDescription.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Getting focus while empty hides the watermark and queues one more focus call through the
        /// timer.
        /// </summary>
        private void txtDescription_GotFocus(object sender, RoutedEventArgs e)
        {
            if (txtDescription.IsEmpty())
            {
                watermarkDescription.Visibility = Visibility.Collapsed;
                ReturnDescriptionFocus();
            }
        }

        private void txtUrl_GotFocus(object sender, RoutedEventArgs e)
        {
            if (txtUrl.IsEmpty())
            {
                watermarkUrl.Visibility = Visibility.Collapsed;
                ReturnUrlFocus();
            }
        }

        /// <summary>
        /// Any text hides the watermark and queues a focus return to the box, and clearing the text
        /// shows the watermark again.
        /// </summary>
        private void txtDescription_TextChanged(object sender, C1.Silverlight.RichTextBox.C1TextChangedEventArgs e)
        {
            if (txtDescription.IsEmpty())
            {
                watermarkDescription.Visibility = Visibility.Visible;
            }
            else
            {
                watermarkDescription.Visibility = Visibility.Collapsed;
                ReturnDescriptionFocus();
            }
        }

        /// <summary>
        /// Applies the same watermark and focus rule as the description box, but to the URL box.
        /// </summary>
        private void txtUrl_TextChanged(object sender, C1.Silverlight.RichTextBox.C1TextChangedEventArgs e)
        {
            if (txtUrl.IsEmpty())
            {
                watermarkUrl.Visibility = Visibility.Visible;
            }
            else
            {
                watermarkUrl.Visibility = Visibility.Collapsed;
                ReturnUrlFocus();
            }
        }

        private bool _isDisposed;
        public Boolean IsDisposed
        {
            get { return _isDisposed; }
        }
    }
}
