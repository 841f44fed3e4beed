namespace SourceCode.Data.DBCustomTypes
{
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    /// <summary>
    /// The Custom types for Identity And Containers Ids
    /// </summary>
    public static class IdentityAndContainerIds
    {
        /// <summary>
        /// Get Identity And Container Ids for given Identity id
        /// </summary>
        public static IEnumerable<int> GetIdentityAndContainerIds(int identityID, bool recursive, bool enabled, Dac dac)
        {
            var ret = new List<int>();

            // Parameters are listed as alternating name and value pairs, so each name must stay
            // directly before its value.
            var customType = new List<object> { "ForIdentityID", identityID, "Recursive", recursive, "Enabled", enabled };

            using (var reader = dac.ExecuteReader("[Identity].[GetIdentityAndContainerIDs]", customType))
            {
                // All rows are copied into the list before the reader is disposed, and no rows
                // yields an empty sequence.
                while (reader.Read())
                {
                    ret.Add(reader.GetInt32(0));
                }
            }

            return ret.AsEnumerable();
        }
    }
}
