using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;

namespace SourceCode.Forms.Web.Controls
{
    /// <summary>
    /// Provides a collection of key-value pairs for HTML styles
    /// </summary>
    public partial class GridStyle
    {
        /// <summary>
        /// All three dictionaries start empty, so the populate methods clear and fill the target
        /// unless a caller has set a property to null.
        /// </summary>
        public GridStyle()
        {
            HeadingCell = new Dictionary<object, string>();
            DisplayCell = new Dictionary<object, string>();
            EditCell = new Dictionary<object, string>();

        }

        /// <summary>
        /// Gets the heading cell.
        /// </summary>
        /// <value>The heading cell.</value>
        public Dictionary<object, string> HeadingCell { get; set; }

        /// <summary>
        /// Gets the display cell.
        /// </summary>
        /// <value>The display cell.</value>
        public Dictionary<object, string> DisplayCell { get; set; }

        /// <summary>
        /// Gets the edit cell.
        /// </summary>
        /// <value>The edit cell.</value>
        public Dictionary<object, string> EditCell { get; set; }

        /// <summary>
        /// Populates the edit cell.
        /// </summary>
        /// <param name="collectionToPopulate">The collection to populate.</param>
        public void populateEditCell(CssStyleCollection collectionToPopulate)
        {
            // Same rules as the display cell: a null EditCell leaves the target untouched, and
            // keys must be HtmlTextWriterStyle or string.
            if (EditCell != null)
            {
                collectionToPopulate.Clear();
                foreach (KeyValuePair<object, string> element in EditCell)
                {
                    if (element.Key is HtmlTextWriterStyle)
                    {
                        HtmlTextWriterStyle htwKey = (HtmlTextWriterStyle)element.Key;
                        collectionToPopulate[htwKey] = EditCell[element.Key];
                    }
                    else
                    {
                        string strKey = (string)element.Key;
                        collectionToPopulate[strKey] = EditCell[element.Key];
                    }
                }
            }
        }

        /// <summary>
        /// Populates the heading cell.
        /// </summary>
        /// <param name="collectionToPopulate">The collection to populate.</param>
        public void populateHeadingCell(CssStyleCollection collectionToPopulate)
        {
            // Same key rules as above. Only heading values are sanitised.
            if (HeadingCell != null)
            {
                collectionToPopulate.Clear();
                foreach (KeyValuePair<object, string> element in HeadingCell)
                {
                    if (element.Key is HtmlTextWriterStyle)
                    {
                        HtmlTextWriterStyle htwKey = (HtmlTextWriterStyle)element.Key;
                        // Removes every ";" and then attribute-encodes the value. For example
                        // "red;" becomes "red", and a quote character becomes its HTML entity. A
                        // null value stays null through ?. and is passed on as null.
                        collectionToPopulate[htwKey] = HttpUtility.HtmlAttributeEncode(HeadingCell[element.Key]?.Replace(";", String.Empty));
                    }
                    else
                    {
                        string strKey = (string)element.Key;
                        collectionToPopulate[strKey] = HttpUtility.HtmlAttributeEncode(HeadingCell[element.Key]?.Replace(";", String.Empty));
                    }
                }
            }
        }
    }
}
