namespace SourceCode.Runtime.Services.Forms.Factories
{
	using System;
	using System.ComponentModel.Composition;
	using SourceCode.ComponentModel;
	using SourceCode.Forms.Authoring.Eventing;
	using SourceCode.Forms.Authoring.Filters;

	/// <summary>Implementation of <see cref="IEventingHandlerFunctionFactory" />.</summary>
	[Export(typeof(IEventingHandlerFunctionFactory))]
	public class EventingHandlerFunctionFactory : BaseFactory<HandlerFunction>, IEventingHandlerFunctionFactory
	{
		/// <summary>
		/// Filled by composition when the export is built. Generate and ApplyChanges dereference it
		/// without a check, so it must be set before either is called.
		/// </summary>
		[Import(typeof(IFiltersExpressionFactory))]
		private IFiltersExpressionFactory _expressionFactory;
		private bool disposed;

		/// <summary>Generates a component model (and all sub types) that represent this instance. The various bits
		/// of data will be stored in the component itsel according to component developer's specification.</summary>
		/// <param name="instance">The instance of type <see cref="HandlerFunction" /> to generate from.</param>
		/// <param name="options">The options to use when generating the result.</param>
		/// <param name="itemResult">The component model result being generated.</param>
		/// <exception cref="System.ObjectDisposedException">Thrown when the factory has been disposed.</exception>
		/// <exception cref="System.ArgumentNullException">Thrown when <paramref name="itemResult" /> is null.</exception>
		/// <exception cref="System.ArgumentNullException">Thrown when <paramref name="options" /> is null.</exception>
		public override void Generate(HandlerFunction instance, GetItemOptions options, ref GetItemResult itemResult)
		{
			// The disposed check runs before argument checks, so a disposed factory reports
			// ObjectDisposedException even when arguments are also null.
			if (this.disposed)
			{
				throw new ObjectDisposedException(this.GetType().FullName);
			}

			if (itemResult == null)
			{
				throw new ArgumentNullException(nameof(itemResult));
			}

			if (options == null)
			{
				throw new ArgumentNullException(nameof(options));
			}

			// A null handler function is allowed and adds nothing to the result, but itemResult
			// and options are still checked first so bad calls fail the same way for null and
			// non-null instances.
			if (instance != null)
			{
				// The whole handler function is handed to the expression factory as one item; this
				// factory adds no data of its own.
				this._expressionFactory.Generate(instance, options, ref itemResult);
			}
		}

		/// <summary>Applies the changes to an instance of type <see cref="HandlerFunction" />.</summary>
		/// <param name="rootComplexType">The root complex type.</param>
		/// <param name="instance">The instance of type <see cref="HandlerFunction" /> to generate from.</param>
		/// <exception cref="System.ObjectDisposedException">Thrown when the factory has been disposed.</exception>
		/// <exception cref="System.ArgumentNullException">Thrown when <paramref name="rootComplexType" /> is null.</exception>
		public override void ApplyChanges(ComplexType rootComplexType, HandlerFunction instance)
		{
			if (this.disposed)
			{
				throw new ObjectDisposedException(this.GetType().FullName);
			}

			if (rootComplexType == null)
			{
				throw new ArgumentNullException(nameof(rootComplexType));
			}

			// A null instance leaves the root complex type untouched.
			if (instance != null)
			{
				this._expressionFactory.ApplyChanges(rootComplexType, instance);
			}
		}

		#region IDisposable Members

		/// <summary>Releases unmanaged and optionally managed resources</summary>
		/// <param name="disposing">Indicates if this is being called from either <see cref="Dispose()"/> or if we are being finalized.</param>
		protected override void Dispose(bool disposing)
		{
			// Guarded so repeated Dispose calls only clear the reference once, while the base
			// class is still told on every call.
			if (!this.disposed)
			{
				// Clearing the imported factory drops the reference without disposing it, since
				// the composition container owns it.
				this._expressionFactory = null;

				// Note disposing has been done.
				this.disposed = true;
			}

			base.Dispose(disposing);
		}

		#endregion IDisposable Members
	}
}
