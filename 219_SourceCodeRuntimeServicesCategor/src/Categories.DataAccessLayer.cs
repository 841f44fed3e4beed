/*
 * Looks up category ids in the CategoryDB database through stored procedures, creating and
 * disposing a data-access context from settings built once in the constructor. A path lookup asks
 * the procedure not to create missing categories and reads the id back from a reference value. A
 * data lookup returns a scalar, using -1 when none comes back.
 */
using System;
using SourceCode.Data;
using SourceCode.Data.Sql;

namespace SourceCode.Runtime.Services.Categories
{
	internal class CategoriesDataAccessLayer : ICategoriesDataService
	{
		private const string _categoriesDB = "CategoryDB";
		private DacSettings _dacSettings;

		/// <summary>
		/// Falls back to the default SQL provider.
		/// </summary>
		public CategoriesDataAccessLayer()
			: this(SqlDataAccessProvider.Default) { }

		public CategoriesDataAccessLayer(IDataAccessProvider dataAccessProvider)
		{
			if (dataAccessProvider == null)
				throw new ArgumentNullException(nameof(dataAccessProvider));

			_dacSettings = new DacSettings(dataAccessProvider, _categoriesDB);
		}

		/// <summary>
		/// Select a category id by category path
		/// </summary>
		public int SelectCategoryIdByPath(string[] path, int identityId)
		{
			using (var dac = _dacSettings.Create())
			{
				var id = DbRefValue.Create<int>();
				// With CreateIfNotExists set to 0 this only resolves paths. The id variable is
				// passed as ID so its Result can be read after the call.
				dac.ExecuteNonQuery("[Category].[EvaluateCategoryPath]",
					"Path", new NVarcharArray(path),
					"SystemID", 1,
					"CreateIfNotExists", 0,
					"ID", id,
					"UserId", identityId,
					"Guid", null);

				return id.Result;
			}
		}

		/// <summary>
		/// Select a category id by data (and datatype)
		/// </summary>
		public int SelectCategoryIdByDataId(string data, string dataType, int identityId)
		{
			using (var dac = _dacSettings.Create())
			{
				var id = dac.ExecuteScalar<int?>("[Category].[SelectCategoryIdByDataId]",
					"Data", data,
					"DataType", dataType,
					"UserId", identityId);

				// A null scalar, for example when no category matches, becomes -1.
				return id ?? -1;
			}
		}
	}
}
