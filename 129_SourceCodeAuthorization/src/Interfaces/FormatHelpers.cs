/*
 * Builds localized, readable descriptions of authorization entities and identities for error
 * messages, and splits a comma-separated database error record into fields. Each Format overload
 * first picks an outer template by kind, then an inner template by whether an ID and a name are
 * present. It fills the inner one with the name and ID and wraps the result in the outer one. Both
 * overloads accept null by falling back to the generic templates, and the CSV parser reads only up
 * to the first line break that ends a field.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Authorization.Interfaces
{
    static class FormatHelpers
    {
        /// <summary>
        /// A null entity becomes type -1, an empty ID and a null name, so it gets the generic
        /// entity template and the no-ID-no-name text for non-actions.
        /// </summary>
        public static String Format(IAuthorizationEntity entity)
        {
            EntityType entityType = entity == null ? (EntityType)(-1) : entity.EntityType;
            Guid id = entity == null ? Guid.Empty : entity.ID;
            String name = entity == null ? null : entity.Name;

            String entityTypeString;
            switch (entityType)
            {
                case EntityType.Class:
                    entityTypeString = Properties.Resources.Format_Class;
                    break;
                case EntityType.Object:
                    entityTypeString = Properties.Resources.Format_Object;
                    break;
                case EntityType.Action:
                    entityTypeString = Properties.Resources.Format_Action;
                    break;
                default:
                    entityTypeString = Properties.Resources.Format_Entity;
                    break;
            }

            // A non-empty name wins whether or not an ID exists, an ID alone gives Format_ID, and
            // neither gives a no-ID-no-name template that differs only for actions; e.g. an action
            // with an empty Guid and the name View uses Format_Name.
            String entityInstanceString;
            if (id == Guid.Empty)
            {
                if (String.IsNullOrEmpty(name))
                {
                    if (entityType == EntityType.Action)
                    {
                        entityInstanceString = Properties.Resources.Format_NoIDNoName_Action;
                    }
                    else
                    {
                        entityInstanceString = Properties.Resources.Format_NoIDNoName_Other;
                    }
                }
                else
                {
                    entityInstanceString = Properties.Resources.Format_Name;
                }
            }
            else if (String.IsNullOrEmpty(name))
            {
                entityInstanceString = Properties.Resources.Format_ID;
            }
            else
            {
                entityInstanceString = Properties.Resources.Format_Name;
            }

            // Name and id are always passed in that order, so each inner template uses placeholder
            // 0 for the name or 1 for the ID; the filled text then becomes argument 0 of the outer
            // template.
            String entityString = String.Format(CultureInfo.CurrentCulture, entityInstanceString, name, id);
            return String.Format(CultureInfo.CurrentCulture, entityTypeString, entityString);
        }

        public static String Format(IIdentityReference identity)
        {
            // A null identity maps to type -1 (unchecked because of the enum cast), ID 0 and a
            // null name, which selects the generic identity template.
            IdentityType identityType = identity == null ? unchecked((IdentityType)(-1)) : identity.Type;
            Int32 id = identity == null ? 0 : identity.ID;
            String name = identity == null ? null : identity.FullyQualifiedName.FQN;

            String identityTypeString;
            switch (identityType)
            {
                case IdentityType.User:
                    identityTypeString = Properties.Resources.Format_User;
                    break;
                case IdentityType.Role:
                    identityTypeString = Properties.Resources.Format_Role;
                    break;
                case IdentityType.Group:
                    identityTypeString = Properties.Resources.Format_Group;
                    break;
                default:
                    identityTypeString = Properties.Resources.Format_Identity;
                    break;
            }

            String identityInstanceString;

            // Same choice as for entities with ID 0 meaning no ID; when there is neither an ID nor
            // a name, the user variant is used for every identity type.
            if (id == 0)
            {
                if (String.IsNullOrEmpty(name))
                {
                    identityInstanceString = Properties.Resources.Format_NoIDNoName_User;
                }
                else
                {
                    identityInstanceString = Properties.Resources.Format_Name;
                }
            }
            else if (String.IsNullOrEmpty(name))
            {
                identityInstanceString = Properties.Resources.Format_ID;
            }
            else
            {
                identityInstanceString = Properties.Resources.Format_Name;
            }

            String identityString = String.Format(CultureInfo.CurrentCulture, identityInstanceString, name, id);
            return String.Format(CultureInfo.CurrentCulture, identityTypeString, identityString);
        }

        /// <summary>
        /// Splits the first record of a CSV-style text into fields, where quoted fields may hold
        /// commas and doubled quotes; throws on null or empty input and on a quote that never
        /// closes.
        /// </summary>
        public static String[] ParseDbCsvExceptionMessage(String record)
        {
            if (String.IsNullOrEmpty(record)) { throw new ArgumentException("Record cannot be empty or null", "record"); }
            List<String> fieldData = new List<String>();

            Int32 i = 0, idx, maxLength = record.Length;

            while (i < record.Length)
            {
                // Quoted field: the search for the closing quote skips each doubled-quote pair.
                // For a,"b""c",d the quote at 2 leads to one at 4; 5 is also a quote, so the
                // search resumes at 6 and finds 7, and the field b""c is unescaped to b"c.
                if (record[i] == '"')
                {
                    idx = i + 1;
                    idx = record.IndexOf('"', idx);
                    while (idx >= 0 && (idx < (record.Length - 1) && record[idx + 1] == '"' && record[idx + 1] != ','))
                    {
                        idx = record.IndexOf('"', idx + 2);
                    }
                    if (idx == -1) { throw new ArgumentException("Unclosed escaped CSV field found", "record"); }

                    String value = record.Substring(i + 1, idx - i - 1).Replace("\"\"", "\"");
                    fieldData.Add(value);

                    // Stops when a line break follows the closing quote.
                    if (idx + 1 < record.Length && (record[idx + 1] == '\r' || record[idx + 1] == '\n')) { break; }
                    // Skips the closing quote and the character after it, which is taken as the
                    // separating comma; at the end of input the loop condition ends parsing.
                    i = idx + 2;
                    if (i >= record.Length) { continue; }
                    if (record[i] == '\r') { break; }
                    if (record[i] == '\n') { break; }
                    continue;
                }
                // Unquoted field: it ends at the next comma or at the first line break at or after
                // i, whichever comes first; maxLength holds that line break's index or -1.
                idx = record.IndexOf(',', i);

                maxLength = record.IndexOfAny(new Char[] { '\r', '\n' }, i);
                if (maxLength > 0 && (idx == -1 || maxLength < idx)) { idx = maxLength; }

                if (idx == -1)
                {
                    fieldData.Add(record.Substring(i));
                    i = record.Length;
                }
                else
                {
                    String value = record.Substring(i, idx - i);
                    fieldData.Add(value);

                    i = idx + 1;
                }
                // When the field just ended at the line break, i equals its index plus one and
                // parsing stops, so later lines are ignored.
                if (i == (maxLength + 1)) { break; }
            }
            // Looks at the last character of the whole input: "a," yields a and then i reaches the
            // end, so this adds the second, empty field, giving a and "".
            if (record.EndsWith(",", StringComparison.OrdinalIgnoreCase))
            {
                fieldData.Add(String.Empty);
            }

            return fieldData.ToArray();
        }
    }
}
