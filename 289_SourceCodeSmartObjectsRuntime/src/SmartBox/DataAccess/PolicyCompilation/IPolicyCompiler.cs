/*
 * Declares an internal contract for generating text from a PolicyDefinition, so callers can hold
 * this interface instead of a concrete generator. Five members return lists of strings: those for
 * creating a policy, setting secured-by or extended-to links, and including or excluding the
 * secured object. The other nine each return one string.
 */
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace SourceCode.SmartObjects.Runtime.SmartBox.DataAccess.PolicyCompilation
{
    interface IPolicyCompiler
    {
        IList<string> GenerateCreatePolicy(PolicyDefinition policy);

        /// <summary>
        /// The flag is optional and defaults to true, so leaving it out is the same as passing
        /// true; the same holds for GenerateForSetSecuredByToNone and for isEnabled on
        /// GenerateSetExtendedTo.
        /// </summary>
        IList<string> GenerateSetSecuredBy(PolicyDefinition policy, bool isSecuredObjectInPolicy = true);

        IList<string> GenerateForSetSecuredByToNone(PolicyDefinition policy, bool isSecuredObjectInPolicy = true);

        string GenerateGetSmartObjectItemsWithUserCount(PolicyDefinition policy);

        string GenerateGetAclUsersByKeys(PolicyDefinition policy);

        string GenerateInsertUsers_view1(PolicyDefinition policy);
        
        string GenerateDeleteUsers_view1(PolicyDefinition policy);
        
        string GenerateGetUsersWithAssignedSMOItemsCount(PolicyDefinition policy);
        
        string GenerateACLTableGetSMOItemsByAssignedUser(PolicyDefinition policy);
        
        string GenerateAClTableInsertUsers_View2(PolicyDefinition policy);
        
        string GenerateACLTableDeleteUsers_View2(PolicyDefinition policy);
        
        string GenerateACLTableDeleteUsersWithAllData(PolicyDefinition policy);

        IList<string> GenerateSetExtendedTo(PolicyDefinition policy, bool isEnabled = true);

        IList<string> GenerateIncludeExludeSecuredObjectInPolicy(PolicyDefinition policy, bool include);
        
    }
}
