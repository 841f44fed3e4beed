#region Imports

using System;

#endregion

namespace SourceCode.Forms.Client
{
	/// <summary>The cell of a grid.</summary>
	public sealed class GridCell
	{
		#region Private Fields

		/// <summary>
		/// Starts as an empty Guid until Load reads one or the id constructor supplies it; Control
		/// looks up the shared control by this value.
		/// </summary>
		private Guid _guid;
		private GridRow _row;
		private int _columnSpan;
		private int _rowSpan;
		private ILayout _layout;
		private FlowLayout _defaultLayout;
		private Control _control;

		#endregion

		#region Private Construction
		private GridCell() { }
		#endregion

		#region Public Construction

		public GridCell(GridRow row)
		{
			_row = row;
		}

		public GridCell(GridRow row, Guid id)
		{
			_row = row;
			_guid = id;
		}

		#endregion

		#region Public Properties

		/// <summary>The id of the cell.</summary>
		public Guid Guid { get { return _guid; } }

		/// <summary>The row that contains the cell.</summary>
		public GridRow Row { get { return _row; } }

		/// <summary>The number of columns the cell spans.</summary>
		public int ColumnSpan { get { return _columnSpan; } }

		/// <summary>The number of rows the cell spans.</summary>
		public int RowSpan { get { return _rowSpan; } }

		/// <summary>The style settings of the cell</summary>
		public Styling.Style Style { get { return Control.Styles.DefaultStyle; } }

		/// <summary>The layout of the cell.</summary>
		public ILayout Layout { get { return _layout; } }

		/// <summary>If this is a flow layout, the collection of its items.</summary>
		public FlowItemCollection Items
		{
			get { return _defaultLayout != null ? _defaultLayout.Items : null; }
		}

		/// <summary>The properties of the cell.</summary>
		/// <remarks>This must not be fetched and cache during startup of the form because all the control may not have created its PropertyCollection in then, and it will in return fail, if you use this on that time.</remarks>
		public PropertyCollection Properties { get { return Control.Properties; } }

		/// <summary>The control linked to this item.</summary>
		public Control Control
		{
			get
			{
				#region Link to shared control

				// Resolved once and then cached; later calls never look the container up again.
				if (_control == null)
				{
					GridRow row = Row;
					if (row != null)
					{
						ILayout layout = row.ParentLayout;
						if (layout != null)
						{
							IControlContainer container = ((ILayoutInternal)layout).Container;
							if (container != null)
							{
								// Reuses the control the container already holds for this id, so
								// the cell shares it with other users of the container.
								if (container.Controls.Contains(_guid))	// Only if not already created the control since earlier time. 
									_control = container.Controls[_guid];

								if (_control == null)
								{
									// Any container that is not a View is cast to Form, so a
									// container of another type throws InvalidCastException here.
									if (container is View)
										_control = new Control((View)container, "Cell");
									else
										_control = new Control((Form)container, "Cell");
								}
							}
						}
					}
				}

				#endregion

				// Reached when the row, its layout or the layout's container is null, so there is
				// nothing to link to.
				if (_control == null)
					throw new InvalidOperationException(SR.GetString("ErrorLinkedControlCouldNotBeFoundInContainer", GetType().Name, Guid));

				return _control;
			}
		}

		#endregion

		#region Internal Methods

		internal void Load(Serialization.ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			_guid = ax.GetGuid();
			_columnSpan = ax.GetInt32();
			_rowSpan = ax.GetInt32();
			// A flag in the archive says whether a nested layout follows; the next reads depend on
			// it.
			if (ax.GetBool())
			{
				// Requires the row and its parent layout to be set before Load, or this
				// dereferences null.
				_layout = LayoutUtil.Create(_row.ParentLayout.Container, _row.ParentLayout, ax);
				// Only a flow layout is kept as the default layout, so Items is null for grid and
				// section layouts.
				_defaultLayout = _layout is FlowLayout ? (FlowLayout)_layout : null;
			}
			else
				_layout = _defaultLayout = null;
		}

		#endregion
	}
}
