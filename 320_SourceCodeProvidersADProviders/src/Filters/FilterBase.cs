/*
 * An abstract base whose Filter maps an input object to a filtered result.
 */
namespace SourceCode.Providers.ADProviders.Filters
{
	abstract class FilterBase
	{							
		public abstract object Filter(object obj);
	}
}
