using System.Web.UI;

namespace SourceCode.Forms.Web.Controls
{
    [ToolboxData("<{0}:ItemColumn runat=server></{0}:ItemColumn>")]
    public partial class ItemColumn
    {
        /// <summary>
        /// DataType defaults to text, the first enum member. These enums are
        /// separate types from GridColumn's enums of the same name and cannot be assigned to them
        /// directly.
        /// </summary>
        private DataTypes _dataType;

        private ITemplate _contentTemplate;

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

        /// <summary>
        /// Gets the data type.
        /// </summary>
        /// <value>The type of the data.</value>
        public DataTypes DataType
        {
            get { return _dataType; }
            set { _dataType = value; }
        }

        /// <summary>
        /// Written in markup as a child element. Single instance exposes the controls inside it as
        /// page members.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [TemplateContainer(typeof(TemplateControl))]
        [TemplateInstance(TemplateInstance.Single)]
        public ITemplate ContentTemplate
        {
            get { return _contentTemplate; }
            set { _contentTemplate = value; }
        }
    }
}
