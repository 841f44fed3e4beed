/*
 * Reads a context template plug-in from its XML and writes it back with GetXml, checking that the
 * InitData child markup is kept as raw XML.
 */
using Sourcecode.WebDesigner.Designer.MVC;
using Xunit;

namespace SourceCode.WebDesigner.Designer.Tests
{
    public class ContextTemplatePluginTests
    {
        [Fact]
        public void Init_data_markup_survives_reading_and_writing_the_plugin()
        {
            ContextTemplatePlugin plugin = new ContextTemplatePlugin(
                "<ContextTemplatePlugin><Plugin><FormPlugin /></Plugin><InitData><Settings Mode=\"list\" /></InitData><UserData /><ImageName>form.png</ImageName></ContextTemplatePlugin>");

            // InitData holds the inner markup itself, not its text content, and GetXml writes it
            // back unescaped inside the InitData element.
            Assert.Equal("<Settings Mode=\"list\" />", plugin.InitData);
            Assert.Contains("<InitData><Settings Mode=\"list\" /></InitData>", plugin.GetXml());
        }
    }
}
