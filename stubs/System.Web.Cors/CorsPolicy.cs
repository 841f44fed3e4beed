using System.Collections.Generic;

// Stand-in (see the project file): which origins may call, and whether any header and method and
// the caller's credentials are allowed.
namespace System.Web.Cors
{
    public class CorsPolicy
    {
        public bool AllowAnyHeader { get; set; }

        public bool AllowAnyMethod { get; set; }

        public bool SupportsCredentials { get; set; }

        public IList<string> Origins { get; } = new List<string>();

        public override string ToString()
        {
            return $"AllowAnyHeader: {AllowAnyHeader}, AllowAnyMethod: {AllowAnyMethod}, SupportsCredentials: {SupportsCredentials}, Origins: {{{string.Join(",", Origins)}}}";
        }
    }
}
