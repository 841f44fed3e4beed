namespace SourceCode.Framework.Data
{
	/// <summary>
	/// Runtime data whose value is read and written as a <typeparamref name="T"/> when the
	/// <see cref="Value"/> is used. Writes follow the resolver's rules, so some are applied only
	/// when the manager commits.
	/// </summary>
	public class RuntimeData<T> : RuntimeData
	{
		public RuntimeData(ResolverManager resolverManager, string runtimeData)
			: base(resolverManager, runtimeData)
		{
		}

		public T Value
		{
			get
			{
				// Only a scalar type asks for a single item; object takes the value as it is.
				object value = Convert(typeof(T), !typeof(T).IsArray && typeof(T) != typeof(object));
				return value == null ? default(T) : (T)value;
			}
			set { SetValue(value); }
		}
	}
}
