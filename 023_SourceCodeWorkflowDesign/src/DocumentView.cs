/*
 * Holds a workflow view's document layout: layout records for activities, lines and additional
 * objects, plus heading, description and font text for four areas and an enabled flag. The lookup
 * methods create a layout record the first time a name is asked for and return the stored record
 * after that. The rename methods patch a record's Name and its entry in the matching reference
 * map. OnSave writes the values worth storing into the serialization info, and OnLoad reads them
 * back, using resource text or the default font string when one is missing. ClearData drops the
 * collections and maps, and CreateData must run before any lookup is used again.
 */
using System;
using System.Collections.Generic;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;
using SourceCode.Framework.Design;

namespace SourceCode.Workflow.Design
{
	/// <summary>
	/// The display name and description are resolved from resource entries by key. The Designer
	/// attribute links this view to a visual designer type, registered as an IDesigner.
	/// </summary>
	[DisplayName("SourceCode.Workflow.Design.Properties.Resources", "DocumentViewDisplayName", typeof(DocumentView))]
	[Description("SourceCode.Workflow.Design.Properties.Resources", "DocumentViewDescription", typeof(DocumentView))]
	[SourceCode.Configuration.ConfigurationName("DocumentView")]
	[System.ComponentModel.Designer("SourceCode.Workflow.VisualDesigners.DocumentDesigner, SourceCode.Workflow.VisualDesigners, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", typeof(System.ComponentModel.Design.IDesigner))]
    public class DocumentView : WorkflowView
    {
		#region fields

        /// <summary>
        /// The constructor writes this default into every font-data field. OnLoad also writes it
        /// whenever a saved font value is absent.
        /// </summary>
        private const string DefaultFontSettings = "Arial,12,Bold,None";

        /// <summary>
        /// Activity layout records, keyed by activity name. Created in the constructor and in
        /// CreateData, and null between ClearData and CreateData. OnLoad and OnSave do not persist
        /// this collection.
        /// </summary>
        private DocumentViewActivityLayoutDataCollection _activitiesLayoutData;
		/// <summary>
		/// Additional-object layout records, kept in ascending Index order by
		/// AdditionalObjectLayoutData. This is the only layout collection that OnLoad and OnSave
		/// persist.
		/// </summary>
		private DocumentViewAdditionalObjectLayoutDataCollection _additionalObjectsLayoutData;
		/// <summary>
		/// Line layout records, keyed by line name. Like the activity collection, it is null
		/// between ClearData and CreateData and is not persisted here.
		/// </summary>
		private DocumentViewLineLayoutDataCollection _linesLayoutData;

        //Activities Data
        private string _activitiesHeading;
        /// <summary>
        /// Each heading and description has a paired font-data string. These strings are stored and
        /// saved as plain text, and nothing in this class parses them.
        /// </summary>
        private string _activitiesHeadingFontData;
        private string _activitiesDescription;
        private string _activitiesDescriptionFontData;

        //Lines Data
        private string _linesHeading;
        private string _linesHeadingFontData;
        private string _linesDescription;
        private string _linesDescriptionFontData;

        //Data field area Data
        private string _dataFieldsAreaHeading;
        private string _dataFieldsAreaHeadingFontData;
        private string _dataFieldsAreaDescription;
        private string _dataFieldsAreaDescriptionFontData;

        //XML field area Data
        private string _xmlFieldsAreaHeading;
        private string _xmlFieldsAreaHeadingFontData;
        private string _xmlFieldsAreaDescription;
        private string _xmlFieldsAreaDescriptionFontData;

        //display check
        private bool _isEnabled = false;

		/// <summary>
		/// Maps each additional-object key to the name its layout record was registered under. In
		/// the code shown the value always equals the key.
		/// </summary>
		private Dictionary<string,string> _additionalObjects = new Dictionary<string, string>();
		/// <summary>
		/// Records, for each Activity object, the name under which its layout record was
		/// registered. Renames overwrite the entry for that object.
		/// </summary>
		private Dictionary<Activity,string> _activities = new Dictionary<Activity, string>();
		/// <summary>
		/// Records, for each Line object, the name its layout record was registered under. Renames
		/// overwrite the entry in the same way as for activities.
		/// </summary>
		private Dictionary<Line,string> _lines = new Dictionary<Line, string>();
		#endregion

