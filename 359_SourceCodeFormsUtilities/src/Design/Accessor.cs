using System;

namespace SourceCode.Forms.Utilities.Design
{
	/// <summary>
	/// Reads and writes one value of a definition, so a reference can be renamed or rebound where
	/// the definition keeps it.
	/// </summary>
	public sealed class Accessor<T>
	{
		private readonly Func<T> _getter;
		private readonly Action<T> _setter;

		public Accessor(Func<T> getter, Action<T> setter)
		{
			_getter = getter ?? throw new ArgumentNullException(nameof(getter));
			_setter = setter;
		}

		public T Value
		{
			get { return _getter(); }
			set { _setter?.Invoke(value); }
		}
	}
}
