/*
 * Deploys SmartObject data rows and lists or fetches them as deployment items, with every server
 * call going through ServerLayer. DeployItem reads a data table from the stream, finds the
 * SmartObject named by the table, and replaces that object's data with the table's rows. Find
 * turns a possibly wildcarded type reference into data-row type references, either by listing
 * data-deployable SmartObjects or by running a read. GetItem and GetItemDefinition share one path:
 * parse the SmartObject name from the namespace, take the serialized input data from the type
 * name, and execute a read.
 */
using SourceCode.Runtime.Services.Extensions;
using SourceCode.Framework.Utilities;
using SourceCode.IO;
using SourceCode.SmartObjects.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mo=SourceCode.Runtime.Services.SmartObjects.ClientExtensions;
using In=SourceCode.Runtime.Services.SmartObjects;
 
namespace SourceCode.Runtime.Services.SmartObjects
{
	internal class SmartObjectDataRowDeploymentItem : DeploymentItemBase
	{
		public SmartObjectDataRowDeploymentItem(RuntimeService runtimeService)
			: base(runtimeService,
				DeploymentItemType.SmartObjectDataRow)
		{
		}

		public override ComponentModel.DeploymentResult DeployItem(ComponentModel.Services.IQueryContext queryContext, Stream stream, ComponentModel.ComplexType complexType)
		{
			// The table name carries the SmartObject name, so the lookup below depends on it.
			var dataTable = stream.DeserializeDataTable();

			var smartObject = ServerLayer.GetSmartObject(dataTable.TableName);
			
			// A missing SmartObject gives a Fail result naming the table, and no data is replaced.
			if (smartObject == null)
			{
				return new ComponentModel.DeploymentResult(ComponentModel.DeploymentResultStatus.Fail,
															string.Format(Resources.ErrorDataCannotBeDeployedSmartObjectCannotBeFound,
																		dataTable.TableName));
			}

			ServerLayer.ReplaceSmartObjectData(smartObject, dataTable.CreateDataReader());

			return new ComponentModel.DeploymentResult(ComponentModel.DeploymentResultStatus.Success);
		}

		public override IEnumerable<ComponentModel.TypeRef> Find(ComponentModel.TypeRef typeRef)
		{
			// The namespace's object name is the SmartObject name, and the type name is its
			// serialized input data.
			var formalNamspace = ComponentModel.FormalNamespace.Parse(typeRef.Namespace);
			var smartObjectName = formalNamspace.ObjectName;
			var dataTableXml = typeRef.Name;

			// This branch runs when the object name is empty or holds '*', or when the whole
			// namespace is "*".
			if (string.IsNullOrEmpty(smartObjectName) || smartObjectName.Contains("*") || typeRef.Namespace.IsEqual("*"))
			{
				foreach (var smartObject in ServerLayer.GetDataDeployableSmartObjects())
				{
					// An empty name matches every data-deployable SmartObject; otherwise the name
					// is matched as a wildcard pattern.
					if (string.IsNullOrEmpty(smartObjectName) || smartObject.Name.WildcardCompare(smartObjectName))
					{
						// One source object can yield several SmartObjects, and each becomes its
						// own TypeRef, namespaced by its own name.
						var smartObjects = ServerLayer.GetMethodReturnSmartObjects(smartObject);

						foreach (var getSmartObject in smartObjects)
						{
							var xml = ServerLayer.SerializeSmartObjectInputData(getSmartObject);

							yield return new ComponentModel.TypeRef(xml, Namespaces.GetSmartObjectDataRowNamespace(getSmartObject.Name), new ComponentModel.TypeRef("SmartObjectDataRow", "urn:SourceCode/SmartObjects"));
						}
					}
				}

				yield break;
			}

			// Here the object name is exact but the data part is empty or wildcarded, so each
			// candidate's serialized input data is matched against the pattern.
			if (string.IsNullOrEmpty(dataTableXml) || dataTableXml.Contains("*"))
			{
				var smartObject = ServerLayer.GetDataDeployableSmartObject(smartObjectName);

				if (smartObject == null)
				{
					yield break;
				}

				var smartObjects = ServerLayer.GetMethodReturnSmartObjects(smartObject);

				foreach (var getSmartObject in smartObjects)
				{
					var xml = ServerLayer.SerializeSmartObjectInputData(getSmartObject);

					if (xml.WildcardCompare(dataTableXml))
					{
						yield return new ComponentModel.TypeRef(xml, Namespaces.GetSmartObjectDataRowNamespace(getSmartObject.Name), new ComponentModel.TypeRef("SmartObjectDataRow", "urn:SourceCode/SmartObjects"));
					}
				}

				yield break;
			}

			// With both parts exact, a read is executed, and a null result yields nothing.
			var executedSmartObject = ServerLayer.ExecuteReadOnSmartObject(smartObjectName, dataTableXml);

			if (executedSmartObject == null)
			{
				yield break;
			}

			var xml2 = ServerLayer.SerializeSmartObjectInputData(executedSmartObject);

			// The namespace comes from the requested name, not from the executed object's name.
			yield return new ComponentModel.TypeRef(xml2, Namespaces.GetSmartObjectDataRowNamespace(smartObjectName), new ComponentModel.TypeRef("SmartObjectDataRow", "urn:SourceCode/SmartObjects"));
		}

