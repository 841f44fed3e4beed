/*
 * Base for value generators driven by XML Schema facets. CheckFacets copies the length, minimum
 * length, maximum length and enumeration facets that a CompiledFacets object flags as present. The
 * Process methods then pad a caller's StringBuilder with underscores or truncate it to meet those
 * limits, each limit reduced by the number of digits in the index argument. GetEnumerationValue
 * cycles through the allowed values using the occurNum counter, and GenerateValue here returns an
 * empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SourceCode.Workflow.Common.Xml
{
    /// <summary>
        /// Provides access to common members shared by the XML Schema facet value generator classes.
        /// 生成遵守约束规则的值
    /// </summary>
    class Generator_facetBase : XmlValueGenerator
    {
        #region 成员
        /// <summary>
        /// -1 marks a facet that CheckFacets has not set.
        /// </summary>
        protected int minLength = -1;
        protected int maxLength = -1;
        /// <summary>
        /// The value of the Length property variable.
        /// </summary>
        protected int length = -1;
        #endregion

        internal void CheckFacets(CompiledFacets genFacets)
        {
            if (genFacets != null)
            {
                RestrictionFlags flags = genFacets.Flags;
                // Facets whose flag bit is clear keep their previous values; a null argument
                // changes nothing.
                if ((flags & RestrictionFlags.Length) != 0)
                {
                    length = genFacets.Length;
                }
                if ((flags & RestrictionFlags.MinLength) != 0)
                {
                    this.minLength = genFacets.MinLength;
                }
                if ((flags & RestrictionFlags.MaxLength) != 0)
                {
                    this.maxLength = genFacets.MaxLength;
                }
                if ((flags & RestrictionFlags.Enumeration) != 0)
                {
                    this.AllowedValues = genFacets.Enumeration;
                }
            }
        }

        public override string GenerateValue()
        {
            return string.Empty;
        }

        public object GetEnumerationValue()
        {
            try
            {
                // Cycles through the values in order: with three allowed values, successive calls
                // return items 0, 1, 2, 0.
                return AllowedValues[occurNum++ % AllowedValues.Count];
            }
            catch (OverflowException)
            {
                // Restarts the cycle at the first value when the counter overflows.
                occurNum = 0;
                return AllowedValues[occurNum++];
            }
        }

        /// <summary>
        /// 通过添加“_”和截取处理值达到长度约束规则
        /// </summary>
        /// <param name="genString"></param>
        /// <param name="index"></param>
        public void ProcessLengthFacet(ref StringBuilder genString, int index)
        {
            int genStringLength = genString.Length;
            int indexlength = index.ToString().Length;
            // Example: length 10 and index 7 give a target of 9; a 12-character string is cut to
            // its first 9 characters and a 3-character one gets 6 underscores. The target never
            // goes below zero.
            int tempLength = Math.Max(0, length - indexlength);
            if (genStringLength > tempLength)
            {
                genString.Remove(tempLength, genStringLength - tempLength);
                return;
            }
            if (genStringLength < tempLength)
            {
                int num = tempLength - genStringLength;
                for (int i = 0; i < num; i++)
                {
                    genString.Append("_");
                }
            }
        }

        public void ProcessMinLengthFacet(ref StringBuilder genString, int index)
        {
            int genStringLength = genString.Length;
            int indexlength = index.ToString().Length;
            // Not clamped, so a minLength of -1, or one smaller than the digit count, gives a
            // negative target and no padding; this method never shortens the string.
            int tempLength = minLength - indexlength;
            if (genStringLength < tempLength)
            {
                int num = tempLength - genStringLength;
                for (int i = 0; i < num; i++)
                {
                    genString.Append("_");
                }
            }
        }

        public void ProcessMaxLengthFacet(ref StringBuilder genString, int index)
        {
            int genStringLength = genString.Length;
            int indexlength = index.ToString().Length;
            // Only truncates, so a shorter string is left as it is. Example: maxLength 5 and index
            // 12 give a target of 3, and "abcdef" becomes "abc".
            int tempLength = Math.Max(0, maxLength - indexlength);
            if (genStringLength > tempLength)
            {
                genString.Remove(tempLength, genStringLength - tempLength);
            }
        }
    }
}
