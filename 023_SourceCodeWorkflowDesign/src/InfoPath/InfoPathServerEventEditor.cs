/*
 * Rewrites the XSL of a form view so that a data field is shown as a drop-down list filled from a
 * named data connection, and stores the settings that drive that rewrite. TaskActionControlEditor
 * must be used in order: the constructor stores the connection details, Initialize validates the
 * control object, finds the element bound to the field and records how it is bound, and UpdateXsl
 * then inserts a new select control, replaces the bound control, or replaces the entries of an
 * existing drop-down. TaskActionControl is a persistable record of the view name, data source path
 * and update flag, and the remaining classes are wizard definitions with little or no behaviour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Design.InfoPath.FormTemplate;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Views;
using K2Field=SourceCode.Workflow.Authoring.K2Field;

namespace SourceCode.Workflow.Design.InfoPath
{
    /// <summary>
    /// Handles all updating of related InfoPath XSL for task action controls.
    /// </summary>
    public class TaskActionControlEditor : IDisposable
    {
        #region Instance Variables

        /// <summary>
        /// Set only by Initialize; its View picks the view to edit and its DataSourcePath supplies
        /// the namespace prefixes that AddNamespaces declares.
        /// </summary>
        private TaskActionControlObject _ctrlObj;
        /// <summary>
        /// View whose XSL document every query and edit in this class works on, looked up by name
        /// in Initialize.
        /// </summary>
        private FormTemplate.Views.View _view;
        /// <summary>
        /// XPath of the bound field. It stays empty until Initialize, which keeps
        /// HasValidControlObject false, and GetBindingElement may replace it with only its last
        /// step.
        /// </summary>
        private string _bindingPath = string.Empty;
        /// <summary>
        /// These three values are written verbatim into the generated XSL: the connection name
        /// inside GetDOM("..."), the repeating path after that call, and the field name as each
        /// option's value and text.
        /// </summary>
        private string _dataConnectionName = string.Empty;
        private string _repeatingPath = string.Empty;
        private string _fieldName = string.Empty;

        /// <summary>
        /// Set together by Initialize to describe how the field is bound in the view; UpdateXsl
        /// chooses its branch from them.
        /// </summary>
        private bool _fieldBoundToControl;
        private bool _fieldBoundToDropDown;
        private bool _otherExternalDataSource;
        private DropDownEntries _downdownEntries = DropDownEntries.Unknown;

        /// <summary>
        /// _nss holds the namespaces declared on the view XSL root and serves every XPath query
        /// against the view, while _xsnNamespaces maps the prefixes found in data paths to URIs.
        /// </summary>
        private XmlNamespaceManager _nss;
        private XmlNamespaceManager _xsnNamespaces;

        /// <summary>
        /// Prefix and URI pairs; Name is used as the prefix inside XPath strings and when creating
        /// elements, and Namespace as the URI.
        /// </summary>
        private XmlQualifiedName _xslNs = new XmlQualifiedName("xsl", "http://www.w3.org/1999/XSL/Transform");
        private XmlQualifiedName _xdNs = new XmlQualifiedName("xd", "http://schemas.microsoft.com/office/infopath/2003");
        private XmlQualifiedName _xdXDocument = new XmlQualifiedName("xdXDocument", "http://schemas.microsoft.com/office/infopath/2003/xslt/xDocument");

        private bool _isDisposed;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the TaskActionControlEditor class.
        /// </summary>
        internal TaskActionControlEditor(string dataConnectionName, string repeatingPath, string fieldName, XmlNamespaceManager xsnNamespaces)
        {
            // Only stores the arguments; no XSL is read until Initialize runs.
            _dataConnectionName = dataConnectionName;
            _repeatingPath = repeatingPath;
            _fieldName = fieldName;
            _xsnNamespaces = xsnNamespaces;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// True only after Initialize found the view and produced a non-empty binding path;
        /// UpdateXsl does nothing while this is false.
        /// </summary>
        public bool HasValidControlObject
        {
            get { return _view != null && !string.IsNullOrEmpty(_bindingPath); }
        }

        public bool FieldBoundToControl
        {
            get { return _fieldBoundToControl; }
        }

        public bool FieldBoundToDropDown
        {
            get { return _fieldBoundToDropDown; }
        }

        public bool OtherExternalDataSource
        {
            get { return _otherExternalDataSource; }
        }

        /// <summary>
        /// Stays Unknown unless Initialize found the field bound to a select element.
        /// </summary>
        public DropDownEntries DropDownEntries
        {
            get { return _downdownEntries; }
        }

        #endregion

        #region Internal Properties

        /// <summary>
        /// Read by AddNamespaces and by the XSL generation, so a new value must be set before
        /// UpdateXsl to take effect.
        /// </summary>
        internal string RepeatingPath
        {
            get { return _repeatingPath; }
            set { _repeatingPath = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Records how the field is bound so UpdateXsl can pick its edit. The outcomes form a
        /// cascade: no bound element clears every flag, a bound element that is not a select sets
        /// only FieldBoundToControl, and a select also records its entry kind and, for an external
        /// lookup, whether it reads from a different connection than the one this editor was built
        /// with.
        /// </summary>
        public void Initialize(TaskActionControlObject ctrlObj, ViewCollection views, string templateXml)
        {
            // Runs before any field is assigned, so a thrown exception leaves the previous state
            // of the editor unchanged.
            ValidateControlObject(ctrlObj, views, templateXml);

            _ctrlObj = ctrlObj;
            // The view is looked up by the name held on the control object; ValidateControlObject
            // has already checked that it exists.
            _view = views[_ctrlObj.View];
            _bindingPath = ReworkXPath(templateXml, _ctrlObj.DataSourcePath);

            // Built before GetBindingElement because its XPath queries need the prefixes declared
            // on the view root.
            _nss = Utilities.GetElementNamespaces(_view.XSL.DocumentElement);
            XmlElement bindingParent = GetBindingElement(_bindingPath);

            if (!IsFieldBoundToControl(bindingParent))
            {
                _fieldBoundToControl = false;
                _fieldBoundToDropDown = false;
                _downdownEntries = DropDownEntries.Unknown;
                _otherExternalDataSource = false;
                return;
            }

            if (!IsFieldBoundToDropDown(bindingParent))
            {
                _fieldBoundToControl = true;
                _fieldBoundToDropDown = false;
                _downdownEntries = DropDownEntries.Unknown;
                _otherExternalDataSource = false;
                return;
            }

            _fieldBoundToControl = true;
            _fieldBoundToDropDown = true;
            _downdownEntries = GetDropDownEntries(bindingParent);

            // For example, a for-each select of xdXDocument:GetDOM("Orders")/... yields the name
            // Orders; if this editor was built for another connection, OtherExternalDataSource
            // becomes true.
            if (_downdownEntries == DropDownEntries.ExternalDataSourceLookUp)
            {
                if (GetExternalDataSourceName(bindingParent).CompareTo(_dataConnectionName) != 0)
                {
                    _otherExternalDataSource = true;
                    return;
                }
                _otherExternalDataSource = false;
                return;
            }

            _otherExternalDataSource = false;
        }

        /// <summary>
        /// Selects the element addressed by the given <paramref name="extendedPath"/> in the form template and builds its XPath.
        /// </summary>
        /// <param name="templateXml">Form template XML as a string.</param>
        /// <param name="extendedPath">Path of the element within the form template.</param>
        /// <returns>Valid XPath, may be an empty string.</returns>
        public static string ReworkXPath(string templateXml, string extendedPath)
        {
            // An empty string is rejected with the same exception as null, while an empty path is
            // not an error and simply yields no XPath.
            if (string.IsNullOrEmpty(templateXml)) throw new ArgumentNullException("templateXml");
            if (string.IsNullOrEmpty(extendedPath)) return string.Empty;

            XmlDocument doc = new XmlDocument();
            // Clearing the resolver keeps LoadXml from fetching any external DTDs or entities
            // while the template is parsed.
            doc.XmlResolver = null;
            doc.LoadXml(templateXml);
            XmlNamespaceManager ns = Utilities.GetElementNamespaces(doc.DocumentElement);

            // The path is evaluated with the namespaces declared on the template root; a missing
            // node, or a node that is not an element such as an attribute, gives an empty result.
            XmlElement elem = doc.SelectSingleNode(extendedPath, ns) as XmlElement;
            if (elem == null) return string.Empty;

            // The found element is turned back into an XPath by Utilities.BuildXPath, and that
            // path is the one matched against the binding attributes in the view.
            return Utilities.BuildXPath(elem);
        }

        #endregion

        #region Private Members (General)

        /// <summary>
        /// Returns the first element in the view XSL whose xd:binding attribute equals the path, or
        /// null when none matches even after the fallback below.
        /// </summary>
        private XmlElement GetBindingElement(string bindingPath)
        {
            // The xd prefix has to be declared and known to _nss before the query, or the
            // @xd:binding step cannot be resolved.
            Utilities.AddNamespaceToElement(_view.XSL.DocumentElement, _nss, _xdNs);
            string xpath = string.Format(CultureInfo.InvariantCulture, @"//*[@{0}:binding='{1}']", _xdNs.Name, bindingPath);

            XmlElement bindingParent = _view.XSL.SelectSingleNode(xpath, _nss) as XmlElement;

            // Fallback for views that bind by a relative name: for "my:fields/my:Decision" the
            // last step "my:Decision" is tried. The field _bindingPath is overwritten with it, so
            // UpdateXsl later searches and writes that short path.
            if (bindingParent == null && (bindingPath.Contains(@"/")))
            {
                _bindingPath = bindingPath.Split('/')[bindingPath.Split('/').GetUpperBound(0)];
                xpath = string.Format(CultureInfo.InvariantCulture, @"//*[@{0}:binding='{1}']", _xdNs.Name, _bindingPath);

                bindingParent = _view.XSL.SelectSingleNode(xpath, _nss) as XmlElement;
            }
            return bindingParent;
        }

        private bool IsFieldBoundToControl(XmlElement bindingParent)
        {
            if (bindingParent != null) return true;

            return false;
        }

        /// <summary>
        /// Called only with a non-null element, because Initialize tests IsFieldBoundToControl
        /// first.
        /// </summary>
        private bool IsFieldBoundToDropDown(XmlElement bindingParent)
        {
            if (bindingParent.LocalName.CompareTo("select") == 0) return true;

            return false;
        }

        /// <summary>
        /// The checks run in order: any unprefixed option child means manual entries, then a
        /// choose/when/for-each whose select calls GetDOM means an external lookup, and anything
        /// else counts as a main data source lookup.
        /// </summary>
        private DropDownEntries GetDropDownEntries(XmlElement bindingParent)
        {
            string xpath = "option";
            if (bindingParent.SelectNodes(xpath).Count > 0) return DropDownEntries.ManualOptions;

            // For the default prefixes this produces
            // xsl:choose/xsl:when/xsl:for-each[contains(@select, 'xdXDocument:GetDOM')].
            xpath = string.Format(CultureInfo.InvariantCulture, @"{0}:choose/{0}:when/{0}:for-each[contains(@select, '{1}:GetDOM')]", _xslNs.Name, _xdXDocument.Name);
            if (bindingParent.SelectNodes(xpath, _nss).Count > 0) return DropDownEntries.ExternalDataSourceLookUp;

            return DropDownEntries.MainDataSourceLookUp;
        }

        /// <summary>
        /// Splits the for-each select on the two-character delimiters:
        /// xdXDocument:GetDOM("Orders")/ns:Row gives xdXDocument:GetDOM, Orders and /ns:Row, and
        /// the second piece, the connection name, is returned. With no select attribute the result
        /// is empty.
        /// </summary>
        private string GetExternalDataSourceName(XmlElement bindingParent)
        {
            string xpath = string.Format(CultureInfo.InvariantCulture, @"{0}:choose/{0}:when/{0}:for-each/@select", _xslNs.Name);
            XmlAttribute attribute = bindingParent.SelectSingleNode(xpath, _nss) as XmlAttribute;
            if (attribute == null) return string.Empty;

            string[] split = (new[] { "(\"", "\")" });
            return (string)attribute.Value.Split(split, StringSplitOptions.RemoveEmptyEntries).GetValue(1);
        }

        /// <summary>
        /// Throws on null arguments, on a view name absent from the collection, on an empty data
        /// source path, and on a path that ReworkXPath cannot resolve to an element in the
        /// template.
        /// </summary>
        internal void ValidateControlObject(TaskActionControlObject ctrlObj, ViewCollection views, string templateXml)
        {
            if (ctrlObj == null) throw new ArgumentNullException("ctrlObj");
            if (views == null) throw new ArgumentNullException("view");
            if (string.IsNullOrEmpty(templateXml)) throw new ArgumentNullException("templateXml");

            if (views[ctrlObj.View] == null)
                throw new Exception(string.Format(CultureInfo.CurrentCulture, "{0} has not been initialized because the view does not exist.", GetType().Name));

            if (string.IsNullOrEmpty(ctrlObj.DataSourcePath))
                throw new Exception(string.Format(CultureInfo.CurrentCulture, "{0} has not been initialized because the data source path is empty.", GetType().Name));

            // The template is parsed here and once more in Initialize, since ReworkXPath keeps no
            // document between calls.
            if (string.IsNullOrEmpty(ReworkXPath(templateXml, ctrlObj.DataSourcePath)))
                throw new Exception(string.Format(CultureInfo.CurrentCulture, "{0} has not been initialized because the data source path is invalid.", GetType().Name));
        }

        #endregion

        #region Private Members (Xml Generation)

        /// <summary>
        /// Applies the edit that matches the flags recorded by Initialize and returns without
        /// change when Initialize has not succeeded.
        /// </summary>
        internal void UpdateXsl()
        {
            if (!HasValidControlObject) return;

            // The bound element is looked up again with the stored path, which may already be the
            // shortened form chosen during Initialize; it is null when the field is unbound.
            XmlElement control = GetBindingElement(_bindingPath);

            // Declared before any element is generated so that the prefixes used in the generated
            // select expressions resolve in the XSL.
            AddNamespaces();

            if (!_fieldBoundToControl)
            {
                // An unbound field gets a fresh id that does not clash with any xd:CtrlId already
                // in the view.
                string ctrlId = GetNewControlId();

                // The body is selected without a namespace prefix, so only an unprefixed body
                // element matches; the new div is appended at its end.
                XmlElement div = ((_view.XSL.SelectSingleNode("//body") as XmlElement).AppendChild(_view.XSL.CreateElement("div"))) as XmlElement;
                // Setting InnerText replaces any children, so the label is written before the
                // select is appended after it.
                div.InnerText = Resources.Resource.labelTaskActionControlLabel;
                div.AppendChild(CreateNewDropDownControl(ctrlId, _bindingPath, _dataConnectionName, _repeatingPath, _fieldName));
            }
            else if (!_fieldBoundToDropDown)
            {
                // The existing control keeps its id, and its replacement is appended at the end of
                // the old control's parent instead of in its old position.
                string ctrlId = GetControlId(control);
                XmlElement parentElem = control.ParentNode as XmlElement;
                control.CreateNavigator().DeleteSelf();
                parentElem.AppendChild(CreateNewDropDownControl(ctrlId, _bindingPath, _dataConnectionName, _repeatingPath, _fieldName));
            }
            else
            {
                // An existing drop-down is kept, and only its entries are replaced.
                ChangeDropDownControls(control);
            }

            // Called only after all DOM edits to the XSL are done.
            _view.UpdateXsl();
        }

        /// <summary>
        /// Declares on the XSL root the xdXDocument prefix used by GetDOM and every prefix found in
        /// the repeating path and in the data source path, using Utilities.AddNamespaceToElement
        /// together with _nss.
        /// </summary>
        private void AddNamespaces()
        {
            Utilities.AddNamespaceToElement(_view.XSL.DocumentElement, _nss, _xdXDocument);

            List<XmlQualifiedName> namespaceList = GetNamespaces(_repeatingPath);
            foreach (XmlQualifiedName item in namespaceList)
            {
                Utilities.AddNamespaceToElement(_view.XSL.DocumentElement, _nss, item);
            }

            namespaceList = GetNamespaces(_ctrlObj.DataSourcePath);
            foreach (XmlQualifiedName item in namespaceList)
            {
                Utilities.AddNamespaceToElement(_view.XSL.DocumentElement, _nss, item);
            }
        }

        /// <summary>
        /// Collects distinct prefix and URI pairs from a path; an empty path gives an empty list.
        /// XmlQualifiedName equality compares both parts, so a prefix seen twice is added once.
        /// </summary>
        private List<XmlQualifiedName> GetNamespaces(string xpath)
        {
            List<XmlQualifiedName> list = new List<XmlQualifiedName>();

            if (string.IsNullOrEmpty(xpath)) return list;

            if (xpath.Contains(@"/*["))
            {
                string[] fslitter = new string[] {"namespace-uri()='", "'"};

                foreach (string frag in xpath.Split(fslitter, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (frag.Contains("http://"))
                    {
                        // LookupPrefix returns null when the URI is not mapped in _xsnNamespaces.
                        XmlQualifiedName ns = new XmlQualifiedName(_xsnNamespaces.LookupPrefix(frag), frag);

                        if (!list.Contains(ns)) list.Add(ns);
                    }
                }
            }
            else
            {
                // Prefixed paths are split into steps: /my:myFields/my:Tasks gives my:myFields and
                // my:Tasks, and the prefix my is looked up once to get its URI.
                foreach (string frag in xpath.Split('/'))
                {
                    if (frag.Contains(@":"))
                    {
                        string prefix = frag.Split(':')[0];
                        XmlQualifiedName ns = new XmlQualifiedName(prefix, _xsnNamespaces.LookupNamespace(prefix));

                        if (!list.Contains(ns)) list.Add(ns);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// The entry kind is read again from the current XSL rather than taken from the stored
        /// flag, then the old entries are removed before the new choose block is appended.
        /// </summary>
        private void ChangeDropDownControls(XmlElement bindingParent)
        {
            switch (GetDropDownEntries(bindingParent))
            {
                case DropDownEntries.ManualOptions:
                    RemoveOptionElements(bindingParent);
                    break;
                case DropDownEntries.MainDataSourceLookUp:
                    RemoveChooseElement(bindingParent);
                    break;
                case DropDownEntries.ExternalDataSourceLookUp:
                    RemoveChooseElement(bindingParent);
                    break;
            }

            // The new entries always use this editor's connection, repeating path and field name,
            // whichever source the drop-down used before.
            bindingParent.AppendChild(CreateChooseElement(_bindingPath, _dataConnectionName, _repeatingPath, _fieldName));
        }

        /// <summary>
        /// Removes only the first xsl:choose child; nothing happens when there is none.
        /// </summary>
        private void RemoveChooseElement(XmlElement bindingElement)
        {
            string xpath = string.Format(CultureInfo.InvariantCulture, @"{0}:choose", _xslNs.Name);
            XmlElement chooseElement = bindingElement.SelectSingleNode(xpath, _nss) as XmlElement;
            if (chooseElement != null)
            {
                chooseElement.CreateNavigator().DeleteSelf();
            }
        }

        private void RemoveOptionElements(XmlElement bindingElement)
        {
            // The matches are copied into a list first so that deleting nodes does not disturb the
            // enumeration of the selected nodes.
            foreach (XmlNode node in bindingElement.SelectNodes("option").Cast<XmlNode>().ToList())
            {
                node.CreateNavigator().DeleteSelf();
            }
        }

        /// <summary>
        /// Builds a select bound to the field through the xd binding, xctname, CtrlId and boundProp
        /// attributes, sets its value with an xsl:attribute, and then appends the lookup entries
        /// from CreateChooseElement.
        /// </summary>
        private XmlElement CreateNewDropDownControl(string controlId, string bindingPath, string dcName, string repeatingPath, string fieldName)
        {
            XmlElement select = _view.XSL.CreateElement("select");
            select.Attributes.Append(_view.XSL.CreateAttribute("class"));
            select.Attributes["class"].Value = "xdComboBox xdBehavior_Select";
            select.Attributes.Append(_view.XSL.CreateAttribute("title"));
            select.Attributes["title"].Value = string.Empty;
            select.Attributes.Append(_view.XSL.CreateAttribute("style"));
            select.Attributes["style"].Value = "WIDTH: 130px";
            select.Attributes.Append(_view.XSL.CreateAttribute("size"));
            select.Attributes["size"].Value = "1";

            // Attributes are created with the xd URI so they serialize with that prefix, and are
            // then found again by their qualified name, such as xd:binding.
            select.Attributes.Append(_view.XSL.CreateAttribute(_xdNs.Name, "binding", _xdNs.Namespace));
            select.Attributes[string.Format(CultureInfo.CurrentCulture, "{0}:binding", _xdNs.Name)].Value = bindingPath;
            select.Attributes.Append(_view.XSL.CreateAttribute(_xdNs.Name, "xctname", _xdNs.Namespace));
            select.Attributes[string.Format(CultureInfo.CurrentCulture, "{0}:xctname", _xdNs.Name)].Value = "dropdown";
            select.Attributes.Append(_view.XSL.CreateAttribute(_xdNs.Name, "CtrlId", _xdNs.Namespace));
            select.Attributes[string.Format(CultureInfo.CurrentCulture, "{0}:CtrlId", _xdNs.Name)].Value = controlId;

            select.Attributes.Append(_view.XSL.CreateAttribute("value"));
            select.Attributes["value"].Value = string.Empty;
            select.Attributes.Append(_view.XSL.CreateAttribute(_xdNs.Name, "boundProp", _xdNs.Namespace));
            select.Attributes[string.Format(CultureInfo.CurrentCulture, "{0}:boundProp", _xdNs.Name)].Value = "value";
            select.Attributes.Append(_view.XSL.CreateAttribute("tabIndex"));
            select.Attributes["tabIndex"].Value = @"0";

            // The generated xsl:attribute sets the value of the select at transform time to the
            // current value of the bound field.
            XmlElement attribute = (select.AppendChild(_view.XSL.CreateElement(_xslNs.Name, "attribute", _xslNs.Namespace)) as XmlElement);
            attribute.Attributes.Append(_view.XSL.CreateAttribute("name"));
            attribute.Attributes["name"].Value = "value";
            XmlElement xslValueOf = (attribute.AppendChild(_view.XSL.CreateElement(_xslNs.Name, "value-of", _xslNs.Namespace)) as XmlElement);
            xslValueOf.Attributes.Append(_view.XSL.CreateAttribute("select"));
            xslValueOf.Attributes["select"].Value = bindingPath;

            select.AppendChild(CreateChooseElement(bindingPath, dcName, repeatingPath, fieldName));

            return select;
        }

        /// <summary>
        /// Builds an xsl:choose. When GetDOM is available it emits an empty option, keeps the
        /// current value as $val, adds a selected option for a value that is missing from the
        /// lookup rows, then one option per row, marked selected when it equals $val. Otherwise a
        /// single option shows the bound value.
        /// </summary>
        private XmlElement CreateChooseElement(string bindingPath, string dcName, string repeatingPath, string fieldName)
        {
            XmlElement choose = _view.XSL.CreateElement(_xslNs.Name, "choose", _xslNs.Namespace);

            XmlElement when = (choose.AppendChild(_view.XSL.CreateElement(_xslNs.Name, "when", _xslNs.Namespace)) as XmlElement);
            when.Attributes.Append(_view.XSL.CreateAttribute("test"));
            when.Attributes["test"].Value = "function-available('xdXDocument:GetDOM')";

            // Leading empty option, so the list can show no selection.
            when.AppendChild(_view.XSL.CreateElement("option"));

            XmlElement xslVariable = (when.AppendChild(_view.XSL.CreateElement(_xslNs.Name, "variable", _xslNs.Namespace)) as XmlElement);
            xslVariable.Attributes.Append(_view.XSL.CreateAttribute("name"));
            xslVariable.Attributes["name"].Value = "val";
            xslVariable.Attributes.Append(_view.XSL.CreateAttribute("select"));
            xslVariable.Attributes["select"].Value = bindingPath;

            XmlElement xslIf = (when.AppendChild(_view.XSL.CreateElement(_xslNs.Name, "if", _xslNs.Namespace)) as XmlElement);
            xslIf.Attributes.Append(_view.XSL.CreateAttribute("test"));
            // With connection Orders, repeating path ns:Row and field @id this reads
            // not(xdXDocument:GetDOM("Orders")/ns:Row[@id=$val] or $val=''), so the extra option
            // appears only for a non-empty value absent from the rows.
            xslIf.Attributes["test"].Value = string.Format(CultureInfo.InvariantCulture, "not(xdXDocument:GetDOM(\"{0}\")/{1}[{2}=$val] or $val='')", dcName, repeatingPath, fieldName);

            XmlElement op = (xslIf.AppendChild(_view.XSL.CreateElement("option")) as XmlElement);
            op.Attributes.Append(_view.XSL.CreateAttribute("selected"));
            op.Attributes["selected"].Value = "selected";
            XmlElement xslAttribute = (op.AppendChild(_view.XSL.CreateElement(_xslNs.Name, "attribute", _xslNs.Namespace)) as XmlElement);
            xslAttribute.Attributes.Append(_view.XSL.CreateAttribute("name"));
            xslAttribute.Attributes["name"].Value = "value";
            XmlElement xslValueOf = (xslAttribute.AppendChild(_view.XSL.CreateElement(_xslNs.Name, "value-of", _xslNs.Namespace)) as XmlElement);
            xslValueOf.Attributes.Append(_view.XSL.CreateAttribute("select"));
            xslValueOf.Attributes["select"].Value = @"$val";
            // The clone puts a second value-of after the xsl:attribute, so the option shows $val
            // as text as well as holding it as its value.
            op.AppendChild(xslValueOf.Clone());

            // Iterates the repeating rows of the connection; inside the loop fieldName is
            // evaluated relative to each row.
            XmlElement xslForEach = (when.AppendChild(_view.XSL.CreateElement(_xslNs.Name, "for-each", _xslNs.Namespace)) as XmlElement);
            xslForEach.Attributes.Append(_view.XSL.CreateAttribute("select"));
            xslForEach.Attributes["select"].Value = string.Format(CultureInfo.InvariantCulture, "xdXDocument:GetDOM(\"{0}\")/{1}", dcName, repeatingPath);

            XmlElement option = (xslForEach.AppendChild(_view.XSL.CreateElement("option")) as XmlElement);
            XmlElement attr = (option.AppendChild(_view.XSL.CreateElement(_xslNs.Name, "attribute", _xslNs.Namespace)) as XmlElement);
            attr.Attributes.Append(_view.XSL.CreateAttribute("name"));
            attr.Attributes["name"].Value = "value";
            xslValueOf = (attr.AppendChild(_view.XSL.CreateElement(_xslNs.Name, "value-of", _xslNs.Namespace)) as XmlElement);
            xslValueOf.Attributes.Append(_view.XSL.CreateAttribute("select"));
            xslValueOf.Attributes["select"].Value = fieldName;

            // Adds the selected attribute only to the row whose field equals the current value.
            xslIf = (option.AppendChild(_view.XSL.CreateElement(_xslNs.Name, "if", _xslNs.Namespace)) as XmlElement);
            xslIf.Attributes.Append(_view.XSL.CreateAttribute("test"));
            xslIf.Attributes["test"].Value = string.Format(CultureInfo.InvariantCulture, "$val={0}", fieldName);
            XmlElement xslAttr = (xslIf.AppendChild(_view.XSL.CreateElement(_xslNs.Name, "attribute", _xslNs.Namespace)) as XmlElement);
            xslAttr.Attributes.Append(_view.XSL.CreateAttribute("name"));
            xslAttr.Attributes["name"].Value = "selected";
            xslAttr.InnerText = "selected";
            xslValueOf = (option.AppendChild(_view.XSL.CreateElement(_xslNs.Name, "value-of", _xslNs.Namespace)) as XmlElement);
            xslValueOf.Attributes.Append(_view.XSL.CreateAttribute("select"));
            xslValueOf.Attributes["select"].Value = fieldName;

            // Chained appends build xsl:otherwise, an option and a value-of in one statement; the
            // value-of is the deepest element and receives the bound path.
            xslValueOf = ((choose.AppendChild(_view.XSL.CreateElement(_xslNs.Name, "otherwise", _xslNs.Namespace)) as XmlElement).AppendChild(_view.XSL.CreateElement("option")) as XmlElement).AppendChild(_view.XSL.CreateElement(_xslNs.Name, "value-of", _xslNs.Namespace)) as XmlElement;
            xslValueOf.Attributes.Append(_view.XSL.CreateAttribute("select"));
            xslValueOf.Attributes["select"].Value = bindingPath;

            return choose;
        }

        /// <summary>
        /// Expects the existing control to carry an xd:CtrlId attribute and reads its value as the
        /// id to reuse.
        /// </summary>
        private string GetControlId(XmlElement control)
        {
            return control.Attributes[string.Format(CultureInfo.CurrentCulture, "{0}:CtrlId", _xdNs.Name)].Value;
        }

        /// <summary>
        /// Tries CTRL1 first and then names from Utilities.GetNewName, each checked against every
        /// xd:CtrlId value already present in the view.
        /// </summary>
        private string GetNewControlId()
        {
            string xpath = string.Format(CultureInfo.InvariantCulture, @"//@{0}:CtrlId", _xdNs.Name);
            XmlNodeList nodes = _view.XSL.SelectNodes(xpath, _nss);
            const string newControlId = @"CTRL";
            string ctrlId = string.Format(CultureInfo.CurrentCulture, "{0}1", newControlId);

            if (nodes.Count < 0) return ctrlId;

            bool found = false;
            // Attempts are capped at 1000; the first attempt checks CTRL1 unchanged.
            for (int i = 0; !found && i < 1000; i++)
            {
                if (i > 0) ctrlId = Utilities.GetNewName(newControlId, ctrlId);

                bool rf = false;
                foreach (XmlAttribute item in nodes)
                {
                    if (item.Value.CompareTo(ctrlId) == 0)
                    {
                        rf = true;
                        break;
                    }
                }

                if (!rf) found = true;
            }

            // Reached only when all 1000 candidates are already taken.
            if (!found) throw new Exception(string.Format(CultureInfo.CurrentCulture, "A unique name for the following preferred name could not be determined: {0}", newControlId));

            return ctrlId;
        }

        #endregion

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the <see cref="TaskActionControlEditor"/> is reclaimed by garbage collection.
        /// </summary>
        ~TaskActionControlEditor()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
            // Marked after Dispose(false) so a later Dispose call returns at once.
            _isDisposed = true;
        }

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // The guard makes repeated Dispose calls harmless.
            if (_isDisposed) return;

            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SuppressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Clears the same references whatever the value of disposing; afterwards
        /// HasValidControlObject is false, so UpdateXsl does nothing, while the other methods that
        /// read the view or namespaces would hit null references.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _xdXDocument = null;
            _ctrlObj = null;
            _view = null;
            _nss = null;
            _xsnNamespaces = null;
            _xslNs = null;
            _xdNs = null;
        }

        /// <value>
        /// True if this instance of <see cref="TaskActionControlEditor"/> has been disposed of; otherwise, false.
        /// </value>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion

    }

    /// <summary>
    /// Persistable record, held in a FormTemplateItem's TaskActionControls list, of which view
    /// holds the task action control, which field it binds, and whether it should be updated.
    /// </summary>
    public class TaskActionControl : PersistableContainerObject
    {
        #region Instance Variables

        /// <summary>
        /// _dataSourcePath is created in both constructors, so it is never null before disposal.
        /// </summary>
        private bool _updateControl;
        private string _view;
        private K2Field _dataSourcePath;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the TaskActionControl class.
        /// </summary>
        public TaskActionControl()
        {
            // Creates an empty field owned by this instance; no container is set.
            InitializeProperties();
        }

        /// <summary>
        /// Initializes a new instance of the TaskActionControl class.
        /// </summary>
        public TaskActionControl(FormTemplateItem parent)
        {
            // The parent becomes the container, which Parent and ContainedList then read.
            if (parent == null) throw new ArgumentNullException("parent");
            base.Container = parent;
            InitializeProperties();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The view name is the key that GetObject and Contains match on.
        /// </summary>
        public string View
        {
            get { return _view; }
            set { OnNotifyPropertyChanged<string>(@"View", ref this._view, value); }
        }

        /// <summary>
        /// Setters, including this one, pass the property name and the backing field to
        /// OnNotifyPropertyChanged.
        /// </summary>
        public K2Field DataSourcePath
        {
            get { return _dataSourcePath; }
            set { OnNotifyPropertyChanged<K2Field>(@"DataSourcePath", ref this._dataSourcePath, value); }
        }

        public bool UpdateControl
        {
            get { return _updateControl; }
            set { OnNotifyPropertyChanged<bool>(@"UpdateControl", ref this._updateControl, value); }
        }

        /// <summary>
        /// Returns null when there is no container or when the container is not a FormTemplateItem.
        /// </summary>
        public FormTemplateItem Parent
        {
            get
            {
                if (base.Container != null && base.Container is FormTemplateItem) return base.Container as FormTemplateItem;
                return null;
            }
        }

        #endregion

        #region Overrides of PersistableObject

        /// <summary>
        /// Only keys present in the content are applied, so missing keys leave the values set by
        /// the constructor, such as the empty field.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("View")) View = content.GetPropertyAsString("View");
            // The stored object is cast directly, so content holding another persistable type
            // under this key throws an InvalidCastException.
            if (content.HasProperty("DataSourcePath")) DataSourcePath = (K2Field) content.GetPropertyAsPersistableObject("DataSourcePath");
            if (content.HasProperty("UpdateControl")) UpdateControl = content.GetPropertyAsBoolean("UpdateControl");
        }

        /// <summary>
        /// Only non-default values are written: a non-empty view name, a field with at least one
        /// part, and a true flag, which pairs with the presence checks in OnLoad.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (_view != null && _view.Length > 0) content.SetProperty("View", _view);
            if (_dataSourcePath != null && _dataSourcePath.Parts.Count > 0) content.SetProperty("DataSourcePath", _dataSourcePath);
            if (_updateControl) content.SetProperty("UpdateControl", _updateControl);
        }

        /// <summary>
        /// The field is cloned separately so that the copy does not share it with this instance;
        /// the result is cast with as, giving null when T does not match.
        /// </summary>
        public override T Clone<T>()
        {
            TaskActionControl ctrl = base.Clone<TaskActionControl>();

            ctrl.View = _view;
            ctrl.DataSourcePath = _dataSourcePath.Clone<K2Field>();
            ctrl.UpdateControl = _updateControl;

            return ctrl as T;
        }

        /// <summary>
        /// The sibling list is the parent's TaskActionControls, or null when the object has no
        /// container.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get
            {
                if (base.Container == null) return null;
                return (base.Container as FormTemplateItem).TaskActionControls;
            }
        }

        /// <summary>
        /// The new field is created with this object as its owner.
        /// </summary>
        private void InitializeProperties()
        {
            _dataSourcePath = new K2Field(this);
        }

        #endregion

        /// <summary>
        /// Detaches the object; Parent and ContainedList return null afterwards.
        /// </summary>
        public void ClearParent()
        {
            base.Container = null;
        }

        /// <summary>
        /// Only the first part of the field is used, and its ExtendedXPath is returned; a null
        /// field or a field without parts gives an empty string.
        /// </summary>
        public static string GetDataSourceXpath(K2Field field)
        {
            if (field != null && field.Parts.Count > 0) return (field.Parts[0] as XmlFieldPart).ExtendedXPath;
            return string.Empty;
        }

        #region Static Methods

        #region Public Methods

        /// <summary>
        /// Checks if the passed in view already exists.
        /// </summary>
        public static bool Contains(string view, PersistableObjectList<TaskActionControl> list)
        {
            // True when GetObject finds an entry with the same view name.
            return GetObject(view, list) != null;
        }

        /// <summary>
        /// Gets the list item
        /// </summary>
        public static TaskActionControl GetObject(string view, PersistableObjectList<TaskActionControl> list)
        {
            // A null list or an empty view name gives null without searching.
            if (list == null || string.IsNullOrEmpty(view)) return null;

            // Linear search that returns the first entry whose View compares equal, so with
            // duplicate view names the later ones are never returned.
            foreach (TaskActionControl item in list)
            {
                if (item.View.CompareTo(view) == 0) return item;
            }

            return null;
        }

        #endregion

        #endregion

        /// <summary>
        /// Handles disposing of the managed resources used by this persisted object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The field is disposed only on the disposing path, but the reference is cleared on
            // both paths.
            if (disposing && _dataSourcePath != null)
            {
                _dataSourcePath.Dispose();
                _dataSourcePath = null;
            }
            else
                _dataSourcePath = null;

            base.Dispose(disposing); //always at the bottom for disposables
        }
    }

    #region InfoPathClientEventPropertyWizardDefinition Class

    /// <summary>
    /// Definition class that defines the property wizard definitions for the InfoPath Client Event
    /// </summary>
    [K2Image(typeof(Design.InfoPath.InfoPathClientEventImage))]
    public class InfoPathClientEventPropertyWizardDefinition : PropertyWizardDefinition
    {
        /// <summary>
        /// Initializes a new instance of the InfoPathClientEventPropertyWizardDefinition class.
        /// </summary>
        public InfoPathClientEventPropertyWizardDefinition()
        {
        }
    }

    #endregion InfoPathClientEventPropertyWizardDefinition Class

    #region InfoPathWizardDefinition Class

    /// <summary>
    /// Definition class that defines the Wizard Definitions for the InfoPath Client Event
    /// </summary>
    [K2Image(typeof(Design.InfoPath.InfoPathClientEventImage))]
    public class InfoPathWizardDefinition : WizardDefinition
    {
        #region Private Members

        /// <summary>
        ///  Holds the initialization arguments if any passed into the wizard from a different object or service
        /// </summary>
        private InfoPathInitilzationArgs _initArgs;

        #endregion

        #region Public Properties

        /// <summary>
        /// Holds the initialization arguments if any passed into the wizard from a different object or service
        /// </summary>
        public InfoPathInitilzationArgs InitArgs
        {
            get { return _initArgs; }
            set { _initArgs = value; }
        }

        #endregion Public Properties

        /// <summary>
        /// Handles disposing of the managed resources used by this persisted object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The arguments are only dropped, not disposed, since this object receives them from
            // other code.
            _initArgs = null;
            base.Dispose(disposing); //always at the bottom for disposables
        }

        /// <summary>
        /// Initializes a new instance of the InfoPathWizardDefinition class.
        /// </summary>
        public InfoPathWizardDefinition()
        {
        }
    }

    #endregion InfoPathWizardDefinition Class

    #region InfoPathProcessWizardDefinition Class

    /// <summary>
    /// Definition class that defines the Wizard Definitions for the InfoPath Activity
    /// </summary>
    [K2Image(typeof(Design.InfoPath.InfopathActivityImage))]
    public class InfoPathProcessWizardDefinition : WizardDefinition
    {
        /// <summary>
        /// Initializes a new instance of the InfoPathProcessWizardDefinition class.
        /// </summary>
        public InfoPathProcessWizardDefinition()
        {
        }
    }

    #endregion InfoPathProcessWizardDefinition Class
}
