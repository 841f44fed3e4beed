/*
 * Renders controls from the reports, workspace, management and accelerator packs through one
 * helper that acts like the forms runtime, then checks the markup for each state and property set.
 * Render builds the control while a throwaway request is current and clears that request. It then
 * assigns state, a default style and the property values, and renders to a string. Management
 * types are looked up by full name in the assembly that holds Routing. The class shares the
 * "BundleOrdering" collection with the other control test classes, so xUnit never runs it at the
 * same time as them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.UI;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.Shared;
using Xunit;
using StyleCollection = SourceCode.Forms.Client.Styling.StyleCollection;

namespace SourceCode.Forms.Controls.Tests
{
    /// <summary>
    /// The control packs with assemblies of their own (reports, accelerator, workspace and management), made and
    /// rendered as the forms runtime does: an instance of the control type, its state, then its property values.
    /// </summary>
    [Collection("BundleOrdering")]
    public class ControlPackAssembliesTests
    {
        /// <summary>
        /// Internal so other test classes can render with it. Properties are always assigned last,
        /// after state and styles, and a null dictionary becomes an empty one, so PropertiesValues
        /// is never given null.
        /// </summary>
        internal static string Render(Type type, ControlState state, Dictionary<string, string> properties = null)
        {
            // The resource handler reads its settings outside a request (see ControlsSdkTests).
            Assert.NotNull(ControlResourceHandler.Instance);
            // A request must be current while the constructor runs; this one points at a local
            // root address with an empty query, and its response is written into a StringWriter
            // that nothing reads.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            IControl control;
            try
            {
                control = (IControl)Activator.CreateInstance(type);
            }
            finally
            {
                // Cleared in finally even when construction throws, so no later test inherits a
                // current request; the rendering below runs with no request current.
                HttpContext.Current = null;
            }
            control.State = state;
            // Every render gets a single default style with no settings, so style lookups always
            // find a default.
            control.Styles = StyleCollection.FromXml("<Styles><Style IsDefault=\"True\" /></Styles>");
            control.PropertiesValues = properties ?? new Dictionary<string, string>();
            using (StringWriter text = new StringWriter())
            using (HtmlTextWriter writer = new HtmlTextWriter(text))
            {
                ((Control)control).RenderControl(writer);
                writer.Flush();
                return text.ToString();
            }
        }

        /// <summary>
        /// The name is relative to the ManagementControlPack namespace, e.g.
        /// "SerializationGrid.SerializationGrid"; the true flag makes a misspelt name throw instead
        /// of returning null, so the test fails at the lookup.
        /// </summary>
        private static Type ManagementType(string name)
        {
            return typeof(Web.ManagementControlPack.Routing).Assembly.GetType("SourceCode.Forms.Controls.Web.ManagementControlPack." + name, true);
        }

        [Fact]
        public void ReportsAssetControlShowsItsPlaceholderOutsideDesign()
        {
            // Runtime shows the encoded placeholder inside a courier paragraph; Designtime leaves
            // it out.
            Assert.Contains("<p style=\"font-family: courier;\">&lt;Reports Site Assets/&gt;</p>", Render(typeof(Web.ReportsControlPack.AssetControl), ControlState.Runtime));
            Assert.DoesNotContain("Site Assets", Render(typeof(Web.ReportsControlPack.AssetControl), ControlState.Designtime));
        }

        [Fact]
        public void WorkspaceAssetControlRendersNoPlaceholderWhenRenderedForItsAssets()
        {
            // The workspace pack wraps its placeholder in a div, and only RenderedHism drops it.
            Assert.Contains("<div style=\"font-family: courier;\">&lt;Workspace Site Assets/&gt;</div>", Render(typeof(Web.WorkspaceControlPack.AssetControl), ControlState.Runtime));
            Assert.DoesNotContain("Site Assets", Render(typeof(Web.WorkspaceControlPack.AssetControl), ControlState.RenderedHism));
        }

        [Fact]
        public void ManagementAssetControlShowsItsPlaceholderOnlyOutsideRuntime()
        {
            // The reverse of the reports pack: Designtime shows the placeholder and Runtime leaves
            // it out.
            Assert.Contains("&lt;Management Site Assets/&gt;</p>", Render(typeof(Web.ManagementControlPack.AssetControl), ControlState.Designtime));
            Assert.DoesNotContain("Site Assets", Render(typeof(Web.ManagementControlPack.AssetControl), ControlState.Runtime));
        }

        [Fact]
        public void RichLabelStripsMarkupFromItsTooltipAndEncodesNonLiteralText()
        {
            // No LiteralVal is given, so the text is written raw; the tooltip keeps only "Hi",
            // losing both the tags and the script's contents, and WrapText adds the richLabelWrap
            // class.
            string literal = Render(typeof(Web.Accelerator.RichLabel), ControlState.Runtime, new Dictionary<string, string> { { "Text", "<b>Hi</b><script>x()</script>" }, { "WrapText", "true" } });
            // LiteralVal false makes the same markup come out HTML-encoded.
            string encoded = Render(typeof(Web.Accelerator.RichLabel), ControlState.Runtime, new Dictionary<string, string> { { "Text", "<b>Hi</b>" }, { "LiteralVal", "false" } });

            Assert.Contains("class=\"SFC SourceCode-Forms-Controls-Web-Accelerator-RichLabel richLabelWrap\" title=\"Hi\"", literal);
            Assert.EndsWith("<b>Hi</b><script>x()</script></span>", literal);
            Assert.EndsWith("&lt;b&gt;Hi&lt;/b&gt;</span>", encoded);
        }

        [Fact]
        public void AcceleratorListDropsThePartnerTabAndSortsByTypeWhenGrouped()
        {
            // The options end up as JSON inside an encoded attribute, so quotes show as &quot; and
            // the page size stays a bare number.
            string html = Render(typeof(Web.Accelerator.List), ControlState.Runtime, new Dictionary<string, string> { { "ViewPartnerApps", "false" }, { "Grouping", "true" }, { "PageSize", "5" } });

            Assert.Contains("&quot;pageSize&quot;:5", html);
            Assert.DoesNotContain("partnerApps", html);
            Assert.Contains("title=\"Sort by Type\"", html);
            Assert.Contains("id=\"soPropertyConfig_AssociationSOTextBox\"", html);
        }

        [Fact]
        public void RoutingWritesItsRouteOptionsAndDrawsItsMarkerOnlyInTheDesigner()
        {
            var properties = new Dictionary<string, string> { { "Route", "r1" }, { "DataSource", "ds" } };

            string run = Render(typeof(Web.ManagementControlPack.Routing), ControlState.Runtime, properties);
            // Route and DataSource appear in this order in the encoded options; the grey marker is
            // drawn only in Designtime.
            Assert.Contains("&quot;route&quot;:&quot;r1&quot;,&quot;dataSource&quot;:&quot;ds&quot;", run);
            Assert.DoesNotContain("background: grey", run);
            Assert.Contains("background: grey", Render(typeof(Web.ManagementControlPack.Routing), ControlState.Designtime, properties));
        }

        [Fact]
        public void SerializationGridBuildsItsColumnsFromTheSerializedSettings()
        {
            // One hidden 40px column named "Name" and shown as "The Name". Hiding yields a cell
            // with the hidden class, the display name becomes the header's title, and the width
            // goes into the encoded options.
            string settings = Web.ManagementControlPack.SerializationGrid.GridColumnConfig.SerializeArray(new[]
            {
                new Web.ManagementControlPack.SerializationGrid.GridColumnConfig { ColumnName = "Name", DisplayName = "The Name", Visible = false, Width = "40px", Type = "YesNo" }
            });

            string html = Render(ManagementType("SerializationGrid.SerializationGrid"), ControlState.Runtime, new Dictionary<string, string> { { "SmartObjectColumnsConfig", settings } });

            Assert.Contains("<td class=\"hidden\">", html);
            Assert.Contains("<div title=\"The Name\" class=\"grid-column-header-text \">", html);
            Assert.Contains("&quot;width&quot;:&quot;40px&quot;", html);
        }

        [Fact]
        public void SerializationGridFallsBackToPlaceholderColumnsOnUnreadableSettings()
        {
            // Malformed JSON gives null rather than an exception, and the grid then draws generic
            // placeholder columns.
            Assert.Null(Web.ManagementControlPack.SerializationGrid.GridColumnConfig.DeserializeArray("{not json"));

            string html = Render(ManagementType("SerializationGrid.SerializationGrid"), ControlState.Runtime, new Dictionary<string, string> { { "SmartObjectColumnsConfig", "{not json" } });

            Assert.Contains("Column 2", html);
        }

        [Fact]
        public void SerializationGridConfigurationShowsItsLocalizedLabels()
        {
            // Made and rendered directly, with no request current and no state or properties set.
            var config = (Control)Activator.CreateInstance(ManagementType("SerializationGridConfig"));
            string html;
            using (StringWriter text = new StringWriter())
            using (HtmlTextWriter writer = new HtmlTextWriter(text))
            {
                config.RenderControl(writer);
                html = text.ToString();
            }

            // Compared with the resource value itself, so the test holds whatever text the
            // resource carries.
            Assert.Contains("locSelectSmartObjectHeader=\"" + Web.ManagementControlPack.Properties.SerializationGrid.SelectSmartObjectHeader + "\"", html);
            Assert.Contains("SelectSoError=\"You did not select any SmartObject, please select one\"", html);
        }

        [Fact]
        public void ObjectTypeHandlerLooksUpTheAssociationSmartObjectOnTheHostServer()
        {
            // The handler for the object type address, built by the reporting tests' helper from
            // the grid's type.
            IHttpHandler handler = ReportingControlPackTests.AjaxHandler(ManagementType("SerializationGrid.SerializationGrid"), "/Runtime/ObjectTypeHandler1.sdk");
            // The post carries only ObjectTypeSO, with no AssociationSO field.
            HttpContext empty = ReportingControlPackTests.Post("ObjectTypeSO=ignored");

            // Without an association SmartObject nothing is looked up and nothing is written.
            handler.ProcessRequest(empty);
            Assert.Equal("", empty.Response.Output.ToString());
            // Given an association SmartObject id, the handler tries to reach a host server; none
            // runs in the test, so the attempt ends in a SocketException.
            Assert.Throws<System.Net.Sockets.SocketException>(() => handler.ProcessRequest(ReportingControlPackTests.Post("AssociationSO=" + Guid.NewGuid())));
        }
    }
}
