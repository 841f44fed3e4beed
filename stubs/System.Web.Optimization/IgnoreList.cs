using System.Collections.Generic;

// Stand-in (see the project file): the file names (patterns) bundles leave out.
namespace System.Web.Optimization
{
    public class IgnoreList
    {
        private readonly List<string> _patterns = new List<string>();

        public IEnumerable<string> Patterns => _patterns;

        public void Ignore(string item)
        {
            _patterns.Add(item);
        }
    }
}
