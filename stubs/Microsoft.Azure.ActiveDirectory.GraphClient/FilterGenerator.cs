// Stand-in for the Azure AD Graph client library (see the project file).
using System.Linq.Expressions;

namespace Microsoft.Azure.ActiveDirectory.GraphClient
{
    /// <summary>
    /// The filter of a directory query, built up as one expression.
    /// </summary>
    public class FilterGenerator
    {
        public Expression QueryFilter { get; set; }
    }
}
