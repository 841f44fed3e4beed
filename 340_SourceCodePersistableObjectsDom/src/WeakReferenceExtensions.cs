using System;

namespace SourceCode.PersistableObjects.Dom
{
	[System.Diagnostics.DebuggerNonUserCode]
	[System.CodeDom.Compiler.GeneratedCode("ExcludeFromCodeCoverage", "0.0.0.1")]
	static class WeakReferenceExtensions
	{
		public static bool TryGetTarget<T>(this WeakReference weakReference, out T target) where T:class
		{
			if(weakReference == null || !weakReference.IsAlive)
			{
				target = null;
				return false;
			}
			else
			{
				try
				{
					target = weakReference.Target as T;
					return target != null;
				}
				catch(InvalidOperationException)
				{
					target = null;
					return false;

				}
			}
		}
	}
}
