/*
 * Turns designer references to SmartObjects and their properties, methods, method inputs and
 * method returns into Item trees, using SmartObject definitions fetched through the Analyzer.
 * Resolve picks a path by ReferenceType. An object reference becomes an Item whose children are
 * its properties and methods, and each method carries its own input and return children.
 * Property-like references walk up the Parent chain to find the owning SmartObject, then match the
 * property by name. GetSmartObjectDetails and GetViewDefinition share the Analyzer's GuidLookup
 * and NameLookup caches, so Initialize must run before any lookup with a non-empty guid or name.
 */
namespace SourceCode.Forms.Utilities.Design
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using SourceCode.Forms.Authoring;
	using SourceCode.SmartObjects.Client;
	using SourceCode.SmartObjects.Management;

	/// <summary>
	/// The default internal SmartObject resolver.
	/// </summary>
	internal class SmartObjectResolver : IResolver, IDisposable
	{
		/// <summary>
		/// Gets or sets the analyzer.
		/// </summary>
		/// <value>The analyzer.</value>
		public Analyzer Analyzer { get; set; }

		/// <summary>
		/// Initializes the provider.
		/// </summary>
		public void Initialize(Analyzer analyzer)
		{
			// Every cache and provider lookup goes through this Analyzer; a lookup before
			// Initialize throws NullReferenceException once a non-empty guid or name reaches it.
			this.Analyzer = analyzer;
		}

		/// <summary>
		/// Resets the provider.
		/// </summary>
		public void Reset()
		{
		}

		/// <summary>
		/// Resolves the reference.
		/// </summary>
		/// <param name="reference">The reference.</param>
		/// <returns>Item.</returns>
		public Item Resolve(Reference reference)
		{
			Item item;
			// The three property-like types share one path and are told apart later in
			// ResolvePropertyCollection; every path may return null when nothing matches.
			if (reference.ReferenceType == ReferenceType.Object)
			{
				item = this.ResolveSmartObject(reference);
			}
			else if (reference.ReferenceType == ReferenceType.ObjectProperty || reference.ReferenceType == ReferenceType.ObjectMethodInput || reference.ReferenceType == ReferenceType.ObjectMethodReturn)
			{
				item = this.ResolveSmartObjectProperty(reference);
			}
			else if (reference.ReferenceType == ReferenceType.ObjectMethod)
			{
				item = this.ResolveSmartObjectMethod(reference);
			}
			else
			{
				// Any type outside the five returned by GetSupportedTypes throws here, with the
				// type name as the message.
				throw new NotSupportedException(reference.ReferenceType.ToString());
			}

			return item;
		}

		/// <summary>
		/// Gets the supported types.
		/// </summary>
		/// <returns>IEnumerable&lt;ReferenceTypeBase&gt;.</returns>
		public IEnumerable<ReferenceTypeBase> GetSupportedTypes()
		{
			// Keep this list in step with the branches in Resolve, since callers may route
			// references by it.
			return new[] { ReferenceType.Object, ReferenceType.ObjectProperty, ReferenceType.ObjectMethod, ReferenceType.ObjectMethodInput, ReferenceType.ObjectMethodReturn };
		}

		/// <summary>
		/// Resolves the SmartObject.
		/// </summary>
		/// <param name="reference">The reference.</param>
		/// <returns>Item.</returns>
		private Item ResolveSmartObject(Reference reference)
		{
			Item item = null;

			// The guid is tried first and the name only as a fallback; a null result leaves the
			// returned item null.
			SmartObject so = this.GetSmartObjectDetails(reference.Guid, reference.Name);
			if (so != null)
			{
				item = new Item
				       {
							Guid = so.Guid,
							Name = so.Name,
							DisplayName = so.Metadata.DisplayName,
							ReferenceType = ReferenceType.Object
				       };

				// Children are added with properties first, then methods, each method already
				// holding its input and return children.
				this.AddSmartPropertyItems(item.Children, so.Properties);
				this.AddSmartMethods(item.Children, so.AllMethods);
			}

			return item;
		}

		/// <summary>
		/// Resolves the property collection.
		/// </summary>
		/// <param name="details">The details.</param>
		/// <param name="objectMethod">The object method.</param>
		/// <param name="reference">The reference.</param>
		/// <returns>IEnumerable.</returns>
		private IEnumerable ResolvePropertyCollection(SmartObject details, Reference objectMethod, Reference reference)
		{
			IEnumerable collection = null;
			if (objectMethod != null)
			{
				// Method input.
				SmartMethodBase method = null;
				// The first method whose name matches exactly (ordinal, case-sensitive) wins.
				foreach (SmartMethodBase m in details.AllMethods)
				{
					if (m.Name.Equals(objectMethod.Name))
					{
						method = m;
						break;
					}
				}

				if (method != null)
				{
					// Only input and return references yield a collection, so an ObjectProperty
					// reference under a method parent resolves to null.
					collection = this.ResolvePropertyCollection(method, reference);
				}
			}
			else
			{
				// Object property.
				collection = details.Properties;
			}

			return collection;
		}

		/// <summary>
		/// Resolves the property collection.
		/// </summary>
		/// <param name="method">The method.</param>
		/// <param name="reference">The reference.</param>
		/// <returns>IEnumerable.</returns>
		private IEnumerable ResolvePropertyCollection(SmartMethodBase method, Reference reference)
		{
			IEnumerable collection = null;
			// Any other reference type returns null, which the caller treats as not found.
			if (reference.ReferenceType == ReferenceType.ObjectMethodInput)
			{
				collection = method.InputProperties;
			}
			else if (reference.ReferenceType == ReferenceType.ObjectMethodReturn)
			{
				collection = method.ReturnProperties;
			}

			return collection;
		}

		/// <summary>
		/// Resolves the SmartObject property
		/// </summary>
		/// <param name="reference">The SmartObject property</param>
		/// <returns>Item.</returns>
		private Item ResolveSmartObjectProperty(Reference reference)
		{
			Item item = null;

			// The owning SmartObject comes from one of four parent kinds: a method (through its
			// own parent), an object, a view's data source or an association property; any other
			// parent leaves the result null.
			Reference parent = reference.Parent;
			Reference so = null;
			Reference objectMethod = null;
			if (parent != null)
			{
				if (parent.ReferenceType == ReferenceType.ObjectMethod)
				{
					// Try for methods.
					objectMethod = parent;
					// A method parent with no parent of its own leaves so null and the result
					// null.
					so = parent.Parent;
				}
				else if (parent.ReferenceType == ReferenceType.Object)
				{
					// Try for properties.
					so = parent;
				}
				else if (parent.ReferenceType == ReferenceType.View)
				{
					// Try to get the SmartObject from the View
					View view = this.GetViewDefinition(parent.Guid, parent.Name);
					// A source ID that does not parse as a guid leaves so null; the synthetic
					// reference has no name, so only the guid path of GetSmartObjectDetails can
					// find it.
					if (view != null && view.Source != null && GuidHelper.TryParse(view.Source.SourceID, out var guid))
					{
						so = new Reference
						     {
							     ReferenceType = ReferenceType.Object,
							     Guid = guid
						     };
					}
				}
				else if (parent.ReferenceType == ReferenceType.ObjectDefinitionAssociationProperty && parent.Parent != null && parent.Parent.ReferenceType == ReferenceType.ObjectDefinitionAssociation)
				{
					// Try to get the SmartObject from the association
					so = new Reference
					     {
						     ReferenceType = ReferenceType.Object,
						     Guid = parent.Parent.Guid
					     };
				}

				// A reference whose parent matched none of the branches above resolves to null.
				if (so != null)
				{
					SmartObject details = this.GetSmartObjectDetails(so.Guid, so.Name);
					if (details != null)
					{
						IEnumerable collection = this.ResolvePropertyCollection(details, objectMethod, reference);
						if (collection != null)
						{
							// The loop does not break, so if several properties share the name the
							// last one wins.
							foreach (SmartProperty p in collection)
							{
								if (p.Name.Equals(reference.Name))
								{
									// Properties carry no guid, and the type is set to
									// ObjectProperty even for input and return references.
									item = new Item
									       {
										       Guid = Guid.Empty,
										       Name = p.Name,
										       DisplayName = p.Metadata.DisplayName,
										       ReferenceType = ReferenceType.ObjectProperty,
										       SubType = p.Type
									       };
								}
							}
						}
					}
				}
			}

			return item;
		}

		/// <summary>
		/// Resolves the SmartObject method
		/// </summary>
		/// <param name="reference">The SmartObject method</param>
		/// <returns>Item.</returns>
		private Item ResolveSmartObjectMethod(Reference reference)
		{
			Item item = null;

			Reference parent = reference.Parent;

			// Only a direct Object parent is handled; a method under any other parent resolves to
			// null.
			if (parent != null && parent.ReferenceType == ReferenceType.Object)
			{
				SmartObject so = this.GetSmartObjectDetails(parent.Guid, parent.Name);
				if (so != null)
				{
					foreach (SmartMethodBase m in so.AllMethods)
					{
						// The loop does not break, so the last method with the matching name
						// decides the result.
						if (m.Name.Equals(reference.Name))
						{
							item = this.GetNewSmartMethodItem(m);
							this.AddSmartMethodChildren(item.Children, m);
						}
					}
				}
			}

			return item;
		}

		/// <summary>
		/// Guid is not set here, so property items keep the Item default.
		/// </summary>
		private void AddSmartPropertyItems(ItemCollection items, SmartPropertyCollection properties)
		{
			foreach (SmartProperty o in properties)
			{
				Item item = new Item
				            {
					            Name = o.Name,
					            DisplayName = o.Metadata.DisplayName,
					            ReferenceType = ReferenceType.ObjectProperty,
					            SubType = o.Type
				            };
				items.Add(item);
			}
		}

		private void AddSmartMethods(ItemCollection items, List<SmartMethodBase> methods)
		{
			foreach (SmartMethodBase m in methods)
			{
				Item item = this.GetNewSmartMethodItem(m);
				this.AddSmartMethodChildren(item.Children, m);
				items.Add(item);
			}
		}

		private Item GetNewSmartMethodItem(SmartMethodBase method)
		{
			return new Item
			       {
				       Guid = Guid.Empty,
				       Name = method.Name,
				       DisplayName = method.Metadata.DisplayName,
				       ReferenceType = ReferenceType.ObjectMethod,
				       SubType = method.Type
			       };
		}

		/// <summary>
		/// Inputs come before returns in the child list.
		/// </summary>
		private void AddSmartMethodChildren(ItemCollection items, SmartMethodBase method)
		{
			foreach (SmartProperty p in method.InputProperties)
			{
				Item child = new Item
				             {
					             Name = p.Name,
					             DisplayName = p.Metadata.DisplayName,
					             SubType = p.Type
				             };

				// SmartParameter inputs are marked as method parameters and all other inputs as
				// method inputs.
				if (p is SmartParameter)
				{
					child.ReferenceType = ReferenceType.ObjectMethodParameter;
				}
				else
				{
					child.ReferenceType = ReferenceType.ObjectMethodInput;
				}

				// Only optional inputs get an IsRequired entry, so a missing entry means required;
				// with A required and B optional, only B carries IsRequired = "False".
				if (!method.RequiredProperties.Contains(p))
				{
					child.Properties.Add("IsRequired", bool.FalseString);
				}

				items.Add(child);
			}

			// Return properties never carry IsRequired.
			foreach (SmartProperty p in method.ReturnProperties)
			{
				Item child = new Item
				             {
					             Name = p.Name,
					             DisplayName = p.Metadata.DisplayName,
					             SubType = p.Type,
					             ReferenceType = ReferenceType.ObjectMethodReturn
				             };

				items.Add(child);
			}
		}

		/// <summary>
		/// Gets the GetSmartObjectDetails.
		/// </summary>
		/// <param name="guid">The unique identifier.</param>
		/// <param name="name">The name.</param>
		/// <returns>SmartObject.</returns>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Required")]
		internal SmartObject GetSmartObjectDetails(System.Guid guid, string name)
		{
			// The type name is the first part of each cache key, so a SmartObject and a View with
			// the same guid or name never collide in the shared lookups.
			string typeName = typeof(SmartObject).FullName;
			object analysis;
			bool cached = false;
			SmartObject details = null;
			// An empty guid skips the guid path and falls through to the name.
			if (!guid.Equals(System.Guid.Empty))
			{
				// Try by guid.
				if (this.Analyzer.GuidLookup.TryGetValue(new Key<string, System.Guid>(typeName, guid), out analysis))
				{
					cached = true;
					// An entry of another type becomes null through the as cast and the provider
					// is asked instead, but cached stays true, so that fetched result is not
					// written back.
					details = analysis as SmartObject;
				}

				if (details == null)
				{
					// Try to get analysis
					details = this.Analyzer.SmartObjectProvider.GetSmartObject(guid);
				}
			}

			// The name path runs only when the guid path produced nothing and a name is given.
			if (details == null && !string.IsNullOrEmpty(name))
			{
				// Try by name.
				if (this.Analyzer.NameLookup.TryGetValue(new Key<string, string>(typeName, name), out analysis))
				{
					cached = true;
					details = analysis as SmartObject;
				}

				if (details == null)
				{
					// Try to get analysis
					details = this.Analyzer.SmartObjectProvider.GetSmartObject(name);
				}
			}

			if (details != null && !cached)
			{
				// Entries are keyed by the fetched definition's own guid and name, so a lookup by
				// name "X" that returns guid G also makes later lookups by G hit the cache.
				this.Analyzer.GuidLookup[new Key<string, System.Guid>(typeName, details.Guid)] = details;
				this.Analyzer.NameLookup[new Key<string, string>(typeName, details.Name)] = details;
			}

			return details;
		}

		/// <summary>
		/// Gets the view definition.
		/// </summary>
		/// <param name="guid">The unique identifier.</param>
		/// <param name="name">The name.</param>
		/// <returns>View.</returns>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Required")]
		internal View GetViewDefinition(System.Guid guid, string name)
		{
			string typeName = typeof(View).FullName;
			object analysis;
			bool cached = false;
			View details = null;
			if (!guid.Equals(System.Guid.Empty))
			{
				// Try by guid.
				if (this.Analyzer.GuidLookup.TryGetValue(new Key<string, System.Guid>(typeName, guid), out analysis))
				{
					cached = true;
					details = analysis as View;
				}

				if (details == null)
				{
					// Try to get analysis
					string definition = this.Analyzer.FormsManager.GetViewDefinition(guid);
					// A null definition means the view was not found, and the name path is tried
					// next.
					if (definition != null)
					{
						details = new View(definition);
					}
				}
			}

			if (details == null && !string.IsNullOrEmpty(name))
			{
				// Try by name.
				if (this.Analyzer.NameLookup.TryGetValue(new Key<string, string>(typeName, name), out analysis))
				{
					cached = true;
					details = analysis as View;
				}

				if (details == null)
				{
					// Try to get analysis
					string definition = this.Analyzer.FormsManager.GetViewDefinition(name);
					if (definition != null)
					{
						details = new View(definition);
					}
				}
			}

			if (details != null && !cached)
			{
				// The guid is read through the PersistableObject base type.
				this.Analyzer.GuidLookup[new Key<string, System.Guid>(typeName, ((SourceCode.Framework.PersistableObject)details).Guid)] = details;
				this.Analyzer.NameLookup[new Key<string, string>(typeName, details.Name)] = details;
			}

			return details;
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
