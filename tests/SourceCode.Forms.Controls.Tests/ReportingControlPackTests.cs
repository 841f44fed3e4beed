using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Web;
using System.Web.Configuration;
using System.Web.UI;
using SourceCode.Forms.Controls.Web.ControlPack.Reporting.WorkflowInstancesGrid;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Utilities;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Management;
using Xunit;
using StyleCollection = SourceCode.Forms.Client.Styling.StyleCollection;

namespace SourceCode.Forms.Controls.Tests
{
    /// <summary>
    /// The reporting control pack (076): its grids and charts made and rendered as the forms runtime does, and its grid
    /// handlers reached through the controls' Ajax module, up to the host server they query.
    /// </summary>
    [Collection("BundleOrdering")]
    public class ReportingControlPackTests
    {
        private static readonly Assembly Reporting = typeof(WorkflowInstancesGrid).Assembly;

        /// <summary>
        /// The forms runtime site's setting the grids' pager reads (its Web.config): under Mono the web configuration
        /// holds the application settings once a page exists, so the setting is placed there.
        /// </summary>
        private static void SiteSettings()
        {
            new Page();
            NameValueCollection settings = WebConfigurationManager.AppSettings;
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, false);
            settings["SmartObject.RuntimeListViewRowCount"] = "true";
        }

        private static string Render(Type type, ControlState state, Dictionary<string, string> properties)
        {
            Assert.NotNull(ControlResourceHandler.Instance);
            SiteSettings();
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            IControl control;
            try
            {
                control = (IControl)Activator.CreateInstance(type);
            }
            finally
            {
                HttpContext.Current = null;
            }
            control.State = state;
            control.Styles = StyleCollection.FromXml("<Styles><Style IsDefault=\"True\" /></Styles>");
            control.PropertiesValues = properties;
            using (StringWriter text = new StringWriter())
            using (HtmlTextWriter writer = new HtmlTextWriter(text))
            {
                ((Control)control).RenderControl(writer);
                writer.Flush();
                return text.ToString();
            }
        }

        /// <summary>
        /// The handler the controls' Ajax module maps the path to, once the control types the forms server lists name
        /// the control's assembly.
        /// </summary>
        internal static IHttpHandler AjaxHandler(Type controlType, string path)
        {
            var explorer = (ControlTypeExplorer)Activator.CreateInstance(typeof(ControlTypeExplorer), true);
            var info = new ControlTypeInfo { Name = controlType.Name, FullName = controlType.FullName + ", " + controlType.Assembly.GetName().Name };
            typeof(ControlTypeInfoCollection).GetMethod("Add", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(explorer.ControlTypes, new object[] { info });
            ControlsAjaxModule.Initialize(explorer);
            return ControlsAjaxModule.GetControlHandlerForUrlRequest(path);
        }

        /// <summary>
        /// A request whose form holds the given values, as the control's script posts them.
        /// </summary>
        internal static HttpContext Post(string form)
        {
            var context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            NameValueCollection values = context.Request.Form;
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(values, false);
            foreach (string pair in form.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                values[pair.Split('=')[0]] = pair.Split('=')[1];
            return context;
        }

        [Fact]
        public void WorkflowInstancesGridShowsSampleRowsOfItsVisibleColumnsInTheDesigner()
        {
            string html = Render(typeof(WorkflowInstancesGrid), ControlState.Designtime, new Dictionary<string, string> { { "VisibleColumns", "Status;Priority" } });

            Assert.Contains(">Status</th>", html);
            Assert.Contains(">Priority</th>", html);
            Assert.Contains(">Medium<", html);
            Assert.Contains("style=\"display:none;\">Folio</th>", html);
        }

        [Fact]
        public void WorkflowInstancesChartRendersItsChartPlaceholderAtRuntime()
        {
            string html = Render(Reporting.GetType("SourceCode.Forms.Controls.Web.ControlPack.Reporting.WorkflowInstances.WorkflowInstances", true),
                ControlState.Runtime, new Dictionary<string, string> { { "Height", "300px" } });

            Assert.Contains("data-widget=\"SFCReportingChart\" data-controltype=\"WorkflowInstances\"", html);
            Assert.Contains("style=\"overflow:hidden; height:300px\"", html);
            Assert.Contains("_ChartDiv\"><input", html);
        }

        [Fact]
        public void WorkflowInstancesGridHandlerAnswersItsAjaxPathByQueryingTheHostServer()
        {
            IHttpHandler handler = AjaxHandler(typeof(WorkflowInstancesGrid), "/Runtime/WorkflowInstancesGridHandler.sdk");
            HttpContext context = Post("fullprocname=P\\W&proccount=1&startedonly=all&status=Active&RangeToken=All&pageCount=1&itemSize=0&curPageIndex=1&newPageIndex=1&pageSize=10&sortDefault=true&usePaging=true");

            // No host server runs here: the request is read, and the handler stops where it opens its connection.
            Assert.Equal("WorkflowInstancesGridHandler", handler.GetType().Name);
            Assert.Throws<SocketException>(() => handler.ProcessRequest(context));
        }

        [Fact]
        public void ProcessFilterMatchesSearchTextAsDisplayedWhateverItsCase()
        {
            IHttpHandler handler = AjaxHandler(typeof(WorkflowInstancesGrid), "/Runtime/FilterProcessHandler.sdk");
            HttpContext context = Post("text=Leave&xml=<Items><Folder><Items><Item><DisplayName>Leave Request</DisplayName></Item><Item><DisplayName>Expense Claim</DisplayName></Item></Items></Folder></Items>");

            handler.ProcessRequest(context);

            string xml = context.Response.Output.ToString();
            Assert.Contains("Leave Request", xml);
            Assert.DoesNotContain("Expense Claim", xml);
        }

        [Fact]
        public void DateRangeTokensGiveTheRangeTheGridsQuery()
        {
            var specific = new Web.ControlPack.Reporting.Date_Range.DateRange("2024-03-01|2024-03-31");
            var lastDays = new Web.ControlPack.Reporting.Date_Range.DateRange("3:days");

            // A specific range ends at 23:59 of its last day; "last 3 days" runs from two days back to the end of today.
            Assert.Equal(new DateTime(2024, 3, 1), specific.StartDate);
            Assert.Equal(new DateTime(2024, 3, 31, 23, 59, 0), specific.EndDate);
            Assert.Equal(DateTime.Today.AddDays(-2), lastDays.StartDate);
            Assert.Equal(DateTime.Today.AddSeconds(86399), lastDays.EndDate);
            Assert.Equal("Last 3 days", lastDays.pretty);
        }

        [Fact]
        public void PreviousAndCurrentWeekRunsToTheEndOfToday()
        {
            var weeks = new Web.ControlPack.Reporting.Date_Range.DateRange("previous_and_current_week");

            Assert.Equal(DateTime.Today.AddSeconds(86399), weeks.EndDate);
        }
    }
}
