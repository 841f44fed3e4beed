/*
 * Converts the rich text of a process's expressions from element fields to markup text, and
 * returns the process JSON changed only when something was converted. UpgradeJson loads the JSON
 * into the K2Process model and lets FindExpressions walk that model by reflection to yield each
 * Expression. It rewrites the qualifying expressions through ConvertToHtml and sets the shared
 * _upgraded flag. When the flag is set, the model is serialized again and given objectId as its
 * id; otherwise the input string comes back untouched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;

namespace SourceCode.BeltaTia.SignalR
{
    /// <summary>
    /// The JSON half of the rich text upgrade: every expression of the process whose rich text is
    /// still held as element fields, with no markup text yet, is flattened into markup text fields.
    /// </summary>
    partial class V5RichTextUpgrade
    {
        internal string UpgradeJson(string json, string objectId)
        {
            if (json == null)
                throw new ArgumentNullException(nameof(json));

            if (objectId == null)
                throw new ArgumentNullException(nameof(objectId));

            var process = new ComponentController().LoadFromJson<K2Process>(json);
            foreach (var expression in FindExpressions(process, new HashSet<object>()))
            {
                // An expression qualifies only when it has at least one HtmlElementField and
                // HasHtmlText finds no markup text, so an expression already converted is left
                // alone on a second run.
                if (expression.smartFields != null && expression.smartFields.OfType<HtmlElementField>().Any() && !HasHtmlText(expression.smartFields))
                {
                    expression.smartFields = ConvertToHtml(expression.smartFields);
                    _upgraded = true;
                }
            }

            // _upgraded is only ever set here, never cleared. Once one call on this instance
            // converts an expression, later calls on the same instance re-serialize too.
            if (!_upgraded)
                return json;

            JObject jsonObj = JObject.Parse(JsonConvert.SerializeObject(process, _jsonSerializerSettings));
            jsonObj.SetId(Guid.Parse(objectId));
            return jsonObj.ToString(Formatting.None, null);
        }

        /// <summary>
        /// Walks the model's own objects (the designer object model namespaces) once each.
        /// </summary>
        private static IEnumerable<Expression> FindExpressions(object item, HashSet<object> visited)
        {
            // Strings are skipped because they enumerate as characters. The visited set stops
            // cycles, and stops objects shared by several parents from being walked twice.
            if (item == null || item is string || !visited.Add(item))
                yield break;

            var expression = item as Expression;
            if (expression != null)
                yield return expression;

            var list = item as IEnumerable;
            if (list != null)
            {
                // Collections are walked element by element and not as objects, so their own
                // properties such as Count are never followed.
                foreach (var child in list.Cast<object>().ToList())
                    foreach (var found in FindExpressions(child, visited))
                        yield return found;
                yield break;
            }

            var type = item.GetType();
            if (type.Namespace == null || !type.Namespace.StartsWith("SourceCode.WebDesigner.Framework.ObjectModel", StringComparison.Ordinal))
                yield break;

            // Indexers are skipped because GetValue with no index arguments throws for them. The
            // parent property is skipped so the walk never climbs back up to an owner.
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0 && p.Name != "parent"))
                foreach (var found in FindExpressions(property.GetValue(item), visited))
                    yield return found;
        }
    }
}
