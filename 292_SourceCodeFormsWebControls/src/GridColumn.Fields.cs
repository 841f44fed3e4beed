/*
 * Declares a grid column's settings as private fields with their starting values: text fields
 * start empty, sortable, resizable and enabled start on, and width starts as "auto".
 */
using System;
using System.Web.UI;

namespace SourceCode.Forms.Web.Controls
{
    //////////////////////////////////////////////////////////////////////////////	
    // Grid Column
    //
    public partial class GridColumn
    {
        private string _displayText = "";
        private string _description = "";
        private string _name = "";
        private string _headerName = "";
        private bool _sortable = true;
        private bool _resizable = true;
        private bool _modulus;
        private bool _hidden;
        private bool _enabled = true;
        private string _width = "auto";
        private bool _wrapText;

        public bool LiteralVal { get; set; }

        /// <summary>
        /// This enum is a separate type from ItemColumn.Alignment even though its members match, so
        /// values need a cast to move between them.
        /// </summary>
        public enum Alignment
        {
            none,
            left,
            center,
            right,
            justify
        }
    }
}
