using System;
using System.Linq;

namespace SourceCode.Management.Controls.Tree
{
    /// <summary>
    /// The nodes from the top of a tree model down to one node. The empty path stands for the
    /// model's root.
    /// </summary>
    public class TreePath
    {
        public static readonly TreePath Empty = new TreePath();

        private readonly object[] _path;

        public TreePath()
        {
            _path = new object[0];
        }

        public TreePath(object node)
        {
            _path = new[] { node };
        }

        public TreePath(object[] path)
        {
            _path = path ?? throw new ArgumentNullException("path");
        }

        public TreePath(TreePath parent, object node)
        {
            _path = parent._path.Concat(new[] { node }).ToArray();
        }

        public object[] FullPath
        {
            get { return _path; }
        }

        /// <summary>
        /// The node the path leads to; null for the empty path.
        /// </summary>
        public object LastNode
        {
            get { return _path.Length > 0 ? _path[_path.Length - 1] : null; }
        }

        public bool IsEmpty()
        {
            return _path.Length == 0;
        }

        /// <summary>
        /// Two paths are the same when they hold the same nodes in the same order.
        /// </summary>
        public bool SameAs(TreePath other)
        {
            if (other == null || other._path.Length != _path.Length)
                return false;
            for (int i = 0; i < _path.Length; i++)
            {
                if (!Equals(_path[i], other._path[i]))
                    return false;
            }
            return true;
        }
    }
}
