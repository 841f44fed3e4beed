/*
 * Works out and applies the "Allow Use In Workflows" setting for SmartObject definitions. When
 * annotations are requested, Annotate asks the data layer whether the SmartObject is linked in any
 * scope. It then adds a bit property holding that answer, plus, in some cases, a scope text
 * property. Deployed reads those properties back from the definition. It then opens a loopback
 * management connection and links or unlinks the SmartObject so the server matches the flag.
 * Deploying returns null.
 */
namespace SourceCode.Runtime.Services.WebDesigner.Annotations
{
	using System;
	using System.Configuration;
	using System.Linq;
	using System.Net;
	using System.Security.Principal;
	using Hosting.Client.BaseAPI;
	using SourceCode.ComponentModel;
	using SourceCode.ComponentModel.Services;
	using SourceCode.Runtime.Services.Extensibility;
	using SourceCode.WebDesigner.Management;

	[MemberAnnotationExport("SourceCode.Runtime.Services.SmartObjects.RuntimeService")]
	public class AllowUseInWorkflowsAnnotation : IMemberAnnotation
	{
		/// <summary>
		/// Scope used for linking when the SharePoint scope path does not apply, and the only scope
		/// Deployed ever unlinks from.
		/// </summary>
		private const string FormsScope = "SmartForms";

		/// <summary>
		/// Gets the loopback connection string.
		/// </summary>
		/// <value>The loopback connection string.</value>
		private string LoopbackConnectionString
		{
			get
			{
				// build a connection to the server on the default port
				// We use current identity for connection - we should be doing this during a runtime call and runtime user is already loaded
				SCConnectionStringBuilder connection = new SCConnectionStringBuilder();
				// The connection targets the local machine by host name.
				connection.Host = Dns.GetHostName();
				uint port;
				// A missing or non-numeric "Port" setting falls back to 5555, so "abc" or no entry
				// yields port 5555.
				if (uint.TryParse(ConfigurationManager.AppSettings["Port"], out port))
				{
					connection.Port = port;
				}
				else
				{
					connection.Port = 5555;
				}

				// Integrated login authenticates with the calling Windows identity; in Deployed
				// that is the process identity, because of the Impersonate(IntPtr.Zero) block.
				connection.Integrated = true;
				connection.IsPrimaryLogin = true;
				connection.Authenticate = true;

				return connection.ConnectionString;
			}
		}

