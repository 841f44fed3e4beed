/*
 * Converts process wizard users between the WebDesigner forms type and this service's type, making
 * sure each carries a display name. When DisplayName equals FQN, the name is looked up through a
 * new UserRoleManagerCache, and if that leaves it empty it is derived from FQN. Both Convert
 * directions apply the same rules and write the resolved name back into the object passed in, and
 * the GetEnumerable overloads apply Convert lazily to each element of a sequence.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.K2Management.Extensions;

namespace SourceCode.SmartObjects.Services.K2Management.Security.SmartWizard
{
    /// <summary>
    /// Adds FQN and DisplayName to the Id and Name it inherits from ProcessWizard.
    /// </summary>
    public class ProcessWizardUser : ProcessWizard
    {
        public string FQN { get; set; }
        public string DisplayName { get; set; }

        public static ProcessWizardUser Convert (WebDesigner.Framework.Forms.ProcessWizardUser value)
        {
            // A null user is rejected before any cache lookup.
            if (value == null) throw new ArgumentNullException(nameof(value));

            // Matching values, including both being null, trigger a lookup; a new cache instance
            // is created on every such call.
            if (value.FQN == value.DisplayName)
            {
                var usercache = new Model.Cache.UserRoleManagerCache();
                // This writes into the caller's object, not only into the returned copy.
                value.DisplayName = usercache.GetUserGroupDisplayName(value.FQN);
            }

            // Fallback takes the part after the first backslash, e.g. "DOMAIN\jdoe" gives "jdoe";
            // an FQN with no backslash is used as it is.
            if (string.IsNullOrEmpty(value.DisplayName)) value.DisplayName = value.FQN.Contains("\\") ? value.FQN.Split('\\')[1] : value.FQN;

            return new ProcessWizardUser
            {
                Id = value.Id,
                Name = value.Name,
                FQN = value.FQN,
                DisplayName = value.DisplayName
            };
        }

        public static WebDesigner.Framework.Forms.ProcessWizardUser Convert (ProcessWizardUser value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            // Same display-name rules as the opposite Convert, again writing into the argument.
            if (value.FQN == value.DisplayName)
            {
                var usercache = new Model.Cache.UserRoleManagerCache();
                value.DisplayName = usercache.GetUserGroupDisplayName(value.FQN);
            }

            // Same fallback as in the opposite Convert.
            if (string.IsNullOrEmpty(value.DisplayName)) value.DisplayName = value.FQN.Contains("\\") ? value.FQN.Split('\\')[1] : value.FQN;

            return new WebDesigner.Framework.Forms.ProcessWizardUser
            {
                Id = value.Id,
                Name = value.Name,
                FQN = value.FQN,
                DisplayName = value.DisplayName
            };
        }

        public static IEnumerable<ProcessWizardUser> GetEnumerable(IEnumerable<WebDesigner.Framework.Forms.ProcessWizardUser> values)
        {
            // Deferred: nothing is converted until the sequence is enumerated, so a null element
            // throws ArgumentNullException during enumeration rather than when this is called.
            foreach (var value in values.EmptyIfNull())
                yield return Convert(value);
        }

        public static IEnumerable<WebDesigner.Framework.Forms.ProcessWizardUser> GetEnumerable(IEnumerable<ProcessWizardUser> values)
        {
            // Mirror of the other overload, converting in the opposite direction, with the same
            // deferred behaviour.
            foreach (var value in values.EmptyIfNull())
                yield return Convert(value);
        }
    }
}
