using System;
using System.Collections.Generic;
using System.Linq;

using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Collections;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Services;
using SourceCode.PersistableObjects.Dom;
using SourceCode.Runtime.Services;


namespace SourceCode.Runtime.Services.PersistableObjects
{
	/// <summary>
	/// Represents the base abstract type that customizes the behaviour of the
	/// <see cref="PoExtenderControllerBase"/> class. All PO Type implementations must
	/// inherit from this class to implement their custom behaviour.
	/// </summary>
	public class PoExtenderBase : IPoExtender
	{
		/// <summary>
		/// Gets the base types supported by this service. You must override this method
		/// and return the metadata definitions for your purposed type.
		/// </summary>
		/// <value>
		/// A <see cref="ComplexType"/> containing the metadata of the PO Type as a whole. 
		/// </value>
		public IEnumerable<ComplexType> BaseTypes
		{
			// A new array and a new type are built on every read, so callers get fresh instances
			// each time.
			get { return new[] { CreateBaseComplexType() }; }
		}

		/// <summary>
		/// Called just before the shred context pushes its own namespace and we begin to visit the object.
		/// </summary>
		/// <param name="context">The shred context.</param>
		/// <param name="obj">The object.</param>
		/// <param name="getOptions">The requesting get options.</param>
		public void BeforeShredChildren(PoShredContext context, PoObject obj, GetItemOptions getOptions)
		{
			// The namespace is pushed here and popped in GetShredInformation, so the two calls
			// must always come in pairs for each object, or the shred context's namespace stack
			// becomes unbalanced.
			context.PushNamespace(OnCreateNamespace(context.CurrentNamespace, obj, getOptions));
			OnBeforeShredChildren(context, obj, getOptions);
		}

		protected virtual void OnBeforeShredChildren(PoShredContext context, PoObject obj, GetItemOptions getOptions)
		{
		}

		protected virtual FormalNamespace OnCreateNamespace(FormalNamespace formalNamespace, PoObject obj, GetItemOptions getOptions)
		{
			 return formalNamespace;
		}

		/// <summary>
		/// Externally shreds the specified object and type, returning any child types that require auto-resolution.
		/// </summary>
		/// <param name="obj">The object to shred.</param>
		/// <param name="getOptions">Options desribing the actual get operation of this type. You should check for
		/// its <see cref="AutoCache"/> value for caching where appropriate.</param>
		public PoShredInformation GetShredInformation(PoShredContext context, PoObject obj, GetItemOptions getOptions)
		{
			// Shredding runs against the type from CreateBaseType, so an override of it should
			// stay consistent with CreateBaseComplexType.
			var information = new PoShredInformation(context, obj, getOptions);

			Shred(information, information.CreateTypeRef(CreateBaseType()));

			// Pops the namespace pushed in BeforeShredChildren. This is skipped if Shred throws.
			context.PopNamespace();

			return information;
		}

		protected virtual void Shred(PoShredInformation information, TypeRef typeRef)
		{
		}

		/// <summary>
		/// Called whenever starting and finishing a Save or Load operation. 
		/// You can use this to make changes to the object. 
		/// </summary>
		/// <param name="alterInfo">Information about the object being altered.</param>
		public virtual void Alter(PoAlterInformation alterInfo)
		{
		}

		/// <summary>
		/// Creates the base type that the SQM Context will use to perform its discovery operation.
		/// Override with your own PO type if desired.
		/// </summary>
		protected virtual TypeRef CreateBaseType()
		{
			return new TypeRef("PersistableObject", "urn:SourceCode/ComponentModel", (TypeRef)null);
		}

		/// <summary>
		/// Creates base complex type that the SQM Context will use to perform its discovery operation.
		/// Override with your own PO type if desired.
		/// </summary>
		protected virtual ComplexType CreateBaseComplexType()
		{
			// The default type can be bound to instances and instantiated; overrides that drop
			// these flags change how the type is discovered.
			return new ComplexType("PersistableObject", "urn:SourceCode/ComponentModel", (TypeRef)null) { Flags = ComplexTypeFlags.BindInstances | ComplexTypeFlags.Instantiable };
		}
	}
}
