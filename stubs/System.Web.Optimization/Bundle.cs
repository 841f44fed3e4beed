using System.Collections.Generic;

// Stand-in (see the project file): a bundle's virtual path, the files it joins in order (each with the item
// transforms it goes through), the token that joins them and the transforms of the joined response.
namespace System.Web.Optimization
{
    public class Bundle
    {
        private readonly List<string> _items = new List<string>();

        public Bundle(string virtualPath)
        {
            Path = virtualPath;
        }

        public Bundle(string virtualPath, string cdnPath, params IBundleTransform[] transforms)
            : this(virtualPath)
        {
            CdnPath = cdnPath;
            foreach (IBundleTransform transform in transforms ?? new IBundleTransform[0])
                Transforms.Add(transform);
        }

        public string Path { get; }

        public string CdnPath { get; set; }

        public string ConcatenationToken { get; set; }

        public IList<IBundleTransform> Transforms { get; } = new List<IBundleTransform>();

        public IList<string> Items => _items;

        public IDictionary<string, IItemTransform[]> ItemTransforms { get; } = new Dictionary<string, IItemTransform[]>();

        public virtual Bundle Include(params string[] virtualPaths)
        {
            _items.AddRange(virtualPaths);
            return this;
        }

        public virtual Bundle Include(string virtualPath, params IItemTransform[] transforms)
        {
            _items.Add(virtualPath);
            ItemTransforms[virtualPath] = transforms;
            return this;
        }
    }
}
