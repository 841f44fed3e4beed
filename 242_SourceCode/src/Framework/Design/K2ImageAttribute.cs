using System;

namespace SourceCode.Framework.Design
{
	/// <summary>
	/// K2ImageAttribute identifies a Type used to instantiate an image used to identify this Type in the GUI
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class K2ImageAttribute : Attribute
	{
		private Type _imageType;

		/// <summary>
		/// Constructs a new instance of K2ImageAttribute
		/// </summary>
		public K2ImageAttribute(Type imageType)
		{
			_imageType = imageType;
		}

		/// <summary>
		/// Creates a new instance of the image type to be used for the K2ObjectType
		/// </summary>
		/// <typeparam name="T">The type to return</typeparam>
		/// <returns>An instance of the specified type T</returns>
		public T GetImage<T>()
		{
			// Each call builds a new instance. _imageType must have a public parameterless
			// constructor and must be assignable to T, or the call throws.
			return ((T)Activator.CreateInstance(_imageType));
		}
	}
}
