using System;
using System.ComponentModel.Composition;
using SourceCode.ComponentModel;
using SourceCode.Forms.Authoring.Eventing;

namespace SourceCode.Runtime.Services.Forms.Factories
{
	/// <summary>
	/// <see cref="Handler"/> Factory
	/// </summary>
	[Export(typeof(IEventingHandlerFactory))]
	public class EventingHandlerFactory : BaseFactory<Handler>, IEventingHandlerFactory
	{
		/// <summary>
		/// The Actions Action Factory.
		/// </summary>
		[Import(typeof(IEventingActionCollectionFactory))]
		IEventingActionCollectionFactory _actionsFactory;

		/// <summary>
		/// The Conditions Condition Factory.
		/// </summary>
		[Import(typeof(IEventingConditionCollectionFactory))]
		IEventingConditionCollectionFactory _conditionsFactory;

		/// <summary>
		/// The Function Handler Function Factory.
		/// </summary>
		[Import(typeof(IEventingHandlerFunctionFactory))]
		IEventingHandlerFunctionFactory _handlerFunctionFactory;

		/// <summary>
		/// Forms Session Data
		/// </summary>
		[Import(typeof(IFormsSessionData))]
		internal IFormsSessionData _formsSessionData;

		private bool disposed;

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="EventingHandlerFactory"/> class.
		/// </summary>
		public EventingHandlerFactory()
			: base() { }

		#endregion

		#region Methods

		#region public override void Generate(Handler instance, GetItemOptions options, ref GetItemResult itemResult)

		/// <summary>
		/// Generate the Meta-Data for a specified Handler instance.
		/// </summary>
		/// <param name="instance">The <see cref="Handler"/> instance.</param>
		/// <param name="options">Options offer the instructions to the recursive generator.</param>
		/// <param name="itemResult">Holds the Generated MetaData Result</param>
		/// <exception cref="ObjectDisposedException">The factory has already been disposed.</exception>
		/// <exception cref="ArgumentNullException">An expected parameter value is null.</exception>
		public override void Generate(Handler instance, GetItemOptions options, ref GetItemResult itemResult)
		{
			if (this.disposed)
				throw new ObjectDisposedException(this.GetType().FullName);

			if (itemResult == null) throw new ArgumentNullException("itemResult");
			if (options == null) throw new ArgumentNullException("options");

			if (instance != null)
			{
				if (options.Contains(GetOptionFlags.Handlers))
				{
					ComplexType ctHandler = null;
					// The handler nests under its owning event's "Handlers" node, or under its
					// action's when it has no event. The root "Handlers" node is used when neither
					// parent node exists yet.
					if (instance.Event != null)
					{
						ComplexType ct = itemResult.Result().GetComplexType(instance.Event);
						if (ct != null)
							ctHandler = ct.GetNestedComplexType("Handlers");
					}
					else if (instance.Action != null)
					{
						ComplexType ct = itemResult.Result().GetComplexType(instance.Action);
						if (ct != null)
							ctHandler = ct.GetNestedComplexType("Handlers");
					}

					if (ctHandler == null)
						ctHandler = itemResult.Result().GetNestedComplexType("Handlers");

					var ctRule = new ComplexType(instance.GetHandlerName(), ctHandler.CreateChildNamespace(), Constants.BaseTypes.HandlerBaseType)
					{
						DisplayName = this._formsSessionData.GetHandlerDisplayName(instance)
					};

					// Guid stays private; DefinitionID and HandlerType are exposed so searches can
					// match and filter handlers.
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

						ctRule.AddMember(new Property(
							name: "HandlerType",
							ns: ctRule.CreateChildNamespace(),
							returnType: new TypeRef(DataType.Text),
							modifierAttributes: AssignableModifiers.Readable,
							value: new ValueRef(instance.HandlerType.ToString()))
						);

					}

					ctHandler.AddMember(ctRule);
				}

				// Child actions, conditions and function are generated after the handler node
				// exists, so conditions can find it. This runs whether or not the Handlers flag is
				// set.
				this._actionsFactory.Generate(instance.Actions, options, ref itemResult);
				this._conditionsFactory.Generate(instance.Conditions, options, ref itemResult);
				this._handlerFunctionFactory.Generate(instance.Function, options, ref itemResult);
			}
		}

		#endregion

		#region public override void ApplyChanges(ComplexType rootComplexType, Handler instance)

		/// <summary>
		/// Applies Changes from the Meta-Data to the specified Handler instance.
		/// </summary>
		/// <param name="rootComplexType">The <see cref="ComplexType"/> containing the Changes.</param>
		/// <param name="instance">The <see cref="Handler"/> instance.</param>
		/// <exception cref="ObjectDisposedException">The factory has already been disposed.</exception>
		public override void ApplyChanges(ComplexType rootComplexType, Handler instance)
		{
			if (this.disposed)
				throw new ObjectDisposedException(this.GetType().FullName);

			if (instance != null)
			{
				// Changes are applied to all three children of the handler; the handler itself
				// holds no references to update.
				this._actionsFactory.ApplyChanges(rootComplexType, instance.Actions);
				this._conditionsFactory.ApplyChanges(rootComplexType, instance.Conditions);
				this._handlerFunctionFactory.ApplyChanges(rootComplexType, instance.Function);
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
			// Only the first Dispose clears the four imports; later calls just reach the base
			// class.
			if (!this.disposed)
			{
				this._actionsFactory = null;
				this._conditionsFactory = null;
				this._handlerFunctionFactory = null;
				this._formsSessionData = null;
			}

			this.disposed = true;

			base.Dispose(disposing);
		}

		#endregion

		#endregion
	}
}
