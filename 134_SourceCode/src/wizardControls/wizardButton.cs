/*
 * Renders a button as a one-row HTML table whose cells are chosen by buttonType, not as the button
 * element of the base class. The Margin setter splits its text into four side values, which
 * RenderControl writes as pixel margins on the table. RenderControl can first replace buttonName
 * with a global resource string. It then puts attributes and styles on the table, adding client
 * mouse handlers only when buttonStatus is "active". Its switch narrows buttonWidth and calls the
 * cell helpers in order. Each helper writes one td whose class ends in buttonStatus and whose
 * "custom" attribute names the cell kind.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Resources;

namespace wizardControls
{
    //Class to render Button
    public class wizardButton : HtmlButton
    {
        
        
        /// <summary>
        /// Text written inside the body cell, into the table's buttonName attribute and into the
        /// body cell's id as "WizbBn" plus the name.
        /// </summary>
        private string _buttonName ;
        private string _buttonType ;
        /// <summary>
        /// Only the value "active" (in any case) gets the onclick and hover handlers; any other
        /// status renders without them, and the lowered status becomes the suffix of every cell
        /// class except the empty end cell.
        /// </summary>
        private string _buttonStatus = "active";        
        private string _buttonWidth ;
        /// <summary>
        /// Client handler text, written as onclick for active buttons and as tmponclick for every
        /// status.
        /// </summary>
        private string _onclick = "WebWindow.mouseClick(event)";
        private string _id ;
        /// <summary>
        /// Both this and NameResourceKey must be non-empty before RenderControl looks up a global
        /// resource.
        /// </summary>
        private string _NameResourceFile = "";
        private string _NameResourceKey = "";
        /// <summary>
        /// Raw margin text, read by position as top, bottom, left, right, which is not the CSS
        /// shorthand order; the four side fields below start with the values that parsing this
        /// default would give.
        /// </summary>
        private string _Margin = "0 3 0 0";
        private string _bottomMargin = "3";
        private string _topMargin = "0";
        private string _leftMargin = "0";
        private string _rightMargin = "0";



      
        public string buttonName
        {
            get
            {
                return _buttonName; 
            }
            set 
            {
                _buttonName = value.ToString();
            }
        }

        public string buttonStatus
        {
            get
            {
                // Returned lowered while the stored text keeps the caller's case, so CSS class
                // suffixes and the buttonStatus attribute are always lower case.
                return _buttonStatus.ToLowerInvariant();
            }
            set
            {
                _buttonStatus = value.ToString();
            }
        }


        public string buttonType
        {
            get
            {
                // Has no default and the getter lowers the stored string, so a type must be set
                // before RenderControl runs.
                return _buttonType.ToLowerInvariant();
            }
            set
            {
                _buttonType = value.ToString();
            }
        }     

        public string buttonWidth
        {
            get
            {
                // For most types RenderControl removes "px" and parses the rest as an integer, so
                // the value must be a whole pixel count such as "120" or "120px".
                return _buttonWidth;
            }
            set
            {
                _buttonWidth = value.ToString();
            }
        }

        public string onclick
        {
            get
            {
                return _onclick;
            }
            set
            {
                _onclick = value.ToString();
            }
        }

        /// <summary>
        /// Written as the table's id attribute; this is a separate property from the server
        /// control's ID.
        /// </summary>
        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public string NameResourceFile
        {
            get
            {
                return _NameResourceFile;
            }
            set
            {
                _NameResourceFile = value;
            }
        }

        public string NameResourceKey
        {
            get
            {
                return _NameResourceKey;
            }
            set
            {
                _NameResourceKey = value;
            }
        }

        /// <summary>
        /// sets the button margin 
        /// </summary>
        public string Margin
        {
            get
            {
                return _Margin;
            }
            set
            {
                // Each side takes one entry of the split and falls back to "0" when that entry is
                // missing. For example, "2 4" gives top 2 and bottom 4, while left and right
                // become "0". Double spaces produce empty entries that are kept, and a null value
                // makes every split throw, so every side becomes "0".
                _Margin = value;
                try 
                {
                    TopMargin = _Margin.Split(' ')[0];
                }
                catch (Exception) 
                {
                    TopMargin = "0"; 
                }
                try
                {
                    BottomMargin = _Margin.Split(' ')[1];
                }
                catch (Exception)
                {
                    BottomMargin = "0"; 
                }
                try
                {
                    LeftMargin = _Margin.Split(' ')[2];
                }
                catch (Exception)
                {
                    LeftMargin = "0"; 
                }
                try
                {
                    RightMargin = _Margin.Split(' ')[3];
                }
                catch (Exception)
                {
                    RightMargin = "0"; 
                }
            }
        }

        /// <summary>
        /// to get botom Margin
        /// </summary>
        private string BottomMargin
        {
            get
            {
                return _bottomMargin;
            }
            set
            {
                _bottomMargin = value;
            }
        }

        /// <summary>
        /// to get Top Margin
        /// </summary>
        private string TopMargin
        {
            get
            {
                return _topMargin;
            }
            set
            {
                _topMargin = value;
            }
        }

        /// <summary>
        /// to get Left Margin
        /// </summary>
        private string LeftMargin
        {
            get
            {
                return _leftMargin;
            }
            set
            {
                _leftMargin = value;
            }
        }
        
        /// <summary>
        /// to get right Margin
        /// </summary>
        private string RightMargin
        {
            get
            {
                return _rightMargin;
            }
            set
            {
                _rightMargin = value;
            }
        }

        /// <summary>
        /// Render main logic
        /// </summary>
        /// <param name="writer"></param>
        public override void RenderControl(HtmlTextWriter writer)
        {
            if (!Visible)
            {
                return;
            }
            // Reads the page's ClientScript, so the control must sit on a Page when it renders.
            ClientScriptManager csm = Page.ClientScript;
            string postRef = csm.GetPostBackEventReference(this, String.Empty);
            // When both resource names are set, the resource text replaces any buttonName given
            // earlier and stays in the field after rendering.
            if (NameResourceFile != "" && NameResourceKey != "")
            {
                    buttonName = HttpContext.GetGlobalResourceObject(NameResourceFile, NameResourceKey).ToString();
            }
            // Attributes and styles queued here are applied to the next RenderBeginTag, which is
            // the table at the Table tag below, not to any cell.
            writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, Id);
            // Each side value gets "px" appended as it stands, so "5" renders as "5px" and an
            // empty entry renders as "px".
            writer.AddStyleAttribute(HtmlTextWriterStyle.MarginTop, TopMargin + "px");
            writer.AddStyleAttribute(HtmlTextWriterStyle.MarginBottom, BottomMargin + "px");
            writer.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, LeftMargin + "px");
            writer.AddStyleAttribute(HtmlTextWriterStyle.MarginRight, RightMargin + "px");
            // The table gets the full width before the switch below narrows buttonWidth for the
            // body cell.
            writer.AddStyleAttribute(HtmlTextWriterStyle.Width, buttonWidth);
            writer.AddAttribute("buttonName" , buttonName);         
            writer.AddStyleAttribute("border", "none");
            // Handlers are added only for an active status; tmponclick is written for every
            // status, so the handler text is present on disabled buttons too.
            if (string.Equals(buttonStatus, "active", StringComparison.OrdinalIgnoreCase))
            {
                writer.AddAttribute("onclick", onclick.ToString());
                writer.AddAttribute("onmouseover", "wizardButtonMouseOver()");
                writer.AddAttribute("onmouseout", "wizardButtonMouseOut()");
            }
            writer.AddAttribute("tmponclick", onclick.ToString());
            writer.AddAttribute("buttonType", buttonType);
            writer.AddAttribute("buttonStatus", buttonStatus);
            writer.AddStyleAttribute(HtmlTextWriterStyle.Cursor, "hand");
            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            // For each type, buttonWidth is narrowed before renderbtnBody runs, because the body
            // cell reads the field. For example, "normal" with "100px" parses 100, stores "92px",
            // and writes a 92px body between two 3px edge cells. The narrowed value is stored back
            // into the field, so a later render starts from it. "center" and "rightbuttonemptyend"
            // keep the width, and a type matching no case leaves an empty row.
            int currWidth = 0;
            switch (buttonType.ToLowerInvariant())
            {
                 case "left":
                    currWidth = int.Parse(buttonWidth.Replace("px", "")) - 3;
                    buttonWidth = currWidth.ToString() + "px" ;
                    rendebtnLeft(writer);
                    renderbtnBody(writer, buttonType.ToLower());
                    break;
                case "right":
                    currWidth = int.Parse(buttonWidth.Replace("px", "")) - 3; 
                    buttonWidth = currWidth.ToString() + "px"; 
                    renderbtnBody(writer, buttonType.ToLower());
                    renderbtnRight(writer);
                    break;
                case "rightend" :
                    currWidth = int.Parse(buttonWidth.Replace("px", "")) - 3; 
                    buttonWidth = currWidth.ToString() + "px" ;
                    renderbtnBody(writer, buttonType.ToLower());
                    renderbtnRightEnd(writer);
                    break;
                // Writes only the fixed 50px filler cell, with no body and no button text.
                case "rightbuttonemptyend" :
                    renderbtnRightEmptyEnd(writer);
                    break;
                case "rightendnoborder":
                    currWidth = int.Parse(buttonWidth.Replace("px", "")) - 3;
                    buttonWidth = currWidth.ToString() + "px";
                    renderbtnBody(writer, buttonType.ToLower());
                    renderbtnRightEndNoBorder(writer);
                    break;
                case "rightendnormal":
                    currWidth = int.Parse(buttonWidth.Replace("px", "")) - 8;
                    buttonWidth = currWidth.ToString() + "px";
                    rendebtnLeft(writer);
                    renderbtnBody(writer, buttonType.ToLower());
                    renderbtnRightEnd(writer);
                    break;
                // The left edge cell comes before the arrow and the body, so the arrow sits
                // between the edge and the text.
                case "leftarrow":
                    currWidth = int.Parse(buttonWidth.Replace("px", "")) - 20;
                    buttonWidth = currWidth.ToString() + "px";
                    rendebtnLeft(writer);
                    renderbtnLeftArrow(writer);
                    renderbtnBody(writer, buttonType.ToLower());
                    break;
                case "rightarrow":
                    currWidth = int.Parse(buttonWidth.Replace("px", "")) - 20;
                    buttonWidth = currWidth.ToString() + "px"; 
                    renderbtnBody(writer, buttonType.ToLower());
                    renderbtnRightArrow(writer);                    
                    break;
                // Subtracts 25 before writing the body, then the 20px arrow cell and the 9px end
                // cell.
                case "rightarrowend":
                    currWidth = int.Parse(buttonWidth.Replace("px", "")) - 25 ;
                    buttonWidth = currWidth.ToString() + "px"; 
                    renderbtnBody(writer, buttonType.ToLower());
                    renderbtnRightArrow(writer);
                    renderbtnRightEnd(writer);
                    break;
                case "center":
                    renderbtnBody(writer, buttonType.ToLower());
                    break;
                case "normal" :
                    currWidth = int.Parse(buttonWidth.Replace("px", "")) - 8;
                    buttonWidth = currWidth.ToString() + "px"; 
                    rendebtnLeft(writer);
                    renderbtnBody(writer, buttonType.ToLower());
                    renderbtnRight(writer);
                    break;
            }
            // The first call closes the row and the second closes the table, matching the two
            // begin tags above.
            writer.RenderEndTag();
            writer.RenderEndTag();
        }

        /// <summary>
        /// Writes the text cell using the current, possibly narrowed, buttonWidth with padding and
        /// margin zeroed. The class is "buttonRepeat_" plus the lowered status, and buttonName is
        /// written as the cell content as given.
        /// </summary>
        private void renderbtnBody(HtmlTextWriter writer, string buttonType)
        {
            writer.AddStyleAttribute(HtmlTextWriterStyle.Width, buttonWidth);
            writer.AddStyleAttribute("border", "none");
            writer.AddStyleAttribute("padding", "0");
            writer.AddStyleAttribute("margin", "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "buttonRepeat_" + buttonStatus);
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "WizbBn" + buttonName);
            writer.AddAttribute("custom", "buttonRepeat");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            writer.Write(buttonName);
            writer.RenderEndTag();
        }

        /// <summary>
        /// Fixed 3px left edge cell. The non-breaking space keeps the cell from being empty, and
        /// the class suffix follows the status.
        /// </summary>
        private void rendebtnLeft(HtmlTextWriter writer)
        {
            writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "3px");
            writer.AddStyleAttribute("border", "none");
            writer.AddStyleAttribute("padding", "0");
            writer.AddStyleAttribute("margin", "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "leftButton_" + buttonStatus);
            writer.AddAttribute("custom", "leftButton");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            writer.Write("&nbsp;");
            writer.RenderEndTag();
        }

        /// <summary>
        /// Fixed 20px left arrow cell, used only by the "leftarrow" type after the left edge cell.
        /// </summary>
        private void renderbtnLeftArrow(HtmlTextWriter writer)
        {
            writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "20px");
            writer.AddStyleAttribute("border", "none");
            writer.AddStyleAttribute("padding", "0");
            writer.AddStyleAttribute("margin", "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "leftButtonArrow_" + buttonStatus);
            writer.AddAttribute("custom", "leftButtonArrow");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            writer.Write("&nbsp;");
            writer.RenderEndTag();
        }

        /// <summary>
        /// Fixed 3px right edge cell, used by the "right" and "normal" types.
        /// </summary>
        private void renderbtnRight(HtmlTextWriter writer)
        {
            writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "3px");
            writer.AddStyleAttribute("border", "none");
            writer.AddStyleAttribute("padding", "0");
            writer.AddStyleAttribute("margin", "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "rightButton_" + buttonStatus);
            writer.AddAttribute("custom", "rightButton");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            writer.Write("&nbsp;");
            writer.RenderEndTag();
        }

        /// <summary>
        /// Fixed 9px closing cell, used by "rightend", "rightendnormal" and "rightarrowend".
        /// </summary>
        private void renderbtnRightEnd(HtmlTextWriter writer)
        {
            writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "9px");
            writer.AddStyleAttribute("border", "none");
            writer.AddStyleAttribute("padding", "0");
            writer.AddStyleAttribute("margin", "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "rightButtonEnd_" + buttonStatus);
            writer.AddAttribute("custom", "rightButtonEnd");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            writer.Write("&nbsp;");
            writer.RenderEndTag();
        }

        /// <summary>
        /// Fixed 50px filler with two non-breaking spaces. Its class has no status suffix, so it
        /// looks the same for every status.
        /// </summary>
        private void renderbtnRightEmptyEnd(HtmlTextWriter writer)
        {
            writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "50px");
            writer.AddStyleAttribute("border", "none");
            writer.AddStyleAttribute("padding", "0");
            writer.AddStyleAttribute("margin", "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "rightButtonEmptyEnd");
            writer.AddAttribute("custom", "rightButtonEmptyEnd");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            writer.Write("&nbsp;&nbsp;");
            writer.RenderEndTag();
        }

        /// <summary>
        /// Fixed 9px closing cell like renderbtnRightEnd, but with its own class prefix,
        /// "rightButtonEndNoBorder_".
        /// </summary>
        private void renderbtnRightEndNoBorder(HtmlTextWriter writer)
        {
            writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "9px");
            writer.AddStyleAttribute("border", "none");
            writer.AddStyleAttribute("padding", "0");
            writer.AddStyleAttribute("margin", "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "rightButtonEndNoBorder_" + buttonStatus);
            writer.AddAttribute("custom", "rightButtonEndNoBorder");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            writer.Write("&nbsp;");
            writer.RenderEndTag();
        }

        /// <summary>
        /// Fixed 20px right arrow cell, written after the body for "rightarrow" and
        /// "rightarrowend".
        /// </summary>
        private void renderbtnRightArrow(HtmlTextWriter writer)
        {
            writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "20px");
            writer.AddStyleAttribute("border", "none");
            writer.AddStyleAttribute("padding", "0");
            writer.AddStyleAttribute("margin", "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "rightButtonArrow_" + buttonStatus);
            writer.AddAttribute("custom", "rightButtonArrow");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            writer.Write("&nbsp;");
            writer.RenderEndTag();
        }
    }
}
