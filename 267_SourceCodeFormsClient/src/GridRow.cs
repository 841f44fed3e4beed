#region Imports

using System;

#endregion

namespace SourceCode.Forms.Client
{
	/// <summary>The grid row class corresponds to a row in a grid layout.</summary>
	public sealed class GridRow
	{
		#region Private Fields

		private Guid _guid;
		private GridLayout _parentLayout;
		private GridCellCollection _cells;
		private Control _control;

		#endregion

		#region Private Construction

		/// <summary>
		/// Blocks construction without a parent layout, which Control and cell loading need.
		/// </summary>
		private GridRow() { }

		#endregion

		#region Internal Construction

		internal GridRow(GridLayout parentLayout) { _parentLayout = parentLayout; }
		public GridRow(GridLayout parentLayout, Guid guid) { _parentLayout = parentLayout; _guid = guid; }

		#endregion

		#region Public Properties

		/// <summary>The Id of the row.</summary>
		public Guid Guid { get { return _guid; } }

		/// <summary>The layout which owns the row.</summary>
		public GridLayout ParentLayout { get { return _parentLayout; } }

		/// <summary>The style settings of the row</summary>
		public Styling.Style Style { get { return Control.Styles.DefaultStyle; } }

		/// <summary>The collection of cells in this grid row.</summary>
		public GridCellCollection Cells
		{
			// Created lazily, so a row loaded without cells still returns an empty collection
			// instead of null.
			get
			{
				if (_cells == null)
					_cells = new GridCellCollection(this);
				return _cells;
			}
		}

		/// <summary>The properties of the row.</summary>
		/// <remarks>This must not be fetched and cache during startup of the form because all the control may not have created its PropertyCollection in then, and it will in return fail, if you use this on that time.</remarks>
		public PropertyCollection Properties { get { return Control.Properties; } }

		/// <summary>The control linked to this item.</summary>
		public Control Control
		{
			get
			{
				#region Link to shared control

				// Resolved once and then cached, so later changes to the container are not seen.
				if (_control == null)
				{
					ILayout layout = ParentLayout;
					if (layout != null)
					{
						// GridLayout implements ILayoutInternal, so this cast always succeeds for
						// the declared parent type.
						IControlContainer container = ((ILayoutInternal)layout).Container;
						if (container != null)
						{
							// Reuses the control the container already holds for this id.
							if (container.Controls.Contains(_guid))	// Only if not already created the control since earlier time. 
								_control = container.Controls[_guid];

							if (_control == null)
							{
								// Any container that is not a View is cast to Form, so a container
								// of another type throws InvalidCastException here.
								if (container is View)
									_control = new Control((View)container, "Row");
								else
									_control = new Control((Form)container, "Row");
							}
						}
					}
				}

				#endregion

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

			// The Guid is read first, followed by a presence flag for the cell block.
			_guid = ax.GetGuid();
			if (ax.GetBool())
			{
				// The row must be constructed with its parent layout before this, because cell
				// loading reads the row's parent layout.
				_cells = new GridCellCollection(this);
				_cells.Load(ax);
			}
			else
				_cells = null;
		}

		#endregion
	}
}
