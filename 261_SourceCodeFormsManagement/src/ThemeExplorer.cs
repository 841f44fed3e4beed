/*
 * Holds a ThemeCollection built with a back-reference to this explorer, and hands archive loading
 * and saving to that collection once the archive has been checked for null.
 */
using SourceCode.Forms.Management.Filters;
using SourceCode.Serialization;

namespace SourceCode.Forms.Management 
{
	public class ThemeExplorer 
	{
		internal ThemeExplorer(FormsManager manager)
		{
			this.Manager = manager;
			this.Themes = new ThemeCollection(this);
		}

		internal FormsManager Manager
		{
			get;
			private set;
		}

		public ThemeCollection Themes
		{
			get;
			private set;
		}

		internal void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			this.Themes.Load(ax);
		}

		internal void Save(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			this.Themes.Save(ax);
		}
	}
}
