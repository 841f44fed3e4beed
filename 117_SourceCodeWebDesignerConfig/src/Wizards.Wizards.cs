/*
 * Serves the workflow designer's toolbox as JSON strings. It covers wizard lookups, the
 * environment's wizard tree grouped into categories, SmartObject entries found by category or by
 * search, and SVG canvas icons for custom steps. Wizard rows come from [Designer] stored
 * procedures, read through a DacSettings accessor or an SQLConnectionClass. Custom steps,
 * categories and SmartObjects come from server API clients obtained through
 * ServerConnectionClass.GetBaseApi. GetCategories builds its tree in a fixed order: load the flat
 * wizard list, add category nodes, move each wizard under its category, then prune empty
 * categories. Each public call gets and disposes its own connections, so calls share only the two
 * settings fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SourceCode.Categories.Client;
using SourceCode.Data;
using SourceCode.Designer.Client;
using SourceCode.Designer.Client.CustomSteps;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.WebDesigner.Config.CtxPlugin.SmartObjectPlugin;
using SourceCode.WebDesigner.Config.Ocs;
using SourceCode.WebDesigner.Config.Types;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;
using SourceCode.WebDesigner.ServerProvider;

namespace SourceCode.WebDesigner.Config
{
	public class Wizards
	{
		/// <summary>
		/// A DacSetting for connecting to the Databasez
		/// </summary>
		private DacSettings _dacSettingsWorkflowDesignerSql;

		/// <summary>
		/// Used by every output except GetCustomStepCanvasIcons and CheckCategories, which pass
		/// their own settings or none.
		/// </summary>
		private Newtonsoft.Json.JsonSerializerSettings jsonSerializerSettings;

		public Wizards()
		{
			// Each data method calls Create on these settings for a fresh accessor and disposes it
			// in its own using block.
			_dacSettingsWorkflowDesignerSql = new DacSettings("WebWorkflowDB");

			// Nulls and default values are left out of the JSON. False flags such as isCategory,
			// zero ids and a groupOrder of 0 therefore do not appear, and a missing property
			// stands for that default. Reference loops are skipped instead of throwing.
			jsonSerializerSettings = new Newtonsoft.Json.JsonSerializerSettings
			{
				NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
				DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore,
				ReferenceLoopHandling = ReferenceLoopHandling.Ignore
			};
		}

		#region Wizards
		/// <summary>
		/// Returns a JSON object mapping each wizard's integer id to the string in the second
		/// column of [Designer].[GetWizardUrlInfo], for the given wizard GUIDs.
		/// </summary>
		public string GetWizardStepUrlInfo(IEnumerable<Guid> dataIds)
		{
			using (var dac = _dacSettingsWorkflowDesignerSql.Create())
			{
				// The GUIDs go in as one WizardIdArray parameter. The reader is fully consumed
				// before the using blocks dispose it and the accessor.
				using (var reader = dac.ExecuteReader("[Designer].[GetWizardUrlInfo]", "WizardIds", new WizardIdArray(dataIds)))
				{
					return BuildWizardUrlInfo(reader);
				}
			}
		}

		private string BuildWizardUrlInfo(IDataReader reader)
		{
			Dictionary<int, string> urlInfo = new Dictionary<int, string>();

			while (reader.Read())
			{
				// Dictionary.Add throws ArgumentException if the procedure returns the same id
				// twice. Json.NET writes the int keys as property names, so a row (7, "x") becomes
				// {"7":"x"}.
				urlInfo.Add(reader.GetInt32(0), reader.GetString(1));
			}

			return JsonConvert.SerializeObject(urlInfo, jsonSerializerSettings);
		}

		/// <summary>
		/// Serializes the id, GUID and name of each wizard that [Designer].[GetWizardInfo] returns
		/// for this environment, user and set of wizard GUIDs.
		/// </summary>
		public string GetWizardStepInfo(string host, string userFQN, IEnumerable<Guid> dataIds)
		{
			return JsonConvert.SerializeObject(GetWizardStepInfoList(host, userFQN, dataIds), jsonSerializerSettings);
		}

		private IEnumerable<IWizardStepInfo> GetWizardStepInfoList(
			string host, string userFQN, IEnumerable<Guid> dataIds)
		{
			using (var dac = _dacSettingsWorkflowDesignerSql.Create())
			{
				using (var reader = dac.ExecuteReader("[Designer].[GetWizardInfo]", "Env", host, "UserFQN", userFQN, "WizardIds",
																				new WizardIdArray(dataIds)))
				{
					// BuildWizardInfoResult fills a List eagerly. A lazy iterator here would read
					// from a reader that was already disposed by the time the caller enumerated
					// it.
					return BuildWizardInfoResult(reader);
				}
			}
		}

		private IEnumerable<IWizardStepInfo> BuildWizardInfoResult(IDataReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException(nameof(reader));
			}

			var wizardStepInfoCollection = new List<IWizardStepInfo>();
			// Column order is fixed: 0 is the int id, 1 the GUID and 2 the name. A NULL in any of
			// them makes the typed getter throw.
			while (reader.Read())
			{
				wizardStepInfoCollection.Add(new WizardStepInfo
				{
					Id = reader.GetInt32(0),
					Guid = reader.GetGuid(1),
					Name = reader.GetString(2)
				});
			}

			return wizardStepInfoCollection;
		}

		/// <summary>
		/// Returns the wizards configured for the environment. Unlike GetEnvironmentWizards, no
		/// user is passed to the procedure.
		/// </summary>
		public string GetEnvironmentWizardsConfig(string host)
		{
			return JsonConvert.SerializeObject(GetEnvironmentWizardsConfigList(host), jsonSerializerSettings);
		}

		private IEnumerable<ToolboxWizardItem> GetEnvironmentWizardsConfigList(string host)
		{
			// A whitespace-only host is rejected too, still as ArgumentNullException.
			if (string.IsNullOrWhiteSpace(host))
			{
				throw new ArgumentNullException(nameof(host));
			}

			using (var dac = _dacSettingsWorkflowDesignerSql.Create())
			{
				using (var reader = dac.ExecuteReader("[Designer].[GetEnvironmentWizardsConfig]", "Env", host))
				{
					return BuildEnvironmentWizardResult(reader);
				}
			}
		}

		/// <summary>
		/// Flat wizard list for host and user. GetCategories later removes entries from this list
		/// as it places them into categories.
		/// </summary>
		private List<ToolboxWizardItem> GetEnvironmentWizards(string host, string userFQN)
		{
			if (string.IsNullOrWhiteSpace(host))
			{
				throw new ArgumentNullException(nameof(host));
			}

			if (string.IsNullOrWhiteSpace(userFQN))
			{
				throw new ArgumentNullException(nameof(userFQN));
			}

			using (var dac = _dacSettingsWorkflowDesignerSql.Create())
			{
				using (var reader = dac.ExecuteReader("[Designer].[GetEnvironmentWizards]", "Env", host, "UserFQN", userFQN))
				{
					return BuildEnvironmentWizardResult(reader);
				}
			}
		}

		/// <summary>
		/// Used by both environment queries. It first buffers every custom step toolbox path, then
		/// turns each row of reader into a ToolboxWizardItem and enriches the custom ones.
		/// </summary>
		private List<ToolboxWizardItem> BuildEnvironmentWizardResult(IDataReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException(nameof(reader));
			}

			var objToolboxItems = new List<ToolboxWizardItem>();

			var wizardPaths = new List<KeyValuePair<int, string>>();
			// A second accessor is opened while the caller's reader is still open. All paths are
			// read into wizardPaths before the first row of the outer reader.
			using (var dac = _dacSettingsWorkflowDesignerSql.Create())
			{
				using (var customStepReader = dac.ExecuteReader("[Designer].[GetCustomStepsToolboxPathsAndIds]"))
				{
					if (customStepReader == null)
						throw new ArgumentNullException(nameof(customStepReader));

					while (customStepReader.Read())
					{
						int id = customStepReader.SafeGetInt("customWizardId");
						// we need the full toolbox path
						string accessPath = customStepReader.SafeGetString("ToolboxPath");

						wizardPaths.Add(new KeyValuePair<int, string>(id, accessPath));
					}
				}
			}

			while (reader.Read())
			{
				// The NameToken doubles as a resource key. When Wizards_Resources has no string
				// for it, the raw token becomes the title.
				var nameToken = reader.SafeGetString("NameToken");
				var title = Wizards_Resources.ResourceManager.GetString(nameToken);
				if (string.IsNullOrEmpty(title))
				{
					title = nameToken;
				}

				// Only rows with Custom equal to 1 take this branch. Both branches fill the same
				// fields, but only this one can add custom step properties.
				if (reader.SafeGetInt("Custom") == 1)
				{
					int wizardId = reader.SafeGetInt("Id");
					// It's a custom step
					var foundWizard = new ToolboxWizardItem
					{
						wizardId = wizardId,
						name = nameToken,
						title = title,
						url = reader.SafeGetString("Url"),
						resource = reader.SafeGetString("ResourceAssembly"),
						isCustom = reader.SafeGetInt("Custom") == 1,
						checksum = reader.SafeGetInt("Check"),
						spriteSheetLocation = reader.SafeGetString("SpriteSheetLocation"),
						spriteImageLocation = reader.SafeGetString("SpriteImageLocation"),
						spriteClass = reader.SafeGetString("SpriteClass")
					};
					var wizard = foundWizard;

					// FirstOrDefault on a list of KeyValuePair returns a default pair whose Value
					// is null when no id matches. That null skips the enrichment, and the plain
					// item is added.
					var foundWizardPath = wizardPaths.FirstOrDefault(tmp => tmp.Key == wizardId);
					// Attempt to get extra custom step wizard properties
					if (foundWizardPath.Value != null)
					{
						var type = string.Empty;
						// The management client's Connection is disposed when this block ends.
						// AddCustomStepWizardProperties fetches its own client inside it.
						using (ServerConnectionClass.GetBaseApi<BeltaTiaManagementClient>().Connection)
						{
							type = foundWizardPath.Value;
							// Returns the same instance it was given, so wizard and foundWizard
							// remain one object.
							wizard = AddCustomStepWizardProperties(foundWizard, type);
						}
					}

					objToolboxItems.Add(wizard);
				}
				else
				{
					objToolboxItems.Add(new ToolboxWizardItem
					{
						wizardId = reader.SafeGetInt("Id"),
						name = nameToken,
						title = title,
						url = reader.SafeGetString("Url"),
						resource = reader.SafeGetString("ResourceAssembly"),
						isCustom = reader.SafeGetInt("Custom") == 1,
						checksum = reader.SafeGetInt("Check"),
						spriteSheetLocation = reader.SafeGetString("SpriteSheetLocation"),
						spriteImageLocation = reader.SafeGetString("SpriteImageLocation"),
						spriteClass = reader.SafeGetString("SpriteClass")
					});
				}
			}

			return objToolboxItems;
		}

		/// <summary>
		/// Adds category nodes to result.update.items. Rows with ParentID 0 or less become
		/// top-level categories. Rows with a positive ParentID are nested inside the top-level item
		/// whose wizardId equals that ParentID.
		/// </summary>
		private void GetEnvironmentWizardCategories(
			SQLConnectionClass sqlConnectionClass, string host, ItemProviderResult<ToolboxWizardItem> result)
		{
			var parameters = new List<SqlParameter> { new SqlParameter("@Env", host) };

			using (var reader = sqlConnectionClass.ExecuteReader(
				true, "[Designer].[GetEnvironmentWizardCategories]", parameters))
			{
				ToolboxWizardItem updateItem = null;
				while (reader.Read())
				{
					// A child row is dropped when its parent is not yet in result, so the
					// procedure must list parents before their children. SingleOrDefault throws if
					// two top-level items share that id.
					if (reader.SafeGetInt("ParentID") > 0)
					{
						updateItem = result.update.items.SingleOrDefault(tmp => tmp.wizardId == reader.SafeGetInt("ParentID"));
						if (updateItem != null)
						{
							var nameToken = reader.SafeGetString("NameToken");
							var title = Wizards_Resources.ResourceManager.GetString(nameToken);
							if (string.IsNullOrEmpty(title))
							{
								title = reader.SafeGetString("NameToken");
							}

							var items = updateItem.items;
							// The category with Id 1000 gets groupOrder 0 and every other category
							// gets 100. Because defaults are not serialized, that 0 is absent from
							// the JSON.
							items.Add(new ToolboxWizardItem
							{
								isCategory = true,
								wizardId = reader.SafeGetInt("Id"),
								name = reader.SafeGetString("NameToken"),
								title = title,
								resource = reader.SafeGetString("ResourceAssembly"),
								checksum = reader.SafeGetInt("Check"),
								isCustom = reader.SafeGetInt("Custom") == 1,
								items = new VariantListCollection<ToolboxWizardItem>(),
								groupOrder = reader.SafeGetInt("Id") == 1000 ? 0 : 100
							});
						}
					}
					else
					{
						var nameToken = reader.SafeGetString("NameToken");
						var title = Wizards_Resources.ResourceManager.GetString(nameToken);
						if (string.IsNullOrEmpty(title))
						{
							title = reader.SafeGetString("NameToken");
						}

						result.update.items.Add(new ToolboxWizardItem
						{
							isCategory = true,
							wizardId = reader.SafeGetInt("Id"),
							name = reader.SafeGetString("NameToken"),
							title = title,
							resource = reader.SafeGetString("ResourceAssembly"),
							checksum = reader.SafeGetInt("Check"),
							isCustom = reader.SafeGetInt("Custom") == 1,
							items = new VariantListCollection<ToolboxWizardItem>(),
							groupOrder = reader.SafeGetInt("Id") == 1000 ? 0 : 100
						});
					}
				}
			}
		}

		/// <summary>
		/// Moves wizards from allWizards into the category nodes built by
		/// GetEnvironmentWizardCategories. Each row pairs a wizard Id with its CategoryId and
		/// ParentCatId.
		/// </summary>
		private void GetCategoryWizards(
			SQLConnectionClass sqlConnectionClass, List<ToolboxWizardItem> allWizards, ItemProviderResult<ToolboxWizardItem> result)
		{
			var parameters = new List<SqlParameter>();
			using (var reader = sqlConnectionClass.ExecuteReader(
				true, "[Designer].[GetEnvironmentWizardParentCategories]", parameters))
			{
				ToolboxWizardItem cat = null;
				while (reader.Read())
				{
					var catId = reader.SafeGetInt("CategoryId");
					var is2ndLevel = false;
					// cat is cached across rows and looked up again only when CategoryId changes,
					// which saves searches when rows arrive grouped by category.
					if (cat == null || cat.wizardId != catId)
					{
						cat = result.update.items
							.SingleOrDefault(tmp => tmp.wizardId == catId);
					}

					// A CategoryId that is not top-level is searched for among the children of
					// ParentCatId. Only these two levels are searched.
					if (cat == null && reader.SafeGetInt("ParentCatId") > 0)
					{
						// May be it's a child of a child.
						ToolboxWizardItem parentCategory = null;
						parentCategory = result.update.items
							.SingleOrDefault(tmp => tmp.wizardId == reader.SafeGetInt("ParentCatId"));
						if (parentCategory != null)
						{
							is2ndLevel = true;

							cat = parentCategory.items.FirstOrDefault(tmp => tmp.wizardId == catId);
							if (cat != null)
							{
								var foundWizard = allWizards.SingleOrDefault(tmp => tmp.wizardId == reader.SafeGetInt("Id"));

								if (foundWizard != null)
								{
									foundWizard.section = cat.title;
									// Removal means each wizard lands in at most one category, the
									// first row that names it. Wizards that no row places stay in
									// allWizards and never reach the result.
									allWizards.Remove(foundWizard);
									cat.items.Add(foundWizard);
								}
							}
						}
					}

					// Reached for top-level categories. It is also reached for a second-level
					// category cached from the previous row, because is2ndLevel starts false on
					// every row.
					if (cat != null && !is2ndLevel)
					{
						var foundWizard = allWizards.SingleOrDefault(tmp => tmp.wizardId == reader.SafeGetInt("Id"));

						if (foundWizard != null)
						{
							foundWizard.section = cat.title;
							allWizards.Remove(foundWizard);
							cat.items.Add(foundWizard);
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds the categorized toolbox tree for host and user. update.items holds the categories
		/// and remove stays empty.
		/// </summary>
		public virtual string GetCategories(string host, string shashes, string userFQN)
		{
			Newtonsoft.Json.JsonConvert.DeserializeObject<CategoryHash[]>(shashes);

			ItemProviderResult<ToolboxWizardItem> result = new ItemProviderResult<ToolboxWizardItem>()
			{
				update = new ToolboxWizardItem() { items = new VariantListCollection<ToolboxWizardItem>() },
				remove = new VariantListCollection<ToolboxWizardItem>()
			};

			using (var sqlConnectionClass = new SQLConnectionClass(string.Empty))
			{
				var objToolboxItems = GetEnvironmentWizards(host, userFQN);
				// Order matters: categories must exist before GetCategoryWizards searches them.
				// Pruning comes last, so categories that received no wizard are dropped.
				GetEnvironmentWizardCategories(sqlConnectionClass, host, result);
				GetCategoryWizards(sqlConnectionClass, objToolboxItems, result);

				result.update.items = removeEmptyCategories(result.update.items);
			}

			return Newtonsoft.Json.JsonConvert.SerializeObject(result, jsonSerializerSettings);
		}

		/// <summary>
		/// Lists the custom steps from GetCustomSteps, each as a unique name plus a 32-pixel SVG.
		/// Unlike the other outputs, it writes camelCase names and keeps Json.NET's default
		/// handling, so nulls are written.
		/// </summary>
		public string GetCustomStepCanvasIcons(string host)
		{
			var customStepManager = new CustomStepManager();
			var designerManagementClient = ServerConnectionClass.GetBaseApi<BeltaTiaManagementClient>();
			using (designerManagementClient.Connection)
			{
				// The manager reuses the client's connection, so every call to it must stay inside
				// this using block.
				customStepManager.Connection = designerManagementClient.Connection;
				List<ICustomStep> customSteps = customStepManager.GetCustomSteps(null).ToList();

				return JsonConvert.SerializeObject(GetCanvasIcons(customSteps),
					new Newtonsoft.Json.JsonSerializerSettings
					{
						ContractResolver = new CamelCasePropertyNamesContractResolver()
					});
			}
		}

		/// <summary>
		/// SVG used for any step whose icon bytes cannot be decoded and parsed as XML.
		/// </summary>
		private const string fallbackIcon = @"<svg version=""1.1"" xmlns=""http://www.w3.org/2000/svg"" xmlns:xlink=""http://www.w3.org/1999/xlink"" x=""0px"" y=""0px"" viewBox=""0 0 24 24"" xml:space=""preserve""><g>
                                         <path fill=""#CECFCF"" d=""M13.4,16.2c-0.1-0.8,0.1-1.7,0.5-2.4c0.5-0.7,1.2-1.4,1.9-1.9c0.8-0.7,1.6-1.5,2.2-2.4c0.6-1,0.9-2.1,0.8-3.3
                                         c0.1-1.7-0.6-3.4-1.9-4.6c-1.3-1.1-3-1.7-4.7-1.6c-1.7,0-3.4,0.6-4.7,1.7C6.2,2.8,5.4,4.4,5.2,6.2l3.1,0.4c0.1-1,0.5-1.9,1.1-2.6
                                         C10.1,3.3,11,2.9,12,2.9c1,0,1.9,0.3,2.7,0.9c0.7,0.7,1.1,1.6,1.1,2.5c0,0.7-0.2,1.3-0.5,1.9c-0.3,0.5-0.8,1-1.3,1.4l-1.3,1.2
                                         c-0.7,0.6-1.3,1.3-1.8,2.1c-0.4,0.9-0.7,1.8-0.6,2.8v1.6h3.1L13.4,16.2""/><path fill=""#CECFCF"" d=""M14.2,21.8c0-0.6-0.2-1.1-0.6-1.6c-0.8-0.9-2.2-0.9-3.1,0c0,0,0,0,0,0c-0.4,0.4-0.6,1-0.6,1.6
                                         c0,0.6,0.2,1.1,0.6,1.5c0.4,0.4,1,0.7,1.5,0.7c0.6,0,1.1-0.2,1.5-0.7C13.9,22.9,14.2,22.3,14.2,21.8""/></g></svg>";

		private List<CustomSteps.CustomStepCanvasIcon> GetCanvasIcons(IEnumerable<ICustomStep> steps)
		{
			var canvasIcons = new List<SourceCode.WebDesigner.Config.CustomSteps.CustomStepCanvasIcon>();
			foreach (var step in steps)
			{
				// The name comes from the same GetUniqueIdentifier(toolboxPath, name) call that
				// sets customStepUniqueId in AddCustomStepWizardProperties, so icons and toolbox
				// items share one key.
				var customStepCanvasIcon = new SourceCode.WebDesigner.Config.CustomSteps.CustomStepCanvasIcon();
				// get unique ID of step
				customStepCanvasIcon.Name = SourceCode.WebDesigner.Config.CustomSteps.CustomSteps.GetUniqueIdentifier(step.ToolboxPath, step.Name);

				// Any failure, including null or non-XML icon bytes, falls back to fallbackIcon,
				// so one bad step does not fail the whole list.
				XElement svg = null;
				try
				{
					svg = XElement.Parse(Encoding.UTF8.GetString(step.Icon));
				}
				catch
				{
					// fallback icon
					svg = XElement.Parse(fallbackIcon);
				}

				// Existing size attributes are overwritten. An icon with a 24 by 24 viewBox, for
				// example, is rendered at 32 by 32.
				svg.SetAttributeValue("height", 32);
				svg.SetAttributeValue("width", 32);
				customStepCanvasIcon.Svg32 = svg.ToString();

				canvasIcons.Add(customStepCanvasIcon);
			}

			return canvasIcons;
		}

		/// <summary>
		/// Prunes in place and returns the same collection. Walking from the end keeps RemoveAt
		/// from shifting items not yet visited. Children are pruned first, so a category holding
		/// only empty categories ends up empty and is removed as well. Non-category items are
		/// always kept.
		/// </summary>
		private VariantListCollection<ToolboxWizardItem> removeEmptyCategories(VariantListCollection<ToolboxWizardItem> toolboxItems)
		{
			var tmp = toolboxItems;
			for (var i = tmp.Count - 1; i >= 0; i--)
			{
				if (tmp[i].isCategory == true)
				{
					if (tmp[i].items.Count > 0)
					{
						tmp[i].items = this.removeEmptyCategories(tmp[i].items);
					}

					if (tmp[i].items.Count == 0)
						tmp.RemoveAt(i);
				}
			}

			return tmp;
		}

		/// <summary>
		/// Returns {"hash":n} from [Designer].[GetHash] for the name WizardCategories and this
		/// host. An empty result makes Rows[0] throw, and a first column that is not an int makes
		/// the cast throw.
		/// </summary>
		public virtual string CheckCategories(string host)
		{
			using (var sqlConnectionClass = new SQLConnectionClass(string.Empty))
			{
				List<SqlParameter> parameters = new List<SqlParameter>();
				parameters.Add(new SqlParameter("@Name", "WizardCategories"));
				parameters.Add(new SqlParameter("@Env", host));

				var hash = (int)sqlConnectionClass.ExecuteStoredProcedure(true, "[Designer].[GetHash]", parameters).Rows[0][0];

				return Newtonsoft.Json.JsonConvert.SerializeObject(new { hash = hash });
			}
		}
		#endregion Wizards

		#region SmartObjectWizards
		/// <summary>
		/// sourceItem is a serialized ToolboxWizardItem. When it is empty or its categoryId is 0,
		/// category 1 is browsed. The result lists subcategories first, then the category's
		/// SmartObjects sorted by display name.
		/// </summary>
		public string GetSmartObjectWizards(string sourceItem)
		{
			var selectedCategory = !string.IsNullOrEmpty(sourceItem) ? Newtonsoft.Json.JsonConvert.DeserializeObject<ToolboxWizardItem>(sourceItem) : null;

			ItemProviderResult<ToolboxWizardItem> result = new ItemProviderResult<ToolboxWizardItem>()
			{
				update = new ToolboxWizardItem() { items = new VariantListCollection<ToolboxWizardItem>() },
				remove = new VariantListCollection<ToolboxWizardItem>()
			};

			ToolboxWizardItem updateItem = null;

			try
			{
				var categoryServerClient = ServerConnectionClass.GetBaseApi<CategoryServer>();

				using (categoryServerClient.Connection)
				{
					CategoryExplorer categoryExplorer = categoryServerClient.GetCategoryExplorer(1, true, new List<int>(1)
					{
						selectedCategory == null || selectedCategory.categoryId == 0 ? 1 : selectedCategory.categoryId
					});
					if (categoryExplorer.Categories.Count() > 0)
					{
						Category sourceCategory = categoryExplorer.Categories[0];

						var categoryExplorerResult = categoryServerClient.GetCategoryChildren(1, false, sourceCategory.Id);
						Category[] finalSubCategories = categoryExplorerResult.Categories.ToArray();

						if (finalSubCategories != null)
						{
							foreach (Category subCategory in finalSubCategories)
							{
								updateItem = new ToolboxWizardItem()
								{
									name = subCategory.Metadata.DisplayName,
									title = subCategory.Metadata.DisplayName,
									categoryId = subCategory.Id,
									isCategory = true
								};

								result.update.items.Add(updateItem);
							}
						}

						// Only data entries typed SmartObject are kept. Guid.Parse throws on a
						// malformed value, which the catch below turns into an error result. The
						// query is lazy, so it runs once for Count and again for ToArray.
						IEnumerable<Guid> smartObjectIds = sourceCategory.DataList.Where(d => d.DataType == CategoryServer.dataType.SmartObject).Select(d => Guid.Parse(d.Data));
						if (smartObjectIds.Count() > 0)
						{
							var smartObjectClient = ServerConnectionClass.GetBaseApi<SmartObjectClientServer>();

							using (smartObjectClient.Connection)
							{
								SmartObject[] smartObjects = smartObjectClient.GetSmartObjects(smartObjectIds.ToArray());

								List<ToolboxWizardItem> updateItems = new List<ToolboxWizardItem>();

								foreach (SmartObject smartObject in smartObjects)
								{
									string defaultLoadMethodName = string.Empty;

									if (smartObject.Default != null && smartObject.Default.DefaultMethods != null && smartObject.Default.DefaultMethods.Count > 0)
									{
										// No break here, so if several default methods are of type
										// Load, the last one wins.
										foreach (DefaultMethod method in smartObject.Default.DefaultMethods)
										{
											if (method.Type == DefaultsMethodType.Load)
											{
												defaultLoadMethodName = method.Method.Name;
											}
										}
									}

									// section holds the browsed category's path and categoryId its
									// id, which ties each SmartObject item back to the category it
									// came from.
									updateItem = new ToolboxWizardItem()
									{
										name = smartObject.Name,
										smartObjectDisplayName = smartObject.Metadata.DisplayName,
										title = smartObject.Metadata.DisplayName,
										smartObjectName = smartObject.Name,
										isCategory = false,
										spriteClass = "icon-set-steps ic-executesmartobject",
										url = "uiComponents/configPanel/plugins/smartWizards/wizards/general/smartObjectWizard/layout.json",
										smartObjectDefaultLoadMethod = defaultLoadMethodName,
										section = SmartObjectPlugin.GetCategoryPath(sourceCategory),
										description = smartObject.Metadata.Description,
										categoryId = sourceCategory.Id
									};

									updateItems.Add(updateItem);
								}

								result.update.items.AddRange(updateItems.OrderBy(s => s.smartObjectDisplayName));
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// On any exception the whole result is replaced. update and remove become null and
				// are ignored by the settings, so only error and message reach the JSON.
				result = new ItemProviderResult<ToolboxWizardItem>
				{
					error = "true",
					message = ex.Message
				};
			}

			return Newtonsoft.Json.JsonConvert.SerializeObject(result, jsonSerializerSettings);
		}

		/// <summary>
		/// Finds SmartObjects whose display name contains value and returns the JSON string typed
		/// as object. Its items carry neither section nor categoryId.
		/// </summary>
		public object SearchSmartObjects(string value)
		{
			ItemProviderResult<ToolboxWizardItem> result = new ItemProviderResult<ToolboxWizardItem>()
			{
				update = new ToolboxWizardItem() { items = new VariantListCollection<ToolboxWizardItem>() },
				remove = new VariantListCollection<ToolboxWizardItem>()
			};
			ToolboxWizardItem updateItem = null;

			try
			{
				SmartObjectManagementServer smartObjectManagementServer = ServerConnectionClass.GetBaseApi<SmartObjectManagementServer>();
				using (smartObjectManagementServer.Connection)
				{
					foreach (SmartObjectInfo smartObject in smartObjectManagementServer.GetSmartObjects(SearchProperty.DisplayName, SearchOperator.Contains, value).SmartObjectList)
					{
						string defaultLoadMethodName = string.Empty;

						if (smartObject.Defaults != null && smartObject.Defaults.DefaultMethods != null && smartObject.Defaults.DefaultMethods.Count > 0)
						{
							foreach (SmartObjectDefaultMethod method in smartObject.Defaults.DefaultMethods)
							{
								if (method.Type == SmartObjectDefaultsMethodType.Load)
								{
									// Here the first Load method wins, unlike in
									// GetSmartObjectWizards.
									defaultLoadMethodName = method.Name;
									break;
								}
							}
						}

						updateItem = new ToolboxWizardItem()
						{
							name = smartObject.Name,
							smartObjectDisplayName = smartObject.Metadata.DisplayName,
							title = smartObject.Metadata.DisplayName,
							smartObjectName = smartObject.Name,
							isCategory = false,
							spriteClass = "icon-set-steps ic-executesmartobject",
							url = "uiComponents/configPanel/plugins/smartWizards/wizards/general/smartObjectWizard/layout.json",
							smartObjectDefaultLoadMethod = defaultLoadMethodName,
							description = smartObject.Metadata.Description
						};

						result.update.items.Add(updateItem);
					}
				}
			}
			catch (Exception ex)
			{
				// Same error shape as GetSmartObjectWizards: only error and message are
				// serialized.
				result = new ItemProviderResult<ToolboxWizardItem>
				{
					error = "true",
					message = ex.Message
				};
			}

			return Newtonsoft.Json.JsonConvert.SerializeObject(result, jsonSerializerSettings);
		}
		#endregion SmartObjectWizards

		#region CustomStepWizard
		/// <summary>
		/// Adds properties to a wizard that are definded in a custom step
		/// </summary>
		/// <param name="wizardItem">Wizard to update</param>
		/// <param name="toolboxPath">The toolbox path of the custom step/wizard</param>
		/// <returns></returns>
		private ToolboxWizardItem AddCustomStepWizardProperties(ToolboxWizardItem wizardItem, string toolboxPath)
		{
			// Looks up the custom step by toolboxPath and the wizard's name, its NameToken. It
			// copies the description, toolbox path and service binding onto wizardItem in place,
			// then returns that same instance.
			var designerManagementClient = ServerConnectionClass.GetBaseApi<BeltaTiaManagementClient>();
			using (designerManagementClient.Connection)
			{
				CustomStepManager customStepManager = new CustomStepManager();
				customStepManager.Connection = designerManagementClient.Connection;
				ICustomStep customStep = customStepManager.GetCustomStep(toolboxPath, wizardItem.name);
				wizardItem.description = customStep.Description;
				wizardItem.toolboxPath = customStep.ToolboxPath;
				wizardItem.serviceType = customStep.ServiceType;
				wizardItem.serviceObject = customStep.ServiceObject;
				wizardItem.serviceMethod = customStep.ServiceMethod;
				wizardItem.customStepUniqueId = SourceCode.WebDesigner.Config.CustomSteps.CustomSteps.GetUniqueIdentifier(toolboxPath, wizardItem.name);

				return wizardItem;
			}
		}
		#endregion CustomStepWizard
	}
}
