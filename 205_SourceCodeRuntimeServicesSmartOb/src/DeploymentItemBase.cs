/*
 * Provides the shared base for per-kind deployment handlers. Each handler holds a RuntimeService
 * and a DeploymentItemType, both fixed at construction, and reaches the server data layer through
 * RuntimeService.ServerLayer. Subclasses must supply Find and GetItem. The other operations are
 * virtual with neutral defaults (a success result, an empty sequence, null or no action) that a
 * kind overrides when it supports them. The lookup helpers share one pattern: find the matching
 * owning types, read each with the needed members, then filter members by wildcard name and
 * namespace comparison, yielding lazily so no query runs until the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SourceCode.ComponentModel.Services;
using SourceCode.ComponentModel;

namespace SourceCode.Runtime.Services.SmartObjects
{
	internal abstract class DeploymentItemBase
	{
		private readonly DeploymentItemType _deploymentItemType;
		private readonly RuntimeService _runtimeService;

		public abstract IEnumerable<TypeRef> Find(TypeRef typeRef);
		public abstract ComplexType GetItem(GetItemOptions getOptions);

		/// <summary>
		/// Rejects a null runtime service so that ServerLayer and the lookup helpers can
		/// dereference it without further checks; the item type is stored as given.
		/// </summary>
		public DeploymentItemBase(RuntimeService runtimeService, DeploymentItemType deploymentItemType)
		{
			if (runtimeService == null)
				throw new ArgumentNullException("runtimeService");
		
			_runtimeService = runtimeService;
			_deploymentItemType = deploymentItemType;
		}
		
		public DeploymentItemType DeploymentItemType
		{
			get { return _deploymentItemType; }
		}

		public RuntimeService RuntimeService
		{
			get { return _runtimeService; }
		}

		public IDataService ServerLayer
		{
			get { return _runtimeService.ServerLayer; }
		}
		
		/// <summary>
		/// The default deploy reports success without reading the stream or the type, so kinds with
		/// nothing to deploy need not override it.
		/// </summary>
		public virtual DeploymentResult DeployItem(IQueryContext queryContext, Stream stream, ComplexType complexType)
		{
			return new DeploymentResult(DeploymentResultStatus.Success);
		}

		public virtual IEnumerable<TypeRef> FindUsingCurrentItem(TypeRef typeRef)
		{
			yield break;
		}

		/// <summary>
		/// Expects options.Item to be a MethodRef; because this is an iterator, a wrong reference
		/// type only fails the cast once enumeration starts.
		/// </summary>
		public virtual IEnumerable<MemberRefBase> FindMethods(QueryItemOptions options)
		{
			MethodRef methodRef = (MethodRef)options.Item;

			// Finds the parent types matching the method's owning type, then reads each one with
			// its methods to collect the matching ones.
			IEnumerable<TypedItemRefBase> result =  this.RuntimeService.FindItems(QueryItemOptions.CreateInclude(methodRef.FindParentTargetOfType<TypeRef>(), options.IncludeFlags)).Result;
			foreach(TypedItemRefBase typeRef in result)
			{
				// Each matching type is read again with Methods included; .Result blocks until the
				// query finishes, and a result that is not a ComplexType ends the whole
				// enumeration with an exception.
				ComplexType complexItem = ServerLayer.QueryContext.GetItem(GetItemOptions.CreateInclude(typeRef, GetOptionFlags.Methods)).Result as ComplexType;
				if (complexItem == null)
				{
					throw new InvalidOperationException("complexItem");
				}

				// A method matches on name and namespace through FindMembers, and on return type
				// when both return types are null or their wildcard comparison succeeds.
				IEnumerable<Method> methods = complexItem.FindMembers<Method>(methodRef.Name, methodRef.Namespace).Where(m => (m.ReturnType == null && methodRef.ReturnType == null) || m.ReturnType.WildcardCompare(methodRef.ReturnType));
				
				foreach (Method method in methods)
					yield return (MethodRef)method;
			}
		}

		public virtual IEnumerable<MemberRefBase> FindProperties(QueryItemOptions options)
		{
			PropertyRef propertyRef = (PropertyRef)options.Item;

			// Unlike FindMethods, the owning types are found through the server layer's query
			// context rather than through the runtime service.
			IEnumerable<TypedItemRefBase> result = ServerLayer.QueryContext.FindItems(QueryItemOptions.CreateInclude(propertyRef.FindParentTargetOfType<TypeRef>(), options.IncludeFlags)).Result;
			// The property's value reference, when present, narrows the member filter below.
			ValueRef valRef = propertyRef.Value.GetValueRefFromReference();

			foreach (TypedItemRefBase typeRef in result)
			{
				// Reads the type with its properties first, and with its methods too only when the
				// first result is not a ComplexType.
				ComplexType complexItem = ServerLayer.QueryContext.GetItem(GetItemOptions.CreateInclude(typeRef, GetOptionFlags.Properties)).Result as ComplexType
					?? ServerLayer.QueryContext.GetItem(GetItemOptions.CreateInclude(typeRef, GetOptionFlags.Properties | GetOptionFlags.Methods)).Result as ComplexType;

				if (complexItem == null)
				{
					throw new NullReferenceException("complexItem");
				}
				// A property matches by wildcard name and namespace. Its value is checked only
				// when the query carries a value reference and the property has a value; in that
				// case the value must be a ValueRef whose reference wildcard-matches. For example,
				// a query with no value reference matches every property whose name and namespace
				// fit.
				IEnumerable<Property> properties = complexItem.Members.Where(m => m is Property && m.Name.WildcardCompare(propertyRef.Name) && m.Namespace.WildcardCompare(propertyRef.Namespace) && (valRef == null || ((Property)m).Value == null || (((Property)m).Value is ValueRef && ((Property)m).Value.GetValueRefFromReference().WildcardCompare(valRef)))).Select(m => m as Property);

				foreach (Property property in properties)
					yield return (PropertyRef)property;
			}
		}

		/// <summary>
		/// Reads the item itself and yields each TypeRef among its members whose name and namespace
		/// wildcard-match the item's own; a null result yields nothing.
		/// </summary>
		public virtual IEnumerable<TypeRef> FindReferences(TypeRef itemRef)
		{
			FormalNamespace fns = FormalNamespace.Parse(itemRef.Namespace);
			ComplexType complexItem = (ComplexType)ServerLayer.QueryContext.GetItem(GetItemOptions.Create(itemRef)).Result;

			if (complexItem != null)
			{
				foreach (TypeRef referencedItem in complexItem.Members.FindItems<TypeRef>(i => i.Name.WildcardCompare(itemRef.Name) && i.Namespace.WildcardCompare(itemRef.Namespace)))
				{
					yield return referencedItem;
				}
			}
		}

		public virtual Stream GetItemDefinition(TypeRef typeRef)
		{
			return null;
		}

		public virtual PropertyRef GetPropertyRef(Guid guid)
		{
			return null;
		}
		
		public virtual PropertyRef GetPropertyRef(Guid guid, TypeRef targetTypeRef)
		{
			return null;
		}

		public virtual void Package(IPackageContext context)
		{

		}
	}
}