		#region constructors and destructors
		/// <summary>
		/// Creates the three layout collections with this view as their owner. It fills every
		/// heading and description from resources and every font field with DefaultFontSettings.
		/// The three reference maps already exist from their field initializers.
		/// </summary>
		public DocumentView()
		{
			_additionalObjectsLayoutData = new DocumentViewAdditionalObjectLayoutDataCollection(this);
			_activitiesLayoutData = new DocumentViewActivityLayoutDataCollection(this);
			_linesLayoutData = new DocumentViewLineLayoutDataCollection(this);

            //create and assign default data to the other properties
            #region setdefaults
            _activitiesHeading = Resources.DocumentView_ActivitiesHeading;
            _activitiesHeadingFontData = DefaultFontSettings;
            _activitiesDescription = Resources.DocumentView_ActivitiesDescription;
            _activitiesDescriptionFontData = DefaultFontSettings;
            _linesHeading = Resources.DocumentView_LinesHeading;
            _linesHeadingFontData = DefaultFontSettings;
            _linesDescription = Resources.DocumentView_LinesDescription;
            _linesDescriptionFontData = DefaultFontSettings;
            _dataFieldsAreaHeading = Resources.DocumentView_DataFieldsAreaHeading;
            _dataFieldsAreaHeadingFontData = DefaultFontSettings;
            _dataFieldsAreaDescription = Resources.DocumentView_DataFieldsAreaDescription;
            _dataFieldsAreaDescriptionFontData = DefaultFontSettings;
            _xmlFieldsAreaHeading = Resources.DocumentView_XMLFieldsAreaHeading;
            _xmlFieldsAreaHeadingFontData = DefaultFontSettings;
            _xmlFieldsAreaDescription = Resources.DocumentView_XMLFieldsAreaDescription;
            _xmlFieldsAreaDescriptionFontData = DefaultFontSettings;
            _isEnabled = false;
            #endregion
        }
		#endregion

		#region "public methods"

        /// <summary>
        /// Gets the additional object layout data.
        /// </summary>
        /// <param name="key">The key.</param>
        public DocumentViewAdditionalObjectLayoutData AdditionalObjectLayoutData(string key)
		{
			// Returns the stored record when key is already present. Otherwise it builds a new
			// record, inserts it so the collection stays ordered by Index, and registers key in
			// _additionalObjects. Repeated calls with the same key return the same instance.
			DocumentViewAdditionalObjectLayoutData layoutData = null;
			string keyName = key;
			
			//Check to avoid key exceptions
			if (!AdditionalObjectsLayoutData.Contains(keyName))
			{
				layoutData = new DocumentViewAdditionalObjectLayoutData(key);

				//Make sure that the sort is based on the index
				int index = -1;
				// The loop looks for the first existing record whose Index is greater than the new
				// one. Because index is incremented before the test, insertion lands just before
				// that record. Example: existing Indexes 1, 3, 5 and a new Index 4 stop the scan
				// at position 2, giving 1, 3, 4, 5. An equal Index does not stop the scan, so a
				// new record goes after existing records with the same Index.
				bool added = false;
				foreach (DocumentViewAdditionalObjectLayoutData layout in AdditionalObjectsLayoutData)
				{
					index++;
					if (layout.Index > layoutData.Index)
					{
						AdditionalObjectsLayoutData.Insert(index, keyName, layoutData);
						added = true;
						break;
					}
				}
				// No larger Index was found, which includes the empty-collection case, so the
				// record is appended at the end.
				if (!added)
				{
					AdditionalObjectsLayoutData.Add(keyName, layoutData);
				}


				// keyName equals key here, so the entry maps the key to itself. The ContainsKey
				// check avoids the exception that Dictionary.Add throws on a duplicate key.
				if (_additionalObjects.ContainsKey(key))
				{
					_additionalObjects[key] = keyName;
				}
				else
				{
					_additionalObjects.Add(key, keyName);
				}
			}
			else
			{
				// The existing record is returned as is, and the reference map is not touched on
				// this path.
				layoutData = AdditionalObjectsLayoutData[keyName];
			}
			return layoutData;
		}

