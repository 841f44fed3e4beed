/*
 * Exposes a summary item's column collection, which starts as a new empty collection for each
 * instance. It is persisted as an inner property, so markup declares the columns as nested
 * elements. MergableProperty(false) keeps it out of the property grid when several controls are
 * selected.
 */
using System.Web.UI;

namespace SourceCode.Forms.Web.Controls
{
    public partial class SummaryItem
    {
        private ItemColumnCollection _columns = new ItemColumnCollection();

        /// <summary>
        /// Gets or sets the columns.
        /// </summary>
        /// <value>The columns.</value>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [System.ComponentModel.MergableProperty(false)]
        public ItemColumnCollection Columns
        {
            get { return _columns; }
            set { _columns = value; }
        }
    }
}
