using System;
using System.ComponentModel.Composition;
using SourceCode.ComponentModel;
using SourceCode.Forms.Authoring.Eventing;

namespace SourceCode.Runtime.Services.Forms.Factories
{
	/// <summary>
	/// <see cref="ConditionCollection"/> Factory
	/// </summary>
	[Export(typeof(IEventingConditionCollectionFactory))]
	public class EventingConditionCollectionFactory : BaseFactory<ConditionCollection>, IEventingConditionCollectionFactory
	{
		/// <summary>
		/// The Condition Factory.
		/// </summary>
		[Import(typeof(IEventingConditionFactory))]
		IEventingConditionFactory _conditionFactory;

		private bool disposed;

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="EventingConditionCollectionFactory"/> class.
		/// </summary>
		public EventingConditionCollectionFactory()
			: base() { }

		#endregion

		#region Methods

		#region public override void Generate(ConditionCollection instance, GetItemOptions options, ref GetItemResult itemResult)

		/// <summary>
		/// Generate the Meta-Data for a specified ConditionCollection instance.
		/// </summary>
		/// <param name="instance">The <see cref="ConditionCollection"/> instance.</param>
		/// <param name="options">Options offer the instructions to the recursive generator.</param>
		/// <param name="itemResult">Holds the Generated MetaData Result</param>
		/// <exception cref="ObjectDisposedException">The factory has already been disposed.</exception>
		/// <exception cref="ArgumentNullException">An expected parameter value is null.</exception>
		public override void Generate(ConditionCollection instance, GetItemOptions options, ref GetItemResult itemResult)
		{
			if (this.disposed)
				throw new ObjectDisposedException(this.GetType().FullName);

			// Only itemResult is checked here; a null options is passed through to the condition
			// factory, which rejects it.
			if (itemResult == null) throw new ArgumentNullException("itemResult");

			if (instance != null)
			{
				// A null collection produces nothing and is not an error; each condition adds its
				// own node through the condition factory, so this collection adds no node of its
				// own.
				foreach (Condition condition in instance.EnumerateSafely())
				{
					this._conditionFactory.Generate(condition, options, ref itemResult);
				}
			}

			// Don't generate anything specific for this instance.
		}

		#endregion

		#region public override void ApplyChanges(ComplexType rootComplexType, ConditionCollection instance)

		/// <summary>
		/// Applies Changes from the Meta-Data to the specified ConditionCollection instance.
		/// </summary>
		/// <param name="rootComplexType">The <see cref="ComplexType"/> containing the Changes.</param>
		/// <param name="instance">The <see cref="ConditionCollection"/> instance.</param>
		/// <exception cref="ObjectDisposedException">The factory has already been disposed.</exception>
		public override void ApplyChanges(ComplexType rootComplexType, ConditionCollection instance)
		{
			if (this.disposed)
				throw new ObjectDisposedException(this.GetType().FullName);

			if (instance != null)
			{
				// ApplyChanges checks no argument; a null rootComplexType is handed on to each
				// condition unchanged.
				foreach (Condition condition in instance.EnumerateSafely())
				{
					this._conditionFactory.ApplyChanges(rootComplexType, condition);
				}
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
			// The guard keeps a repeated Dispose from clearing the import twice, while the base
			// class is still called every time.
			if (!this.disposed)
			{
				this._conditionFactory = null;
			}

			this.disposed = true;

			base.Dispose(disposing);
		}

		#endregion

		#endregion
	}
}
