/*
 * Plain data holder pairing a name and type with a count.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Categories.Client
{
	public class CategoryDataCount
	{
		public string Name { get; set; }
		public string Type { get; set; }
		public int Count { get; set; }
	}
}
