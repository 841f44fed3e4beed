/*
 * Describes one method parameter in plain serializable fields, which start as empty strings and
 * false flags until the constructor or a caller sets them.
 */
using System;

namespace SourceCode.EventBus.Authoring
{
    /// <summary>
    /// A parameter of a policy's method: its name and .NET type name.
    /// </summary>
    [Serializable]
    public class PolicyField
    {
        public string Name = "";
        public string PolicyType = "";
        public bool IsList = false;
        public bool IsValueType = false;
        public bool IsRequired = false;

        public PolicyField()
        {
        }

        /// <summary>
        /// Copies each argument unchecked, so a null string replaces its empty default.
        /// </summary>
        public PolicyField(string name, string policyType, bool isList, bool isValueType, bool isRequired)
        {
            this.Name = name;
            this.PolicyType = policyType;
            this.IsList = isList;
            this.IsValueType = isValueType;
            this.IsRequired = isRequired;
        }
    }
}
