namespace SourceCode.Runtime.Services.Forms.Factories
{
	using System;
	using System.ComponentModel.Composition;
	using SourceCode.ComponentModel;
	using SourceCode.Forms.Authoring.Eventing;

	/// <summary>Event Mapping Collection Factory.</summary>
	[Export(typeof(IEventingMappingCollectionFactory))]
	public class EventingMappingCollectionFactory : BaseFactory<MappingCollection>, IEventingMappingCollectionFactory
	{
		private bool _isDisposed;

		/// <summary>
		/// Filled by composition; used for every element, so it must be set before Generate or
		/// ApplyChanges run.
		/// </summary>
		[Import(typeof(IEventingMappingFactory))]
		private IEventingMappingFactory _mappingFactory;

		/// <summary>Generates a component model (and all sub types) that represent this instance. The various bits
		/// of data will be stored in the component itsel according to component developer's specification.</summary>
		/// <param name="instance">The instance of type <see cref="MappingCollection" /> to generate from.</param>
		/// <param name="options">The options to use when generating the result.</param>
		/// <param name="itemResult">The component model result being generated.</param>
		/// <exception cref="System.ObjectDisposedException">Thrown when the factory has been disposed.</exception>
		/// <exception cref="System.ArgumentNullException">Thrown when <paramref name="itemResult" /> is null.</exception>
		public override void Generate(MappingCollection instance, GetItemOptions options, ref GetItemResult itemResult)
		{
			if (this._isDisposed)
			{
				throw new ObjectDisposedException(this.GetType().FullName);
			}

			// Unlike the handler function factory, options is not checked here; a null options
			// value is passed on to the mapping factory unchanged.
			if (itemResult == null)
			{
				throw new ArgumentNullException(nameof(itemResult));
			}

			if (instance != null)
			{
				// Each mapping writes into the same itemResult, so mappings add to the result in
				// collection order. An empty collection leaves it unchanged.
				foreach (var next in instance.EnumerateSafely())
				{
					this._mappingFactory.Generate(next, options, ref itemResult);
				}
			}
		}

		/// <summary>Applies the changes to an instance of type <see cref="MappingCollection" />.</summary>
		/// <param name="rootComplexType">The root complex type.</param>
		/// <param name="instance">The instance of type <see cref="MappingCollection" /> to generate from.</param>
		/// <exception cref="System.ObjectDisposedException">Thrown when the factory has been disposed.</exception>
		public override void ApplyChanges(ComplexType rootComplexType, MappingCollection instance)
		{
			if (this._isDisposed)
			{
				throw new ObjectDisposedException(this.GetType().FullName);
			}

			// rootComplexType is not checked here, so with a non-empty collection a null value
			// reaches the mapping factory for every element.
			if (instance != null)
			{
				foreach (var next in instance.EnumerateSafely())
				{
					this._mappingFactory.ApplyChanges(rootComplexType, next);
				}
			}
		}

		#region IDisposable Members

		/// <summary>Releases unmanaged and optionally managed resources</summary>
		/// <param name="disposing">Indicates if this is being called from either <see cref="Dispose()"/> or if we are being finalized.</param>
		protected override void Dispose(bool disposing)
		{
			if (!this._isDisposed)
			{
				// Only the reference is dropped; the imported factory's lifetime stays with the
				// container.
				this._mappingFactory = null;

				// Note disposing has been done.
				this._isDisposed = true;
			}

			base.Dispose(disposing);
		}

		#endregion IDisposable Members
	}
}
