using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SourceCode.ComponentModel.Services;
using SourceCode.Runtime.Services.Extensibility;

namespace SourceCode.Deployment.Runtime.Extensibility
{
	using IHandlesType = IHandlesTypeMetadata;

    /// <summary>
    /// Instanciates and preloads the available <see cref="IDeploymentCollator">Collator services</see>.
    /// </summary>
    public sealed class CollationServiceCollection : TypeHandlerCollection<IDeploymentCollator>
    {
		/// <summary>
		/// The MEF import of the available collators. Internal only.
		/// </summary>
		[ImportMany(typeof (IDeploymentCollator), AllowRecomposition = true)]
        private IEnumerable<Lazy<IDeploymentCollator, IHandlesType>> _runtimeServiceImports;

		/// <summary>
		/// Read-only access to the MEF import, and local import representation, cached for this collection instance.
		/// </summary>
		protected override IEnumerable<Lazy<IDeploymentCollator, IHandlesType>> Imports
		{
			// Remains null until MEF composes this instance.
			get { return _runtimeServiceImports; }
		}

		/// <summary>
		/// Default .ctor.
		/// </summary>
		public CollationServiceCollection() { _runtimeServiceImports = null; }
    }
}