		/// <summary>
		/// Gets the activity layout data.
		/// </summary>
		/// <param name="activity">The activity.</param>
		public DocumentViewActivityLayoutData ActivityLayoutData(Activity activity)
		{
			// Uses the same create-or-fetch pattern, keyed by activity.Name, but new records are
			// simply appended with no ordering. Because the lookup is by name, two distinct
			// Activity objects with the same Name share one record. A null activity throws at
			// activity.Name.
			DocumentViewActivityLayoutData layoutData = null;
			string keyName = activity.Name;
			//Check to avoid key exceptions
			if (!ActivitiesLayoutData.Contains(keyName))
			{
				layoutData = new DocumentViewActivityLayoutData(activity);
				ActivitiesLayoutData.Add(keyName, layoutData);
				
				// The map is keyed by the Activity object itself. The indexer replaces the name
				// for an object already seen, and Add registers a new one.
				if (_activities.ContainsKey(activity))
				{
					_activities[activity] = keyName;
				}
				else
				{
					_activities.Add(activity, keyName);
				}
			}
			else
			{
				layoutData = ActivitiesLayoutData[keyName];
			}
			return layoutData;
		}
		
		/// <summary>
		/// Updates the layout data with new name.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="oldName">Name of the old.</param>
		public void UpdateLayoutDataWithNewName(string key, string oldName)
		{
			// Finds the first additional-object record whose Name equals oldName, renames it to
			// key, and rewrites key's map entry. If no record matches, nothing changes. The empty
			// catch means any exception raised during the scan or the map update ends the call
			// without being reported.
			try
			{
				string keyName = key;
				foreach (DocumentViewAdditionalObjectLayoutData layout in AdditionalObjectsLayoutData)
				{
					if (layout.Name == oldName)
					{
						layout.Name = keyName;

						//if we have updated the key then good but we will need to update the ref array
                        _additionalObjects.Remove(key);
						// Removing before adding means the Add cannot hit an existing key. Remove
						// on an absent key simply returns false.
						_additionalObjects.Add(key, keyName);
						// The loop stops at the first match, so any later record that also carries
						// oldName keeps that name.
						break;
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Updates the layout data with new name.
		/// </summary>
		/// <param name="activity">The activity.</param>
		/// <param name="oldName">Name of the old.</param>
		public void UpdateLayoutDataWithNewName(Activity activity, string oldName)
		{
			// Renames the first activity record named oldName to the activity's current Name. The
			// activity must therefore already carry its new name when this is called. If no record
			// matches, nothing changes, and exceptions are swallowed as in the key overload.
			try
			{
				string keyName = activity.Name;
				foreach (DocumentViewActivityLayoutData layout in ActivitiesLayoutData)
				{
					if (layout.Name == oldName)
					{
						layout.Name = keyName;

						//if we have updated the key then good but we will need to update the ref array
						_activities.Remove(activity);
						// Re-registers the activity object under its new name, replacing any entry
						// it had before.
						_activities.Add(activity, keyName);
						break;
					}
				}
			}
			catch
			{
			}
		}
		
		#endregion

		#region "public properties"
		/// <summary>
		/// Internal, so only this assembly reaches the activity records directly; other callers go
		/// through ActivityLayoutData. Returns null after ClearData.
		/// </summary>
		internal DocumentViewActivityLayoutDataCollection ActivitiesLayoutData
		{
			get
			{
				return _activitiesLayoutData;
			}
		}
		
		/// <summary>
		/// Public, unlike the activity and line collections. It also returns null between ClearData
		/// and CreateData.
		/// </summary>
		public DocumentViewAdditionalObjectLayoutDataCollection AdditionalObjectsLayoutData
		{
			get
			{
				return _additionalObjectsLayoutData;
			}
		}
		#endregion

        #region Line Handling

        /// <summary>
		/// Gets the line layout data.
		/// </summary>
		/// <param name="line">The line.</param>
		public DocumentViewLineLayoutData LineLayoutData(Line line)
		{
			// Same create-or-fetch pattern for lines, keyed by line.Name and appended with no
			// ordering. Distinct Line objects with the same Name share one record.
			DocumentViewLineLayoutData layoutData = null;
			string keyName = line.Name;
			
			//Check to avoid key exceptions
			if (!LinesLayoutData.Contains(keyName))
			{
				layoutData = new DocumentViewLineLayoutData(line);
				LinesLayoutData.Add(keyName, layoutData);
				
				// The map is keyed by the Line object, so a line seen before has its recorded name
				// overwritten rather than duplicated.
				if (_lines.ContainsKey(line))
				{
					_lines[line] = keyName;
				}
				else
				{
					_lines.Add(line, keyName);
				}
			}
			else
			{
				layoutData = LinesLayoutData[keyName];
			}
			return layoutData;
		}

		/// <summary>
		/// Updates the layout data with new name.
		/// </summary>
		/// <param name="line">The line.</param>
		/// <param name="oldName">Name of the old.</param>
		public void UpdateLayoutDataWithNewName(Line line, string oldName)
		{
			// Renames the first line record named oldName to the line's current Name and
			// re-registers the line object. If nothing matches, nothing changes. Exceptions are
			// swallowed as in the other overloads.
			try
			{
				string keyName = line.Name;
				foreach (DocumentViewLineLayoutData layout in LinesLayoutData)
				{
					if (layout.Name == oldName)
					{
						layout.Name = keyName;

						//if we have updated the key then good but we will need to update the ref array
						_lines.Remove(line);
						_lines.Add(line, keyName);
						break;
					}
				}
			}
			catch
			{
			}
		}


        /// <summary>
        /// Internal accessor for the line records. Like the other collection properties, it returns
        /// null after ClearData.
        /// </summary>
        internal DocumentViewLineLayoutDataCollection LinesLayoutData
		{
			get
			{
				return _linesLayoutData;
			}
		}
		#endregion

		#region Extension Implementation

		/// <summary>
		/// Restores persisted state after the base load. The additional-object collection is
		/// emptied first, so records from an earlier state never mix with the loaded ones. The
		/// activity and line layout collections are left as they are.
		/// </summary>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

            #region AdditionalObjects
            _additionalObjectsLayoutData.Clear();
			// If the list is absent, the collection stays empty. This matches OnSave, which writes
			// nothing for an empty collection.
			if (content.HasProperty("AdditionalObjectsLayoutData"))
			{
				content.GetListProperty("AdditionalObjectsLayoutData", _additionalObjectsLayoutData);
			}
            #endregion

            #region Activity Areas
            // Each area value is assigned through its property, so it passes through
            // OnNotifyPropertyChanged. A missing entry resets the value to the resource text or
            // DefaultFontSettings rather than keeping the current value. Because OnSave skips null
            // or empty strings, a heading cleared to empty before saving loads back as the
            // resource default.
            if (content.HasProperty("ActivitiesHeading"))
            {
                ActivitiesHeading = content.GetPropertyAsString("ActivitiesHeading");
            }
            else
            {
                ActivitiesHeading = Resources.DocumentView_ActivitiesHeading;
            }

            if (content.HasProperty("ActivitiesHeadingFontData"))
            {
                ActivitiesHeadingFontData = content.GetPropertyAsString("ActivitiesHeadingFontData");
            }
            else
            {
                ActivitiesHeadingFontData = DefaultFontSettings;
            }
            
            if (content.HasProperty("ActivitiesDescription"))
            {
                ActivitiesDescription = content.GetPropertyAsString("ActivitiesDescription");
            }
            else
            {
                ActivitiesDescription = Resources.DocumentView_ActivitiesDescription;
            }
            
            if (content.HasProperty("ActivitiesDescriptionFontData"))
            {
                ActivitiesDescriptionFontData = content.GetPropertyAsString("ActivitiesDescriptionFontData");
            }
            else
            {
                ActivitiesDescriptionFontData = DefaultFontSettings;
            } 
            #endregion

            #region Lines Area
            if (content.HasProperty("LinesHeading"))
            {
                LinesHeading = content.GetPropertyAsString("LinesHeading");
            }
            else
            {
                LinesHeading = Resources.DocumentView_LinesHeading;
            }
    
            if (content.HasProperty("LinesHeadingFontData"))
            {
                LinesHeadingFontData = content.GetPropertyAsString("LinesHeadingFontData");
            }
            else
            {
                LinesHeadingFontData = DefaultFontSettings;
            }
            
            if (content.HasProperty("LinesDescription"))
            {
                LinesDescription = content.GetPropertyAsString("LinesDescription");
            }
            else
            {
                LinesDescription = Resources.DocumentView_LinesDescription;
            }
            
            if (content.HasProperty("LinesDescriptionFontData"))
            {
                LinesDescriptionFontData = content.GetPropertyAsString("LinesDescriptionFontData");
            }
            else
            {
                LinesDescriptionFontData = DefaultFontSettings;
            }
            
            #endregion

            #region Data Fields Area
            if (content.HasProperty("DataFieldsAreaHeading"))
            {
                DataFieldsAreaHeading = content.GetPropertyAsString("DataFieldsAreaHeading");
            }
            else
            {
                DataFieldsAreaHeading = Resources.DocumentView_DataFieldsAreaHeading;
            }

            if (content.HasProperty("DataFieldsAreaHeadingFontData"))
            {
                DataFieldsAreaHeadingFontData = content.GetPropertyAsString("DataFieldsAreaHeadingFontData");
            }
            else
            {
                DataFieldsAreaHeadingFontData = DefaultFontSettings;
            }
            
            if (content.HasProperty("DataFieldsAreaDescription"))
            {
                DataFieldsAreaDescription = content.GetPropertyAsString("DataFieldsAreaDescription");
            }
            else
            {
                DataFieldsAreaDescription = Resources.DocumentView_DataFieldsAreaDescription;
            }
            
            if (content.HasProperty("DataFieldsAreaDescriptionFontData"))
            {
                DataFieldsAreaDescriptionFontData = content.GetPropertyAsString("DataFieldsAreaDescriptionFontData");
            }
            else
            {
                DataFieldsAreaDescriptionFontData = DefaultFontSettings;
            }
            
            #endregion

            
            #region XML Fields Area
            
            
            if (content.HasProperty("XMLFieldsAreaHeading"))
            {
                XMLFieldsAreaHeading = content.GetPropertyAsString("XMLFieldsAreaHeading");
            }
            else
            {
                XMLFieldsAreaHeading = Resources.DocumentView_XMLFieldsAreaHeading;
            }
            
            if (content.HasProperty("XMLFieldsAreaHeadingFontData"))
            {
                XMLFieldsAreaHeadingFontData = content.GetPropertyAsString("XMLFieldsAreaHeadingFontData");
            }
            else
            {
                XMLFieldsAreaHeadingFontData = DefaultFontSettings;
            }
            
            if (content.HasProperty("XMLFieldsAreaDescription"))
            {
                XMLFieldsAreaDescription = content.GetPropertyAsString("XMLFieldsAreaDescription");
            }
            else
            {
                XMLFieldsAreaDescription = Resources.DocumentView_XMLFieldsAreaDescription;
            }
            
            if (content.HasProperty("XMLFieldsAreaDescriptionFontData"))
            {
                XMLFieldsAreaDescriptionFontData = content.GetPropertyAsString("XMLFieldsAreaDescriptionFontData");
            }
            else
            {
                XMLFieldsAreaDescriptionFontData = DefaultFontSettings;
            }
            #endregion


            #region DisplayOnform
            // A missing IsEnabled entry leaves the current flag unchanged, unlike the text values.
            // OnSave writes the entry only when the flag is true, so for a freshly constructed
            // view a missing entry reads as false. The value is written to the field directly,
            // bypassing OnNotifyPropertyChanged.
            if (content.HasProperty("IsEnabled"))
            {
                _isEnabled = content.GetPropertyAsBoolean("IsEnabled");
            }
            #endregion

        }

		/// <summary>
		/// Writes the base state first, then only the values worth storing. That means the
		/// additional-object list when it exists and has entries, each string that is neither null
		/// nor empty, and IsEnabled only when true. OnLoad supplies defaults for everything skipped
		/// here.
		/// </summary>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

            #region AdditionalObjects
			// The null test covers the window after ClearData, when the collection reference is
			// null and Count would throw.
			if (_additionalObjectsLayoutData != null && _additionalObjectsLayoutData.Count > 0)
			{
				content.SetListProperty("AdditionalObjectsLayoutData", _additionalObjectsLayoutData);
			}
            #endregion

            #region Activity Areas
            //Activities Data
            if (!string.IsNullOrEmpty(_activitiesHeading))
            {
                content.SetProperty("ActivitiesHeading", _activitiesHeading);
            }
            if (!string.IsNullOrEmpty(_activitiesHeadingFontData))
            {
                content.SetProperty("ActivitiesHeadingFontData", _activitiesHeadingFontData);
            }
            if (!string.IsNullOrEmpty(_activitiesDescription))
            {
                content.SetProperty("ActivitiesDescription", _activitiesDescription);
            }
            if (!string.IsNullOrEmpty(_activitiesDescriptionFontData))
            {
                content.SetProperty("ActivitiesDescriptionFontData", _activitiesDescriptionFontData);
            }
            #endregion
            
            #region Lines Area
            if (!string.IsNullOrEmpty(_linesHeading))
            {
                content.SetProperty("LinesHeading", _linesHeading);
            }
            if (!string.IsNullOrEmpty(_linesHeadingFontData))
            {
                content.SetProperty("LinesHeadingFontData", _linesHeadingFontData);
            }
            if (!string.IsNullOrEmpty(_linesDescription))
            {
                content.SetProperty("LinesDescription", _linesDescription);
            }
            if (!string.IsNullOrEmpty(_linesDescriptionFontData))
            {
                content.SetProperty("LinesDescriptionFontData", _linesDescriptionFontData);
			}
			#endregion

            #region Data Fields Area
            if (!string.IsNullOrEmpty(_dataFieldsAreaHeading))
            {
                content.SetProperty("DataFieldsAreaHeading", _dataFieldsAreaHeading);
            }
            if (!string.IsNullOrEmpty(_dataFieldsAreaHeadingFontData))
            {
                content.SetProperty("DataFieldsAreaHeadingFontData", _dataFieldsAreaHeadingFontData);
            }
            if (!string.IsNullOrEmpty(_dataFieldsAreaDescription))
            {
                content.SetProperty("DataFieldsAreaDescription", _dataFieldsAreaDescription);
            }
            if (!string.IsNullOrEmpty(_dataFieldsAreaDescriptionFontData))
            {
                content.SetProperty("DataFieldsAreaDescriptionFontData", _dataFieldsAreaDescriptionFontData);
            }
            #endregion

            #region XML Fields Area
            if (!string.IsNullOrEmpty(_xmlFieldsAreaHeading))
            {
                content.SetProperty("XMLFieldsAreaHeading", _xmlFieldsAreaHeading);
            }
            if (!string.IsNullOrEmpty(_xmlFieldsAreaHeadingFontData))
            {
                content.SetProperty("XMLFieldsAreaHeadingFontData", _xmlFieldsAreaHeadingFontData);
            }
            if (!string.IsNullOrEmpty(_xmlFieldsAreaDescription))
            {
                content.SetProperty("XMLFieldsAreaDescription", _xmlFieldsAreaDescription);
            }
            if (!string.IsNullOrEmpty(_xmlFieldsAreaDescriptionFontData))
            {
                content.SetProperty("XMLFieldsAreaDescriptionFontData", _xmlFieldsAreaDescriptionFontData);
            } 
            #endregion

            #region DisplayOnForm
            if (_isEnabled)
            {
                content.SetProperty("IsEnabled", _isEnabled);
            } 
            #endregion

        }

        #region ActivityHandling
        /// <summary>
        /// The setter never writes the field itself. It passes the field by reference, with the new
        /// value, to OnNotifyPropertyChanged under the property's name. That name is the same
        /// string used as the serialization key in OnLoad and OnSave.
        /// </summary>
        public string ActivitiesHeading
        {
            get
            {
                return _activitiesHeading;
            }
            set
            {
                OnNotifyPropertyChanged<string>("ActivitiesHeading", ref _activitiesHeading, value);
            }
        }

        /// <summary>
        /// Font data is kept as a single string. Changing its format only matters to whatever reads
        /// it, since this class only stores and copies it.
        /// </summary>
        public string ActivitiesHeadingFontData
        {
            get
            {
                return _activitiesHeadingFontData;
            }
            set
            {
                OnNotifyPropertyChanged<string>("ActivitiesHeadingFontData", ref _activitiesHeadingFontData, value);
            }
        }


        public string ActivitiesDescription
        {
            get
            {
                return _activitiesDescription;
            }
            set
            {
                OnNotifyPropertyChanged<string>("ActivitiesDescription", ref _activitiesDescription, value);
            }
        }

        public string ActivitiesDescriptionFontData
        {
            get
            {
                return _activitiesDescriptionFontData;
            }
            set
            {
                OnNotifyPropertyChanged<string>("ActivitiesDescriptionFontData", ref _activitiesDescriptionFontData, value);
            }
        }
        #endregion

        #region Line Handling

        /// <summary>
        /// Lines-area text. Like the activity values, these are saved and loaded under their
        /// property names and default to the lines resource strings when absent.
        /// </summary>
        public string LinesHeading
        {
            get
            {
                return _linesHeading;
            }
            set
            {
                OnNotifyPropertyChanged<string>("LinesHeading", ref _linesHeading, value);
            }
        }

        public string LinesHeadingFontData
        {
            get
            {
                return _linesHeadingFontData;
            }
            set
            {
                OnNotifyPropertyChanged<string>("LinesHeadingFontData", ref _linesHeadingFontData, value);
            }
        }

        public string LinesDescription
        {
            get
            {
                return _linesDescription;
            }
            set
            {
                OnNotifyPropertyChanged<string>("LinesDescription", ref _linesDescription, value);
            }
        }

        public string LinesDescriptionFontData
        {
            get
            {
                return _linesDescriptionFontData;
            }
            set
            {
                OnNotifyPropertyChanged<string>("LinesDescriptionFontData", ref _linesDescriptionFontData, value);
            }
        }

        #endregion


        #region Data Fields
        /// <summary>
        /// Data-fields-area text. It follows the same save-if-non-empty and default-on-load rules
        /// as the other areas.
        /// </summary>
        public string DataFieldsAreaHeading
        {
            get
            {
                return _dataFieldsAreaHeading;
            }
            set
            {
                OnNotifyPropertyChanged<string>("DataFieldsAreaHeading", ref _dataFieldsAreaHeading, value);
            }
        }

        public string DataFieldsAreaHeadingFontData
        {
            get
            {
                return _dataFieldsAreaHeadingFontData;
            }
            set
            {
                OnNotifyPropertyChanged<string>("DataFieldsAreaHeadingFontData", ref _dataFieldsAreaHeadingFontData, value);
            }
        }

        public string DataFieldsAreaDescription
        {
            get
            {
                return _dataFieldsAreaDescription;
            }
            set
            {
                OnNotifyPropertyChanged<string>("DataFieldsAreaDescription", ref _dataFieldsAreaDescription, value);
            }
        }

        public string DataFieldsAreaDescriptionFontData
        {
            get
            {
                return _dataFieldsAreaDescriptionFontData;
            }
            set
            {
                OnNotifyPropertyChanged<string>("DataFieldsAreaDescriptionFontData", ref _dataFieldsAreaDescriptionFontData, value);
            }
        }

        #endregion

        #region XML Fields

        /// <summary>
        /// The serialization keys for this area use the upper-case XML prefix. Each key must match
        /// exactly between OnSave, OnLoad and the name passed here.
        /// </summary>
        public string XMLFieldsAreaHeading
        {
            get
            {
                return _xmlFieldsAreaHeading;
            }
            set
            {
                OnNotifyPropertyChanged<string>("XMLFieldsAreaHeading", ref _xmlFieldsAreaHeading, value);
            }
        }

        public string XMLFieldsAreaHeadingFontData
        {
            get
            {
                return _xmlFieldsAreaHeadingFontData;
            }
            set
            {
                OnNotifyPropertyChanged<string>("XMLFieldsAreaHeadingFontData", ref _xmlFieldsAreaHeadingFontData, value);
            }
        }

        public string XMLFieldsAreaDescription
        {
            get
            {
                return _xmlFieldsAreaDescription;
            }
            set
            {
                OnNotifyPropertyChanged<string>("XMLFieldsAreaDescription", ref _xmlFieldsAreaDescription, value);
            }
        }

        public string XMLFieldsAreaDescriptionFontData
        {
            get
            {
                return _xmlFieldsAreaDescriptionFontData;
            }
            set
            {
                OnNotifyPropertyChanged<string>("XMLFieldsAreaDescriptionFontData", ref _xmlFieldsAreaDescriptionFontData, value);
            }
        }

        #endregion

        #region DisplayOnForm
        /// <summary>
        /// The setter goes through OnNotifyPropertyChanged, whereas OnLoad assigns _isEnabled
        /// directly.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                OnNotifyPropertyChanged<bool>("IsEnabled", ref _isEnabled, value);
            }
        }

