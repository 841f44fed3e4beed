/*
 * Answers an HTTP request by writing an HTML head that loads embedded scripts and a stylesheet,
 * then building a Page that holds a chart and a hidden input and rendering it straight into the
 * response after that head. ProcessRequest creates the chart in the chart1 field before calling
 * setupColumnchart, and the setup methods all write into chart1's plot area, so chart1 must exist
 * before any of them runs. setupBarchart and setupPiechart fill in fixed sample values labelled by
 * RangeGroup and also read MeasureFilter and _Effect, which are public fields that nothing in this
 * class sets. Since chart1 holds per-request state, IsReusable is false, so ASP.NET does not share
 * one instance across requests.
 */
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using Telerik.Web.UI.HtmlChart;
using Telerik.Web.UI;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{
    /// <summary>
    /// Summary description for ChartHandler
    /// </summary>
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.ChartHandler.js")]
    [ClientAjaxHandler("ChartHandler.sdk")]
    class ChartHandler : System.Web.IHttpHandler
    {
        /// <summary>
        /// Chart built for the current request; it stays null until ProcessRequest creates it, so
        /// calling a setup method earlier throws NullReferenceException.
        /// </summary>
        public RadHtmlChartInternal chart1 = null;
        /// <summary>
        /// Read only by setupPiechart: when it equals one of the three effect strings tested there,
        /// the middle slice is exploded; null or any other value leaves every slice in place.
        /// </summary>
        public string _Effect;
        /// <summary>
        /// Read by setupBarchart, where it must not be null: a value containing "instance"
        /// (case-sensitive, e.g. "instances") selects the counts 5, 4, 3, and anything else selects
        /// the minutes 60, 40, 20.
        /// </summary>
        public string MeasureFilter;
        /// <summary>
        /// Must not be null when the bar or pie setup runs; it is lower-cased there, "month" and
        /// "year" get named labels, and any other value gets labels numbered from the itemset
        /// argument.
        /// </summary>
        public string RangeGroup; // (day, week, month, year)
        /// <summary>
        /// False tells ASP.NET to create a fresh handler per request, which keeps one request's
        /// chart1 out of another.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

      

        /// <summary>
        /// Order matters here: the head markup goes out first, then the chart is created, named and
        /// given its series, and only then is the Page rendered into the same response.
        /// </summary>
        public void ProcessRequest(System.Web.HttpContext context)
        {
            // The Page acts only as a control container and a source of resource URLs;
            // RenderControl at the end writes its controls without any other page processing.
            Page p = new Page();
            chart1 = new RadHtmlChartInternal();
            // The same value becomes the chart ID prefix and the hidden input's value, which links
            // the two in the rendered output.
            string mainid = "43k5j3kl45j3k453k4l5345333";
            ScriptReference Telerikcore = new ScriptReference();
            ScriptReference Telerikcore2 = new ScriptReference();
            ScriptReference Telerikcore3 = new ScriptReference();
            ScriptReference Telerikcore4 = new ScriptReference();
            ScriptReference Telerikcore5 = new ScriptReference();
            ScriptReference Telerikcore6 = new ScriptReference();
            ScriptReference Telerikcore7 = new ScriptReference();
            ScriptReference Telerikcore8 = new ScriptReference();
            ScriptReference Telerikcore9 = new ScriptReference();
            // GetWebResourceUrl turns each embedded resource name into a URL served by the web
            // resource handler, so the names must match resources embedded in this assembly.
            Telerikcore.Path = p.ClientScript.GetWebResourceUrl(GetType(), "SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.Telerik.Core.js");
            Telerikcore2.Path = p.ClientScript.GetWebResourceUrl(GetType(), "SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.Telerik.html5.dataviz.js");
            Telerikcore3.Path = p.ClientScript.GetWebResourceUrl(GetType(), "SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.Telerik.jQuery.js"); 
            Telerikcore4.Path = p.ClientScript.GetWebResourceUrl(GetType(), "SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.Telerik.jQueryPlugins.js"); 
            Telerikcore5.Path = p.ClientScript.GetWebResourceUrl(GetType(), "SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.Telerik.RadHtmlChart.js"); 
            Telerikcore6.Path = p.ClientScript.GetWebResourceUrl(GetType(), "SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.ChartHandler.js"); 
            Telerikcore7.Path = p.ClientScript.GetWebResourceUrl(GetType(), "SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.Telerik.chart.css");
            Telerikcore8.Path = p.ClientScript.GetWebResourceUrl(GetType(), "SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.Telerik.jquerymain.js");
            Telerikcore9.Path = p.ClientScript.GetWebResourceUrl(GetType(), "SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.Telerik.MicrosoftAjax.js");

            // Tags are emitted in the order written below, not in variable order: MicrosoftAjax,
            // core, jQuery, plugins, jquerymain, dataviz, RadHtmlChart, then ChartHandler.js, so
            // the browser loads and runs them in that sequence.
            context.Response.Write("<head>");
            context.Response.Write("<script src=\""+Telerikcore9.Path+"\" type=\"text/javascript\"></script>");
            context.Response.Write("<script src=\"" + Telerikcore.Path + "\" type=\"text/javascript\"></script>");
            context.Response.Write("<script src=\"" + Telerikcore3.Path + "\" type=\"text/javascript\"></script>");
            context.Response.Write("<script src=\"" + Telerikcore4.Path + "\" type=\"text/javascript\"></script>");
            context.Response.Write("<script src=\"" + Telerikcore8.Path + "\" type=\"text/javascript\"></script>");
            context.Response.Write("<script src=\"" + Telerikcore2.Path + "\" type=\"text/javascript\"></script>");
            context.Response.Write("<script src=\"" + Telerikcore5.Path + "\" type=\"text/javascript\"></script>");
            context.Response.Write("<script src=\"" + Telerikcore6.Path + "\" type=\"text/javascript\"></script>");
            // The chart stylesheet is linked last, still inside the head.
            context.Response.Write("<link rel=\"stylesheet\" href=\"" + Telerikcore7.Path + "\" type=\"text/css\">");
            context.Response.Write("</head>");

            // With this false the chart does not register with a ScriptManager, so none is needed
            // on the Page; its scripts come from the head tags written above.
            chart1.RegisterWithScriptManager = false;

            // The chart's ID is mainid followed by "_chart1".
            chart1.ID = mainid + "_chart1";

            //set up the column chart
            setupColumnchart("month");
            // Hidden input whose value attribute carries mainid into the rendered HTML.
            HtmlGenericControlInternal hiddenid = new HtmlGenericControlInternal();
            hiddenid.TagName = "input";
            hiddenid.Attributes.Add("type", "hidden");
            hiddenid.ControlID = "mainid";
            hiddenid.Attributes.Add("value",mainid);

            GregorianCalendar gc = new GregorianCalendar(GregorianCalendarTypes.USEnglish);
            // weekNum is the week of the year of the date seven days back, with weeks starting on
            // Monday and week 1 being the first week with at least four days in the new year.
            int weekNum = gc.GetWeekOfYear(DateTime.Now.AddDays(-7.0), CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);

       
            // Controls render in the order added, so the chart markup comes before the hidden
            // input.
            p.Controls.Add(chart1);
            p.Controls.Add(hiddenid);

            p.ClientScript.RegisterClientScriptResource(this.GetType(),"SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.ChartHandler.js");
            ScriptManager.RegisterClientScriptResource(p, this.GetType(), "SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.ChartHandler.js");
            RadTreeView treeview1 = new RadTreeView();
            treeview1.RegisterWithScriptManager = false;
            treeview1.EnableEmbeddedScripts = false;


            treeview1.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n<Tree>\r\n" +
"\t   <Node Text=\"Desktop\" Expanded=\"True\" ToolTip=\"Desktop\" ImageUrl=\"~/TreeView/Img/Vista/desktop.png\">\r\n" +
"\t\t\t  <Node Text=\"Administrator\" ImageUrl=\"~/TreeView/Img/Vista/folder-personal.png\" Expanded=\"True\">\r\n" +
"\t\t\t\t\t <Node Text=\"AppData\" ImageUrl=\"~/TreeView/Img/Vista/folder.png\">\r\n" +
"\t\t\t\t\t\t   <Node Text=\"Microsoft\" ImageUrl=\"~/TreeView/Img/Vista/folder.png\"/>\r\n" +
"\t\t\t\t\t </Node>\r\n" +
"\t\t\t\t\t <Node Text=\"Contacts\" ImageUrl=\"~/TreeView/Img/Vista/folder-contacts.png\" />\r\n" +
"\t\t\t\t\t <Node Text=\"Downloads\" ImageUrl=\"~/TreeView/Img/Vista/folder-open.png\"/>\r\n" +
"\t\t\t\t\t <Node Text=\"Documents\" ImageUrl=\"~/TreeView/Img/Vista/folder-documents.png\" Selected=\"True\" />\r\n" +
"\t\t\t\t\t <Node Text=\"Favorites\" ImageUrl=\"~/TreeView/Img/Vista/folder-favorites.png\" >\r\n" +
"\t\t\t\t\t\t   <Node Text=\"Links\" ImageUrl=\"~/TreeView/Img/Vista/folder.png\"/>\r\n" +
"\t\t\t\t\t </Node>\r\n" +
"\t\t\t\t\t <Node Text=\"Music\" ImageUrl=\"~/TreeView/Img/Vista/folder-music.png\" />\r\n" +
"\t\t\t\t\t <Node Text=\"Pictures\" ImageUrl=\"~/TreeView/Img/Vista/folder-pictures.png\" />\r\n" +
"\t\t\t\t\t <Node Text=\"Saved Games\" ImageUrl=\"~/TreeView/Img/Vista/folder-open.png\" />\r\n" +
"\t\t\t\t\t <Node Text=\"Searches\" ImageUrl=\"~/TreeView/Img/Vista/searches.png\" >\r\n" +
"\t\t\t\t\t\t   <Node Text=\"History\" ImageUrl=\"~/TreeView/Img/Vista/folder.png\"/>\r\n" +
"\t\t\t\t\t </Node>\r\n" +
"\t\t\t\t\t <Node Text=\"Videos\" ImageUrl=\"~/TreeView/Img/Vista/folder-videos.png\" />\r\n" +
"\t\t\t  </Node>\r\n" +
"\t\t\t  <Node Text=\"Computer\" ToolTip=\"My Computer\" ImageUrl=\"~/TreeView/Img/Vista/computer.png\" Expanded=\"True\" >\r\n" +
"\t\t\t\t\t <Node Text=\"WebServer (\\\\10.0.0.80) (W:)\" ImageUrl=\"~/TreeView/Img/Vista/network-drive.png\" />\r\n" +
"\t\t\t\t\t <Node Text=\"Local Disk (C:)\" ImageUrl=\"~/TreeView/Img/Vista/system-drive.png\" Expanded=\"True\" >\r\n" +
"\t\t\t\t\t\t   <Node Text=\"inetpub\" ImageUrl=\"~/TreeView/Img/Vista/folder.png\" Expanded=\"True\">\r\n" +
"\t\t\t\t\t\t\t\t  <Node Text=\"AdminScripts\" ImageUrl=\"~/TreeView/Img/Vista/folder.png\"></Node>\r\n" +
"\t\t\t\t\t\t   </Node>\r\n" +
"\t\t\t\t\t </Node>\r\n" +
"\t\t\t  </Node>\r\n" +
"\t   </Node>\r\n" +
"</Tree>\r\n");




            // Writes the Page's controls as HTML directly into the response output, after the head
            // markup already written.
            p.RenderControl(new HtmlTextWriter(context.Response.Output));

        }




        /// <summary>
        /// Adds one column series named name1 whose Y values come from the field named data in
        /// whatever data source the chart is bound to.
        /// </summary>
        public void setupColumnchart(string itemset)
        {
            ColumnSeries serie1 = new ColumnSeries();
            serie1.DataFieldY = "data";
            serie1.Name = "name1";
            this.chart1.PlotArea.Series.Add(serie1);
        }

        /// <summary>
        /// Adds three bars of fixed values with three matching X-axis labels; needs chart1,
        /// MeasureFilter and RangeGroup to be set beforehand.
        /// </summary>
        public void setupBarchart(string itemset)
        {
            int wfcount1 = 5;
            int wfcount2 = 4;
            int wfcount3 = 3;

            int wfminutes1 = 60;
            int wfminutes2 = 40;
            int wfminutes3 = 20;
            
            BarSeries serie1 = new BarSeries();
            if (this.MeasureFilter.Contains("instance"))
            {
                serie1.Items.Add(wfcount1);
                serie1.Items.Add(wfcount2);
                serie1.Items.Add(wfcount3);
            }
            else
            {
                serie1.Items.Add(wfminutes1);
                serie1.Items.Add(wfminutes2);
                serie1.Items.Add(wfminutes3);
            }

            // Labels and tooltips are hidden, so only the bar lengths show.
            serie1.LabelsAppearance.Visible = false;
            serie1.TooltipsAppearance.Visible = false;

            // Lower-casing is written back to the field, so "Month" becomes "month" here and stays
            // lower-case for later calls.
            this.RangeGroup = this.RangeGroup.ToLower();

            // Any range other than month or year gets numbered labels, e.g. itemset "Week" gives
            // "Week 1", "Week 2", "Week 3".
            if (RangeGroup != "month" && RangeGroup != "year")
            {
                //should ws happen everything but month and year   -- (day, week)
                this.chart1.PlotArea.XAxis.Items.Add(new AxisItem(itemset + " 1"));
                this.chart1.PlotArea.XAxis.Items.Add(new AxisItem(itemset + " 2"));
                this.chart1.PlotArea.XAxis.Items.Add(new AxisItem(itemset + " 3"));
            }
            else
            {


                // Only "month" or "year" can reach this switch, and each case adds exactly three
                // labels to match the three bars.
                switch (this.RangeGroup)
                {
                    case "month":
                        this.chart1.PlotArea.XAxis.Items.Add(new AxisItem("October"));
                        this.chart1.PlotArea.XAxis.Items.Add(new AxisItem("November"));
                        this.chart1.PlotArea.XAxis.Items.Add(new AxisItem("December"));
                        break;

                    case "year":
                        // Labels are the previous, current and next year by the server clock.
                        this.chart1.PlotArea.XAxis.Items.Add(new AxisItem((DateTime.Now.AddYears(-1)).Year.ToString()));
                        this.chart1.PlotArea.XAxis.Items.Add(new AxisItem((DateTime.Now).Year.ToString()));
                        this.chart1.PlotArea.XAxis.Items.Add(new AxisItem((DateTime.Now.AddYears(1)).Year.ToString()));
                        break;
                }





            }






            // The series goes in after the axis labels, and its three items pair with them in
            // order.
            this.chart1.PlotArea.Series.Add(serie1);
        }

        /// <summary>
        /// Builds a three-row table of name, value and explode flag, binds it to chart1, then adds
        /// a pie series whose fields point at those columns; needs chart1 and RangeGroup set
        /// beforehand.
        /// </summary>
        public void setupPiechart(string itemset)
        {
   

            // Columns are added by name only, so they are string columns and the numbers and flags
            // stored below are kept as their text form, e.g. 5 as "5".
            DataTable subRevenues = new DataTable();

        
            subRevenues.Columns.Add("Name");
            subRevenues.Columns.Add("Value");
            subRevenues.Columns.Add("explode");



            // Same lower-casing and range split as in setupBarchart, written back to the field.
            this.RangeGroup = this.RangeGroup.ToLower();
            if (RangeGroup != "month" && RangeGroup != "year")
            {
                //should ws happen everything but month and year   -- (day, week)
                DataRow row = subRevenues.NewRow();
                row["Name"] = itemset + " 1";
                row["Value"] = 5;
                row["explode"] = false;

                subRevenues.Rows.Add(row);


                DataRow row2 = subRevenues.NewRow();
                row2["Name"] = itemset + " 2";
                row2["Value"] = 6;
                // True only when _Effect matches one of the three effect strings; the first and
                // third rows are never exploded.
                row2["explode"] = (this._Effect == "explodeandfade" || this._Effect == "expodeandfade" || this._Effect == "explode" ? true : false); ;

                subRevenues.Rows.Add(row2);


                DataRow row3 = subRevenues.NewRow();
                row3["Name"] = itemset + " 3";
                row3["Value"] = 3;
                row3["explode"] = false;
                subRevenues.Rows.Add(row3);
            }
            else
            {
               

                // Each case adds three rows with the values 5, 6, 3, and only the middle row can
                // be exploded.
                switch (this.RangeGroup)
                {
                    case "month":
                        DataRow octrow = subRevenues.NewRow();
                        octrow["Name"] = "October";
                        octrow["Value"] = 5;
                        octrow["explode"] = false;
                        subRevenues.Rows.Add(octrow);

                        DataRow monrow = subRevenues.NewRow();
                        monrow["Name"] = "November";
                        monrow["Value"] = 6; 
                        monrow["explode"] = (this._Effect == "explodeandfade" || this._Effect == "expodeandfade" || this._Effect == "explode" ? true : false); ;                       
                        subRevenues.Rows.Add(monrow);

                        DataRow decrow = subRevenues.NewRow();
                        decrow["Name"] = "December";
                        decrow["Value"] = 3;
                        decrow["explode"] = false;
                        subRevenues.Rows.Add(decrow);
                        break;

                    case "year":
                        DataRow prevyearrow = subRevenues.NewRow();
                        // Slice names are the previous, current and next year by the server clock.
                        prevyearrow["Name"] = (DateTime.Now.AddYears(-1)).Year.ToString();
                        prevyearrow["Value"] = 5;
                        prevyearrow["explode"] = false;
                        subRevenues.Rows.Add(prevyearrow);

                        DataRow currentyearrow = subRevenues.NewRow();
                        currentyearrow["Name"] = (DateTime.Now).Year.ToString();
                        currentyearrow["Value"] = 6;
                        currentyearrow["explode"] = (this._Effect == "explodeandfade" || this._Effect == "expodeandfade" || this._Effect == "explode" ? true : false); ;

                        subRevenues.Rows.Add(currentyearrow);

                        DataRow futureyearrow = subRevenues.NewRow();
                        futureyearrow["Name"] = (DateTime.Now.AddYears(1)).Year.ToString();
                        futureyearrow["Value"] = 3;
                        futureyearrow["explode"] = false;
                        subRevenues.Rows.Add(futureyearrow);


                        break;
                }





            }




            // The table is bound before the pie series is added.
            chart1.DataSource = subRevenues;
            chart1.DataBind();










            // DataFieldY, the label field and ExplodeField name the table's columns, so renaming a
            // column above without changing these breaks the mapping.
            PieSeries serie1 = new PieSeries();
            serie1.DataFieldY = "Value";
            serie1.LabelsAppearance.DataField = "Name";
            serie1.ExplodeField = "explode";

            serie1.LabelsAppearance.Visible = true;
            serie1.TooltipsAppearance.Visible = false;

            this.chart1.PlotArea.Series.Add(serie1);
        }

    }
}
