/*
 * Part of an upgrade helper that repairs form event mappings and releases the objects it holds.
 * The mapping repair walks states, events, handlers and actions, and fills in missing field
 * details on result targets and parameter sources by asking FindObjectOnAllRelevantContainers
 * where a field ID lives. Results and parameters share one lookup cache for the whole form.
 * Dispose clears the shared references and disposes any Form or View listed in _toDispose that is
 * still undisposed. Area views are produced lazily, one per area item that names a view.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Serialization;

using SourceCode.Framework.Serialization;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Management;

namespace SourceCode.Forms.Design.Upgrading
{
	partial class UpgradeUtility : IDisposable
	{
		/// <summary>
		/// Null states, events, handlers, actions, results or parameters are all skipped at their
		/// own level rather than treated as errors; a null form throws.
		/// </summary>
		private void AddMissingInfoToViewFieldMappings(Form form)
		{
			if (form == null) {
				throw new ArgumentNullException("form");
			}

			if (form.States == null) {
				return;
			}

			// Keyed by field ID plus mapping type name; both enums give "Field" here, so a
			// parameter and a result naming the same field ID share one lookup.
			var cache = new Dictionary<Tuple<string, string>, List<MappingReferenceInfo>>();

			foreach (State state in form.States) {
				if (state.Events == null) {
					continue;
				}

				foreach (Event evt in state.Events) {
					// NoEvent events hold nothing to repair.
					if (evt.EventType == EventType.NoEvent || evt.Handlers == null) {
						continue;
					}

					foreach (Handler handler in evt.Handlers) {
						if (handler.Actions == null) {
							continue;
						}

						foreach (Authoring.Eventing.Action action in handler.Actions) {
							// Reference actions are skipped.
							if (action.IsReference) {
								continue;
							}

							if (action.Results != null) {
								foreach (Mapping mapping in action.Results) {
									// Only field targets with an ID and no sub-form or instance
									// Guid yet are candidates; anything else is left untouched.
									if (mapping.TargetType != MappingTargetType.Field
										|| mapping.TargetInstanceGuid != Guid.Empty
										|| mapping.TargetSubFormGuid != Guid.Empty
										|| String.IsNullOrEmpty(mapping.TargetID)) {
										continue;
									}

									var info = new MappingReferenceInfo {
										SubFormID = mapping.TargetSubFormGuid,
										InstanceID = mapping.TargetInstanceGuid,
										ID = mapping.TargetID,
										Name = mapping.TargetName,
										DisplayName = mapping.TargetDisplayName,
										Type = mapping.TargetType.ToString()
									};

									Tuple<string, string> key = new Tuple<string, string>(mapping.TargetID, mapping.TargetType.ToString());
									List<MappingReferenceInfo> mappingProperties;
									if (!cache.TryGetValue(key, out mappingProperties)) {
										// Each distinct key is searched only once per call, even
										// if many mappings use it.
										mappingProperties = FindObjectOnAllRelevantContainers(form, info);
										cache[key] = mappingProperties;
									}

									if (mappingProperties.Count > 0) {
										// Sub-form and instance Guids are copied only when exactly
										// one container holds the field; with two matches for ID
										// "x" they stay empty, since the owner is unclear.
										if (mappingProperties.Count == 1) {
											if (mapping.TargetSubFormGuid == Guid.Empty) {
												mapping.TargetSubFormGuid = mappingProperties[0].SubFormID;
											}
											if (mapping.TargetInstanceGuid == Guid.Empty) {
												mapping.TargetInstanceGuid = mappingProperties[0].InstanceID;
											}
										}

										// Name and display name are filled from the first match
										// even when several match, and only if still empty.
										if (String.IsNullOrEmpty(mapping.TargetName)) {
											mapping.TargetName = mappingProperties[0].Name;
										}
										if (String.IsNullOrEmpty(mapping.TargetDisplayName)) {
											mapping.TargetDisplayName = mappingProperties[0].DisplayName;
										}
									}
								}
							}

							if (action.Parameters != null) {
								foreach (Mapping mapping in action.Parameters) {
									// Same repair as for results, applied to the source side of
									// parameter mappings.
									if (mapping.SourceType != MappingSourceType.Field
										|| mapping.SourceInstanceGuid != Guid.Empty
										|| mapping.SourceSubFormGuid != Guid.Empty
										|| String.IsNullOrEmpty(mapping.SourceID)) {
										continue;
									}

									var info = new MappingReferenceInfo {
										SubFormID = mapping.SourceSubFormGuid,
										InstanceID = mapping.SourceInstanceGuid,
										ID = mapping.SourceID,
										Name = mapping.SourceName,
										DisplayName = mapping.SourceDisplayName,
										Type = mapping.SourceType.ToString()
									};

									Tuple<string, string> key = new Tuple<string, string>(mapping.SourceID, mapping.SourceType.ToString());
									List<MappingReferenceInfo> mappingProperties;
									if (!cache.TryGetValue(key, out mappingProperties)) {
										mappingProperties = FindObjectOnAllRelevantContainers(form, info);
										// The key was just found absent, so Add cannot hit a
										// duplicate here.
										cache.Add(key, mappingProperties);
									}

									if (mappingProperties.Count > 0) {
										if (mappingProperties.Count == 1) {
											if (mapping.SourceSubFormGuid == Guid.Empty) {
												mapping.SourceSubFormGuid = mappingProperties[0].SubFormID;
											}
											if (mapping.SourceInstanceGuid == Guid.Empty) {
												mapping.SourceInstanceGuid = mappingProperties[0].InstanceID;
											}
										}

										if (String.IsNullOrEmpty(mapping.SourceName)) {
											mapping.SourceName = mappingProperties[0].Name;
										}
										if (String.IsNullOrEmpty(mapping.SourceDisplayName)) {
											mapping.SourceDisplayName = mappingProperties[0].DisplayName;
										}
									}
								}
							}
						}
					}
				}
			}
		}

		#region IDisposable Members

		/// <summary>
		/// Sets _toDispose to null at the end, so a second call skips the dispose loop.
		/// </summary>
		public void Dispose()
		{
			_connection = null;
			_infoProvider = null;
			_upgraded = null;
			_subForms = null;
			_subViews = null;
			if (_toDispose != null) {
				// Items that are neither a Form nor a View are left as they are.
				foreach (IDisposable item in _toDispose) {
					var form = item as Form;
					if (form != null) {
						if (!form.IsDisposed) {
							form.Dispose();
						}
						continue;
					}

					var view = item as View;
					if (view != null) {
						if (!view.IsDisposed) {
							view.Dispose();
						}
						continue;
					}
				}
				_toDispose = null;
			}
		}

		#endregion

		/// <summary>
		/// Pairs a resolved view with the Guid of the area item that places it.
		/// </summary>
		class AreaView
		{
			public View View { get; set; }
			public Guid InstanceId { get; set; }
		}

		/// <summary>
		/// Lazy iterator: GetView runs only as the caller enumerates, and items whose ViewGuid is
		/// empty yield nothing.
		/// </summary>
		IEnumerable<AreaView> EnumerateAreaViewInstances(Form form)
		{
			foreach (Panel panel in form.Panels) {
				foreach (Area area in panel.Areas) {
					foreach (AreaItem item in area.Items) {
						Guid viewId = item.ViewGuid;
						if (viewId == Guid.Empty) {
							continue;
						}

						yield return new AreaView {
							View = GetView(viewId),
							InstanceId = item.Guid
						};
					}
				}
			}
		}

		/// <summary>
		/// Holds what is known about a mapped field, both as the search input and as each result of
		/// the container search.
		/// </summary>
		class MappingReferenceInfo
		{
			public Guid SubFormID { get; set; }
			public Guid InstanceID { get; set; }
			public string ID { get; set; }
			public string Name { get; set; }
			public string DisplayName { get; set; }
			public string Type { get; set; }
		}
	}
}
