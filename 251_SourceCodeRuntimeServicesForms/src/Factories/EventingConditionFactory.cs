using System;
using System.ComponentModel.Composition;
using SourceCode.ComponentModel;
using SourceCode.Forms.Authoring.Eventing;

namespace SourceCode.Runtime.Services.Forms.Factories
{
	/// <summary>
	/// <see cref="SourceCode.Forms.Authoring.Eventing.Condition"/> Factory
	/// </summary>
	[Export(typeof(IEventingConditionFactory))]
	public class EventingConditionFactory : BaseFactory<SourceCode.Forms.Authoring.Eventing.Condition>, IEventingConditionFactory
	{
		/// <summary>
		/// The Expressions LogicalExpression Factory.
		/// </summary>
		[Import(typeof(IFiltersLogicalExpressionCollectionFactory))]
		IFiltersLogicalExpressionCollectionFactory _expressionsFactory;

		/// <summary>
		/// Form Session Data
		/// </summary>
		[Import(typeof(IFormsSessionData))]
		internal IFormsSessionData _formsSessionData;

		private bool disposed;

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="EventingConditionFactory"/> class.
		/// </summary>
		public EventingConditionFactory()
			: base() { }

		#endregion

		#region Methods

		#region public override void Generate(SourceCode.Forms.Authoring.Eventing.Condition instance, GetItemOptions options, ref GetItemResult itemResult)

		/// <summary>
		/// Generate the Meta-Data for a specified Condition instance.
		/// </summary>
		/// <param name="instance">The <see cref="SourceCode.Forms.Authoring.Eventing.Condition"/> instance.</param>
		/// <param name="options">Options offer the instructions to the recursive generator.</param>
		/// <param name="itemResult">Holds the Generated MetaData Result</param>
		/// <exception cref="ObjectDisposedException">The factory has already been disposed.</exception>
		/// <exception cref="ArgumentNullException">An expected parameter value is null.</exception>
		public override void Generate(SourceCode.Forms.Authoring.Eventing.Condition instance, GetItemOptions options, ref GetItemResult itemResult)
		{
			if (this.disposed)
				throw new ObjectDisposedException(this.GetType().FullName);

			if (options == null) throw new ArgumentNullException("options");
			if (itemResult == null) throw new ArgumentNullException("itemResult");

			if (instance != null)
			{
				if (options.Contains(GetOptionFlags.Conditions))
				{
					ComplexType ctHandler = null;
					// The condition is nested under its handler's "Conditions" node when the
					// handler has already been generated; otherwise it falls back to the root
					// "Conditions" node. Handlers must therefore be generated before their
					// conditions for the nesting to hold.
					if (instance.Handler != null)
					{
						ComplexType ct = itemResult.Result().GetComplexType(instance.Handler);
						if (ct != null)
							ctHandler = ct.GetNestedComplexType("Conditions");
					}
					if (ctHandler == null)
						ctHandler = itemResult.Result().GetNestedComplexType("Conditions");

					var ctRule = new ComplexType(instance.GetConditionName(), ctHandler.CreateChildNamespace(), Constants.BaseTypes.ConditionBaseType)
					{
						DisplayName = this._formsSessionData.GetConditionDisplayName(instance)
					};

					// Guid is private and DefinitionID public; both are marked default so the node
					// can be matched back to the definition on later change passes.
					if (options.Contains(GetOptionFlags.Guids))
					{
						ctRule.AddMember(new Property(
							name: "Guid",
							ns: ctRule.CreateChildNamespace(),
							returnType: new TypeRef(DataType.Guid),
							modifierAttributes: AssignableModifiers.Readable,
							value: new ValueRef(instance.Guid),
							unique: true)
						{
							Scope = MemberScope.Private,
						});

						ctRule.AddMember(new Property(
							name: "DefinitionID",
							ns: ctRule.CreateChildNamespace(),
							returnType: new TypeRef(DataType.Guid),
							modifierAttributes: AssignableModifiers.Readable,
							value: new ValueRef(instance.DefinitionGuid),
							unique: true)
						);
					}

					ctHandler.AddMember(ctRule);
				}

				// A referencing condition shares its expressions with the condition it points at,
				// so they are generated only for the non-reference copy to avoid duplicates. This
				// runs even when the Conditions flag is off, so expression references are still
				// collected.
				if (instance.IsReference == false)
				{
					this._expressionsFactory.Generate(instance.Expressions, options, ref itemResult);
				}
			}
		}

		#endregion

		#region public override void ApplyChanges(ComplexType rootComplexType, SourceCode.Forms.Authoring.Eventing.Condition instance)

		/// <summary>
		/// Applies Changes from the Meta-Data to the specified Condition instance.
		/// </summary>
		/// <param name="rootComplexType">The <see cref="ComplexType"/> containing the Changes.</param>
		/// <param name="instance">The <see cref="SourceCode.Forms.Authoring.Eventing.Condition"/> instance.</param>
		/// <exception cref="ObjectDisposedException">The factory has already been disposed.</exception>
		public override void ApplyChanges(ComplexType rootComplexType, SourceCode.Forms.Authoring.Eventing.Condition instance)
		{
			if (this.disposed)
				throw new ObjectDisposedException(this.GetType().FullName);

			if (instance != null)
			{
				// Expressions are updated for reference conditions too, unlike Generate.
				this._expressionsFactory.ApplyChanges(rootComplexType, instance.Expressions);
			}
		}

		#endregion

		#region protected override void Dispose(bool disposing)

		/// <summary>
		/// Releases the resources used by the factory.
		/// </summary>
		/// <param name="disposing">Specifies whether managed resources should be disposed of by the existing call.</param>
		protected override void Dispose(bool disposing)
		{
			// Only the first Dispose clears the imports; the flag is set unconditionally and the
			// base call always runs.
			if (!this.disposed)
			{
				this._expressionsFactory = null;
				this._formsSessionData = null;
			}

			this.disposed = true;

			base.Dispose(disposing);
		}

		#endregion

		#endregion
	}
}
