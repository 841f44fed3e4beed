/*
 * Compares the categories a caller already holds with the fields of the default environment and
 * returns what to add or remove. GetList reads the caller's category hashes from JSON and the
 * stored hashes for the host environment from the database. It then walks every field of the
 * default environment, skipping excluded field types. For each field it records field names the
 * database lacks and marks which caller categories still exist. New names are written back with
 * hash 0, and the result is serialized: the field tree as the update and the caller categories not
 * matched as the removals. The same plugin id, 10001, is used for reading and for writing the
 * hashes, so the two stay in step.
 */
using Newtonsoft.Json;
using SourceCode.Data;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;
using SourceCode.WebDesigner.ServerProvider;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System;
using System.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;

namespace SourceCode.WebDesigner.Config.CtxPlugin.EnvironmentFieldPlugin
{
    public class EnvironmentFieldPlugin
    {
        /// <summary>
        /// hashesString must be a JSON array of CategoryHash objects. Example: caller sends A:3 and
        /// B:1, the database holds A, and the environment has field types A and C. Then C is stored
        /// with hash 0, only A is marked as present, and B is returned for removal.
        /// </summary>
        public string GetList(string hashesString, string hostEnvironment)
        {
            CtxPluginGeneral general = new CtxPluginGeneral();

            ItemProviderResult<EnvironmentItem> providerResult = new ItemProviderResult<EnvironmentItem>();

            ArrayList fieldTypeHashes = new ArrayList();

            List<CategoryHash> allCategoryHashes = new List<CategoryHash>();

            List<string> allCategoryIds = new List<string>();

            VariantListCollection<EnvironmentItem> removeItems = new VariantListCollection<EnvironmentItem>();

            // Top-level node of the tree; its name, title and component id all come from
            // LookupTypes.EnvironmentField.
            EnvironmentItem parent = new EnvironmentItem()
            {
                name = LookupTypes.EnvironmentField.ToString(),
                title = LookupTypes.EnvironmentField.ToString(),
                isCategory = true,
                isDraggable = false,
                componentId = (int)LookupTypes.EnvironmentField,
                defaultIsDraggable = true,
                defaultType = DataFieldTypes.TextField,
                items = new VariantListCollection<EnvironmentItem>()
            };

            EnvironmentItem environmentFields = null;

            // parent.items was just created empty, so this check passes and the "Environment
            // Fields" child is always created and attached.
            if (parent.items.FirstOrDefault<EnvironmentItem>((i => i.name == Resources.EnvironmentFields)) == null)
            {
                environmentFields = new EnvironmentItem()
                {
                    name = Resources.EnvironmentFields,
                    title = Resources.EnvironmentFields,
                    isCategory = true,
                    isDraggable = false,
                    type = DataFieldTypes.TextField,
                    defaultType = DataFieldTypes.TextField,
                    items = new VariantListCollection<EnvironmentItem>()
                };

                parent.items.Add(environmentFields);
            }

            try
            {
                // Keyed by category name; a duplicate name in the input makes Add throw, which the
                // catch below turns into error text.
                Dictionary<string, int> hashes = this.DeserializeHashes(hashesString);

                DataTable databaseHashes = new DataTable();
                // The arguments go in as alternating name and value pairs, and the connection is
                // disposed as soon as the table is read.
                using (Dac dac = this.CreateDac())
                    databaseHashes = dac.ExecuteDataTable("[Designer].[GetContextHash]", new object[4]
                    {
                      (object) "Environment",
                      (object) hostEnvironment,
                      (object) "PlugId",
                      (object) 10001
                    });

                // Stored hashes by field name; the loop below adds new names with 0 so that each
                // name is queued for insert only once.
                Dictionary<string, int> dictionary = this.ReturnDatabaseDictionary(databaseHashes);

                // Refresh runs before DefaultEnvironment is read, so the settings reflect the
                // server at call time.
                using (IEnvironmentSettingsManager environmentSettingsManagerInstance = new ServerConnectionClass().GetEnvironmentSettingsManagerInstance())
                {
                    environmentSettingsManagerInstance.Refresh();

                    string defaultEnvironment = environmentSettingsManagerInstance.DefaultEnvironment;

                    // With no default environment, no fields are added, but the removal pass below
                    // still runs.
                    if (environmentSettingsManagerInstance.HasEnvironment(defaultEnvironment))
                    {
                        foreach (SourceCode.EnvironmentSettings.Client.EnvironmentField environmentField in environmentSettingsManagerInstance.GetEnvironmentFields(defaultEnvironment))
                        {
                            SourceCode.EnvironmentSettings.Client.EnvironmentFieldType itemById = environmentSettingsManagerInstance.GetItemById(environmentField.FieldTypeId);

                            // Fields of an excluded type are left out of both the hash bookkeeping
                            // and the returned tree.
                            if (!general.ExcludeFieldType(environmentField.FieldTypeId))
                            {
                                if (!fieldTypeHashes.Contains((object)environmentField.FieldTypeId))
                                {
                                    // The hash key is the field type's FieldName, found by
                                    // FieldTypeId, not the field's own name.
                                    if (!dictionary.ContainsKey(itemById.FieldName))
                                    {
                                        int environmentId = general.ReturnEnvironmentId(hostEnvironment);
                                        dictionary.Add(itemById.FieldName, 0);
                                        allCategoryHashes.Add(new CategoryHash()
                                        {
                                            environmentId = environmentId,
                                            pluginId = 10001,
                                            categoryId = itemById.FieldName,
                                            hash = 0
                                        });
                                    }

                                    // Only caller categories that still match a field type are
                                    // marked as present; the rest become removals.
                                    if (hashes.ContainsKey(itemById.FieldName))
                                        allCategoryIds.Add(itemById.FieldName);
                                }
                                // A field is left out of the tree only when its type id equals
                                // this constant and its name is "MAIL SERVER"; a match on just one
                                // of the two still adds the field.
                                if (environmentFields != null && (!environmentField.FieldTypeId.ToUpper().Equals("2E9E9157-E34A-4891-AB65-03BDCBFC2CB8") || !environmentField.FieldName.ToUpper().Equals("MAIL SERVER")))
                                {
                                    EnvironmentItem environmentItem = new EnvironmentItem()
                                    {
                                        name = environmentField.FieldName,
                                        title = environmentField.FieldName,
                                        type = DataFieldTypes.TextField,
                                        defaultType = DataFieldTypes.TextField,
                                        defaultValue = environmentField.Value,
                                        isDefault = environmentField.IsDefaultField,
                                        fieldTypeId = environmentField.FieldTypeId
                                    };

                                    environmentFields.items.Add(environmentItem);
                                }
                            }
                        }
                    }
                }

                // Each new category is inserted in its own call, all over one connection.
                if (allCategoryHashes.Count != 0)
                {
                    using (Dac dac = this.CreateDac())
                    {
                        foreach (CategoryHash categoryHash in allCategoryHashes)
                        {
                            dac.ExecuteNonQuery("[Designer].[InsertContextHash]", new object[8]
                            {
              (object) "EnvId",
              (object) categoryHash.environmentId,
              (object) "PlugId",
              (object) categoryHash.pluginId,
              (object) "Check",
              (object) categoryHash.hash,
              (object) "CatName",
              (object) categoryHash.categoryId
                            });
                        }
                    }
                }

                // Any caller category whose name was not collected above is reported for
                // removal, by name only.
                foreach (KeyValuePair<string, int> keyValuePair in hashes)
                {
                    // Matching is by name, so each category stands or falls on its own.
                    if (!allCategoryIds.Contains(keyValuePair.Key))
                    {
                        EnvironmentItem environmentItem = new EnvironmentItem()
                        {
                            name = keyValuePair.Key
                        };

                        removeItems.Add(environmentItem);
                    }
                }

                // The field tree is always sent as a whole, not as the changes against the
                // caller's hashes.
                providerResult.update = parent;
                providerResult.remove = removeItems;

                // An empty part is set to null so that only the non-empty parts are serialized;
                // "OK" is returned only when both parts are empty.
                if (providerResult.update.items.Count != 0 || providerResult.remove.Count != 0)
                {
                    providerResult.update = providerResult.update.items.Count != 0 ? parent : (EnvironmentItem)null;
                    providerResult.remove = providerResult.remove.Count != 0 ? removeItems : (VariantListCollection<EnvironmentItem>)null;
                    return general.SerializeObject((object)providerResult);
                }
                return "OK";

            }
            catch (Exception ex)
            {
                CtxPluginException ctxPluginException = new CtxPluginException();
                return ctxPluginException.BuildErrorFromException(ex);
            }
        }

