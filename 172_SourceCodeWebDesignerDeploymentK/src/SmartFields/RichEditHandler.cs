/*
 * Converts rich text between the designer's tree of HTML element and text fields and one flat
 * K2Field. Deploy walks the tree depth-first, writing as separate value parts each element's
 * opening tag with its own text, then its children, then its closing tag; other smart fields are
 * deployed by their own handlers in between. Load parses those value parts back with regular
 * expressions, using a stack of open elements shared across parts, so a tag opened in one part can
 * close in a later one and fields land under the innermost open element. Any mismatch makes Load
 * return null.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;

namespace SourceCode.WebDesigner.Deployment.K2Process.SmartFields
{
    /// <summary>
    /// Deploys the smart fields of a rich text expression (a tree of HTML elements holding text and
    /// smart fields) as one K2Field: markup and text become value parts, other smart fields are
    /// deployed by their own handlers. Load reads such a K2Field back into the element tree, and
    /// returns null when its value parts do not form balanced markup.
    /// </summary>
    public class RichEditHandler : HandlerBase
    {
        /// <summary>
        /// Group 1 is the slash of a closing tag, 2 the name, 3 the attribute text and 4 the slash
        /// of a self-closing tag; attribute values may be double-quoted, single-quoted or bare.
        /// </summary>
        private static readonly Regex TagPattern = new Regex(@"<(/?)([A-Za-z][\w:-]*)((?:\s+[^\s=/>]+(?:\s*=\s*(?:""[^""]*""|'[^']*'|[^\s>]+))?)*)\s*(/?)>", RegexOptions.Compiled);
        /// <summary>
        /// Group 1 is the name, and groups 2, 3 and 4 are the double-quoted, single-quoted and bare
        /// value; an attribute without a value leaves all three empty.
        /// </summary>
        private static readonly Regex AttributePattern = new Regex(@"([^\s=/>]+)(?:\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+)))?", RegexOptions.Compiled);
        /// <summary>
        /// Elements that never hold content: they are written self-closed when empty and are never
        /// left open while loading.
        /// </summary>
        private static readonly HashSet<string> VoidElements = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "area", "base", "br", "col", "embed", "hr", "img", "input", "link", "meta", "param", "source", "track", "wbr"
        };

        #region Constructors

        public RichEditHandler()
        {
        }

        public RichEditHandler(ComponentController controller)
            : base(controller)
        {
        }

        public RichEditHandler(ComponentController controller, ShapesView view, ProcessView processView)
            : base(controller, view, processView)
        {
        }

        #endregion

        #region Overrides

        public override T Deploy<T>(object modelObject)
        {
            if (modelObject == null)
            {
                throw new ArgumentNullException(nameof(modelObject));
            }

            var k2Field = new K2Field();
            // modelObject must be a sequence of smart fields; anything else fails this cast.
            foreach (ConfiguredSmartField item in (IEnumerable<ConfiguredSmartField>)modelObject)
            {
                DeployField(item, k2Field.Parts);
            }
            // T must be K2Field or a type it derives from or implements, or this cast throws.
            return (T)(object)k2Field;
        }

        protected override object Load(PersistableObject persistableObject)
        {
            var k2Field = persistableObject as K2Field;
            if (k2Field == null)
            {
                return null;
            }

            var expression = new Expression();
            var openElements = new Stack<HtmlElementField>();
            bool hasElements = false;

            foreach (K2FieldPart part in k2Field.Parts)
            {
                var valuePart = part as ValueTypePart;
                // Value parts without view data are the markup and text written by Deploy; parts
                // with view data belong to smart fields and load through their own handlers.
                if (valuePart != null && (ShapesView == null || ShapesView.ItemData.GetViewItem(part) == null))
                {
                    // The stack and hasElements carry over from part to part, since Deploy puts an
                    // element's opening and closing tags in different parts.
                    if (!ReadMarkup(valuePart.Text ?? string.Empty, expression, openElements, ref hasElements))
                    {
                        return null;
                    }
                }
                else if (part is K2Field)
                {
                    // Nested fields are not written by Deploy, so the parts are not rich text.
                    return null;
                }
                else
                {
                    // A part this handler did not write is loaded by its own handler and placed
                    // under the innermost open element, or at the top level; a null result is
                    // dropped.
                    var field = CreateModelObject<ConfiguredSmartField>(part, ShapesView, ProcessView);
                    if (field != null)
                    {
                        AddField(field, expression, openElements);
                    }
                }
            }

            // Unclosed elements, or value parts holding no markup at all, are not rich text.
            if (openElements.Count > 0 || !hasElements)
            {
                return null;
            }
            return expression;
        }

        #endregion

        #region Methods

        private void DeployField(ConfiguredSmartField item, K2FieldPartCollection parts)
        {
            var element = item as HtmlElementField;
            var textField = item as TextField;
            if (element != null)
            {
                var openTag = new StringBuilder("<").Append(element.name);
                foreach (var attribute in element.attributes)
                {
                    // Attribute values are encoded and double-quoted, so a value such as a"b is
                    // written as a&quot;b; names go out as they are.
                    openTag.Append(' ').Append(attribute.name).Append("=\"").Append(WebUtility.HtmlEncode(attribute.value ?? string.Empty)).Append('"');
                }

                bool isEmpty = string.IsNullOrEmpty(element.text) && element.children.Count == 0;
                // Only an empty void element is self-closed; an empty div still gets <div></div>,
                // so Load pairs its tags.
                if (isEmpty && VoidElements.Contains(element.name))
                {
                    parts.Add(new ValueTypePart(openTag.Append(" />").ToString()));
                    return;
                }

                // For a p with text Hi and one smart-field child, this writes <p>Hi, then the
                // child's part, then </p>.
                parts.Add(new ValueTypePart(openTag.Append('>').Append(WebUtility.HtmlEncode(element.text ?? string.Empty)).ToString()));
                foreach (var child in element.children)
                {
                    DeployField(child, parts);
                }
                parts.Add(new ValueTypePart("</" + element.name + ">"));
            }
            else if (textField != null)
            {
                // Text inside rich text is HTML, so it is encoded to keep it apart from the markup.
                parts.Add(new ValueTypePart(WebUtility.HtmlEncode(textField.text ?? string.Empty)));
            }
            else
            {
                parts.Add(CreateAuthoringModel<K2FieldPart>(item));
            }
        }

        private static bool ReadMarkup(string markup, Expression expression, Stack<HtmlElementField> openElements, ref bool hasElements)
        {
            int position = 0;
            foreach (Match tag in TagPattern.Matches(markup))
            {
                // Text before this tag is flushed first, so text and elements keep their order.
                AddText(markup.Substring(position, tag.Index - position), expression, openElements);
                position = tag.Index + tag.Length;

                string name = tag.Groups[2].Value;
                if (tag.Groups[1].Length > 0)
                {
                    // A closing tag must match the innermost open element, ignoring case; </b>
                    // while i is open, or with nothing open, fails the whole load.
                    if (openElements.Count == 0 || !string.Equals(openElements.Peek().name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                    openElements.Pop();
                    continue;
                }

                var element = new HtmlElementField { name = name };
                foreach (Match attribute in AttributePattern.Matches(tag.Groups[3].Value))
                {
                    // Takes the value from whichever quoting matched and decodes its entities,
                    // undoing the encoding Deploy applied.
                    string value = attribute.Groups[2].Success ? attribute.Groups[2].Value
                        : attribute.Groups[3].Success ? attribute.Groups[3].Value
                        : attribute.Groups[4].Value;
                    element.attributes.Add(new HtmlElementAttribute { name = attribute.Groups[1].Value, value = WebUtility.HtmlDecode(value) });
                }

                AddField(element, expression, openElements);
                hasElements = true;
                // Self-closing and void elements take no children, so they are not pushed.
                if (tag.Groups[4].Length == 0 && !VoidElements.Contains(name))
                {
                    openElements.Push(element);
                }
            }
            // Text after the last tag; a part with no tags at all passes through here whole.
            AddText(markup.Substring(position), expression, openElements);
            return true;
        }

        private static void AddText(string encodedText, Expression expression, Stack<HtmlElementField> openElements)
        {
            if (encodedText.Length == 0)
            {
                return;
            }

            // Text in value parts is encoded as Deploy writes it, so it is decoded before it is
            // stored.
            string text = WebUtility.HtmlDecode(encodedText);
            // Text that opens an element before any child is the element's own text, as Deploy
            // writes it.
            if (openElements.Count > 0 && openElements.Peek().children.Count == 0)
            {
                openElements.Peek().text += text;
                return;
            }
            AddField(new TextField { text = text }, expression, openElements);
        }

        private static void AddField(ConfiguredSmartField field, Expression expression, Stack<HtmlElementField> openElements)
        {
            // With an element open, the field becomes its child; otherwise it is a top-level field
            // of the expression.
            if (openElements.Count > 0)
            {
                openElements.Peek().children.Add(field);
            }
            else
            {
                expression.smartFields.Add(field);
            }
        }

        #endregion
    }
}
