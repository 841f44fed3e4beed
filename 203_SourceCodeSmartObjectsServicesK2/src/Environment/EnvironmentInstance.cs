/*
 * Builds local environment-instance objects from client-library instances, optionally paired with
 * their templates, and yields them lazily from a sequence of instance/template tuples. A null
 * instance converts to null. A missing template leaves the template name null and marks the
 * instance as not on the default template, so the display name still gets a parenthesised suffix.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.K2Management.Environment
{
    public class EnvironmentInstance
    {
        public System.Guid ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsDefault { get; set; }
        public string TemplateName { get; set; }
        public bool IsDefaultTemplate { get; set; }

        /// <summary>
        /// For an instance named Prod on a non-default template named Custom this gives "Prod
        /// (Custom)", and on the default template just "Prod". With no template, TemplateName is
        /// null and the result is "Prod ()".
        /// </summary>
        public string TreeControlDisplayName
        {
            get
            {
                if (!this.IsDefaultTemplate)
                    return string.Format("{0} ({1})", this.Name, this.TemplateName);
                else
                    return this.Name;
            }
        }

        internal static EnvironmentInstance Convert(SourceCode.EnvironmentSettings.Client.EnvironmentInstance value)
        {
            if (value == null)
                return null;

            return new EnvironmentInstance
            {
                ID = System.Guid.Parse(value.EnvironmentId),
                Name = value.EnvironmentName,
                Description = value.EnvironmentDescription,
                IsDefault = value.IsDefaultEnvironment
            };
        }

        /// <summary>
        /// The null-conditional reads let Template be null, in which case IsDefaultTemplate falls
        /// back to false.
        /// </summary>
        internal static EnvironmentInstance Convert(SourceCode.EnvironmentSettings.Client.EnvironmentInstance value, SourceCode.EnvironmentSettings.Client.EnvironmentTemplate Template)
        {
            if (value == null)
                return null;

            return new EnvironmentInstance
            {
                ID = System.Guid.Parse(value.EnvironmentId),
                Name = value.EnvironmentName,
                Description = value.EnvironmentDescription,
                IsDefault = value.IsDefaultEnvironment,
                TemplateName = Template?.TemplateName,
                IsDefaultTemplate = Template?.IsDefaultTemplate ?? false
            };
        }

        /// <summary>
        /// Only null tuples are skipped. A tuple whose instance is null still yields a null entry,
        /// because Convert returns null for it. Nothing is converted until the result is
        /// enumerated.
        /// </summary>
        internal static IEnumerable<EnvironmentInstance> GetEnumerable(IEnumerable<Tuple<SourceCode.EnvironmentSettings.Client.EnvironmentInstance, SourceCode.EnvironmentSettings.Client.EnvironmentTemplate>> values)
        {
            foreach (var v in values.Where(i => i != null))
                yield return Convert(v.Item1, v.Item2);
        }
    }
}