        /// <summary>
        /// DeserializeHashes turns the JSON array into a name-to-hash map; repeated category ids
        /// throw.
        /// </summary>
        private Dictionary<string, int> DeserializeHashes(string hashesString)
        {
            Dictionary<string, int> dictionary = new Dictionary<string, int>();

            foreach (CategoryHash categoryHash in JsonConvert.DeserializeObject<CategoryHash[]>(hashesString))
                dictionary.Add(categoryHash.categoryId, categoryHash.hash);

            return dictionary;
        }

        /// <summary>
        /// Column 0 is read as the name and column 1 as the hash; a null cell or a repeated name
        /// throws.
        /// </summary>
        private Dictionary<string, int> ReturnDatabaseDictionary(DataTable table)
        {
            Dictionary<string, int> dictionary = new Dictionary<string, int>();

            foreach (DataRow row in table.Rows)
                dictionary.Add((string)row[0], (int)row[1]);

            return dictionary;
        }

        /// <summary>
        /// Reads one stored hash for the name "EnvironmentField" and the given environment and
        /// casts it to int; the exception is thrown again rather than turned into error text.
        /// </summary>
        public int EnvironmentField(string hostEnvironment)
        {
            CtxPluginGeneral ctxPluginGeneral = new CtxPluginGeneral();
            string strName = "EnvironmentField";
            int num = 0;

            try
            {
                using (Dac dac = this.CreateDac())
                    num = (int)dac.ExecuteScalar("[Designer].[GetHash]", (object)"Name", (object)strName, (object)"Env", (object)hostEnvironment);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return num;
        }

        /// <summary>
        /// Each call opens a new Dac on "WebWorkflowDB"; callers dispose it through using.
        /// </summary>
        private Dac CreateDac()
        {
            return new Dac("WebWorkflowDB");
        }
    }
}