		/// <summary>
		/// Annotates the specified member item.
		/// </summary>
		/// <param name="memberItem">The member item.</param>
		/// <param name="queryContext">The query context.</param>
		/// <param name="getOptions">The get options.</param>
		public void Annotate(MemberItemBase memberItem, IQueryContext queryContext, GetItemOptions getOptions)
		{
			// Without IncludeAnnotations the member is left untouched.
			if (getOptions.Contains(GetOptionFlags.IncludeAnnotations))
			{
				ComplexType complexType = memberItem as ComplexType;
				if (complexType == null)
				{
					return;
				}

				// Namespace qualified by the type name; it serves both as the namespace of the
				// added properties and as the key for the duplicate check below.
				var name = new FormalNamespace(new FormalNamespace(complexType.Namespace), complexType.Name).ToString();

				// Returning when the property already exists keeps repeated annotation calls from
				// adding it twice.
				if (complexType.GetMember<Property>("Allow Use In Workflows", name) != null)
				{
					return;
				}

				if ((complexType != null) && complexType.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects"))
				{
					var idMember = complexType.GetMember<Property>("Guid");
					// The Guid property must resolve to a ValueRef holding a Guid; otherwise
					// nothing is added.
					if ((idMember != null) && (idMember.Value != null) && (idMember.Value.GetValueRefFromReference() != null) && ((idMember.Value.GetValueRefFromReference()) as ValueRef).Value is Guid)
					{
						Guid smartObjectGuid = (Guid)((idMember.Value.GetValueRefFromReference()) as ValueRef).Value;
						WebDesignerDataAccessLayer dataLayer = new WebDesignerDataAccessLayer();
						var result = dataLayer.ProcessIsSmartObjectLinkedIgnoreScope(smartObjectGuid);

						// A non-empty result counts as linked and is reused as the scope value;
						// null or empty adds a false flag and returns before any scope property is
						// added.
						if (!string.IsNullOrEmpty(result))
						{
							complexType.Members.Add(
								new Property(
									"Allow Use In Workflows",
									name,
									new TypeRef(DataType.Bit),
									AssignableModifiers.SettableGetSet,
									new ValueRef(true),
									false));
						}
						else
						{
							complexType.Members.Add(
								new Property(
									"Allow Use In Workflows",
									name,
									new TypeRef(DataType.Bit),
									AssignableModifiers.SettableGetSet,
									new ValueRef(false),
									false));
							return;
						}

						// Only show the scope when there is no service instance or it is SharePoint
						var serviceInstanceRef = complexType.References.OfType<TypeRef>().Where(x => x.Namespace.Equals("urn:SourceCode/SmartObjects/ServiceInstance")).FirstOrDefault();
						// The scope property is added when there is no service instance reference,
						// or when that reference's base type is the SharePoint service (compared
						// case-insensitively).
						if ((serviceInstanceRef == null) || ((serviceInstanceRef != null) && serviceInstanceRef.BaseType.Name.Equals("SourceCode.SmartObjects.Services.SharePoint.SharePointService", System.StringComparison.OrdinalIgnoreCase)))
						{
							complexType.Members.Add(
										new Property(
											"Allow Use In Workflow Scope",
											name,
											new TypeRef(DataType.LongText),
											AssignableModifiers.Abstract,
											new ValueRef(result),
											false));
						}
					}
				}
			}
		}

		/// <summary>
		/// Occurs if the definition is being deployed by the SmartObjectService.
		/// This is an internal Event.
		/// </summary>
		/// <param name="memberItem">The member item.</param>
		/// <param name="queryContext">The query context.</param>
		/// <returns></returns>
		public DeploymentResults Deploying(MemberItemBase memberItem, IQueryContext queryContext)
		{
			return null;
		}

		/// <summary>
		/// Occurs after the definition has been deployed by the SmartObjectService.
		/// This is an internal Event.
		/// </summary>
		/// <param name="memberItem">The member item.</param>
		/// <param name="queryContext">The query context.</param>
		/// <returns></returns>
		public DeploymentResults Deployed(MemberItemBase memberItem, IQueryContext queryContext)
		{
			ComplexType complexType = memberItem as ComplexType;
			DeploymentResults results = new DeploymentResults();
			// Non-SmartObject members get an empty result set and no server calls.
			if ((complexType != null) && complexType.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects"))
			{
				var idMember = complexType.GetMember<Property>("Guid");
				var useInWorkflowsMember = complexType.GetMember<Property>("Allow Use In Workflows");
				var useInWorkflowsScopeMember = complexType.GetMember<Property>("Allow Use In Workflow Scope");

				// Server work needs both a Guid id and a Boolean flag; if either is missing or of
				// another type, the results stay empty.
				if ((idMember != null) && (idMember.Value != null) && (idMember.Value.GetValueRefFromReference() != null) && ((idMember.Value.GetValueRefFromReference()) as ValueRef).Value is Guid
					&& (useInWorkflowsMember != null) && (useInWorkflowsMember.Value != null) && (useInWorkflowsMember.Value.GetValueRefFromReference() != null) && ((useInWorkflowsMember.Value.GetValueRefFromReference()) as ValueRef).Value is Boolean)
				{
					Guid smartObjectGuid = (Guid)((idMember.Value.GetValueRefFromReference()) as ValueRef).Value;

					// Reverts to the process identity while talking to the server; disposing the
					// context restores the caller's identity.
					using (WindowsIdentity.Impersonate(IntPtr.Zero))
					{
						WebDesignerManagementServer client = new WebDesignerManagementServer();
						try
						{
							client.CreateConnection();
							client.Connection.Open(this.LoopbackConnectionString);

							// True links the SmartObject; false only ever unlinks it from
							// FormsScope.
							if ((bool)((useInWorkflowsMember.Value.GetValueRefFromReference()) as ValueRef).Value)
							{
								var serviceInstance = complexType.References.OfType<TypeRef>().Where(x => x.Namespace.Equals("urn:SourceCode/SmartObjects/ServiceInstance")).FirstOrDefault();
								// The SharePoint scope is used only when a scope property exists,
								// the service instance is SharePoint, and exactly one reference
								// inherits from "Service Instance"; otherwise FormsScope is used.
								if ((useInWorkflowsScopeMember != null) && (serviceInstance != null) && serviceInstance.BaseType.Name.Equals("SourceCode.SmartObjects.Services.SharePoint.SharePointService", System.StringComparison.OrdinalIgnoreCase)
									&& complexType.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects")).Count() == 1)
								{
									string scope = useInWorkflowsScopeMember.GetValue();
									// A reply of "1" means already linked, so redeploying skips
									// the link call.
									if (client.IsSmartObjectLinked(smartObjectGuid.ToString(), scope) != "1")
									{
										client.LinkSmartObject(smartObjectGuid.ToString(), scope);
									}
								}
								else
								{
									if (client.IsSmartObjectLinked(smartObjectGuid.ToString(), FormsScope) != "1")
									{
										client.LinkSmartObject(smartObjectGuid.ToString(), FormsScope);
									}
								}
							}
							else
							{
								if (client.IsSmartObjectLinked(smartObjectGuid.ToString(), FormsScope) == "1")
								{
									client.UnLinkSmartObject(smartObjectGuid.ToString(), FormsScope);
								}
							}
						}
						catch (Exception ex)
						{
							results.Add(
								new DeploymentResult(
									DeploymentResultStatus.Failed,
										string.Format(Resources.FailedToDeployAllowUseInWorkflows, complexType.Name),
										ex));
						}
						finally
						{
							// Runs even if CreateConnection or Open threw; closes only a connected
							// connection, then deletes it.
							if (client.Connection != null)
							{
								if (client.Connection.IsConnected)
								{
									client.Connection.Close();
								}

								client.DeleteConnection();
							}
						}
					}
				}
			}

			return results;
		}
	}
}
