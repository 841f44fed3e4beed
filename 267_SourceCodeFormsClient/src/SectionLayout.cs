/*
 * Models a section layout whose sections, such as body, header, footer and toolbar, are read from
 * an archive or created empty on first access. Each section is built with this layout as its
 * parent and can load a nested layout through the layout factory, so layouts can nest.
 */
#region Imports

using System;

#endregion

namespace SourceCode.Forms.Client
{
	/// <summary>The section layout model.</summary>
	public sealed class SectionLayout : ILayoutInternal
	{
		#region Private Fields

		private IControlContainer _container;
		private ILayout _parentLayout;
		private SectionCollection _sections;

		#endregion

		#region Private Construction
		private SectionLayout() { }
		#endregion

		#region Internal Construction
		
		internal SectionLayout(IControlContainer container, ILayout parentLayout)
		{
			_container = container;
			_parentLayout = parentLayout;
		}

		#endregion

		#region Internal Properties

		internal IControlContainer Container { get { return _container; } }
		internal ILayout ParentLayout { get { return _parentLayout; } }

		#endregion

		#region Public Properties

		/// <summary>The body section.</summary>
		public Section Body { get { return Sections.GetItemByType(SectionType.Body); } }

		/// <summary>The header section.</summary>
		public Section Header { get { return Sections.GetItemByType(SectionType.Header); } }

		/// <summary>The footer section.</summary>
		public Section Footer { get { return Sections.GetItemByType(SectionType.Footer); } }

		/// <summary>The toolbar section.</summary>
		public Section ToolBar { get { return Sections.GetItemByType(SectionType.ToolBar); } }

		/// <summary>The collection of sections in this section layout..</summary>
		public SectionCollection Sections
		{
			// Created empty on first access, so the Body, Header, Footer and ToolBar lookups never
			// meet null. Each lookup scans the list and returns the first section of its type, or
			// null.
			get
			{
				if (_sections == null)
					_sections = new SectionCollection(this);
				return _sections;
			}
		}

		#endregion

		#region Internal Methods

		internal void Load(Serialization.ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			// A false flag clears the sections, and the getter later supplies an empty collection.
			if (ax.GetBool())
			{
				_sections = new SectionCollection(this);
				_sections.Load(ax);
			}
			else
				_sections = null;
		}

		#endregion

		#region ILayout Members

		LayoutType ILayout.LayoutType { get { return LayoutType.Section; } }
		/// <summary>
		/// The type never depends on a linked control. It is always the section renderer type for
		/// the container's platform.
		/// </summary>
		ControlType ILayout.Type { get { return ControlType.Get("SectionRenderer", _container.Platform); } }
		IControlContainer ILayoutInternal.Container { get { return _container; } }

		#endregion
	}
}
