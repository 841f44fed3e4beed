/*
 * Describes a view: its metadata, its flag bits, and its collections of sources, expressions,
 * controls, events, validation groups, parameters and translations. Load reads all of these from
 * one archive stream in a fixed order. Each collection block is preceded by a presence flag; an
 * absent block leaves its field null, and the getter later creates a new collection on demand.
 * After loading, UpdateControls walks the canvas body and copies each grid row's Template property
 * onto the controls in its cells. Styles and Properties come from the view's own control, which is
 * looked up in Controls by the view's GUID.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using SourceCode.Forms.Client.Caching;
using SourceCode.Forms.Client.Eventing;
using SourceCode.Forms.Client.Styling;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Represents a view.
	/// </summary>
	[DebuggerDisplay("Name={Name}, Type={Type}, Guid={Guid}")]
	public sealed class View : IClientObject, IClientObjectWithGuid, IClientObjectWithName, IControlContainer
	{
		/// <summary>
		/// Holds the cached result of the Source getter; Load does not reset it.
		/// </summary>
		Source _primarySource;
		
		Canvas _canvas;
		SourceCollection _sources;
		ControlCollection _controls;
		ControlExpressionCollection _expressions;
		EventCollection _events;
		ViewParameterCollection _parameters;
		TranslationCollection _translations;
		ValidationGroupCollection _validationGroups;

		/// <summary>
		/// The control whose GUID equals the view's, or a new Control built for the view when none
		/// is found; cached after the first read.
		/// </summary>
		Control _control;

		internal View(string platform)
		{
			Platform = platform;
		}

		/// <summary/>
		public Guid Guid { get; internal set; }

		/// <summary/>
		public string Name { get; internal set; }

		/// <summary/>
		public string DisplayName { get; internal set; }

		/// <summary>
		/// Gets the description.
		/// </summary>
		public string Description { get; internal set; }

		/// <summary/>
		public ViewType Type { get; internal set; }

		/// <summary/>
		public string CreatedBy { get; internal set; }

		/// <summary/>
		public DateTime CreatedDate { get; internal set; }

		/// <summary/>
		public string ModifiedBy { get; internal set; }

		/// <summary/>
		public DateTime ModifiedDate { get; internal set; }

		/// <summary/>
		public bool IsCheckedOut { get; internal set; }

		/// <summary/>
		public string CheckedOutBy { get; internal set; }

		/// <summary/>
		public int Version { get; internal set; }

		/// <summary/>
		public int RenderVersion { get; internal set; }

		internal ViewFlags Flags { get; set; }

		/// <summary/>
		public bool IsSystem
		{
			// Each flag property tests one bit of Flags, which holds the integer value read by
			// Load.
			get { return (Flags & ViewFlags.IsSystem) == ViewFlags.IsSystem; }
		}

		/// <summary/>
		public bool IsInternal
		{
			get { return (Flags & ViewFlags.IsInternal) == ViewFlags.IsInternal; }
		}

		/// <summary/>
		public bool IsAnonymous
		{
			get { return (Flags & ViewFlags.IsAnonymous) == ViewFlags.IsAnonymous; }
		}

		/// <summary/>
		public bool AllowStandalone
		{
			get { return !((Flags & ViewFlags.AllowStandalone) == ViewFlags.AllowStandalone); }
		}

		/// <summary/>
		public bool IsOffline
		{
			get { return (Flags & ViewFlags.IsOffline) == ViewFlags.IsOffline; }
		}

		/// <summary/>
		internal bool IsGenerated
		{
			get { return (Flags & ViewFlags.IsGenerated) == ViewFlags.IsGenerated; }
		}

		/// <summary/>
		internal bool IsUserModified
		{
			get { return (Flags & ViewFlags.IsUserModified) == ViewFlags.IsUserModified; }
		}
		
		/// <summary>
		/// Gets the canvas.
		/// </summary>
		public Canvas Canvas
		{
			get
			{
				if (_canvas == null)
					_canvas = new Canvas(this);

				return _canvas;
			}
		}

		/// <summary/>
		public StyleCollection Styles
		{
			// Reading Styles or Properties forces the Control lookup below, which creates a
			// control when the view has none with its GUID.
			get { return this.Control.Styles; }
		}

		/// <summary/>
		public Source Source
		{
			get
			{
				// Takes the first source marked as primary. When no source is primary the field
				// stays null, so every later read scans Sources again. Reading Sources also
				// creates a new collection if none was loaded.
				if (_primarySource == null)
				{
					foreach (var source in Sources)
					{
						if (source.IsPrimary)
						{
							_primarySource = source;
							break;
						}
					}
				}

				return _primarySource;
			}
		}

		/// <summary>
		/// Gets a collection of properties.
		/// </summary>
		public PropertyCollection Properties
		{
			get { return this.Control.Properties; }
		}

		/// <summary>
		/// Gets a collection of user settings.
		/// </summary>
		[Obsolete("Rather use the SourceCode.Forms.Client.FormsClient.GetUserSettings method")]
		public SettingCollection Settings
		{
			// Builds a new collection on every read, keyed by the view setting type and this
			// view's GUID.
			get { return new SettingCollection(SettingType.View, Guid); }
		}

		/// <summary>
		/// Gets a collection of controls.
		/// </summary>
		public ControlCollection Controls
		{
			get
			{
				if (_controls == null)
					_controls = new ControlCollection(this);

				return _controls;
			}
		}

		/// <summary>
		/// Gets a collection of events.
		/// </summary>
		public EventCollection Events
		{
			get
			{
				if (_events == null)
					_events = new EventCollection(this);

				return _events;
			}
		}

		/// <summary>
		/// Gets a collection of expressions.
		/// </summary>
		public ControlExpressionCollection Expressions
		{
			get
			{
				if (_expressions == null)
					_expressions = new ControlExpressionCollection(this);

				return _expressions;
			}
		}

		/// <summary/>
		public SourceCollection Sources
		{
			get
			{
				if (_sources == null)
					_sources = new SourceCollection(this);

				return _sources;
			}
		}

		/// <summary/>
		public ViewParameterCollection Parameters
		{
			get
			{
				if (_parameters == null)
					_parameters = new ViewParameterCollection(this);

				return _parameters;
			}
		}

		/// <summary>
		/// Gets the access control list.
		/// </summary>
		[Obsolete]
		public ViewPermissions Permissions
		{
			get { return ViewPermissions.None; }
		}

		/// <summary>
		/// Gets the validation groups.
		/// </summary>
		public ValidationGroupCollection ValidationGroups
		{
			get
			{
				if (_validationGroups == null)
					_validationGroups = new ValidationGroupCollection(this);

				return _validationGroups;
			}
		}
		
		/// <summary/>
		public Control Control
		{
			get
			{
				// The view's own control shares the view's GUID. If Controls holds no such
				// control, a new Control is created with this type's name, "View", and kept.
				if (_control == null)
					_control = Controls[Guid];

				if (_control == null)
					_control = new Control(this, GetType().Name);

				if (_control == null)
					throw new InvalidOperationException(SR.GetString("ErrorLinkedControlCouldNotBeFoundInContainer", GetType().Name, Guid));

				return _control;
			}
		}
		
		/// <summary/>
		public string Platform { get; internal set; }

		/// <summary/>
		public CreationMethod CreationMethod
		{
			get { return Global.GetCreationMethod(IsGenerated, IsUserModified); }
		}

		internal void Load(ArchiveX ax)
		{
			// Values are read in a fixed order that must match the stream: identity and metadata,
			// flags, version, checkout state, render version, then the optional blocks.
			ThrowHelper.CheckNull("ax", ax);

			Guid = ax.GetGuid();
			Name = ax.GetString();
			DisplayName = ax.GetString();
			Description = ax.GetString();
			Type = (ViewType)ax.GetInt32();
			CreatedBy = ax.GetString();
			// Dates from the archive are converted to local time before being exposed.
			CreatedDate = ax.GetDateTime().ToLocalTime();
			ModifiedBy = ax.GetString();
			ModifiedDate = ax.GetDateTime().ToLocalTime();
			Flags = (ViewFlags)ax.GetInt32();
			Version = ax.GetInt32();
			IsCheckedOut = ax.GetBool();
			
			// The name of the user who checked out the view is in the stream only when the
			// checkout flag is true, so it is read only in that case.
			if (IsCheckedOut)
			{
				CheckedOutBy = ax.GetString();
			}
			else
			{
				CheckedOutBy = null;
			}

			RenderVersion = ax.GetInt32();

			if (ax.GetBool())
			{
				// View settings are handed to the shared cache and are not kept on this instance.
				var settings = new SettingCollection(SettingType.View, Guid);
				settings.Load(ax);
				SourceCode.Forms.Client.Caching.Cache.SetUserSettings(settings);
			}
			
			// Each block below follows the same rule. A true flag means collection data follows
			// and is loaded into a new collection; false sets the field to null so the getter
			// builds a new one later.
			if (ax.GetBool())
			{
				_sources = new SourceCollection(this);
				_sources.Load(ax);
			}
			else
			{
				_sources = null;
			}

			if (ax.GetBool())
			{
				_expressions = new ControlExpressionCollection(this);
				_expressions.Load(ax);
			}
			else
			{
				_expressions = null;
			}

			if (ax.GetBool())
			{
				_controls = new ControlCollection(this);
				_controls.Load(ax);
			}
			else
			{
				_controls = null;
			}

			if (ax.GetBool())
			{
				_canvas = new Canvas(this);
				_canvas.Load(ax);
			}
			else
			{
				_canvas = null;
			}

			if (ax.GetBool())
			{
				_events = new EventCollection(this);
				_events.Load(ax);
			}
			else
			{
				_events = null;
			}

			if (ax.GetBool())
			{
				_validationGroups = new ValidationGroupCollection(this);
				_validationGroups.Load(ax);
			}
			else
			{
				_validationGroups = null;
			}

			// The parameters block is read only while bytes remain, so shorter streams without it
			// still load. The translations block after it is guarded the same way.
			if (ax.Position < ax.Size)
			{
				if (ax.GetBool())
				{
					_parameters = new ViewParameterCollection(this);
					_parameters.Load(ax);
				}
				else
				{
					_parameters = null;
				}
			}

			if (ax.Position < ax.Size)
			{
				if (ax.GetBool())
				{
					_translations = new TranslationCollection();
					_translations.Load(ax);
				}
				else
				{
					_translations = null;
				}
			}

			// Runs after the canvas block has been loaded, because it reads the body's rows.
			UpdateControls();
		}

		internal void UpdateControls()
		{
			// Only rows directly under the canvas body's flow items are scanned. A missing canvas,
			// body or item list leaves every control unchanged.
			if (_canvas != null && _canvas.Body != null && _canvas.Body.Items != null)
			{
				foreach (FlowItem item in _canvas.Body.Items)
				{
					if (item.Rows != null)
					{
						foreach (GridRow row in item.Rows)
						{
							string template = row.Properties["Template"];

							if (!string.IsNullOrEmpty(template))
							{
								string uppercaseTemplate = template.ToUpperInvariant();

								// The match ignores case: a Template of "edit" becomes "EDIT",
								// passes this test, and Enum.Parse with ignoreCase true maps it to
								// the enum member of that name. Any other value leaves the row's
								// controls untouched.
								if (uppercaseTemplate == "DISPLAY" || uppercaseTemplate == "EDIT" || uppercaseTemplate == "HEADER" || uppercaseTemplate == "FOOTER")
								{
									this.SetControlTemplates(row.Cells, (ControlTemplateType)Enum.Parse(typeof(ControlTemplateType), template, true));
								}
							}
						}
					}
				}
			}
		}

		private void SetControlTemplates(GridCellCollection items, ControlTemplateType template)
		{
			foreach (GridCell cell in items)
			{
				if (cell.Items != null)
				{
					foreach (FlowItem item in cell.Items)
					{
						// Only flow items that are controls with a resolved Control receive the
						// template; other item types in the cell are skipped.
						if (item.ItemType == FlowItemType.Control && item.Control != null)
						{
							item.Control.Template = template;
						}
					}
				}
			}
		}

		/// <summary>
		/// The explicit interface member returns the public Controls, so callers going through
		/// IControlContainer get the same lazily created collection.
		/// </summary>
		ControlCollection IControlContainer.Controls
		{
			get { return this.Controls; }
		}
	}
}
