/*
 * Tree node icon that uses the base NodeIcon image when there is one and otherwise falls back to
 * built-in leaf, open-folder or closed-folder images.
 */
namespace SourceCode.Management.Controls.Tree.NodeControls
{
	public class NodeStateIcon : NodeIcon
	{
		#region privates

		System.Drawing.Image _leaf;
		System.Drawing.Image _opened;
		System.Drawing.Image _closed;

		#endregion

		#region constructors

		public NodeStateIcon()
		{
			_leaf = MakeTransparent(SourceCode.Management.Controls.Properties.Resources.UnknownType);
			_opened = MakeTransparent(SourceCode.Management.Controls.Properties.Resources.FolderOpen16);
			_closed = MakeTransparent(SourceCode.Management.Controls.Properties.Resources.FolderClosed16);
		}

		/// <summary>
		/// Takes the top-left pixel's colour as the background and makes it transparent, changing
		/// and returning the same bitmap.
		/// </summary>
		static System.Drawing.Image MakeTransparent(System.Drawing.Bitmap bitmap)
		{
			bitmap.MakeTransparent(bitmap.GetPixel(0, 0));
			return bitmap;
		}

		#endregion
		
		#region methodes

		public override System.Drawing.Image GetIcon(TreeNodeAdv node)
		{
			var icon = base.GetIcon(node);
			if (icon != null)
				return icon;

			if (node.IsLeaf)
				return _leaf;

			// A non-leaf that is collapsed or cannot expand gets the closed folder.
			if (node.CanExpand && node.IsExpanded)
				return _opened;

			return _closed;
		}

		#endregion

	}
}
