/*
 * Turns a text value with '*' or '%' wildcards into a SmartObject client filter tree on one text
 * property. GetLogicalFilter splits the value into parts at each wildcard. ParseLogicalFilters
 * maps each part to Equals, StartsWith, EndsWith or Contains. GetLogicalFilter then joins the
 * results with And, so every part must match. CombineFilters joins two existing filters with And
 * or Or.
 */
using SourceCode.Runtime.Services.SharePoint.Interfaces;
using SourceCode.SmartObjects.Client.Filters;

using System;
using System.Collections.Generic;
using System.Linq;
using M = SourceCode.SmartObjects.Client;

namespace SourceCode.Runtime.Services.SharePoint.Objects
{
    public class SmartObjectClientFilterHelper
    {
        /// <summary>
        /// Builds a short filter.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <param name="value">The value to apply the filter to.</param>
        /// <returns>A logical filter.</returns>
        public static LogicalFilter GetLogicalFilter(string propertyName, string value)
        {
            // Throws ArgumentNullException for a null value. For "a*b*c" the parts are "a%", "%b%"
            // and "%c".
            List<string> parts = GetFilterParts(value);

            LogicalFilter parent;
            // Every part from GetFilterParts yields a filter, so the last one lands in parent and
            // the rest are on the stack in push order.
            Stack<LogicalFilter> stack = ParseLogicalFilters(propertyName, parts, out parent);
            if (parent == null && stack.Any())
            {
                return stack.Pop();
            }

            if (parent != null && !stack.Any())
            {
                return parent;
            }

            // Each pass pops two filters and pushes their And until one is left, which is then
            // paired with parent. Example "a*b*c": the stack holds StartsWith a and Contains b,
            // and parent is EndsWith c. The first pass builds And(Contains b, StartsWith a), and
            // the result is And(EndsWith c, that And).
            do
            {
                if (stack.Count == 1)
                {
                    return new And
                           {
                               Left = parent,
                               Right = stack.Pop()
                           };
                }

                And and = new And { Left = stack.Pop(), Right = stack.Pop() };
                stack.Push(and);
            }
            while (stack.Count > 0);

            return new And { Left = parent, Right = stack.Pop() };
        }

        /// <summary>
        /// Returns And when filterOperator is an And; any other value, null included, gives Or.
        /// filterOperator is only tested for its type and is not part of the result.
        /// </summary>
        public static LogicalFilter CombineFilters(LogicalFilter leftfilter, LogicalFilter rightFilter, LogicalFilter filterOperator)
        {
            if (filterOperator is And)
            {
                return new And() { Left = leftfilter, Right = rightFilter };
            }

            return new Or() { Left = leftfilter, Right = rightFilter };
        }

        private static List<string> GetFilterParts(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            List<string> parts = new();

            // in case it is a '*'...
            value = value.Replace('*', '%');
            // A value without wildcards becomes a single part compared with Equals, and the empty
            // string does too.
            if (value.ToCharArray().Contains('%'))
            {
                string[] splitList = value.Split('%');
                for (int i = 0; i < splitList.Length; i++)
                {
                    if (i == 0)
                    {
                        // A leading wildcard: the next piece is emitted with '%' before it, and
                        // also after it when more pieces follow, then i skips past that piece.
                        // "*abc" gives "%abc" and "*abc*" gives "%abc%". "*" alone gives "%",
                        // which ParseLogicalFilters reads as Contains with an empty value.
                        if (splitList[0] == string.Empty)
                        {
                            parts.Add(string.Format(splitList.Length > 2 ? "{0}{1}{0}" : "{0}{1}", '%', splitList[1]));
                            i++;
                        }
                        else
                        {
                            // A value not starting with a wildcard gives its first piece a
                            // trailing '%', so "abc*" yields "abc%".
                            parts.Add(string.Format("{0}{1}", splitList[0], '%'));
                        }
                    }
                    else
                    {
                        // The last piece gets a leading '%' unless it is empty. It is empty when
                        // the value ends with a wildcard, which the previous part already carries.
                        if (i == splitList.Length - 1)
                        {
                            if (splitList[i] != string.Empty)
                            {
                                parts.Add(string.Format("{0}{1}", '%', splitList[i]));
                            }
                        }
                        else
                        {
                            // Middle pieces get '%' on both sides; an empty one from "**" becomes
                            // "%%", a Contains with an empty value.
                            parts.Add(string.Format("{0}{1}{0}", '%', splitList[i]));
                        }
                    }
                }

                if (splitList.Length == 0)
                {
                    parts.Add(value);
                }
            }
            else
            {
                parts.Add(value);
            }

            return parts;
        }

        /// <summary>
        /// Parses the given logical filters.
        /// </summary>
        /// <param name="propertyName">Name of the property to apply each filter to.</param>
        /// <param name="filterParts">The filter parts.</param>
        /// <param name="parent">The parent filter, or null.</param>
        /// <returns>All parsed filters.</returns>
        internal static Stack<LogicalFilter> ParseLogicalFilters(string propertyName, List<string> filterParts, out LogicalFilter parent)
        {
            // count is how many filters are still to come: a part is pushed while more follow, and
            // the last one becomes parent instead.
            parent = null;
            Stack<LogicalFilter> stack = new();

            int count = filterParts.Count;
            foreach (string s in filterParts)
            {
                if (!s.ToCharArray().Contains('%'))
                {
                    LogicalFilter equals =
                        new Equals
                        {
                            Left =
                                new M.Filters.PropertyExpression(
                                propertyName, SmartObjects.Client.PropertyType.Text),
                            Right =
                                new ValueExpression(s, M.PropertyType.Text)
                        };

                    if (count > 1)
                    {
                        stack.Push(equals);
                    }
                    else
                    {
                        parent = equals;
                    }

                    count--;
                }
                else
                {
                    // A part with '%' at both ends becomes Contains, with every '%' stripped from
                    // the value.
                    if (s.StartsWith("%", StringComparison.Ordinal) && s.EndsWith("%", StringComparison.Ordinal))
                    {
                        LogicalFilter contains =
                            new Contains
                            {
                                Left =
                                    new SmartObjects.Client.Filters.PropertyExpression(
                                    propertyName, M.PropertyType.Text),
                                Right =
                                    new ValueExpression(s.Replace("%", string.Empty), M.PropertyType.Text)
                            };

                        if (count > 1)
                        {
                            stack.Push(contains);
                        }
                        else
                        {
                            parent = contains;
                        }

                        count--;
                    }
                    else if (s.StartsWith("%", StringComparison.Ordinal))
                    {
                        LogicalFilter endsWith =
                            new EndsWith
                            {
                                Left =
                                    new SmartObjects.Client.Filters.PropertyExpression(
                                    propertyName, M.PropertyType.Text),
                                Right =
                                    new ValueExpression(s.Replace("%", string.Empty), M.PropertyType.Text)
                            };

                        if (count > 1)
                        {
                            stack.Push(endsWith);
                        }
                        else
                        {
                            parent = endsWith;
                        }

                        count--;
                    }
                    else if (s.EndsWith("%", StringComparison.Ordinal))
                    {
                        LogicalFilter startsWith =
                            new StartsWith
                            {
                                Left =
                                    new SmartObjects.Client.Filters.PropertyExpression(
                                    propertyName, M.PropertyType.Text),
                                Right =
                                    new ValueExpression(s.Replace("%", string.Empty), M.PropertyType.Text)
                            };

                        if (count > 1)
                        {
                            stack.Push(startsWith);
                        }
                        else
                        {
                            parent = startsWith;
                        }

                        count--;
                    }
                }
            }

            return stack;
        }
    }
}
