/*
 * Renders runtime state for a workflow process instance as JSON on top of its stored JSON
 * definition. RenderProcessInstance parses the definition once per instance id and keeps it in a
 * memory cache with a sliding expiration. It reads the instance, activity, line and event rows
 * from the data service and attaches events to their activities. It then matches lines and
 * activities to the definition's links and nodes by name, and hashes the result so an unchanged
 * view is returned as an empty object. A per-key lock object, shared by all instances, makes
 * concurrent callers for one instance wait while one of them parses and caches.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Caching;
using System.Threading;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Logging;

namespace SourceCode.Workflow.Runtime.ShapesView
{
	public class ShapesView : IK2View
	{
		/// <summary>
		/// Static, so every ShapesView in the process shares it; it holds one lock object per cache
		/// key while that key's definition is being parsed.
		/// </summary>
		private static ConcurrentDictionary<string, object> _lockObjects = new ConcurrentDictionary<string, object>();

		private IDataService _dataService;

		internal MemoryCache _memCache = MemoryCache.Default;

		/// <summary>
		/// Added to the auto-refresh timeout so a cached definition stays alive somewhat longer
		/// than the caller's refresh period.
		/// </summary>
		private static double _extensionInSeconds = 15.0;

		private static double _defaultAutoRefreshTimeoutInSeconds = 30.0;

		private static double _cacheItemMaxLifespanInSeconds = 120.0;

		/// <summary>
		/// Upper bound on the sliding expiration: 120 + 15 = 135 seconds.
		/// </summary>
		private static double _cacheItemMaxExtendedLifespanInSeconds = _cacheItemMaxLifespanInSeconds + _extensionInSeconds;

		public ShapesView()
			: this(new SqlDataService())
		{
		}

		public ShapesView(IDataService dataService)
		{
			if (dataService == null)
			{
				throw new ArgumentNullException("dataService");
			}
			_dataService = dataService;
		}

		/// <summary>
		/// Lets a caller supply its own cache; passing null keeps MemoryCache.Default.
		/// </summary>
		internal ShapesView(IDataService dataService, MemoryCache memoryCache)
			: this(dataService)
		{
			if (memoryCache != null)
			{
				_memCache = memoryCache;
			}
		}

		public void Initialize(XmlNode setup)
		{
		}

		public string RenderProcessDefinition(int procId, string definition, IK2ViewProperties properties, ILogger logger)
		{
			return definition;
		}

		public string RenderProcessInstance(int procInstId, string definition, IK2ViewProperties properties, ILogger logger)
		{
			try
			{
				if (properties == null)
				{
					throw new ArgumentNullException("properties");
				}
				bool result;
				// When definitionOnly parses as true, no runtime data is read and only the trimmed
				// definition is returned.
				if (properties.ContainsKey("definitionOnly") && bool.TryParse(properties["definitionOnly"], out result) && result)
				{
					return StripUnnecessaryInformation(definition);
				}
				string text = string.Empty;
				if (properties.ContainsKey("hash"))
				{
					text = properties["hash"];
				}
				double result2 = 0.0;
				if (properties.ContainsKey("autoRefreshTimeout"))
				{
					// An unparsable or missing value leaves 0, which
					// CalculateSildingExpirationTimeSpan replaces with the 30-second default.
					double.TryParse(properties["autoRefreshTimeout"], out result2);
				}
				JsonProcessData jsonProcessData = null;
				string text2 = procInstId.ToString();
				// The cache key is the process instance id as text, so each instance caches its
				// own parsed copy of the definition.
				jsonProcessData = (JsonProcessData)_memCache.Get(text2);
				IViewflowResult viewflowResult;
				if (jsonProcessData == null)
				{
					// Callers that miss the cache for the same key get the same lock object, so
					// only one of them deserializes at a time.
					object orAdd = _lockObjects.GetOrAdd(text2, new object());
					lock (orAdd)
					{
						try
						{
							// Re-reads the cache inside the lock, so a caller that waited behind
							// another one finds the entry that caller added and skips parsing.
							jsonProcessData = (JsonProcessData)_memCache.Get(text2);
							logger.LogInfoMessage("RenderProcessInstance", $"{Thread.CurrentThread.ManagedThreadId} Double check memory cache key : {text2}");
							if (jsonProcessData == null)
							{
								string value = definition;
								JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings();
								jsonSerializerSettings.MaxDepth = 256;
								// ViewflowConverter takes part in turning the definition into the
								// Links and Nodes that later correlation walks.
								jsonSerializerSettings.Converters = new JsonConverter[1]
								{
									new ViewflowConverter()
								};
								jsonProcessData = JsonConvert.DeserializeObject<JsonProcessData>(value, jsonSerializerSettings);
								logger.LogInfoMessage("RenderProcessInstance", $"{Thread.CurrentThread.ManagedThreadId} Adding to memory cache key : {text2}");
								// A definition that deserializes to null is not cached, and
								// GetLineRuntimeData then throws ArgumentNullException for it.
								if (jsonProcessData != null)
								{
									_memCache.Set(new CacheItem(text2, jsonProcessData), new CacheItemPolicy
									{
										SlidingExpiration = CalculateSildingExpirationTimeSpan(result2)
									});
								}
							}
						}
						finally
						{
							object value2 = null;
							// Drops the lock object after the work, so the next cache miss for
							// this key creates a fresh one.
							_lockObjects.TryRemove(text2, out value2);
						}
					}
				}
				else
				{
					logger.LogInfoMessage("RenderProcessInstance", $"{Thread.CurrentThread.ManagedThreadId} Found from memory cache key : {text2}");
				}
				viewflowResult = GetLineRuntimeData(procInstId, jsonProcessData);
				return CompileRuntimeResult(viewflowResult as ViewflowResult, text);
			}
			catch (Exception ex)
			{
				logger.LogErrorMessage("RenderProcessInstance", ex.Message, ex.ToString());
				throw;
			}
		}

		/// <summary>
		/// Trims a definition to what drawing needs. Node configuration is reduced to its outcomes
		/// (or nulled), wizardDefinition is cleared on nodes and children, and child configuration
		/// keeps only actions and componentId. Top-level configuration and
		/// externalReferenceDefinitions are also cleared.
		/// </summary>
		internal string StripUnnecessaryInformation(string definition)
		{
			JsonSerializerSettings value = new JsonSerializerSettings
			{
				MaxDepth = 256
			};
			dynamic output = JsonConvert.DeserializeObject<dynamic>(definition, value);
			foreach (dynamic item in output["nodes"])
			{
				if (item["configuration"] != null)
				{
					if (item["configuration"]["outcomes"] != null)
					{
						dynamic outcomes = item["configuration"]["outcomes"];
						item["configuration"] = JObject.FromObject(new
						{
							outcomes = outcomes
						});
					}
					else
					{
						item["configuration"] = null;
					}
				}
				if (item["wizardDefinition"] != null)
				{
					item["wizardDefinition"] = null;
				}
				if (item["children"] != null)
				{
					foreach (dynamic item2 in item["children"])
					{
						if (item2["wizardDefinition"] != null)
						{
							item2["wizardDefinition"] = null;
						}
						if (item2["configuration"] != null)
						{
							foreach (dynamic item3 in item2["configuration"])
							{
								// Every other child configuration property has its value set to
								// null rather than being removed, so actions and componentId keep
								// their values.
								if (item3.Name != "actions" && item3.Name != "componentId")
								{
									item2["configuration"][item3.Name] = null;
								}
							}
						}
					}
				}
			}
			if (output["configuration"] != null)
			{
				output["configuration"] = null;
			}
			if (output["externalReferenceDefinitions"] != null)
			{
				output["externalReferenceDefinitions"] = null;
			}
			return JsonConvert.SerializeObject(output, new JsonSerializerSettings
			{
				NullValueHandling = NullValueHandling.Ignore
			});
		}

		/// <summary>
		/// Example: a timeout of 0 or less becomes 30, giving 30 + 15 = 45 seconds. A timeout of
		/// 200 gives 215, which is capped to 135 seconds.
		/// </summary>
		private TimeSpan CalculateSildingExpirationTimeSpan(double autoRefreshTimeoutSeconds)
		{
			if (autoRefreshTimeoutSeconds <= 0.0)
			{
				autoRefreshTimeoutSeconds = _defaultAutoRefreshTimeoutInSeconds;
			}
			double num = autoRefreshTimeoutSeconds + _extensionInSeconds;
			if (num > _cacheItemMaxExtendedLifespanInSeconds)
			{
				num = _cacheItemMaxExtendedLifespanInSeconds;
			}
			return TimeSpan.FromSeconds(num);
		}

		private string CompileRuntimeResult(ViewflowResult viewflowResult, string lastHash)
		{
			if (viewflowResult == null)
			{
				throw new ArgumentNullException("viewflowResult");
			}
			JObject val = JObject.FromObject((object)viewflowResult);
			// The hash is taken from the result's JSON before the Hash property is added, so it
			// covers only the runtime data.
			string text = ((object)val).ToString().GetHashCode().ToString();
			val["Hash"] = text;
			// When the caller's previous hash equals the new one, new object() is serialized as
			// "{}", telling the client nothing changed.
			return JsonConvert.SerializeObject(((lastHash == text) ? new object() : ((object)val)));
		}

		private IViewflowResult GetLineRuntimeData(int procInstId, JsonProcessData jsonProcessData)
		{
			if (jsonProcessData == null)
			{
				throw new ArgumentNullException("jsonProcessData");
			}
			ViewflowResult viewflowResult = new ViewflowResult();
			Dictionary<string, LineResult> dictionary = new Dictionary<string, LineResult>();
			Dictionary<int, ActivityResult> dictionary2 = new Dictionary<int, ActivityResult>();
			Dictionary<int, int> dictionary3 = new Dictionary<int, int>();
			List<EventResult> list = new List<EventResult>();
			// The reader's result sets are consumed purely by position. The first four are
			// skipped; then come the instance row, activities, lines and events. Two more sets are
			// skipped, and the last one maps event instances to activity instances. Every read
			// uses a fixed column ordinal.
			using (IDataReader dataReader = _dataService.ViewProcInst(procInstId))
			{
				dataReader.NextResult();
				dataReader.NextResult();
				dataReader.NextResult();
				if (dataReader.NextResult() && dataReader.Read())
				{
					viewflowResult.Status = dataReader.GetByte(0);
					viewflowResult.StartDate = dataReader.GetDateTime(1);
					viewflowResult.FinishDate = dataReader.GetDateTime(2);
					viewflowResult.Folio = dataReader.GetString(5);
					// Complete is true only when the instance status byte is 3.
					viewflowResult.Complete = viewflowResult.Status == 3;
				}
				if (dataReader.NextResult())
				{
					while (dataReader.Read())
					{
						ActivityResult activityResult = new ActivityResult
						{
							Status = dataReader.GetByte(1),
							StartDate = dataReader.GetDateTime(2),
							FinishDate = dataReader.GetDateTime(3),
							ActivityInstanceId = dataReader.GetInt32(4),
							Name = dataReader.GetString(5),
							DisplayName = dataReader.GetString(6)
						};
						// Indexed by activity instance id; a repeated id keeps the later row.
						dictionary2[activityResult.ActivityInstanceId] = activityResult;
					}
				}
				if (dataReader.NextResult())
				{
					while (dataReader.Read())
					{
						LineResult lineResult = new LineResult
						{
							Name = dataReader.GetString(5),
							Status = dataReader.GetByte(3)
						};
						// A line counts as complete only when its status byte is 1.
						lineResult.Complete = lineResult.Status == 1;
						// Keyed by line name with the default case-sensitive comparer; a repeated
						// name keeps the later row.
						dictionary[lineResult.Name] = lineResult;
					}
				}
				if (dataReader.NextResult())
				{
					while (dataReader.Read())
					{
						EventResult item = new EventResult
						{
							Status = dataReader.GetByte(1),
							EventInstanceId = dataReader.GetInt32(2),
							Name = dataReader.GetString(3),
							StartDate = dataReader.GetDateTime(5),
							FinishDate = dataReader.GetDateTime(6)
						};
						list.Add(item);
					}
				}
				dataReader.NextResult();
				dataReader.NextResult();
				if (dataReader.NextResult())
				{
					while (dataReader.Read())
					{
						int activityInstanceId = dataReader.GetInt32(0);
						int eventInstanceId = dataReader.GetInt32(1);
						// Maps event instance id to its owning activity instance id;
						// AlignEventInstances uses it to attach events.
						dictionary3[eventInstanceId] = activityInstanceId;
					}
				}
			}
			// Must run before CorrelateActivityData, which reads each activity's EventResults to
			// copy events and to set error and completion state.
			AlignEventInstances(dictionary3, list, dictionary2);
			AlignErrorStatus(viewflowResult, dictionary2);
			foreach (IViewflowArtefact link in jsonProcessData.Links)
			{
				CorrelateLineData(dictionary, viewflowResult, link);
			}
			foreach (IViewflowArtefact node in jsonProcessData.Nodes)
			{
				CorrelateActivityData(dictionary2, viewflowResult, node);
			}
			return viewflowResult;
		}

		/// <summary>
		/// An event is dropped when its id is missing from the lookup or its activity instance was
		/// not loaded.
		/// </summary>
		private void AlignEventInstances(Dictionary<int, int> eventInstToActInstLookup, List<EventResult> eventInstances, Dictionary<int, ActivityResult> activityResultDictionary)
		{
			foreach (EventResult eventInstance in eventInstances)
			{
				if (!eventInstToActInstLookup.TryGetValue(eventInstance.EventInstanceId, out var value))
				{
					continue;
				}
				ActivityResult value2 = null;
				if (activityResultDictionary.TryGetValue(value, out value2))
				{
					value2.EventResults.Add(eventInstance);
				}
			}
		}

		/// <summary>
		/// When the process status is 0, at least one activity exists and none has status 6
		/// already, the activity last in dictionary enumeration order is marked with status 6.
		/// </summary>
		internal void AlignErrorStatus(IViewflowResult viewflowResult, Dictionary<int, ActivityResult> activityResultDictionary)
		{
			byte errorStatus = 6;
			if (viewflowResult == null || viewflowResult.Status != 0 || !(activityResultDictionary?.Count > 0) || activityResultDictionary.Values.Any((ActivityResult x) => x.Status.Equals(errorStatus)))
			{
				return;
			}
			int key = activityResultDictionary.Last().Key;
			activityResultDictionary[key].Status = errorStatus;
		}

		private void CorrelateActivityData(Dictionary<int, ActivityResult> runtimeData, IViewflowResult viewflowResult, IViewflowArtefact node)
		{
			if (node == null || string.IsNullOrWhiteSpace(node.Name))
			{
				return;
			}
			// Names are compared case-insensitively, so one node can produce several results, one
			// per matching activity instance, all carrying the node's InternalId.
			foreach (ActivityResult item in runtimeData.Values.Where((ActivityResult a) => string.Equals(a.Name, node.Name, StringComparison.OrdinalIgnoreCase)))
			{
				bool complete = false;
				ActivityResult activityResult = new ActivityResult
				{
					Id = node.InternalId.ToString(),
					Name = node.Name,
					Complete = complete,
					Status = item.Status,
					StartDate = item.StartDate,
					FinishDate = item.FinishDate,
					ActivityInstanceId = item.ActivityInstanceId
				};
				CorrelateActivityEventsData(item, activityResult, node);
				// One event with status 4 sets the activity to status 6. Example: events with
				// statuses 3 and 4 give status 6 and leave the activity incomplete.
				if (activityResult.EventResults.Any((EventResult e) => e.Status == 4))
				{
					activityResult.Status = 6;
				}
				// Complete when the loaded activity status is 4, or when at least one event
				// matched and every matched event has status 3. With no matching events, only
				// status 4 makes it complete.
				activityResult.Complete = item.Status == 4 || activityResult.EventResults.Any() && activityResult.EventResults.All((EventResult e) => e.Status == 3);
				viewflowResult.ActivityResults.Add(activityResult);
			}
		}

		private void CorrelateActivityEventsData(ActivityResult loadedResult, ActivityResult activityResult, IViewflowArtefact node)
		{
			foreach (IViewflowArtefact childNode in node.Children)
			{
				// Matches loaded events to child nodes by name, case-insensitively; events that
				// match no child are not copied.
				List<EventResult> list = (from e in loadedResult.EventResults
					where childNode.Name.Equals(e.Name, StringComparison.OrdinalIgnoreCase)
					select e).ToList();
				if (list != null && list.Count > 0)
				{
					list.ForEach(delegate(EventResult loadedEvent)
					{
						activityResult.EventResults.Add(new EventResult
						{
							Name = loadedEvent.Name,
							Status = loadedEvent.Status,
							StartDate = loadedEvent.StartDate,
							FinishDate = loadedEvent.FinishDate,
							Complete = (loadedEvent.Status == 3),
							Id = childNode.InternalId.ToString(),
							EventInstanceId = loadedEvent.EventInstanceId
						});
					});
				}
			}
		}

		private void CorrelateLineData(Dictionary<string, LineResult> runtimeData, IViewflowResult viewflowResult, IViewflowArtefact link)
		{
			if (link != null && !string.IsNullOrWhiteSpace(link.Name))
			{
				LineResult value = null;
				// Lookup is case-sensitive, unlike activity matching. The matched LineResult
				// object itself gets the link's id and is added, so a second link with the same
				// name overwrites Id and adds the same object again.
				if (runtimeData.TryGetValue(link.Name, out value))
				{
					value.Id = link.InternalId.ToString();
					viewflowResult.LineResults.Add(value);
				}
			}
		}
	}
}