		public override ComponentModel.ComplexType GetItem(ComponentModel.GetItemOptions getOptions)
		{
			// A non-TypeRef item throws InvalidCastException at this cast.
			var typeRef = (ComponentModel.TypeRef)getOptions.Item;

			var smartObjectName = ComponentModel.FormalNamespace.Parse(typeRef.Namespace).ObjectName;

			var dataTableXml = typeRef.Name;

			// A null read result is passed on, and GetComplexItem returns null for it.
			var executedSmartObject = ServerLayer.ExecuteReadOnSmartObject(smartObjectName, dataTableXml);

			return GetComplexItem(executedSmartObject, getOptions);
		}

		public override Stream GetItemDefinition(ComponentModel.TypeRef typeRef)
		{
			var smartObjectName = ComponentModel.FormalNamespace.Parse(typeRef.Namespace).ObjectName;

			var dataTableXml = typeRef.Name;

			var executedSmartObject = ServerLayer.ExecuteReadOnSmartObject(smartObjectName, dataTableXml);

			if (executedSmartObject == null)
			{
				// A read that finds nothing gives null, not an empty stream.
				return null;
			}

			return executedSmartObject.GetItemDefinition();
		}

		public override ComponentModel.PropertyRef GetPropertyRef(Guid guid)
		{
			return null;
		}

		private ComponentModel.ComplexType GetComplexItem(In.ISmartObject executedSmartObject, ComponentModel.GetItemOptions getOptions)
		{
			if (executedSmartObject == null)
			{
				return null;
			}

			var complexItem = new ComponentModel.ComplexType(ServerLayer.SerializeSmartObjectInputData(executedSmartObject), Namespaces.GetSmartObjectDataRowNamespace(executedSmartObject.Name), new ComponentModel.TypeRef("SmartObjectDataRow", "urn:SourceCode/SmartObjects"));

			// The optional reference points back to the parent SmartObject by its name.
			if (getOptions.Contains(ComponentModel.GetOptionFlags.ComplexTypeReferences))
			{
				var reference = new ComponentModel.TypeRef(executedSmartObject.Name, "urn:SourceCode/SmartObjects/SmartObject",
															new ComponentModel.TypeRef("SmartObject", "urn:SourceCode/SmartObjects"));

				complexItem.AddReference(reference);
			}

			if (getOptions.Contains(ComponentModel.GetOptionFlags.Definition))
			{
				// The stream is disposed once it is hashed, and only the SHA is stored, under a
				// namespace that nests "FileDefinitions" beneath the item's namespace and name.
				using (var stream = executedSmartObject.GetItemDefinition())
				{
					var nmsOfFile = new ComponentModel.FormalNamespace(new ComponentModel.FormalNamespace(complexItem.Namespace, complexItem.Name), "FileDefinitions");
					complexItem.Definition = new ComponentModel.FileItem(complexItem.Name, nmsOfFile.ToString(), SHACalculator.ComputeSHA(stream));
				}
			}

			// Every returned item is marked Dynamic, whatever options were requested.
			complexItem.Flags |= ComplexTypeFlags.Dynamic;

			return complexItem;
		}
	}
}
