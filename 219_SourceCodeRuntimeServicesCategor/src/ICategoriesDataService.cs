/*
 * Declares lookups that resolve a category id from a path or data identifier, per identity.
 */
namespace SourceCode.Runtime.Services.Categories
{
	public interface ICategoriesDataService
	{
		int SelectCategoryIdByPath(string[] path, int identityId);

		int SelectCategoryIdByDataId(string data, string dataType, int identityId);
	}
}
