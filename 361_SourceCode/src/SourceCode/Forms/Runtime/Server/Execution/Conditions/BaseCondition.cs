/*
 * Shared base for condition evaluators. Initialize stores the condition model, server data and
 * runtime context that a subclass's Evaluate reads, and records any SerialNumber property on the
 * process data, where SystemVariable's workflow lookups read it during condition evaluation.
 * Composite conditions use the lazily created resolver to turn child models into evaluators. The
 * comparison helpers parse each operand as a decimal, then as a DateTime, then fall back to text.
 * They compare numerically, chronologically or as case-insensitive text only when both operands
 * parse to the same kind.
 */
using System;
using System.Collections.Generic;
using SourceCode.Forms.Client.Filters;
using SourceCode.Forms.Runtime.Server.Model;
using SourceCode.Forms.Runtime.Server.Resolvers;

namespace SourceCode.Forms.Runtime.Server.Execution.Conditions
{
    internal abstract class BaseCondition
    {

        private IConditionResolver _conditionResolver;

        internal abstract bool Evaluate();

        internal ConditionModel Condition { get; private set; }

        internal ServerData ExecutionData { get; private set; }

        internal IConditionResolver ConditionResolver
        {
            get
            {
                // Created on first use and then reused for every child this instance resolves.
                if (this._conditionResolver == null)
                {
                    this._conditionResolver = new ConditionResolver();
                }
                return this._conditionResolver;
            }
        }

        internal ServerEventRuntime ExecutionContext  { get; private set; }     
        internal void Initialize(ConditionModel conditionModel, ServerData serverData, ServerEventRuntime executionContext)
        {
            this.Condition = conditionModel;
            this.ExecutionData = serverData;
            this.ExecutionContext = executionContext;

            if(conditionModel.Properties.Count > 0)
            {
                // determine whether condition model has process serial input (i.e.: IsProcessStarted)
                SourceModel sm = new SourceModel();
                // The SerialNumber source model is kept on the shared process data rather than
                // evaluated here; it is evaluated later, when a workflow value is requested.
                if (conditionModel.Properties.TryGetValue("SerialNumber", out sm))
                {
                    this.ExecutionData.ProcessData.ConditionSerialNumber = sm;
                }
            }
        }

        /// <summary>
        /// Returns the sign of the typed comparison. For example, "10" against "9" compares as
        /// decimals and gives a positive result, where a plain text comparison would give a
        /// negative one.
        /// </summary>
        internal int? CompareWithType(string s1, string s2)
        {
            object value1 = this.TryParseToDataTypes(s1);
            object value2 = this.TryParseToDataTypes(s2);

            if (value1.GetType().Equals(value2.GetType()))
            {
                if (value1 is decimal)
                {
                    return decimal.Compare((decimal)value1, (decimal)value2);
                }
                if (value1 is DateTime)
                {
                    return DateTime.Compare((DateTime)value1, (DateTime)value2);
                }

                // Two non-numeric, non-date strings compare as text under the current culture,
                // ignoring case.
                return string.Compare(s1, s2, StringComparison.CurrentCultureIgnoreCase);
            }

            // Null marks the operands as not comparable. GreaterThan's lifted comparison turns
            // that null into false.
            return null;
        }

        internal bool EqualsWithType(string s1, string s2, bool checkBoolean)
        {
            // When checkBoolean is set, boolean spelling matching replaces typed parsing entirely.
            if (checkBoolean)
            {   // Be flexible about possible boolean values.
                return this.MatchBooleanValues(s1, s2);
            }

            object value1 = TryParseToDataTypes(s1);
            object value2 = TryParseToDataTypes(s2);

            // Operands of different kinds are never equal; for example, "5" against "abc" gives
            // false.
            if (value1.GetType().Equals(value2.GetType()))
            {
                if (value1 is decimal)
                {
                    // Decimal equality ignores formatting, so "1.0" equals "1".
                    return decimal.Equals((decimal)value1, (decimal)value2);
                }
                if (value1 is DateTime)
                {
                    return DateTime.Equals((DateTime)value1, (DateTime)value2);
                }

                return string.Equals(s1, s2, StringComparison.CurrentCultureIgnoreCase);
            }

            return false;
        }

        /// <summary>
        /// Decimal is tried before DateTime, so a plain number is never read as a date. Both
        /// parsers use the current culture's formats.
        /// </summary>
        private object TryParseToDataTypes(string value)
        {
            decimal dec;
            if (decimal.TryParse(value, out dec))
            {
                return dec;
            }

            DateTime dt;
            if (DateTime.TryParse(value, out dt))
            {
                return dt;
            }

            return value;
        }

        /// <summary>
        /// Recognised spellings match ignoring case, so "Yes" and "1" match, while "TRUE" against
        /// "no" does not.
        /// </summary>
        private bool MatchBooleanValues(string s1, string s2)
        {
            var validTrueHash = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase) { "true", "yes", "1" };
            var validFalseHash = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase) { "false", "no", "0" };

            bool result = false;
            if (validTrueHash.Contains(s1) || validTrueHash.Contains(s2))
            {   // if one of them is valid True, both should be valid true
                result = (validTrueHash.Contains(s1) == validTrueHash.Contains(s2));
            }
            else 
            {   // both must be valid False
                result = (validFalseHash.Contains(s1) == validFalseHash.Contains(s2));
            }

            return result;
        }
    }
}
