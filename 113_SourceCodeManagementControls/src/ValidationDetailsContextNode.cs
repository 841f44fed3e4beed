/*
 * Presents a set of validation results as a flat, single-level tree of rows.
 * ValidationDetailsContextView implements the tree model: asked for the root's children, it
 * removes duplicate results and wraps each in a ValidationDetailsContextNode, which copies the
 * name, type label, icon and message for display. Every row is a leaf and every path reports
 * expanded, so the tree never drills down. Dispose drops the results and every event handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.Management.Controls;
using SourceCode.Management.Controls.Framework;
using SourceCode.Management.Controls.Tree;

namespace SourceCode.Management.Controls
{
    public class ValidationDetailsContextNode
    {
        string _message;
        string _type;
        string _name;

        Image _typeIcon;
        ValidationResult _underlyingResult;

        /// <summary>
        /// All display values are read once here, so later changes to the result's source are not
        /// reflected in the row.
        /// </summary>
        public ValidationDetailsContextNode(ValidationResult result)
        {
            if (result == null)
            {
                throw new ArgumentNullException("result");
            }

            _underlyingResult = result;
            _name = result.Source.Name;

            var memberSource = string.Empty;
            if (result.Source is MemberItemBase)
            {
                memberSource = ((MemberItemBase)result.Source).DisplayName;
            }
            else if (result.Source is MemberRefBase)
            {
                memberSource = ((MemberRefBase)result.Source).DisplayName;
            }

            // A non-empty display name that differs from Source.Name wins; for example Name
            // "Field1" with DisplayName "Due Date" shows "Due Date", while an empty display name
            // keeps "Field1".
            if (!string.IsNullOrEmpty(memberSource) && !_name.Equals(memberSource, StringComparison.Ordinal))
            {
                _name = memberSource;
            }

            _type = UIModelConstants.GetItemType(result.Source);
            _typeIcon = UIModelConstants.GetImage(result.Source, true);
            _message = result.Message;
        }

        public string Type
        {
            get { return _type; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string Message
        {
            get { return _message; }
        }

        public Image Image
        {
            get { return _typeIcon; }
        }

        internal ValidationResult UnderlyingResult
        {
            get { return _underlyingResult; }
        }
    }

    public class ValidationDetailsContextView : IViewModel, ITreeModel
    {
        IValidationResults _results;

        public ValidationDetailsContextView(IValidationResults results)
        {
            if (results == null)
            {
                throw new ArgumentNullException("results");
            }

            _results = results;
        }

        public Action<IEnumerable<ViewModelNode>, System.Windows.Forms.CheckState> CheckNodeBehaviour { get; set; }

        /// <summary>
        /// Only the empty (root) path has children; duplicates are dropped with
        /// ValidationResultsComparer.Default, and since this is an iterator a fresh set of node
        /// objects is built on each enumeration.
        /// </summary>
        public IEnumerable<ValidationDetailsContextNode> GetChildren(TreePath treePath)
        {
            if (treePath.IsEmpty())
            {
                foreach (var b in _results.Distinct(ValidationResultsComparer.Default))
                {
                    yield return new ValidationDetailsContextNode(b);
                }
            }
        }

        /// <summary>
        /// Non-generic ITreeModel entry point; it forwards to the typed GetChildren so both yield
        /// the same rows.
        /// </summary>
        System.Collections.IEnumerable ITreeModel.GetChildren(TreePath treePath)
        {
            foreach (var item in GetChildren(treePath))
            {
                yield return item;
            }
        }

        /// <summary>
        /// Always true, which keeps every row flat under the root.
        /// </summary>
        public bool IsLeaf(TreePath treePath)
        {
            return true;
        }

        public bool IsExpanded(TreePath treePath)
        {
            return true;
        }

        /// <summary>
        /// Each event has a private backing delegate so the raising methods and Dispose can reach
        /// the handler list directly.
        /// </summary>
        event EventHandler<TreeModelEventArgs> _nodesChanged;
        public event EventHandler<TreeModelEventArgs> NodesChanged
        {
            add { _nodesChanged += value; }
            remove { _nodesChanged -= value; }
        }

        event EventHandler<TreePathEventArgs> _structureChanged;
        public event EventHandler<TreePathEventArgs> StructureChanged
        {
            add { _structureChanged += value; }
            remove { _structureChanged -= value; }
        }

        event EventHandler<TreeModelEventArgs> _nodesRemoved;
        public event EventHandler<TreeModelEventArgs> NodesRemoved
        {
            add { _nodesRemoved += value; }
            remove { _nodesRemoved -= value; }
        }

        event EventHandler<TreeModelEventArgs> _nodesInserted;
        public event EventHandler<TreeModelEventArgs> NodesInserted
        {
            add { _nodesInserted += value; }
            remove { _nodesInserted -= value; }
        }

        /// <summary>
        /// These four methods raise the matching event with this view as sender and the caller's
        /// arguments.
        /// </summary>
        public void OnNodeInserted(TreeModelEventArgs args)
        {
            _nodesInserted(this, args);
        }

        public void OnNodeRemoved(TreeModelEventArgs args)
        {
            _nodesRemoved(this, args);
        }

        public void OnStructureChanged(TreePathEventArgs args)
        {
            _structureChanged(this, args);
        }

        public void OnNodesChanged(TreeModelEventArgs args)
        {
            _nodesChanged(this, args);
        }


        /// <summary>
        /// The view offers no services; every request gets null.
        /// </summary>
        public object GetService(Type serviceType)
        {
            return null;
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clears the results and all four handler lists so the view holds no references to
        /// subscribers or results after disposal.
        /// </summary>
        void Dispose(bool disposing)
        {
            _results = null;
            _structureChanged = null;
            _nodesChanged = null;
            _nodesInserted = null;
            _nodesRemoved = null;
        }
    }
}
