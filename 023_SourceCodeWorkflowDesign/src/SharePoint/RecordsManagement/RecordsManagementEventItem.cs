/*
 * Configures a designer event item for SharePoint records management by keeping a property bag
 * whose Action selects one collection of official files to act on. Before a build,
 * SaveEventProperties writes the chosen collection as XML parts into EventPropertiesField.
 * PrepareConfigurationForBuild then stores that XML in the extender's configuration, together with
 * the action, WWDFName and a SmartObject server connection string. OnLoad and OnSave persist the
 * property bag, WWDFName and the wizard flag. Clone deep-copies the property bag, and Dispose
 * releases every K2Field and the bag it holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Design.SharePoint.RecordsManagement
{
	public class RecordsManagementEventItem : EventItem
	{
		const string ObsoleteError = "The RunAdvancedMode property on the records management event item is obsolete and will be removed in a future release.";
		bool _runAdvancedMode = false;
			#region Variables
		PropertyBag _properties = null;
		K2Field _wwDFName = null;

		/// <summary>
		/// Holds the XML parts produced by SaveEventForListOfFiles; PrepareConfigurationForBuild
		/// reads them as the "OfficialFiles" setting.
		/// </summary>
		K2Field EventPropertiesField = new K2Field();

		K2Field _defSiteURL = new K2Field();
		K2Field _defSiteLibrary = new K2Field();

		K2Field _defRecordsCenterURL = new K2Field();
		K2Field _defRecordsCenterLibrary = new K2Field();
			#endregion

			#region Initialize Event
		bool _runWizardInAdvanced;

		/// <summary>
		/// Both Properties and WWDFName are assigned through their notifying setters.
		/// RunAdvancedMode forwards to RunWizardInAdvanced, so the wizard flag starts false.
		/// </summary>
		public RecordsManagementEventItem()
		{
			Extender = new WindowsWorkflowExtender();
			WWDFName = new K2Field();
			Properties = new PropertyBag(this);
			RunAdvancedMode = false;
		}
			#endregion

			#region Properties
		public PropertyBag Properties
		{
			get
			{
				// Creates the bag lazily, so callers never receive null.
				if (_properties == null)
				{
					this.Properties = new PropertyBag();
				}
				return _properties;
			}
			set
			{
				base.OnNotifyPropertyChanged("Properties", ref _properties, value, true);
			}
		}
		
		public K2Field DefRecordsCenterURL
		{
			get { return _defRecordsCenterURL; }
			set { _defRecordsCenterURL = value; }
		}
		
		public K2Field DefRecordsCenterLibrary
		{
			get { return _defRecordsCenterLibrary; }
			set { _defRecordsCenterLibrary = value; }
		}
		
		public K2Field DefSiteURL
		{
			get { return _defSiteURL; }
			set { _defSiteURL = value; }
		}

		public K2Field DefSiteLibrary
		{
			get { return _defSiteLibrary; }
			set { _defSiteLibrary = value; }
		}
		/// <summary>
		/// Kept as an alias: reads and writes go straight to RunWizardInAdvanced and share its
		/// change notification.
		/// </summary>
		[Obsolete(ObsoleteError,false)]
		public bool RunAdvancedMode
		{
			get { return RunWizardInAdvanced; }
			set { RunWizardInAdvanced = value; }
		}

		public K2Field WWDFName
		{
			get
			{
				// Lazily creates an empty field, so reading WWDFName never returns null.
				if (_wwDFName == null)
				{
					WWDFName = new K2Field();
				}
				return _wwDFName;
			}
			set
			{
				base.OnNotifyPropertyChanged("WWDFName", ref _wwDFName, value, true);
			}
		}
		
		public bool RunWizardInAdvanced

		{
			get { return _runWizardInAdvanced; }
			set
			{
				base.OnNotifyPropertyChanged("RunWizardInAdvanced", ref _runWizardInAdvanced, value);
			}
		}
			#endregion

			#region Overrides
		protected override void PrepareCodeFiles()
		{
			base.PrepareCodeFiles();
			// Code files are loaded from disk only when a process is attached and the extender has
			// none yet, so repeated calls do not add duplicates. Any exception stops loading
			// silently, and files added before the failure stay.
			if (Extender.Process != null && Extender.CodeFiles.Count == 0)
			{
				try
				{
					CodeFileResolver _codeFileResolver = new CodeFileResolver(Extender, "RecordsManagement.RecordsManagementEventItem\\EventItem");
					foreach (CodeFile _codeFile in _codeFileResolver.GetCodeFilesFromDisk())
					{
						Extender.CodeFiles.Add(_codeFile);
					}
				}
				catch { }
			}
		}

		protected override void PrepareConfigurationForBuild()
		{
			base.PrepareConfigurationForBuild();
			try
			{
				// SaveEventProperties must run first, because it rebuilds EventPropertiesField,
				// which the "OfficialFiles" setting then wraps.
				if (Event != null)
				{
					SaveEventProperties();

					// The action is stored as its enum name inside a single value part, for
					// example "SendDocument".
					Extender.Configuration["Action"] = ConfigSettingFactory.CreateField<string>(GenK2Field(Properties.Action.ToString()));
					Extender.Configuration["OfficialFiles"] = ConfigSettingFactory.CreateField<string>(EventPropertiesField);
					Extender.Configuration["WWDFName"] = ConfigSettingFactory.CreateField<string>(WWDFName);
					K2Field _serverField = new K2Field(new ArtifactLibraryFieldPart(DesignHelper.GetSmartObjectEnvironmentFieldServerConnectionString()));
					Extender.Configuration["SmartObjectServerConnectionString"] = ConfigSettingFactory.CreateField<string>(_serverField);
				}
			}
			catch (Exception _) { throw _; }
		}

		protected override string[] References
		{
			get
			{
				// Three assemblies are resolved under the configuration folder;
				// System.Web.Services.dll is passed by name alone.
				return new List<string>{	Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder,"SourceCode.SharePoint.WebServices.Client.dll"),
							Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder,"SourceCode.Workflow.Common.dll"),
							Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder,"SourceCode.Workflow.SharePoint.Common.dll"),"System.Web.Services.dll"}.ToArray<string>();
			}
		}

		protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
		{
			try
			{
				base.OnLoad(content);
				if (content.HasProperty("Properties"))
				{
					// Loads the stored values into the existing bag, which the getter creates if
					// needed, instead of replacing it.
					content.GetPropertyAsPersistableObject("Properties", Properties);
				}
				if (content.HasProperty("WWDFName"))
				{
					WWDFName = (K2Field)content.GetPropertyAsPersistableObject("WWDFName");
				}
				// Read without a HasProperty check; OnSave always writes this key.
				RunWizardInAdvanced = content.GetPropertyAsBoolean("RunWizardInAdvanced");
			}
			catch
			{
				throw;
			}
		}

		protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
		{
			try
			{
				base.OnSave(content);
				// Properties is saved only if the bag was ever created, and WWDFName only when it
				// holds content; OnLoad skips absent keys, so both round-trip.
				if (_properties != null)
				{
					content.SetProperty("Properties", _properties);
				}
				if (!K2Field.IsNullOrEmpty(_wwDFName))
				{
					content.SetProperty("WWDFName", _wwDFName);
				}
				content.SetProperty("RunWizardInAdvanced", _runWizardInAdvanced);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Clones the specified object
		/// </summary>
		/// <typeparam name="T">specifies the type of the cloned object</typeparam>
		/// <returns>Returns the a cloned object</returns>
		public override T Clone<T>()
		{
			// The base clone is followed by a deep copy of the property bag, so the two items do
			// not share their file collections.
			RecordsManagementEventItem newObject = base.Clone<RecordsManagementEventItem>();

			// Deep Copy the objects
			// (If the Properties don't need deep copy then its not needed to be overriden)
			if (this._properties != null)
			{
				newObject.Properties = this._properties.Clone<PropertyBag>();
			}
			
			// Copies the wizard flag through the forwarding property RunAdvancedMode.
			newObject.RunAdvancedMode = this._runWizardInAdvanced;

			return newObject as T;
 		}

		protected override void Dispose(bool disposing)
		{
			// Owned fields are disposed only on explicit disposal. The references are cleared in
			// both cases, so later use of them fails instead of touching released objects.
			if (disposing)
			{
				if (_properties != null)
				{
					_properties.Dispose();
				}
				if (_wwDFName != null)
				{
					_wwDFName.Dispose();
				}
				if (EventPropertiesField != null)
				{
					EventPropertiesField.Dispose();
				}
				if (_defRecordsCenterLibrary != null)
				{
					_defRecordsCenterLibrary.Dispose();
				}
				if (_defRecordsCenterURL != null)
				{
					_defRecordsCenterURL.Dispose();
				}
				if (_defSiteLibrary != null)
				{
					_defSiteLibrary.Dispose();
				}
				if (_defSiteURL != null)
				{
					_defSiteURL.Dispose();
				}
			}

			_properties = null;
			_wwDFName = null;
			EventPropertiesField = null;
			_defRecordsCenterLibrary = null;
			_defRecordsCenterURL = null;
			_defSiteLibrary = null;
			_defSiteURL = null;

			base.Dispose(disposing);
		}
			#endregion

			#region Private Methods
		void CreateNewProcessField(string value)
		{
			// Adds the XML process field only when a process is attached and has no XML field with
			// that name.
			if (Process != null && !Process.XmlFields.Contains(value))
			{
				ProcessFields.DefaultField.CreateXMLField(Process, value, SourceCode.Workflow.Common.SharePoint.ProcessFields.ItemTypes.RecordsManagement);
			}
		}
		/// <summary>
		/// Wraps a plain string in a new K2Field made of a single value part.
		/// </summary>
		private K2Field GenK2Field(string value)
		{
			K2Field _field = new K2Field();
			_field.Parts.Add(new ValueTypePart(value));
			return _field;
		}
		/// <summary>
		/// The data type is given to the constructor and also set on Type.
		/// </summary>
		public static DataField CreateDataField(string name, DataTypes datatype, FieldScope fieldscope, object initialvalue)
		{
			return new DataField(datatype){Name = name, Type = datatype, Scope = fieldscope, Value = initialvalue};
		}
		/// <summary>
		/// Names are compared without regard to case through ToUpper. Scopes other than Data,
		/// Metadata and Local never match, so the method returns false for them.
		/// </summary>
		public static bool CheckIfDataFieldExists(DataFieldCollection dfCollection, string name, FieldScope fieldscope)
		{
			bool exists = false;
			foreach (DataField _datafield in dfCollection)
			{
				switch (fieldscope)
				{
					case FieldScope.Data:
						if (_datafield.Scope == fieldscope && _datafield.Name.ToUpper() == name.ToUpper())
						{
							exists = true;
						}
						break;
					case FieldScope.Metadata:
						// A Metadata query also matches fields in Data scope and promotes them to
						// Metadata as a side effect. For example, a Data field "Doc" checked as
						// ("DOC", Metadata) becomes a Metadata field and the method returns true.
						// The loop does not stop early, so every field with a matching name is
						// promoted.
						if (_datafield.Scope ==  FieldScope.Data || _datafield.Scope == FieldScope.Metadata)
						{
							if (_datafield.Name.ToUpper() == name.ToUpper())
							{
								if (_datafield.Scope != fieldscope)
								{
									_datafield.Scope = fieldscope;
								}
								exists = true;
							}
						}
						break;
					case FieldScope.Local:
						if (_datafield.Scope == fieldscope && _datafield.Name.ToUpper() == name.ToUpper())
						{
							exists = true;
						}
						break;
				}
			}
			return exists;
		}
			#endregion

		/// <summary>
		/// Both parameters are ignored; the call only regenerates EventPropertiesField.
		/// </summary>
		public void Execute(Process CurrentProcess, Activity CurrentActivity)
		{
			try
			{
			    this.SaveEventProperties();

			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Creates or overwrites the file and writes the whole string; any failure is ignored
		/// without notice.
		/// </summary>
		public static void WriteStringToFile(string Value, string File)
		{
			try
			{
				System.IO.StreamWriter SW;
				SW = System.IO.File.CreateText(File);
				SW.Write(Value);
				SW.Close();
			}
			catch
			{ }
		}

		public void SaveEventProperties()
		{
			try
			{				
				SPOfficialFilesCollection _SPOfficialFilesCollection = this.GetCollectionToUse();
				SaveEventForListOfFiles(_SPOfficialFilesCollection);
			}
			catch (Exception _)
			{
				throw _;
			}
		}
		
		/// <summary>
		/// Rebuilds EventPropertiesField from scratch. Each official file becomes one element
		/// holding the RecordReturnResult, ProcessField and UseDefaultRecordsCenter values, then
		/// Document, Record and optional Holds sections. An empty collection writes no elements.
		/// </summary>
		private void SaveEventForListOfFiles(SPOfficialFilesCollection _GetCollectionToUse)
		{
			EventPropertiesField.Parts.Clear();
			XmlPartWriter _eventXMLItem = new XmlPartWriter();
			if (_GetCollectionToUse.Count != 0)
			{
				_eventXMLItem.WriteStartElement("OfficialFiles");
				foreach (SPOfficialFiles _SPOfficialFile in _GetCollectionToUse)
				{
					_eventXMLItem.WriteStartElement("OfficialFile");
					_eventXMLItem.WriteStartElement("RecordReturnResult");
					_eventXMLItem.WriteValue(_SPOfficialFile.RecordReturnResult);
					_eventXMLItem.WriteEndElement();
					// For the three hold actions ProcessField is always empty. SendDocument takes
					// the name from the document's PartOfProcessField. The three record actions
					// take it from the record's. GetFieldName yields "" for fields it cannot name.
					switch (this.Properties.Action)
					{
						case ActionTypes.CreateHold:
							_eventXMLItem.WriteStartElement("ProcessField");
							_eventXMLItem.WriteEndElement();
							break;
						case ActionTypes.ReleaseHold:
							_eventXMLItem.WriteStartElement("ProcessField");
							_eventXMLItem.WriteEndElement();
							break;
						case ActionTypes.DeleteHold:
							_eventXMLItem.WriteStartElement("ProcessField");
							_eventXMLItem.WriteEndElement();
							break;
						case ActionTypes.SendDocument:
							if (_SPOfficialFile.Document.PartOfProcess)
							{
								_eventXMLItem.WriteStartElement("ProcessField");
								_eventXMLItem.WriteValue(this.GetFieldName(_SPOfficialFile.Document.PartOfProcessField));
								_eventXMLItem.WriteEndElement();
							}
							else
							{
								_eventXMLItem.WriteStartElement("ProcessField");
								_eventXMLItem.WriteEndElement();
							}
							break;
						case ActionTypes.DeleteRecord:
							if (_SPOfficialFile.Record.PartOfProcess)
							{
								_eventXMLItem.WriteStartElement("ProcessField");
								_eventXMLItem.WriteValue(this.GetFieldName(_SPOfficialFile.Record.PartOfProcessField));
								_eventXMLItem.WriteEndElement();
							}
							else
							{
								_eventXMLItem.WriteStartElement("ProcessField");
								_eventXMLItem.WriteEndElement();
							}
							break;
						case ActionTypes.PlaceRecordOnHold:
							if (_SPOfficialFile.Record.PartOfProcess)
							{
								_eventXMLItem.WriteStartElement("ProcessField");
								_eventXMLItem.WriteValue(this.GetFieldName(_SPOfficialFile.Record.PartOfProcessField));
								_eventXMLItem.WriteEndElement();
							}
							else
							{
								_eventXMLItem.WriteStartElement("ProcessField");
								_eventXMLItem.WriteEndElement();
							}
							break;
						case ActionTypes.RemoveRecordHold:
							if (_SPOfficialFile.Record.PartOfProcess)
							{
								_eventXMLItem.WriteStartElement("ProcessField");
								_eventXMLItem.WriteValue(this.GetFieldName(_SPOfficialFile.Record.PartOfProcessField));
								_eventXMLItem.WriteEndElement();
							}
							else
							{
								_eventXMLItem.WriteStartElement("ProcessField");
								_eventXMLItem.WriteEndElement();
							}
							break;
					}
					_eventXMLItem.WriteStartElement("UseDefaultRecordsCenter");
					_eventXMLItem.WriteValue(_SPOfficialFile.UseDefaultRecordsCenter.ToString());
					_eventXMLItem.WriteEndElement();
					_eventXMLItem.WriteStartElement("Document");
					_eventXMLItem.WriteElementValue("SiteURL", _SPOfficialFile.Document.SiteURL);
					// Library and Name are wrapped in DecoratorPart with PreserveArtifacts. The
					// other values are written as clones, so later edits to the source fields do
					// not change the generated XML.
					_eventXMLItem.WriteElementValue("Library", (K2FieldPart)new DecoratorPart(_SPOfficialFile.Document.Library, DecoratorPartOptions.PreserveArtifacts));
					_eventXMLItem.WriteElementValue("Folder", _SPOfficialFile.Document.Folder.Clone<K2Field>());
					_eventXMLItem.WriteElementValue("Name", (K2FieldPart)new DecoratorPart(_SPOfficialFile.Document.Name, DecoratorPartOptions.PreserveArtifacts));
					_eventXMLItem.WriteElementValue("URL", _SPOfficialFile.Document.URL.Clone<K2Field>());
					_eventXMLItem.WriteElementValue("Path", _SPOfficialFile.Document.Path.Clone<K2Field>());
					_eventXMLItem.WriteElementValue("Aliases", _SPOfficialFile.Record.Aliases.Clone<K2Field>());
					// Only SendDocument can write "true" here, and it reads the record's
					// PartOfProcess flag. The cast expects the first part to be an XmlFieldPart.
					// When that field has no parts, the PartOfProcessField element is left out
					// altogether.
					switch (this.Properties.Action)
					{
						case ActionTypes.CreateHold:
							_eventXMLItem.WriteElementValue("PartOfProcess", "false");
							_eventXMLItem.WriteElementValue("PartOfProcessField", "");
							break;
						case ActionTypes.ReleaseHold:
							_eventXMLItem.WriteElementValue("PartOfProcess", "false");
							_eventXMLItem.WriteElementValue("PartOfProcessField", "");
							break;
						case ActionTypes.DeleteHold:
							_eventXMLItem.WriteElementValue("PartOfProcess", "false");
							_eventXMLItem.WriteElementValue("PartOfProcessField", "");
							break;
						case ActionTypes.SendDocument:
							if (_SPOfficialFile.Record.PartOfProcess)
							{
								_eventXMLItem.WriteElementValue("PartOfProcess", "true");
								if (_SPOfficialFile.Record.PartOfProcessField.Parts.Count > 0)
								{
									_eventXMLItem.WriteElementValue("PartOfProcessField", ((XmlFieldPart)_SPOfficialFile.Record.PartOfProcessField.Parts[0]).XmlFieldName);
								}
							}
							else
							{
								_eventXMLItem.WriteElementValue("PartOfProcess", "false");
								_eventXMLItem.WriteElementValue("PartOfProcessField", "");
							}
							break;
						case ActionTypes.DeleteRecord:
							_eventXMLItem.WriteElementValue("PartOfProcess", "false");
							_eventXMLItem.WriteElementValue("PartOfProcessField", "");
							break;
						case ActionTypes.PlaceRecordOnHold:
							_eventXMLItem.WriteElementValue("PartOfProcess", "false");
							_eventXMLItem.WriteElementValue("PartOfProcessField", "");
							break;
						case ActionTypes.RemoveRecordHold:
							_eventXMLItem.WriteElementValue("PartOfProcess", "false");
							_eventXMLItem.WriteElementValue("PartOfProcessField", "");
							break;
					}
					_eventXMLItem.WriteEndElement();
					_eventXMLItem.WriteStartElement("Record");
					_eventXMLItem.WriteElementValue("SiteURL", _SPOfficialFile.Record.SiteURL.Clone<K2Field>());
					_eventXMLItem.WriteElementValue("Library", (K2FieldPart)new DecoratorPart(_SPOfficialFile.Record.Library, DecoratorPartOptions.PreserveArtifacts));
					_eventXMLItem.WriteElementValue("Folder", _SPOfficialFile.Record.Folder.Clone<K2Field>());
					_eventXMLItem.WriteElementValue("Name", (K2FieldPart)new DecoratorPart(_SPOfficialFile.Record.Name, DecoratorPartOptions.PreserveArtifacts));
					_eventXMLItem.WriteElementValue("URL", _SPOfficialFile.Record.URL.Clone<K2Field>());
					_eventXMLItem.WriteEndElement();
					if (_SPOfficialFile.Holds.Count != 0)
					{
						_eventXMLItem.WriteStartElement("Holds");
						foreach (SPRecordHold _SPRecordHold in _SPOfficialFile.Holds)
						{
							_eventXMLItem.WriteStartElement("Hold");
							_eventXMLItem.WriteElementValue("Name", _SPRecordHold.Name.Clone<K2Field>());
							_eventXMLItem.WriteElementValue("Description", _SPRecordHold.Description.Clone<K2Field>());
							_eventXMLItem.WriteElementValue("ManagedBy", _SPRecordHold.ManagedBy.Clone<K2Field>());
							_eventXMLItem.WriteElementValue("MetaData", _SPRecordHold.MetaData.Clone<K2Field>());
							string _result = "";
							// A hold result is stored as the bare data field name, and only when
							// its first part is a DataFieldPart; anything else is written as "".
							if (_SPRecordHold.Result.Parts.Count > 0 && _SPRecordHold.Result.Parts[0] is DataFieldPart)
							{
								_result = (_SPRecordHold.Result.Parts[0] as DataFieldPart).DataFieldName;
							}
							_eventXMLItem.WriteElementValue("Result", _result);
							_eventXMLItem.WriteElementValue("SiteURL", _SPRecordHold.SiteURL.Clone<K2Field>());
							_eventXMLItem.WriteEndElement();
						}
						_eventXMLItem.WriteEndElement();
					}

					_eventXMLItem.WriteEndElement();
				}
				_eventXMLItem.WriteEndElement();
			}
			EventPropertiesField.Parts.AddRange(_eventXMLItem.Parts);
		}
		/// <summary>
		/// Maps each action to the collection it works on; an action not listed yields null.
		/// </summary>
		private SPOfficialFilesCollection GetCollectionToUse()
		{
			switch (this.Properties.Action)
			{
				case ActionTypes.SendDocument:
					return this.Properties.DocumentsToSendFromSharePoint;
				case ActionTypes.CreateHold:
					return this.Properties.HoldsToBeCreated;
				case ActionTypes.ReleaseHold:
					return this.Properties.HoldsToBeReleased;
				case ActionTypes.DeleteHold:
					return this.Properties.HoldsToBeDeleted;
				case ActionTypes.PlaceRecordOnHold:
					return this.Properties.RecordsToPlaceOnHold;
				case ActionTypes.RemoveRecordHold:
					return this.Properties.RecordsToRemoveFromHold;
				case ActionTypes.DeleteRecord:
					return this.Properties.RecordsToDelete;
				default:
					return null;
			}
		}
		private string GetFieldName(K2Field field)
		{
			// A field is named only when it has exactly one part of data, XML or artifact library
			// type. For example, a field made of two parts, or of one value part, returns "".
			if (field.Parts.Count == 1)
			{
				if (field.Parts[0] is DataFieldPart)
				{
					return ((DataFieldPart)field.Parts[0]).DataFieldName;
				}
				else if (field.Parts[0] is XmlFieldPart)
				{
					return ((XmlFieldPart)field.Parts[0]).XmlFieldName;
				}
				else if (field.Parts[0] is ArtifactLibraryFieldPart)
				{
					return ((ArtifactLibraryFieldPart)field.Parts[0]).FieldName;
				}
			}
			return "";
		}
	}
}
