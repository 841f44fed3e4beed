using System;
using System.ComponentModel.Composition;
using SourceCode.ComponentModel;
using SourceCode.Forms.Authoring.Eventing;

namespace SourceCode.Runtime.Services.Forms.Factories
{
	/// <summary>
	/// <see cref="EventCollection"/> Factory
	/// </summary>
	[Export(typeof(IEventingEventCollectionFactory))]
	public class EventingEventCollectionFactory : BaseFactory<EventCollection>, IEventingEventCollectionFactory
	{
		/// <summary>
		/// The Event Factory.
		/// </summary>
		[Import(typeof(IEventingEventFactory))]
		IEventingEventFactory _eventFactory;

		private bool disposed;

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="EventingEventCollectionFactory"/> class.
		/// </summary>
		public EventingEventCollectionFactory()
			: base() { }

		#endregion

		#region Methods

		#region public override void Generate(EventCollection instance, GetItemOptions options, ref GetItemResult itemResult)

		/// <summary>
		/// Generate the Meta-Data for a specified EventCollection instance.
		/// </summary>
		/// <param name="instance">The <see cref="EventCollection"/> instance.</param>
		/// <param name="options">Options offer the instructions to the recursive generator.</param>
		/// <param name="itemResult">Holds the Generated MetaData Result</param>
		/// <exception cref="ObjectDisposedException">The factory has already been disposed.</exception>
		/// <exception cref="ArgumentNullException">An expected parameter value is null.</exception>
		public override void Generate(EventCollection instance, GetItemOptions options, ref GetItemResult itemResult)
		{
			if (this.disposed)
				throw new ObjectDisposedException(this.GetType().FullName);

			// Only itemResult is checked here; a null options reaches the event factory, which
			// throws.
			if (itemResult == null) throw new ArgumentNullException("itemResult");

			if (instance != null)
			{
				// Each event adds its own rule node, so a null or empty collection adds nothing.
				foreach (SourceCode.Forms.Authoring.Eventing.Event evt in instance.EnumerateSafely())
				{
					this._eventFactory.Generate(evt, options, ref itemResult);
				}
			}

			// Don't generate anything specific for this instance.
		}

		#endregion

		#region public override void ApplyChanges(ComplexType rootComplexType, EventCollection instance)

		/// <summary>
		/// Applies Changes from the Meta-Data to the specified EventCollection instance.
		/// </summary>
		/// <param name="rootComplexType">The <see cref="ComplexType"/> containing the Changes.</param>
		/// <param name="instance">The <see cref="EventCollection"/> instance.</param>
		/// <exception cref="ObjectDisposedException">The factory has already been disposed.</exception>
		public override void ApplyChanges(ComplexType rootComplexType, EventCollection instance)
		{
			if (this.disposed)
				throw new ObjectDisposedException(this.GetType().FullName);

			if (instance != null)
			{
				// Every event is passed on; the event factory itself skips excluded ones.
				foreach (SourceCode.Forms.Authoring.Eventing.Event evt in instance.EnumerateSafely())
				{
					this._eventFactory.ApplyChanges(rootComplexType, evt);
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
			// The guard makes a second Dispose leave the already cleared import alone while still
			// reaching the base class.
			if (!this.disposed)
			{
				this._eventFactory = null;
			}

			this.disposed = true;

			base.Dispose(disposing);
		}

		#endregion

		#endregion
	}
}
