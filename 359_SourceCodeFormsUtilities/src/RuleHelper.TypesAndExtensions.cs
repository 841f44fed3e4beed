using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using Authoring = SourceCode.Forms.Authoring;
using Design = SourceCode.Forms.Utilities.Design;
using Eventing = SourceCode.Forms.Authoring.Eventing;

namespace SourceCode.Forms.Utilities
{
    #region RuleHelper

    /// <summary>
    /// This class encapsulates helper methods for rules
    /// </summary>
    public partial class RuleHelper : IDisposable
    {
        /// <summary>
        /// This is also included because class RuleValidateMode is internal,
        /// and this is a public function parameter. Be warned, if, for any
        /// reason, the values in RuleValidateMode, both the public and internal
        /// versions, get changed, the changes need to be applied to the conversion
        /// helper methods in RuleHelper as well.
        /// </summary>
        public enum ContextType
        {
            /// <summary>
            /// undefined
            /// </summary>
            UNDEFINED,

            /// <summary>
            /// form
            /// </summary>
            FORM,

            /// <summary>
            /// view
            /// </summary>
            VIEW,

            /// <summary>
            /// control
            /// </summary>
            CONTROL
        }

        #region Local structures

        internal partial struct ValidationMessageParts
        {
            /// <summary>
            /// Splits the error message into its sections. Every field gets a default before the
            /// early returns, as a struct constructor must assign all fields before it returns. A
            /// null or empty message leaves all the defaults in place.
            /// </summary>
            internal ValidationMessageParts(SourceCode.Framework.ValidationError sourceError)
            {
                SourceError = sourceError;
                ReferenceAs = String.Empty;
                RefName = String.Empty;
                RefDisplayName = String.Empty;
                RefType = Design.ReferenceType.Unknown;
                RefStatus = Design.ReferenceStatus.None;
                RefGuid = System.Guid.Empty;

                String message = SourceError.Message;
                if (String.IsNullOrEmpty(message)) return;

                // Regular expression to parse a comma-separated string with quotes around values
                // This is needed because the split object has a bug that it does not allow us to
                // send a set of quotes around any incidental commas in the source string, which,
                // in our case, are the display/value combinations, which can have commas in them.
                Regex regexToSplitByCommas = new Regex(@"(?:^|,)(""(?:[^""]+|"""")*""|[^,]*)", RegexOptions.Compiled);
                List<string> messageTokens = new List<string>();
                string thisToken = null;

                // Each match is one section with its leading comma, and quoted sections keep their
                // quotes. For example a,"b,c",d gives a, "b,c" and d.
                foreach (Match thisMatch in regexToSplitByCommas.Matches(message))
                {
                    thisToken = thisMatch.Value;
                    if (thisToken.Length == 0) messageTokens.Add("");
                    messageTokens.Add(thisToken.TrimStart(','));
                }

                string[] messageSections = messageTokens.ToArray();

                //[ValidationError][0/Position]["MB_NAME"][TableBinding]:[DataBinding::name][could not be resolved].
                if (messageSections.Length == 3 && messageSections[0] == "ValidationError")
                {
                    // A three-section message starting with ValidationError reads only the
                    // reference type and is always marked Error. Guid, name and display name keep
                    // their defaults.
                    ReferenceAs = messageSections[0]; // The word ValidationError
                    RefType = Design.ReferenceType.Parse(messageSections[1]); // "TableBinding" or "DataBinding"
                    RefStatus = Design.ReferenceStatus.Error;   // We know this is an error In this case
                    return; // We have extracted the minimum information we need to proceed.
                }

                #region General Validations

                // Order of the sections, first section is always the type of validation
                if (messageSections.Length > 0)
                    ReferenceAs = messageSections[0];

                // Second section is the Reference Type, can be parsed using the ReferenceType.Parse method
                if (messageSections.Length > 1)
                    RefType = Design.ReferenceType.Parse(messageSections[1]);

                // Third section is the Validation Status.  Can be parsed using the EnumParser.TryParse method
                if (messageSections.Length > 2)
                    EnumParser<Design.ReferenceStatus>.TryParse(messageSections[2], false, out RefStatus);

                // Fourth section is the Validation GUID.  Can be parsed using the GuidHelper.TryParse method
                if (messageSections.Length > 3)
                    Authoring.GuidHelper.TryParse(messageSections[3], out RefGuid);

                // Fifth section is the RefName.  Can be directly read and assigned
                if (messageSections.Length > 4)
                    RefName = messageSections[4];

                // Sixth section is the DisplayName.
                if (messageSections.Length > 5)
                    RefDisplayName = messageSections[5];

                #endregion
            }

        }

        #endregion

    }

    /// <summary>
    /// Lookups by definition id over event and authoring collections.
    /// </summary>
    internal static class RuleExtensionMethods
    {
        /// <summary>
        /// Returns the first event whose definition id matches and whose type is Rule; events of
        /// other types with the same id are passed over. A null collection or no match gives null.
        /// </summary>
        internal static Eventing.Event GetByDefinitionGuid(this Eventing.EventCollection items, Guid definitionGuid)
        {
            if (items == null)
                return null;

            foreach (Eventing.Event item in items)
            {
                if (item.DefinitionGuid.Equals(definitionGuid) && item.EventType == Eventing.EventType.Rule)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Returns the first item with a matching definition id, with no type filter. A null
        /// collection or no match gives default(T), which is null for reference types.
        /// </summary>
        internal static T GetByDefinitionGuid<P, T>(this Authoring.BaseCollection<P, T> items, Guid definitionGuid) where P : Authoring.BaseObject where T : Authoring.BaseObject, Eventing.IPredecessorSortable<T>
        {
            if (items == null)
                return default(T);

            foreach (T item in items)
            {
                if (item.DefinitionGuid == definitionGuid)
                    return item;
            }
            return default(T);
        }
    }
    #endregion
}
