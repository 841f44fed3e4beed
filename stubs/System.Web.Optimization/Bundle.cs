using System.Collections.Generic;

// Stand-in (see the project file): a bundle's virtual path and the files it joins, in order.
namespace System.Web.Optimization
{
    public class Bundle
    {
        private readonly List<string> _items = new List<string>();

        public Bundle(string virtualPath)
        {
            Path = virtualPath;
        }

        public string Path { get; }

        public IList<string> Items => _items;

        public Bundle Include(params string[] virtualPaths)
        {
            _items.AddRange(virtualPaths);
            return this;
        }
    }
}
