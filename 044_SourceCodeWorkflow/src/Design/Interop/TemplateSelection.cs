/*
 * Dialog that lets the user pick a property template category for a configurable object and then
 * one registered property template within that category. On load, the type of ConfigurableObject
 * decides which categories are offered, each wrapping the registered templates read from the
 * configuration manager. Choosing a category rebinds the second combo box to that category's
 * templates and selects the first one. ConfigurableObject is read only in the Load handler, so it
 * has to be set before the form is shown, and the Selected properties must be read before the form
 * is disposed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SourceCode.Configuration;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Interop
{
    public partial class TemplateSelection : Form
    {
        /// <summary>
        /// Data source of cboObjectName, so its order is the combo's item order, which the
        /// selection handler relies on when indexing it.
        /// </summary>
        private List<TemplateObject> templateObjects = new List<TemplateObject>();

        #region Constructors
        public TemplateSelection()
        {
            InitializeComponent();
        }

        #endregion

        #region Event Handlers
        private void TemplateSelection_Load(object sender, EventArgs e)
        {
            // The type checks are independent, so an object matching none of them leaves the list
            // empty, and Exceptions is offered for both activities and events.
            if (this.ConfigurableObject is InteropLine)
            {
                templateObjects.Add(new TemplateObject("Line General", InteropPropertyTemplateCategory.LineGeneral, SourceCode.Configuration.ConfigurationManager.PropertyTemplates.Line));
                templateObjects.Add(new TemplateObject("Line Rule", InteropPropertyTemplateCategory.LineRules, SourceCode.Configuration.ConfigurationManager.PropertyTemplates.LineRule));
            }

            if (this.ConfigurableObject is InteropActivity)
            {
                templateObjects.Add(new TemplateObject("Activity General", InteropPropertyTemplateCategory.ActivityGeneral, SourceCode.Configuration.ConfigurationManager.PropertyTemplates.Activity));
                templateObjects.Add(new TemplateObject("Data Fields", InteropPropertyTemplateCategory.DataFields, SourceCode.Configuration.ConfigurationManager.PropertyTemplates.DataFields));
                templateObjects.Add(new TemplateObject("Xml Fields", InteropPropertyTemplateCategory.XmlFields, SourceCode.Configuration.ConfigurationManager.PropertyTemplates.XmlFields));
                templateObjects.Add(new TemplateObject("Preceding Rule", InteropPropertyTemplateCategory.PrecedingRule, SourceCode.Configuration.ConfigurationManager.PropertyTemplates.PrecRule));
                templateObjects.Add(new TemplateObject("Start Rule", InteropPropertyTemplateCategory.StartRule, SourceCode.Configuration.ConfigurationManager.PropertyTemplates.StartRule));
                templateObjects.Add(new TemplateObject("Destination Rule", InteropPropertyTemplateCategory.DestinationRule, SourceCode.Configuration.ConfigurationManager.PropertyTemplates.DestRule));
                templateObjects.Add(new TemplateObject("Succeeding Rule", InteropPropertyTemplateCategory.SucceedingRule, SourceCode.Configuration.ConfigurationManager.PropertyTemplates.SucRule));
                templateObjects.Add(new TemplateObject("Exceptions", InteropPropertyTemplateCategory.Exceptions, SourceCode.Configuration.ConfigurationManager.PropertyTemplates.Exception));
            }

            if (this.ConfigurableObject is InteropEvent)
            {
                templateObjects.Add(new TemplateObject("Event General", InteropPropertyTemplateCategory.EventGeneral, SourceCode.Configuration.ConfigurationManager.PropertyTemplates.Event));
                templateObjects.Add(new TemplateObject("Event Item", InteropPropertyTemplateCategory.EventItem, SourceCode.Configuration.ConfigurationManager.PropertyTemplates.EventCodeItem));
                templateObjects.Add(new TemplateObject("Exceptions", InteropPropertyTemplateCategory.Exceptions, SourceCode.Configuration.ConfigurationManager.PropertyTemplates.Exception));
            }

            // Each TemplateObject is shown by its Name; the SelectedIndexChanged handler fills
            // cboTemplates for the chosen entry.
            cboObjectName.DataSource = templateObjects;
            cboObjectName.DisplayMember = "Name";
            cboObjectName.ValueMember = "Name";
        }

        #endregion

        #region SourceCodeDesign Members

        public RegisteredPropertyTemplate SelectedPropertyTemplate
        {
            get
            {
                // Null when nothing is selected, for example when the chosen category has no
                // registered templates and the handler set SelectedIndex to -1. This getter reads
                // the combo box, which Dispose sets to null.
                if (cboTemplates.SelectedIndex >= 0)
                    return (cboTemplates.SelectedItem as PropertyTemplateObject).RegisteredPropertyTemplate;

                return null;
            }
        }

        public InteropPropertyTemplateCategory SelectedPropertyTemplateCategory
        {
            get
            {
                // Returns None when no category is selected; like SelectedPropertyTemplate, it
                // must be read before disposal.
                if (cboObjectName.SelectedIndex >= 0)
                    return (cboObjectName.SelectedItem as TemplateObject).PropertyTemplateCategory;

                return InteropPropertyTemplateCategory.None;
            }
        }

        private K2Object _configurableObject;
        public K2Object ConfigurableObject
        {
            get { return _configurableObject; }
            set { _configurableObject = value; }
        }

        #endregion

        #region Local Class

        /// <summary>
        /// Pairs a display name and a category with wrappers around that category's registered
        /// templates, built once when the form loads.
        /// </summary>
        private class TemplateObject
        {
            private string _name;
            private List<PropertyTemplateObject> _propertyTemplateObjects;
            private InteropPropertyTemplateCategory _propertyTemplateCategory;

            public TemplateObject(string name, InteropPropertyTemplateCategory propertyTemplateCategory, SourceCode.Configuration.PropertyTemplateCollection propertyTemplates)
            {
                _name = name;
                _propertyTemplateCategory = propertyTemplateCategory;
                // Wraps every registered template in order; an empty collection gives an empty
                // list, which the selection handler shows with nothing selected.
                for (int i = 0; i < propertyTemplates.Count; i++)
                    this.PropertyTemplateObjects.Add(new PropertyTemplateObject(propertyTemplates[i]));
            }

            public string Name
            {
                get { return _name; }
            }

            public InteropPropertyTemplateCategory PropertyTemplateCategory
            {
                get { return _propertyTemplateCategory; }
            }

            public List<PropertyTemplateObject> PropertyTemplateObjects
            {
                get
                {
                    // Created on first read, which is how the constructor's Add calls get a list
                    // to fill.
                    if (_propertyTemplateObjects == null)
                        _propertyTemplateObjects = new List<PropertyTemplateObject>();

                    return _propertyTemplateObjects;
                }
            }
        }

        /// <summary>
        /// Wraps a registered template so that the combo box can display it by Name and the dialog
        /// can return the original object.
        /// </summary>
        private class PropertyTemplateObject
        {
            private SourceCode.Configuration.RegisteredPropertyTemplate _regPropTemplate;

            public PropertyTemplateObject(SourceCode.Configuration.RegisteredPropertyTemplate regPropTemplate)
            {
                _regPropTemplate = regPropTemplate;
            }

            public SourceCode.Configuration.RegisteredPropertyTemplate RegisteredPropertyTemplate
            {
                get { return _regPropTemplate; }
            }

            public string Name
            {
                // The display text comes from the wrapped template's own Name each time it is
                // read.
                get { return _regPropTemplate.Name; }
            }
        }
        #endregion

        #region Control Events
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cboObjectName.SelectedIndex >= 0)
            {
                // The selected index doubles as the position in templateObjects; for an activity,
                // index 2 is Xml Fields. That category's wrapper list becomes the second combo's
                // data source.
                cboTemplates.DataSource = templateObjects[cboObjectName.SelectedIndex].PropertyTemplateObjects;
                cboTemplates.DisplayMember = "Name";
                cboTemplates.ValueMember = "Name";

                // Index 0 makes the first template the default choice; -1 leaves nothing selected
                // when the category has no templates.
                if (templateObjects[cboObjectName.SelectedIndex].PropertyTemplateObjects.Count > 0)
                    cboTemplates.SelectedIndex = 0;
                else
                    cboTemplates.SelectedIndex = -1;
            }
        }
        /// <summary>
        /// btnOk carries DialogResult.OK and is the AcceptButton, so Enter also ends here; the
        /// result the caller sees comes from that DialogResult.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// btnCancel carries DialogResult.Cancel and is the CancelButton, so Escape closes the form
        /// the same way.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            // Only a disposing call disposes the designer components and empties the list; the
            // fields are nulled in either case.
            if (disposing)
            {
                if (components != null)
                    components.Dispose();

                if (this.templateObjects != null)
                    this.templateObjects.Clear();
            }

            _configurableObject = null;
            this.templateObjects = null;
            btnCancel = null;
            btnOk = null;
            cboObjectName = null;
            cboTemplates = null;
            components = null;
            groupBox1 = null;
            label1 = null;
            label2 = null;

            // The controls are still in the form's Controls collection, so the base disposal
            // reaches them even though the fields above are now null.
            base.Dispose(disposing);
        }

        #endregion
    }
}
