/*
 * Refactors a deployment package's model onto a different SharePoint site and list. The two Begin
 * methods read their settings from the first service object's properties, resume an existing
 * deployment session by its id, send a state object naming the site and list to the package at the
 * given path, and then disconnect. The static methods edit a model session directly: one renames
 * the primary list's server, site and list references, and the other rewrites every list setting's
 * namespace, property values and service instance names from the old root web to the new root
 * site. All model edits go through changesets that are committed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.Deployment.Management;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;

using FormalNamespace = SourceCode.ComponentModel.FormalNamespace;
using SourceCode.Hosting.Server.Interfaces;
using System.Security.Claims;
using System.Web;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.Security.Claims.Management.Runtime;
using System.Management.Automation;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
		/// <summary>
		/// Refactor SharePoint Artifacts only
		/// but also DOES NOT Deploy or rebind the SmartObjects/Forms. You'll have to do that yourself using the "Deployment > Manage" tab in App Catalog.
		/// </summary>
		public void BeginRefactorSharePointArtifactsOnly(ServiceInstance service)
		{
			// The access check is made for the current session owner and the target site, and it
			// runs before any other property is read.
			string userFQN = _serverMarshalling.GetSessionManagerContext().CurrentSessionOwner.FQN;
			string siteUrl = (string)service.ServiceObjects[0].Properties["SiteURL"].Value;
			string toolPopToken = string.Empty;

			// Check the access...
			if (!CheckAccess(toolPopToken, userFQN, siteUrl, false, false))
				throw new UnauthorizedAccessException(Resources.error_unauthorized);


			// Each value is cast to string, so a null value stays null and a value of another type
			// throws InvalidCastException.
			string path = (string)service.ServiceObjects[0].Properties["k2_Int_Result"].Value;
			string sessionid = (string)service.ServiceObjects[0].Properties["SessionID"].Value;
			string siteName = (string)service.ServiceObjects[0].Properties["SiteName"].Value;
			string listName = (string)service.ServiceObjects[0].Properties["ListName"].Value;
			string listGUID = (string)service.ServiceObjects[0].Properties["ListID"].Value;

			using (PackageDeploymentManager deployment = new PackageDeploymentManager())
			using (IDisposable connection = deployment.CreateConnection())
			{
				// The send below runs in the session named by SessionID rather than in a new one.
				deployment.Connection.ResumeSession(ConnectionString, sessionid);

				SyncState bc = new BeginRefactorSharePointArtifactsState(siteUrl, siteName, listName, listGUID);
				AsyncWaitHandle handle = deployment.Send(path, bc);

				deployment.Connection.DisconnectSession();
			}
		}

		/// <summary>
		/// Takes the values from the LoadStateData provided to apply to the Service Instance and then the List and remap the values to the SharePoint list level. 
		/// It also maps to the parent SharePoint site and web.
		/// </summary>
		/// <param name="loadStateData">Object with the SharePoint list details to refactor against. See <see cref="LoadStateData"/></param>
		/// <param name="session">This is the API session.</param>
		public static void RefactorSPSiteAndListName(LoadStateData loadStateData, Session session)
		{
			bool hasDifferences = false;
			// Builds the expected list namespace in two steps: first the items root combined with
			// the base URL, then that result combined with the site name. The list reference's
			// namespace is later compared with it and replaced when it differs.
			string newListNamespace = new FormalNamespace(new FormalNamespace("urn:SourceCode/SharePoint/Items", loadStateData.BaseUrl).ToString(), loadStateData.SiteName).ToString();

			// Nothing is changed when no ListSetting type exists in the primary list's namespace.
			ComplexType primaryList = session.Model.GetModelItemsByName<ComplexType>("ListSetting", loadStateData.PrimaryList.Namespace.ToString()).FirstOrDefault();

			if (primaryList != null)
			{
				// The first references inheriting from Server, Site and List under
				// urn:SourceCode/SharePoint stand for the service instance, the site and the list.
				TypeRef primaryServiceInstanceTypeRef = (from x in primaryList.References.OfType<TypeRef>()
														 where x.IsInheritedFrom("Server", "urn:SourceCode/SharePoint")
														 select x).FirstOrDefault();

				TypeRef primarySiteTypeRef = (from x in primaryList.References.OfType<TypeRef>()
											  where x.IsInheritedFrom("Site", "urn:SourceCode/SharePoint")
											  select x).FirstOrDefault();

				TypeRef primaryListTypeRef = (from x in primaryList.References.OfType<TypeRef>()
											  where x.IsInheritedFrom("List", "urn:SourceCode/SharePoint")
											  select x).FirstOrDefault();

				using (IModelChangeset changeset = session.Model.CreateChangeset("Refactor primary SharePoint list"))
				{
					// Server and site are renamed only when both references were found.
					if (primaryServiceInstanceTypeRef != null && primarySiteTypeRef != null)
					{
						// Comparisons ignore case, so a name that differs only in case is not
						// rewritten and does not count as a difference.
						if (!primaryServiceInstanceTypeRef.Name.Equals(loadStateData.BaseUrl, StringComparison.OrdinalIgnoreCase))
						{
							primaryServiceInstanceTypeRef.Name = loadStateData.BaseUrl;
							hasDifferences = true;
						}

						// The site name is unescaped first, so "My%20Site" is compared and stored
						// as "My Site".
						string siteName = Uri.UnescapeDataString(loadStateData.SiteName);

						if (!primarySiteTypeRef.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase))
						{
							primarySiteTypeRef.Name = siteName;
							hasDifferences = true;
						}
					}

					if (primaryListTypeRef != null && !primaryListTypeRef.Name.Equals(loadStateData.ListName, StringComparison.OrdinalIgnoreCase))
					{
						primaryListTypeRef.Name = loadStateData.ListName;
						hasDifferences = true;
					}

					if (primaryListTypeRef != null && !primaryListTypeRef.Namespace.Equals(newListNamespace, StringComparison.OrdinalIgnoreCase))
					{
						primaryListTypeRef.Namespace = newListNamespace;
						hasDifferences = true;
					}

					// Commits even when nothing changed.
					changeset.Commit();
				}

				// IsPrimaryList is set to the primary list's namespace only after a real rename.
				if (hasDifferences)
					session.Model.ModelProperties["IsPrimaryList"] = primaryList.Namespace;
			}
		}

		/// <summary>
		/// Refactor the model but ONLY the SharePoint artifacts and NOT the SmartObjects/Forms. You'll have to redeploy it.
		/// </summary>
		public static void RefactorSharePointArtifactsOnly(LoadStateData loadStateData, Session session)
		{
			// Both names come from the same display-name conversion: the package name from the old
			// root web URL, and the destination name from the new root site URL.
			string packageServiceInstanceName = ServiceInstanceArtifactNaming.GetNameFromDisplay(ServiceInstanceArtifactNaming.GenerateInstanceDisplayName(loadStateData.OldRootWebUrl));
			string destinationServiceInstanceName = ServiceInstanceArtifactNaming.GetNameFromDisplay(ServiceInstanceArtifactNaming.GenerateInstanceDisplayName(loadStateData.RootSiteUrl));

			if (loadStateData.PrimaryList == null)
				throw new Exception(Resources.error_IsPrimaryListNotFound);

			ComplexType primaryPackageList = session.Model.GetModelItemsByName<ComplexType>("ListSetting", loadStateData.PrimaryList.Namespace.ToString()).FirstOrDefault();

			if (primaryPackageList != null)
			{
				TypeRef primaryPackageListRef = (from r in primaryPackageList.References.OfType<TypeRef>()
												 where r.IsSmartObjectServiceInstance()
												 select r).FirstOrDefault();

				foreach (ComplexType listSetting in from m in session.Model.Members.OfType<ComplexType>()
													where m.IsListSetting()
													select m)
				{
					FormalNamespace listSettingFormalNamespace = FormalNamespace.Parse(listSetting.Namespace);
					// The suffix is whatever follows the first packageServiceInstanceName.Length
					// characters. For example, with package name "Inst" and object name "Inst_2",
					// the suffix is "_2", which gives "Inst_2" and the destination name plus "_2".
					// An object name no longer than the package name gives an empty suffix.
					string listSettingFormalNamespaceSuffix = listSettingFormalNamespace.ObjectName.Length > packageServiceInstanceName.Length ? listSettingFormalNamespace.ObjectName.Substring(packageServiceInstanceName.Length) : "";
					string listSettingPackageServiceInstanceName = packageServiceInstanceName + listSettingFormalNamespaceSuffix;
					string listSettingDestinationServiceInstanceName = destinationServiceInstanceName + listSettingFormalNamespaceSuffix;

					// Each list setting gets its own changeset, committed at the end of its loop
					// pass.
					using (IModelChangeset changeset = session.Model.CreateChangeset("RefactorPackageForFieldRefNames: " + listSetting.Id))
					{
						//Fix up the ListSetting formalnamespace
						if (listSettingFormalNamespace.ObjectName != null && listSettingFormalNamespace.ObjectName.Equals(listSettingPackageServiceInstanceName))
						{
							FormalNamespace listsettingnamespace = new FormalNamespace(listSettingFormalNamespace.RootNamespace, listSettingDestinationServiceInstanceName);
							listSetting.Namespace = listsettingnamespace.ToString();
						}

						Reference soReference = listSetting.GetReference();
						// The fields type is the list-setting-field type that holds a complex
						// reference to this list setting. It may be null, and then no field
						// properties are renamed.
						ComplexType listSettingFields = listSetting.Model.Members.OfType<ComplexType>().Where(m => m.References.OfType<ComplexReference>().Any(r => r.TypeReference == soReference)).Where(m => m.IsListSettingField()).FirstOrDefault();

						//Fix up the ListSetting model property content to the SharePoint list level
						foreach (RefBase reference in listSetting.References)
						{
							// Each property reference is compared with the property the session
							// holds. When the values differ, the reference takes the session's
							// value and matching field properties are renamed.
							if (reference is PropertyRef)
							{
								PropertyRef listSettingProperty = (PropertyRef)reference;
								Property actualListSettingProperty = session.GetItem(GetItemOptions.Create(listSettingProperty)).Result as Property;

								if (actualListSettingProperty != null)
								{
									// A recorded change to Value supplies the old value; without
									// one, the reference's own value is used.
									PropertyChangeInstruction changed = listSettingProperty.GetChanges().OfType<PropertyChangeInstruction>().Where(c => c.PropertyName.Equals("Value")).FirstOrDefault();

									if (changed != null)
									{
										string oldValue = null;
										string currentValue = actualListSettingProperty.Value.GetValueRefFromReference().Value.ToString();

										if (changed.OldValue != null)
											oldValue = ((ValueRef)changed.OldValue).GetValueRefFromReference().Value.ToString();

										// With no old value recorded, the value is still copied,
										// but no field name equals null, so no field property is
										// renamed.
										if (oldValue == null || !oldValue.Equals(currentValue.ToString()))
										{
											listSettingProperty.Value = actualListSettingProperty.Value;

											if (listSettingFields != null)
											{
												// Field properties named like the old value,
												// ignoring case, take the new value as their name.
												// For example, old "Title" and current "Heading"
												// rename a field called "title" to "Heading".
												IEnumerable<Property> fieldProperties = listSettingFields.FindItems<Property>(fp => fp.Name.Equals(oldValue, StringComparison.OrdinalIgnoreCase));

												foreach (Property fieldProperty in fieldProperties)
													fieldProperty.Name = currentValue;
											}
										}
									}
									else
									{
										string oldValue = listSettingProperty.Value.GetValueRefFromReference().Value.ToString();
										string currentValue = actualListSettingProperty.Value.GetValueRefFromReference().Value.ToString();

										if (!oldValue.Equals(currentValue.ToString()))
										{
											listSettingProperty.Value = actualListSettingProperty.Value;

											if (listSettingFields != null)
											{
												IEnumerable<Property> fieldProperties = listSettingFields.FindItems<Property>(fp => fp.Name.Equals(oldValue, StringComparison.OrdinalIgnoreCase));

												foreach (Property fieldProperty in fieldProperties)
													fieldProperty.Name = currentValue;
											}
										}
									}
								}
							}
							else if (reference is TypeRef)
							{
								TypeRef refItem = (TypeRef)reference;

								// Only references to SmartObject service instances are handled
								// here.
								if (refItem.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects"))
								{
									// Matched case-sensitively against the package name plus
									// suffix.
									if (refItem.Name.Equals(listSettingPackageServiceInstanceName))
									{
										refItem.Name = listSettingDestinationServiceInstanceName;

										// After the rename, each item with the new name that is
										// the target of a property reference has that reference's
										// value replaced by the local property's value, when that
										// value is a ValueRef.
										foreach (TypedItemRefBase reference2 in session.Model.GetModelItemsByName<TypedItemRefBase>(refItem.Name, refItem.Namespace))
										{
											if (reference2.ParentItem is PropertyRef && ((PropertyRef)reference2.ParentItem).Target.Equals(reference2))
											{
												PropertyRef propRef = (PropertyRef)reference2.ParentItem;
												Property property = session.GetItem(GetItemOptions.CreateInclude(propRef, GetOptionFlags.Local)).Result as Property;

												if (property != null)
												{
													if (property.Value != null)
													{
														if (property.Value is ValueRef)
														{
															propRef.Value = property.Value;
														}
													}
												}
											}
										}
									}

									//Fix up model service instances referenced that are not for our list settings. The primary package list setting gets done already
									if (!packageServiceInstanceName.Equals(destinationServiceInstanceName, StringComparison.OrdinalIgnoreCase))
									{
										foreach (TypedItemRefBase modelServiceInstance in session.Model.OfType<TypedItemRefBase>().Where(m => !m.IsListSetting()))
										{
											// A candidate name contains "_Management_", contains
											// the package name in any case, and is not already the
											// destination name.
											if (modelServiceInstance.Name.Contains("_Management_") && modelServiceInstance.Name.IndexOf(listSettingPackageServiceInstanceName, StringComparison.OrdinalIgnoreCase) > -1 && !modelServiceInstance.Name.Equals(listSettingDestinationServiceInstanceName, StringComparison.OrdinalIgnoreCase))
											{
												if (modelServiceInstance.Name.Equals(listSettingPackageServiceInstanceName, StringComparison.OrdinalIgnoreCase))
												{
													modelServiceInstance.Name = listSettingDestinationServiceInstanceName;
												}
												else
												{
													//Try to replace the part of the service instance name that is the old instance name with the new service instance name.
													int foundIndex = modelServiceInstance.Name.IndexOf(listSettingPackageServiceInstanceName, StringComparison.OrdinalIgnoreCase);
													// The first occurrence of the package name is
													// swapped for the destination name. For example,
													// with "OldInst" and "NewInst",
													// "OldInst_Management_Tasks" becomes
													// "NewInst_Management_Tasks".
													string newServiceInstanceName = modelServiceInstance.Name.Remove(foundIndex, listSettingPackageServiceInstanceName.Length).Insert(foundIndex, listSettingDestinationServiceInstanceName);

													if (!modelServiceInstance.Name.Equals(newServiceInstanceName, StringComparison.OrdinalIgnoreCase))
													{
														// The name itself is not assigned here. Instead the
														// item is compared, and when a SmartObject reference
														// with the new name exists, both go to
														// ResolveResultToUseTarget.
														ComparisonResult compareResult = session.Compare(modelServiceInstance);
														TypedItemRefBase refBase = session.FindItems(QueryItemOptions.Create(new TypeRef(newServiceInstanceName, "urn:SourceCode/SmartObjects/SmartObject"))).Result.FirstOrDefault();

														if (refBase != null)
															ResolveResultToUseTarget(session, compareResult, refBase);
													}
												}
											}
										}
									}
								}
							}
						}

						changeset.Commit();
					}
				}
			}
		}

		public void BeginRefactorModel(ServiceInstance service)
		{
			// These use ToString, so a null property value throws NullReferenceException here
			// instead of giving null as the casts elsewhere do.
			string path = service.ServiceObjects[0].Properties["k2_Int_Result"].Value.ToString();
			string sessionid = service.ServiceObjects[0].Properties["SessionID"].Value.ToString();

			using (PackageDeploymentManager deployment = new PackageDeploymentManager())
			using (IDisposable connection = deployment.CreateConnection())
			{
				deployment.Connection.ResumeSession(ConnectionString, sessionid);

				string siteUrl = (string)service.ServiceObjects[0].Properties["SiteURL"].Value;
				string siteName = (string)service.ServiceObjects[0].Properties["SiteName"].Value;
				string listName = (string)service.ServiceObjects[0].Properties["ListName"].Value;
				string listGUID = (string)service.ServiceObjects[0].Properties["ListID"].Value;
				// Sends a BeginRefactorModelState for the site and list, in the same resume, send
				// and disconnect order as the method above.
				SyncState bc = new BeginRefactorModelState(siteUrl, siteName, listName, listGUID);
				AsyncWaitHandle handle = deployment.Send(path, bc);

				deployment.Connection.DisconnectSession();
			}
		}


	}
}
