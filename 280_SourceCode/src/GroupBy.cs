/// <summary>
/// How a rights archive is keyed: by process set (entries name users or groups) or by user or
/// group (entries name process sets).
/// </summary>
internal enum GroupBy
{
	ByProcSet,
	ByUser
}
