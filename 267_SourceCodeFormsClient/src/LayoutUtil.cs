/*
 * Builds a layout from an archive. It reads an integer type tag, creates the matching flow, grid
 * or section layout for the given container and parent, and lets that layout read the rest.
 */
#region Imports

using System;

#endregion

namespace SourceCode.Forms.Client
{
	internal static class LayoutUtil
	{
		internal static ILayout Create(IControlContainer container, ILayout parent, Serialization.ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			LayoutType layoutType = (LayoutType)ax.GetInt32();

			ILayout layout = null;
			// An unknown tag returns null and reads nothing further.
			switch (layoutType)
			{
				case LayoutType.Flow:
					FlowLayout flowLayout = new FlowLayout(container, parent);
					flowLayout.Load(ax);
					layout = flowLayout;
					break;
				case LayoutType.Grid:
					GridLayout gridLayout = new GridLayout(container, parent);
					gridLayout.Load(ax);
					layout = gridLayout;
					break;
				case LayoutType.Section:
					SectionLayout sectionLayout = new SectionLayout(container, parent);
					sectionLayout.Load(ax);
					layout = sectionLayout;
					break;
			}

			return layout;
		}

	}
}
