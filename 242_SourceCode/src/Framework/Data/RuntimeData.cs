using System;

namespace SourceCode.Framework.Data
{
	/// <summary>
	/// Runtime data bound to a <see cref="ResolverManager"/>, resolved only when its value is
	/// asked for. Functions take it as <see cref="RuntimeData{T}"/> to read or write a field
	/// themselves.
	/// </summary>
	public class RuntimeData
	{
		private ResolverManager _resolverManager;
		private string _runtimeData;

		public RuntimeData(ResolverManager resolverManager, string runtimeData)
		{
			if (resolverManager == null)
				throw new ArgumentNullException("resolverManager");

			_resolverManager = resolverManager;
			_runtimeData = runtimeData;
		}

		protected object GetValue()
		{
			return _resolverManager.GetValue(_runtimeData);
		}

		protected void SetValue(object value)
		{
			_resolverManager.SetValue(_runtimeData, value);
		}

		/// <summary>
		/// Converts to the type a caller expects: a RuntimeData type gets this runtime data still
		/// unresolved; any other type gets the value resolved now, its first item when a single
		/// item is asked for and the value is a list (binary data stays whole), changed to the
		/// type where it can be.
		/// </summary>
		public object Convert(Type targetType, bool singleItem)
		{
			if (targetType == null)
				throw new ArgumentNullException("targetType");

			if (typeof(RuntimeData).IsAssignableFrom(targetType))
			{
				if (targetType.IsInstanceOfType(this))
					return this;

				return Activator.CreateInstance(targetType, _resolverManager, _runtimeData);
			}

			object value = GetValue();

			Array list = value as Array;
			if (singleItem && list != null && !(value is byte[]))
				value = list.Length > 0 ? list.GetValue(0) : null;

			if (value != null && !targetType.IsInstanceOfType(value) && value is IConvertible && typeof(IConvertible).IsAssignableFrom(targetType))
				value = System.Convert.ChangeType(value, targetType);

			return value;
		}
	}
}
