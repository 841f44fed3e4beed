/*
 * A single log filter rule made of a key naming what to test, an operator, a comparison value and
 * an action. CheckFilter returns the parsed action when the rule matches, and NoMatch otherwise,
 * so the extension moves on to its next filter.
 */
using System;

namespace SourceCode.Logging {
    public class Filter {
        private string filterKey;
        private string filterOperator;
        private string filterValue;
        private string filterAction;

        //----------------------------------------------------------------------
        public enum FilterResult {
            Allow = 0,
            Deny = 1,
            NoMatch = 2
        }

        //----------------------------------------------------------------------
        public Filter() {
            // "eq" is the default, so a filter without an operator tests for equality.
            filterOperator = "eq";
        }

        //----------------------------------------------------------------------
        public string FilterKey {
            get { return filterKey; }
            set { filterKey = value; }
        }

        //----------------------------------------------------------------------
        public string FilterOperator {
            get { return filterOperator; }
            set { filterOperator = value; }
        }

        //----------------------------------------------------------------------
        public string FilterValue {
            get { return filterValue; }
            set { filterValue = value; }
        }

        //----------------------------------------------------------------------
        public string FilterAction {
            get { return filterAction; }
            set { filterAction = value; }
        }

        //----------------------------------------------------------------------
        public FilterResult CheckFilter(MessageObject messageObject) {
            // Key matching is case-insensitive; keys other than "user" and "deny" always give
            // NoMatch.
            switch (filterKey.ToLower()) {
                case "user": {
                    if (!CompareString(messageObject.MessageIdentity.MessageUser, filterValue))
                        return FilterResult.NoMatch;
                    // The action text is parsed case-insensitively into a FilterResult, so "allow"
                    // or "DENY" both work; text that names no member throws ArgumentException.
                    return (FilterResult)Enum.Parse(typeof(FilterResult), filterAction, true);
                }

                case "deny": {
                    // A "deny" key rejects every message regardless of operator, value or action.
                    return FilterResult.Deny;
                }

                default: break;
            }
            return FilterResult.NoMatch;
        }

        //----------------------------------------------------------------------
        private bool CompareNumeric(long filterOperand, long filterValue) {
            // Operator names are case-sensitive; an unknown operator compares as false.
            switch (filterOperator) {
                case "eq": return filterOperand == filterValue;
                case "ne": return filterOperand != filterValue;
                case "gt": return filterOperand > filterValue;
                case "lt": return filterOperand < filterValue;
                case "ge": return filterOperand >= filterValue;
                case "le": return filterOperand <= filterValue;
                default: break;
            }
            return false;
        }

        //----------------------------------------------------------------------
        private bool CompareString(string filterOperand, string filterValue) {
            // CompareTo uses culture-sensitive ordering: with operator "ge" and value "m", user
            // "n" matches and user "a" does not. An unknown operator gives false, so the rule
            // yields NoMatch.
            switch (filterOperator) {
                case "eq": return filterOperand.CompareTo(filterValue) == 0;
                case "ne": return filterOperand.CompareTo(filterValue) != 0;
                case "gt": return filterOperand.CompareTo(filterValue) > 0;
                case "lt": return filterOperand.CompareTo(filterValue) < 0;
                case "ge": if (filterOperand.CompareTo(filterValue) == 0) return true; else return filterOperand.CompareTo(filterValue) > 0;
                case "le": if (filterOperand.CompareTo(filterValue) == 0) return true; else return filterOperand.CompareTo(filterValue) < 0;
                default: break;
            }
            return false;
        }
    }
}
