using System;
using System.ComponentModel.Composition;
using SourceCode.ComponentModel;
using SourceCode.Forms.Authoring.Eventing;

namespace SourceCode.Runtime.Services.Forms.Factories
{
	/// <summary>
	/// <see cref="HandlerCollection"/> Factory
	/// </summary>
	[Export(typeof(IEventingHandlerCollectionFactory))]
	public class EventingHandlerCollectionFactory : BaseFactory<HandlerCollection>, IEventingHandlerCollectionFactory
	{
		/// <summary>
		/// The Handler Factory.
		/// </summary>
		[Import(typeof(IEventingHandlerFactory))]
		IEventingHandlerFactory _handlerFactory;

		private bool disposed;

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="EventingHandlerCollectionFactory"/> class.
		/// </summary>
		public EventingHandlerCollectionFactory()
			: base() { }

		#endregion

		#region Methods

		#region public override void Generate(HandlerCollection instance, GetItemOptions options, ref GetItemResult itemResult)

		/// <summary>
		/// Generate the Meta-Data for a specified HandlerCollection instance.
		/// </summary>
		/// <param name="instance">The <see cref="HandlerCollection"/> instance.</param>
		/// <param name="options">Options offer the instructions to the recursive generator.</param>
		/// <param name="itemResult">Holds the Generated MetaData Result</param>
		/// <exception cref="ObjectDisposedException">The factory has already been disposed.</exception>
		/// <exception cref="ArgumentNullException">An expected parameter value is null.</exception>
		public override void Generate(HandlerCollection instance, GetItemOptions options, ref GetItemResult itemResult)
		{
			if (this.disposed)
				throw new ObjectDisposedException(this.GetType().FullName);

			// options is not checked here; the handler factory throws on null.
			if (itemResult == null) throw new ArgumentNullException("itemResult");

			if (instance != null)
			{
				// Each handler adds its own node, so a null or empty collection adds nothing.
				foreach (Handler handler in instance.EnumerateSafely())
				{
					this._handlerFactory.Generate(handler, options, ref itemResult);
				}
			}

			// Don't generate anything specific for this instance.
		}

		#endregion

		#region public override void ApplyChanges(ComplexType rootComplexType, HandlerCollection instance)

		/// <summary>
		/// Applies Changes from the Meta-Data to the specified HandlerCollection instance.
		/// </summary>
		/// <param name="rootComplexType">The <see cref="ComplexType"/> containing the Changes.</param>
		/// <param name="instance">The <see cref="HandlerCollection"/> instance.</param>
		/// <exception cref="ObjectDisposedException">The factory has already been disposed.</exception>
		public override void ApplyChanges(ComplexType rootComplexType, HandlerCollection instance)
		{
			if (this.disposed)
				throw new ObjectDisposedException(this.GetType().FullName);

			if (instance != null)
			{
				// rootComplexType is passed on unchecked to every handler.
				foreach (Handler handler in instance.EnumerateSafely())
				{
					this._handlerFactory.ApplyChanges(rootComplexType, handler);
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
			// A repeated Dispose skips the clearing, but the flag is set and the base called every
			// time.
			if (!this.disposed)
			{
				this._handlerFactory = null;
			}

			this.disposed = true;

			base.Dispose(disposing);
		}

		#endregion

		#endregion
	}
}
