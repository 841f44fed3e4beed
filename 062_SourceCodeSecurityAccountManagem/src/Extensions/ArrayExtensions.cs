/*
 * Joins array elements with the delimiter written after each one, so {1,2} with ',' gives "1,2,".
 */
using System.Linq;
using System.Text;

namespace SourceCode.Security.AccountManagement.Extensions
{
	public static class ArrayExtensions
	{
		public static string ToString<T>(this T[] array, char delimiter)
		{
			return array.Aggregate(new StringBuilder(), (sb, s) => sb.Append($"{s}{delimiter}")).ToString();
		}
	}
}
