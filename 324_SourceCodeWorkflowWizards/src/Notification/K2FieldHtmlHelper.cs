/*
 * Renders a K2Field as one HTML string for previewing. Each part is appended in order. Literal
 * value parts pass through as markup, and every other part is wrapped in a green inline-styled
 * span that shows its display text.
 */
using System.Text;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Wizards.Notification
{
    public static class K2FieldHtmlHelper
    {
        private const string SpanInlineStyle = "style=\"margin: 2px; border: 1px solid #000000; padding: 4px; font-family: Verdana; font-size: 11px; background-color: #80BF1C; color: White;\"";

        public static string TransformToHtml(K2Field k2Field)
        {
            var sb = new StringBuilder();
            foreach (K2FieldPart part in k2Field.Parts)
            {
                // A ValueTypePart is written out as its DesignTimeValue with no escaping, so HTML
                // loaded from a template file reaches the preview as live markup.
                var typePart = part as ValueTypePart;
                if (typePart != null)
                {
                    sb.Append(part.DesignTimeValue);
                }
                else
                {
                    sb.Append(string.Format("<span {0}>", SpanInlineStyle));
                    sb.Append(part.Text);
                    sb.Append("</span>");
                }
            }
            return sb.ToString();
        }
    }
}
