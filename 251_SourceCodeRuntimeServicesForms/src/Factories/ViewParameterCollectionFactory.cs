namespace SourceCode.Runtime.Services.Forms.Factories
{
	using System;
	using System.ComponentModel.Composition;
	using SourceCode.ComponentModel;
	using SourceCode.Forms.Authoring;

	///<summary>
	/// ViewParameterCollectionFactory
	///</summary>
	[Export(typeof(IViewParameterCollectionFactory))]
	public class ViewParameterCollectionFactory : BaseFactory<ViewParameterCollection>, IViewParameterCollectionFactory
	{
		#region Properties

		///<summary>
		/// ViewParameterFactory
		///</summary>
		[Import(typeof(IViewParameterFactory))]
		private IViewParameterFactory _viewParameterFactory;

		private bool disposed = false;

		#endregion Properties

		#region Construction

		///<summary>
		///</summary>
		public ViewParameterCollectionFactory()
		{
		}

		#endregion Construction

		#region Methods

		/// <summary>
		/// Generates the ViewParameters into ComplexTypes.
		/// </summary>
		/// <param name="instance">The ViewParameterCollection instance to extract generation information from.</param>
		/// <param name="options">Generation options to follow.</param>
		/// <param name="itemResult">Generation object to add ViewParameters to.</param>
		public override void Generate(ViewParameterCollection instance, GetItemOptions options, ref GetItemResult itemResult)
		{
			if (disposed) throw new ObjectDisposedException(GetType().FullName);
			if (itemResult == null) throw new ArgumentNullException("itemResult");

			// A null collection is a no-op; options are passed through without being checked here
			// and are checked by the item factory.
			if (instance != null)
			{
				// Build types for each ViewParameters
				foreach (ViewParameter viewParameter in instance.EnumerateSafely())
					_viewParameterFactory.Generate(viewParameter, options, ref itemResult);
			}
		}

		///<summary>
		///</summary>
		///<param name="rootComplexType"></param>
		///<param name="instance"></param>
		public override void ApplyChanges(ComplexType rootComplexType, ViewParameterCollection instance)
		{
			if (disposed) throw new ObjectDisposedException(GetType().FullName);
			if (instance != null)
			{
				// rootComplexType is not null-checked here; each parameter factory receives it as
				// is.
				foreach (ViewParameter viewParameter in instance.EnumerateSafely()) _viewParameterFactory.ApplyChanges(rootComplexType, viewParameter);
			}
		}

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				// Dropping the import blocks later use; the disposed flag turns that into
				// ObjectDisposedException rather than a null dereference.
				_viewParameterFactory = null;
				disposed = true;
			}
			base.Dispose(disposing);
		}

		#endregion Dispose

		#endregion Methods
	}
}
