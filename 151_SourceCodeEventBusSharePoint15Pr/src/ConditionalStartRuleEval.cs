/*
 * Decides whether a SharePoint list item event satisfies a conditional start rule. The public
 * EvaluateStartRule gets the item's current field values through WorkflowIntegrationManager, pairs
 * them with the event's before properties in Merge, logs the pairs, then parses the rule XML and
 * resolves it against those values. A second log entry records the rule key, its result and its
 * XML. The Extensions class supplies the take-and-remove lookup Merge relies on, the list lines
 * shared by both log messages, and the field-name encoding that lets before keys match internal
 * field names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using SourceCode.EventBus.SharePoint15.ProcessStarter.Properties;
using SourceCode.SharePoint15.EventBus.RemoteEventRecorder.Objects;
using SourceCode.SharePoint15.Utilities;
using SourceCode.SharePoint15.WorkflowIntegration;
using SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules;

namespace SourceCode.EventBus.SharePoint15.ProcessStarter
{
    /// <summary>
    /// Controller/evaluator for the Sharepoint Conditional Start Rule
    /// <seealso cref="Logger"/>
    /// </summary>
    public class ConditionalStartRuleEval
    {
        /// <summary>
        /// Assembly and class names passed to every Logger call so entries can be traced to this
        /// evaluator.
        /// </summary>
        private const string ExecutingAssembly = "SourceCode.EventBus.SharePoint15.ProcessStarter";
        private const string ExecutingClass = "ConditionalStartRuleEval";
        private const string DoclibContentType = "0x0101";

        /// <summary>
        /// Setting keys read per site through GetGeneralSetting; both must be non-blank before item
        /// fields are fetched.
        /// </summary>
        private const string RootSiteUrl = "RootSiteUrl";
        private const string SiteRelativeUrl = "SiteRelativeUrl";

        /// <summary>
        /// Evaluate the condition.is based on the start rule.
        /// </summary>
        /// <param name="eventbasedWorkflows">The eventbased workflows.</param>
        /// <param name="processStarterSharePointContextData">The process starter share point context data.</param>
        /// <param name="hostServerConnectionString">The host server connection string.</param>
        /// <returns></returns>
        public bool EvaluateStartRule(KeyValuePair<string, string> eventbasedWorkflows,
            SharePointContextData processStarterSharePointContextData, string hostServerConnectionString)
        {
            const string methodname = "EvaluateStartRule";
            var sourceValues = new Dictionary<string, BeforeAfterProperty>();

            var res = false;
            using (var logger = new Logger())
            {
                var stringBuilder = new StringBuilder();
                var eventLogLinkId = processStarterSharePointContextData.EventLogLinkId;

                var results = string.Empty;
                // Each entry is keyed by internal field name and holds the field's before value
                // from the event and its current value from the list item.
                sourceValues = GetSourceValues(logger, processStarterSharePointContextData, hostServerConnectionString);

                var stringBuilder2 = new StringBuilder();
                stringBuilder2.AppendLine(string.Format("Id : {0}", eventLogLinkId));
                stringBuilder2.AppendListInfoToString(processStarterSharePointContextData);
                foreach (var item in sourceValues)
                {
                    stringBuilder2.AppendLine(string.Format("{0} => {1} : '{2}' | {3} : '{4}'",
                        item.Key, Resources.BeforeValue, item.Value.BeforeValue,
                        Resources.AfterValue, item.Value.AfterValue));
                }

                results = stringBuilder2.ToString();
                
                // Caps the log text at 31,000 characters; anything longer is cut off rather than
                // split over several entries.
                if (results.Length > 31000)
                {
                    results = results.Substring(0, 31000);
                }

                //Log sourceValuesfor debug information
                logger.LogInformation(LogSourceTypes.Application, ExecutingAssembly, ExecutingClass, methodname, results,
                    results, results);

                // The private overload returns false on any parse or resolve exception, so a
                // broken rule counts as not met.
                res = EvaluateStartRule(eventbasedWorkflows.Value, sourceValues);

                // This second message adds the rule key, the result and the raw rule content to
                // the list details already logged above.
                stringBuilder.AppendLine(string.Format("Id : {0}", eventLogLinkId));
                stringBuilder.AppendListInfoToString(processStarterSharePointContextData);
                stringBuilder.AppendLine(string.Format(Resources.ConditionalStartRuleFound,
                    eventbasedWorkflows.Key));
                stringBuilder.AppendLine(string.Format(Resources.ConditionalStartRuleResult, res));
                stringBuilder.AppendLine(string.Format(Resources.ConditionalStartRuleContent,
                    eventbasedWorkflows.Value));

                results = stringBuilder.ToString();
                
                if (results.Length > 31000)
                {
                    results = results.Substring(0, 31000);
                }
                logger.LogInformation(LogSourceTypes.Application, ExecutingAssembly, ExecutingClass, methodname, results,
                    results, results);
            }


            return res;
        }

        private Dictionary<string, BeforeAfterProperty> GetSourceValues(Logger logger,
            SharePointContextData processStarterSharePointContextData, string hostServerConnectionString)
        {
            const string methodname = "GetSourceValues";
            var sourcevalues = new Dictionary<string, BeforeAfterProperty>();
            var res = new Dictionary<string, BeforeAfterProperty>();
            if (res.Count == 0)
            {
                // The manager is disposed before the merge below, which works only on the
                // dictionaries already built.
                using (var integrationManager = new WorkflowIntegrationManager(hostServerConnectionString))
                {
                    //Get SiteCollection
                    if (processStarterSharePointContextData.ListItemId > 0)
                    {
                        // If ListItemId is not positive, or either setting is blank, no fields are
                        // fetched. Merge then returns an empty dictionary, because it keeps only
                        // keys present in its first argument.
                        var rootSiteUrl = integrationManager.GetGeneralSetting(processStarterSharePointContextData.SiteUrl,
                            RootSiteUrl);
                        if (!string.IsNullOrWhiteSpace(rootSiteUrl))
                        {
                            var siteRelativeUrl = integrationManager.GetGeneralSetting(
                                processStarterSharePointContextData.SiteUrl, SiteRelativeUrl);
                            if (!string.IsNullOrWhiteSpace(siteRelativeUrl))
                            {
                                var listData =
                                    integrationManager.GetListItemFieldValuesById(rootSiteUrl, siteRelativeUrl,
                                        processStarterSharePointContextData.ListId,
                                        processStarterSharePointContextData.ListItemId);
                                // Current field values go in as after values with an empty before
                                // value; Merge fills the before side later.
                                sourcevalues = listData.Select(x =>
                                {
                                    return new BeforeAfterProperty(x.Key, string.Empty, x.Value);
                                }).ToDictionary(x => x.Key, y => y);
                            }
                        }
                    }
                    else
                    {
                        var description = Resources.errorListItemIdNotSet;
                        // The logger reads the message of the exception it is handed, so the error goes as one.
                        logger.LogError(LogSourceTypes.Application, ExecutingAssembly, ExecutingClass, methodname, new InvalidOperationException(description),
                            string.Empty);
                    }
                }

                // Before properties carry the event's raw names; Merge encodes them to internal
                // form so they line up with the fetched field keys.
                var befores = processStarterSharePointContextData.SharePointPropertyData.BeforeProperties.Select(x =>
                {
                    return new BeforeAfterProperty(x.Key, x.Value, string.Empty);
                }).ToDictionary(x => x.Key, y => y);
                res = Merge(sourcevalues, befores);
            }

            return res;
        }


        /// <summary>
        /// Merges the specified after.
        /// </summary>
        /// <param name="after">The after.</param>
        /// <param name="before">The before.</param>
        /// <returns></returns>
        public Dictionary<string, BeforeAfterProperty> Merge(Dictionary<string, BeforeAfterProperty> after,
            Dictionary<string, BeforeAfterProperty> before)
        {
            // The result has one entry per key of after; before entries without a matching key are
            // dropped, apart from the vti_title case below.
            var dictionary1 = new Dictionary<string, BeforeAfterProperty>();
            // Rebuilding before as a new dictionary with encoded keys means the removals below
            // never touch the caller's dictionary. For example, "My Field" becomes
            // "My_x0020_Field".
            before = before.ToDictionary(x => x.Key.EncodeToInternalField(), y => y.Value);
            foreach (var current in after)
            {
                BeforeAfterProperty beforeValue = null;
                // A matched entry is removed, so afterwards before holds only names that no after
                // key claimed.
                if (before.TryGetRemove(current.Key, out beforeValue))
                {
                    // The after object is changed in place. BeforeAfterProperty is a reference
                    // type, so the caller's after dictionary sees the new before value too.
                    var value = current.Value;
                    value.BeforeValue = beforeValue.BeforeValue;
                    dictionary1.Add(value.Key, value);
                }
                else
                {
                    // Fields with no before counterpart get null instead of the empty string set
                    // when they were created.
                    current.Value.BeforeValue = null;
                    dictionary1.Add(current.Key, current.Value);
                }
            }

            // An unclaimed vti_title before value is used as the before value of the Title field
            // when that field exists.
            if (before.Any() && before.ContainsKey("vti_title") && dictionary1.ContainsKey("Title"))
            {
                dictionary1["Title"].BeforeValue = before["vti_title"].BeforeValue;
            }

            return dictionary1;
        }

        /// <summary>
        /// Evaluate the start rule.
        /// </summary>
        /// <param name="startRule">The start rule.</param>
        /// <param name="sourceValues">The source values.</param>
        /// <returns>bool, true if the rule is true</returns>
        private bool EvaluateStartRule(string startRule, Dictionary<string, BeforeAfterProperty> sourceValues)
        {
            try
            {
                // XElement.Parse throws on empty or malformed XML; the catch below logs the
                // exception and the method returns false.
                var xElement = XElement.Parse(startRule);
                if (xElement != null)
                {
                    // Each value handed to Resolve is the whole BeforeAfterProperty, boxed as
                    // object, not just one of its strings.
                    var res =
                        ConditionalStartRule.Parse(xElement)
                            .Resolve(sourceValues.ToDictionary(x => x.Key, y => ((object)y.Value)));

                    return res;
                }
            }
            catch (Exception err)
            {
                // A fresh Logger is used here because this overload does not receive the caller's
                // instance.
                using (var logger = new Logger())
                {
                    logger.LogError(LogSourceTypes.Application, ExecutingAssembly, ExecutingClass,
                        "EvaluateStartRule", err, string.Empty);
                }
            }


            return false;
        }
    }

    public static class Extensions
    {
        /// <summary>
        /// Tries the get remove.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="key">The key.</param>
        /// <param name="result">The result.</param>
        /// <returns></returns>
        public static bool TryGetRemove(this Dictionary<string, BeforeAfterProperty> dictionary, string key,
            out BeforeAfterProperty result)
        {
            // On a miss, result is left null by TryGetValue and nothing is removed.
            if (dictionary.TryGetValue(key, out result))
            {
                dictionary.Remove(key);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Appends the list information to a string.
        /// </summary>
        /// <param name="stringBuilder">The string builder.</param>
        /// <param name="sharePointContextData">The share point context data.</param>
        public static void AppendListInfoToString(this StringBuilder stringBuilder,
            SharePointContextData sharePointContextData)
        {
            // Writes list title, list id and item id on three lines using resource format strings;
            // both log messages in EvaluateStartRule share this layout.
            stringBuilder.AppendLine(string.Format(Resources.ListDisplayName, sharePointContextData.ListTitle));
            stringBuilder.AppendLine(string.Format(Resources.ListId, sharePointContextData.ListId));
            stringBuilder.AppendLine(string.Format(Resources.ListItemId, sharePointContextData.ListItemId));
        }

        /// <summary>
        /// Encodes the name into a proper internal field.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The encoded field name</returns>
        public static string EncodeToInternalField(this string name)
        {
            // num is 1 only for single-character names, which makes every character of such a name
            // escaped. For example, "A" becomes "_x0041_", while "AB" stays "AB".
            var num = name.Length == 1 ? 1 : 0;
            var empty = string.Empty;
            foreach (var ch in name)
            {
                var str = ch.ToString();
                // BigEndianUnicode gives two bytes per UTF-16 char, high byte first, so each
                // escape carries four hex digits. For example, a space gives bytes 00 20, and "é"
                // gives 00 e9.
                var bytes = Encoding.BigEndianUnicode.GetBytes(str);
                // Only ASCII letters, digits and underscore pass unchanged. Accented letters,
                // spaces and punctuation are escaped, and so is each half of a surrogate pair on
                // its own.
                if (!System.Text.RegularExpressions.Regex.Match(str, "[a-zA-Z0-9_]").Success | num != 0)
                {
                    empty += "_x";
                    foreach (var num1 in bytes)
                        empty += num1.ToString("X2").ToLowerInvariant();
                    empty += "_";
                }
                else
                {
                    empty += str;
                }
            }

            // An empty name skips the loop and comes back as an empty string.
            return empty;
        }
    }
}
