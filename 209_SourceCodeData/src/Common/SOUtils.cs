/*
 * Builds ADO.NET DataTables that describe SmartObject metadata (categories, objects, methods,
 * parameters, properties, foreign keys), builds DataTables that hold query results, and moves
 * values between SmartObject properties and SOParameter collections. Schema work follows a
 * create-then-fill pattern: a Create*Table method defines the columns and primary key, and each
 * Add* schema method checks that key with Rows.Contains before building a row. SmartObjects are
 * resolved through GetSmartObject and its siblings, which read and fill the connection's
 * ObjectCache, keyed by lower-cased name or alias. Query execution shapes a results table with
 * CreateQueryTable or CreateSOMethodTable, loads method inputs with SetPropertiesFromParameters or
 * SetPropertiesFromFilter, and copies returned values into rows with PopulateSOTable or
 * PopulateSOCollectionTable. The conversion methods at the end map between SmartObject property
 * types, DbType and CLR types.
 */
#pragma warning disable 1591
using System;
using System.IO;
using System.Web;
using System.Text;
using System.Data;
using System.Globalization;
using System.Threading;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using SourceCode.Categories.Client;
using SourceCode.Common.Graph;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Client.Filters;
using SourceCode.Data.Common;
using SourceCode.Data.Properties;
using SourceCode.Data.SmartObjectsClient;

namespace SourceCode.Data.Common
{
	/// <summary>
	/// Static helper class; the private constructor blocks instances, so every member is reached
	/// through the type name.
	/// </summary>
	internal sealed class SOUtils
	{
		#region Constructors
		private SOUtils()
		{
		}
		#endregion

