/*
 * Attribute a hostable class can carry several times, once per dependency name; GetDependencies
 * reads the names back from a type, ignoring attributes declared on base classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Hosting.Server.Interfaces
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class HostedServerDependencyAttribute : Attribute
    {
        public string Dependency { get; private set; }

        public HostedServerDependencyAttribute(string dependency)
        {
            Dependency = dependency;
        }

        public static List<string> GetDependencies(Type hostableType)
        {
            if (hostableType == null)
            {
                throw new ArgumentNullException("hostableType");
            }

            // A type carrying none of these attributes yields an empty list, not null.
            var attributes = (HostedServerDependencyAttribute[])hostableType.GetCustomAttributes(typeof(HostedServerDependencyAttribute), false);

            return attributes.Select(x => x.Dependency).ToList();
        }
    }
}
