using SourceCode.Web.Api.Common;
using System;

namespace SourceCode.Web.Api.Scim.Discovery
{
    /// <summary>
    /// Swagger grouping of APIs into related groups.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class MethodGroupAttribute : Attribute
    {
        /// <summary>
        /// Gets the Name of the group that the given method belongs to.
        /// </summary>
        public string GroupName { get; private set; }

        /// <summary>
        /// Constructs a new <see cref="MethodGroupAttribute"/> from a defined name.
        /// </summary>
        /// <param name="groupName">The name assigned to this method group.</param>
        /// <exception cref="ArgumentException"><paramref name="groupName"/> is invalid.</exception>
        public MethodGroupAttribute(string groupName)
        {
            // Null, empty or whitespace names are rejected, and a method can carry only one group.
            Requires.NotNullOrWhiteSpace(groupName, nameof(groupName));
            GroupName = groupName;
        }
    }
}
