/*
 * Supplies the cells of a grid checkbox column: InstantiateIn adds one wired checkbox to each
 * cell, its DataBinding handler sets the check from the row's DataField, and a change of any box
 * is relayed to this template's CheckedChanged event with that box as sender, so one subscriber
 * serves every row.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.SharePoint.UI.Template
{
    /// <summary>
    /// Cell of a checkbox column: a checkbox checked by the row's boolean field, whose changes
    /// reach the CheckedChanged handlers.
    /// </summary>
    class K2CheckBoxTemplate : ITemplate
    {
        public K2CheckBoxTemplate(bool autoPostBack)
        {
            AutoPostBack = autoPostBack;
        }

        public event EventHandler CheckedChanged;

        public bool AutoPostBack { get; set; }

        public string DataField { get; set; }

        void ITemplate.InstantiateIn(Control container)
        {
            CheckBox box = new CheckBox();
            box.ID = "CheckBox";
            box.AutoPostBack = AutoPostBack;
            box.CheckedChanged += new EventHandler(box_CheckedChanged);
            box.DataBinding += new EventHandler(box_DataBinding);
            container.Controls.Add(box);
        }

        private void box_CheckedChanged(object sender, EventArgs e)
        {
            if (CheckedChanged != null)
                CheckedChanged(sender, e);
        }

        private void box_DataBinding(object sender, EventArgs e)
        {
            CheckBox box = (CheckBox)sender;
            object value = K2TemplateValue.Of(box, DataField);
            // Null and DBNull leave the box unchecked; otherwise Convert.ToBoolean decides, so
            // true or "True" checks it.
            box.Checked = value != null && value != DBNull.Value && Convert.ToBoolean(value);
        }
    }
}
