using System;

namespace SourceCode.Framework.Data
{
	/// <summary>
	/// Base of resolvers. While a value is read or written, IsList, ValueType, ListType and
	/// RuntimeValueInfo describe the runtime data being resolved; a nested call to the same
	/// resolver leaves them as they were once it returns.
	/// </summary>
	public abstract class RuntimeDataResolverBase : IRuntimeDataResolver
	{
		private ResolverManager _resolverManager;
		private RuntimeDataValueInfo _runtimeValueInfo = new RuntimeDataValueInfo(typeof(string), false, true, true);

		public abstract string Id { get; }

		/// <summary>
		/// Gets or sets the manager that calls this resolver; it holds the context and the cache.
		/// </summary>
		public ResolverManager ResolverManager
		{
			get { return _resolverManager; }
			set { _resolverManager = value; }
		}

		/// <summary>
		/// Gets or sets whether the resolver reads and writes through the manager's context; such a
		/// resolver refuses to run without one.
		/// </summary>
		public bool RequiresContext { get; set; }

		public RuntimeDataValueInfo RuntimeValueInfo
		{
			get { return _runtimeValueInfo; }
		}

		public bool IsList
		{
			get { return _runtimeValueInfo.IsList; }
		}

		public Type ValueType
		{
			get { return _runtimeValueInfo.ValueType; }
		}

		public ListType ListType
		{
			get { return _runtimeValueInfo.ListType; }
		}

		/// <summary>
		/// Returns the value that the data describes.
		/// </summary>
		public abstract object OnGetValue(string data);

		/// <summary>
		/// Writes the value to where the data points; a resolver that does not override this
		/// cannot write.
		/// </summary>
		public virtual void OnSetValue(string data, object value)
		{
			throw new NotSupportedException(string.Format("The resolver '{0}' cannot set values.", GetType().FullName));
		}

		/// <summary>
		/// Applies the writes this resolver has held back.
		/// </summary>
		public virtual void OnCommit()
		{
		}

		object IRuntimeDataResolver.GetValue(string data, RuntimeDataValueInfo valueInfo)
		{
			EnsureContext();
			RuntimeDataValueInfo previous = _runtimeValueInfo;
			_runtimeValueInfo = valueInfo;
			try
			{
				return OnGetValue(data);
			}
			finally
			{
				_runtimeValueInfo = previous;
			}
		}

		void IRuntimeDataResolver.SetValue(string data, RuntimeDataValueInfo valueInfo, object value)
		{
			EnsureContext();
			RuntimeDataValueInfo previous = _runtimeValueInfo;
			_runtimeValueInfo = valueInfo;
			try
			{
				OnSetValue(data, value);
			}
			finally
			{
				_runtimeValueInfo = previous;
			}
		}

		private void EnsureContext()
		{
			if (RequiresContext && (_resolverManager == null || _resolverManager.Context == null))
				throw new InvalidOperationException(string.Format("The resolver '{0}' needs a context.", GetType().FullName));
		}

		void IRuntimeDataResolver.Commit()
		{
			OnCommit();
		}
	}
}
