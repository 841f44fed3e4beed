/// <summary>
/// The owner kind K2Sql.LoadFields reads fields for: 1 to 3 are the process instance, activity
/// instance and destination, which callers pass as numbers.
/// </summary>
internal enum FieldTypeEnum
{
	SlotDest = 4
}
