/*
 * A second wizard page for the upload-document event where the user supplies the document content
 * as a byte-array expression and the document name as a string expression. Initialize parses the
 * activity's saved WizardEventXml, rebuilds the attachment expression from a '~'-separated stored
 * value and restores the document name expression. OnDragOver routes drags to whichever expression
 * box lies under the pointer; the attachment box accepts only InfoPathContext templates.
 * BeforeNext rejects an empty attachment or one whose expression has a direct Text child. Enter in
 * the page or list advances the wizard through the container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.Page;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.DesignerPlugin.General;
using System.Xml.Linq;
using System.Text;
using SourceCode.WebDesigner.DesignerPlugin;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.Loaders;
using System.ServiceModel;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;

namespace SourceCode.WebDesigner.Designer.Events.UploadDocument
{
    public partial class UploadDocumentPage2 : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop
    {
        #region members
        private WizardContainer _wizardContainer;
        public bool contentTypeChanged = false;
        /// <summary>
        /// Content type read from the saved XML in Initialize.
        /// </summary>
        String contentType = string.Empty;
        /// <summary>
        /// Set by OnClose; suppresses error messages from Initialize once the wizard is closed.
        /// </summary>
        bool windowClosed = false;
        /// <summary>
        /// Panel supplied by the host through SetDragPanel and released in Dispose.
        /// </summary>
        private Panel _dragPanel;
        /// <summary>
        /// First wizard page, assigned in SetPages.
        /// </summary>
        public UploadDocumentPage1 _page1;
        /// <summary>
        /// Indicates that the control is busy loading. 
        /// </summary>
        private bool _isLoading = false;
        /// <summary>
        /// Indicates that the object has been diposed
        /// </summary>
        private bool _isDisposed = false;

        #endregion members
        public UploadDocumentPage2()
        {
            InitializeComponent();
        }
        

        #region IWizardControl Members

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        public bool IsComplete(bool showMessages)
        {
            return true;
        }

        #endregion IWizardControl Members
        #region IEventWizardControl Members 

        #region WizardControl Methods
        public void ApplyToActivity(Activity activity)
        {
        }
        #endregion WizardControl Methods

       

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
             _wizardContainer = wizardContainer;
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        public void OnActivated()
        {
        }

        public void OnDeactivated()
        {
        }

        public string PageTitle
        {
            get { return Events.Resources.WizardStepHeading; }
        }

        /// <summary>
        /// Unlike page 1, the heading is empty.
        /// </summary>
        public string PageHeading
        {
            get { return ""; }
        }

        public double RequiredHeight
        {
            get { return 299; }
        }

        public double RequiredWidth
        {
            get { return 558; }
        }

        /// <summary>
        /// Unlike page 1, this page requests the context browser, of the "Wizards" type given
        /// below.
        /// </summary>
        public bool RequiresContextBrowser
        {
            get { return true; }
        }

        public bool RequiresIcon
        {
            get { return true; }
        }

        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        /// <summary>
        /// Fails when the attachment box is empty, or when its root Expression element has a Text
        /// element as a direct child. The template expression built in Initialize nests Text under
        /// ExpressionField, so a restored template passes. The single | evaluates both sides, but
        /// the &amp;&amp; keeps the parse from running on an empty box. Any exception, such as XML
        /// that does not parse or a root not named Expression, is shown and blocks Next.
        /// </summary>
        public bool BeforeNext()
        {
            StringBuilder stringBuilder = null;
            try
            {
                stringBuilder = new StringBuilder();
                
                if ((!this.txtAttachment.IsEmpty() && XDocument.Parse(this.txtAttachment.GetXml()).Element(XName.Get("Expression")).Element(XName.Get("Text")) != null)| this.txtAttachment.IsEmpty())
                {
                    stringBuilder.Append(Events.Resources.UploadDocumentInvalidIPAttachment);
                }
                // Errors are gathered in the builder so that several checks would surface together
                // in one message.
                if (stringBuilder.Length == 0)
                {
                    return true;
                }
                else
                {
                    MainPage.ShowMessage(stringBuilder.ToString(), false);
                    return false;
                }
            }
            catch (Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false);
                return false;
            }
            finally
            {
                if (stringBuilder != null)
                {
                    stringBuilder = null;
                }

            }
        }
        

        public bool BeforeBack()
        {
              return true;
        }

        public bool ForceAllowNextButton()
        {
            return false;
        }

        public bool ForceAllowBackButton()
        {
            return false;
        }

        /// <summary>
        /// Finishing does not rerun the attachment check made in BeforeNext.
        /// </summary>
        public bool TryFinish()
        {
            return true;
        }
        public Point Location
        {
            get { return default(Point); }
            set
            {
            }
        }

        public void OnClose()
        {
            windowClosed = true;
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }

        public string ContextBrowserType
        {
            get { return "Wizards"; }
        }

        public string ContextBrowserHeading
        {
            get { return ""; }
        }

        public void SetDragPanel(Panel panel)
        {
            _dragPanel = panel;
        }

        public bool IsMinMaxButtonEnabled
        {
            get
            {
                return false;
            }
            set
            {
                // The assigned value is discarded, so the property always reads false.
                value = false;
            }
        }

        public void OnPageSizeMaximized(Size newSize)
        {
        }

        public void OnPageSizeRestored()
        {
        }

        public int HelpId
        {
            get { return -1; }
        }

        /// <summary>
        /// This method is called before initialize. It passes control back to 
        /// the wizard container so that the container can be modal if it needs to be (whilst 
        /// performing and asynchronous operation).
        /// </summary>
        /// <param name="onInitializationCompleted"></param>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            // The callback runs synchronously, so initialization is reported complete before this
            // method returns.
            onInitializationCompleted(this);
        }

        #endregion IEventWizardControl Members

        public void SetPages(List<IWizardControl> eventWizardPages)
        {
            // Expects page 1 first in the list; an empty list or another type at index 0 throws.
            _page1 = (UploadDocumentPage1)eventWizardPages[0];
        }        

        #region WCF Helpers
        /// <summary>
        /// Builds a BasicHttpBinding with the given security mode, maximum message sizes, and fixed
        /// close, open, receive and send timeouts of 59, 53, 30 and 21 minutes.
        /// </summary>
        internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            BasicHttpBinding basicHttpBinding = null;
            try
            {
                basicHttpBinding = new BasicHttpBinding(securityMode);
                // WCF requires MaxBufferSize to equal MaxReceivedMessageSize in buffered transfer;
                // 2147483647 is int.MaxValue, so the two match.
                basicHttpBinding.MaxBufferSize = int.MaxValue;
                basicHttpBinding.MaxReceivedMessageSize = 2147483647L;
                basicHttpBinding.CloseTimeout = new TimeSpan(0, 59, 0);
                basicHttpBinding.OpenTimeout = new TimeSpan(0, 53, 0);
                basicHttpBinding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                basicHttpBinding.SendTimeout = new TimeSpan(0, 21, 0);
                basicHttpBinding.Security.Mode = securityMode;
                return basicHttpBinding;
            }
            finally
            {
                // Clearing the local does not affect the caller, because the return value is
                // evaluated before finally runs.
                if (basicHttpBinding != null)
                {
                    basicHttpBinding = null;
                }
            }
        }


        #endregion
        /// <summary>
        /// This method is used by the host to setup the WizardPage.
        /// It is guaranteed to be called before Loaded event
        /// The InputData XML is already set in the MainApplication
        /// </summary>
        /// <param name="process"></param>
        /// <param name="activity"></param>
        public void Initialize(Process process, Activity activity)
        {
            XDocument xDoc = null;
            XElement fieldList = null;
            XElement uploadAttachmentField = null;
            XDocument xmlDocument = null;
            XDocument docUploadActivity = null;
            try
            {
                // Both stored values come from Property entries selected by Name. Any exception,
                // including a malformed stored value, ends setup early, leaving later fields
                // unset. It is shown unless OnClose has run.
                xDoc = XDocument.Parse(activity.WizardEventXml);
                this.txtPage2Field.Text = Events.Resources.UploadDocumentPage2Field;
                this.txtPage2Value.Text = Events.Resources.UploadDocumentPage2Value;
                this.txtPage2Header.Text = Events.Resources.UploadDocumentPage2Heading;
                fieldList = MainApplication.SelectSingleNode(xDoc.Root, "/Event/EventItemProperties/Property/Property[Name='DocumentName']/Value");

                uploadAttachmentField = MainApplication.SelectSingleNode(xDoc.Root, "/Event/EventItemProperties/Property/Property[Name='UploadAttachmentField']/Value");

                this.lblAttachment.Text = Events.Resources.UploadDocumentPage2AttachmentField;
                this.lblDocumentName.Text = Events.Resources.UploadDocumentPage2DocumentName;
                
                // The attachment expression must evaluate to a byte array and the name expression
                // to a string.
                this.txtAttachment.ExpressionType = "System.Byte[]";
                this.txtDocumentName.ExpressionType = "System.String";
                
                // The stored attachment value is '~'-separated with at least four parts. Part
                // index 3 becomes both display text and template name, and the whole string is
                // kept as the template. Example: "a~b~c~Doc~e" shows "Doc" and stores
                // "a~b~c~Doc~e". Fewer than four parts throws and is reported by the catch.
                if (uploadAttachmentField.Value.Length > 0)
                {
                    StringBuilder bulder = new StringBuilder();
                    bulder.Append("<Expression Simple=\"True\" RichText=\"False\" MailTemplate=\"False\">");
                    bulder.Append("  <ExpressionField Type=\"template\">");
                    bulder.Append("    <Text><![CDATA[" + uploadAttachmentField.Value.Split('~')[3] + "]]></Text>");
                    bulder.Append("    <TemplateName><![CDATA[" + uploadAttachmentField.Value.Split('~')[3] + "]]></TemplateName>");
                    bulder.Append("    <Template><![CDATA[" + uploadAttachmentField.Value + "]]></Template>");
                    bulder.Append("    <ImageName>InfoPathContext16.png</ImageName>");
                    bulder.Append("  </ExpressionField>");
                    bulder.Append("</Expression>");
                    this.txtAttachment.SetValue(XElement.Parse(bulder.ToString()));
                    
                }
                // The stored document name is itself expression XML and is loaded as an element;
                // an empty value leaves the box empty.
                if (fieldList.Value != string.Empty)
                {
                    this.txtDocumentName.SetValue(XElement.Parse(fieldList.Value));
                }
                
                // Reparses the same WizardEventXml to read ContentType.
                xmlDocument = XDocument.Parse(activity.WizardEventXml);
                contentType = MainApplication.SelectSingleNode(xmlDocument.Root, "/Event/EventItemProperties/Property/Property[Name='ContentType']/Value").Value.ToString();

            }
            catch (Exception ex)
            {
                if (!windowClosed)
                {
                    MainPage.ShowMessage(ex.Message, false);
                }
                return;
            }
            finally
            {
                if (xDoc != null)
                {
                    xDoc = null;
                }
                if (fieldList != null)
                {
                    fieldList = null;
                }
                if (uploadAttachmentField != null)
                {
                    uploadAttachmentField = null;
                }
                if (docUploadActivity != null)
                {
                    docUploadActivity = null;
                }
                if (xmlDocument != null)
                {
                    xmlDocument = null;
                }
            }
        }
        
        
        /// <summary>
        /// Stops the loader animation on load unless _isLoading is set.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!this._isLoading)
            {
                this.Loader.StopAnimation();

            }
        }
       
      
        #region IDisposable Members

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        public void Dispose()
        {
            // Sets the disposed flag first, then drops references to the drag panel, page 1 and
            // the Loader element.
            _isDisposed = true;
            if (_dragPanel != null)
            {
                _dragPanel = null; 
            }
            if (_page1 != null)
            {
                _page1 = null;
            }
            if (this.Loader != null)
            {
                this.Loader = null;
            }
        }

        #endregion

        #region IDragDrop Members

        /// <summary>
        /// Dragging data over this page.
        /// </summary>
        /// <param name="dragData">Dragged data</param>
        /// <param name="e">Mouse event arguments</param>
        /// <returns>The IDragDrop component that we should drops data onto</returns>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop result = null;

            // Hit tests in each box's own coordinates: X must lie strictly between 0 and the
            // width, and Y above 0 and at most the height, so a point at (0, 5) misses. The
            // document name box is tested first and wins where the boxes overlap. The attachment
            // box takes only a ContextRuleTemplate whose ResolverClass is InfoPathContext,
            // ignoring case. Anything else, or a point outside both boxes, returns null.
            Point startingReferencePoint = e.GetPosition(txtDocumentName);
            Point startingAttachmentPoint = e.GetPosition(txtAttachment);
            
            if (startingReferencePoint.X > 0 && startingReferencePoint.X < txtDocumentName.ActualWidth
                && startingReferencePoint.Y > 0 && startingReferencePoint.Y <= txtDocumentName.ActualHeight)
            {
                result = txtDocumentName.OnDragOver(dragData, e);
            } else if (startingAttachmentPoint.X > 0 && startingAttachmentPoint.X < txtAttachment.ActualWidth)
            {
                if (startingAttachmentPoint.Y > 0 && startingAttachmentPoint.Y <= txtAttachment.ActualHeight)
                {
                    ContextRuleTemplate template = dragData as ContextRuleTemplate;
                    if (template != null && template.ResolverClass.Equals("InfoPathContext", StringComparison.OrdinalIgnoreCase))
                    {
                        result = txtAttachment.OnDragOver(dragData, e);
                    }
                }
            }
            return result;
        }

        

        /// <summary>
        /// Handles the scenario where a DataFlowVariable is dragged OFF the form
        /// </summary>
        /// <param name="dragdata">Data being dragged</param>
        /// <param name="e">Mouse event arguments</param>
        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        // Drops land on the field OnDragOver handed the drag to, as on the other pages.
        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        #endregion

      

        private void ObjectList_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter advances the wizard; SetWizardContainer must have run first, otherwise
            // _wizardContainer is null.
            if (e.Key == Key.Enter)
            {
                _wizardContainer.InvokeNext();
            }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // The same Enter handling, applied to the whole page.
            if (e.Key == Key.Enter)
            {
                _wizardContainer.InvokeNext();
            }
        }
    }
}
