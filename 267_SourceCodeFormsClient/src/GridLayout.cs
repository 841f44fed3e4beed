/*
 * Models a grid layout whose column and row collections are read from an archive, or are created
 * empty on first access. It keeps the container and parent layout it was built with, and its
 * columns and rows use these to link their own controls. Its own control is not created here; it
 * is found by searching the parent flow layout.
 */
#region Imports

using System;

#endregion

namespace SourceCode.Forms.Client
{
	/// <summary>The grid layout model.</summary>
	public sealed class GridLayout : ILayoutInternal
	{
		#region Private Fields

		private IControlContainer _container;
		private ILayout _parentLayout;
		private Control _control;
		private GridColumnCollection _columns;
		private GridRowCollection _rows;

		#endregion

		#region Private Construction
		private GridLayout() { }
		#endregion

		#region Internal Construction

		internal GridLayout(IControlContainer container, ILayout parentLayout)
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

		/// <summary>The style settings of the grid layout.</summary>
		public Styling.Style Style { get { return Control != null ? Control.Styles.DefaultStyle : null; } }

		/// <summary>The control linked to this item.</summary>
		public Control Control
		{
			get
			{
				#region Link to shared control

				// The search runs only while nothing is cached. It finds a control only when the
				// parent is a flow layout with an item whose Layout is this same instance.
				// Otherwise null is returned and the search repeats on the next access.
				if (_control == null && _parentLayout != null)
				{
					FlowLayout parentLayout = _parentLayout as FlowLayout;
					if (parentLayout != null)
					{
						foreach (FlowItem item in parentLayout.Items)
						{
							if (item.Layout == this)
							{
								_control = item.Control;
								break;
							}
						}
					}
				}

				#endregion

				return _control;
			}
		}

		/// <summary>The collection of columns in this grid layout.</summary>
		public GridColumnCollection Columns
		{
			get
			{
				if (_columns == null)
					_columns = new GridColumnCollection(this);
				return _columns;
			}
		}

		/// <summary>The collection of rows in this grid layout.</summary>
		public GridRowCollection Rows
		{
			get
			{
				if (_rows == null)
					_rows = new GridRowCollection(this);
				return _rows;
			}
		}

		#endregion

		#region Internal Methods

		internal void Load(Serialization.ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			// The column flag and data come before the row flag and data, so this order must match
			// the archive. A false flag leaves the collection null until its getter creates an
			// empty one.
			if (ax.GetBool())
			{
				_columns = new GridColumnCollection(this);
				_columns.Load(ax);
			}
			else
				_columns = null;

			if (ax.GetBool())
			{
				_rows = new GridRowCollection(this);
				_rows.Load(ax);
			}
			else
				_rows = null;
		}

		#endregion

		#region ILayout Members

		LayoutType ILayout.LayoutType { get { return LayoutType.Grid; } }
		/// <summary>
		/// Without a linked control, the type falls back to the table type for the container's
		/// platform, so the container must not be null.
		/// </summary>
		ControlType ILayout.Type { get { return Control != null ? Control.Type : ControlType.Get("Table", _container.Platform); } }
		IControlContainer ILayoutInternal.Container { get { return _container; } }

		#endregion
	}
}
