/*
 * Helpers used by the authorization actions. Validate checks that an entity already found matches
 * the ID and name supplied. GetClass and GetAction look up an item through an AuthorizationClient
 * by ID first and then by name. The lookups return null rather than throwing when nothing matches,
 * and Validate is where a mismatch becomes an exception.
 */
using SourceCode.Authorization.Client;
using SourceCode.Authorization.Interfaces;
using SourceCode.Hosting.Server.Interfaces;
using System;

namespace SourceCode.Install.Package.Actions.Authorization
{
    internal static class Extensions
    {
        /// <summary>
        /// A null entity means there is nothing to compare, so it passes. An empty ID or empty name
        /// skips that half of the check, so either identifier alone can be validated.
        /// </summary>
        public static void Validate(this IAuthorizationEntity entity, Guid id, string name)
        {
            if (entity != null)
            {
                if (id != Guid.Empty && entity.ID != id)
                {
                    // The message is given the existing name, the requested ID and the existing
                    // ID, in that order.
                    throw new Exception(string.Format(Resources.ItemAlreadyRegisterdWithDifferentIDNameException, entity.Name, id, entity.ID));
                }

                // string.Equals here is ordinal and case-sensitive, so a requested 'Form' against
                // an existing 'form' throws.
                if (!string.IsNullOrEmpty(name) && !name.Equals(entity.Name))
                {
                    throw new Exception(string.Format(Resources.ItemAlreadyRegisterdWithDifferentIDNameException, entity.ID, name, entity.Name));
                }
            }
        }

        public static IAuthorizationClass GetClass(this AuthorizationClient client, Guid id, string name)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            IAuthorizationClass cls = null;

            if (id != Guid.Empty)
            {
                cls = client.GetClass(id);
            }

            // The name lookup runs only when the ID was empty or found nothing, so a stale or
            // unknown ID still resolves by name.
            if (cls == null && !string.IsNullOrEmpty(name))
            {
                cls = client.GetClass(name);
            }

            return cls;
        }

        public static IAuthorizationAction GetAction(this AuthorizationClient client, Guid id, string name, Guid classID)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            IAuthorizationAction action = null;

            if (id != Guid.Empty)
            {
                action = client.GetAction(id);
            }

            // Action names are looked up within a class, so the name fallback is skipped when no
            // class ID is given.
            if (action == null && !string.IsNullOrEmpty(name) && classID != Guid.Empty)
            {
                action = client.GetAction(name, classID);
            }

            return action;
        }
    }

}
