/*
 * Keeps a list of Change items free of duplicates and keeps a list of initial values, each a tuple
 * of key, serialized string value and an extra object. Callers record an initial value with
 * AddInitialValueItem, fetch one with GetInitialValueItem, or test an edited value against the
 * stored one with CompareToInitialValues. Values stored under the ActionSettings key are parsed as
 * XML and compared field by field rather than as plain text. TryParse and ChangeListComparer are
 * private helpers for these two paths.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Extentions
{
    using SourceCode.WebDesigner.DesignerPlugin.Forms.SettingsPlugins;

    public static class ChangesExtensions
    {
        /// <summary>
        /// Appends the item only when List.Contains finds no equal one, so Change's own equality
        /// decides what counts as a duplicate. Returns true only when the item was appended.
        /// </summary>
        public static bool AddChangeItem(this List<Change> list, Change item)
        {
            bool isAdded = false;
            if (!list.Contains(item))
            {
                list.Add(item);
                isAdded = true;
            }
            return isAdded;
        }

        /// <summary>
        /// Adds each item through AddChangeItem, so items already present are skipped, and so are
        /// repeats within the range itself. The per-item results are discarded.
        /// </summary>
        public static void AddChangeItemRange(this List<Change> list, List<Change> range)
        {
            foreach (var item in range)
            {
                list.AddChangeItem(item);
            }
        }

        /// <summary>
        /// List.Remove drops only the first equal item, so any later equal copies stay in the list.
        /// Returns true when one was removed.
        /// </summary>
        public static bool RemoveChangeItem(this List<Change> list, Change item)
        {
            bool isRemoved = false;
            if (list.Contains(item))
            {
                list.Remove(item);
                isRemoved = true;
            }
            return isRemoved;
        }

        /// <summary>
        /// Finds the first tuple whose key matches ignoring case and returns whether its stored
        /// string equals value. For plain keys the strings are compared ignoring case, so 'True'
        /// and 'true' count as equal. The exact key ActionSettings compares both strings as XML
        /// through CompareActionSettings, so both must then parse. A key with no entry gives false.
        /// </summary>
        public static bool CompareToInitialValues(this List<Tuple<string, string, object>> list, string key, string value, object control = null)
        {
            bool isEqual = false;
            foreach (var item in list)
            {
                if (item.Item1.Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    // This test is case-sensitive, unlike the lookup above, so a key spelled
                    // 'actionsettings' is found by the lookup and then compared as plain text.
                    if (key == "ActionSettings")
                    {
                        isEqual = CompareActionSettings(XElement.Parse(item.Item2), XElement.Parse(value));
                        break;
                    }
                    else if (string.Compare(item.Item2, value, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        break;
                    }

                    isEqual = true;
                    break;
                }
            }

            return isEqual;
        }

        /// <summary>
        /// Two elements with no content are equal; one empty and one not are unequal. Non-empty
        /// elements must each have ActionType, ViewAt and ActionCommand children. These are
        /// compared case-sensitively, and any difference returns false before Value is looked at.
        /// </summary>
        private static bool CompareActionSettings(XElement leftValue, XElement rightValue)
        {
            if (leftValue.IsEmpty && rightValue.IsEmpty)
            {
                return true;
            }
            else if (leftValue.IsEmpty != rightValue.IsEmpty)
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

            // If either side lacks a Value child, the method falls through to false.
            if (leftElement != null && rightElement != null)
            {
                // For NavigateTo the Value text may hold a nested XML action parameter or plain
                // text, so both sides are parsed first.
                if (leftValue.Element("ActionCommand").Value.Equals("NavigateTo", StringComparison.OrdinalIgnoreCase))
                {
                    XElement actionParameterLeft = null;
                    XElement actionParameterRight = null;

                    bool isLeftElementValueActionParameter = TryParse(leftElement.Value, out actionParameterLeft);
                    bool isRightElementValueActionParameter = TryParse(rightElement.Value, out actionParameterRight);

                    // When both sides parse, equality rests only on the ExpressionField/Template
                    // text. Differing or missing templates fall through to false without the Text
                    // children being checked.
                    if (isLeftElementValueActionParameter && isRightElementValueActionParameter)
                    {
                        XElement actionParameterTemplateLeft = actionParameterLeft.XPathSelectElement(@"ExpressionField/Template");
                        XElement actionParameterTemplateRight = actionParameterRight.XPathSelectElement(@"ExpressionField/Template");

                        if (actionParameterTemplateLeft != null && actionParameterTemplateRight != null && actionParameterTemplateLeft.Value.Equals(actionParameterTemplateRight.Value))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // A side that did not parse uses its raw text; a side that parsed uses its
                        // Text child, or empty if it has none. Example: left 'Home' and right
                        // '<P><Text>home</Text></P>' give 'Home' and 'home', which match ignoring
                        // case.
                        string valueLeft = string.Empty;
                        string valueRight = string.Empty;

                        if (!isLeftElementValueActionParameter && !string.IsNullOrEmpty(leftElement.Value))
                        {
                            valueLeft = leftElement.Value;
                        }

                        if (!isRightElementValueActionParameter && !string.IsNullOrEmpty(rightElement.Value))
                        {
                            valueRight = rightElement.Value;
                        }

                        if (isLeftElementValueActionParameter && actionParameterLeft.XPathSelectElement(@"Text") != null)
                        {
                            valueLeft = actionParameterLeft.XPathSelectElement(@"Text").Value;
                        }

                        if (isRightElementValueActionParameter && actionParameterRight.XPathSelectElement(@"Text") != null)
                        {
                            valueRight = actionParameterRight.XPathSelectElement(@"Text").Value;
                        }

                        if (string.Equals(valueLeft, valueRight, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    // Other commands need the two Value texts to match exactly, case included.
                    if (leftElement.Value == rightElement.Value)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Sorts the list in place with ChangeListComparer before scanning, so callers see the list
        /// reordered by upper-cased key after every call. The item is appended only when no
        /// existing key matches ignoring case under the current culture. Because it goes on the
        /// end, the list may be unsorted until the next call. Returns true when appended.
        /// </summary>
        public static bool AddInitialValueItem(this List<Tuple<string, string, object>> list, Tuple<string, string, object> item)
        {
            bool isAdded = false;
            var comparer = new ChangeListComparer();
            list.Sort(comparer);

            bool itemExist = false;

            foreach (var boolItem in list)
            {
                if (boolItem.Item1.Equals(item.Item1, StringComparison.CurrentCultureIgnoreCase))
                {
                    itemExist = true;
                    break;
                }
            }

            if (itemExist == false)
            {
                list.Add(item);
                isAdded = true;
            }

            return isAdded;
        }

        /// <summary>
        /// Returns the first tuple whose key matches ignoring case, or null when there is none.
        /// </summary>
        public static Tuple<string, string, object> GetInitialValueItem(this List<Tuple<string, string, object>> list, string key)
        {
            Tuple<string, string, object> searchedItem = null;

            foreach (Tuple<string, string, object> item in list)
            {
                if (item.Item1.Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    searchedItem = item;
                    break;
                }
            }

            return searchedItem;
        }

        /// <summary>
        /// Reports whether value parses as an XML element. Any parse exception, including one for
        /// null or empty text, yields false and a null element.
        /// </summary>
        private static bool TryParse(string value, out XElement element)
        {
            try
            {
                element = XElement.Parse(value);
            }
            catch (Exception)
            {
                element = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Orders tuples by upper-cased key using culture-sensitive string.Compare, so 'apple' and
        /// 'APPLE' sort as equal.
        /// </summary>
        private class ChangeListComparer : IComparer<Tuple<string, string, object>>
        {
            public int Compare(Tuple<string, string, object> object1, Tuple<string, string, object> object2)
            {
                string leftValue = object1.Item1.ToUpper();
                string rightValue = object2.Item1.ToUpper();

                return string.Compare(leftValue, rightValue);
            }
        }
    }
}
