/*
 * Holds property-name strings, each produced by nameof from its own constant name, grouped by
 * whether they apply to groups, users or both.
 */
namespace SourceCode.Sync.Providers.SP.Entities
{
  static class PropertyReference
  {
    // Group properties:
    internal const string Users = nameof(Users);
    /// <summary>
    /// nameof yields the bare identifier, so this value is the text "AllowMembersEditMembership";
    /// renaming any constant here also changes its string value.
    /// </summary>
    internal const string AllowMembersEditMembership = nameof(AllowMembersEditMembership);
    internal const string AllowRequestToJoinLeave = nameof(AllowRequestToJoinLeave);
    internal const string AutoAcceptRequestToJoinLeave = nameof(AutoAcceptRequestToJoinLeave);
    internal const string OnlyAllowMembersViewMembership = nameof(OnlyAllowMembersViewMembership);
    internal const string OwnerTitle = nameof(OwnerTitle);
    internal const string RequestToJoinLeaveEmailSetting = nameof(RequestToJoinLeaveEmailSetting);

    // Web group properties/user properties:
    internal const string IsHiddenInUI = nameof(IsHiddenInUI);
    internal const string Description = nameof(Description);
    internal const string Id = nameof(Id);
    internal const string LoginName = nameof(LoginName);
    internal const string Title = nameof(Title);
    internal const string Email = nameof(Email);

    // User properties:
    internal const string Groups = nameof(Groups);
    internal const string PrincipalType = nameof(PrincipalType);
  }
}
