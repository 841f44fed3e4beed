using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;

namespace SourceCode.Runtime.Services.Extensibility
{
	/// <summary>
	/// The base of the runtime services: it keeps the query context of the session that initialized
	/// it; each service answers queries for its items and, where it can, gives their definitions and
	/// deploys them.
	/// </summary>
	public abstract class RuntimeServiceBase : ITypeService, ISupportDefinition, IDisposable
	{
		/// <summary>
		/// The session's query context, set by <see cref="Initialize"/>.
		/// </summary>
		public IQueryContext QueryContext { get; private set; }

		public void Initialize(IQueryContext queryContext, string sessionName)
		{
			QueryContext = queryContext;
			OnInitialize();
		}

		/// <summary>
		/// Runs once the query context is set.
		/// </summary>
		protected virtual void OnInitialize()
		{
		}

		public abstract GetItemResult GetItem(GetItemOptions options);

		public abstract FindItemsResult FindItems(QueryItemOptions options);

		/// <summary>
		/// No definition, unless the service gives one.
		/// </summary>
		public virtual Stream GetItemDefinition(MemberRefBase memberRef)
		{
			return null;
		}

		/// <summary>
		/// No versions, unless the service keeps them.
		/// </summary>
		public virtual ItemVersions GetItemVersions(MemberRefBase memberRef)
		{
			return null;
		}

		/// <summary>
		/// Nothing to deploy, unless the service deploys its items.
		/// </summary>
		public virtual void Deploy(IDeploymentContext context)
		{
		}

		/// <summary>
		/// No types beyond those the service declares.
		/// </summary>
		public virtual IEnumerable<ComplexType> GetBaseTypes()
		{
			return Enumerable.Empty<ComplexType>();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
				QueryContext = null;
		}
	}
}
