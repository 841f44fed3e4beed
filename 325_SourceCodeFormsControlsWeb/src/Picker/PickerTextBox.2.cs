/*
 * Builds the HTML for a picker's input area as a string and emits it through the Literal base
 * class. RenderControl writes the outer div into a StringWriter. RenderTextBox fills the input
 * body, using RenderPlaceholders for the top, middle and bottom rows and RenderImageButton for the
 * side buttons. The finished string is stored in Text, and Literal writes it out. Most layout
 * choices branch on the parent Picker's IsRuntimeSearchModalPicker flag, which picks a reduced
 * variant with an add button and no side buttons. ParentPicker is read throughout, so it must be
 * set before rendering.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.Framework;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.Properties;


namespace SourceCode.Forms.Controls.Web.Picker
{
    #region Picker Text Box
    public class PickerTextBox : Literal, IControlInternal
    {        
        private string _controlID = "";

        public PickerTextBox(Picker parent) 
        {
            ParentPicker = parent;
            // A new text box starts out enabled.
            IsEnabled = true;
        }

        public string ControlID 
        {
            get 
            {
                return _controlID;
            }
            set 
            {
                // Setting ControlID also sets ID to the same value.
                this.ID = value;
                _controlID = value;
            }
        }
        public bool IsEnabled { get; set; }
        public Picker ParentPicker { get; set; }
        public short TabIndex { get; set; }

        /// <summary>
        /// UniqueID and ClientID both return ControlID unchanged, so no naming-container prefix is
        /// added to it. The id written in the markup is exactly the assigned ControlID.
        /// </summary>
        public override string UniqueID
        {
            get
            {
                return _controlID;
            }
        }

        public override string ClientID
        {
            get
            {
                return _controlID;
            }
        }

        public override void RenderControl(HtmlTextWriter writer)
        {
            Picker parent = ParentPicker;

            // Because Literal writes its Text, the markup is first built in memory and assigned to
            // Text. Both writers are disposed before base.RenderControl runs.
            using (var imgWriter = new StringWriter())
            {
                using (var htmlWriter = new HtmlTextWriter(imgWriter))
                {
                    // The modal variant opens a ps-choice-wrapper div and a button div. The button
                    // div is closed right after the add button, but the wrapper stays open until
                    // the extra end tag below.
                    if (parent.IsRuntimeSearchModalPicker)
                    {
                        htmlWriter.AddAttribute("class", "ps-choice-wrapper");
                        htmlWriter.RenderBeginTag("div");
                        htmlWriter.AddAttribute("class", "ps-choice-button");
                        htmlWriter.RenderBeginTag("div");
                        RenderAddButton(htmlWriter);
                        htmlWriter.RenderEndTag();
                    }

                    // HtmlTextWriter collects attributes until the next RenderBeginTag. The id,
                    // class, style and data- attributes written from here on therefore all land on
                    // the div opened after them, and any AddAttribute must come before its tag.
                    htmlWriter.AddAttribute("id", ControlID);
                    htmlWriter.AddAttribute("class", "picker");

                    StringBuilder style = new StringBuilder();
                    // The style is only set in designer state. A visible picker with Width 200px
                    // gets "width:200px;"; a hidden one gets "width:200px;display: none;". At
                    // runtime no style attribute is written.
                    if (parent.CurrentState == ControlState.Designer)
                    {
                        style.AppendFormat("width:{0};", parent.Width.ToString());
                        if (!parent.IsVisible)
                        {
                            style.Append("display: none;");
                        }
                    }

                    if (style.Length > 0)
                    {
                        htmlWriter.AddAttribute("style", style.ToString());
                    }

                    // Localized menu texts and validation messages are taken from the
                    // PickerRuntimeSearch resource class and written as data- attributes.
                    htmlWriter.AddAttribute("data-MenuResource_SearchText", Properties.PickerRuntimeSearch.MenuResource_SearchText);
                    htmlWriter.AddAttribute("data-MenuResource_SearchDescription", Properties.PickerRuntimeSearch.MenuResource_SearchDescription);
                    htmlWriter.AddAttribute("data-MenuResource_NoMatchText", Properties.PickerRuntimeSearch.MenuResource_NoMatchText);
                    htmlWriter.AddAttribute("data-MenuResource_NoMatchDescription", Properties.PickerRuntimeSearch.MenuResource_NoMatchDescription);
                    htmlWriter.AddAttribute("data-MenuResource_RemoveText", Properties.PickerRuntimeSearch.MenuResource_RemoveText);
                    htmlWriter.AddAttribute("data-MenuResource_RemoveDescription", Properties.PickerRuntimeSearch.MenuResource_RemoveDescription);
                    htmlWriter.AddAttribute("data-noMultiValidationMessage", Properties.PickerRuntimeSearch.noMultiValidationMessage);
                    htmlWriter.AddAttribute("data-unresolvedElementValidationMessage", Properties.PickerRuntimeSearch.unresolvedElementValidationMessage);
                    htmlWriter.AddAttribute("data-ajaxExecutionFailedValidationMessage", Properties.PickerRuntimeSearch.ajaxExecutionFailedValidationMessage);

                    htmlWriter.RenderBeginTag("div");
                    RenderTextBox(htmlWriter);

                    // In the modal variant both the picker div and the ps-choice-wrapper are still
                    // open at this point, so this extra end tag keeps the markup balanced.
                    if (parent.IsRuntimeSearchModalPicker)
                    {
                        htmlWriter.RenderEndTag();
                    }

                    htmlWriter.RenderEndTag();

                    // Text is replaced on every render, so markup from an earlier render never
                    // carries over.
                    this.Text = imgWriter.ToString();
                }
            }

            base.RenderControl(writer);
        }

        private void RenderTextBox(HtmlTextWriter hr)
        {
            Picker parent = ParentPicker;
            string toolTip = parent.Tooltip;

            // The modal variant uses a fixed data-maxrows of 3 and hides the buttons. It never
            // adds the disabled or read-only classes.
            if (parent.IsRuntimeSearchModalPicker)
            {
                hr.AddAttribute("class", "input-control select-box picker-input hide-buttons");
                hr.AddAttribute("data-maxrows", "3");
            }
            else
            {
                // " disabled" is added when either the picker or its parent is not enabled, and "
                // read-only" when either one is read-only. For example, IsEnabled true,
                // IsParentEnabled false and both read-only flags false gives the class list ending
                // "double-buttons disabled".
                hr.AddAttribute("class", "input-control select-box lookup-box picker-input double-buttons" +
                                         (parent.IsEnabled && parent.IsParentEnabled ? "" : " disabled") +
                                         (!parent.IsReadOnly && !parent.IsParentReadOnly ? "" : " read-only"));
                hr.AddAttribute("data-maxrows", parent.MaxRows.ToString());
            }

            // A title attribute is only written when the tooltip is neither null nor empty.
            if (toolTip != null && toolTip != string.Empty)
            {
                hr.AddAttribute("title", toolTip);
            }

            hr.RenderBeginTag("div");
            //outer wrapper start
            hr.AddAttribute("class", "styling-outer-wrapper");
            // The outer wrapper height is Height.Value minus 2, always written in px whatever the
            // unit of Height; a Height of 24px gives "height: 22px".
            hr.AddAttribute("style", String.Format("height: {0}px", parent.Height.Value - 2));
            hr.RenderBeginTag("div");
            //middle
            hr.AddAttribute("class", "input-control-body styling-left styling-inner-wrapper");
            hr.RenderBeginTag("div");
            // Three rows are written: "t", "m" and "b". Only the middle row gets a callback to
            // fill its center cell.
            RenderPlaceholders(hr, "t");
            RenderPlaceholders(hr, "m", (w =>
                                             {
                                                 //input-control-wrapper OUTER
                                                 hr.AddAttribute("class", "input-control-wrapper");
                                                 hr.RenderBeginTag("div");

                                                 if (parent != null) {
                                                     // In the modal variant the watermark div comes
                                                     // before the editable area; otherwise it is written
                                                     // after it, further below.
                                                     if (parent.IsRuntimeSearchModalPicker)
                                                     {
                                                         hr.AddAttribute("class", "input-control-watermark");
                                                         hr.AddAttribute("style", "display: block");
                                                         hr.RenderBeginTag("div");
                                                         hr.Write(parent.WaterMarkText);
                                                         hr.RenderEndTag();
                                                     }
                                                 }
                                                 
                                                 hr.AddAttribute("role", "textbox");
                                                 hr.AddAttribute("contenteditable", "true");
                                                 hr.AddAttribute("class", "editable-area input-control styling-font");

                                                 // The modal editable area has tabindex -1 and a
                                                 // word-wrapping, scrolling style. Otherwise the
                                                 // tabindex comes from the parent, and the height is
                                                 // Height.Value minus 5 in the parent's own unit, so
                                                 // 24px gives "height: 19px".
                                                 if (parent.IsRuntimeSearchModalPicker)
                                                 {
                                                    hr.AddAttribute("style", "word-wrap: break-word; overflow-y:auto;");
                                                     hr.AddAttribute("tabindex", "-1");
                                                 }
                                                 else
                                                 {
                                                     Unit editableAreaHeight = new Unit(parent.Height.Value - 5, parent.Height.Type);
                                                     hr.AddAttribute("tabindex", parent.TabIndex.ToString());
                                                     hr.AddAttribute("style", "height: " + editableAreaHeight);
                                                 }

                                                 hr.RenderBeginTag("div");
                                                 // A non-breaking space is the editable div's only
                                                 // content.
                                                 hr.Write("&nbsp;");
                                                 hr.RenderEndTag();

                                                 if (parent != null)
                                                 {
                                                     if (!parent.IsRuntimeSearchModalPicker)
                                                     {
                                                         hr.AddAttribute("class", "input-control-watermark");
                                                         hr.AddAttribute("style", "display: block");
                                                         hr.RenderBeginTag("div");
                                                         hr.Write(parent.WaterMarkText);
                                                         hr.RenderEndTag();
                                                     }
                                                 }
                                                 //input-control-wrapper OUTER 
                                                 hr.RenderEndTag();
                                             }
                                    ));
            RenderPlaceholders(hr, "b");
            //middle
            hr.RenderEndTag();
            // The modal variant writes a bare div in place of the button column. Both branches
            // then leave exactly one div open for the shared end tag below.
            if (parent.IsRuntimeSearchModalPicker)
            {
                hr.RenderBeginTag("div");
            } else
            {
            hr.AddAttribute("class", "input-control-buttons styling-right styling-inner-wrapper");
            hr.RenderBeginTag("div");
            // The resolve and search buttons both take the parent's TabIndex.
            RenderImageButton(hr, "picker-resolve border-left-only", Properties.PickerRuntimeSearch.ResolveButtonTooltip, parent.TabIndex.ToString());
            RenderImageButton(hr, "picker-search border-left-only", Properties.PickerRuntimeSearch.SearchButtonTooltip, parent.TabIndex.ToString());
            }

            // The three end tags close, in order, the button column, the styling-outer-wrapper
            // div, and the input-control div opened before it.
            hr.RenderEndTag();
            //outer wrapper end
            hr.RenderEndTag();
            hr.RenderEndTag();
        }
        
        /// <summary>
        /// The markup is an anchor holding an unstyled span around an empty span. The image-button
        /// class lands on the inner span because its AddAttribute comes after the outer span has
        /// already begun.
        /// </summary>
        private void RenderImageButton(HtmlTextWriter hr, string className, string tooltip, string tabindex)
        {
            hr.AddAttribute("class", className);
            hr.AddAttribute("title", tooltip);
            hr.AddAttribute("tabindex", tabindex);
            hr.AddAttribute("href", "javascript:void(0);");
            hr.RenderBeginTag("a");

            hr.RenderBeginTag("span");
            hr.AddAttribute("class", "image-button");
            hr.RenderBeginTag("span");
            hr.RenderEndTag();
            hr.RenderEndTag();

            hr.RenderEndTag();
        }

        /// <summary>
        /// Unlike RenderImageButton, this writes visible text inside the outer span, before an
        /// empty inner span, and sets no tabindex.
        /// </summary>
        private void RenderButton(HtmlTextWriter hr, string className, string text, string tooltip)
        {
            hr.AddAttribute("class", className);
            hr.AddAttribute("title", tooltip);
            hr.AddAttribute("href", "javascript:void(0);");
            hr.RenderBeginTag("a");

            hr.RenderBeginTag("span");
            hr.Write(text);
            hr.RenderBeginTag("span");
            hr.RenderEndTag();
            hr.RenderEndTag();

            hr.RenderEndTag();
        }

        /// <summary>
        /// The add button is an anchor whose visible text and title both come from the
        /// PickerRuntimeSearch resources.
        /// </summary>
        private void RenderAddButton(HtmlTextWriter hr)
        {
            hr.AddAttribute("class", "SFC SourceCode-Forms-Controls-Web-Button picker-add");
            hr.AddAttribute("href", "javascript:void(0);");
            hr.AddAttribute("title", Properties.PickerRuntimeSearch.AddButtonTooltip);
            hr.RenderBeginTag("a");
            hr.Write(Properties.PickerRuntimeSearch.AddButtonText);
            hr.RenderEndTag();
        }

        /// <summary>
        /// Writes one row div with three cells, named from current: "m" gives input-control-m
        /// containing input-control-m-l, input-control-m-c and input-control-m-r. The left and
        /// right cells are always empty.
        /// </summary>
        private void RenderPlaceholders(HtmlTextWriter hr, string current, Action<HtmlTextWriter> centerCallback = null)
        {

            hr.AddAttribute("class", string.Format("input-control-{0}", current));
            hr.RenderBeginTag("div");
            hr.AddAttribute("class", string.Format("input-control-{0}-l", current));
            hr.RenderBeginTag("div");
            hr.RenderEndTag();
            Picker parent = ParentPicker;

            // The row name is compared case-insensitively. Both branches set the same class; only
            // a non-modal middle row also gets a height of Height.Value minus 5 in the parent's
            // unit.
            if (current.Equals("m", StringComparison.OrdinalIgnoreCase))
            {
                
                hr.AddAttribute("class", string.Format("input-control-{0}-c", current));
                if (!parent.IsRuntimeSearchModalPicker) { 
                    Unit middleHeight = new Unit(parent.Height.Value - 5, parent.Height.Type);
                    hr.AddAttribute("style", "height: " + middleHeight);
                }
            }
            else
            {
                hr.AddAttribute("class", string.Format("input-control-{0}-c", current));
            }
            hr.RenderBeginTag("div");
            // The callback runs while the center cell is open and gets the same writer, so
            // whatever it writes becomes that cell's content. When no callback is given, the cell
            // stays empty.
            if (centerCallback != null) centerCallback(hr);
            hr.RenderEndTag();

            hr.AddAttribute("class", string.Format("input-control-{0}-r", current));
            hr.RenderBeginTag("div");
            hr.RenderEndTag();
            hr.RenderEndTag();
        }

    }
    #endregion
}
