/*
 * Builds the incremental payload for a designer context browser of workflow values by comparing
 * per-category hashes sent by the client with hashes stored in the database. GetList reads the
 * stored hashes for the environment and this plugin, parses the client's JSON hash list, and then
 * walks seven fixed categories in turn. A category with no database row is given hash 0 and queued
 * for insertion. A category whose client hash is absent or different is rebuilt and added under
 * one root item. After the walk, GetList writes the queued hashes, marks client categories outside
 * the fixed set for removal, and returns either the serialized changes or "OK", while
 * WorkflowContextHash reads a single stored hash through the same CreateDac helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SourceCode.WebDesigner.Config;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;

namespace SourceCode.WebDesigner.Config.CtxPlugin.WorkflowContextPlugin
{
    /// <summary>
    /// The class holds no fields, so no data carries over between calls. Every call creates its own
    /// CtxPluginGeneral and Dac instances.
    /// </summary>
    public class WorkflowContextPlugin
    {
        /// <summary>
        /// hashesString must be a JSON array of CategoryHash objects, and only categoryId and hash
        /// are read from it. For example, suppose the client sends [{categoryId:"Workflow",hash:4}]
        /// and the database holds only Workflow=4. Workflow is skipped as current, and the other
        /// six categories are queued with hash 0 and rebuilt. The result is "OK" only when none of
        /// the seven is rebuilt and the client sent no extra names.
        /// </summary>
        public string GetList(string hostEnvironment, string hashesString)
        {
            // Holds the names of client categories that match one of the seven fixed categories.
            // Any name the client sent that never lands here is marked for removal at the end.
            var usedCatHashs = new List<string>();
            // Holds the hash rows to insert after the walk, one for each fixed category that had
            // no database row.
            var missingCatHashs = new List<CategoryHash>();
            // CtxPluginGeneral supplies the environment lookup, the category construction and the
            // final serialization used throughout this method.
            var cp = new CtxPluginGeneral();
            // This value fills environmentId in each queued CategoryHash. Each missing-category
            // branch recomputes it the same way before use.
            int envId = cp.ReturnEnvironmentId(hostEnvironment);

            // After each category's lookup, newCatHash holds the database value, or the 0 just
            // added for that category. oldCatHash is null when the client sent nothing for that
            // category.
            int? newCatHash = null;
            int? oldCatHash;

            // create the item root and the used bits
            var rootItem = new WorkflowContextItem { name = LookupTypes.WorkflowContextPlugin.ToString(),
                title = LookupTypes.WorkflowContextPlugin.ToString(),
                isCategory = true,
                componentId = 10009,
                defaultIsDraggable = true,
                defaultType = WorkflowContextBrowserItemTypes.Value,
                items = new VariantListCollection<WorkflowContextItem>()
            };

            // first get the hashes
            var hashTable = new Dictionary<string, int>();
            // Column 0 of each row is read as the category name and column 1 as its int hash. A
            // DBNull in either column makes the cast throw.
            System.Data.DataTable hashes;
            using (var dac = this.CreateDac())
            {
                // The Dac is disposed as soon as the query returns. The rows stay available
                // because they sit in the returned DataTable.
                hashes = dac.ExecuteDataTable("[Designer].[GetContextHash]", "Environment", hostEnvironment, "PlugId", (int)LookupTypes.WorkflowContextPlugin);
            }

            foreach (System.Data.DataRow hash in hashes.Rows)
            {
                // Dictionary.Add throws ArgumentException if the database returns the same
                // category name twice.
                hashTable.Add((string)hash[0], (int)hash[1]);
            }

            // Make a hashtable out of the hashes we have been sent
            var webHashes = JsonConvert.DeserializeObject<CategoryHash[]>(hashesString);
            // Keyed by categoryId. A duplicate categoryId in the client JSON also makes Add throw.
            var webHashTable = new Dictionary<string, int>();
            foreach (CategoryHash h in webHashes)
            {
                webHashTable.Add(h.categoryId, h.hash);
            }

            // Process Workflow Context
            if (!hashTable.Keys.Contains("Workflow"))
            {
                // The database has no Workflow row, so a zero hash is queued here for insertion.
                envId = cp.ReturnEnvironmentId(hostEnvironment);
                var wfHash = new CategoryHash { environmentId = envId, pluginId = (int)LookupTypes.WorkflowContextPlugin, categoryId = "Workflow", hash = 0 };
                missingCatHashs.Add(wfHash);
                // Adding 0 here keeps the in-memory table equal to what will be inserted, and the
                // lookup below always finds a value.
                hashTable.Add("Workflow", 0);
            }

            // If the client sent Workflow=4 and the database holds 4, old and new match and the
            // category is not rebuilt. If the database holds 5, or the client omitted Workflow,
            // the category is rebuilt.
            oldCatHash = webHashTable.ContainsKey("Workflow") ? webHashTable["Workflow"] : (int?)null;
            newCatHash = hashTable["Workflow"];

            // Because newCatHash always has a value here, a null oldCatHash already makes the
            // inequality true.
            if (oldCatHash != newCatHash || !oldCatHash.HasValue)
            {
                // This overload receives fully built items. The category name, the number and the
                // Resources title are passed along with newCatHash, the current database hash.
                var wfCat = cp.CreateWorkflowCategory<WorkflowContextItem>(
                    "Workflow",
                    3,
                    Resources.Workflow,
                    newCatHash,
                    new List<WorkflowContextItem>
                        {
                            new WorkflowContextItem
                            {
                                title = Resources.ProcessID,
                                name = "ProcessId",
                                type = WorkflowContextBrowserItemTypes.ValueText
                            },
                           new WorkflowContextItem
                           {
                               title = Resources.ProcessFolio,
                               name = "ProcessFolio",
                               type = WorkflowContextBrowserItemTypes.Value
                           },
                            new WorkflowContextItem
                            {
                                title = Resources.ProcessViewFlow,
                                name = "ViewFlowUrl",
                                type = WorkflowContextBrowserItemTypes.Value
                            },
                            new WorkflowContextItem
                            {
                                title = Resources.ProcessStartDate,
                                name = "ProcessStartDate",
                                type = WorkflowContextBrowserItemTypes.ValueDate
                            },
                            new WorkflowContextItem
                            {
                                title = Resources.ProcessName,
                                name = "ProcessName",
                                type = WorkflowContextBrowserItemTypes.Value
                            },
                            new WorkflowContextItem
                            {
                                title = Resources.ProcessDescription,
                                name = "ProcessDescription",
                                type = WorkflowContextBrowserItemTypes.Value
                            },
                            new WorkflowContextItem
                            {
                                title = Resources.ProcessExpectedDuration,
                                name = "ProcessExpectedDuration",
                                type = WorkflowContextBrowserItemTypes.ValueText
                            },
                            new WorkflowContextItem
                            {
                                title = Resources.ProcessPriority,
                                name = "ProcessPriority",
                                type = WorkflowContextBrowserItemTypes.ValueText
                            },
                            new WorkflowContextItem
                            {
                                title = Resources.ProcessComments,
                                name = "ProcessComments",
                                type = WorkflowContextBrowserItemTypes.Value
                            },
                            new WorkflowContextItem
                            {
                                title = Resources.ProcessAttachments,
                                name = "ProcessAttachments",
                                type = WorkflowContextBrowserItemTypes.DataList
                            }
                        });

                // Every item of the category gets the same parentName, which here equals the
                // category title.
                foreach (WorkflowContextItem items in wfCat.items)
                {
                    items.parentName = Resources.Workflow;
                }

                // Only rebuilt categories go under the root, so the root's item count later tells
                // whether anything changed.
                rootItem.items.Add(wfCat);
            }

            // The client's category name is recorded whether or not the category was rebuilt. That
            // keeps the entry out of the removal pass below.
            if (webHashTable.ContainsKey("Workflow"))
            {
                usedCatHashs.Add("Workflow");
            }

            // Process Workflow Originator Context
            newCatHash = null;
            // Follows the same pattern as Workflow: a missing hash is queued and defaulted to 0,
            // the category is rebuilt on a mismatch, and the client's name is recorded.
            if (!hashTable.Keys.Contains("WorkflowOriginator"))
            {
                envId = cp.ReturnEnvironmentId(hostEnvironment);
                var originatorHash = new CategoryHash { environmentId = envId, pluginId = (int)LookupTypes.WorkflowContextPlugin, categoryId = "WorkflowOriginator", hash = 0 };
                missingCatHashs.Add(originatorHash);
                hashTable.Add("WorkflowOriginator", 0);
            }

            oldCatHash = webHashTable.ContainsKey("WorkflowOriginator") ? webHashTable["WorkflowOriginator"] : (int?)null;
            newCatHash = hashTable["WorkflowOriginator"];
            if (oldCatHash != newCatHash || !oldCatHash.HasValue)
            {
                // The hash key is "WorkflowOriginator", but the name passed to
                // CreateWorkflowCategory contains a space. Hash lookups and removal use only the
                // key. This overload takes a dictionary keyed by context names, with resource
                // strings as values, instead of prebuilt items.
                var originatorCat = cp.CreateWorkflowCategory<WorkflowContextItem>(
                    "Workflow Originator",
                    1,
                    Resources.Originator,
                    newCatHash,
                    new Dictionary<string, string>
                        {
                            { "ProcessOriginatorDisplayName", Resources.OriginatorName },
                            { "ProcessOriginatorEmail", Resources.OriginatorEmail },
                            { "ProcessOriginatorName", Resources.OriginatorUserName },
                            { "ProcessOriginatorFQN", Resources.OriginatorFullName },
                            { "ProcessOriginatorManager", Resources.OriginatorManager }
                        });

                foreach (WorkflowContextItem items in originatorCat.items)
                {
                    // parentName comes from a separate resource, not from the Resources.Originator
                    // title given to the category.
                    items.parentName = Resources.OriginatorParentName;
                }

                rootItem.items.Add(originatorCat);
            }

            if (webHashTable.ContainsKey("WorkflowOriginator"))
            {
                usedCatHashs.Add("WorkflowOriginator");
            }

            // Process Workflow Originator Manager Context
            newCatHash = null;
            // The third category is keyed "OriginatorManager" and holds a single item.
            if (!hashTable.Keys.Contains("OriginatorManager"))
            {
                envId = cp.ReturnEnvironmentId(hostEnvironment);
                var originatorHash = new CategoryHash { environmentId = envId, pluginId = (int)LookupTypes.WorkflowContextPlugin, categoryId = "OriginatorManager", hash = 0 };
                missingCatHashs.Add(originatorHash);
                hashTable.Add("OriginatorManager", 0);
            }

            oldCatHash = webHashTable.ContainsKey("OriginatorManager") ? webHashTable["OriginatorManager"] : (int?)null;
            newCatHash = hashTable["OriginatorManager"];

            if (oldCatHash != newCatHash || !oldCatHash.HasValue)
            {
                var originatorManagerCat = cp.CreateWorkflowCategory<WorkflowContextItem>(
                    "Originator Manager",
                    2,
                    Resources.ProcessOriginatorManager,
                    newCatHash,
                    new Dictionary<string, string>
                        {
                            { "ProcessOriginatorManagerEmail", Resources.OriginatorManagerEmail }
                        });

                foreach (WorkflowContextItem items in originatorManagerCat.items)
                {
                    // Here parentName and the category title share
                    // Resources.ProcessOriginatorManager.
                    items.parentName = Resources.ProcessOriginatorManager;
                }

                rootItem.items.Add(originatorManagerCat);
            }

            if (webHashTable.ContainsKey("OriginatorManager"))
            {
                usedCatHashs.Add("OriginatorManager");
            }

            // Process Workflow Step Context
            if (!hashTable.Keys.Contains("Step"))
            {
                // Unlike the earlier categories, Step does not reset newCatHash to null first. The
                // value is overwritten from hashTable before use anyway.
                envId = cp.ReturnEnvironmentId(hostEnvironment);
                var stepHash = new CategoryHash { environmentId = envId, pluginId = (int)LookupTypes.WorkflowContextPlugin, categoryId = "Step", hash = 0 };
                missingCatHashs.Add(stepHash);
                hashTable.Add("Step", 0);
            }

            oldCatHash = webHashTable.ContainsKey("Step") ? webHashTable["Step"] : (int?)null;
            newCatHash = hashTable["Step"];
            if (oldCatHash != newCatHash || !oldCatHash.HasValue)
            {
                var taskCat = cp.CreateWorkflowCategory<WorkflowContextItem>(
                    "Step",
                    10,
                    Resources.Step,
                    newCatHash,
                    new List<WorkflowContextItem>
                        {
                            new WorkflowContextItem
                            {
                                title = Resources.StepId,
                                name = "EventInstanceId",
                                type = WorkflowContextBrowserItemTypes.ValueText
                            },
                            new WorkflowContextItem
                            {
                                title = Resources.StepName,
                                name = "EventInstanceName",
                                type = WorkflowContextBrowserItemTypes.Value
                            },
                            new WorkflowContextItem
                            {
                                title = Resources.StepDescription,
                                name = "EventInstanceDescription",
                                type = WorkflowContextBrowserItemTypes.Value
                            },
                            new WorkflowContextItem
                            {
                                title = Resources.StepStartDate,
                                name = "EventInstanceStartDate",
                                type = WorkflowContextBrowserItemTypes.ValueDate
                            },
                            new WorkflowContextItem
                            {
                                title = Resources.StepEndDate,
                                name = "EventInstanceFinishDate",
                                type = WorkflowContextBrowserItemTypes.ValueDate
                            },
                            new WorkflowContextItem
                            {
                                title = Resources.StepSerialNumber,
                                name = "[SN]",
                                type = WorkflowContextBrowserItemTypes.Value
                            }
                        });

                foreach (WorkflowContextItem items in taskCat.items)
                {
                    items.parentName = Resources.Step;
                    // The serial-number entry stays in the category but is flagged hideDefault.
                    // The other items keep whatever CreateWorkflowCategory gave them.
                    if (items.name == "[SN]")
                    {
                        items.hideDefault = true;
                    }
                }

                rootItem.items.Add(taskCat);
            }

            if (webHashTable.ContainsKey("Step"))
            {
                usedCatHashs.Add("Step");
            }

            // Process Workflow TaskUser Context
            if (!hashTable.Keys.Contains("TaskUser"))
            {
                envId = cp.ReturnEnvironmentId(hostEnvironment);
                var taskUserHash = new CategoryHash { environmentId = envId, pluginId = (int)LookupTypes.WorkflowContextPlugin, categoryId = "TaskUser", hash = 0 };
                missingCatHashs.Add(taskUserHash);
                hashTable.Add("TaskUser", 0);
            }

            oldCatHash = webHashTable.ContainsKey("TaskUser") ? webHashTable["TaskUser"] : (int?)null;
            newCatHash = hashTable["TaskUser"];

            if (oldCatHash != newCatHash || !oldCatHash.HasValue)
            {
                // The dictionary overload turns six context names into items, including "Action
                // Result", which contains a space.
                var stepToUserCategory = cp.CreateWorkflowCategory<WorkflowContextItem>(
                    "TaskUser",
                    20,
                    Resources.TaskUser,
                    newCatHash,
                    new Dictionary<string, string>
                        {
                            { "ActivityInstanceDestUserDisplayName", Resources.TaskUserDisplayName },
                            { "ActivityInstanceDestUserEmail", Resources.TaskUserEmail },
                            { "ActivityInstanceDestUserName", Resources.TaskUserUserName },
                            { "ActivityInstanceDestUserFQN", Resources.TaskUserFullName },
                            { "ActivityInstanceDestUserManagedUsers", Resources.TaskUserManagedUsers },
                            { "Action Result", Resources.TaskUserActionResult }
                        });

                // hideDefault is set on the whole category here, not on single items.
                stepToUserCategory.hideDefault = true;
                foreach (WorkflowContextItem items in stepToUserCategory.items)
                {
                    items.parentName = Resources.TaskUser;
                }

                rootItem.items.Add(stepToUserCategory);
            }

            if (webHashTable.ContainsKey("TaskUser"))
            {
                usedCatHashs.Add("TaskUser");
            }

            // Process Workflow Task Context
            if (!hashTable.Keys.Contains("Task"))
            {
                envId = cp.ReturnEnvironmentId(hostEnvironment);
                var taskHash = new CategoryHash { environmentId = envId, pluginId = (int)LookupTypes.WorkflowContextPlugin, categoryId = "Task", hash = 0 };
                missingCatHashs.Add(taskHash);
                hashTable.Add("Task", 0);
            }

            oldCatHash = webHashTable.ContainsKey("Task") ? webHashTable["Task"] : (int?)null;
            newCatHash = hashTable["Task"];

            if (oldCatHash != newCatHash || !oldCatHash.HasValue)
            {
                // Two of these items share the Resources.WorklistItemSerialNumber title. They
                // differ only in name, and the placeholder one is hidden below.
                var taskCat = cp.CreateWorkflowCategory<WorkflowContextItem>(
                    "Task",
                    30,
                    Resources.Task,
                    newCatHash,
                    new List<WorkflowContextItem>
                        {
                            new WorkflowContextItem
                            {
                                title = Resources.TaskId,
                                name = "ActivityInstanceDestId",
                                type = WorkflowContextBrowserItemTypes.ValueText
                            },
                            new WorkflowContextItem
                            {
                                title = Resources.TaskStatus,
                                name = "ActivityInstanceStatus",
                                type = WorkflowContextBrowserItemTypes.Value
                            },
                            new WorkflowContextItem
                            {
                                title = Resources.TaskPriority,
                                name = "ActivityInstancePriority",
                                type = WorkflowContextBrowserItemTypes.ValueText
                            },
                            new WorkflowContextItem
                            {
                                title = Resources.TaskStartDate,
                                name = "ActivityInstanceStartDate",
                                type = WorkflowContextBrowserItemTypes.ValueDate
                            },
                            new WorkflowContextItem
                            {
                                title = Resources.TaskFinishDate,
                                name = "ActivityInstanceFinishDate",
                                type = WorkflowContextBrowserItemTypes.ValueDate
                            },
                            new WorkflowContextItem
                            {
                                title = Resources.ParticipantName,
                                name = "ActivityInstanceDestUserDisplayName",
                                type = WorkflowContextBrowserItemTypes.Value
                            },
                            new WorkflowContextItem
                            {
                                title = Resources.WorkListItemLink,
                                name = "WorkFlowItemContextData",
                                type = WorkflowContextBrowserItemTypes.Value
                            },
                            new WorkflowContextItem
                            {
                                title = Resources.ConfiguredActions,
                                name = "WorklistConfiguredActions",
                                type = WorkflowContextBrowserItemTypes.Value
                            },
                            new WorkflowContextItem
                            {
                                title = Resources.WorklistStandardActions,
                                name = "WorklistStandardActions",
                                type = WorkflowContextBrowserItemTypes.Value
                            },
                            new WorkflowContextItem
                            {
                                title = Resources.WorklistItemSerialNumber,
                                name = "WorklistItemSerialNumber",
                                type = WorkflowContextBrowserItemTypes.Value
                            },
                            new WorkflowContextItem
                            {
                                title = Resources.WorklistItemSerialNumber,
                                name = "SerialNumberParameterPlaceholder",
                                type = WorkflowContextBrowserItemTypes.Value
                            },
                            new WorkflowContextItem
                            {
                                title = Resources.InstructionField,
                                name = "WorklistItemInstruction",
                                type = WorkflowContextBrowserItemTypes.Value
                            }
                        });
                // The Task category is flagged hideDefault as a whole, and one item inside it is
                // also flagged in the loop below.
                taskCat.hideDefault = true;

                foreach (WorkflowContextItem items in taskCat.items)
                {
                    items.parentName = Resources.Task;
                    // Only the item named "SerialNumberParameterPlaceholder" is hidden. The
                    // visible item with the same title keeps its default.
                    if (items.name == "SerialNumberParameterPlaceholder")
                    {
                        items.hideDefault = true;
                    }
                }

                rootItem.items.Add(taskCat);
            }

            if (webHashTable.ContainsKey("Task"))
            {
                usedCatHashs.Add("Task");
            }

            // Process Workflow MultiStep Context
            string catName = "MultiStep";
            // catName holds the key "MultiStep". Unlike the earlier categories, this same string
            // is also the name passed to CreateWorkflowCategory.
            if (!hashTable.Keys.Contains(catName))
            {
                envId = cp.ReturnEnvironmentId(hostEnvironment);
                var multiStep = new CategoryHash { environmentId = envId, pluginId = (int)LookupTypes.WorkflowContextPlugin, categoryId = catName, hash = 0 };
                missingCatHashs.Add(multiStep);
                hashTable.Add(catName, 0);
            }

            oldCatHash = webHashTable.ContainsKey(catName) ? webHashTable[catName] : (int?)null;
            newCatHash = hashTable[catName];

            if (oldCatHash != newCatHash || !oldCatHash.HasValue)
            {
                // Passes 10, the same number given to the Step category.
                var msCat = cp.CreateWorkflowCategory<WorkflowContextItem>(
                    catName,
                    10,
                    Resources.MultiStep,
                    newCatHash,
                    new Dictionary<string, string>
                        {
                            { "ActivityInstanceId", Resources.MultiStepId },
                            { "ActivityInstanceDisplayName", Resources.MultiStepName },
                            { "ActivityInstanceDescription", Resources.MultiStepDescription },
                        });
                // Like TaskUser and Task, MultiStep is flagged hideDefault at the category level.
                msCat.hideDefault = true;
                foreach (WorkflowContextItem items in msCat.items)
                {
                    items.parentName = Resources.MultiStep;
                }

                rootItem.items.Add(msCat);
            }

            if (webHashTable.ContainsKey(catName))
            {
                usedCatHashs.Add(catName);
            }
  
            // if it doesnt exist go ahead and create our categories
            if (missingCatHashs.Count != 0)
            {
                // One Dac serves all the inserts. Nothing is written when every category already
                // had a database row.
                using (var dac = this.CreateDac())
                {
                    foreach (CategoryHash hash in missingCatHashs)
                    {
                        // Each insert sends the queued environment id, the plugin id, the zero
                        // hash and the category key, with one call per missing category.
                        dac.ExecuteNonQuery(
                            "[Designer].[InsertContextHash]",
                            "EnvId",
                            hash.environmentId,
                            "PlugId",
                            hash.pluginId,
                            "Check",
                            hash.hash,
                            "CatName",
                            hash.categoryId);
                    }
                }
            }

            // work out missing categories
            var remove = new VariantListCollection<WorkflowContextItem>();
            // A client entry is marked for removal when its category name is not in usedCatHashs.
            // The test is on names, not values. For example, if the client sent {Workflow: 4,
            // Old: 9} or {Workflow: 4, Old: 4}, "Old" is removed.
            foreach (KeyValuePair<string, int> key in webHashTable)
            {
                // Every client key among the seven fixed categories was added to usedCatHashs
                // above, so only names outside that set reach this branch.
                if (!usedCatHashs.Contains(key.Key))
                {
                    // Removal entries carry only a name, taken from the client's categoryId.
                    var keyValuePair = new WorkflowContextItem { name = key.Key };
                    remove.Add(keyValuePair);
                }
            }

            // do we need to send ANYTHING back?
            var res = new ItemProviderResult<WorkflowContextItem>
            {
                update = rootItem,
                remove = remove
            };

            // Serializes only when at least one category was rebuilt or at least one client entry
            // is marked for removal.
            if (res.update.items.Count != 0 || res.remove.Count != 0)
            {
                // remove the root node if there arent any changes
                res.update = res.update.items.Count != 0 ? rootItem : null;
                // Empty parts are sent as null. For example, a call with only removals sends
                // update as null and a non-empty remove list.
                res.remove = res.remove.Count != 0 ? res.remove : null;
                // CtxPluginGeneral serializes the result, not JsonConvert directly.
                return cp.SerializeObject(res);
            }
            else
            {
                // The plain "OK" tells the client its view is already current.
                return "OK";
            }

        }

        /// <summary>
        /// Returns the int scalar from [Designer].[GetHash], with hostEnvironment bound to "Name"
        /// and the fixed string "WorkflowContext" bound to "Env".
        /// </summary>
        public int WorkflowContextHash(string hostEnvironment)
        {
            var cp = new CtxPluginGeneral();
            int currentHash = 0;
            string appname = "WorkflowContext";
            try
            {
                using (var dac = this.CreateDac())
                {
                    // The scalar is unboxed straight to int, so any result that is not a boxed int
                    // makes the cast throw.
                    currentHash = (int)dac.ExecuteScalar("[Designer].[GetHash]", "Name", hostEnvironment, "Env", appname);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the query or the cast reaches the caller. No fallback hash is
                // returned.
                throw ex;
            }

            return currentHash;
        }

        /// <summary>
        /// Each call returns a new Dac built from "WebWorkflowDB". Callers own it and wrap it in
        /// using so that it is disposed.
        /// </summary>
        private SourceCode.Data.Dac CreateDac()
        {
            return new SourceCode.Data.Dac("WebWorkflowDB");
        }
    }
}
