/*
 * Turns plain security label names into SecurityLabel models, marks which one is the instance
 * default, and lets the caller fill in further details per label. The conversion is a lazy
 * iterator: each model is built, passed to the optional callback and yielded only as the caller
 * enumerates. Anything the callback uses must therefore still be available at that time.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.K2Management.Security.SecurityManagement
{
    /// <summary>
    /// Represents a security API security label
    /// </summary>
    public class SecurityLabel
    {
        /// <summary>Name of the security label.</summary>
        public string LabelName { get; set; }

        /// <summary>Authentication for provider.</summary>
        public string AuthSecurityProvider { get; set; }

        /// <summary>User name.</summary>
        public string UserName { get; set; }

        /// <summary>Additional application-specific data about the security label.</summary>
        public string ExtraData { get; set; }

        /// <summary>True if default security label; otherwise, false.</summary>
        public bool IsDefaultLabel { get; set; }

        /// <summary>
        /// Converts a collection of security label names to a more complex model
        /// </summary>
        /// <param name="securityLabels">The collection of security labels names.</param>
        /// <param name="defaultLabelName">The name of the instance default security label.</param>
        /// <param name="resolveDetailsAction">Optional action that fills in additional details for each security label.</param>
        /// <returns>A collection of models correlating to the input with additional properties</returns>
        public static IEnumerable<SecurityLabel> CreateFromLabels(IEnumerable<string> securityLabels, string defaultLabelName, Action<SecurityLabel> resolveDetailsAction = null)
        {
            // Because the method is an iterator, this check runs on the first enumeration, not
            // when the method is called.
            if (securityLabels == null)
            {
                throw new ArgumentNullException("securityLabels");
            }

            foreach (string label in securityLabels)
            {
                // The default match is ordinal and case-sensitive: with default K2, label K2 is
                // marked and k2 is not. A null, empty or whitespace default marks no label.
                SecurityLabel item = new SecurityLabel()
                {
                    LabelName = label,
                    IsDefaultLabel = !string.IsNullOrWhiteSpace(defaultLabelName) && label.Equals(defaultLabelName)
                };

                if (resolveDetailsAction != null)
                {
                    resolveDetailsAction(item);
                }

                yield return item;
            }
        }
    }
}