		#region GetSchemaTables
		/// <summary>
		/// Categories schema: Id is the single key column, and ParentId is nullable so root
		/// categories can be stored. The invariant locale keeps key lookups and Select comparisons
		/// independent of the thread culture. IsSmartObject is false, which marks this as a
		/// metadata table; CreateSOMethodTable sets the same flag to true for query results.
		/// </summary>
		public static DataTable CreateCategoriesTable()
		{
			DataTable schemaTable = new DataTable("Categories");
			schemaTable.Locale = CultureInfo.InvariantCulture;
			DataColumn[] primaryKeyColumns = new DataColumn[1];

			DataColumn schemaColumn = schemaTable.Columns.Add("Id", Type.GetType("System.Int32"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = true;
			primaryKeyColumns[0] = schemaColumn;

			schemaColumn = schemaTable.Columns.Add("ParentId", Type.GetType("System.Int32"));
			schemaColumn.AllowDBNull = true;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("Name", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = true;
			schemaColumn.ReadOnly = false;
			schemaColumn.Unique = false;

			schemaTable.ExtendedProperties.Add("IsSmartObject", false);
			schemaTable.PrimaryKey = primaryKeyColumns;
			return schemaTable;
		}

		/// <summary>
		/// Adds a category row unless a row with the same Id exists, storing a null parentId as
		/// DBNull. Example: AddCategory(t, 4, null, "Root") followed by AddCategory(t, 4, 1,
		/// "Other") leaves one row, Id 4, with a DBNull parent and the name Root.
		/// </summary>
		public static void AddCategory(DataTable schemaTable, int categoryId, int? parentId, string categoryName)
		{
			object[] pkValues = new object[1];
			pkValues[0] = categoryId;
			if (!schemaTable.Rows.Contains(pkValues))
			{
				DataRow row = schemaTable.NewRow();
				row["Id"] = categoryId;
				if (parentId != null)
				{
					row["ParentId"] = parentId;
				}
				else
				{
					row["ParentId"] = DBNull.Value;
				}
				row["Name"] = categoryName;
				schemaTable.Rows.Add(row);
			}
		}

		public static void AddCategories(DataTable schemaTable, CategoryServer soCategories)
		{
			// Reads categories from the manager named by the ADP_LBL_SOCategories resource and
			// passes false straight to GetCategoryManager. A child's parent Id is copied when it
			// has a parent; otherwise null goes in, which AddCategory stores as DBNull.
			foreach (Category childCategory in soCategories.GetCategoryManager(Resources.ADP_LBL_SOCategories, false).Categories)
			{
				if (childCategory.ParentCategory != null)
				{
					AddCategory(
						schemaTable,
						childCategory.Id,
						childCategory.ParentCategory.Id,
						childCategory.Name);
				}
				else
				{
					AddCategory(
						schemaTable,
						childCategory.Id,
						null,
						childCategory.Name);
				}
			}
		}

		/// <summary>
		/// Objects schema with a composite key of MethodName, AliasName and CategoryId, so one
		/// object can appear once per category and once per alias. Unlike the other schema tables,
		/// the locale is the current culture, and that governs string comparisons in Rows.Contains
		/// and Select. CategoryId is the only writable column because AddObjects reassigns it after
		/// rows are added.
		/// </summary>
		public static DataTable CreateObjectsTable()
		{
			DataTable schemaTable = new DataTable("SmartObjects");
			schemaTable.Locale = CultureInfo.CurrentCulture;
			DataColumn[] primaryKey = new DataColumn[3];

			DataColumn schemaColumn = schemaTable.Columns.Add("Catalog", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("ObjectName", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = true;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("MethodName", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;
			primaryKey[0] = schemaColumn;

			schemaColumn = schemaTable.Columns.Add("ObjectID", Type.GetType("System.Guid"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("AliasName", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = true;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;
			primaryKey[1] = schemaColumn;

			schemaColumn = schemaTable.Columns.Add("DisplayName", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = true;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("CategoryId", Type.GetType("System.Int32"));
			schemaColumn.AllowDBNull = true;
			schemaColumn.ReadOnly = false;
			schemaColumn.Unique = false;
			primaryKey[2] = schemaColumn;

			schemaTable.ExtendedProperties.Add("IsSmartObject", false);
			schemaTable.PrimaryKey = primaryKey;
			return schemaTable;
		}

		/// <summary>
		/// Adds one object row. The key is the identifier StrUtils.GetValidIdentifier builds from
		/// object and method name, plus an empty alias and the given category. With a method name,
		/// ObjectName stays null; without one, ObjectName holds the identifier for the object
		/// alone. DisplayName falls back to objectName when none is given. An existing key leaves
		/// the table unchanged.
		/// </summary>
		public static void AddObjectSchema(DataTable schemaTable, int categoryId, string objectName, string methodName, Guid objectGuid, string displayName)
		{
			if (schemaTable == null)
			{
				throw new ArgumentNullException("schemaTable");
			}
			if (String.IsNullOrEmpty(objectName))
			{
				throw new ArgumentNullException("objectName");
			}
			// This identifier is both the stored MethodName and the first key part, so the lookup
			// below matches what is stored.
			string validIdentifier = StrUtils.GetValidIdentifier(objectName, methodName, null, null);
			object[] pkValues = new object[3];
			pkValues[0] = validIdentifier;
			pkValues[1] = String.Empty;
			pkValues[2] = categoryId;
			if (!schemaTable.Rows.Contains(pkValues))
			{
				DataRow row = schemaTable.NewRow();
				row["Catalog"] = "so";
				row["CategoryId"] = categoryId;
				if (!String.IsNullOrEmpty(methodName))
				{
					row["ObjectName"] = null;
					row["MethodName"] = validIdentifier;
				}
				else
				{
					row["ObjectName"] = StrUtils.GetValidIdentifier(objectName, String.Empty, null, null);
					row["MethodName"] = validIdentifier;
				}
				row["ObjectID"] = objectGuid;
				row["AliasName"] = String.Empty;
				if (String.IsNullOrEmpty(displayName))
				{
					row["DisplayName"] = objectName;
				}
				else
				{
					row["DisplayName"] = displayName;
				}
				schemaTable.Rows.Add(row);
			}
		}

		/// <summary>
		/// Fills the objects table in two passes. The first pass adds every named SmartObject with
		/// CategoryId 0: one row per list method when allListObjects is true, otherwise one row per
		/// object. The second pass runs only when allCategories is true; it walks every category's
		/// data entries and assigns category Ids to rows whose ObjectID matches.
		/// </summary>
		public static void AddObjects(DataTable soTable, CategoryServer soCategories, SmartObjectExplorer soSmartObjects, bool allListObjects, bool allCategories)
		{
			if (soTable == null)
			{
				throw new ArgumentNullException("soTable");
			}
			if (soCategories == null)
			{
				throw new ArgumentNullException("soCategories");
			}
			if (soSmartObjects == null)
			{
				throw new ArgumentNullException("SmartObjects");
			}
			foreach (SmartObjectInfo smartObject in soSmartObjects.SmartObjects)
			{
				if ((smartObject != null) && !String.IsNullOrEmpty(smartObject.Name))
				{
					if (allListObjects)
					{
						foreach (SmartMethodInfo smartMethod in smartObject.Methods)
						{
							if (smartMethod.Type == MethodType.list.ToString())
							{
								AddObjectSchema(
									soTable,
									0,
									smartObject.Name,
									smartMethod.Name,
									smartObject.Guid,
									smartObject.Metadata.DisplayName);
							}
						}
					}
					else
					{
						AddObjectSchema(
							soTable,
							0,
							smartObject.Name,
							String.Empty,
							smartObject.Guid,
							smartObject.Metadata.DisplayName);
					}
				}
			}

			if (allCategories)
			{
				foreach (Category soCategory in soCategories.GetCategoryManager(Resources.ADP_LBL_SOCategories, true).Categories)
				{
					foreach (CategoryData soCategoryData in soCategory.DataList)
					{
						// Category data entries that are not Guid text are skipped, because only
						// Guids can be matched against ObjectID.
						if (StrUtils.IsGuid(soCategoryData.Data))
						{
							Guid soGuid = new Guid(soCategoryData.Data);
							// Sorting by CategoryId puts rows still at 0 first, followed by rows
							// grouped by whatever category they already hold.
							DataRow[] rows = soTable.Select("ObjectID = '" + soGuid.ToString() + "'", "CategoryId");
							if (rows == null || rows.Length == 0)
							{
								continue;
							}
							// prevCategoryId comes from the first sorted row and is never updated,
							// so the loop only handles rows that share the smallest category Id.
							int prevCategoryId = (int)rows[0]["CategoryId"];
							// Example: list methods A and B of one object both start at 0, and
							// category 7 sets both to 7. Category 9 then sorts A7, B7 with prev 7
							// and adds copies A9 and B9. Category 11 sorts A7, B7, A9, B9, copies
							// A7 and B7 to 11, and stops at A9 because 9 differs from prev.
							foreach (DataRow row in rows)
							{
								int nextCategoryId = (int)row["CategoryId"];
								if (nextCategoryId == 0)
								{
									row["CategoryId"] = soCategory.Id;
								}
								else if (nextCategoryId == prevCategoryId)
								{
									// Index 6 of ItemArray is CategoryId in the column order of
									// CreateObjectsTable. The check skips rows already in this
									// category, and the copy differs from its source only in
									// CategoryId, so its key is new.
									if ((int)row.ItemArray[6] != soCategory.Id)
									{
										DataRow newRow = soTable.Rows.Add(row.ItemArray);
										newRow["CategoryId"] = soCategory.Id;
									}
								}
								else
								{
									break;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Foreign keys schema keyed by AssociationName, PropertyName and RelatedPropertyName.
		/// AddForeignKeySchema and AddForeignColumnSchema both write this shape: the first fills
		/// the Related object and method columns, the second fills Ordinal instead.
		/// </summary>
		public static DataTable CreateForeignKeysTable()
		{
			DataTable schemaTable = new DataTable("ForeignKeys");
			schemaTable.Locale = CultureInfo.InvariantCulture;
			DataColumn[] primaryKey = new DataColumn[3];

			DataColumn schemaColumn = schemaTable.Columns.Add("Catalog", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("ObjectName", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = true;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("MethodName", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("AssociationName", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;
			primaryKey[0] = schemaColumn;

			schemaColumn = schemaTable.Columns.Add("PropertyName", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;
			primaryKey[1] = schemaColumn;

			schemaColumn = schemaTable.Columns.Add("RelatedCatalog", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = true;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("RelatedObjectName", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = true;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("RelatedMethodName", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = true;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("Ordinal", Type.GetType("System.Int32"));
			schemaColumn.AllowDBNull = true;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("RelatedPropertyName", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;
			primaryKey[2] = schemaColumn;

			schemaTable.ExtendedProperties.Add("IsSmartObject", false);
			schemaTable.PrimaryKey = primaryKey;
			return schemaTable;
		}

		/// <summary>
		/// Every name argument must be non-empty. The duplicate check uses the raw association and
		/// property names, which are the values stored in those key columns. MethodName and
		/// RelatedMethodName hold identifiers built from object and method names. Both ObjectName
		/// columns stay null and Ordinal is not set.
		/// </summary>
		public static void AddForeignKeySchema(
			DataTable schemaTable,
			string fromObjectName,
			string fromMethodName,
			string fromPropertyName,
			string associationName,
			string toObjectName,
			string toMethodName,
			string toPropertyName)
		{
			if (String.IsNullOrEmpty(fromObjectName))
			{
				throw new ArgumentNullException("fromObjectName");
			}
			if (String.IsNullOrEmpty(fromMethodName))
			{
				throw new ArgumentNullException("fromMethodName");
			}
			if (String.IsNullOrEmpty(fromPropertyName))
			{
				throw new ArgumentNullException("fromPropertyName");
			}
			if (String.IsNullOrEmpty(associationName))
			{
				throw new ArgumentNullException("associationName");
			}
			if (String.IsNullOrEmpty(toObjectName))
			{
				throw new ArgumentNullException("toObjectName");
			}
			if (String.IsNullOrEmpty(toMethodName))
			{
				throw new ArgumentNullException("toMethodName");
			}
			if (String.IsNullOrEmpty(toPropertyName))
			{
				throw new ArgumentNullException("toPropertyName");
			}
			object[] pkValues = new object[3];
			pkValues[0] = associationName;
			pkValues[1] = fromPropertyName;
			pkValues[2] = toPropertyName;
			if (!schemaTable.Rows.Contains(pkValues))
			{
				string validFromIdentifier = StrUtils.GetValidIdentifier(fromObjectName, fromMethodName, null, null);
				string validToIdentifier = StrUtils.GetValidIdentifier(toObjectName, toMethodName, null, null);

				DataRow row = schemaTable.NewRow();
				row["Catalog"] = "so";
				row["ObjectName"] = null;
				row["MethodName"] = validFromIdentifier;
				row["PropertyName"] = fromPropertyName;
				row["AssociationName"] = associationName;
				row["RelatedCatalog"] = "so";
				row["RelatedObjectName"] = null;
				row["RelatedMethodName"] = validToIdentifier;
				row["RelatedPropertyName"] = toPropertyName;
				schemaTable.Rows.Add(row);
			}
		}

		/// <summary>
		/// Derives foreign keys for one method of a SmartObject. It takes each associated property
		/// whose MapTo property is a return property of fromMethodName and loads the associated
		/// SmartObject named by SoName. Every list method of that object which returns the
		/// associated property's Name then yields a row. An unknown fromObjectName throws
		/// SODataProviderException.
		/// </summary>
		public static void AddForeignKeys(SOConnection connection, DataTable schemaTable, string fromObjectName, string fromMethodName)
		{
			if (connection == null)
			{
				throw new ArgumentNullException("connection");
			}
			if (schemaTable == null)
			{
				throw new ArgumentNullException("schemaTable");
			}
			if (String.IsNullOrEmpty(fromObjectName))
			{
				throw new ArgumentNullException("fromObjectName");
			}
			if (String.IsNullOrEmpty(fromMethodName))
			{
				throw new ArgumentNullException("fromMethodName");
			}

			SmartObject soFromObject = SOUtils.GetSmartObject(connection, fromObjectName);
			if (soFromObject == null)
			{
				throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture, Resources.ADP_E_InvalidSmartObject, fromObjectName));
			}

			string outputParameter;

			foreach (Association soAssociation in soFromObject.Associations)
			{
				foreach (AssociatedProperty soAssocProperty in soAssociation.AssociatedProperties)
				{
					// GetValidParameterName returns the canonical property name or an empty
					// string, so an empty result means this method does not return the property.
					outputParameter = SOUtils.GetValidParameterName(soFromObject, fromMethodName, soAssocProperty.MapTo, "OUT");
					if (!String.IsNullOrEmpty(outputParameter))
					{
						SmartObject soToObject = SOUtils.GetSmartObject(connection, soAssociation.SoName);
						if (soToObject == null)
						{
							// break leaves only the AssociatedProperties loop; the outer loop goes
							// on with the next association.
							break;
						}
						foreach (SmartListMethod soListMethod in soToObject.ListMethods)
						{
							// The target side is also searched with OUT, which matches against the
							// list method's return properties.
							string inputustParameter = SOUtils.GetValidParameterName(soToObject, soListMethod.Name, soAssocProperty.Name, "OUT");
							if (!String.IsNullOrEmpty(inputustParameter))
							{
								SOUtils.AddForeignKeySchema(
									schemaTable,
									soFromObject.Name,
									fromMethodName,
									outputParameter,
									soAssociation.Name,
									soToObject.Name,
									soListMethod.Name,
									inputustParameter);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Uses the same key and duplicate rule as AddForeignKeySchema, but records the source
		/// column's ordinal and the related property name. RelatedCatalog, RelatedObjectName and
		/// RelatedMethodName are left unset, so they hold DBNull.
		/// </summary>
		public static void AddForeignColumnSchema(
			DataTable schemaTable,
			string fromObjectName,
			string fromMethodName,
			string fromPropertyName,
			int fromOrdinal,
			string associationName,
			string toObjectName,
			string toMethodName,
			string toPropertyName)
		{
			if (schemaTable == null)
			{
				throw new ArgumentNullException("schemaTable");
			}
			if (String.IsNullOrEmpty(fromObjectName))
			{
				throw new ArgumentNullException("fromObjectName");
			}
			if (String.IsNullOrEmpty(fromMethodName))
			{
				throw new ArgumentNullException("fromMethodName");
			}
			if (String.IsNullOrEmpty(fromPropertyName))
			{
				throw new ArgumentNullException("fromPropertyName");
			}
			if (String.IsNullOrEmpty(associationName))
			{
				throw new ArgumentNullException("associationName");
			}
			if (String.IsNullOrEmpty(toObjectName))
			{
				throw new ArgumentNullException("toObjectName");
			}
			if (String.IsNullOrEmpty(toMethodName))
			{
				throw new ArgumentNullException("toMethodName");
			}
			if (String.IsNullOrEmpty(toPropertyName))
			{
				throw new ArgumentNullException("toPropertyName");
			}
			object[] pkValues = new object[3];
			pkValues[0] = associationName;
			pkValues[1] = fromPropertyName;
			pkValues[2] = toPropertyName;
			if (!schemaTable.Rows.Contains(pkValues))
			{
				string validFromIdentifier = StrUtils.GetValidIdentifier(fromObjectName, fromMethodName, null, null);

				DataRow row = schemaTable.NewRow();
				row["Catalog"] = "so";
				row["ObjectName"] = null;
				row["MethodName"] = validFromIdentifier;
				row["PropertyName"] = fromPropertyName;
				row["AssociationName"] = associationName;
				row["Ordinal"] = fromOrdinal;
				row["RelatedPropertyName"] = toPropertyName;
				schemaTable.Rows.Add(row);
			}
		}

		/// <summary>
		/// Mirrors AddForeignKeys and also records the zero-based position that GetOrdinalPosition
		/// reports for the source output property within fromMethodName's return properties.
		/// </summary>
		public static void AddForeignColumns(SOConnection connection, DataTable schemaTable, string fromObjectName, string fromMethodName)
		{
			if (connection == null)
			{
				throw new ArgumentNullException("connection");
			}
			if (schemaTable == null)
			{
				throw new ArgumentNullException("schemaTable");
			}
			if (String.IsNullOrEmpty(fromObjectName))
			{
				throw new ArgumentNullException("fromObjectName");
			}
			if (String.IsNullOrEmpty(fromMethodName))
			{
				throw new ArgumentNullException("fromMethodName");
			}

			SmartObject soFromObject = SOUtils.GetSmartObject(connection, fromObjectName);
			if (soFromObject == null)
			{
				throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture, Resources.ADP_E_InvalidSmartObject, fromObjectName));
			}

			string outputParameter;
			int ordinalPosition;

			foreach (Association soAssociation in soFromObject.Associations)
			{
				foreach (AssociatedProperty soAssocProperty in soAssociation.AssociatedProperties)
				{
					outputParameter = SOUtils.GetValidParameterName(soFromObject, fromMethodName, soAssocProperty.MapTo, "OUT");
					if (!String.IsNullOrEmpty(outputParameter))
					{
						// Computed once per associated property and reused for every matching list
						// method of the target object.
						ordinalPosition = SOUtils.GetOrdinalPosition(soFromObject, fromMethodName, outputParameter, "OUT");
						SmartObject soToObject = SOUtils.GetSmartObject(connection, soAssociation.SoName);
						if (soToObject == null)
						{
							break;
						}
						foreach (SmartListMethod soListMethod in soToObject.ListMethods)
						{
							string inputustParameter = SOUtils.GetValidParameterName(soToObject, soListMethod.Name, soAssocProperty.Name, "OUT");
							if (!String.IsNullOrEmpty(inputustParameter))
							{
								SOUtils.AddForeignColumnSchema(
									schemaTable,
									soFromObject.Name,
									fromMethodName,
									outputParameter,
									ordinalPosition,
									soAssociation.Name,
									soToObject.Name,
									soListMethod.Name,
									inputustParameter);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Properties schema keyed by MethodName and PropertyName; tableName lets callers name the
		/// table. Ordinal and most other columns disallow null, so a row needs all of them before
		/// Rows.Add. That is why AddPropertySchema hands back a detached row for AddProperties to
		/// number and add.
		/// </summary>
		public static DataTable CreatePropertiesTable(string tableName)
		{
			DataTable schemaTable = new DataTable(tableName);
			schemaTable.Locale = CultureInfo.InvariantCulture;
			DataColumn[] primaryKey = new DataColumn[2];

			DataColumn schemaColumn = schemaTable.Columns.Add("Catalog", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("ObjectName", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = true;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("MethodName", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;
			primaryKey[0] = schemaColumn;

			schemaColumn = schemaTable.Columns.Add("PropertyName", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;
			primaryKey[1] = schemaColumn;

			schemaColumn = schemaTable.Columns.Add("Default", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = true;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("FrameworkType", Type.GetType("System.Type"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("ProviderType", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("IsPrimary", Type.GetType("System.Boolean"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("Length", Type.GetType("System.Int32"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("Nullable", Type.GetType("System.Boolean"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("Ordinal", Type.GetType("System.Int32"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("Precision", Type.GetType("System.Int32"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("Scale", Type.GetType("System.Int32"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("Description", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("DisplayName", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("IsUnique", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaTable.ExtendedProperties.Add("IsSmartObject", false);
			schemaTable.PrimaryKey = primaryKey;
			return schemaTable;
		}

		/// <summary>
		/// Builds a row for one property of a method but does not add it; returns null when the key
		/// already exists. The caller must set Ordinal and add the row.
		/// </summary>
		public static DataRow AddPropertySchema(
			DataTable schemaTable,
			string methodName,
			SmartProperty soProperty)
		{
			if (schemaTable == null)
			{
				throw new ArgumentNullException("schemaTable");
			}
			if (String.IsNullOrEmpty(methodName))
			{
				throw new ArgumentNullException("methodName");
			}
			if (soProperty == null)
			{
				throw new ArgumentNullException("soProperty");
			}
			object[] pkValues = new object[2];
			pkValues[0] = methodName;
			pkValues[1] = soProperty.Name;
			if (!schemaTable.Rows.Contains(pkValues))
			{
				string validMethodName = StrUtils.GetValidIdentifier(soProperty.SmartObject.Name, methodName, null, null);

				DataRow row = schemaTable.NewRow();
				row["Catalog"] = "so";
				row["ObjectName"] = null;
				row["MethodName"] = validMethodName;
				row["PropertyName"] = StrUtils.GetValidIdentifier(soProperty.Name, String.Empty);

				row["FrameworkType"] = SOUtils.SOTypeToSystemType((SODbType)soProperty.Type, ParameterDirection.Output);
				row["ProviderType"] = soProperty.Type.ToString();
				// Unique properties are marked primary and non-nullable, and get a default text
				// when GetDefaultValue has one for the type. Non-unique properties are nullable
				// and get no default.
				row["IsPrimary"] = soProperty.IsUnique;
				row["Length"] = SOUtils.GetPropertyMaxLength((SODbType)soProperty.Type);
				if (soProperty.IsUnique)
				{
					object defaultValue = SOUtils.GetDefaultValue(soProperty.Type);
					if (defaultValue != DBNull.Value)
					{
						row["Default"] = defaultValue.ToString();
					}
					row["Nullable"] = false;
				}
				else
				{
					row["Nullable"] = true;
				}
				// Decimal columns report 255 for precision and scale; all other types report 0.
				if (soProperty.Type == PropertyType.Decimal)
				{
					row["Precision"] = 255;
					row["Scale"] = 255;
				}
				else
				{
					row["Precision"] = 0;
					row["Scale"] = 0;
				}

				row["DisplayName"] = soProperty.Metadata.DisplayName;
				row["Description"] = soProperty.Metadata.Description;
				// IsUnique is stored as the Boolean's text, True or False, because the column is
				// typed String.
				row["IsUnique"] = soProperty.IsUnique.ToString();

				return row;
			}
			return null;
		}

		/// <summary>
		/// Numbers only the rows that are actually new, counting up from 0. Example: for properties
		/// A, B and C where B is already in the table, A gets 0 and C gets 1.
		/// </summary>
		public static void AddProperties(
			DataTable schemaTable,
			string methodName,
			PropertyReferenceCollection soProperties)
		{
			if (soProperties == null)
			{
				throw new ArgumentNullException("soProperties");
			}
			int ordinal = 0;
			foreach (SmartProperty soProperty in soProperties)
			{
				DataRow row = SOUtils.AddPropertySchema(schemaTable, methodName, soProperty);
				if (row != null)
				{
					row["Ordinal"] = ordinal;
					ordinal++;
					schemaTable.Rows.Add(row);
				}
			}
		}

		/// <summary>
		/// Returns the typed default used for the Default text column: 0 as a long for Number,
		/// DateTime.MinValue for DateTime and Date, TimeSpan.Zero for Time, 0.0 as a double for
		/// Decimal, an empty string for text-like types, and the string False for YesNo. Any other
		/// type, including File, Image, Autonumber and AutoGuid, gets DBNull, which callers treat
		/// as having no default.
		/// </summary>
		public static object GetDefaultValue(PropertyType soPropertyType)
		{
			switch (soPropertyType)
			{
				case PropertyType.Guid:
					return new Guid("00000000-0000-0000-0000-000000000000");
				case PropertyType.Number:
					return 0L;
				case PropertyType.DateTime:
				case PropertyType.Date:
					return DateTime.MinValue;
				case PropertyType.Time:
					return TimeSpan.Zero;
				case PropertyType.Decimal:
					return 0.0;
				case PropertyType.Text:
				case PropertyType.Memo:
				case PropertyType.MultiValue:
				case PropertyType.HyperLink:
					return String.Empty;
				case PropertyType.YesNo:
					return Boolean.FalseString;
				default:
					return DBNull.Value;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Methods schema keyed on MethodName alone, which is also marked Unique, so the table
		/// holds one row per object-and-method identifier.
		/// </summary>
		public static DataTable CreateMethodsTable()
		{
			DataTable schemaTable = new DataTable("SmartMethods");
			schemaTable.Locale = CultureInfo.InvariantCulture;
			DataColumn[] primaryKey = new DataColumn[1];

			DataColumn schemaColumn = schemaTable.Columns.Add("Catalog", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("ObjectName", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = true;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("MethodName", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = true;
			primaryKey[0] = schemaColumn;

			schemaColumn = schemaTable.Columns.Add("MethodType", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = true;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaTable.ExtendedProperties.Add("IsSmartObject", false);
			schemaTable.PrimaryKey = primaryKey;
			return schemaTable;
		}

		/// <summary>
		/// Uses the two-argument GetValidIdentifier overload. The result is both the stored
		/// MethodName and the key checked for duplicates. All four string arguments must be
		/// non-empty.
		/// </summary>
		public static void AddMethodSchema(
			DataTable schemaTable,
			string objectName,
			string methodName,
			string methodType)
		{
			if (schemaTable == null)
			{
				throw new ArgumentNullException("schemaTable");
			}
			if (String.IsNullOrEmpty(objectName))
			{
				throw new ArgumentNullException("objectName");
			}
			if (String.IsNullOrEmpty(methodName))
			{
				throw new ArgumentNullException("methodName");
			}
			if (String.IsNullOrEmpty(methodType))
			{
				throw new ArgumentNullException("methodType");
			}
			string validMethodName = StrUtils.GetValidIdentifier(objectName, methodName);
			object[] pkValues = new object[1];
			pkValues[0] = validMethodName;
			if (!schemaTable.Rows.Contains(pkValues))
			{
				DataRow row = schemaTable.NewRow();
				row["Catalog"] = "so";
				row["ObjectName"] = null;
				row["MethodName"] = validMethodName;
				row["MethodType"] = methodType;
				schemaTable.Rows.Add(row);
			}
		}

		/// <summary>
		/// The MethodType text is the method's type name in title case, prefixed with Default when
		/// the object lists the method as a default. Example: a read method that is the object's
		/// default gives DefaultRead; an update method that is not a default gives Update.
		/// </summary>
		public static void AddScalarMethods(
			DataTable schemaTable,
			string objectName,
			SmartMethodCollection soMethods)
		{
			if (soMethods == null)
			{
				throw new ArgumentNullException("soMethods");
			}
			foreach (SmartMethod soMethod in soMethods)
			{
				// ToTitleCase with the current culture turns a lower-case enum name such as read
				// into Read.
				StringBuilder stringBuilder = new StringBuilder(CultureInfo.CurrentCulture.TextInfo.ToTitleCase(soMethod.Type.ToString()));
				if (IsDefaultMethod(soMethod.SmartObject, soMethod.Name))
				{
					stringBuilder.Insert(0, "Default");
				}
				SOUtils.AddMethodSchema(
					schemaTable,
					objectName,
					soMethod.Name,
					stringBuilder.ToString());
			}
		}

		/// <summary>
		/// List methods get the fixed types List or DefaultList rather than a title-cased enum
		/// name.
		/// </summary>
		public static void AddListMethods(
			DataTable schemaTable,
			string objectName,
			SmartListMethodCollection soMethods)
		{
			if (soMethods == null)
			{
				throw new ArgumentNullException("soMethods");
			}
			foreach (SmartListMethod soMethod in soMethods)
			{
				string methodType = String.Empty;
				if (IsDefaultMethod(soMethod.SmartObject, soMethod.Name))
				{
					methodType = "DefaultList";
				}
				else
				{
					methodType = "List";
				}
				AddMethodSchema(
					schemaTable,
					objectName,
					soMethod.Name,
					methodType);
			}
		}
		#endregion

		#region Parameters
		/// <summary>
		/// Parameters schema keyed by PropertyName and PropertyDirection, so one property can
		/// appear once as IN and once as OUT. Unlike the properties table, these columns are
		/// writable, and AddMethodParameter edits rows after they are added.
		/// </summary>
		public static DataTable CreateParametersTable()
		{
			DataTable schemaTable = new DataTable("SmartParameters");
			schemaTable.Locale = CultureInfo.InvariantCulture;
			DataColumn[] primaryKey = new DataColumn[2];

			DataColumn schemaColumn = schemaTable.Columns.Add("Catalog", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("ObjectName", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = true;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("MethodName", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("PropertyName", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = true;
			schemaColumn.Unique = false;
			primaryKey[0] = schemaColumn;

			schemaColumn = schemaTable.Columns.Add("DisplayName", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = false;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("ResolveType", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = false;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("Default", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = true;
			schemaColumn.ReadOnly = false;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("PropertyDirection", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = false;
			schemaColumn.Unique = false;
			primaryKey[1] = schemaColumn;

			schemaColumn = schemaTable.Columns.Add("FrameworkType", Type.GetType("System.Type"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = false;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("ProviderType", Type.GetType("System.String"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = false;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("IsPrimary", Type.GetType("System.Boolean"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = false;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("Length", Type.GetType("System.Int32"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = false;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("Nullable", Type.GetType("System.Boolean"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = false;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("Ordinal", Type.GetType("System.Int32"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = false;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("Precision", Type.GetType("System.Int32"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = false;
			schemaColumn.Unique = false;

			schemaColumn = schemaTable.Columns.Add("Scale", Type.GetType("System.Int32"));
			schemaColumn.AllowDBNull = false;
			schemaColumn.ReadOnly = false;
			schemaColumn.Unique = false;

			schemaTable.ExtendedProperties.Add("IsSmartObject", false);
			schemaTable.PrimaryKey = primaryKey;
			return schemaTable;
		}

		/// <summary>
		/// Adds one parameter row and returns true. Returns false when the property name already
		/// has an IN row. Direction decides how MethodName is built: NONE uses the object name
		/// alone, OBJECT uses object and method with the four-argument overload, and any other
		/// value uses the two-argument overload. Only the exact value IN yields an IN row with
		/// input framework types; every other Direction yields OUT.
		/// </summary>
		public static bool AddMethodParameter(
			DataTable schemaTable,
			SmartMethodBase soMethod,
			SmartProperty soParameter,
			string Direction,
			int Ordinal)
		{
			if (schemaTable == null)
			{
				throw new ArgumentNullException("schemaTable");
			}
			if (soMethod == null)
			{
				throw new ArgumentNullException("soMethod");
			}
			if (String.IsNullOrEmpty(Direction))
			{
				throw new ArgumentNullException("Direction");
			}
			if (soParameter == null)
			{
				throw new ArgumentNullException("soParameter");
			}
			object[] pkValues = new object[2];
			pkValues[0] = soParameter.Name;
			pkValues[1] = "IN";
			if (!schemaTable.Rows.Contains(pkValues))
			{
				string validMethodName = String.Empty;
				switch (Direction)
				{
					case "NONE":
						validMethodName = StrUtils.GetValidIdentifier(soMethod.ParentObject.Name, String.Empty, null, null);
						break;
					case "OBJECT":
						validMethodName = StrUtils.GetValidIdentifier(soMethod.ParentObject.Name, soMethod.Name, null, null);
						break;
					default:
						validMethodName = StrUtils.GetValidIdentifier(soMethod.ParentObject.Name, soMethod.Name);
						break;
				}

				DataRow row = schemaTable.NewRow();
				row["Catalog"] = "so";
				row["ObjectName"] = null;
				row["MethodName"] = validMethodName;
				row["PropertyName"] = StrUtils.GetValidIdentifier(soParameter.Name, String.Empty);
				row["DisplayName"] = soParameter.Metadata.DisplayName;
				// A parameter that belongs to no SmartObject resolves by value; one attached to a
				// SmartObject resolves as a SmartProperty.
				if (soParameter.SmartObject == null)
				{
					row["ResolveType"] = "Value";
				}
				else
				{
					row["ResolveType"] = "SmartProperty";
				}
				if ("IN".Equals(Direction))
				{
					row["PropertyDirection"] = "IN";
					row["FrameworkType"] = SOUtils.SOTypeToSystemType((SODbType)soParameter.Type, ParameterDirection.Input);
				}
				else
				{
					row["PropertyDirection"] = "OUT";
					row["FrameworkType"] = SOUtils.SOTypeToSystemType((SODbType)soParameter.Type, ParameterDirection.Output);
				}
				row["ProviderType"] = soParameter.Type.ToString();
				row["Length"] = SOUtils.GetPropertyMaxLength((SODbType)soParameter.Type);

				bool isNullable;
				// Required parameters are non-nullable and optional ones nullable. AutoGuid and
				// Autonumber parameters never get a default text. Other types take
				// GetDefaultValue's text when it is not DBNull.
				if (SOUtils.IsRequiredParameter(soMethod, soParameter.Name))
				{
					if (soParameter.Type == PropertyType.AutoGuid || soParameter.Type == PropertyType.Autonumber)
					{
						isNullable = false;
					}
					else
					{
						object defaultValue = SOUtils.GetDefaultValue(soParameter.Type);
						if (defaultValue != DBNull.Value)
						{
							row["Default"] = defaultValue.ToString();
						}
						isNullable = false;
					}
				}
				else
				{
					if (soParameter.Type == PropertyType.AutoGuid || soParameter.Type == PropertyType.Autonumber)
					{
						isNullable = true;
					}
					else
					{
						object defaultValue = SOUtils.GetDefaultValue(soParameter.Type);
						if (defaultValue != DBNull.Value)
						{
							row["Default"] = defaultValue.ToString();
						}
						isNullable = true;
					}
				}
				row["Nullable"] = isNullable;
				// For delete methods the primary flag follows whether the parameter is required;
				// every other method type uses the property's IsUnique flag.
				if (soMethod.Type == MethodType.delete)
				{
					row["IsPrimary"] = !isNullable;
				}
				else
				{
					row["IsPrimary"] = soParameter.IsUnique;
				}
				row["Ordinal"] = Ordinal;

				if (soParameter.Type == PropertyType.Decimal)
				{
					row["Precision"] = 255;
					row["Scale"] = 255;
				}
				else
				{
					row["Precision"] = 0;
					row["Scale"] = 0;
				}
				schemaTable.Rows.Add(row);
				return true;
			}
			else
			{
				DataRow existingRow = schemaTable.Rows.Find(pkValues);
				if (existingRow != null)
				{
					existingRow = schemaTable.Rows.Add(existingRow.ItemArray);
					existingRow["PropertyDirection"] = "OUT";
					existingRow["FrameworkType"] = SOUtils.SOTypeToSystemType((SODbType)soParameter.Type, ParameterDirection.Output);
				}
			}
			return false;
		}

		public static void AddMethodParameters(
			DataTable schemaTable,
			SmartMethodBase soMethod,
			string Direction,
			PropertyReferenceCollection soParameters)
		{
			if (soParameters == null)
			{
				throw new ArgumentNullException("soParameters");
			}
			// Ordinals continue from the table's current row count, so parameters added across
			// several calls stay numbered in call order. Example: with 3 rows present and two new
			// inputs, the inputs get 3 and 4; a property that already has an IN row takes no
			// number.
			int ordinal = schemaTable.Rows.Count;
			foreach (SmartProperty soParameter in soParameters)
			{
				if (AddMethodParameter(
						schemaTable,
						soMethod,
						soParameter,
						Direction,
						ordinal))
				{
					ordinal++;
				}
			}
		}
		#endregion

		#region Query Methods
		/// <summary>
		/// Returns the zero-based position of parameterName, matched case-insensitively, among a
		/// method's input properties for IN or its return properties for any other direction. List
		/// methods are scanned first, then scalar methods. The counter starts at -1 so the first
		/// property yields 0, and it keeps counting across both scans. Example: the third return
		/// property gives 2.
		/// </summary>
		public static int GetOrdinalPosition(
			SmartObject soObject,
			string methodName,
			string parameterName,
			string direction)
		{
			if (soObject == null)
			{
				throw new ArgumentNullException("soObject");
			}
			if (String.IsNullOrEmpty(methodName))
			{
				throw new ArgumentNullException("methodName");
			}
			if (String.IsNullOrEmpty(parameterName))
			{
				throw new ArgumentNullException("parameterName");
			}
			if (String.IsNullOrEmpty(direction))
			{
				throw new ArgumentNullException("direction");
			}
			int ordinalPosition = -1;

			if ("IN".Equals(direction))
			{
				if (IsListMethod(soObject, methodName))
				{
					foreach (SmartProperty soProperty in soObject.ListMethods[methodName].InputProperties)
					{
						ordinalPosition++;
						if (soProperty.Name.Equals(parameterName, StringComparison.CurrentCultureIgnoreCase))
						{
							return ordinalPosition;
						}
					}
				}
				if (IsScalarMethod(soObject, methodName))
				{
					foreach (SmartProperty soProperty in soObject.Methods[methodName].InputProperties)
					{
						ordinalPosition++;
						if (soProperty.Name.Equals(parameterName, StringComparison.CurrentCultureIgnoreCase))
						{
							return ordinalPosition;
						}
					}
				}
			}
			else
			{
				if (IsListMethod(soObject, methodName))
				{
					foreach (SmartProperty soProperty in soObject.ListMethods[methodName].ReturnProperties)
					{
						ordinalPosition++;
						if (soProperty.Name.Equals(parameterName, StringComparison.CurrentCultureIgnoreCase))
						{
							return ordinalPosition;
						}
					}
				}
				if (IsScalarMethod(soObject, methodName))
				{
					foreach (SmartProperty soProperty in soObject.Methods[methodName].ReturnProperties)
					{
						ordinalPosition++;
						if (soProperty.Name.Equals(parameterName, StringComparison.CurrentCultureIgnoreCase))
						{
							return ordinalPosition;
						}
					}
				}
			}

			return ordinalPosition;
		}
		#endregion

		#region Query Utilities

		/// <summary>
		/// Adds a nullable result column typed by SOTypeToSystemType and named propertyName, or the
		/// property's own name when propertyName is empty. Autonumber columns auto-increment and
		/// are read-only, AutoGuid columns are read-only, and all others are writable. Columns.Add
		/// throws on a duplicate name, so callers check Columns.Contains first.
		/// </summary>
		public static DataColumn AddSmartProperty(
			DataTable queryTable,
			SmartProperty soProperty,
			string propertyName,
			ParameterDirection soDirection)
		{
			if (queryTable == null)
			{
				throw new ArgumentNullException("queryTable");
			}
			if (soProperty == null)
			{
				throw new ArgumentNullException("soProperty");
			}
			// Convert the SOProperty type into a system type in order to add it to the table.
			Type dataType = SOUtils.SOTypeToSystemType((SODbType)soProperty.Type, soDirection);

			// Add the new column and set its properties.
			// Set the Name of the Column to the propertyName only if it is not null. If null, set the name of the column to the 'Name' property of the 'Property'.
			DataColumn dataColumn = null;
			if (String.IsNullOrEmpty(propertyName))
			{
				dataColumn = queryTable.Columns.Add(soProperty.Name, dataType);
				dataColumn.Caption = soProperty.Name;
			}
			else
			{
				dataColumn = queryTable.Columns.Add(propertyName, dataType);
				dataColumn.Caption = propertyName;
			}

			dataColumn.AllowDBNull = true;
			if (soProperty.Type == PropertyType.Autonumber)
			{
				dataColumn.AutoIncrement = true;
				dataColumn.ReadOnly = true;
			}
			else if (soProperty.Type == PropertyType.AutoGuid)
			{
				dataColumn.ReadOnly = true;
			}
			else
			{
				dataColumn.ReadOnly = false;
			}

			// Set some extended properties to be used in the CreateResultsDataTable (SOCommand) and ExecuteDataTable (SOCommand).
			dataColumn.ExtendedProperties.Add("IsUnique", soProperty.IsUnique);
			dataColumn.ExtendedProperties.Add("PropertyName", soProperty.Name);
			dataColumn.ExtendedProperties.Add("PropertyType", soProperty.Type);
			return dataColumn;
		}

		/// <summary>
		/// Adds one column per property to queryTable. When soAlias is set, names are prefixed with
		/// the alias and an underscore, so alias Cust and property Name give Cust_Name. Without
		/// queryProperties every property is added in collection order. With queryProperties only
		/// the listed properties are added, in key order, and each moves to the ordinal given by
		/// its key. Existing column names are skipped, so several objects can share one table.
		/// </summary>
		public static void AddReturnProperties(
			DataTable queryTable,
			PropertyReferenceCollection soProperties,
			string soAlias,
			SortedList<int, string> queryProperties,
			bool addConstraints)
		{
			if (queryTable == null)
			{
				throw new ArgumentNullException("queryTable");
			}
			if (soProperties == null)
			{
				throw new ArgumentNullException("soProperties");
			}
			//Nothing returned from method call so not go any further.
			if (soProperties.Count == 0)
			{
				return;
			}

			List<DataColumn> uniqueColumns = null;
			// uniqueColumns exists only when addConstraints is true; every later use sits inside
			// an addConstraints branch or behind the null test at the end.
			if (addConstraints)
			{
				uniqueColumns = new List<DataColumn>();
			}

			if (queryProperties == null)
			{
				foreach (SmartProperty soProperty in soProperties)
				{
					string newPropertyName = soProperty.Name;
					if (!String.IsNullOrEmpty(soAlias))
					{
						newPropertyName = soAlias + "_" + newPropertyName;
					}
					if (!queryTable.Columns.Contains(newPropertyName))
					{
						DataColumn dataColumn = AddSmartProperty(
																queryTable,
																soProperty,
																newPropertyName,
																ParameterDirection.Output);
						// Used for Insert/Update operations
						if (addConstraints)
						{
							// With constraints (insert and update use) columns keep
							// AddSmartProperty's settings and unique ones are collected. Without
							// them (select use) every column becomes read-only and loses
							// auto-increment.
							if (dataColumn.ExtendedProperties["IsUnique"].Equals(true))
							{
								uniqueColumns.Add(dataColumn);
							}
						}
							// Used for Select operations
						else
						{
							if (dataColumn.AutoIncrement)
							{
								dataColumn.AutoIncrement = false;
							}
							dataColumn.ReadOnly = true;
						}
					}
				}
			}
			else
			{
				foreach (KeyValuePair<int, string> propertyPair in queryProperties)
				{
					// The SortedList value names the property, and soProperties is indexed by that
					// name.
					SmartProperty soProperty = soProperties[propertyPair.Value];
					string newPropertyName = soProperty.Name;
					if (!String.IsNullOrEmpty(soAlias))
					{
						newPropertyName = soAlias + "_" + newPropertyName;
					}
					if (!queryTable.Columns.Contains(newPropertyName))
					{
						DataColumn dataColumn = AddSmartProperty(
																queryTable,
																soProperty,
																newPropertyName,
																ParameterDirection.Output);
						if (addConstraints)
						{
							if (dataColumn.ExtendedProperties["IsUnique"].Equals(true))
							{
								uniqueColumns.Add(dataColumn);
							}
						}
						else
						{
							if (dataColumn.AutoIncrement)
							{
								dataColumn.AutoIncrement = false;
							}
							dataColumn.ReadOnly = true;
						}
						// A key at or beyond the current column count leaves the column where it
						// was added. Example: with 2 columns and the pair (1, Name), Name is added
						// at ordinal 2 and then moved to 1; with the pair (5, Name) it stays at 2.
						if (propertyPair.Key < queryTable.Columns.Count)
						{
							if (propertyPair.Key != dataColumn.Ordinal)
							{
								dataColumn.SetOrdinal(propertyPair.Key);
							}
						}
					}
				}
			}
			if (uniqueColumns != null && uniqueColumns.Count > 0)
			{
				// All collected unique columns form a single UniqueConstraint with isPrimaryKey
				// true, so together they become the table's primary key.
				queryTable.Constraints.Add(new UniqueConstraint(uniqueColumns.ToArray(), true));
			}
		}

		/// <summary>
		/// Resets every property of the object through ClearSOProperty; each element is cast to
		/// SmartProperty.
		/// </summary>
		internal static void ClearSOProperties(SmartObject soObject)
		{
			if (soObject == null)
			{
				throw new ArgumentNullException("soObject");
			}
			foreach (object propObject in soObject.Properties)
			{
				SOUtils.ClearSOProperty((SmartProperty)propObject);
			}
		}

		/// <summary>
		/// Example: with no usable ResultName, object Customer and method GetList give the table
		/// name Customer.GetList.
		/// </summary>
		public static string GetTableNameFromMethod(SmartMethodBase soMethod)
		{
			// Set the table name of the data table to the Result Name of the SO object, otherwise set the table name to the name
			// of the SO object dot method. If the Result Name is Guid (internal SO issue) then also use the SO object dot method format.
			string tableName = soMethod.ParentObject.ResultName;
			if (String.IsNullOrEmpty(tableName) || StrUtils.IsGuid(tableName))
			{
				tableName = soMethod.ParentObject.Name + "." + soMethod.Name;
			}

			return tableName;
		}

		/// <summary>
		/// When queryTable is given, it is reused and returned, so several methods can fill one
		/// table. A new table is named by GetTableNameFromMethod and flagged IsSmartObject true,
		/// which separates query results from the metadata tables, whose flag is false. An explicit
		/// queryAlias always wins; autoAlias only fills an empty one.
		/// </summary>
		public static DataTable CreateSOMethodTable(
			SmartMethodBase soMethod,
			bool autoAlias,
			string queryAlias,
			SortedList<int,
			string> queryProperties,
			DataTable queryTable,
			bool addConstraints)
		{
			if (soMethod == null)
			{
				throw new ArgumentNullException("soMethod");
			}

			// Create a new DataTable if needed.
			if (queryTable == null)
			{
				queryTable = new DataTable(SOUtils.GetTableNameFromMethod(soMethod));
				queryTable.ExtendedProperties.Add("IsSmartObject", true);
				queryTable.Locale = CultureInfo.CurrentCulture;
			}

			// Check if we are doing an autoalias and if the SO is already aliased (ResultName) then use that as the alias name.
			if (autoAlias && String.IsNullOrEmpty(queryAlias))
			{
				if (SOUtils.IsAliasedSmartObject(soMethod.ParentObject))
				{
					queryAlias = soMethod.ParentObject.ResultName;
				}
				else
				{
					queryAlias = soMethod.ParentObject.Name;
				}
			}

			// Check if this method has returns properties. if so then create all the columns of the DataTable using the return properties,
			// otherwise use the input properties.
			if (soMethod.ReturnProperties.Count > 0)
			{
				AddReturnProperties(
					queryTable,
					soMethod.ReturnProperties,
					queryAlias,
					queryProperties,
					addConstraints);
			}
			else
			{
				AddReturnProperties(
					queryTable,
					soMethod.InputProperties,
					queryAlias,
					queryProperties,
					addConstraints);
			}
			return queryTable;
		}

		/// <summary>
		/// Builds one shared result table for several SmartObjects. Each dictionary key names an
		/// object and is also passed as its column alias; each value lists the properties to
		/// include. The first object that resolves creates the table, and later ones append
		/// columns, without constraints. Each object contributes the list method named by its
		/// MethodToExecute. Returns null when the dictionary is empty or no key resolves.
		/// </summary>
		public static DataTable CreateQueryTable(
			SOConnection connection,
			bool autoAlias,
			Dictionary<string, SortedList<int, string>> objectProperties)
		{
			if (connection == null)
			{
				throw new ArgumentNullException("connection");
			}
			if (objectProperties == null)
			{
				throw new ArgumentNullException("objectProperties");
			}
			if (objectProperties.Count == 0)
			{
				return null;
			}

			DataTable queryTable = null;

			//Create the table to hold the results.
			foreach (KeyValuePair<string, SortedList<int, string>> soProperties in objectProperties)
			{
				SmartObject soObject = SOUtils.GetSmartObject(connection, soProperties.Key);
				if (soObject != null)
				{
					SmartListMethod soMethod = soObject.ListMethods[soObject.MethodToExecute];

					if (queryTable == null)
					{
						queryTable = CreateSOMethodTable(
						soMethod,
						autoAlias,
						soProperties.Key,
						soProperties.Value,
						null,
						false);
					}
					else
					{
						CreateSOMethodTable(
						soMethod,
						autoAlias,
						soProperties.Key,
						soProperties.Value,
						queryTable,
						false);
					}
				}
			}
			return queryTable;
		}

		/// <summary>
		/// For each pair whose key names an existing column and whose value is non-empty, adds a
		/// column named by the value that mirrors the original through CloneDataColumn. Missing
		/// source columns and empty names are skipped.
		/// </summary>
		public static void CreateQueryClones(
			DataTable queryTable,
			List<KeyValuePair<string, string>> propertyClones)
		{
			if (queryTable == null)
			{
				throw new ArgumentNullException("queryTable");
			}
			if (propertyClones == null)
			{
				throw new ArgumentNullException("propertyClones");
			}
			if (queryTable.Columns.Count == 0)
			{
				return;
			}
			if (propertyClones.Count == 0)
			{
				return;
			}
			foreach (KeyValuePair<string, string> propertyClone in propertyClones)
			{
				if (queryTable.Columns.Contains(propertyClone.Key))
				{
					DataColumn origCol = queryTable.Columns[propertyClone.Key];
					if (!String.IsNullOrEmpty(propertyClone.Value))
					{
						queryTable.Columns.Add(SOUtils.CloneDataColumn(origCol, propertyClone.Value));
					}
				}
			}
		}

		/// <summary>
		/// The third DataColumn constructor argument is an expression, so the new column is
		/// computed from the original column by name and shares its data type instead of holding
		/// values of its own. Example: cloning Name as Name2 gives a column whose expression is
		/// Name.
		/// </summary>
		public static DataColumn CloneDataColumn(DataColumn column, string columnName)
		{
			DataColumn newColumn = new DataColumn(columnName, column.DataType, column.ColumnName);
			return newColumn;
		}

		/// <summary>
		/// Appends one seven-value row per vertex of the design-time association graph around
		/// objectName, in the column order of CreateObjectsTable, with category 0. levels goes to
		/// GetDesignSmartObjectGraph and must be -1 or greater. When the graph lacks the root, it
		/// is added as a vertex with no info, so the root is listed whenever GetSmartObject can
		/// load it.
		/// </summary>
		public static void FindRelatedObjects(
			SOConnection connection,
			string objectName,
			int levels,
			ref List<object[]> relatedObjects)
		{
			if (connection == null)
			{
				throw new ArgumentNullException("connection");
			}
			if (String.IsNullOrEmpty(objectName))
			{
				throw new ArgumentNullException("objectName");
			}
			if (levels < -1)
			{
				throw new ArgumentOutOfRangeException("levels");
			}
			if (relatedObjects == null)
			{
				throw new ArgumentNullException("relatedObjects");
			}
			var soGraph = new SmartObjectGraph(connection, connection.SOManagementServer.GetDesignSmartObjectGraph(new string[] { objectName }, levels));
			VertexCollection<string, SmartObjectInfo> soVertices = soGraph.Vertices;
			if (!soVertices.ContainsKey(objectName))
			{
				soVertices.Add(objectName, null);
			}
			if (soVertices.Count > 0)
			{
				foreach (Vertex<string, SmartObjectInfo> soVertex in soVertices)
				{
					SmartObjectInfo soInfo = soVertex.Value;
					if (soInfo == null)
					{
						SmartObject soObject = SOUtils.GetSmartObject(connection, soVertex.Key);
						if (soObject != null)
						{
							// Columns: Catalog, ObjectName, MethodName, ObjectID, AliasName, DisplayName, CategoryId
							object[] row = new object[7];
							row[0] = "so";
							row[1] = soObject.Name;
							row[2] = soObject.Name;
							row[3] = soObject.Guid.ToString();
							row[4] = String.Empty;
							row[5] = soObject.Metadata.DisplayName;
							row[6] = 0;
							relatedObjects.Add(row);
						}
					}
					else
					{
						object[] row = null;
						// A vertex whose key equals the object's name is the object itself. Any
						// other key goes into the AliasName slot, with the association's display
						// name.
						if (soVertex.Key.Equals(soInfo.Name))
						{
							row = new object[7];
							row[0] = "so";
							row[1] = soInfo.Name;
							row[2] = soInfo.Name;
							row[3] = soInfo.Guid.ToString();
							row[4] = String.Empty;
							row[5] = soInfo.Metadata.DisplayName;
							row[6] = 0;
						}
						else
						{
							row = new object[7];
							row[0] = "so";
							row[1] = soInfo.Name;
							row[2] = soInfo.Name;
							row[3] = soInfo.Guid.ToString();
							row[4] = soVertex.Key;
							row[5] = soInfo.Association.DisplayName;
							row[6] = 0;
						}
						relatedObjects.Add(row);
					}
				}
			}
		}

		/// <summary>
		/// Returns the management server's association dependencies of the given type for
		/// objectName; nothing is cached.
		/// </summary>
		public static SmartObjectExplorer FindRelatedObjects(
			SOConnection connection,
			string objectName,
			AssociationDependencyType dependencyType)
		{
			if (connection == null)
			{
				throw new ArgumentNullException("connection");
			}
			if (String.IsNullOrEmpty(objectName))
			{
				throw new ArgumentNullException("objectName");
			}
			return connection.SOManagementServer.GetAssociationDependancies(objectName, dependencyType);
		}
		#endregion

		#region SmartObject Utilities
		/// <summary>
		/// Returns the max length of a given property.
		/// </summary>
		/// <param name="propertyType">The type of SmartObject Property to to the length of.</param>
		/// <returns>The length of the property.</returns>
		public static int GetPropertyMaxLength(SODbType propertyType)
		{
			// Lengths are text widths. Guid and AutoGuid give 38. Number and Autonumber give 20,
			// the length of -9223372036854775808. Decimal gives 30, the length of
			// Decimal.MinValue's text with its minus sign. Time gives 25 and YesNo gives 5 for
			// False. DateTime and Date depend on the current culture and today's date. Image and
			// File give Int32.MaxValue, text-like types Int16.MaxValue, and any other type throws
			// NotSupportedException.
			switch (propertyType)
			{
				case SODbType.Guid:
				case SODbType.AutoGuid:
					return 38;
				case SODbType.Autonumber:
					return Int64.MinValue.ToString().Length;
				case SODbType.DateTime:
					return DateTime.Now.ToString().Length;
				case SODbType.Date:
					return DateTime.Now.ToLongDateString().Length;
				case SODbType.Time:
					return TimeSpan.MaxValue.ToString().Length;
				case SODbType.Decimal:
					return Decimal.MinValue.ToString().Length;
				case SODbType.Image:
				case SODbType.File:
					return Int32.MaxValue;
				case SODbType.Text:
				case SODbType.Memo:
				case SODbType.MultiValue:
				case SODbType.HyperLink:
					return Int16.MaxValue;
				case SODbType.Number:
					return Int64.MinValue.ToString().Length;
				case SODbType.YesNo:
					return Boolean.FalseString.Length;
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Loads an object under an alias. The cache key is the alias lower-cased with the
		/// invariant culture, and the fetched object's ResultName is set to the alias before
		/// caching. A later call with the same alias returns the cached instance whatever
		/// objectName is passed. Returns null when the server raises SmartObjectException.
		/// </summary>
		public static SmartObject GetAliasedSmartObject(SOConnection connection, string objectName, string aliasName)
		{
			if (connection == null)
			{
				throw new ArgumentNullException("connection");
			}
			if (String.IsNullOrEmpty(objectName))
			{
				throw new ArgumentNullException("objectName");
			}
			if (String.IsNullOrEmpty(aliasName))
			{
				throw new ArgumentNullException("aliasName");
			}
			SmartObject soObject;
			string key = aliasName.ToLower(CultureInfo.InvariantCulture);
			if (connection.ObjectCache.ContainsKey(key))
			{
				soObject = connection.ObjectCache[key];
			}
			else
			{
				try
				{
					soObject = connection.SOClientServer.GetSmartObject(objectName);
					soObject.ResultName = aliasName;
					connection.ObjectCache.Add(key, soObject);
				}
				catch (SmartObjectException)
				{
					soObject = null;
				}
			}
			return soObject;
		}

		/// <summary>
		/// Cache-only lookup by the name lower-cased with the current culture; it never contacts
		/// the server and returns null for an empty name or a miss.
		/// </summary>
		public static SmartObject GetCachedSmartObject(SOConnection connection, string objectName)
		{
			if (String.IsNullOrEmpty(objectName))
			{
				return null;
			}
			string key = objectName.ToLower(CultureInfo.CurrentCulture);
			if (connection.ObjectCache.ContainsKey(key))
			{
				return connection.ObjectCache[key];
			}
			return null;
		}

		/// <summary>
		/// Resolves a SmartObject from Guid text or a name. A Guid is always fetched from the
		/// server, and the result is cached under its lower-cased name if that key is free. A name
		/// is served from the cache first and fetched and cached on a miss. Empty names and
		/// SmartObjectException both yield null, so callers test for null rather than catch.
		/// </summary>
		public static SmartObject GetSmartObject(SOConnection connection, string objectName)
		{
			if (connection == null)
			{
				throw new ArgumentNullException("connection");
			}
			if (String.IsNullOrEmpty(objectName))
			{
				return null;
			}

			SmartObject soObject = null;
			if (StrUtils.IsGuid(objectName))
			{
				try
				{
					Guid objectGuid = new Guid(objectName);
					soObject = connection.SOClientServer.GetSmartObject(objectGuid);
				}
				catch (SmartObjectException)
				{
					soObject = null;
				}
				if (soObject != null)
				{
					// The server's name, not the Guid text, becomes the cache key, so later
					// lookups by name hit this entry.
					string key = soObject.Name.ToLower(CultureInfo.CurrentCulture);
					if (!connection.ObjectCache.ContainsKey(key))
					{
						connection.ObjectCache.Add(key, soObject);
					}
				}
			}
			else
			{
				string key = objectName.ToLower(CultureInfo.CurrentCulture);
				if (connection.ObjectCache.ContainsKey(key))
				{
					soObject = connection.ObjectCache[key];
				}
				else
				{
					try
					{
						soObject = connection.SOClientServer.GetSmartObject(objectName);
						connection.ObjectCache.Add(key, soObject);
					}
					catch (SmartObjectException)
					{
						soObject = null;
					}
				}
			}
			return soObject;
		}

		/// <summary>
		/// Collects the names listed by the explorer and delegates to the name-based overload.
		/// </summary>
		public static SmartObject[] GetSmartObjects(SOConnection connection, SmartObjectExplorer soExplorer, bool cacheOnly)
		{
			if (connection == null)
			{
				throw new ArgumentNullException("connection");
			}
			if (soExplorer == null)
			{
				throw new ArgumentNullException("soExplorer");
			}
			List<string> names = new List<string>();
			foreach (SmartObjectInfo soInfo in soExplorer.SmartObjects)
			{
				names.Add(soInfo.Name);
			}
			return SOUtils.GetSmartObjects(connection, names.ToArray(), cacheOnly);
		}

		/// <summary>
		/// Returns an array aligned with objectNames. Cached objects fill their slots at once.
		/// Misses are fetched in one server call, unless cacheOnly is set, in which case they stay
		/// null. Fetched objects fill the empty slots in order and are cached under their invariant
		/// lower-cased name. Example: names A, B, C with only B cached fetch A and C into slots 0
		/// and 2.
		/// </summary>
		public static SmartObject[] GetSmartObjects(SOConnection connection, string[] objectNames, bool cacheOnly)
		{
			if (connection == null)
			{
				throw new ArgumentNullException("connection");
			}
			if (objectNames == null || objectNames.Length == 0)
			{
				return null;
			}
			List<string> fetchNames = new List<string>();
			List<SmartObject> smartObjects = new List<SmartObject>(objectNames.Length);
			foreach (string soName in objectNames)
			{
				string soKey = soName.ToLower(CultureInfo.CurrentCulture);
				if (connection.ObjectCache.ContainsKey(soKey))
				{
					smartObjects.Add(connection.ObjectCache[soKey]);
				}
				else if (!cacheOnly)
				{
					fetchNames.Add(soKey);
					smartObjects.Add(null);
				}
				else
				{
					smartObjects.Add(null);
				}
			}
			if (fetchNames.Count > 0)
			{
				SmartObject[] fetchSmartObjects;
				try
				{
					fetchSmartObjects = connection.SOClientServer.GetSmartObjects(fetchNames.ToArray());
				}
				catch (SmartObjectException)
				{
					return null;
				}
				// More results than names requested would break the slot alignment, so the whole
				// call returns null, as it does on SmartObjectException.
				if (fetchSmartObjects.Length > fetchNames.Count)
				{
					return null;
				}
				int smartCount = 0;
				for (int i = 0; i < smartObjects.Count; i++)
				{
					if (smartObjects[i] == null)
					{
						// When fewer objects come back than were requested, the remaining empty
						// slots stay null.
						if (smartCount > fetchSmartObjects.Length - 1)
						{
							break;
						}
						string soInvariantName = fetchSmartObjects[smartCount].Name.ToLower(CultureInfo.InvariantCulture);
						connection.ObjectCache.Add(soInvariantName, fetchSmartObjects[smartCount]);
						smartObjects[i] = fetchSmartObjects[smartCount];
						smartCount++;
					}
				}
			}
			return smartObjects.ToArray();
		}

		/// <summary>
		/// Walks the broker messages in order and raises each non-error entry as an info message on
		/// the command's connection. The first entry with Error severity is thrown as
		/// SODataProviderException wrapping the original, and entries after it are not reported.
		/// </summary>
		public static void HandleSOError(SOCommand command, SmartObjectException soError)
		{
			if (command == null)
			{
				throw new ArgumentNullException("command");
			}
			if (soError == null)
			{
				throw new ArgumentNullException("soError");
			}
			foreach (SmartObjectExceptionData soErrorData in soError.BrokerData)
			{
				if (soErrorData.Severity == SeverityType.Error)
				{
					throw new SODataProviderException(soErrorData.Message, soError);
				}
				SOInfoMessageEventArgs soInfoEvtArgs = new SOInfoMessageEventArgs(
																				new SODataProviderException(soErrorData.Message, soError));
				command.Connection.OnInfoMessage(soInfoEvtArgs);
			}
		}

		/// <summary>
		/// Goes thru list methods and makes sure that the supplied List Method exists.
		/// </summary>
		/// <returns>An empty string if not found.</returns>
		public static string GetValidListMethodName(SmartObject soObject, string methodName)
		{
			if (soObject == null)
			{
				throw new ArgumentNullException("soObject");
			}
			if (String.IsNullOrEmpty(methodName))
			{
				return String.Empty;
			}
			if (soObject.ListMethods.Count == 0)
			{
				return String.Empty;
			}

			// Quotes are stripped before the case-insensitive match, and the method's own spelling
			// is returned, which works as an exact key into ListMethods.
			methodName = StrUtils.RemoveQuotes(methodName);
			foreach (SmartListMethod soMethod in soObject.ListMethods)
			{
				if (soMethod.Name.Equals(methodName, StringComparison.CurrentCultureIgnoreCase))
				{
					return soMethod.Name;
				}
			}
			return String.Empty;
		}

		#region Method Parameter Valdiation Utilities

		/// <summary>
		/// Returns the property at a zero-based position among the method's inputs for IN, or among
		/// its return properties for any other direction. A negative or too large position returns
		/// null.
		/// </summary>
		public static SmartProperty GetMethodParameter(
			SmartMethodBase soMethod,
			int ordinalPosition,
			string direction)
		{
			if (soMethod == null)
			{
				throw new ArgumentNullException("soMethod");
			}
			if (ordinalPosition < 0)
			{
				return null;
			}
			if ("IN".Equals(direction))
			{
				int ordinal = 0;
				foreach (SmartProperty soParameter in soMethod.InputProperties)
				{
					if (ordinal == ordinalPosition)
					{
						return soParameter;
					}
					ordinal++;
				}
			}
			else
			{
				int ordinal = 0;
				foreach (SmartProperty soParameter in soMethod.ReturnProperties)
				{
					if (ordinal == ordinalPosition)
					{
						return soParameter;
					}
					ordinal++;
				}
			}
			return null;
		}

		/// <summary>
		/// Case-insensitive lookup by name among the inputs for IN, or the return properties
		/// otherwise; returns null when the name is empty or not found.
		/// </summary>
		public static SmartProperty GetMethodParameter(
			SmartMethodBase soMethod,
			string parameterName,
			string direction)
		{
			if (soMethod == null)
			{
				throw new ArgumentNullException("soMethod");
			}
			if (String.IsNullOrEmpty(parameterName))
			{
				return null;
			}
			if ("IN".Equals(direction))
			{
				foreach (SmartProperty soParameter in soMethod.InputProperties)
				{
					if (soParameter.Name.Equals(parameterName, StringComparison.CurrentCultureIgnoreCase))
					{
						return soParameter;
					}
				}
			}
			else
			{
				foreach (SmartProperty soParaemter in soMethod.ReturnProperties)
				{
					if (soParaemter.Name.Equals(parameterName, StringComparison.CurrentCultureIgnoreCase))
					{
						return soParaemter;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Searches all the method input and output properties for a matching SmartObject property.
		/// </summary>
		/// <param name="soObject">The SmartObject to operate on.</param>
		/// <param name="methodName">The name of the SmartObject method to search.</param>
		/// <param name="parameterName">The name of the SmartObject property to match.</param>
		/// <param name="direction">The search type to use. Either OUT or IN.</param>
		/// <returns>The valid name of the SmartObject method property, or an empty string if not found.</returns>
		public static string GetValidParameterName(
			SmartObject soObject,
			string methodName,
			string parameterName,
			string direction)
		{
			if (soObject == null)
			{
				throw new ArgumentNullException("soObject");
			}
			if (String.IsNullOrEmpty(methodName))
			{
				throw new ArgumentNullException("methodName");
			}
			if (String.IsNullOrEmpty(parameterName))
			{
				return String.Empty;
			}
			// List methods take precedence: when methodName names a list method, scalar methods
			// are not searched even if the list method lacks the parameter.
			if (SOUtils.IsListMethod(soObject, methodName))
			{
				SmartProperty soParameter = GetMethodParameter(soObject.ListMethods[methodName], parameterName, direction);
				if (soParameter != null)
				{
					return soParameter.Name;
				}
			}
			else if (SOUtils.IsScalarMethod(soObject, methodName))
			{
				SmartProperty soParameter = GetMethodParameter(soObject.Methods[methodName], parameterName, direction);
				if (soParameter != null)
				{
					return soParameter.Name;
				}
			}
			return String.Empty;
		}
		#endregion

		/// <summary>
		/// Goes thru all the SmartObject properties and makes sure that the proposed property exists on it.
		/// </summary>
		/// <param name="soObject">The SmartObject to operate on.</param>
		/// <param name="propertyName">The proposed SmartObject propert name to check on.</param>
		/// <returns>The valid name of the SmartObject property, or an empty string if not found.</returns>
		public static string GetValidPropertyName(SmartObject soObject, string propertyName)
		{
			if (soObject == null)
			{
				throw new ArgumentNullException("soObject");
			}
			if (String.IsNullOrEmpty(propertyName))
			{
				return String.Empty;
			}

			// Remove the quotes and look for a matching property name.
			propertyName = StrUtils.RemoveQuotes(propertyName);
			foreach (SmartProperty soProperty in soObject.Properties)
			{
				if (soProperty.Name.Equals(propertyName, StringComparison.CurrentCultureIgnoreCase))
				{
					return soProperty.Name;
				}
			}
			return String.Empty;
		}

		/// <summary>
		/// An object counts as aliased when ResultName is set and is not Guid text; a Guid-shaped
		/// ResultName is treated like none, here and in GetTableNameFromMethod.
		/// </summary>
		public static bool IsAliasedSmartObject(SmartObject soObject)
		{
			if (soObject == null)
			{
				throw new ArgumentNullException("soObject");
			}
			if (String.IsNullOrEmpty(soObject.ResultName) || StrUtils.IsGuid(soObject.ResultName))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Copies one object's property values into a single new row, which is added only when
		/// PopulateSODataRow reports at least one value. AcceptChanges leaves the rows Unchanged. A
		/// SmartObjectException rejects pending changes and still ends the load.
		/// </summary>
		public static void PopulateSOTable(DataTable queryTable, SmartObject soObject, bool isAliased)
		{
			if (queryTable == null)
			{
				throw new ArgumentNullException("queryTable");
			}
			if (soObject == null)
			{
				throw new ArgumentNullException("soObject");
			}

			if (soObject != null)
			{
				// BeginLoadData suspends notifications, index maintenance and constraint checks
				// until EndLoadData is called on either path below.
				queryTable.BeginLoadData();
				try
				{
					// Add the row and load the array with SO table data.
					if (soObject.Properties.Count > 0)
					{
						DataRow newRow = queryTable.NewRow();
						if (SOUtils.PopulateSODataRow(newRow, soObject.Properties, isAliased))
						{
							queryTable.Rows.Add(newRow);
						}
					}

					queryTable.AcceptChanges();
					queryTable.EndLoadData();
				}
				catch (SmartObjectException)
				{
					queryTable.RejectChanges();
					queryTable.EndLoadData();
				}
			}
		}

		/// <summary>
		/// Writes each property's value into its matching column and returns false when every
		/// property was unmatched or empty. With isAliased, the column is alias_property. The alias
		/// is the property's ResultName, else the object's ResultName; if that alias is empty or
		/// Guid text, the joined object name is used, else the object name. Example: property Name
		/// of an object with ResultName Cust fills Cust_Name.
		/// </summary>
		public static bool PopulateSODataRow(DataRow row, SmartPropertyCollection soProperties, bool isAliased)
		{
			if (row == null)
			{
				throw new ArgumentNullException("row");
			}
			if (soProperties == null)
			{
				throw new ArgumentNullException("soProperties");
			}
			// A row from a table without columns, or an empty property set, reports false at once.
			if (row.ItemArray.Length == 0)
			{
				return false;
			}
			if (soProperties.Count == 0)
			{
				return false;
			}

			int nullCount = 0;
			int totalColumns = 0;

			foreach (SmartProperty soProperty in soProperties)
			{
				int columnOrdinal = -1;

				if (isAliased)
				{
					string aliasName = soProperty.ResultName;
					if (String.IsNullOrEmpty(aliasName))
					{
						aliasName = soProperty.SmartObject.ResultName;
					}
					if (!String.IsNullOrEmpty(aliasName) && !StrUtils.IsGuid(aliasName))
					{
						columnOrdinal = row.Table.Columns.IndexOf(aliasName + "_" + soProperty.Name);
					}
					else
					{
						aliasName = soProperty.JoinedSmartObjectName;
						if (!String.IsNullOrEmpty(aliasName))
						{
							columnOrdinal = row.Table.Columns.IndexOf(aliasName + "_" + soProperty.Name);
						}
						else
						{
							columnOrdinal = row.Table.Columns.IndexOf(soProperty.SmartObject.Name + "_" + soProperty.Name);
						}
					}
				}
				else
				{
					columnOrdinal = row.Table.Columns.IndexOf(soProperty.Name);
				}

				// Unmatched columns and empty values both count toward nullCount. Filling stops
				// early once as many values have been written as the row has columns.
				if (columnOrdinal > -1)
				{
					object value = null;
					try
					{
						value = GetSmartPropertyValue(soProperty);
					}
					catch (Exception ex)
					{
						// Conversion errors are rethrown with the property name, raw value and
						// type in the message.
						throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture, Resources.ADP_E_TypeConversion, soProperty.Name, soProperty.Value, soProperty.Type.ToString()), ex);
					}
					if (value != DBNull.Value)
					{
						row[columnOrdinal] = value;
						totalColumns++;
						if (totalColumns == row.ItemArray.Length)
						{
							break;
						}
					}
					else
					{
						nullCount++;
					}
				}
				else
				{
					nullCount++;
				}
			}
			if (soProperties.Count == nullCount)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Adds one row per object, filled first from the object's properties and then from its
		/// joined properties. Both fills run before the result is tested, so a row is kept when
		/// either set supplied a value. Load, accept and reject handling match PopulateSOTable.
		/// </summary>
		public static void PopulateSOCollectionTable(
			DataTable queryTable,
			SmartObjectCollection soCollection,
			bool isAliased)
		{
			if (queryTable == null)
			{
				throw new ArgumentNullException("queryTable");
			}
			if (soCollection == null)
			{
				throw new ArgumentNullException("soCollection");
			}
			if (queryTable.Columns.Count == 0)
			{
				return;
			}
			if (soCollection.Count == 0)
			{
				return;
			}

			queryTable.BeginLoadData();
			try
			{
				foreach (SmartObject soObject in soCollection)
				{
					// Add the row and load the Join table data and then the standard table data.
					DataRow dt = queryTable.NewRow();
					bool bTest = SOUtils.PopulateSODataRow(dt, soObject.Properties, isAliased);
					if (soObject.JoinedProperties.Count > 0)
					{
						if (SOUtils.PopulateSODataRow(dt, soObject.JoinedProperties, isAliased) || bTest)
						{
							queryTable.Rows.Add(dt);
						}
					}
					else
					{
						if (bTest)
						{
							queryTable.Rows.Add(dt);
						}
					}
				}
				queryTable.AcceptChanges();
				queryTable.EndLoadData();
			}
			catch (SmartObjectException)
			{
				queryTable.RejectChanges();
				queryTable.EndLoadData();
			}
		}

		/// <summary>
		/// Clears a give SmartObject property.
		/// </summary>
		/// <param name="soProperty"> A <see cref="SmartProperty"/> object.</param>
		private static void ClearSOProperty(SmartProperty soProperty)
		{
			if (soProperty == null)
			{
				throw new ArgumentNullException("soProperty");
			}
			// File and Image clear both content and file name, but only when content is non-empty.
			// HyperLink clears only Link. Every other type sets Value to null when it holds text.
			switch (soProperty.Type)
			{
				case PropertyType.File:
					SmartFileProperty soFileProperty = soProperty as SmartFileProperty;
					if (soFileProperty != null)
					{
						if (!String.IsNullOrEmpty(soFileProperty.Content))
						{
							soFileProperty.Content = String.Empty;
							soFileProperty.FileName = String.Empty;
						}
					}
					break;
				case PropertyType.HyperLink:
					SmartHyperlinkProperty soHyperlinkProperty = soProperty as SmartHyperlinkProperty;
					if (soHyperlinkProperty != null)
					{
						if (!String.IsNullOrEmpty(soHyperlinkProperty.Link))
						{
							soHyperlinkProperty.Link = String.Empty;
						}
					}
					break;
				case PropertyType.Image:
					SmartImageProperty soImageProperty = soProperty as SmartImageProperty;
					if (soImageProperty != null)
					{
						if (!String.IsNullOrEmpty(soImageProperty.Content))
						{
							soImageProperty.Content = String.Empty;
							soImageProperty.FileName = String.Empty;
						}
					}
					break;
				default:
					if (!String.IsNullOrEmpty(soProperty.Value))
					{
						soProperty.Value = null;
					}
					break;
			}
		}

		/// <summary>
		/// Reads a file-like value into a file name and Base64 content through the ref arguments. A
		/// non-null incoming ref value acts as a request: passing null for fileContent skips
		/// reading the data, as GetFilterFromProperties does. Sources may be HttpPostedFile,
		/// FileStream, MemoryStream, or any other object whose text is a path. A two-item object[]
		/// is read as name then source, and its first item replaces the derived name at the end;
		/// other arrays use their first item as the source.
		/// </summary>
		public static void GetFileInfo(object fileObject, ref string fileName, ref string fileContent)
		{
			// Convert the file into an array.
			byte[] bFileStream = null;
			object[] optionalArgs = fileObject as object[];
			if (optionalArgs != null)
			{
				if (optionalArgs.Length == 2)
				{
					fileObject = optionalArgs[1];
				}
				else
				{
					fileObject = optionalArgs[0];
				}
			}
			// Are we using a HTTP file?
			HttpPostedFile httpFile = fileObject as HttpPostedFile;
			if (httpFile != null)
			{
				//Set the name of the file.
				if (fileName != null)
				{
					FileInfo fileInfo = new FileInfo(httpFile.FileName);
					fileName = fileInfo.Name;
				}
				// Set the contents of the file.
				if (fileContent != null && httpFile.ContentLength > 0)
				{
					// The using block disposes the posted file's input stream once its bytes are
					// read into a buffer sized to ContentLength.
					using (Stream stream = httpFile.InputStream)
					{
						bFileStream = new Byte[httpFile.ContentLength];
						stream.Read(bFileStream, 0, bFileStream.Length);
						fileContent = Convert.ToBase64String(bFileStream);
					}
				}
			}
			else
			{
				// Are we using a FileStream?
				FileStream file = fileObject as FileStream;
				if (file != null)
				{
					// Set the name of the file.
					if (fileName != null)
					{
						FileInfo fileInfo = new FileInfo(file.Name);
						fileName = fileInfo.Name;
					}
					// Set the contents of the file.
					if (fileContent != null && file.Length > 0)
					{
						// Reads from the FileStream's current position; this method does not
						// dispose the stream.
						bFileStream = new Byte[file.Length];
						file.Read(bFileStream, 0, bFileStream.Length);
						fileContent = Convert.ToBase64String(bFileStream);
					}
				}
				else
				{
					// Are we using a MemoryStream?
					MemoryStream mFile = fileObject as MemoryStream;
					if (mFile != null)
					{
						// Set the name of the file.
						if (fileName != null)
						{
							// A MemoryStream has no name, so the file name becomes empty; ToArray
							// yields the whole buffer regardless of Position.
							fileName = String.Empty;
						}
						// Set the contents of the file.
						if (fileContent != null && mFile.Length > 0)
						{
							fileContent = Convert.ToBase64String(mFile.ToArray());
						}
					}
					else if (fileObject != null)
					{
						// Any other object is treated as a path. File.ReadAllBytes throws when the
						// file is missing, and an empty file leaves fileContent unchanged.
						FileInfo fileInfo = new FileInfo(fileObject.ToString());
						// Set the name of the file.
						if (fileName != null)
						{
							fileName = fileInfo.Name;
						}
						// Set the contents of the file.
						if (fileContent != null)
						{
							bFileStream = File.ReadAllBytes(fileInfo.FullName);
							if (bFileStream != null && bFileStream.Length > 0)
							{
								fileContent = Convert.ToBase64String(bFileStream);
							}
						}
					}
				}
			}
			if (optionalArgs != null && optionalArgs.Length == 2)
			{
				fileName = (string)optionalArgs[0];
			}
		}

		public static LogicalFilter GetFilterFromProperties(SOCommand command, SmartMethodBase soMethod)
		{
			if (command == null)
			{
				throw new ArgumentNullException("command");
			}
			if (soMethod == null)
			{
				throw new ArgumentNullException("soMethod");
			}
			if (soMethod.ReturnProperties.Count == 0)
			{
				return null;
			}
			SOParameterCollection Parameters = command.Parameters;
			if (Parameters == null || Parameters.Count == 0)
			{
				return null;
			}
			List<string> objectNames = new List<string>();
			StringBuilder conditionText = new StringBuilder();
			foreach (SmartProperty soProperty in soMethod.ReturnProperties)
			{
				SmartParameter smartParameter = soProperty as SmartParameter;
				if (smartParameter != null)
				{
					// The first SmartParameter fixes the object name given to the parser; return
					// properties that resolve by value are left out of the condition.
					if (objectNames.Count == 0)
					{
						objectNames.Add(smartParameter.ParentMethod.ParentObject.Name);
					}
					if (smartParameter.ResolveType == SmartParameterResolveType.Value)
					{
						continue;
					}
				}
				string parameterName = "@" + soProperty.Name;
				if (Parameters.Contains(parameterName))
				{
					SOParameter soParameter = Parameters[parameterName];
					if (soParameter.Direction == ParameterDirection.Input || soParameter.Direction == ParameterDirection.InputOutput)
					{
						// Setting SODbType first keeps IsNumeric, IsImage and IsFile in step with
						// the property type.
						soParameter.SODbType = (SODbType)soProperty.Type;
						if (!soParameter.IsNull)
						{
							object soValue = soParameter.Value;
							string soParamValue = soValue.ToString();
							// The quoted text "NULL" marks an explicit null and adds no condition.
							if (soParamValue != "\"NULL\"")
							{
								if (soParameter.IsImage || soParameter.IsFile)
								{
									// For files and images only the file name is requested, with
									// content left null, and that name becomes the compared value.
									// Any failure or a missing name drops the condition.
									string soFileName = String.Empty;
									string soFileContent = null;
									try
									{
										SOUtils.GetFileInfo(soValue, ref soFileName, ref soFileContent);
									}
									catch
									{
										soFileName = null;
									}
									finally
									{
										if (!String.IsNullOrEmpty(soFileName))
										{
											soParamValue = soFileName;
										}
										else
										{
											soParamValue = null;
										}
									}
								}
								if (soParamValue != null)
								{
									if (conditionText.Length > 0)
									{
										conditionText.Append(" AND ");
									}
									conditionText.Append(soProperty.Name);
									conditionText.Append("=");
									if (soParameter.IsNumeric)
									{
										conditionText.Append(soParamValue);
									}
									else
									{
										conditionText.Append("'");
										conditionText.Append(soParamValue.Replace("'", "''"));
										conditionText.Append("'");
									}
								}
							}
						}
					}
				}
			}

			if (conditionText.Length > 0)
			{
				if (objectNames.Count == 0)
				{
					objectNames.Add(soMethod.ParentObject.Name + "." + soMethod.Name);
				}
				// The using block disposes the ConditionParser whether or not a filter is
				// returned.
				ConditionParser parser = new ConditionParser(command, objectNames, conditionText.ToString());
				using (parser)
				{
					bool? resultOperator = parser.ParseCondition(ConditionParser.Context.Output);
					if (resultOperator != null)
					{
						return parser.LogicalFilter;
					}
				}
			}
			return null;
		}

		public static string GetPropertyValue(string value, SOParameterCollection Parameters)
		{
			if (String.IsNullOrEmpty(value) || "NULL".Equals(value))
			{
				return String.Empty;
			}
			else if (value.StartsWith("@"))
			{
				if (Parameters != null && Parameters.Contains(value))
				{
					SOParameter param = Parameters[value];
					if (param.IsSONull)
					{
						return String.Empty;
					}
					else
					{
						return param.Value.ToString();
					}
				}
				else
				{
					return null;
				}
			}
			else if (value.StartsWith("'") && value.EndsWith("'"))
			{
				return StrUtils.RemoveQuotes(value);
			}
			else
			{
				return value;
			}
		}

		/// <summary>
		/// File and Image content is Base64-decoded to bytes, HyperLink returns its Link, and every
		/// other type is parsed from Value by the typed overload. Missing content, link or value
		/// becomes DBNull, which PopulateSODataRow counts as empty.
		/// </summary>
		public static object GetSmartPropertyValue(SmartProperty soProperty)
		{
			if (soProperty.Type == PropertyType.File || soProperty.Type == PropertyType.Image || soProperty.Type == PropertyType.HyperLink)
			{
				switch (soProperty.Type)
				{
					case PropertyType.File:
						SmartFileProperty soFileProperty = (SmartFileProperty)soProperty;
						if (String.IsNullOrEmpty(soFileProperty.Content))
						{
							return DBNull.Value;
						}
						else
						{
							return Convert.FromBase64String(soFileProperty.Content);
						}
					case PropertyType.HyperLink:
						SmartHyperlinkProperty soHyperlinkProperty = (SmartHyperlinkProperty)soProperty;
						if (String.IsNullOrEmpty(soHyperlinkProperty.Link))
						{
							return DBNull.Value;
						}
						else
						{
							return soHyperlinkProperty.Link;
						}
					case PropertyType.Image:
						SmartImageProperty soImageProperty = (SmartImageProperty)soProperty;
						if (String.IsNullOrEmpty(soImageProperty.Content))
						{
							return DBNull.Value;
						}
						else
						{
							return Convert.FromBase64String(soImageProperty.Content);
						}
					default:
						return new NotSupportedException();
				}
			}
			else
			{
				if (String.IsNullOrEmpty(soProperty.Value))
				{
					return DBNull.Value;
				}
				return GetSmartPropertyValue(soProperty.Value, (SODbType)soProperty.Type);
			}
		}

		/// <summary>
		/// Parses text by property type. DateTime, Date and Decimal parse with the current culture,
		/// and malformed text throws, which PopulateSODataRow wraps. YesNo accepts false, no, 0,
		/// true, yes and 1 in any case, and any other text gives false. Empty text gives DBNull,
		/// except for File, Image and HyperLink, which return the text unchanged.
		/// </summary>
		public static object GetSmartPropertyValue(string textValue, SODbType propertyType)
		{
			if (String.IsNullOrEmpty(textValue) && propertyType != SODbType.File && propertyType != SODbType.Image && propertyType != SODbType.HyperLink)
			{
				return DBNull.Value;
			}
			switch (propertyType)
			{
				case SODbType.Guid:
				case SODbType.AutoGuid:
					return new Guid(textValue);
				case SODbType.Autonumber:
					return Int64.Parse(textValue);
				case SODbType.DateTime:
					return DateTime.Parse(textValue);
				case SODbType.Date:
					return DateTime.Parse(textValue);
				case SODbType.Time:
					return TimeSpan.Parse(textValue);
				case SODbType.Decimal:
					return Decimal.Parse(textValue);
				case SODbType.Number:
					return Int64.Parse(textValue);
				case SODbType.File:
				case SODbType.Image:
				case SODbType.Text:
				case SODbType.Memo:
				case SODbType.MultiValue:
				case SODbType.HyperLink:
					return textValue;
				case SODbType.YesNo:
					switch (textValue.ToLower(CultureInfo.CurrentCulture))
					{
						case "false":
						case "no":
						case "0":
							return false;
						case "true":
						case "yes":
						case "1":
							return true;
						default:
							return false;
					}
				default:
					return new NotSupportedException();
			}
		}

		/// <summary>
		/// Walks a LogicalFilter tree and, for each Equals node with a property on the left and a
		/// value on the right, copies the value into the matching input property. And, Or and Not
		/// nodes are all walked the same way, so every such equality in the tree assigns a value.
		/// Node kinds are told apart by runtime type name, and other kinds are ignored.
		/// </summary>
		public static void SetPropertiesFromFilter(SmartMethodBase[] soMethods, LogicalFilter logicalFilter, SOParameterCollection cmdParameters)
		{
			if (soMethods == null)
			{
				throw new ArgumentNullException("soMethods");
			}
			if (soMethods.Length == 0)
			{
				return;
			}
			if (logicalFilter == null)
			{
				return;
			}
			string filterType = logicalFilter.GetType().Name;
			switch (filterType)
			{
				case "Equals":
					Equals equalsFilter = (Equals)logicalFilter;
					PropertyExpression soLeft = equalsFilter.Left as PropertyExpression;
					ValueExpression soRight = equalsFilter.Right as ValueExpression;
					if (soLeft != null && soRight != null)
					{
						// With several methods, a name such as Cust.City is split on the dot and
						// applied only to methods whose object ResultName is Cust, compared
						// case-insensitively. A name without exactly one dot applies its first
						// segment to every method that has that input. With a single method, the
						// whole left name is used unsplit.
						string[] names = Regex.Split(soLeft.Name, "\\.");
						if (soMethods.Length > 1)
						{
							if (names.Length == 2)
							{
								foreach (SmartMethodBase soMethod in soMethods)
								{
									if (names[0].Equals(soMethod.ParentObject.ResultName, StringComparison.CurrentCultureIgnoreCase))
									{
										if (SOUtils.IsInputParameter(soMethod, names[1]))
										{
											if (soRight.Value != null)
											{
												soMethod.InputProperties[names[1]].Value = soRight.Value.ToString();
											}
										}
									}
								}
							}
							else
							{

								foreach (SmartMethodBase soMethod in soMethods)
								{
									if (SOUtils.IsInputParameter(soMethod, names[0]))
									{
										if (soRight.Value != null)
										{
											soMethod.InputProperties[names[0]].Value = soRight.Value.ToString();
										}
									}
								}
							}
						}
						else
						{
							if (SOUtils.IsInputParameter(soMethods[0], soLeft.Name))
							{
								if (soRight.Value != null)
								{
									soMethods[0].InputProperties[soLeft.Name].Value = soRight.Value.ToString();
								}
							}
						}
					}
					break;
				case "And":
					And andFilter = (And)logicalFilter;
					SetPropertiesFromFilter(soMethods, andFilter.Left, cmdParameters);
					SetPropertiesFromFilter(soMethods, andFilter.Right, cmdParameters);
					break;
				case "Or":
					Or orFilter = (Or)logicalFilter;
					SetPropertiesFromFilter(soMethods, orFilter.Left, cmdParameters);
					SetPropertiesFromFilter(soMethods, orFilter.Right, cmdParameters);
					break;
				case "Not":
					Not notFilter = (Not)logicalFilter;
					SetPropertiesFromFilter(soMethods, notFilter.Predicate, cmdParameters);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Copies command parameter values into the method's input properties. First, every
		/// required property without a value needs a non-null command parameter; otherwise
		/// SODataProviderException names the SQL verb, property and method. Then each parameter
		/// name, with its first character removed, is matched to an input. When soResolveType is
		/// given, only SmartParameters of that resolve type are updated, and other properties are
		/// skipped when it is Value.
		/// </summary>
		public static void SetPropertiesFromParameters(SmartMethodBase soMethod, SOParameterCollection cmdParameters, SmartParameterResolveType? soResolveType = null)
		{
			if (soMethod == null)
			{
				return;
			}
			if (cmdParameters == null)
			{
				return;
			}
			if (soMethod.RequiredProperties.Count > 0)
			{
				foreach (SmartProperty soProperty in soMethod.RequiredProperties)
				{
					if (soProperty.Value == null)
					{
						if (!cmdParameters.Contains(soProperty.Name) || cmdParameters[soProperty.Name].IsNull)
						{
							throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture, Resources.ADP_E_PropertyRequired,
															SOUtils.GetSqlType(soMethod.Type), soProperty.Name, soMethod.Name));
						}
					}
				}
			}
			if (cmdParameters.Count == 0)
			{
				return;
			}
			foreach (SOParameter soParameter in cmdParameters)
			{
				// The @ was prepended for each parameter, remove it so that all SO properider of match.
				string paramName = soParameter.ParameterName.Substring(1);
				SmartProperty soProperty = GetMethodParameter(soMethod, paramName, "IN");
				if (soProperty != null)
				{
					if (soResolveType != null)
					{
						SmartParameter soParameter2 = soProperty as SmartParameter;
						if (soParameter2 != null)
						{
							if (soParameter2.ResolveType != soResolveType)
							{
								continue;
							}
						}
						else if (soResolveType == SmartParameterResolveType.Value)
						{
							continue;
						}
					}
					if (soParameter.Direction == ParameterDirection.Input || soParameter.Direction == ParameterDirection.InputOutput)
					{
						// Try and keep the parameter type in sync with the SmartObject property as IsDBNull, IsBoolean, etc use this.
						soParameter.SODbType = (SODbType)soProperty.Type;
						// SO-null values, the text "NULL" and output-only parameters all clear the
						// property instead of setting it.
						if (soParameter.IsSONull)
						{
							ClearSOProperty(soProperty);
						}
						else
						{
							string soParamValue = soParameter.Value.ToString();
							if (soParamValue == "\"NULL\"")
							{
								ClearSOProperty(soProperty);
							}
							else
							{
								// Booleans are normalised to True or False with the same word list
								// as GetSmartPropertyValue. Files and images go through
								// GetFileInfo to set name and Base64 content, falling back to the
								// raw text when the property is not the specialised type.
								// Hyperlinks set both Display and Link.
								if (soParameter.IsBoolean)
								{
									switch (soParamValue.ToLower(CultureInfo.CurrentCulture))
									{
										case "false":
										case "no":
										case "0":
											soProperty.Value = "False";
											break;
										case "true":
										case "yes":
										case "1":
											soProperty.Value = "True";
											break;
										default:
											soProperty.Value = "False";
											break;
									}
								}
								else if (soParameter.IsImage || soParameter.IsFile)
								{
									string soFileName = String.Empty;
									string soFileContent = String.Empty;
									SOUtils.GetFileInfo(soParameter.Value, ref soFileName, ref soFileContent);
									if (soParameter.IsImage)
									{
										SmartImageProperty soImageProperty = soProperty as SmartImageProperty;
										if (soImageProperty != null)
										{
											soImageProperty.FileName = soFileName;
											soImageProperty.Content = soFileContent;
										}
										else
										{
											soProperty.Value = soParamValue;
										}
									}
									else
									{
										SmartFileProperty soFileProperty = soProperty as SmartFileProperty;
										if (soFileProperty != null)
										{
											soFileProperty.FileName = soFileName;
											soFileProperty.Content = soFileContent;
										}
										else
										{
											soProperty.Value = soParamValue;
										}
									}
								}
								else if (soParameter.IsHyperlink)
								{
									SmartHyperlinkProperty soHyperlinkProperty = soProperty as SmartHyperlinkProperty;
									if (soHyperlinkProperty != null)
									{
										soHyperlinkProperty.Display = soParamValue;
										soHyperlinkProperty.Link = soParamValue;
									}
								}
								else
								{
									soProperty.Value = soParamValue;
								}
							}
						}
					}
					else
					{
						ClearSOProperty(soProperty);
					}
				}
			}
		}

		/// <summary>
		/// Clears every input property of a method through ClearSOProperty.
		/// </summary>
		private static void ClearSOMethodInputs(SmartMethodBase soMethod)
		{
			if (soMethod == null)
			{
				throw new ArgumentNullException("soMethod");
			}
			foreach (SmartProperty soProperty in soMethod.InputProperties)
			{
				ClearSOProperty(soProperty);
			}
		}

		/// <summary>
		/// Fills the command's Parameters from a SmartObject method. This happens only when
		/// CommandType is StoredProcedure and the quote-stripped CommandText has exactly the form
		/// Object.Method; any other shape, or an unknown object, returns without change. Example:
		/// Customer.GetList resolves object Customer and, when FindSmartMethodType reports list,
		/// its list method GetList.
		/// </summary>
		public static void DeriveParameters(SOCommand command)
		{
			if (command == null)
			{
				throw new ArgumentNullException("command");
			}
			if (command.CommandType != CommandType.StoredProcedure)
			{
				return;
			}
			string procedureName = StrUtils.RemoveQuotes(command.CommandText.Trim());
			if (String.IsNullOrEmpty(procedureName))
			{
				return;
			}
			string[] storedProcedure = Regex.Split(procedureName, "\\.");
			if (storedProcedure.Length != 2)
			{
				return;
			}
			// Need to ensure that a SO methods inputs and outputs are added and kept in sync with an actual SO.
			SmartObject soObject = SOUtils.GetSmartObject(command.Connection, storedProcedure[0]);
			if (soObject == null)
			{
				return;
			}
			SmartMethodBase smartMethod = null;
			if (MethodType.list.ToString() == SOUtils.FindSmartMethodType(soObject, storedProcedure[1]))
			{
				smartMethod = soObject.ListMethods[storedProcedure[1]];
			}
			else
			{
				smartMethod = soObject.Methods[storedProcedure[1]];
			}
			// Add Method Inputs
			if (smartMethod.InputProperties.Count > 0)
			{
				// Each input becomes an Input parameter named after the property, without an @
				// prefix, nullable unless required, and sized by GetPropertyMaxLength.
				foreach (SmartProperty soProperty in smartMethod.InputProperties)
				{
					SOParameter soParameter = new SOParameter();
					soParameter.DbType = SOUtils.SOTypeToDbType((SODbType)soProperty.Type, ParameterDirection.Input);
					soParameter.Direction = ParameterDirection.Input;
					if (SOUtils.IsRequiredParameter(smartMethod, soProperty.Name))
					{
						soParameter.IsNullable = false;
					}
					else
					{
						soParameter.IsNullable = true;
					}
					soParameter.ParameterName = soProperty.Name;
					soParameter.Size = SOUtils.GetPropertyMaxLength((SODbType)soProperty.Type);
					command.Parameters.Add(soParameter);
				}
			}
			// Add Method Outputs
			if (smartMethod.ReturnProperties.Count > 0)
			{
				foreach (SmartProperty soProperty in smartMethod.ReturnProperties)
				{
					SOParameter soParameter = null;
					// A return property that shares a name with an input reuses that parameter and
					// makes it InputOutput, so each name appears once. Other return properties
					// become nullable Output parameters.
					if (command.Parameters.Contains(soProperty.Name))
					{
						soParameter = command.Parameters[soProperty.Name];
						soParameter.Direction = ParameterDirection.InputOutput;
					}
					else
					{
						soParameter = new SOParameter();
						soParameter.DbType = SOUtils.SOTypeToDbType((SODbType)soProperty.Type, ParameterDirection.Output);
						soParameter.Direction = ParameterDirection.Output;
						soParameter.IsNullable = true;
						soParameter.ParameterName = soProperty.Name;
						soParameter.Size = SOUtils.GetPropertyMaxLength((SODbType)soProperty.Type);
						command.Parameters.Add(soParameter);
					}
				}
			}
		}

		/// <summary>
		/// True when methodName matches, case-insensitively, a method in the object's default
		/// methods; an empty name gives false.
		/// </summary>
		public static bool IsDefaultMethod(SmartObject soObject, string methodName)
		{
			if (soObject == null)
			{
				throw new ArgumentNullException("soObject");
			}
			if (String.IsNullOrEmpty(methodName))
			{
				return false;
			}
			foreach (DefaultMethod soDefaultMethod in soObject.Default.DefaultMethods)
			{
				if (methodName.Equals(soDefaultMethod.Method.Name, StringComparison.CurrentCultureIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		#region Method Parameter Valdiation Utilities

		/// <summary>
		/// Case-insensitive membership test of parameterName in the method's input properties; an
		/// empty name gives false. IsOutputParameter and IsRequiredParameter follow the same
		/// pattern over return and required properties.
		/// </summary>
		public static bool IsInputParameter(SmartMethodBase soMethod, string parameterName)
		{
			if (soMethod == null)
			{
				throw new ArgumentNullException("soMethod");
			}
			if (String.IsNullOrEmpty(parameterName))
			{
				return false;
			}
			foreach (SmartProperty soProperty in soMethod.InputProperties)
			{
				if (parameterName.Equals(soProperty.Name, StringComparison.CurrentCultureIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		public static bool IsOutputParameter(SmartMethodBase soMethod, string parameterName)
		{
			if (soMethod == null)
			{
				throw new ArgumentNullException("soMethod");
			}
			if (String.IsNullOrEmpty(parameterName))
			{
				return false;
			}
			foreach (SmartProperty soProperty in soMethod.ReturnProperties)
			{
				if (parameterName.Equals(soProperty.Name, StringComparison.CurrentCultureIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// This test decides nullability in AddMethodParameter and DeriveParameters.
		/// </summary>
		public static bool IsRequiredParameter(SmartMethodBase soMethod, string parameterName)
		{
			if (soMethod == null)
			{
				throw new ArgumentNullException("soMethod");
			}
			if (String.IsNullOrEmpty(parameterName))
			{
				return false;
			}
			foreach (SmartProperty soProperty in soMethod.RequiredProperties)
			{
				if (parameterName.Equals(soProperty.Name, StringComparison.CurrentCultureIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}
		#endregion

		/// <summary>
		/// Searches list methods for a match on the method name. 
		/// </summary>
		/// <param name="soObject">The <see cref="SmartObject"/> to check for this method.</param>
		/// <param name="methodName">The method name to look for.</param>
		/// <returns>Returns true if found, otherwise false.</returns>
		public static bool IsListMethod(SmartObject soObject, string methodName)
		{
			if (soObject == null)
			{
				throw new ArgumentNullException("soObject"); ;
			}
			if (String.IsNullOrEmpty(methodName))
			{
				return false;
			}
			foreach (SmartListMethod soProperty in soObject.ListMethods)
			{
				if (methodName.Equals(soProperty.Name, StringComparison.CurrentCultureIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Searches scalar methods for a match on the method name. 
		/// </summary>
		/// <param name="soObject">The <see cref="SmartObject"/> to check for this method.</param>
		/// <param name="methodName">The method name to look for.</param>
		/// <returns>Returns true if found, otherwise false.</returns>
		public static bool IsScalarMethod(SmartObject soObject, string methodName)
		{
			if (soObject == null)
			{
				throw new ArgumentNullException("soObject"); ;
			}
			if (String.IsNullOrEmpty(methodName))
			{
				return false;
			}
			foreach (SmartMethod soProperty in soObject.Methods)
			{
				if (methodName.Equals(soProperty.Name, StringComparison.CurrentCultureIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A name is valid when it matches any scalar or list method of the object,
		/// case-insensitively.
		/// </summary>
		public static bool IsValidMethodName(SmartObject soObject, string methodName)
		{
			if (soObject == null)
			{
				throw new ArgumentNullException("soObject");
			}
			if (String.IsNullOrEmpty(methodName))
			{
				return false;
			}
			if (SOUtils.IsScalarMethod(soObject, methodName))
			{
				return true;
			}
			if (SOUtils.IsListMethod(soObject, methodName))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// True only when every property has a command parameter named @ plus its name; extra
		/// parameters are allowed. Both collections empty gives true, and exactly one empty gives
		/// false.
		/// </summary>
		public static bool IsValidMethodParameters(PropertyReferenceCollection soProperties, SOParameterCollection cmdParameters)
		{
			if (soProperties == null)
			{
				throw new ArgumentNullException("soProperties");
			}
			if (cmdParameters == null)
			{
				throw new ArgumentNullException("cmdParameters");
			}
			if (soProperties.Count == 0 && cmdParameters.Count == 0)
			{
				return true;
			}

			if (soProperties.Count == 0)
			{
				return false;
			}
			if (cmdParameters.Count == 0)
			{
				return false;
			}
			bool bValid = true;
			foreach (SmartProperty soProperty in soProperties)
			{
				string soPropertyName = "@" + soProperty.Name;
				if (!cmdParameters.Contains(soPropertyName))
				{
					bValid = false;
					break;
				}
			}
			return bValid;
		}

		/// <summary>
		/// Picks the first method that fits the supplied parameters: list methods for list,
		/// otherwise scalar methods of soMethodType. With no parameters, the first method without
		/// required properties wins. With parameters, a method wins when every required property
		/// has an @-named parameter. IsValidMethodParameters returns false for an empty property
		/// set when parameters exist, so a method without required properties is chosen only when
		/// no parameters are given. Returns an empty string when none fits.
		/// </summary>
		public static string FindSmartMethodName(SmartObject soObject, MethodType soMethodType, SOParameterCollection cmdParameters)
		{
			if (soObject == null)
			{
				throw new ArgumentNullException("soObject"); ;
			}
			if (soMethodType == MethodType.list)
			{
				if (soObject.ListMethods.Count == 0)
				{
					return String.Empty;
				}
				foreach (SmartListMethod soMethod in soObject.ListMethods)
				{
					if (cmdParameters == null || cmdParameters.Count == 0)
					{
						if (soMethod.RequiredProperties.Count > 0)
						{
							continue;
						}
						return soMethod.Name;
					}
					else
					{
						// The count check is a quick filter before the name-by-name test.
						if (cmdParameters.Count >= soMethod.RequiredProperties.Count)
						{
							if (SOUtils.IsValidMethodParameters(soMethod.RequiredProperties, cmdParameters))
							{
								return soMethod.Name;
							}
						}
					}
				}
			}
			else
			{
				if (soObject.Methods.Count == 0)
				{
					return String.Empty;
				}
				foreach (SmartMethod soMethod in soObject.Methods)
				{
					if (soMethod.Type == soMethodType)
					{
						if (cmdParameters == null || cmdParameters.Count == 0)
						{
							if (soMethod.RequiredProperties.Count > 0)
							{
								continue;
							}
							return soMethod.Name;
						}
						else
						{
							if (cmdParameters.Count >= soMethod.RequiredProperties.Count)
							{
								if (SOUtils.IsValidMethodParameters(soMethod.RequiredProperties, cmdParameters))
								{
									return soMethod.Name;
								}
							}
						}
					}
				}
			}
			return String.Empty;
		}

		/// <summary>
		/// Returns the type name of the first scalar method, and failing that the first list
		/// method, matching methodName case-insensitively; otherwise an empty string.
		/// DeriveParameters compares the result with the list enum name.
		/// </summary>
		public static string FindSmartMethodType(SmartObject soObject, string methodName)
		{
			if (soObject == null)
			{
				throw new ArgumentNullException("soObject");
			}
			if (String.IsNullOrEmpty(methodName))
			{
				return String.Empty;
			}
			foreach (SmartMethod soMethodType in soObject.Methods)
			{
				if (soMethodType.Name.Equals(methodName, StringComparison.CurrentCultureIgnoreCase))
				{
					return soMethodType.Type.ToString();
				}
			}
			foreach (SmartListMethod soMethodType in soObject.ListMethods)
			{
				if (soMethodType.Name.Equals(methodName, StringComparison.CurrentCultureIgnoreCase))
				{
					return soMethodType.Type.ToString();
				}
			}
			return String.Empty;
		}

		/// <summary>
		/// Loads the object through GetSmartObject and throws SODataProviderException, naming the
		/// SELECT verb, when it cannot be found.
		/// </summary>
		public static SmartListMethod GetDefaultListMethod(SOConnection connection, string objectName)
		{
			if (connection == null)
			{
				throw new ArgumentNullException("connection");
			}
			if (String.IsNullOrEmpty(objectName))
			{
				throw new ArgumentNullException("objectName");
			}
			SmartObject soObject = SOUtils.GetSmartObject(connection, objectName);
			if (soObject == null)
			{
				throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture, Resources.ADP_E_SmartObject, SOUtils.GetSqlType(MethodType.list), objectName));
			}
			return GetDefaultListMethod(soObject);
		}

		/// <summary>
		/// Uses the object's declared default list method when there is one, otherwise the only
		/// list method when exactly one exists; any other case throws SODataProviderException.
		/// Example: an object with two list methods and no default throws.
		/// </summary>
		public static SmartListMethod GetDefaultListMethod(SmartObject soObject)
		{
			SmartListMethod soListMethod = null;
			foreach (DefaultMethod soMethod in soObject.Default.DefaultMethods)
			{
				if (soMethod.Type == DefaultsMethodType.List)
				{
					soListMethod = (SmartListMethod)soMethod.Method;
					break;
				}
			}
			if (soListMethod == null && soObject.ListMethods.Count == 1)
			{
				soListMethod = soObject.ListMethods[0];
			}
			if (soListMethod == null)
			{
				throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture, Resources.ADP_E_MethodResolve, "default list", soObject.Name));
			}
			return soListMethod;
		}

		/// <summary>
		/// Loads the object and delegates to the overload below; MethodType.list is rejected here
		/// as well, because list methods go through GetDefaultListMethod.
		/// </summary>
		public static SmartMethod GetDefaultScalarMethod(SOConnection connection, string objectName, MethodType soScalarType)
		{
			if (connection == null)
			{
				throw new ArgumentNullException("connection");
			}
			if (String.IsNullOrEmpty(objectName))
			{
				throw new ArgumentNullException("objectName");
			}
			if (soScalarType == MethodType.list)
			{
				throw new ArgumentException(Resources.ADP_E_NotScalarType, "soScalarType");
			}
			SmartObject soObject = SOUtils.GetSmartObject(connection, objectName);
			if (soObject == null)
			{
				throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture, Resources.ADP_E_SmartObject, SOUtils.GetSqlType(soScalarType), objectName));
			}
			return GetDefaultScalarMethod(soObject, soScalarType);
		}

		/// <summary>
		/// Resolves only when exactly one scalar method has the requested type; none, or two or
		/// more, throw SODataProviderException. Declared default methods are not consulted here.
		/// Example: an object with update methods A and B cannot resolve a default update.
		/// </summary>
		public static SmartMethod GetDefaultScalarMethod(SmartObject soObject, MethodType soScalarType)
		{
			if (soObject == null)
			{
				throw new ArgumentNullException("soObject");
			}
			if (soScalarType == MethodType.list)
			{
				throw new ArgumentException(Resources.ADP_E_NotScalarType, "soScalarType");
			}
			SmartMethod soMethodResult = null;

			if (soObject.Methods.Count > 0)
			{
				foreach (SmartMethod soMethod in soObject.Methods)
				{
					if (soMethod.Type == soScalarType)
					{
						if (soMethodResult == null)
						{
							soMethodResult = soMethod;
						}
						else
						{
							soMethodResult = null;
							break;
						}
					}
				}
			}
			if (soMethodResult == null)
			{
				throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture, Resources.ADP_E_MethodResolve, "default "
																+ soScalarType.ToString(), soObject.Name));
			}
			return soMethodResult;
		}

		/// <summary>
		/// Maps a method type to the SQL verb used in error messages; execute and read both give
		/// EXEC(UTE).
		/// </summary>
		public static string GetSqlType(MethodType soScalarType)
		{
			switch (soScalarType)
			{
				case MethodType.create:
					return "INSERT";
				case MethodType.delete:
					return "DELETE";
				case MethodType.execute:
					return "EXEC(UTE)";
				case MethodType.list:
					return "SELECT";
				case MethodType.read:
					return "EXEC(UTE)";
				case MethodType.update:
					return "UPDATE";
				default:
					throw new NotSupportedException();
			}
		}

		public static void ParseParameters(Match match, SOParameterCollection cmdParameters)
		{
			if (match == null)
			{
				throw new ArgumentNullException("match");
			}
			if (cmdParameters == null)
			{
				throw new ArgumentNullException("cmdParameters");
			}
			if (match.Groups["value"].Captures.Count > 0)
			{
				int paramCount = 0;
				foreach (Capture soCapture in match.Groups["value"].Captures)
				{
					SOParameter soParameter = null;
					bool paramAdd = true;
					// Handle named parameters
					if (match.Groups["parameter"].Captures.Count > paramCount)
					{
						string paramName = match.Groups["parameter"].Captures[paramCount].Value;
						if (cmdParameters.Contains(paramName))
						{
							soParameter = cmdParameters[paramName];
							paramAdd = false;
						}
						else
						{
							soParameter = new SOParameter();
							soParameter.ParameterName = paramName;
						}
					}
					else
					{
						soParameter = new SOParameter();
						soParameter.ParameterName = "@p" + paramCount;
					}
					if (soParameter.IsNull)
					{
						if (soCapture.Value == "\"NULL\"")
						{
							soParameter.Value = null;
						}
						else
						{
							soParameter.Value = StrUtils.RemoveQuotes(soCapture.Value);
						}
					}
					if (paramAdd)
					{
						cmdParameters.Add(soParameter);
					}
					paramCount++;
				}
			}
		}

		/// <summary>
		/// Maps ADO.NET DbType to SODbType, with the cast value -1 mapping to Unknown. Binary and
		/// Object become File; string and XML types become Text; Currency, Decimal and Double
		/// become Decimal; every integer width plus Single and VarNumeric become Number. Members
		/// not listed, such as DateTimeOffset, throw NotSupportedException.
		/// </summary>
		public static SODbType DbTypeToSOType(DbType dbType)
		{
			if (dbType == (DbType)(-1))
			{
				return SODbType.Unknown;
			}
			switch (dbType)
			{
				case DbType.Boolean:
					return SODbType.YesNo;
				case DbType.Binary:
				case DbType.Object:
					return SODbType.File;
				case DbType.Guid:
					return SODbType.Guid;
				case DbType.AnsiString:
				case DbType.String:
				case DbType.AnsiStringFixedLength:
				case DbType.StringFixedLength:
				case DbType.Xml:
					return SODbType.Text;
				case DbType.Date:
					return SODbType.Date;
				case DbType.DateTime:
					return SODbType.DateTime;
				case DbType.Time:
					return SODbType.Time;
				case DbType.Currency:
				case DbType.Decimal:
				case DbType.Double:
					return SODbType.Decimal;
				case DbType.Byte:
				case DbType.Int16:
				case DbType.Int32:
				case DbType.Int64:
				case DbType.SByte:
				case DbType.Single:
				case DbType.UInt16:
				case DbType.UInt32:
				case DbType.UInt64:
				case DbType.VarNumeric:
					return SODbType.Number;
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Inverse mapping used by DeriveParameters; Unknown returns the same -1 value. File and
		/// Image are Object on input and Binary on output, matching GetFileInfo, which takes
		/// several object forms, and GetSmartPropertyValue, which returns byte arrays.
		/// </summary>
		public static DbType SOTypeToDbType(SODbType soDbType, ParameterDirection soDirection)
		{
			if (soDbType == SODbType.Unknown)
			{
				return (DbType)(-1);
			}
			switch (soDbType)
			{
				case SODbType.Guid:
				case SODbType.AutoGuid:
					return DbType.Guid;
				case SODbType.Autonumber:
					return DbType.Int64;
				case SODbType.DateTime:
					return DbType.DateTime;
				case SODbType.Date:
					return DbType.Date;
				case SODbType.Time:
					return DbType.Time;
				case SODbType.Decimal:
					return DbType.Decimal;
				case SODbType.File:
					return (soDirection == ParameterDirection.Input) ? DbType.Object : DbType.Binary;
				case SODbType.HyperLink:
					return DbType.String;
				case SODbType.Image:
					return (soDirection == ParameterDirection.Input) ? DbType.Object : DbType.Binary;
				case SODbType.Memo:
					return DbType.String;
				case SODbType.MultiValue:
					return DbType.String;
				case SODbType.Number:
					return DbType.Int64;
				case SODbType.Text:
					return DbType.String;
				case SODbType.YesNo:
					return DbType.Boolean;
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// CLR type for result columns and schema rows. It follows SOTypeToDbType, with File and
		/// Image as Object for input and Byte[] for output, and throws NotSupportedException for
		/// Unknown or any unmapped type.
		/// </summary>
		public static Type SOTypeToSystemType(SODbType soDbType, ParameterDirection soDirection)
		{
			switch (soDbType)
			{
				case SODbType.Guid:
				case SODbType.AutoGuid:
					return Type.GetType("System.Guid");
				case SODbType.Autonumber:
					return Type.GetType("System.Int64");
				case SODbType.DateTime:
					return Type.GetType("System.DateTime");
				case SODbType.Date:
					return Type.GetType("System.DateTime");
				case SODbType.Time:
					return Type.GetType("System.TimeSpan");
				case SODbType.Decimal:
					return Type.GetType("System.Decimal");
				case SODbType.File:
					return (soDirection == ParameterDirection.Input) ? Type.GetType("System.Object") : Type.GetType("System.Byte[]");
				case SODbType.HyperLink:
					return Type.GetType("System.String");
				case SODbType.Image:
					return (soDirection == ParameterDirection.Input) ? Type.GetType("System.Object") : Type.GetType("System.Byte[]");
				case SODbType.Memo:
					return Type.GetType("System.String");
				case SODbType.MultiValue:
					return Type.GetType("System.String");
				case SODbType.Number:
					return Type.GetType("System.Int64");
				case SODbType.Text:
					return Type.GetType("System.String");
				case SODbType.YesNo:
					return Type.GetType("System.Boolean");
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Maps a CLR type to a PropertyType code by its simple name, ignoring the namespace.
		/// Int16, Int32 and Int64 become Number, Object and Byte[] become File, and any other name
		/// returns -1.
		/// </summary>
		public static int SystemTypeToSOType(Type sysType)
		{
			switch (sysType.Name)
			{
				case "Guid":
					return (int)PropertyType.Guid;
				case "Object":
				case "Byte[]":
					return (int)PropertyType.File;
				case "String":
					return (int)PropertyType.Text;
				case "TimeSpan":
					return (int)PropertyType.Time;
				case "DateTime":
					return (int)PropertyType.DateTime;
				case "Boolean":
					return (int)PropertyType.YesNo;
				case "Int64":
				case "Int16":
				case "Int32":
					return (int)PropertyType.Number;
				case "Decimal":
					return (int)PropertyType.Decimal;
				default:
					return -1;
			}
		}

		public static Boolean IsSevereException(Exception exception)
		{
			Type exceptionType = exception.GetType();
			if (exceptionType == typeof(StackOverflowException) || exceptionType == typeof(OutOfMemoryException) || exceptionType == typeof(ThreadAbortException) ||
					exceptionType == typeof(NullReferenceException) || exceptionType == typeof(AccessViolationException))
			{
				return false;
			}
			return true;
		}
		
		#endregion
	}
}
#pragma warning restore 1591
