/*
 * Parses a data-bindings XML element into typed lists: the DataFields section becomes name/value
 * pairs, and the LoadForm section becomes three lists of controls, fields and form controls.
 * GetDataBindingsSettingsFromXml is the entry point. Assigning each section's element property
 * starts the parsing, so the lists are filled as a side effect of the setter. Both section objects
 * are always created, even when their XML sections are absent, and then their lists stay null.
 * When a loader gets a non-empty element, it builds a new list. Any exception while reading the
 * children leaves that list null instead of passing the exception on.
 */
using System;
using System.Collections.Generic;

using SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses
{
    public class DataBindingsSettingsClass
    {
        #region DataField Helper

        /// <summary>
        /// Wraps the DataFields section. DataFieldItems is filled only by LoadDataFields, which the
        /// DataFieldsElement setter calls on every assignment.
        /// </summary>
        public class DataFieldsClass
        {
            #region Properties

            private XElement _dataFieldsElement;

            public XElement DataFieldsElement
            {
                // The element is stored before parsing, so the getter returns exactly what was
                // assigned even when parsing fails and DataFieldItems ends up null.
                set
                {
                    _dataFieldsElement = value;
                    LoadDataFields(value);
                }
                get { return _dataFieldsElement; }
            }

            public List<DataFieldItem> DataFieldItems { get; set; }

            /// <summary>
            /// Rebuilds DataFieldItems from each DataField child in document order. Every DataField
            /// needs both a Name and a Value child. A missing one throws, and the catch turns that
            /// into a null list, discarding any items already read.
            /// </summary>
            public void LoadDataFields(XElement elDataFields)
            {
                try
                {
                    if (elDataFields != null || !elDataFields.IsEmpty)
                    {
                        DataFieldItems = new List<DataFieldItem>();
                        // The relative path "DataField" selects only direct children with that
                        // name, so DataField elements nested deeper are ignored.
                        IEnumerable<XElement> xexpressionElems = elDataFields.XPathSelectElements("DataField");
                        foreach (var ex in xexpressionElems)
                        {
                            var dataField =
                            new DataFieldItem(ex.Element("Name").Value, ex.Element("Value").Value);
                            DataFieldItems.Add(dataField);
                        }
                    }
                }
                catch (Exception ex)
                {
                    elDataFields = null;
                    // After a failure the list is null, not empty, so callers must check for null
                    // before iterating.
                    DataFieldItems = null;
                }
            }
            #endregion

            public class DataFieldItem
            {
                public DataFieldItem(string name, string value)
                {
                    Name = name;
                    Value = value;
                }

                public string Name { get; set; }
                public string Value { get; set; }
            }
        }
        #endregion

        #region LoadForm Helper

        /// <summary>
        /// Wraps the LoadForm section and splits it into three independent lists. Each list is
        /// parsed by its own loader from the matching child element.
        /// </summary>
        public class LoadFormClass
        {
            #region Properties

            private XElement _loadFormElement;

            public XElement LoadFormElement
            {
                set
                {
                    _loadFormElement = value;
					// Each section is looked up separately and loaded only when present. For
					// example, a LoadForm holding only Fields fills FieldItems and leaves
					// ControlItems and FormControlItems untouched. A failure in one loader does
					// not affect the others. Assigning null, or an element without a section,
					// leaves that section's earlier list in place.
					if (_loadFormElement != null && _loadFormElement.XPathSelectElement("Controls") != null) LoadControlItems(_loadFormElement.XPathSelectElement("Controls"));
					if (_loadFormElement != null && _loadFormElement.XPathSelectElement("Fields") != null) LoadFieldItems(_loadFormElement.XPathSelectElement("Fields"));
					if (_loadFormElement != null && _loadFormElement.XPathSelectElement("FormControls") != null) LoadFormControlItems(_loadFormElement.XPathSelectElement("FormControls"));
                }
                get { return _loadFormElement; }
            }

            #region Controls

            public List<ControlItem> ControlItems { get; set; }

            /// <summary>
            /// Every Control child must have Name, SourceInstanceID, SourceID, Value and View
            /// children. If any one is missing, the whole ControlItems list becomes null.
            /// </summary>
            public void LoadControlItems(XElement elControlItems)
            {
                try
                {
                    // IsEmpty is true only for a self-closing element. So a self-closing Controls
                    // element is skipped, while an element with an explicit close and no children
                    // produces an empty list.
                    if (elControlItems != null && !elControlItems.IsEmpty)
                    {
                        ControlItems = new List<ControlItem>();
                        IEnumerable<XElement> xexpressionElems = elControlItems.XPathSelectElements("Control");
                        foreach (var ex in xexpressionElems)
                        {
                            var controlItem =
                                new ControlItem(ex.Element("Name").Value, ex.Element("SourceInstanceID").Value,
                                                ex.Element("SourceID").Value, ex.Element("Value").Value, ex.Element("View").Value);
                            ControlItems.Add(controlItem);
                        }
                    }
                }
                catch (Exception ex)
                {
                    elControlItems = null;
                    ControlItems = null;
                }
            }
            #endregion

            #region Fields

            public List<FieldItem> FieldItems { get; set; }

            /// <summary>
            /// Works like LoadControlItems, but each Field carries DataSource in the fifth position
            /// where a Control carries View.
            /// </summary>
            public void LoadFieldItems(XElement elFieldItems)
            {
                try
                {
                    if (elFieldItems != null && !elFieldItems.IsEmpty)
                    {
                        FieldItems = new List<FieldItem>();
                        IEnumerable<XElement> xexpressionElems = elFieldItems.XPathSelectElements("Field");
                        foreach (var ex in xexpressionElems)
                        {
                            var fieldItem =
                                new FieldItem(ex.Element("Name").Value, ex.Element("SourceInstanceID").Value,
                                // ReSharper disable AssignNullToNotNullAttribute
                                                ex.Element("SourceID").Value, ex.Element("Value").Value, ex.Element("DataSource").Value);
                            // ReSharper restore AssignNullToNotNullAttribute
                            FieldItems.Add(fieldItem);
                        }
                    }
                }
                catch (Exception ex)
                {
                    elFieldItems = null;
                    FieldItems = null;
                }
            }
            #endregion

            #region FormControls

            public List<FormControlItem> FormControlItems { get; set; }

            /// <summary>
            /// Reads Control elements, not FormControl elements, from the FormControls section. It
            /// takes DataSource as the fifth value, whereas ControlItems take View.
            /// </summary>
            public void LoadFormControlItems(XElement elFormControlItems)
            {
                try
                {
                    if (elFormControlItems != null && !elFormControlItems.IsEmpty)
                    {
                        FormControlItems = new List<FormControlItem>();
                        IEnumerable<XElement> exprXelements = elFormControlItems.XPathSelectElements("Control");
                        foreach (var ex in exprXelements)
                        {
                            var formControlItem =
                                new FormControlItem(ex.Element("Name").Value, ex.Element("SourceInstanceID").Value,
                                // ReSharper disable AssignNullToNotNullAttribute
                                                ex.Element("SourceID").Value, ex.Element("Value").Value, ex.Element("DataSource").Value);
                            // ReSharper restore AssignNullToNotNullAttribute
                            FormControlItems.Add(formControlItem);
                        }
                    }
                }
                catch (Exception ex)
                {
                    elFormControlItems = null;
                    FormControlItems = null;
                }
            }
            #endregion
            #endregion

            #region Helper Classes

            /// <summary>
            /// Holds one entry from the Controls section. The constructor takes its values in the
            /// order the loader reads them: Name, SourceInstanceID, SourceID, Value, View.
            /// </summary>
            public class ControlItem
            {
                public ControlItem(string name, string sourceInstanceID, string sourceID, string value, string view)
                {
                    Name = name;
                    SourceInstanceID = sourceInstanceID;
                    SourceID = sourceID;
                    Value = value;
                    View = view;
                }

                public string Name { get; set; }
                public string SourceInstanceID { get; set; }
                public string SourceID { get; set; }
                public string Value { get; set; }
                public string View { get; set; }
            }

            /// <summary>
            /// FieldItem and FormControlItem have the same members. They differ only in which
            /// section and loader fill them.
            /// </summary>
            public class FieldItem
            {
                // ReSharper disable TooManyDependencies
                public FieldItem(string name, string sourceInstanceID, string sourceID, string value, string dataSource)
                // ReSharper restore TooManyDependencies
                {
                    Name = name;
                    SourceInstanceID = sourceInstanceID;
                    SourceID = sourceID;
                    Value = value;
                    DataSource = dataSource;
                }

                public string Name { get; set; }
                public string SourceInstanceID { get; set; }
                public string SourceID { get; set; }
                public string Value { get; set; }
                public string DataSource { get; set; }
            }

            public class FormControlItem
            {
                // ReSharper disable TooManyDependencies
                public FormControlItem(string name, string sourceInstanceID, string sourceID, string value, string dataSource)
                // ReSharper restore TooManyDependencies
                {
                    Name = name;
                    SourceInstanceID = sourceInstanceID;
                    SourceID = sourceID;
                    Value = value;
                    DataSource = dataSource;
                }

                public string Name { get; set; }
                public string SourceInstanceID { get; set; }
                public string SourceID { get; set; }
                public string Value { get; set; }
                public string DataSource { get; set; }
            }
            #endregion
        }
        #endregion

        #region Properties

        /// <summary>
        /// After GetDataBindingsSettingsFromXml both properties are always non-null; only the lists
        /// inside them may be null.
        /// </summary>
        public DataFieldsClass DataFields { get; set; }
        public LoadFormClass LoadForm { get; set; }

        #endregion

        #region Constructor

        public DataBindingsSettingsClass()
        {
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Returns null only when the input is null. Otherwise both sections are created, and each
        /// is parsed right away when its element is assigned.
        /// </summary>
        public static DataBindingsSettingsClass GetDataBindingsSettingsFromXml(XElement dataBindingsSettingsElement)
        {
            if (dataBindingsSettingsElement == null) return null;

            var dataBindingsSettings = new DataBindingsSettingsClass();

            // Created before checking for the section, so callers can use DataFields without a
            // null check even when the XML has no DataFields child.
            dataBindingsSettings.DataFields = new DataFieldsClass();

            if (dataBindingsSettingsElement.Element("DataFields") != null)
            {
                dataBindingsSettings.DataFields.DataFieldsElement = dataBindingsSettingsElement.Element("DataFields");
            }
            // Created unconditionally for the same reason; LoadForm's lists stay null when the
            // LoadForm section is absent.
            dataBindingsSettings.LoadForm = new LoadFormClass();
			if (dataBindingsSettingsElement.Element("LoadForm") != null)
			{
				dataBindingsSettings.LoadForm.LoadFormElement = dataBindingsSettingsElement.Element("LoadForm");
			}

            return dataBindingsSettings;
        }

        #endregion
    }
}
