// Stand-in for the text functions of SourceCode.Workflow.Functions (see SourceCode.Workflow.Functions.csproj).
namespace SourceCode.Workflow.Functions
{
	public static class TextManipulation
	{
		/// <summary>
		/// The values one after another, with the separator between each two.
		/// </summary>
		public static string Join(string[] Values, string Seperator)
		{
			return string.Join(Seperator, Values);
		}
	}
}
