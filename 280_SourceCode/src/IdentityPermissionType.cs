/// <summary>
/// Whether a rights entry names a user or a group.
/// </summary>
internal enum IdentityPermissionType
{
	User,
	Group
}
