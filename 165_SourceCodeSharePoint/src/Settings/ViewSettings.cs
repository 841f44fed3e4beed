/*
 * Holds a web part's views, selected view and toolbar setting, and stores them as XML in a
 * per-owner settings entry named ViewSettings. The selected view is found lazily from the view
 * marked default, and setting SelectedViewName to a different name makes the matching view the
 * only default. LoadCurrentSettings reads and deserializes the stored entry and copies its values
 * into this instance. One overload builds new defaults when nothing is stored, or when the stored
 * selected view's column count or version differs from the caller's. SaveCurrentSettings writes
 * the XML back through an elevated context, adding or updating the entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.SharePoint.WebPartPages;
using SourceCode.SharePoint.Utilities;

namespace SourceCode.SharePoint.Settings
{
	[Serializable]
	public class ViewSettings
	{
		#region Private Members

		private string _selectedViewName = String.Empty;
		private ToolBarTypes _showToolBar = ToolBarTypes.None;
		private ArrayList _views = new ArrayList();
		/// <summary>
		/// Cached selection. It stays null until a read of SelectedView or a name change finds a
		/// match.
		/// </summary>
		private View _selectedView = null;

		#endregion

		#region Public Properties

		[XmlElement("SelectedViewName")]
		public string SelectedViewName
		{
			set 
			{
				// The default flags change only when a view is already selected and the name
				// differs. Otherwise only the name is stored, and the view is later found from
				// whichever view is marked default.
				if (_selectedView != null)
				{
					if (_selectedView.Name != value)
						SetSelectedView(value);
				}
				_selectedViewName = value;
			}
			get
			{
				// An empty name is filled from the default view, so at least one view must be
				// marked default at that point.
				if (_selectedViewName == String.Empty)
					_selectedViewName = this.SelectedView.Name;
				return _selectedViewName;
			}
		}

		[XmlIgnore]
		public View SelectedView
		{
			get 
			{
				// Only views marked IsDefault qualify, and the first one wins. With none, the
				// field stays null and the search runs again on the next read.
				if (this._selectedView == null)
					GetSelectedView();
				return _selectedView;
			}
		}

		[XmlElement("ShowToolBar")]
		public ToolBarTypes ShowToolBar
		{
			set { _showToolBar = value; }
			get { return _showToolBar; }
		}

		[XmlArray("Views")]
		public ArrayList Views
		{
			get { return _views;  }
		}
		#endregion
		#region Public Methods

		public void AddView(View view)
		{
			if (_views == null)
			{
				_views = new ArrayList();
			}
			_views.Add(view);
		}

		/// <summary>
		/// Appends rather than replaces, so loading into an instance that already holds views keeps
		/// the old views too.
		/// </summary>
		public void AddViewRange(ArrayList views)
		{
			if (_views == null) 
				_views = new ArrayList();

			foreach (View view in views)
			{
				_views.Add(view);
			}
		}

		#endregion

		#region Private Methods

		private void GetSelectedView()
		{
			foreach (View view in _views)
			{
				if (view.IsDefault)
				{
					_selectedView = view;
					_selectedViewName = view.Name;
					break;
				}
			}
		}

		/// <summary>
		/// An unknown name changes nothing; the previous selection and default flags stay as they
		/// were.
		/// </summary>
		private void SetSelectedView(string viewName)
		{
			foreach (View view in _views)
			{
				if (view.Name == viewName)
				{
					// Clears every flag first, so exactly one view is default afterwards.
					foreach (View other in _views)
						other.IsDefault = false;
					_selectedView = view;
					// Marks the new selection as the only default, so GetSelectedView picks it.
					_selectedView.IsDefault = true;
					break;
				}
			}
		}

		#endregion

		#region Helper Methods

		/// <summary>
		/// Reads the cached selection directly, so SelectedView must already have been resolved.
		/// The field order follows the selected view's columns.
		/// </summary>
		public string[] GetDataFields()
		{
			System.Collections.Generic.List<string> dataFields = new System.Collections.Generic.List<string>(_selectedView.Columns.Count);
			foreach(Column column in _selectedView.Columns)
			{
				dataFields.Add(column.DataField);
			}
			return dataFields.ToArray();
		}

		#endregion

		#region Serialization

		public string Serialize()
		{
			return XMLUtil.Serialize(this);
		}

		public ViewSettings Deserialize(string xml)
		{
			return XMLUtil.Deserialize<ViewSettings>(xml);
		}

		public bool Exists(string owner)
		{
			// Built without the elevated context that SaveCurrentSettings uses.
			InternalSettings internalSettings = new InternalSettings();
			return internalSettings.ItemExists(owner, "ViewSettings");
		}

		public void SaveCurrentSettings(string owner)
		{
			using (K2SPContext k2SPContext = new K2SPContext())
			{
				// The settings object is created from the elevated context, unlike the reads in
				// Exists and LoadCurrentSettings.
				k2SPContext.InitializeElevatedContext();
				InternalSettings internalSettings = new InternalSettings(k2SPContext);

				if (internalSettings.ItemExists(owner, "ViewSettings"))
				{
					internalSettings.UpdateSetting(owner, "ViewSettings", this.Serialize());
				}
				else
				{
					internalSettings.AddSetting(owner, "ViewSettings", this.Serialize());
				}
			}
		}

		/// <summary>
		/// Gives the same defaults as the newer overload, but leaves Version empty and
		/// ShowFilterPanel unchanged.
		/// </summary>
		[Obsolete]
		public ViewSettings CreateDefaultSettings(View defaultView)
		{
			ViewSettings viewSettings = new ViewSettings();
			viewSettings.ShowToolBar = ToolBarTypes.Full;
			viewSettings.Views.Add(defaultView);
			// No view is selected yet, so only the label name is stored. The IsDefault flag on
			// defaultView decides what SelectedView returns.
			viewSettings.SelectedViewName = resources.labelDefaultView;

			return viewSettings;
		}

		public ViewSettings CreateDefaultSettings(View defaultView, string version, bool showFilterPanel)
		{
			ViewSettings viewSettings = new ViewSettings();
			viewSettings.ShowToolBar = ToolBarTypes.Full;
			viewSettings.Views.Add(defaultView);
			viewSettings.SelectedViewName = resources.labelDefaultView;
			viewSettings.Version = version;
			// Reading SelectedView here finds it from the default flag, so defaultView must be
			// marked default.
			viewSettings.SelectedView.ShowFilterPanel = showFilterPanel;

			return viewSettings;
		}

		/// <summary>
		/// Throws if nothing is stored. Unlike the other overload, it leaves SelectedViewName and
		/// Version as they were.
		/// </summary>
		public void LoadCurrentSettings(string owner)
		{
			ViewSettings currentViewSettings = null;
			InternalSettings internalSettings = new InternalSettings();

			if (Exists(owner))
			{
				string xml = internalSettings.GetValue(owner, "ViewSettings");
				currentViewSettings = Deserialize(xml);
			}
			else
			{
				throw new Exception("The viewsettings does not exist and no default view was supplied.");
			}

			ShowToolBar = currentViewSettings.ShowToolBar;
			this.AddViewRange(currentViewSettings.Views);
		}

		public void LoadCurrentSettings(string owner, View view, string version, bool showFilterPanel)
		{
			bool createDefault = false;
			ViewSettings currentViewSettings = null;
			InternalSettings internalSettings = new InternalSettings();

			if (Exists(owner))
			{
				string xml = internalSettings.GetValue(owner, "ViewSettings");
				currentViewSettings = Deserialize(xml);

				// Example: a stored selected view with 5 columns and a caller view with 6 sets
				// createDefault, so the stored settings are dropped. A different version string
				// does the same.
				if (!currentViewSettings.SelectedView.Columns.Count.Equals(view.Columns.Count) || !currentViewSettings.Version.Equals(version))
					createDefault = true;
			}
			else
			{
				createDefault = true;
			}

			if (createDefault)
			{
				currentViewSettings = CreateDefaultSettings(view, version, showFilterPanel);
			}

			// The name is copied before the views. Unless this instance already has a selection,
			// only the name is stored, and the selection is later found from the copied default
			// flags.
			SelectedViewName = currentViewSettings.SelectedViewName;
			ShowToolBar = currentViewSettings.ShowToolBar;
			Version = currentViewSettings.Version;
			AddViewRange(currentViewSettings.Views);
		}

		#endregion

		/// <summary>
		/// Serialized with the other settings. LoadCurrentSettings compares it with the caller's
		/// version, so an empty stored value does not match any non-empty version.
		/// </summary>
		[XmlElement("Version")]
		public string Version = string.Empty;
	}
}
