/*
 * Answers SharePoint model queries by passing them to the query context and then filtering or
 * adding to what comes back. FindItems handles property searches with FindProperties, which loads
 * each owning type and matches its properties by name and value wildcards. GetItem returns single
 * properties or complex types; a root type definition without a host version gets one from the
 * environment's SharePointVersion setting. Pre- and post-deploy calls go to overridable hooks, and
 * cache expiry goes to the injected SharePoint data service, which OnInitialize also hands the
 * logger to.
 */
using Newtonsoft.Json.Linq;
using SourceCode.Collections.Generic;
using SourceCode.ComponentModel;
using SourceCode.Logging;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Runtime.Services.SharePoint.Interfaces;
using SourceCode.SmartObjects.Services.Management;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace SourceCode.Runtime.Services.SharePoint
{
	public abstract partial class SharePointRuntimeService : RuntimeServiceBase, SourceCode.ComponentModel.Services.IDeploymentCollator, SourceCode.ComponentModel.ISupportCacheExpiry
	{
		/// <summary>
		/// Filled by MEF composition or by the test constructor; OnInitialize passes it on to the
		/// data service.
		/// </summary>
		[Import(typeof(ILogger))]
		internal ILogger _logger;

		/// <summary>
		/// Target of every cache-expiry call in this class; OnInitialize skips it when it was never
		/// supplied.
		/// </summary>
		[Import(typeof(ISPDataService))]
		internal ISPDataService _spDataService;

		/// <summary>
		/// Initializes a new instance of the <see cref="SharePointRuntimeService"/> class.
		/// </summary>
		public SharePointRuntimeService()
		{
		}

		/// <summary>
		/// Unless a subclass overrides it, parsing a definition stream always throws
		/// NotSupportedException.
		/// </summary>
		public virtual SourceCode.ComponentModel.ComplexType Parse(System.IO.Stream definition, SourceCode.ComponentModel.TypeRef baseType) { throw new NotSupportedException(); }

		/// <summary>
		/// Unless a subclass overrides it, altering a deployment context always throws
		/// NotSupportedException.
		/// </summary>
		public virtual System.IO.Stream Alter(SourceCode.ComponentModel.Services.IDeploymentContext context) { throw new NotSupportedException(); }

		/// <summary>
		/// Full name of the assembly that contains this class, read once when the type is first
		/// used.
		/// </summary>
		internal static readonly string ExecutingAssembly = System.Reflection.Assembly.GetExecutingAssembly().FullName;
		/// <summary>
		/// Points at SharePointVersion on the Default environment, which sits under the Environment
		/// type, with a "*" value so any value matches; GetItem looks it up to fill in missing host
		/// versions.
		/// </summary>
		private static readonly SourceCode.ComponentModel.PropertyRef _versionPropertyRef =
			new SourceCode.ComponentModel.PropertyRef(
				new SourceCode.ComponentModel.TypeRef("Default", "urn:SourceCode/EnvironmentSettings/Environments",
				new SourceCode.ComponentModel.TypeRef("Environment", "urn:SourceCode/EnvironmentSettings")),
			"SharePointVersion",
			new SourceCode.ComponentModel.TypeRef(SourceCode.ComponentModel.DataType.Text),
			new SourceCode.ComponentModel.ValueRef("*"));

		/// <summary>
		/// Initializes a new instance of the <see cref="SharePointRuntimeService"/> class.
		/// This constructor is primarily targeted for unit tests.
		/// </summary>
		/// <param name="queryContext">The query context.</param>
		/// <param name="logger">The logger.</param>
		/// <param name="sessionName">Name of the session.</param>
		public SharePointRuntimeService(ISPDataService spDataService, SourceCode.ComponentModel.Services.IQueryContext queryContext, ILogger logger, string sessionName)
		{
			// All three dependencies are checked before any field is assigned, so a failure leaves
			// the instance unset.
			if (spDataService == null)
				throw new ArgumentException("spDataService");

			if (queryContext == null)
				throw new ArgumentException("queryContext");

			if (logger == null)
				throw new ArgumentException("logger");

			// The data service is stored before Initialize runs, but the logger only after it, so
			// anything Initialize reaches sees the data service and not this logger.
			_spDataService = spDataService;

			Initialize(queryContext, sessionName);

			_logger = logger;
		}

		/// <summary>
		/// Called when [initialize].
		/// </summary>
		protected override void OnInitialize()
		{
			// The base setup runs first; the data service then gets the current logger, or is
			// skipped when it was never injected.
			base.OnInitialize();

			if (_spDataService != null)
				_spDataService.OnInitialize(_logger);
		}

		#region IModelProvider members

		public override SourceCode.ComponentModel.FindItemsResult FindItems(SourceCode.ComponentModel.QueryItemOptions options)
		{
			// Only Normal selection is handled; every other mode falls through to the empty
			// result.
			switch (options.SelectionMode)
			{
				case QueryItemSelectionMode.Normal:
					// Property references go to FindProperties and type references to
					// FindTypeReferences; a null from either falls through to the empty result.
					switch (options.Item.ItemType)
					{
						case SourceCode.ComponentModel.ItemTypes.PropertyReference:

							var p = this.FindProperties(options);

							if (p != null)
								return new SourceCode.ComponentModel.FindItemsResult(p);

							break;

						case SourceCode.ComponentModel.ItemTypes.TypeReference:

							var t = this.FindTypeReferences(options);

							if (t != null)
								return new SourceCode.ComponentModel.FindItemsResult(t);

							break;
					}
					break;
			}

			// Unhandled cases return an empty sequence rather than null, so callers can always
			// enumerate Result.
			return new SourceCode.ComponentModel.FindItemsResult(Enumerable.Empty<SourceCode.ComponentModel.TypedItemRefBase>());
		}

		/// <summary>
		/// Finds the properties.
		/// </summary>
		/// <param name="options">The options.</param>
		/// <returns></returns>
		public virtual System.Collections.Generic.IEnumerable<SourceCode.ComponentModel.TypedItemRefBase> FindProperties(SourceCode.ComponentModel.QueryItemOptions options)
		{
			// The cast needs Item to be a PropertyRef; FindItems only calls this for
			// PropertyReference items.
			SourceCode.ComponentModel.PropertyRef search = (SourceCode.ComponentModel.PropertyRef)options.Item;
			// Searches for the type that owns the property, asking for envelope, namespace and
			// type name on top of the caller's include flags.
			SourceCode.ComponentModel.QueryItemOptions matchingTypeOptions = SourceCode.ComponentModel.QueryItemOptions.CreateInclude(search.FindParentTargetOfType<SourceCode.ComponentModel.TypeRef>(), SourceCode.ComponentModel.QueryItemOptionFlags.XmlEnvelope | SourceCode.ComponentModel.QueryItemOptionFlags.Namespace | SourceCode.ComponentModel.QueryItemOptionFlags.TypeName | options.IncludeFlags);
			SourceCode.ComponentModel.FindItemsResult matchingTypesResult = this.QueryContext.FindItems(matchingTypeOptions);

			// Because this is an iterator, an absent result ends the sequence with nothing
			// yielded.
			if (matchingTypesResult == null)
				yield break;

			foreach (SourceCode.ComponentModel.TypedItemRefBase typeRefBase in matchingTypesResult.Result)
			{
				// Each matching type is loaded with its metadata so its members can be scanned.
				SourceCode.ComponentModel.GetItemOptions getItemOptions = SourceCode.ComponentModel.GetItemOptions.CreateInclude((SourceCode.ComponentModel.TypeRef)typeRefBase, SourceCode.ComponentModel.GetOptionFlags.Metadata);
				SourceCode.ComponentModel.ComplexType complexType = (SourceCode.ComponentModel.ComplexType)this.QueryContext.GetItem(getItemOptions).Result;

				if (complexType != null)
				{
					// The Wildcard.Create calls for this type run inside this case-insensitive,
					// culture-invariant context, which is disposed after the type's members are
					// checked.
					using (SourceCode.Text.RegularExpressions.Wildcard.OpenContext(SourceCode.Text.RegularExpressions.WildcardOptions.Compiled | SourceCode.Text.RegularExpressions.WildcardOptions.ContainerExpansion | SourceCode.Text.RegularExpressions.WildcardOptions.IgnoreCase | SourceCode.Text.RegularExpressions.WildcardOptions.Singleline | SourceCode.Text.RegularExpressions.WildcardOptions.CultureInvariant))
					{
						// Only members whose item type is Property are matched; other members are
						// ignored.
						var members = complexType.Members.Where(m => m.ItemType == SourceCode.ComponentModel.ItemTypes.Property).Cast<SourceCode.ComponentModel.Property>();

						foreach (SourceCode.ComponentModel.Property _property in members)
						{
							// The searched name is used as a wildcard pattern against each
							// property name.
							if (SourceCode.Text.RegularExpressions.Wildcard.Create(search.Name).IsMatch(_property.Name))
							{
								// A candidate with a value must also pass the value pattern; a
								// candidate without one is yielded on its name match alone.
								var candidateValueRef = _property.Value.GetValueRefFromReference();
								var searchValueRef = search.GetValueRefFromReference();

								if (candidateValueRef != null && candidateValueRef.Value != null)
								{
									// When the search gives no value, the pattern falls back to
									// "*", so the name match decides the result.
									if (SourceCode.Text.RegularExpressions.Wildcard.Create(searchValueRef != null && searchValueRef.Value != null ? searchValueRef.Value.ToString() : "*").IsMatch(candidateValueRef.Value.ToString()))
									{
										yield return _property.GetReference();
									}
								}
								else
								{
									yield return _property.GetReference();
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns null for item types other than properties and types, and when the lookup for
		/// either finds nothing usable.
		/// </summary>
		public override SourceCode.ComponentModel.GetItemResult GetItem(SourceCode.ComponentModel.GetItemOptions options)
		{
			switch (options.Item.ItemType)
			{
				case SourceCode.ComponentModel.ItemTypes.PropertyReference:
					var prpResult = this.GetProperty(options);
					// GetProperty returns an empty result, not null, when the type is missing, so
					// that result is still passed back.
					if (prpResult != null)
						return prpResult;
					break;
				case SourceCode.ComponentModel.ItemTypes.TypeReference:
					var cmprResult = this.GetComplexType(options);
					// A type result counts only when it actually holds an item.
					if (cmprResult != null && cmprResult.Result != null)
					{
						var ct = cmprResult.Result as SourceCode.ComponentModel.ComplexType;
						// Only root type definitions that still lack a host version are stamped,
						// and the returned object is changed in place.
						if (ct != null && ct.Flags.Contains(ComplexTypeFlags.RootTypeDefinition)
							&& ct.HostVersion == null)
						{
							// Uses the first SharePointVersion property the environment query
							// finds.
							SourceCode.ComponentModel.PropertyRef environmentVersionProperty =
								this.QueryContext.FindItems(SourceCode.ComponentModel.QueryItemOptions.Create(_versionPropertyRef))
									.Result.Cast<SourceCode.ComponentModel.PropertyRef>().FirstOrDefault();

							// A missing environment setting throws rather than returning a type
							// without a host version.
							if (environmentVersionProperty == null)
								throw new ArgumentNullException("environmentVersionProperty");

							SourceCode.ComponentModel.ValueRef environmentVersionPropertyValue = environmentVersionProperty.GetValueRefFromReference();

							if (environmentVersionPropertyValue == null || environmentVersionPropertyValue.Value == null)
								throw new ArgumentNullException("environmentVersionPropertyValue");

							// System.Version parsing: "15.0" gives major 15 and minor 0, while a
							// one-part value such as "15" or a non-numeric value throws.
							ct.HostVersion = new Version(environmentVersionPropertyValue.Value.ToString());
						}

						return cmprResult;
					}
					break;
			}

			return null;
		}

		/// <summary>
		/// Gets the property.
		/// </summary>
		/// <param name="options">The options.</param>
		/// <returns></returns>
		public virtual SourceCode.ComponentModel.GetItemResult GetProperty(SourceCode.ComponentModel.GetItemOptions options)
		{
			// The cast needs Item to be a PropertyRef, as GetItem checks before calling.
			SourceCode.ComponentModel.PropertyRef p = (SourceCode.ComponentModel.PropertyRef)options.Item;
			var type = p.FindParentTargetOfType<SourceCode.ComponentModel.TypeRef>();
			var typeSearchOptions = SourceCode.ComponentModel.GetItemOptions.CreateInclude(type, SourceCode.ComponentModel.GetOptionFlags.Metadata);
			// The owning type is loaded with metadata to reach its members.
			var foundType = (SourceCode.ComponentModel.ComplexType)this.QueryContext.GetItem(typeSearchOptions).Result;

			// The first property whose name matches ignoring case is returned; with no match, the
			// result wraps null.
			if (foundType != null)
				return new SourceCode.ComponentModel.GetItemResult((SourceCode.ComponentModel.TypedItemBase)(foundType.Members.FirstOrDefault(m => m.ItemType == SourceCode.ComponentModel.ItemTypes.Property && m.Name.Equals(p.Name, StringComparison.OrdinalIgnoreCase)) as SourceCode.ComponentModel.Property));

			// An empty result, not null, signals that the owning type was not found.
			return new SourceCode.ComponentModel.GetItemResult();
		}
		#endregion

		#region IDeploymentCollator members
		/// <summary>
		/// Deploys this instance.
		/// </summary>
		/// <param name="context">The context.</param>
		public override void Deploy(SourceCode.ComponentModel.Services.IDeploymentContext context)
		{
			//all our model data comes from servers not local system.
		}

		/// <summary>
		/// Does the pre deploy.
		/// </summary>
		/// <param name="plan">The plan.</param>
		public virtual void DoPreDeploy(SourceCode.ComponentModel.DeploymentPlan plan)
		{
		}

		// PATHWAY 2604: Wrapper methods for IDeploymentCollator functions
		public void PostDeploy(SourceCode.ComponentModel.DeploymentPlan plan)
		{
			// The public interface method forwards to the overridable DoPostDeploy hook.
			DoPostDeploy(plan);
		}

		public void PreDeploy(SourceCode.ComponentModel.DeploymentPlan plan)
		{
			// Forwards to DoPreDeploy, which does nothing unless a subclass overrides it.
			DoPreDeploy(plan);
		}

		#endregion

		#region ISupportCacheExpiry Members
		/// <summary>
		/// Expires the object cache, so all cached objects in this service are removed.
		/// </summary>
		public virtual void ExpireAll()
		{
			// Clears every cached entry in the data service.
			_spDataService.ClearCache();
		}

		/// <summary>
		/// Expires the item from the cache, so that only the specified item, and any cached item referencing it, are removed from cache.
		/// </summary>
		/// <param name="item">The item.</param>
		public virtual void ExpireItem(SourceCode.ComponentModel.ITypedItem item)
		{
			// Clears the given item and whatever the data service caches that refers to it.
			_spDataService.ClearCache(item);
		}
		#endregion

		/// <summary>
		/// Checks that a workflow with this name exists already anywhere on the server.
		/// </summary>
		/// <param name="workflowName">Name of the workflow.</param>
		/// <returns>
		/// 	<c>true</c> if [workflow exists on server] [the specified workflow name]; otherwise, <c>false</c>.
		/// </returns>
		internal bool WorkflowExistsOnServer(string workflowName)
		{
			// Setup the service type reference
			var modelOftomation = new SourceCode.ComponentModel.TypeRef("Process", "urn:SourceCode/Workflow", null);

			// Setup the inner type reference (this value is passed by the caller)
			var svcTypeRef = new SourceCode.ComponentModel.TypeRef(workflowName, "urn:SourceCode/Workflows", modelOftomation);

			// Look check that the type exists (GetItem is case insensitive)
			object value = this.QueryContext.FindItems(SourceCode.ComponentModel.QueryItemOptions.CreateInclude(svcTypeRef, SourceCode.ComponentModel.QueryItemOptionFlags.None, 1)).Result.FirstOrDefault();
			// The workflow is looked up as a type named after workflowName under the Process
			// service type; any first result means it exists, and an empty result gives false.
			return value != null;
		}
	}
}
