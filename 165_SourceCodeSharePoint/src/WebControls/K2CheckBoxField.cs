/*
 * Grid column that renders a checkbox template for display rows and for edit rows, plus a header
 * template that holds the sort value and display text. Each property setter sends its value to the
 * templates that use it as well as to the base field, so the templates and the column stay in
 * step. The checked-changed event is subscribed on both item templates. The templates are created
 * in the constructors, so properties are set after construction.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using SourceCode.SharePoint;
using SourceCode.SharePoint.Services;
using SM = SourceCode.Workflow.Management;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Client;
using SourceCode.SharePoint.Utilities;
using SourceCode.SharePoint.UI;
using SourceCode.SharePoint.UI.Template;

namespace SourceCode.SharePoint.WebControls
{
    public class K2CheckBoxField : K2TemplateField
    {
        private K2CheckBoxTemplate viewItem;
        private K2CheckBoxTemplate editItem;
        private K2HeaderTemplate headerItem;

        /// <summary>
        /// Both templates are built with true, the same value the other constructor passes only to
        /// the view template.
        /// </summary>
        public K2CheckBoxField()
        {
            viewItem = new K2CheckBoxTemplate(true);
            this.ItemTemplate = viewItem;

            editItem = new K2CheckBoxTemplate(true);
            this.EditItemTemplate = editItem;

            headerItem = new K2HeaderTemplate();
            this.HeaderTemplate = headerItem;
        }

        /// <summary>
        /// Only the view template takes the argument, and the edit template is always built with
        /// true. The final AutoPostBack assignment then writes the argument to both templates, so
        /// passing false leaves both with AutoPostBack false.
        /// </summary>
        public K2CheckBoxField(bool ImmediatePostback)
        {
            viewItem = new K2CheckBoxTemplate(ImmediatePostback);
            this.ItemTemplate = viewItem;

            editItem = new K2CheckBoxTemplate(true);
            this.EditItemTemplate = editItem;

            headerItem = new K2HeaderTemplate();
            this.HeaderTemplate = headerItem;

            this.AutoPostBack = ImmediatePostback;
        }

        /// <summary>
        /// A handler added here fires for whichever template raises the event. Removal needs the
        /// same delegate to detach it from both templates.
        /// </summary>
        public event EventHandler CheckedChanged
        {
            add
            {
                viewItem.CheckedChanged += value;
                editItem.CheckedChanged += value;
            }
            remove
            {
                viewItem.CheckedChanged -= value;
                editItem.CheckedChanged -= value;
            }
        }

        /// <summary>
        /// The getter reads only the view template's value, which the setter keeps equal to the
        /// edit template's.
        /// </summary>
        public bool AutoPostBack
        {
            get
            {
                return viewItem.AutoPostBack;
            }
            set
            {
                viewItem.AutoPostBack = value;
                editItem.AutoPostBack = value;
            }
        }

        public override string DataField
        {
            get
            {
                return base.DataField;
            }

            set
            {
                viewItem.DataField = value;
                editItem.DataField = value;
                base.DataField = value;
            }
        }

        public override string SortExpression
        {
            get
            {
                return base.SortExpression;
            }
            set
            {
                headerItem.SortValue = value;
                base.SortExpression = value;
            }
        }

        public override string HeaderText
        {
            get
            {
                return base.HeaderText;
            }
            set
            {
                headerItem.DisplayField = value;
                base.HeaderText = value;
            }
        }
    }
}
