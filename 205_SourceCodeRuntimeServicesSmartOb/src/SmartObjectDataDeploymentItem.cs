/*
 * Exposes the row data of each data-deployable smart object as its own deployment item named
 * "<name> Data", so a smart object "Customer" becomes "Customer Data". GetItemDefinition and
 * GetComplexItem read rows through ServerLayer into a DataTable named after the smart object and
 * serialize it. DeployItem deserializes such a stream and inserts the rows into the smart object
 * reached through the item's SmartObject reference. Smart objects reported empty get no data item:
 * Find skips them and GetItem returns null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Composition;
using SourceCode.ComponentModel.Common;
using SourceCode.ComponentModel.Design.Services;
using SourceCode.ComponentModel.Services;
using SourceCode.Data;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Logging;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Configuration;
using SourceCode.SmartObjects.DesignItems;
using SourceCode.SmartObjects.Packaging;
using SourceCode.SmartObjects.ServiceBroker.Design;

namespace SourceCode.Runtime.Services.SmartObjects
{
	internal class SmartObjectDataDeploymentItem : DeploymentItemBase
	{
		public SmartObjectDataDeploymentItem(RuntimeService runtimeService)
			: base(runtimeService, DeploymentItemType.SmartObjectData)
		{

		}

		/// <summary>
		/// When the target smart object cannot be located, the method returns a Fail result naming
		/// it instead of throwing; the reference checked is the one GetComplexItem adds.
		/// </summary>
		public override DeploymentResult DeployItem(IQueryContext queryContext, Stream stream, ComplexType complexType)
		{
			var smartObjectRef = complexType.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("SmartObject", Namespaces.SmartObjects)).FirstOrDefault();

			if (smartObjectRef == null)
			{
				return new DeploymentResult(DeploymentResultStatus.Fail, string.Format(Resources.ErrorDataCannotBeDeployedSmartObjectCannotBeFound, complexType.Name));
			}

			var smartObject = ServerLayer.GetSmartObject(smartObjectRef.Name);
			if (smartObject == null)
			{
				return new DeploymentResult(DeploymentResultStatus.Fail, string.Format(Resources.ErrorDataCannotBeDeployedSmartObjectCannotBeFound, smartObjectRef.Name));
			}

			// The reader is created over the deserialized table, which is disposed only after
			// InsertSmartBoxData returns.
			using (DataTable dataTable = stream.DeserializeDataTable())
			{
				ServerLayer.InsertSmartBoxData(smartObject, dataTable.CreateDataReader());
			}
			return new DeploymentResult(DeploymentResultStatus.Success);
		}

		public override IEnumerable<TypeRef> Find(TypeRef typeRef)
		{
			var parsedNamespace = FormalNamespace.Parse(typeRef.Namespace);
			var smartObjectName = parsedNamespace.ObjectName;
			var baseTypeRef = new TypeRef("SmartObjectData", Namespaces.SmartObjects);

			//get all SO's and filter by base type if no namespace is specified.
			if (string.IsNullOrEmpty(smartObjectName) || smartObjectName.Contains("*"))
			{
				//get all data enabled service objects
				var serviceObjects = ServerLayer.GetDataDeployableSmartObjects();
				foreach (var serviceObject in serviceObjects)
				{
					//#2 string check if wildcard.
					if (string.IsNullOrEmpty(smartObjectName) || serviceObject.Name.WildcardCompare(smartObjectName))
					{
						// Empty smart objects are skipped here and in the single lookup below, in
						// line with GetItem returning null for them.
						if (serviceObject.IsEmpty)
						{
							continue;
						}
						TypeRef retValue = new TypeRef(string.Format("{0} {1}", serviceObject.Name, "Data"), Namespaces.GetSmartObjectDataNamespace(serviceObject.Name), baseTypeRef);
						retValue.DisplayName = string.Format("{0} {1}", serviceObject.DisplayName, "Data");
						yield return retValue;
					}
				}
			}
			else
			{
				var serviceInstance = ServerLayer.GetDataDeployableSmartObject(smartObjectName);
				if (serviceInstance != null)
				{
					if (serviceInstance != null && serviceInstance.IsEmpty)
					{
						yield break;
					}
					TypeRef retvalue = new TypeRef(string.Format("{0} {1}", serviceInstance.Name, "Data"), Namespaces.GetSmartObjectDataNamespace(serviceInstance.Name), baseTypeRef);
					// Unlike the wildcard branch, the display name here is read from the
					// underlying smart object's metadata through a ClientSmartObject cast.
					retvalue.DisplayName = string.Format("{0} {1}", ((ClientSmartObject)serviceInstance).SmartObject.Metadata.DisplayName, "Data");
					yield return retvalue;
				}
			}
		}

		public override ComplexType GetItem(GetItemOptions getOptions)
		{
			var smartObjectTypeRef = ((TypeRef)getOptions.Item);
			// The smart object name comes from the namespace rather than from the TypeRef's name,
			// which carries the " Data" suffix.
			var smartObjectName = FormalNamespace.Parse(smartObjectTypeRef.Namespace).ObjectName;
			var smartObject = ServerLayer.GetDataDeployableSmartObject(smartObjectName);

			if (smartObject == null || (smartObject != null && smartObject.IsEmpty))
			{
				return null;
			}

			return GetComplexItem(getOptions, smartObject);
		}

		public override Stream GetItemDefinition(TypeRef typeRef)
		{
			var typedRef = (TypedItemRefBase)typeRef;
			var smartObjectName = FormalNamespace.Parse(typedRef.Namespace).ObjectName;
			var smartObject = ServerLayer.GetDataDeployableSmartObject(smartObjectName);

			if (smartObject == null)
			{
				return null;
			}

			// Returns null when the smart object or its data reader is missing; otherwise the
			// caller gets the serialized table stream.
			var dataReader = ServerLayer.GetDataForSmartObject(smartObject);
			if (dataReader == null)
			{
				return null;
			}

			// All rows are loaded into memory before serialization.
			var dataTable = new DataTable();
			dataTable.Load(dataReader);
			dataTable.TableName = smartObject.Name;

			return dataTable.SerializeDataTable();
		}

		private ComplexType GetComplexItem(GetItemOptions getOptions, ISmartObject smartObject)
		{
			// Null and empty smart objects yield no item.
			if (smartObject == null || (smartObject != null && smartObject.IsEmpty))
			{
				return null;
			}
			//If smartobject is empty then return null

			//create ct
			ComplexType dataCt = new ComplexType(string.Format("{0} {1}", smartObject.Name, "Data"), Namespaces.GetSmartObjectDataNamespace(smartObject.Name), new TypeRef("SmartObjectData", Namespaces.SmartObjects));
			dataCt.DisplayName = string.Format("{0} {1}", smartObject.DisplayName, "Data");

			if (getOptions.Contains(GetOptionFlags.References))
			{
				var smartObjectTypeRef = new TypeRef(smartObject.Name, Namespaces.SmartObjects + "/SmartObject", new TypeRef("SmartObject", Namespaces.SmartObjects));
				// Private scope keeps the smart object reference tied to this data item.
				smartObjectTypeRef.Scope = MemberScope.Private;

				dataCt.AddReference(smartObjectTypeRef);
			}

			if (getOptions.Contains(GetOptionFlags.Definition))
			{
				// The hash is computed over the same DataTable serialization that
				// GetItemDefinition returns, so the recorded SHA describes that stream; when no
				// reader comes back, no Definition is set.
				using (var dataReader = ServerLayer.GetDataForSmartObject(smartObject))
				{
					if (dataReader != null)
					{
						DataTable dataTable = new DataTable();
						dataTable.Load(dataReader);
						dataTable.TableName = smartObject.Name;

						using (Stream ms = dataTable.SerializeDataTable())
						{
							FormalNamespace fileDefinitionNamespace = new FormalNamespace(new FormalNamespace(dataCt.Namespace, dataCt.Name), "FileDefinitions");
							dataCt.Definition = new FileItem(dataCt.Name, fileDefinitionNamespace.ToString(), ms.ComputeSHA());
						}
					}
				}
			}

			// Unlike service instances, data items are always flagged Serializable.
			dataCt.Flags |= ComplexTypeFlags.Serializable;
			return dataCt;
		}
	}
}
