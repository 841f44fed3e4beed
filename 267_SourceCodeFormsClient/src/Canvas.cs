/*
 * Holds the layout tree of a control container, either read from an archive by Load or built as an
 * empty section layout the first time Layout is read. The Body, Header, Footer, ToolBar and
 * Sections shortcuts pass through to that layout only when it is a SectionLayout. They return null
 * otherwise, including before Layout or Load has run.
 */
using System;
using System.IO;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Represents a canvas.
	/// </summary>
	public sealed class Canvas
	{
		IControlContainer _container;
		ILayout _layout;
		/// <summary>
		/// Set only together with _layout, and only when the layout is a SectionLayout; the section
		/// shortcuts read through this field.
		/// </summary>
		SectionLayout _defaultLayout;

		private Canvas() { }

		internal Canvas(IControlContainer container)
		{
			_container = container;
		}

		internal IControlContainer Container
		{
			get { return _container; }
		}

		/// <summary/>
		public ILayout Layout
		{
			get
			{
				if (_layout == null)
				{
					// Builds an empty section layout with no parent and stores it in both fields,
					// so the section shortcuts begin returning sections.
					var section = new SectionLayout(_container, null);
					_defaultLayout = section;
					_layout = section;
				}

				return _layout;
			}
		}

		/// <summary/>
		public Section Body
		{
			get
			{
				if (_defaultLayout != null)
					return _defaultLayout.Body;
				else
					return null;
			}
		}

		/// <summary/>
		public Section Header
		{
			get
			{
				if (_defaultLayout != null)
					return _defaultLayout.Header;
				else
					return null;
			}
		}

		/// <summary/>
		public Section Footer
		{
			get
			{
				if (_defaultLayout != null)
					return _defaultLayout.Footer;
				else
					return null;
			}
		}

		/// <summary/>
		public Section ToolBar
		{
			get
			{
				if (_defaultLayout != null)
					return _defaultLayout.ToolBar;
				else
					return null;
			}
		}

		/// <summary/>
		public SectionCollection Sections
		{
			get 
			{
				if (_defaultLayout != null)
					return _defaultLayout.Sections;
				else
					return null;
			}
		}

		internal void Load(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			// A leading flag says whether layout data follows. When it is false, both fields are
			// cleared, so the next read of Layout builds a fresh default.
			if (ax.GetBool())
			{
				_layout = LayoutUtil.Create(_container, null, ax);

				if (_layout is SectionLayout)
					_defaultLayout = _layout as SectionLayout;
				else
					_defaultLayout = null;
			}
			else
			{
				_layout = null;
				_defaultLayout = null;
			}
		}
	}
}
