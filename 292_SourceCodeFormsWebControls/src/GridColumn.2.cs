using System;
using System.Web.UI;

namespace SourceCode.Forms.Web.Controls
{
    //////////////////////////////////////////////////////////////////////////////	
    // Grid Column
    //
    [ToolboxData("<{0}:GridColumn runat=server></{0}:GridColumn>")]
    public class GridColumn
    {
        /// <summary>
        /// Defaults apply when markup sets nothing: text fields start empty rather than null, the
        /// column is sortable, resizable and enabled, and its width is "auto".
        /// </summary>
        private string _displayText = "";
        private string _description = "";
        private string _name = "";
        private string _headerName = "";
        private bool _sortable = true;
        private bool _resizable = true;
        private bool _modulus;
        private bool _hidden;
        private bool _enabled = true;
        /// <summary>
        /// Width is kept as a string so the markup value passes through unchanged, for example
        /// "auto", "120px" or "30%".
        /// </summary>
        private string _width = "auto";
        private bool _wrapText;
        /// <summary>
        /// Align defaults to none and DataType to text, because each is the first member of its
        /// enum.
        /// </summary>
        private Alignment _alignment;
        private DataTypes _dataType;
        private ITemplate _editTemplate;
        private ITemplate _displayTemplate;

        public string DisplayText
        {
            get { return _displayText; }
            set { _displayText = value; }
        }


        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string HeaderName
        {
            get { return _headerName; }
            set { _headerName = value; }
        }

        public bool Sortable
        {
            get { return _sortable; }
            set { _sortable = value; }
        }

        public bool Resizable
        {
            get { return _resizable; }
            set { _resizable = value; }
        }

        public bool Modulus
        {
            get { return _modulus; }
            set { _modulus = value; }
        }

        public bool Hidden
        {
            get { return _hidden; }
            set { _hidden = value; }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public string Width
        {
            get { return _width; }
            set { _width = value; }
        }

        public bool WrapText
        {
            get { return _wrapText; }
            set { _wrapText = value; }
        }

        /// <summary>
        /// Auto-property that defaults to false, unlike the fields above that carry explicit
        /// defaults.
        /// </summary>
        public bool LiteralVal { get; set; }

        /// <summary>
        /// Lowercase member names, so the ToString of a value reads like a CSS keyword, for example
        /// "center".
        /// </summary>
        public enum Alignment
        {
            none,
            left,
            center,
            right,
            justify
        }

        public enum DataTypes
        {
            text,
            number,
            date
        }

        public Alignment Align
        {
            get { return _alignment; }
            set { _alignment = value; }
        }


        public DataTypes DataType
        {
            get { return _dataType; }
            set { _dataType = value; }
        }

        /// <summary>
        /// InnerProperty lets the template be written as a child element of the column tag.
        /// TemplateInstance.Single exposes controls declared inside it as page members.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [TemplateContainer(typeof(TemplateControl))]
        [TemplateInstance(TemplateInstance.Single)]
        public ITemplate EditTemplate
        {
            get { return _editTemplate; }
            set { _editTemplate = value; }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        [TemplateContainer(typeof(TemplateControl))]
        [TemplateInstance(TemplateInstance.Single)]
        public ITemplate DisplayTemplate
        {
            get { return _displayTemplate; }
            set { _displayTemplate = value; }
        }



        /// <summary>
        /// Each longer constructor sets one more property in the same order. Properties it leaves
        /// out keep the field defaults, so Width stays "auto" unless a width is passed.
        /// </summary>
        public GridColumn()
        {
        }

        public GridColumn(string displayText)
        {
            DisplayText = displayText;
        }

        public GridColumn(string displayText, string name)
        {
            DisplayText = displayText;
            Name = name;
        }

        public GridColumn(string displayText, string name, string width)
        {
            DisplayText = displayText;
            Name = name;
            Width = width;
        }

        public GridColumn(string displayText, string name, string width, string headerName)
        {
            DisplayText = displayText;
            Name = name;
            Width = width;
            HeaderName = headerName;
        }

        public GridColumn(string displayText, string name, string width, string headerName, bool wrapText)
        {
            DisplayText = displayText;
            Name = name;
            Width = width;
            HeaderName = headerName;
            WrapText = wrapText;
        }

        public GridColumn(string displayText, string name, string width, string headerName, bool wrapText, bool enabled)
        {
            DisplayText = displayText;
            Name = name;
            Width = width;
            HeaderName = headerName;
            WrapText = wrapText;
            Enabled = enabled;
        }
    }
}
