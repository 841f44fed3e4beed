using SourceCode.Install.Common;

namespace SourceCode.Configuration.Checklist.Resolvers
{
	/// <summary>
	/// Summary description for Product.
	/// </summary>
	public class Product : Resolver
	{
		protected override string GetValue()
		{
			// Child values are ignored.
			return Instances.SC_Product.Name;
		}
	}
}
