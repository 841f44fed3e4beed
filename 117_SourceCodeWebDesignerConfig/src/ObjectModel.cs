/*
 * Abstract base whose subclasses supply GetConfig for an object model and hash.
 */
namespace SourceCode.WebDesigner.Config
{
	public abstract class ObjectModel
	{
		public abstract string GetConfig(string objectModel, string hash);

		#region Constructors

		protected ObjectModel()
		{
		}

		#endregion
	}
}
