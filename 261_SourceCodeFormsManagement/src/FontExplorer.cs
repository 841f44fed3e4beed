/*
 * Holds a FontCollection built with a back-reference to this explorer, and hands archive loading
 * and saving straight to that collection once the archive has been checked for null.
 */
using SourceCode.Forms.Management.Filters;
using SourceCode.Serialization;

namespace SourceCode.Forms.Management 
{
	public class FontExplorer 
	{
		internal FontExplorer(FormsManager manager)
		{
			this.Manager = manager;
			this.Fonts = new FontCollection(this);
		}

		internal FormsManager Manager
		{
			get;
			private set;
		}

		public FontCollection Fonts
		{
			get;
			private set;
		}

		internal void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			this.Fonts.Load(ax);
		}

		internal void Save(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			this.Fonts.Save(ax);
		}
	}
}
