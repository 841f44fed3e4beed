/*
 * Builds plain HTML that copies the markup and class names of a Telerik RadGrid, with no data
 * binding involved. The header row comes from the column names, and the body gets one row per
 * hashtable of cell values, or a single watermark row when an empty grid is requested. A hashtable
 * keyed by column name or "(All)" decides which columns show. The result is a div holding the
 * table, an optional footer pager and a hidden client-state input.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using SourceCode.Forms.Controls.Web.ControlPack.Common.Properties;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.Shared.Helpers;
using SourceCode.Forms.Utilities;
using SourceCode.HostClientAPI;
using SourceCode.SmartObjects.Client;
using SourceCode.Forms.Controls.Web;
using SourceCode.Forms.Authoring.ViewControls;
using SourceCode.Forms.Authoring.Views;
using SourceCode.Forms.Client;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{
    internal class GridUtility
    {
        /// <summary>
        /// Each name in columns is a header cell and also the key read from every row hashtable, so
        /// both must use the same spelling. A column shows only when its visiblecolumns value, or
        /// the value under "(All)", is the string "visible". Any other value or a missing key hides
        /// it. classiden is only passed on to the footer pager.
        /// </summary>
        public static Control ManualGridCreate(string Id, string[] columns, Hashtable[] dummydata, Hashtable visiblecolumns, bool usepaging, bool tempEmpty = false, int classiden = 1, bool IsWorkflowReferenceExpand = false)
        {
            // Because this stays empty, every "radgrid" + classname + "-..." class comes out as
            // plain "radgrid-...", for example "radgrid-tableMain".
            string classname = string.Empty;

            var globaldiv = new HtmlGenericControlInternal();
            globaldiv.Attributes.Add("id", Id);
            globaldiv.Attributes.Add("class", "RadGrid RadGrid_Default radgrid" + classname + "-tableMain " + Id);
            globaldiv.Attributes.Add("style", "border-style:None;width:100%;");
            globaldiv.TagName = "div";

            var genericTable = new HtmlGenericControlInternal();
            genericTable.TagName = "table";
            genericTable.Attributes.Add("id", Id + "_Table");
            genericTable.Attributes.Add("class", "rgMasterTable radgrid" + classname + "-tableMain TempTable");
            genericTable.Attributes.Add("style", "table-layout: fixed; empty-cells:show; border-bottom-width:0px;");

            var genericThead = new HtmlGenericControlInternal();
            genericThead.TagName = "thead";

            var genericTr = new HtmlGenericControlInternal();
            genericTr.TagName = "tr";

            for (int i = 0; i < columns.Length; i++)
            {
                var genericTh = new HtmlGenericControlInternal();
                genericTh.TagName = "th";

                genericTh.Attributes.Add("scope", "col");
                // The extra expandTH class goes only on a header whose name is a single space, and
                // only when IsWorkflowReferenceExpand is true.
                genericTh.Attributes.Add("class", "radgrid" + classname + "-gridheader radgrid" + classname + "-grid-column-header-cell radgrid" + classname + "-grid-column-headers-wrapper radgrid" + classname + "-grid-column-header-cell-wrapper theme-entry radgrid" + classname + "-grid radgrid" + classname + "-grid-column-header-text rgHeader " + (IsWorkflowReferenceExpand && columns[i] == " " ? " expandTH" : ""));


                genericTh.InnerHtml = columns[i];

                // The header is hidden unless "(All)" or its own key maps to "visible". For
                // example, with {"B": "visible"}, column "A" gets display:none and "B" stays
                // shown.
                if (!("visible".Equals(visiblecolumns["(All)"]) || "visible".Equals(visiblecolumns[columns[i]])))
                {
                    genericTh.Attributes.Add("style", "display:none;");
                }

                genericTr.Controls.Add(genericTh);
            }
            genericThead.Controls.Add(genericTr);

            int row = 0;

            var genericTbody = new HtmlGenericControlInternal();
            genericTbody.TagName = "tbody";

            foreach (Hashtable table in dummydata)
            {
                // The placeholder row is emitted inside the loop and the loop then breaks. It
                // therefore appears only when dummydata has at least one element, and the contents
                // of that element are ignored.
                if (tempEmpty)
                {
                    var norecordrow = new HtmlGenericControlInternal();
                    norecordrow.TagName = "tr";
                    norecordrow.Attributes.Add("class", "rgNoRecords");

                    var norecordcol = new HtmlGenericControlInternal();
                    norecordcol.TagName = "td";
                    norecordcol.Page = new Page();
                    norecordcol.Attributes.Add("style", "text-align:left;");

                    var norecordcoldiv = new HtmlGenericControlInternal();
                    norecordcoldiv.TagName = "div";
                    norecordcoldiv.Page = new Page();
                    norecordcoldiv.InnerHtml = ReportingCommon.GridWaterMark;

                    // Counts the visible columns so the watermark cell spans exactly those. For
                    // columns {"A","B","C"} with "A" and "C" set to "visible", colspan is 2. If
                    // "(All)" is "visible", the first pass sets the count to columns.Length, which
                    // is 3, and stops.
                    int totalvisible = 0;
                    foreach (string s in columns)
                    {
                        if ("visible" != (string)visiblecolumns["(All)"])
                        {
                            if ("visible".Equals(visiblecolumns[s]))
                            {
                                totalvisible += 1;
                            }
                        }
                        else
                        {
                            totalvisible = columns.Length;
                            break;
                        }
                    }
                    norecordcol.Attributes.Add("colspan", (totalvisible).ToString());

                    norecordcol.Controls.Add(norecordcoldiv);
                    norecordrow.Controls.Add(norecordcol);
                    genericTbody.Controls.Add(norecordrow);
                    break;
                }

                var genericTdrow = new HtmlGenericControlInternal();
                genericTdrow.TagName = "tr";

                // Rows alternate by index: row 0 gets rowLayout, row 1 gets altrowLayout, row 2
                // gets rowLayout again.
                if (row % 2 != 0)
                {
                    genericTdrow.Attributes.Add("class", "rgRow radgrid" + classname + "-altrowLayout");
                }
                else
                {
                    genericTdrow.Attributes.Add("class", "rgRow radgrid" + classname + "-rowLayout");
                }

                // Ids follow the pattern Id + "_Table__" + index. With Id "g", the third row is
                // "g_Table__2".
                genericTdrow.Attributes.Add("id", Id + "_Table" + "__" + row);

                foreach (string s in columns)
                {
                    var td = new HtmlGenericControlInternal();
                    td.TagName = "td";
                    // Giving the detached cell a new Page makes ClientScript available for the
                    // resource URL below, even though the cell is not yet in a page's control
                    // tree.
                    td.Page = new Page();

                    string flowview = td.Page.ClientScript.GetWebResourceUrl(typeof(viewFlowLinkTemplate), "SourceCode.Forms.Controls.Web.ControlPack.Reporting.WorkflowInstancesGrid.Resources.Style.viewworkflow.gif");

                    // The cell value "View" is replaced by an image pointing at the embedded
                    // workflow-view icon. Any other value is written as raw HTML.
                    if ("View".Equals(table[s]))
                    {
                        td.InnerHtml = "<img  src=\"" + flowview + "\" \\>";
                    }
                    else
                    {
                        // A missing key gives null and an empty cell. A value that is not a string
                        // throws InvalidCastException.
                        td.InnerHtml = (string)table[s];
                    }

                    // Cells use the same visibility rule as the headers, so hidden columns stay
                    // aligned across rows.
                    if ("visible" != (string)visiblecolumns["(All)"])
                    {
                        if ("visible" != (string)visiblecolumns[s])
                        {
                            td.Attributes.Add("style", "display:none;");
                        }
                    }
                    genericTdrow.Controls.Add(td);
                }
                genericTbody.Controls.Add(genericTdrow);
                row += 1;
            }
            genericTable.Controls.Add(genericThead);
            genericTable.Controls.Add(genericTbody);

            // The pager is always constructed, but it is only added to the output in the paging,
            // non-empty case below.
            var footPagerControl = new footPager(Id, Id, "test1", true, classiden);

            globaldiv.Controls.Add(genericTable);


            // In the other branches, Attributes.Add with the key "style" replaces the table style
            // set at creation. This switches to width 100% with a 1px bottom border, because no
            // pager sits under the table.
            if (usepaging && !tempEmpty)
            {
                footPagerControl.InstantiateIn(globaldiv);
            }
            else if (!usepaging && !tempEmpty)
            {
                genericTable.Attributes.Add("style", "width:100%;table-layout:fixed !important;empty-cells:show; border-bottom-width:1px;");
            }
            else if (tempEmpty)
            {
                genericTable.Attributes.Add("style", "width:100%;table-layout:fixed !important;empty-cells:show; border-bottom-width:1px;");
            }
            else
            {
                genericTable.Attributes.Add("style", "width:100%;table-layout:auto !important;empty-cells:show; border-bottom-width:1px;");
            }

            // The hidden input goes last, after the table and any pager, and carries Id +
            // "_ClientState" as both id and name.
            var state = new HtmlGenericControlInternal();
            state.TagName = "input";
            state.Attributes.Add("id", Id + "_ClientState");
            state.Attributes.Add("type", "hidden");
            state.Attributes.Add("name", Id + "_ClientState");

            globaldiv.Controls.Add(state);

            return globaldiv;
        }
    }
}
