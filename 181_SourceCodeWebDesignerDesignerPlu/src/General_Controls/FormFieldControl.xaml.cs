/*
 * Shows a form's views, their controls and fields, and the form-level controls as a tree of value
 * boxes, filled from a SOAP forms service, and writes the values entered back out as XML. The
 * constructor reads the SmartObject server setting from the application's input data and builds
 * the SOAP client. PopulateFormDetails stores any saved LoadForm and reference XML, then starts an
 * async request. The completion handler builds the tree, restores saved values into it, and
 * records the group nodes in the shared lists and field. GetResultXml later walks those same
 * lists, so it only yields entries after a response has been handled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Runtime;
using System.ServiceModel;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Service;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using static Sourcecode.WebDesigner.Designer.Page;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers;
using System.Text;
using System.Xml.XPath;
using Sourcecode.WebDesigner.Designer.Loaders;
using Sourcecode.WebDesigner.Designer.DragDrop;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.General_Controls
{
    using General = SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers.General;
    public partial class FormFieldControl : UserControl, IDragDrop, IDisposable
    {
        /// <summary>
        /// Saved LoadForm XML, read by the completion handler through Controls/Control,
        /// Fields/Field and FormControls/Control, the same shape GetResultXml writes; it is changed
        /// in place when a Value holds child elements.
        /// </summary>
        XElement _elLoadForm;
        /// <summary>
        /// Reference XML, holding either Fields/ReferenceField or ExpressionField/Template; it is
        /// used to prefill the value box of each view's Fields group node.
        /// </summary>
        XElement _elReferenceElement;
        /// <summary>
        /// Read once in the constructor and sent with every GetFormDetails request.
        /// </summary>
        string _smoConnection = string.Empty;
        string _webServiceUrl = string.Empty;
        FormsWebServiceSoapClient _soapClient;
        /// <summary>
        /// Kept so the completion handler is subscribed only once; without this check each
        /// PopulateFormDetails call would add another subscription, and one response would build
        /// the tree several times.
        /// </summary>
        EventHandler<GetFormDetailsCompletedEventArgs> _getFormDetailsCompletedEventArgs;
        XDocument _docSitesXML;
        /// <summary>
        /// Set at the end of the completion handler on both the error and success paths;
        /// UserControl_Loaded checks it.
        /// </summary>
        bool _loaded;
        /// <summary>
        /// One entry per view that has a Controls section: the group node, whose children are the
        /// individual control items.
        /// </summary>
        List<DetailTreeViewItemControl> _tvControlsList;
        /// <summary>
        /// One entry per view that has a Fields section; the group node's own value box holds the
        /// reference field and its children are the field items.
        /// </summary>
        List<DetailTreeViewItemControl> _tvFieldsList;
        /// <summary>
        /// The single form-level controls group; it stays null until a response contains a
        /// FormControls element.
        /// </summary>
        DetailTreeViewItemControl _tvFormControls;
        /// <summary>
        /// Dispose only sets this flag, and IsDisposed reports it.
        /// </summary>
        bool _isDisposed;

        #region Public Methods

        public FormFieldControl()
        {
            InitializeComponent();
            lblHeader.Text = global::SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.LoadFormHeader;

            // Expects an InputData/Property element whose Name is SmartObjectServer; if there is
            // none, the chained Element call throws and the control is not constructed.
            var docDefinition = XDocument.Parse(MainApplicationControl.InputData);
            _smoConnection = docDefinition.XPathSelectElement("InputData/Property[Name='SmartObjectServer']").Element("Value").Value;
            EndpointAddress endpoint = new EndpointAddress(MainApplicationControl.RootURL + "EventWeb/FormsWebService.asmx");
            BasicHttpBinding binding = General.GetWebServiceBinding(endpoint.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
            _soapClient = new FormsWebServiceSoapClient(binding, endpoint);
        }

        /// <summary>
        /// Always returns a LoadForm element with Controls, Fields and FormControls children, empty
        /// when nothing was loaded or filled in. Items whose value box is empty are skipped. Each
        /// item's Data was set by the completion handler as "Name|SourceInstanceID|SourceID", so
        /// Data "txtName|inst1|src1" gives Name txtName, SourceInstanceID inst1 and SourceID src1.
        /// </summary>
        public XElement GetResultXml()
        {
            XElement elResult = new XElement("LoadForm");

            XElement elControls = new XElement("Controls");
            XElement elFields = new XElement("Fields");
            XElement elFormControls = new XElement("FormControls");

            elResult.Add(elControls);
            elResult.Add(elFields);
            elResult.Add(elFormControls);

            if (_tvControlsList != null)
            {
                foreach (var treeControl in _tvControlsList)
                {
                    for (int i = 0; i < (treeControl.ItemsStack.Children as UIElementCollection).Count; i++)
                    {
                        DetailTreeViewItemControl tvChild = (treeControl.ItemsStack.Children as UIElementCollection)[i] as DetailTreeViewItemControl;

                        if (!tvChild.txtValue.IsEmpty())
                        {
                            XElement elControl = new XElement("Control");
                            elControl.Add(new XElement("Name", tvChild.Data.ToString().Split('|')[0]));
                            elControl.Add(new XElement("SourceInstanceID", tvChild.Data.ToString().Split('|')[1]));
                            elControl.Add(new XElement("SourceID", tvChild.Data.ToString().Split('|')[2]));
                            elControl.Add(new XElement("Value", tvChild.txtValue.GetXml()));
                            // The grandparent node is the view, whose Data is the view title; the
                            // completion handler matches saved controls against this View value,
                            // ignoring case.
                            elControl.Add(new XElement("View", treeControl.ParentItem.Data));
                            elControls.Add(elControl);
                        }
                    }
                }
            }

            if (_tvFieldsList != null)
            {
                foreach (var fieldGroup in _tvFieldsList)
                {
                    // The Fields group node's own value is written as ReferenceField ahead of that
                    // group's individual fields.
                    if (!fieldGroup.txtValue.IsEmpty())
                    {
                        XElement elReferenceField = new XElement("ReferenceField", fieldGroup.txtValue.GetXml());
                        elFields.Add(elReferenceField);
                    }

                    for (int i = 0; i < (fieldGroup.ItemsStack.Children as UIElementCollection).Count; i++)
                    {
                        DetailTreeViewItemControl tvChild = (fieldGroup.ItemsStack.Children as UIElementCollection)[i] as DetailTreeViewItemControl;

                        if (!tvChild.txtValue.IsEmpty())
                        {
                            XElement elControl = new XElement("Field");
                            elControl.Add(new XElement("Name", tvChild.Data.ToString().Split('|')[0]));
                            elControl.Add(new XElement("SourceInstanceID", tvChild.Data.ToString().Split('|')[1]));
                            elControl.Add(new XElement("SourceID", tvChild.Data.ToString().Split('|')[2]));
                            elControl.Add(new XElement("Value", tvChild.txtValue.GetXml()));
                            // DataSource holds the group node's Data, which is the Fields section
                            // title.
                            elControl.Add(new XElement("DataSource", fieldGroup.Data));
                            elFields.Add(elControl);
                        }
                    }
                }
            }

            if (_tvFormControls != null)
            {
                for (int i = 0; i < (_tvFormControls.ItemsStack.Children as UIElementCollection).Count; i++)
                {
                    DetailTreeViewItemControl tvChild = (_tvFormControls.ItemsStack.Children as UIElementCollection)[i] as DetailTreeViewItemControl;

                    if (!tvChild.txtValue.IsEmpty())
                    {
                        XElement elControl = new XElement("Control");
                        elControl.Add(new XElement("Name", tvChild.Data.ToString().Split('|')[0]));
                        elControl.Add(new XElement("SourceInstanceID", tvChild.Data.ToString().Split('|')[1]));
                        elControl.Add(new XElement("SourceID", tvChild.Data.ToString().Split('|')[2]));
                        elControl.Add(new XElement("Value", tvChild.txtValue.GetXml()));
                        // Here DataSource holds the item's whole pipe-joined Data string, not a
                        // group title.
                        elControl.Add(new XElement("DataSource", tvChild.Data));
                        elFormControls.Add(elControl);
                    }
                }
            }

            return elResult;
        }

        /// <summary>
        /// The two elements are stored before the request because the completion handler reads them
        /// when the response arrives. The loader animation started here is stopped at the end of
        /// that handler.
        /// </summary>
        public void PopulateFormDetails(string FormId, string FormName, XElement loadFormElement, XElement refrenceElement)
        {
            _elLoadForm = loadFormElement;
            _elReferenceElement = refrenceElement;
            Loader.StartAnimation();
            if (_getFormDetailsCompletedEventArgs == null)
            {
                _getFormDetailsCompletedEventArgs = new EventHandler<GetFormDetailsCompletedEventArgs>(populateFormDetails);
                _soapClient.GetFormDetailsCompleted += _getFormDetailsCompletedEventArgs;
            }
            _soapClient.GetFormDetailsAsync(FormId, FormName, _smoConnection);
        }

        private void populateFormDetails(object sender, GetFormDetailsCompletedEventArgs e)
        {
            // The short-circuit keeps e.Result from being read when e.Error is set. A service-side
            // failure is returned as a result string that begins with "<Error>".
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                string errorMessage = string.Empty;

                if (e.Error != null)
                {
                    errorMessage = e.Error.Message;
                }
                else
                {
                    // The message shown is the text content of the returned Error element.
                    errorMessage = XElement.Parse(e.Result).Value;
                }
                MainPage.ShowMessage(errorMessage, false);
            }
            else
            {
                // New lists on each successful response, so GetResultXml reflects only the groups
                // built from the latest response.
                _tvControlsList = new List<DetailTreeViewItemControl>();
                _tvFieldsList = new List<DetailTreeViewItemControl>();
                XElement elDetail = XElement.Parse(e.Result);

                if (treeView != null)
                {
                    treeView.AllowDragDrop = false;
                    DetailTreeViewItemControl tvItem = null;
                    // Each child of Views is one view. tvItem is reassigned on each pass, so after
                    // the loop it refers to the last view only.
                    foreach (XElement element in elDetail.XPathSelectElement("Views").Elements())
                    {
                        // The view node's Data is its title, which becomes the View value in
                        // GetResultXml.
                        tvItem = treeView.AddItem(element.Element("Title").Value, element.Element("Title").Value, "", element.Element("Image").Value);
                        tvItem.txtValue.HideBorder();
                        tvItem.IsDraggable = false;

                        XElement elControls = element.XPathSelectElement("Controls");
                        if (elControls != null)
                        {
                            DetailTreeViewItemControl tvControls = tvItem.AddItem(elControls.Element("Title").Value, elControls.Element("Title").Value, "", elControls.Element("Image").Value);
                            tvControls.IsDraggable = false;

                            foreach (XElement element2 in elControls.Elements("Control"))
                            {
                                // Data joins Name, SourceInstanceID and SourceID with '|', the
                                // format GetResultXml splits.
                                DetailTreeViewItemControl tvControl = tvControls.AddItem(element2.Element("Title").Value, element2.Element("Name").Value + "|" + element2.Element("SourceInstanceID").Value + "|" + element2.Element("SourceID").Value, "", element2.Element("Image").Value);

                                if (_elLoadForm != null)
                                {
                                    // A saved control must match both by Name and by View,
                                    // compared case-insensitively with the view title;
                                    // SingleOrDefault throws if more than one saved control has
                                    // the same name and view.
                                    XElement elControlValue = _elLoadForm.XPathSelectElements("Controls/Control[Name='" + element2.Element("Name").Value + "']").SingleOrDefault(x => x.Element("View").Value.ToLower() == tvControls.ParentItem.Data.ToString().ToLower());
                                    if (elControlValue != null)
                                    {
                                        XElement elValue = null;
                                        XElement elValueFromResult = elControlValue.Element("Value");

                                        // A Value holding child elements is turned back into text:
                                        // each child is serialized and the strings are joined, so
                                        // <Value><a/></Value> becomes a Value whose text is "<a/>"
                                        // and can be parsed below. This rewrites the saved element
                                        // itself.
                                        if (elValueFromResult.HasElements)
                                        {
                                            StringBuilder sb = new StringBuilder();
                                            foreach (XElement item in elValueFromResult.Elements())
                                            {
                                                sb.Append(item.ToString(SaveOptions.OmitDuplicateNamespaces));
                                            }

                                            elValueFromResult.RemoveNodes();
                                            elValueFromResult.Add(sb.ToString());
                                        }

                                        string strValue = elValueFromResult.Value;
                                        // An empty saved value clears the box instead of being
                                        // parsed.
                                        if (!string.IsNullOrEmpty(strValue))
                                        {
                                            elValue = XElement.Parse(strValue);
                                            tvControl.txtValue.SetValue(elValue);
                                        }
                                        else
                                        {
                                            tvControl.txtValue.Clear();
                                        }
                                    }
                                }

                                tvControl.Tooltip = element2.Element("Tooltip").Value;
                                tvControl.txtValue.HideBorder();
                                tvControl.ExpandAllParentItems();
                                tvControl.txtValue.DisableMultipleDrop();
                            }
                            _tvControlsList.Add(tvControls);
                        }

                        XElement elFields = element.XPathSelectElement("Fields");
                        if (elFields != null)
                        {
                            // The group node gets its own value box, which GetResultXml reads back
                            // as ReferenceField.
                            DetailTreeViewItemControl tvFields = tvItem.AddItem(elFields.Element("Title").Value, elFields.Element("Title").Value, "", elFields.Element("Image").Value);
                            tvFields.IsDraggable = false;
                            tvFields.SetDropFieldVisible();
                            if (_elReferenceElement != null)
                            {
                                // XPathSelectElement returns the first match, so only the first
                                // ReferenceField is considered. Its child elements are flattened
                                // to text the same way as saved control values.
                                if (_elReferenceElement.XPathSelectElement("Fields/ReferenceField") != null)
                                {
                                    XElement elRef = _elReferenceElement.XPathSelectElement("Fields/ReferenceField");
                                    if (elRef.HasElements)
                                    {
                                        StringBuilder sb = new StringBuilder();
                                        foreach (XElement item in elRef.Elements())
                                        {
                                            sb.Append(item.ToString(SaveOptions.OmitDuplicateNamespaces));
                                        }

                                        elRef.RemoveNodes();
                                        elRef.Add(sb.ToString());
                                    }

                                    // The reference is applied only when its SmartObject ID equals
                                    // the first field's SmartObjectSourceID and its view instance
                                    // equals the first field's SourceInstanceID.
                                    if (String.Compare(elFields.XPathSelectElement("Field/SmartObjectSourceID").Value, General.GetSMOID(XElement.Parse(elRef.Value))) == 0
                                        && String.Compare(element.XPathSelectElement("Fields/Field/SourceInstanceID").Value, General.GetViewInstance(XElement.Parse(elRef.Value))) == 0)
                                    {
                                        tvFields.txtValue.SetValue(XElement.Parse(elRef.Value));
                                    }
                                }
                                else if (_elReferenceElement.XPathSelectElement("ExpressionField/Template") != null 
                                    && String.Compare(elFields.XPathSelectElement("Field/SmartObjectSourceID").Value, General.GetSMOID(_elReferenceElement)) == 0
                                    && String.Compare(element.XPathSelectElement("Fields/Field/SourceInstanceID").Value, General.GetViewInstance(_elReferenceElement)) == 0) 
                                {
                                    // In the ExpressionField/Template form the whole reference
                                    // element is the value, under the same two ID checks.
                                    tvFields.txtValue.SetValue(_elReferenceElement);
                                }
                            }
                            tvFields.txtValue.HideBorder();
                            tvFields.ExpandAllParentItems();

                            foreach (XElement element2 in elFields.Elements("Field"))
                            {
                                DetailTreeViewItemControl tvField = tvFields.AddItem(element2.Element("Title").Value, element2.Element("Name").Value + "|" + element2.Element("SourceInstanceID").Value + "|" + element2.Element("SourceID").Value, "", element2.Element("Image").Value);

                                if (_elLoadForm != null)
                                {
                                    // Saved fields are matched by Name and by the SourceInstanceID
                                    // of the group's first child item. On the first pass that item
                                    // is the field just added, so a first field with Data
                                    // "f1|inst1|src1" makes "inst1" the instance every field in
                                    // the group is compared with.
                                    XElement elFieldValue = _elLoadForm.XPathSelectElements("Fields/Field[Name='" + element2.Element("Name").Value + "']").SingleOrDefault(x => x.Element("SourceInstanceID").Value.ToLower() == tvFields.Items[0].Data.ToString().Split('|')[1].ToLower());
                                    if (elFieldValue != null)
                                    {
                                        XElement elValue = null;
                                        XElement elValueFromResult = elFieldValue.Element("Value");

                                        if (elValueFromResult.HasElements)
                                        {
                                            StringBuilder sb = new StringBuilder();
                                            foreach (XElement item in elValueFromResult.Elements())
                                            {
                                                sb.Append(item.ToString(SaveOptions.OmitDuplicateNamespaces));
                                            }

                                            elValueFromResult.RemoveNodes();
                                            elValueFromResult.Add(sb.ToString());
                                        }

                                        // Unlike the control branch, the saved value is parsed
                                        // directly, with no check for empty text.
                                        elValue = XElement.Parse(elValueFromResult.Value);
                                        tvField.txtValue.SetValue(elValue);
                                    }
                                }

                                tvField.Tooltip = element2.Element("Tooltip").Value;
                                tvField.txtValue.HideBorder();
                                tvField.ExpandAllParentItems();
                                tvField.txtValue.DisableMultipleDrop();
                            }
                            _tvFieldsList.Add(tvFields);
                        }
                    }
                    // Only the last view added is expanded.
                    if (tvItem != null)
                    {
                        tvItem.ExpandItem();
                    }

                    // Form-level controls sit directly under the detail root, not under any view.
                    XElement elFormControls = elDetail.XPathSelectElement("FormControls");
                    if (elFormControls != null)
                    {
                        _tvFormControls = treeView.AddItem(elFormControls.Element("Title").Value, elFormControls.Element("Title").Value, "", elFormControls.Element("Image").Value);
                        _tvFormControls.txtValue.HideBorder();
                        _tvFormControls.IsDraggable = false;
                        _tvFormControls.ExpandAllParentItems();

                        foreach (XElement element2 in elFormControls.Elements("Control"))
                        {
                            DetailTreeViewItemControl _tvControl = _tvFormControls.AddItem(element2.Element("Title").Value, element2.Element("Name").Value + "|" + element2.Element("SourceInstanceID").Value + "|" + element2.Element("SourceID").Value, "", element2.Element("Image").Value);

                            if (_elLoadForm != null)
                            {
                                // Matched by Name alone; XPathSelectElement takes the first saved
                                // control with that name.
                                XElement elControlValue = _elLoadForm.XPathSelectElement("FormControls/Control[Name='" + element2.Element("Name").Value + "']");
                                if (elControlValue != null)
                                {
                                    // The saved text is parsed as is, without the child-element
                                    // flattening used for view controls and fields.
                                    _tvControl.txtValue.SetValue(XElement.Parse(elControlValue.Element("Value").Value));
                                }
                            }

                            _tvControl.Tooltip = element2.Element("Tooltip").Value;
                            _tvControl.txtValue.HideBorder();
                            _tvControl.ExpandAllParentItems();
                            _tvControl.txtValue.DisableMultipleDrop();
                        }
                    }
                }
            }

            _loaded = true;
            // Reached after either branch, so the loader stops whether the request failed or
            // succeeded.
            Loader.StopAnimation();
        }

        #endregion




        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        public void Dispose()
        {
            _isDisposed = true;
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Drag-over hit testing is handed to the tree, and the tree's result is returned as the
        /// drop target.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            return treeView.OnDragOver(dragData, e);
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Covers a response that arrives before the control fires Loaded. When the response
        /// arrives later, the completion handler stops the animation itself.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
          if (_loaded)
          {
            // if the define was finished and loaded
            Loader.StopAnimation();
          }
        }
    }
}
