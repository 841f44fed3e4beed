#region Imports

using System;

#endregion

namespace SourceCode.Forms.Client
{
	/// <summary>The section is a part of a Section model, and is used to organize the concept of a section in a view or form.</summary>
	public sealed class Section
	{
		#region Private Fields

		private Guid _guid;
		/// <summary>
		/// Required by Control, Layout and Load, all of which read its Container.
		/// </summary>
		private SectionLayout _parentLayout;
		private SectionType _sectionType;
		private ILayout _layout;
		private FlowLayout _defaultLayout;
		private Control _control;

		#endregion

		#region Private Construction

		private Section() { }

		#endregion

		#region Internal Construction

		internal Section(SectionLayout parentLayout) { _parentLayout = parentLayout; }

		#endregion

		#region Public Properties

		/// <summary>Gets the id of the section.</summary>
		public Guid Guid { get { return _guid; } }

		/// <summary>The style settings of the section.</summary>
		public Styling.Style Style { get { return Control.Styles.DefaultStyle; } }

		/// <summary>The control linked to this item.</summary>
		public Control Control
		{
			get
			{
				#region Link to shared control

				// Resolved once and then cached; with no parent layout this falls through to the
				// exception.
				if (_control == null && _parentLayout != null)
				{
					IControlContainer container = _parentLayout.Container;
					if (container != null)
					{
						// Reuses the control the container already holds for this id.
						if (container.Controls.Contains(_guid))	// Only if not already created the control since earlier time. 
							_control = container.Controls[_guid];

						if (_control == null)
						{
							// The control type name comes from the class name, so renaming the
							// class changes the control type that is created.
							if (container is View)
								_control = new Control((View)container, GetType().Name);
							else
								_control = new Control((Form)container, GetType().Name);
						}
					}
				}

				#endregion

				if (_control == null)
					throw new InvalidOperationException(SR.GetString("ErrorLinkedControlCouldNotBeFoundInContainer", GetType().Name, Guid));

				return _control;
			}
		}

		/// <summary>Gets a reference to the layout in which the section has a place.</summary>
		public SectionLayout ParentLayout { get { return _parentLayout; } }

		/// <summary>Gets the type of the section.</summary>
		public SectionType SectionType { get { return _sectionType; } }

		/// <summary>
		/// Gets the layout which is a child item to this section. If none has been loaded, a flow layout is created on first access.
		/// </summary>
		public ILayout Layout
		{
			get
			{
				// Layout is never null: when nothing was loaded, an empty flow layout is created
				// here and becomes the default for Items.
				if (_layout == null)
				{
					// Dereferences the parent layout, so a section constructed without one throws
					// here.
					_defaultLayout = new FlowLayout(_parentLayout.Container, _parentLayout);
					_layout = _defaultLayout;
				}
				return _layout;
			}
		}

		/// <summary>If this is a default layout, you can access the items of it through this.</summary>
		public FlowItemCollection Items { get { return _defaultLayout != null ? _defaultLayout.Items : null; } }

		/// <summary>The properties of the section.</summary>
		/// <remarks>This must not be fetched and cache during startup of the form because all the control may not have created its PropertyCollection in then, and it will in return fail, if you use this on that time.</remarks>
		public PropertyCollection Properties { get { return Control.Properties; } }

		#endregion

		#region Internal Methods

		internal void Load(Serialization.ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			_guid = ax.GetGuid();
			// The integer is cast without range checks, so an unknown value becomes an undefined
			// SectionType.
			_sectionType = (SectionType)ax.GetInt32();
			if (ax.GetBool())
			{
				_layout = LayoutUtil.Create(_parentLayout.Container, _parentLayout, ax);
				_defaultLayout = _layout is FlowLayout ? (FlowLayout)_layout : null;
			}
			else
				_layout = _defaultLayout = null;
		}

		#endregion
	}
}
