using System;
using SourceCode.Web.Api.Common;

namespace SourceCode.Web.Api.Workflow.Discovery
{
    /// <summary>
    /// Attributes a <see cref="System.Reflection.MethodInfo"/> with a group name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class MethodGroupAttribute : Attribute
    {
        /// <summary>
        /// The group name.
        /// </summary>
        public string GroupName { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="groupName">The group name to create.</param>
        public MethodGroupAttribute(string groupName)
        {
            // A group name must have visible content.
            Requires.NotNullOrWhiteSpace(groupName, nameof(groupName));
            GroupName = groupName;
        }
    }
}
