namespace SourceCode.Workflow.LogExtensions
{
	internal static class SystemExtensions
	{
		/// <summary>
		/// Equals that takes nulls: two nulls are equal, a null and a value are not.
		/// </summary>
		internal static bool IsEqual(object first, object second)
		{
			return ReferenceEquals(first, second) || (first != null && first.Equals(second));
		}
	}
}
