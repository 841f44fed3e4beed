#region Imports

using System;

#endregion

namespace SourceCode.Forms.Client
{
	/// <summary>A column of a grid layout.</summary>
	public sealed class GridColumn
	{
		#region Private Fields

		/// <summary>
		/// Starts as an empty Guid until Load or the id constructor sets it; Control looks up the
		/// shared control by this value.
		/// </summary>
		private Guid _guid;
		private GridLayout _parentLayout;
		private Control _control;

		#endregion

		#region Private Construction

		private GridColumn() { }

		#endregion

		#region Internal Construction

		internal GridColumn(GridLayout parentLayout) { _parentLayout = parentLayout; }
		public GridColumn(GridLayout parentLayout, Guid guid) { _parentLayout = parentLayout; _guid = guid; }

		#endregion

		#region Public Properties

		/// <summary>The Id of the column.</summary>
		public Guid Guid { get { return _guid; } }

		/// <summary>The layout which owns the column.</summary>
		public GridLayout ParentLayout { get { return _parentLayout; } }

		/// <summary>Gets the size of the column.</summary>
		public string Size { get { return Control.Properties["Size"]; } }

		/// <summary>The style settings of the column</summary>
		public Styling.Style Style { get { return Control.Styles.DefaultStyle; } }

		/// <summary>The properties of the column.</summary>
		/// <remarks>This must not be fetched and cache during startup of the form because all the control may not have created its PropertyCollection in then, and it will in return fail, if you use this on that time.</remarks>
		public PropertyCollection Properties { get { return Control.Properties; } }

		/// <summary>The control linked to this item.</summary>
		public Control Control
		{
			get
			{
				#region Link to shared control

				// Resolved once and then cached for the life of the column.
				if (_control == null)
				{
					GridLayout layout = ParentLayout;
					if (layout != null)
					{
						IControlContainer container = layout.Container;
						if (container != null)
						{
							// Reuses the control the container already holds for this id rather
							// than creating a second one.
							if (container.Controls.Contains(_guid))	// Only if not already created the control since earlier time. 
								_control = container.Controls[_guid];

							if (_control == null)
							{
								// Any container that is not a View is cast to Form, so a container
								// of another type throws InvalidCastException here.
								if (container is View)
									_control = new Control((View)container, "Column");
								else
									_control = new Control((Form)container, "Column");
							}
						}
					}
				}

				#endregion

				// Reached only when the parent layout or its container is null.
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
		}

		#endregion
	}
}