        #endregion


        #region GUIManagement

        /// <summary>
        /// Returns a fixed identifier from StandardCommandIdentifiers, the same for every instance
        /// of this view.
        /// </summary>
        public override Guid CommandSetId
        {
            get { return StandardCommandIdentifiers.guidKPREditor; }
        }

        /// <summary>
        /// Builds a new image object from the view's resource entry on every call rather than
        /// caching one.
        /// </summary>
        protected override K2Image CreateImage()
        {
            return new K2Image(Resources.DocumentView);
        }

		#endregion
        #endregion

		/// <summary>
		/// Removes the record, then inserts it at index, so index counts positions after the
		/// removal. Example: with A, B, C, moving A to index 2 gives B, C after the removal and
		/// then B, C, A. This bypasses the Index-based ordering used when records are created.
		/// </summary>
		internal void MoveAdditionObjectToNewIndex(int index, DocumentViewAdditionalObjectLayoutData documentViewAdditionalObjectLayoutData)
		{
			_additionalObjectsLayoutData.Remove(documentViewAdditionalObjectLayoutData);
			_additionalObjectsLayoutData.Insert(index, documentViewAdditionalObjectLayoutData);
		}

		/// <summary>
		/// Clears the data.
		/// </summary>
		public void ClearData()
		{
			// Empties and then nulls the three layout collections and the additional-object map.
			// _activities and _lines keep their entries until CreateData replaces them. Until
			// CreateData runs, the lookup methods throw NullReferenceException and the collection
			// properties return null. A second ClearData without CreateData in between throws at
			// the first Clear.
			_activitiesLayoutData.Clear();
            _activitiesLayoutData = null;
			
			_additionalObjects.Clear();
			_additionalObjects = null;
			
			_additionalObjectsLayoutData.Clear();
			_additionalObjectsLayoutData = null;
			
			_linesLayoutData.Clear();
			_linesLayoutData = null;		
		}

		/// <summary>
		/// Creates the data.
		/// </summary>
		public void CreateData()
		{
			// Only _activitiesLayoutData is tested, so the rebuild happens only after ClearData.
			// When it runs, all three collections and all three maps are replaced with fresh empty
			// ones, discarding any entries still left in _activities and _lines.
			if (_activitiesLayoutData == null)
			{
				_additionalObjectsLayoutData = new DocumentViewAdditionalObjectLayoutDataCollection(this);
				_activitiesLayoutData = new DocumentViewActivityLayoutDataCollection(this);
				_linesLayoutData = new DocumentViewLineLayoutDataCollection(this);
				_additionalObjects = new Dictionary<string, string>();
				_activities = new Dictionary<Activity, string>();
				_lines = new Dictionary<Line, string>();
			}
		}
	}
}
