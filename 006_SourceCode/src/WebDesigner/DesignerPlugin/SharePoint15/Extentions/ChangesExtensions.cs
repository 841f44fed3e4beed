/*
 * Extension methods for two lists used to track settings edits. One is a list of Change items kept
 * free of duplicates. The other is a list of key, value and object tuples holding initial values,
 * looked up by key without regard to case. CompareToInitialValues tells whether a current value
 * still matches its recorded initial value, comparing ActionSettings XML by selected fields.
 * AddInitialValueItem records each key only once.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Collections.Generic;

namespace SourceCode.WebDesigner.DesignerPlugin.SharePoint15.Extentions
{
    public static class ChangesExtensions
    {
        /// <summary>
        /// Adds the item only when Contains finds no equal item, and returns true only in that
        /// case.
        /// </summary>
        public static bool AddChangeItem(this List<SettingsPlugins.Change> list, SettingsPlugins.Change item)
        {
            bool success = false;

            if (!list.Contains(item))
            {
                list.Add(item);
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Skips duplicates, whether already in the list or repeated within range, without
        /// reporting them.
        /// </summary>
        public static void AddChangeItemRange(this List<SettingsPlugins.Change> list, List<SettingsPlugins.Change> range)
        {
            foreach (SettingsPlugins.Change c in range)
            {
                AddChangeItem(list, c);
            }
        }

        /// <summary>
        /// Removes the first equal item, and returns false when none was present.
        /// </summary>
        public static bool RemoveChangeItem(this List<SettingsPlugins.Change> list, SettingsPlugins.Change item)
        {
            bool success = false;

            if (list.Contains(item))
            {
                list.Remove(item);
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Uses the first tuple whose key matches ignoring case, and returns false when no key
        /// matches.
        /// </summary>
        public static bool CompareToInitialValues(this List<Tuple<string, string, object>> list, string key, string value, object control = null)
        {
            bool success = false;

            foreach (var t in list)
            {
                if (t.Item1.Equals(key, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Only the exact key ActionSettings takes the XML path, where both the stored
                    // and new text must parse as XML. Other keys compare text ignoring case, so
                    // "True" matches "true".
                    if (key == "ActionSettings")
                    {
                        success = CompareActionSettings(XElement.Parse(t.Item2), XElement.Parse(value));
                    }
                    else
                    {
                        if (string.Compare(t.Item2, value, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            success = true;
                        }
                    }
                    break;
                }
            }

            return success;
        }

        /// <summary>
        /// Returns true when both elements are empty. Otherwise it needs ActionType, ViewAt and
        /// ActionCommand to match exactly and the Value elements to match as below. A missing Value
        /// on either side gives false.
        /// </summary>
        private static bool CompareActionSettings(XElement leftValue, XElement rightValue)
        {
            if (leftValue.IsEmpty && rightValue.IsEmpty)
            {
                return true;
            }

            if (leftValue.IsEmpty != rightValue.IsEmpty)
            {
                return false;
            }

            if (!leftValue.Element("ActionType").Value.Equals(rightValue.Element("ActionType").Value))
            {
                return false;
            }

            if (!leftValue.Element("ViewAt").Value.Equals(rightValue.Element("ViewAt").Value))
            {
                return false;
            }

            if (!leftValue.Element("ActionCommand").Value.Equals(rightValue.Element("ActionCommand").Value))
            {
                return false;
            }

            var leftElement = leftValue.Element("Value");
            var rightElement = rightValue.Element("Value");
            if (leftElement != null && rightElement != null)
            {
                // For NavigateTo, the Value text is itself XML and only the
                // ExpressionField/Template text is compared. Two values that differ elsewhere
                // therefore still count as equal.
                if (leftValue.Element("ActionCommand").Value.Equals("NavigateTo", StringComparison.InvariantCultureIgnoreCase))
                {
                    var leftXml = XElement.Parse(leftElement.Value);
                    var rightXml = XElement.Parse(rightElement.Value);

                    var leftTemplate = leftXml.XPathSelectElement("ExpressionField/Template");
                    var rightTemplate = rightXml.XPathSelectElement("ExpressionField/Template");

                    if (leftTemplate.Value.Equals(rightTemplate.Value))
                    {
                        return true;
                    }
                }
                else
                {
                    if (leftElement.Value == rightElement.Value)
                    {
                        return true;
                    }
                }

            }

            return false;
        }

        /// <summary>
        /// Sorts the caller's list in place by upper-cased key before the search. The new item is
        /// appended at the end, so the list does not stay sorted. Returns false when a key equal to
        /// it, ignoring case, already exists.
        /// </summary>
        public static bool AddInitialValueItem(this List<Tuple<string, string, object>> list, Tuple<string, string, object> item)
        {
            bool success = false;

            ChangeListComparer changeListComparer = new ChangeListComparer();
            list.Sort(changeListComparer);

            bool found = false;

            foreach (var t in list)
            {
                if (t.Item1.Equals(item.Item1, StringComparison.CurrentCultureIgnoreCase))
                {
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                list.Add(item);
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Returns the first tuple whose key matches ignoring case, or null when none matches.
        /// </summary>
        public static Tuple<string, string, object> GetInitialValueItem(this List<Tuple<string, string, object>> list, string key)
        {
            Tuple<string, string, object> tuple = null;

            foreach (var t in list)
            {
                if (t.Item1.Equals(key, StringComparison.InvariantCultureIgnoreCase))
                {
                    tuple = t;
                    break;
                }
            }

            return tuple;
        }

        /// <summary>
        /// Orders tuples by their first item upper-cased with the current culture, using a
        /// culture-sensitive comparison.
        /// </summary>
        class ChangeListComparer : IComparer<Tuple<string, string, object>>
        {
            /// <summary>
            /// Compares the specified object (1) to object (2).
            /// </summary>
            /// <param name="object1">The object1.</param>
            /// <param name="object2">The object2.</param>
            public int Compare(Tuple<string, string, object> object1, Tuple<string, string, object> object2)
            {
                string value1 = object1.Item1.ToUpper();
                string value2 = object2.Item1.ToUpper();
                return string.Compare(value1, value2);
            }
        }
    }
}
