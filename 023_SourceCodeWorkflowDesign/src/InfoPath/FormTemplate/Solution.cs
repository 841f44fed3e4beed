using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web.Services.Protocols;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Core;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.DataSource;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Files;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Manifest;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Options;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Resources;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Validation;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Views;
using System.Xml;
using File = SourceCode.Workflow.Design.InfoPath.FormTemplate.Files.File;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
	/// <summary>
	/// Provides all access to the proper manipulations to update the selected Xsn
	/// </summary>
	public class Solution : DesignerObject, ISolution, IDesignerObject, IHaveDataConnections
	{
		#region fields

		private const string _solutionFilesFolderName = "SolutionFiles";

        private const string _publishFilesFolderName = "PublishFiles";

        private const string _saveAsFilesFolderName = "SaveAsFiles";

        private const string _makeCabFilesFolderName = "MakeCabFiles";

        private bool _isOpen;

        private Exception _openException;

        private PublishExceptionCollection _publishExceptions = new PublishExceptionCollection();

        private string _publishLocation = String.Empty;

        private XsnLocation _xsnLocation;

        private DirectoryInfo _tempDirectory;

        private DirectoryInfo _solutionFiles;

        private DirectoryInfo _publishFiles;

        private DirectoryInfo _saveAsFiles;

        private DirectoryInfo _makeCabFiles;

        private FileInfo _localXsnFile;

        private ManifestFile _manifest;

        private TemplateFile _template;

        private SampleDataFile _sampleData;

        private SchemaFiles _schemas;

        private PackageFiles _files;

        private bool _openedFromPublishedLocation;

        private bool _publishedBrowserEnabled;

        private FileCollection _packageFiles;

        private ResourceFileCollection _resourceFiles;

        private ViewCollection _views;

        private DataConnectionCollection _dataConnections;

        private DataAdapterCollection _dataAdapters;

        private DataObjectCollection _dataObjects;

        private FormOptions _formOptions;

        private RuleSetCollection _ruleSets;

        private MainDataSource _mainDataSource;

        private XmlDocument _publishTemplateFile;

        private string _publishTemplatePath;
		#endregion

		#region initialization
		/// <summary>
		/// Construction for Xsn file to handle.
		/// </summary>
		/// <param name="fileLocation">xsn file to handle.</param>
		public Solution(XsnLocation fileLocation)
		{            
			ValidateArgument(ValidateThat.IsNotNull, "fileLocation", fileLocation);

			_xsnLocation = fileLocation;
		}
		#endregion

		#region xml paths

		/// <summary>
		/// Gets the root directory where the xsn file has been extracted.
		/// </summary>
		internal DirectoryInfo SolutionFiles
		{
			get { return _solutionFiles; }
		}

        #endregion

		#region accessors

		/// <summary>
		/// Determines wether this solution has been opened or not.
		/// </summary>
		/// <remarks>If you call for any other properties while the solution isn't open, a SolutionOpenException will be thrown.</remarks>
		public bool IsOpen
		{
			get { return _isOpen; }
		}

		/// <summary>
		/// Gets the current solution location.
		/// </summary>
		public string Path
		{
			get { return _xsnLocation.Path; }
		}

		/// <summary>
		/// Gets the SharePoint Site URL (if currently opened location is a SharePoint form library). Otherwise an empty string.
		/// </summary>
		public string SharePointSiteUrl
		{
			get
			{
				if (_xsnLocation is SPFormLibraryLocation)
				{
					return (_xsnLocation as SPFormLibraryLocation).SiteUrl;
				}

				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the form library title (if currently solution location is a SharePoint form library). Otherwise an empty string.
		/// </summary>
		public string FormLibraryTitle
		{
			get
			{
				if (_xsnLocation is SPFormLibraryLocation)
				{
					return (_xsnLocation as SPFormLibraryLocation).FormLibraryTitle;
				}

				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the solution filename
		/// </summary>
		public string FileName
		{
			get { return _xsnLocation.FileName; }
		}

		/// <summary>
		/// Gets the xsn file location.
		/// </summary>
		internal XsnLocation Location
		{
			get { return _xsnLocation; }
		}

		/// <summary>
		/// Gets or sets the SharePoint NetworkCredential to manage when using an Url (uses CredentialCache)
		/// </summary>
		public CredentialCache Credentials
		{
			get { return _xsnLocation.Credentials; }
			set { _xsnLocation.Credentials = value; }
		}

		/// <summary>
		/// Gets the browser enable
		/// </summary>
		public bool BrowserEnable
		{
			get { return _xsnLocation.BrowserEnable; }
		}

		/// <summary>
		/// Gets wether this file was opened from a published location (manifest publish attribute is filled and equal to the file opened location)
		/// </summary>
		internal bool OpenedFromPublishedLocation
		{
			get { return _openedFromPublishedLocation; }
		}

		/// <summary>
		/// Gets the published browser enable. Is false if manifest updated preference checked is false.
		/// </summary>
		internal bool PublishedBrowserEnabled
		{
			get { return _publishedBrowserEnabled; }
		}

		/// <summary>
		/// Gets the solution name (read from manifest)
		/// </summary>
		public String Name
		{
			get
			{
				this.RaiseOpenException();

				return _manifest.InitialDocumentCaption;
			}
		}

		/// <summary>
		/// Gets the solution urn
		/// </summary>
		public string Urn
		{
			get
			{
				this.RaiseOpenException();

				return _manifest.Urn;
			}

			set
			{
				this.RaiseOpenException();

				_manifest.Urn = value;
			}
		}

        /// <summary>
        /// Gets xsn format version.
        /// </summary>
		public SolutionFormatVersions FormatVersion
		{
			get
			{
				this.RaiseOpenException();

                return _manifest.FormatVersion;
			}
		}

		public ProductVersions ProductVersion
		{
			get
			{
				this.RaiseOpenException();

				return _manifest.ProductVersion;
			}
		}

		/// <summary>
		/// Gets package files collection.
		/// </summary>
		internal FileCollection PackageFiles
		{
			get
			{
				this.RaiseOpenException();

				return _packageFiles;
			}
		}

        /// <summary>
        /// Gets the resource files collection.
        /// </summary>
        public ResourceFileCollection ResourceFiles
        {
            get
            {
                this.RaiseOpenException();

                return _resourceFiles;
            }
        }

        /// <summary>
        /// Gets the views collection.
        /// </summary>
        public ViewCollection Views
        {
            get
            {
                this.RaiseOpenException();

                return _views;
            }
        }

        /// <summary>
        /// Gets or sets the default solution view. If the value is null will return the first view in the views collection.
        /// </summary>
        public View DefaultView
        {
            get
            {
                this.RaiseOpenException();

                return _manifest.GetDefaultView(_views);
            }

            set
            {
                this.RaiseOpenException();
                ValidateArgument(ValidateThat.IsNotNull, "DefaultView", value);
                _manifest.SetDefaultView(value);
            }
        }

        /// <summary>
        /// Gets the data connections collection.
        /// </summary>
        public DataConnectionCollection DataConnections
        {
            get
            {
                this.RaiseOpenException();

                return _dataConnections;
            }
        }

        /// <summary>
        /// Gets data adapters collections.
        /// </summary>
        public DataAdapterCollection DataAdapters
        {
            get
            {
                this.RaiseOpenException();

                return _dataAdapters;
            }
        }

        /// <summary>
        /// Gets the data objects collection.
        /// </summary>
        public DataObjectCollection DataObjects
        {
            get
            {
                this.RaiseOpenException();

                return _dataObjects;
            }
        }

        /// <summary>
        /// Gets the rule sets collection.
        /// </summary>
        public RuleSetCollection RuleSets
        {
            get
            {
                this.RaiseOpenException();

                return _ruleSets;
            }
        }

        /// <summary>
        /// Gets the form options.
        /// </summary>
        public FormOptions FormOptions
        {
            get
            {
                this.RaiseOpenException();

                return _formOptions;
            }
        }

        /// <summary>
        /// Gets the main data source object.
        /// </summary>
        public MainDataSource MainDataSource
        {
            get
            {
                this.RaiseOpenException();

                return _mainDataSource;
            }
        }

        /// <summary>
        /// Gets the published template file.
        /// </summary>
        public XmlDocument PublishedTemplateFile
        {
            get { return _publishTemplateFile; }
            set { _publishTemplateFile = value; }
        }

        /// <summary>
        /// Gets or sets the publish exceptions
        /// </summary>
        public PublishExceptionCollection PublishExceptions
        {
            get { return _publishExceptions; }
            set { _publishExceptions = value; }
        }

		#endregion

		#region private methods

		/// <summary>
		/// Handles the ItemAdding event of the resourceFiles control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="CollectionEventArgs"/> instance containing the event data.</param>
		private void resourceFiles_ItemAdding(object sender, CollectionEventArgs e)
		{
			_packageFiles.Add(e.Item as File);
		}
		
        /// <summary>
        /// Handles the ItemRemoving event of the resourceFiles control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="CollectionEventArgs"/> instance containing the event data.</param>
		private void resourceFiles_ItemRemoving(object sender, CollectionEventArgs e)
		{
			_packageFiles.Remove((e.Item as File).Name);
		}

        /// <summary>
        /// Handles the ItemAdding event of the dataConnections control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="CollectionEventArgs"/> instance containing the event data.</param>
        private void dataConnections_ItemAdding(object sender, CollectionEventArgs e)
		{
            // Each new connection goes to the typed list matching its runtime class; other item
            // types are added only to the connection collection.
            if (e.Item is DataObject)
            {
                _dataObjects.Add(e.Item as DataObject);
            }
            else if (e.Item is DataAdapter)
            {
                _dataAdapters.Add(e.Item as DataAdapter);
            }
		}

        /// <summary>
        /// Handles the ItemRemoving event of the dataConnections control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="CollectionEventArgs"/> instance containing the event data.</param>
        private void dataConnections_ItemRemoving(object sender, CollectionEventArgs e)
        {
            // Assumes every removed item is a DataAdapter; form data connections are removed by
            // name from the data objects, others from the adapters.
            if (e.Item is DataObject)
            {
                _dataObjects.Remove((e.Item as DataObject).Name);
            }
            else if (!((e.Item as DataAdapter).Parent is SubmitOptions))
            {
                _dataAdapters.Remove((e.Item as DataAdapter).Name);
            }
        }

        /// <summary>
        /// Handles the ItemRemoving event of the views control. Removes the actions that switch into this view.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="CollectionEventArgs"/> instance containing the event data.</param>
        private void views_ItemRemoving(object sender, CollectionEventArgs e)
        {
            // Only views are expected; anything else aborts the removal with an exception.
            if (!(e.Item is View))
            {
                throw new ArgumentException("Item should be of type View");
            }

            foreach (Rule rule in RuleSets.AllRules)
            {
                // Iterates over a copy because matching actions are removed from the same list
                // inside the loop.
                foreach (RuleAction action in new List<IRuleAction>(rule.Actions))
                {
                    if (action is SwitchViewAction
                        && (action as SwitchViewAction).View == (e.Item as View))
                    {
                        rule.Actions.Remove(action);
                    }
                }
            }
        }

        /// <summary>
        /// Removes invalid rules.
        /// </summary>
        public void RemoveInvalidRules()
        {
            foreach (Rule rule in RuleSets.InvalidRules)
            {
                // A rule is dropped only when it holds invalid actions, and then its whole parent
                // rule set is removed by name.
                if (rule.Actions.ContainsInvalidActions)
                {
                    this.RuleSets.Remove(rule.Parent.Name);
                }
            }
        }
        #endregion

        #region solution methods

        /// <summary>
		/// Determines wether the file location exists.
		/// </summary>
		/// <param name="raiseErrors">true raise errors.</param>
		/// <returns>true if not raise errors</returns>
		public bool Exists(bool raiseErrors)
		{
			try 
			{
				_xsnLocation.Validate();
				return true;
			}
			catch
			{
				// With raiseErrors false any validation failure, whatever its type, becomes a
				// plain false.
				if (raiseErrors) throw;
				return false;
			}
		}

		/// <summary>
		/// Opens the formtemplate. Throws an exception if it fails.
		/// </summary>
        /// <param name="raiseErrors">true raise errors.</param>
        public void Open(bool raiseErrors)
		{
			// Reset first so a failed reopen cannot leave the solution marked open from an earlier
			// success.
			this._isOpen      = false;
			this._openException = null;

			try 
			{
				this.DownloadFile();
				this.ExtractFiles();
				this.LoadObjects();

				this._isOpen = true;
			}
			catch (Exception ex) 
			{ 
				_openException = ex;

				// Without raiseErrors the failure is kept and surfaces on the next guarded
				// property access through RaiseOpenException.
				if (raiseErrors)
					throw new SolutionOpenException(_openException); 
			}
		}

        /// <summary>		
        /// Downloads the Xsn file to the temporary folder and refreshes the file information.
        /// </summary>
        private void DownloadFile()
        {
            // Validates the location first and rethrows, so a missing source fails before the
            // temporary directory is cleared or recreated.
            this.Exists(true);
            this.InitializeDirectories();
            this.InitializeFiles();

            _xsnLocation.DownloadFile(_localXsnFile.FullName);

            this.AfterCopyActions(_localXsnFile);
        }

        /// <summary>		
        /// Initializes the temporary directory (where the xsn file is going to be placed) and the solution directory
        /// (where the files are going to be extracted).
        /// </summary>		
        private void InitializeDirectories()
        {
            // Removes the temp directory of any earlier Open, so reopening the same Solution never
            // mixes files from two downloads.
            Utilities.DeleteDirectory(_tempDirectory);

            // All four working folders sit under one temp directory, so deleting it in Dispose
            // removes every extracted, publish, save-as and cab file.
            _tempDirectory = Utilities.GetTempDirectory(true);
            _solutionFiles = new DirectoryInfo(System.IO.Path.Combine(_tempDirectory.FullName, _solutionFilesFolderName));
            _publishFiles = new DirectoryInfo(System.IO.Path.Combine(_tempDirectory.FullName, _publishFilesFolderName));
            _saveAsFiles = new DirectoryInfo(System.IO.Path.Combine(_tempDirectory.FullName, _saveAsFilesFolderName));
            _makeCabFiles = new DirectoryInfo(System.IO.Path.Combine(_tempDirectory.FullName, _makeCabFilesFolderName));
        }

        /// <summary>		
        /// Makes sure that we delete the current version of the Xsn file.
        /// </summary>
        private void InitializeFiles()
        {
            // The local copy keeps the source file name; Save later rebuilds the cab over this
            // same path.
            _localXsnFile = new FileInfo(System.IO.Path.Combine(_tempDirectory.FullName, _xsnLocation.FileName));
            _localXsnFile.Refresh();

            if (_localXsnFile.Exists)
            {
                _localXsnFile.Delete();
                _localXsnFile.Refresh();
            }
        }

        /// <summary>
        /// Makes sure that the file has been successfully copied.
        /// </summary>
        /// <param name="file">The file to check</param>
        /// <exception cref="Exception">When the xsn file doesn't exist and when it's readonly.</exception>
        private void AfterCopyActions(FileInfo file)
        {
            file.Refresh();

            if (!file.Exists)
            {
                throw new Exception(Resource.errorGetXsnFailed);
            }

            // Cleared so later updates and the cab rebuild can overwrite the downloaded copy; a
            // read-only attribute on the source would otherwise block them.
            if (file.IsReadOnly)
            {
                file.IsReadOnly = false;
                file.Refresh();
            }
        }

        /// <summary>
        /// Extracts files to the solution directory.
        /// </summary>
        /// <exception cref="Exception">When no files are extracted.</exception>
        private void ExtractFiles()
        {
            Utilities.DeleteDirectory(_solutionFiles, true);
            _solutionFiles.Create();

            Utilities.ExtractFiles(_localXsnFile, _solutionFiles);

            _solutionFiles.Refresh();

            // Only top-level files are counted; an archive that extracts nothing is treated as a
            // failed open, not an empty template.
            if (_solutionFiles.GetFiles().Length < 1)
            {
                throw new Exception(Resource.errorNoFilesExtracted);
            }
        }

        /// <summary>
        /// Loads objects. If something goes wrong a exception will be raised and his message set to learn what's the error.
        /// </summary>
        private void LoadObjects()
        {
            //initialize objects related with the original files
            this.InitializeXsnFileObjects();

            //initialize objects that will be visible from outside of the library
            this.InitializePublicObjects();
        }

        /// <summary>
        /// Initializes objects related with the original files. Used primarily in the update method and the publish method.
        /// </summary>
        private void InitializeXsnFileObjects()
        {
            //initialize form objects

            _manifest = new ManifestFile(SolutionFiles.FullName);
            // Template and sample data are parsed according to the manifest's format version, so
            // the manifest must be loaded first.
            _template = new TemplateFile(SolutionFiles.FullName, _manifest.FormatVersion);
            _sampleData = new SampleDataFile(SolutionFiles.FullName, _manifest.FormatVersion);
            _schemas = new SchemaFiles(SolutionFiles, _manifest, _template);
            _files = new PackageFiles(SolutionFiles.FullName);
        }

        /// <summary>
        /// Initializes objects that will be visible from outside of the library. This initialization uses the objects related with the original files.
        /// </summary>
        private void InitializePublicObjects()
        {
            //find out if this file has been opened from the publish location
            _openedFromPublishedLocation = this.IsOpenedFromPublishedLocation();

            //find out if the browser is enabled
            _publishedBrowserEnabled = _manifest.IsPublishedBrowserEnabled(_xsnLocation);

            //assign the browser enabled property of xsn location
            _xsnLocation.SetBrowserEnable(_publishedBrowserEnabled);

            //get packagefiles
            _packageFiles = _manifest.GetPackageFiles(this);

            //get resource files
            this.GetResourceFiles();

            //get views
            _views = _manifest.GetViews(this);
            // Deleting a view also strips every switch-view action that targets it, so rules never
            // point at a missing view.
            _views.ItemRemoving += new EventHandler<CollectionEventArgs>(views_ItemRemoving);

            //get data adapters
            _dataAdapters = _manifest.GetDataAdapters(this);

            //get data objects
            _dataObjects = _manifest.GetDataObjects(this);

            //get rulesets
            _ruleSets = _manifest.GetRuleSets(this);

            //get formOptions - this depends heavily on the data connection
            _formOptions = new FormOptions(_manifest, _template, this);

            //get data connections
            this.GetDataConnections();

            //get mainDataSource - depends on SampleDataFile, TemplateFile, ManifestFile, SchemaFiles - Utilities.
            _mainDataSource = new MainDataSource(_manifest, _template, _sampleData, _schemas);
            _mainDataSource.SetParent(this);

            //add package file event handlers
            _files.AddEventHandlers(this);

            //add template event handlers
            _template.AddEventHandlers(this);

            //add sample data event handlers
            _sampleData.AddEventHandlers(this);
        }

        /// <summary>		
        /// Determines wheter the file has been opened from a published location
        /// <br/>
        /// Publish location is empty or not found, file opened from regular location.
        /// Publish location is found but not equal, file opened from regular location.
        /// Publish location is found and equal, file opened from publish location.
        /// File should only be updated and not re-published.
        /// </summary>
        /// <returns>True if it was opened from a published location</returns>
        private bool IsOpenedFromPublishedLocation()
        {
            // An empty publish URL counts as opened from the published location; only a non-empty
            // URL that differs from the current path returns false. The comparison is ordinal and
            // case-sensitive, so "C:\A.xsn" and "c:\a.xsn" differ.
            if (!String.IsNullOrEmpty(_manifest.PublishUrl) && String.Compare(_manifest.PublishUrl, this.Path) != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the resource files collection and attaches his events.
        /// </summary>
        private void GetResourceFiles()
        {
            // Resource additions and removals are mirrored into the package file list so the
            // manifest and cab stay in step.
            _resourceFiles = _packageFiles.GetResourceFiles();
            _resourceFiles.ItemAdding += new EventHandler<CollectionEventArgs>(resourceFiles_ItemAdding);
            _resourceFiles.ItemRemoving += new EventHandler<CollectionEventArgs>(resourceFiles_ItemRemoving);
        }

        /// <summary>
        /// Gets the data connections collection and attaches his events.
        /// </summary>
        private void GetDataConnections()
        {
            // A new collection replaces the old one; handlers attached to the previous collection
            // are not detached here.
            _dataConnections = new DataConnectionCollection(this);
            foreach (DataAdapter dataAdapter in _dataAdapters)
            {
                _dataConnections.Add(dataAdapter);
            }

            foreach (DataObject dataObject in _dataObjects)
            {
                _dataConnections.Add(dataObject);
            }

            _dataConnections.ItemAdding += new EventHandler<CollectionEventArgs>(dataConnections_ItemAdding);
            _dataConnections.ItemRemoving += new EventHandler<CollectionEventArgs>(dataConnections_ItemRemoving);
        }

        /// <summary>
        /// Reselects the data adapters and data objects and regenerates the data connections.
        /// </summary>
        /// <remarks>
        /// This is intended for internal use by the SmartObject Entity Builder. 
        /// This should only be called after the creation of a new SmartObject.
        /// </remarks>
        internal void RefreshDataConnections()
        {
            //get data adapters
            _dataAdapters = _manifest.GetDataAdapters(this);

            //get data objects
            _dataObjects = _manifest.GetDataObjects(this);

            //get data connections
            this.GetDataConnections();
        }

        /// <summary>
        /// Raises the open exception, see <see cref="Open"/>.
        /// </summary>
        public void RaiseOpenException()
        {
            // Every guarded accessor throws here until Open succeeds, and again after Dispose
            // clears the flag.
            if (!_isOpen)
            {
                throw new SolutionOpenException(_openException);
            }
        }

        /// <summary>
        /// Updates the solution without incrementing the version and without save it (update the temporary xsn file).
        /// </summary>
        public void Update()
        {
            this.UpdateLocalXsnFile(false);
        }

        /// <summary>
        /// Makes the Xsn file based on the current solution's files and places it
        /// on the destination location. If an exception occurs, it is raised.
        /// </summary>
        /// <param name="incrementSolutionVersion">If true, the solution version is incremented.</param>
        public void Save(bool incrementSolutionVersion)
        {
            // Order matters: the XML files are written first, then copied into the cab folder,
            // then the cab is built and uploaded.
            this.UpdateLocalXsnFile(incrementSolutionVersion);
            this.CopyMakeCabFiles();
            Utilities.MakeCabFile(_makeCabFiles, _localXsnFile, _tempDirectory);
            // Upload errors are collected into the publish exception collection rather than
            // stopping the save.
            _xsnLocation.UpdateFile(_xsnLocation.DownloadedPath, ref _publishExceptions);
        }

        /// <summary>
        /// UPDATE XSN FILE
        /// <list type="number">
        /// <item>Increments the solution version if requested</item>
        /// <item>Updates the template file</item>
        /// <item>Saves sample data file</item>
        /// <item>Saves manifest file</item>
        /// <item>Saves schemas</item>
        /// </list>
        /// </summary>
        /// <param name="incrementSolutionVersion">true to increment the solution version.</param>
        private void UpdateLocalXsnFile(bool incrementSolutionVersion)
        {
            if (!_isOpen) throw new Exception(Resource.errorSolutionNotLoaded);

            if (incrementSolutionVersion)
            {
                //increment version
                this.FormOptions.Versioning.IncrementSolutionVersion();
            }

            //update the template files
            _template.Update();

            //update the sample data file (keep trace of the path),
            _sampleData.Update();

            //update manifest
            _manifest.Update();

            //save schemas
            _schemas.Update();
        }

        /// <summary>
        /// Makes the cab file. Copies the necessary files to the makecab directory.
        /// </summary>
        private void CopyMakeCabFiles()
        {
            string filePath;
            string destPath;

            // The cab folder is emptied each time so files removed from the package do not carry
            // over into the new archive.
            Utilities.DeleteDirectory(_makeCabFiles, true);
            _makeCabFiles.Create();

            filePath = _manifest.LocalFilePath;
            destPath = System.IO.Path.Combine(_makeCabFiles.FullName, System.IO.Path.GetFileName(_manifest.LocalFilePath));
            System.IO.File.Copy(filePath, destPath, true);

            // The package list is reread from the just-updated manifest so the cab holds exactly
            // the files it lists, plus the manifest itself.
            _packageFiles = _manifest.GetPackageFiles(this);

            foreach (File file in _packageFiles)
            {
                filePath = System.IO.Path.Combine(_solutionFiles.FullName, file.Name);
                destPath = System.IO.Path.Combine(_makeCabFiles.FullName, file.Name);
                System.IO.File.Copy(filePath, destPath, true);
            }

            //refresh the file information
            _makeCabFiles.Refresh();
        }

        /// <summary>
        /// Makes the Xsn file, keeping all the solutions parameters (like version and URN) the same.
        /// Places it on the given path. If this path has value for publish location save makes a publish.
        /// </summary>
        /// <param name="path">Path where the current xsn is saved.</param>
        /// <param name="removePublishedLocations">If the flag is true, any published locations will be removed.</param>
        public void SaveAs(string path, bool removePublishedLocations)
        {
            this.SaveAs(path, string.Empty, false, removePublishedLocations);
        }

        /// <summary>
        /// Makes the Xsn file based on the current solution's files, but with the new file name specified in the parameter. 
        /// This also sets the solution URN to a new value; if FormName is empty, same URN will remain.
        /// Does not change FileName, FormatVersion or ProductVersion.		
        /// </summary>
        /// <param name="path">Path where the current xsn is saved.</param>
        /// <param name="formName">New form name</param>
        /// <param name="removePublishedLocations">If the flag is true, any published locations will be removed.</param>
        public void SaveAs(string path, string formName, bool removePublishedLocations)
        {
            this.SaveAs(path, formName, false, removePublishedLocations);
        }

        /// <summary>
        /// Makes the Xsn file based on the current solution's files, but with the new file name specified in the parameter.
        /// This also sets the solution URN to a new value; if FormName is empty, same URN will remain.
        /// Does not change FileName, FormatVersion or ProductVersion.		
        /// </summary>
        /// <param name="path">Path where the current xsn is saved.</param>
        /// <param name="formName">New form name</param>
        /// <param name="createUniqueUrn">If this parameter is true URN is generated based on form name parameter, otherwise based on URN generated from form name parameter</param>        
        /// <param name="publishLocation">Location where the published form is going to be placed.</param>
        /// <param name="removePublishedLocations">If the flag is true, any published locations will be removed.</param>
        public void SaveAs(string path, string publishLocation, string formName, bool createUniqueUrn, bool removePublishedLocations)
        {
            _publishLocation = publishLocation;
            try
            {
                SaveAs(path, formName, createUniqueUrn, removePublishedLocations);
            }
            finally
            {
                _publishLocation = String.Empty;
            }
        }

        /// <summary>
        /// Makes the Xsn file based on the current solution's files, but with the new file name specified in the parameter.
        /// This also sets the solution URN to a new value; if FormName is empty, same URN will remain.
        /// Does not change FileName, FormatVersion or ProductVersion.		
        /// </summary>
        /// <param name="path">Path where the current xsn is saved.</param>
        /// <param name="formName">New form name</param>
        /// <param name="createUniqueUrn">If this parameter is true URN is generated based on form name parameter, otherwise based on URN generated from form name parameter</param>
        /// <param name="removePublishedLocations">If the flag is true, any published locations will be removed.</param>
        public void SaveAs(string path, string formName, bool createUniqueUrn, bool removePublishedLocations)
        {
            // Raised as ArgumentNullException for an empty path as well as for null.
            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            //the id of the current form will be the same as their name
            if (String.IsNullOrEmpty(formName))
            {
                // With no form name given the current caption is reused as the new name and the
                // basis for the URN.
                formName = this.Name;
            }

            // Edits happen on a copy, so the open solution's files, URN and version are left
            // untouched by SaveAs.
            this.CopyFiles(_saveAsFiles);
            this.EditSaveAsFiles(path, formName, createUniqueUrn, removePublishedLocations);

            FileInfo tempFile = new FileInfo(System.IO.Path.Combine(_saveAsFiles.FullName, System.IO.Path.GetFileName(path)));
            Utilities.MakeCabFile(_saveAsFiles, tempFile, _tempDirectory);

            // Overwrites any existing file at the target path.
            System.IO.File.Copy(tempFile.FullName, path, true);
        }

        /// <summary>
        /// Copies the solution files to a specified directory deleting files if already exits.
        /// </summary>
        /// <param name="directory">Directory to copy files</param>
        private void CopyFiles(DirectoryInfo directory)
        {
            Utilities.DeleteDirectory(directory, true);
            directory.Create();

            foreach (FileInfo file in _solutionFiles.GetFiles())
            {
                // CopyTo without overwrite works because the directory was just recreated empty;
                // only top-level files are copied.
                file.CopyTo(System.IO.Path.Combine(directory.FullName, file.Name));
            }

            directory.Refresh();
        }

        /// <summary>
        /// Updates the SaveAs files with the manifest and template informations.
        /// </summary>
        /// <param name="path">Path where the form is going to be saved</param>
        /// <param name="formName">form name</param>
        /// <param name="createUniqueUrn">If this parameter is true URN is generated based on form name parameter, otherwise based on URN generated from form name parameter</param>
        /// <param name="removePublishedLocations">Removes published locations</param>
        private void EditSaveAsFiles(string path, string formName, bool createUniqueUrn, bool removePublishedLocations)
        {
            ManifestFile manifest = new ManifestFile(_saveAsFiles.FullName);
            TemplateFile template = new TemplateFile(_saveAsFiles.FullName, manifest.FormatVersion);

            if (Location is NetworkLocation && !String.IsNullOrEmpty(_publishLocation))
            {
                manifest.PublishUrl = String.Format("file:///{0}", _publishLocation);
            }
            else
            {
                manifest.PublishUrl = path;
            }

            template.AddHref();

            // The new URN is derived from the current one and the form name; createUniqueUrn then
            // makes it unique.
            string newUrn = Utilities.GetNewUrn(manifest.Urn, formName);

            if (createUniqueUrn)
            {
                newUrn = Utilities.CreateUniqueUrn(newUrn);
            }

            manifest.Urn = newUrn;
            // Manifest and template must carry the same URN, so both are set from one value.
            template.SetName(newUrn);
            manifest.InitialDocumentCaption = formName;

            if (removePublishedLocations)
            {
                manifest.RemoveAllBranches();
            }

            // The copy always gets an incremented version, and the template is stamped with that
            // same number.
            var solutionVersion = manifest.IncrementVersion();
            template.SetSolutionVersion(solutionVersion);

            manifest.Update();
            template.Update();
        }

        #endregion

        #region publish

        /// <summary>
        /// Publishes the solution to the given location and saves the solution with an incremented version.
        /// </summary>
        /// <param name="location">publish location</param>
        public void Publish(XsnLocation location)
        {
            // A fresh collection per publish, so errors from an earlier publish are not reported
            // again.
            _publishExceptions = new PublishExceptionCollection();

            RaiseOpenException();

            // Writes the publish-location extension into the working manifest, so the saved
            // solution records where it was published.
            this.EditOrignalFilesForPublish(location);

            //save the publish template path
            _publishTemplatePath = location.Path;

            // The version is bumped here before the publish copy is made, so the published file
            // carries the new version.
            this.UpdateLocalXsnFile(true);
            this.CopyLocalPublishFiles();

            //edit files related with the specific publish location
            this.EditPublishFiles(location);

            this.SavePublishFile(location);

            //save the solution
            this.Save(true);
        }

        /// <summary>
        /// Edit orignal files for publish
        /// </summary>
        /// <param name="location">publish location</param>
        private void EditOrignalFilesForPublish(XsnLocation location)
        {
            if (FormatVersion >= SolutionFormatVersions.v12)
            {
                _manifest.AddSolutionPropertiesExtension(location, false);
            }
        }

        /// <summary>
        /// Copies the local publish files to the publish directory.
        /// </summary>
        private void CopyLocalPublishFiles()
        {
            Utilities.DeleteDirectory(_publishFiles, true);
            _publishFiles.Create();

            foreach (FileInfo file in _solutionFiles.GetFiles())
            {
                file.CopyTo(System.IO.Path.Combine(_publishFiles.FullName, file.Name));
            }

            _publishFiles.Refresh();
        }

        /// <summary>
        /// Updates the publish files with manifest and template informations.
        /// </summary>
        /// <param name="location">publish location</param>
        /// <remarks>
        /// All files are loaded separatly once again but pointing to a new directory (publishFiles).
        /// </remarks>
        private void EditPublishFiles(XsnLocation location)
        {
            ManifestFile manifest = new ManifestFile(_publishFiles.FullName);
            TemplateFile template = new TemplateFile(_publishFiles.FullName, manifest.FormatVersion);

            if (location is NetworkLocation)
            {
                // A file share publish keeps an href and takes its caption and URN from the target
                // file name, e.g. "\\srv\Expense.xsn" gives "Expense".
                manifest.PublishUrl = location.Path;
                template.AddHref();

                string newFormName = System.IO.Path.GetFileNameWithoutExtension(location.Path);

                string newUrn = Utilities.GetNewUrn(manifest.Urn, newFormName);
                manifest.Urn = newUrn;
                template.SetName(newUrn);
                manifest.InitialDocumentCaption = newFormName;

                if (FormatVersion >= SolutionFormatVersions.v12)
                {
                    manifest.AddSolutionPropertiesExtension(location, true);
                }
            }
            else if (location is SPFormLibraryLocation)
            {
                // SharePoint targets clear the publish URL and href; the form library title or
                // content type name becomes the new name.
                manifest.PublishUrl = String.Empty;
                template.RemoveHref();

                SPFormLibraryLocation spLocation = location as SPFormLibraryLocation;
                String newFormName = spLocation.FormLibraryTitle;
                String newUrn = Utilities.GetNewUrn(manifest.Urn, newFormName);
                manifest.Urn = newUrn;
                template.SetName(newUrn);
                manifest.InitialDocumentCaption = newFormName;

                if (FormatVersion >= SolutionFormatVersions.v12)
                {
                    manifest.AddSolutionPropertiesExtension(location, true);
                }

                if (this.FormatVersion >= SolutionFormatVersions.v13)
                {
                    // Format v13 and later need a relative URL base under the library's Forms
                    // folder, combined with the target file name.
                    manifest.RelativeUrlBase = Utilities.CombineWebPaths(spLocation.GetFormLibraryUrl(), "Forms", spLocation.FileName);
                }
            }
            else if (location is SPContentTypeLocation)
            {
                manifest.PublishUrl = String.Empty;
                template.RemoveHref();

                SPContentTypeLocation spLocation = location as SPContentTypeLocation;
                String newFormName = spLocation.ContentTypeName;
                String newUrn = Utilities.GetNewUrn(manifest.Urn, newFormName);
                manifest.Urn = newUrn;
                template.SetName(newUrn);
                manifest.InitialDocumentCaption = newFormName;

                if (FormatVersion >= SolutionFormatVersions.v12)
                {
                    manifest.AddSolutionPropertiesExtension(location, true);
                }

                if (this.FormatVersion >= SolutionFormatVersions.v13)
                {
                    manifest.RelativeUrlBase = spLocation.Path;

                    //Change all SPListAdapter read and write paths to relative paths
                    manifest.MakeSPListAdapterRwPathRelavive();
                }
            }

            manifest.Update();
            template.Update();

            // Added after template.Update, so the href is only in the in-memory XML exposed as
            // PublishedTemplateFile, not in the published file. Throws if the processing
            // instruction is missing.
            XmlProcessingInstruction templatePath = (XmlProcessingInstruction)template.Xml.SelectSingleNode("/processing-instruction(\"mso-infoPathSolution\")");
            templatePath.InnerText = templatePath.InnerText + " href=\"" + _publishTemplatePath + "\"";

            _publishTemplateFile = template.Xml;
        }

        /// <summary>
        /// Uploads the publish file
        /// </summary>
        /// <param name="location">publish location</param>
        private void SavePublishFile(XsnLocation location)
        {
            FileInfo xsnFile = new FileInfo(System.IO.Path.Combine(_publishFiles.FullName, location.FileName));
            Utilities.MakeCabFile(_publishFiles, xsnFile, _tempDirectory);
            location.UpdateFile(xsnFile.FullName, ref _publishExceptions);
        }

        #endregion

        #region file content
        
        /// <summary>
        /// Returns the XSN form template file content in a byte array
        /// </summary>
        /// <returns>XSN form template file content byte array</returns>
        /// <remarks>Used by the SmartObject Entity Builder to merge the 
        /// SmartObject Entity Web Service into the XSN</remarks>
        public byte[] GetFileContent()
        {
            byte[] fileContent = null;
            using (FileStream fs = new FileStream(this._localXsnFile.FullName, System.IO.FileMode.Open))
            {
                // The buffer is sized from the stream length, so files over 2 GB cannot be read; a
                // single Read call is assumed to fill it.
                fileContent = (byte[])Array.CreateInstance(typeof(byte), fs.Length);
                fs.Read(fileContent, 0, (int)fs.Length);
                fs.Close();
            }
            return fileContent;
        }

        /// <summary>
        /// Returns the XSN form template file content as a string
        /// </summary>
        /// <returns>XSN form template file content as a string</returns>
        /// <remarks>Used by the SmartObject Entity Builder to merge the 
        /// SmartObject Entity Web Service into the XSN</remarks>
        public String GetFileContentAsString()
        {
            String fileContent = String.Empty;
            // StreamReader decodes the cab bytes as text with its default encoding, so the result
            // is not a byte-exact copy.
            using (StreamReader sr = new StreamReader(this._localXsnFile.FullName))
            {
                fileContent = sr.ReadToEnd();
                sr.Close();
            }
            return fileContent;
        }

        /// <summary>
        /// Returns the packagefiles object.
        /// </summary>
        internal FileCollection GetPackageFiles()
        {
            return _packageFiles;
        }

        /// <summary>
        /// Returns the views object.
        /// </summary>
        internal ViewCollection GetViews()
        {
            return _views;
        }

        /// <summary>
        /// Returns the data adapters object.
        /// </summary>
        internal DataAdapterCollection GetDataAdapters()
        {
            return _dataAdapters;
        }

        /// <summary>
        /// Returns the data objects object.
        /// </summary>
        internal DataObjectCollection GetDataObjects()
        {
            return _dataObjects;
        }

        /// <summary>
        /// Returns the rulesets object.
        /// </summary>
        internal RuleSetCollection GetRuleSets()
        {
            return _ruleSets;
        }

        /// <summary>
        /// Closes this solution and removes the temporary files.
        /// </summary>
        public void Close()
        {
            this.Dispose();
        }

        /// <summary>
        /// Gets and assign missing data to object
        /// </summary>
        /// <param name="designObj">The form template object whose data connections are cleaned.</param>
        internal void CleanDataConnection(FormTemplateObject designObj)
        {
            _manifest.CleanDataConnections(designObj);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases all resources used by this solution.
        /// </summary>
        /// <param name="disposing">true if managed objects should be disposed; otherwise, false, when called from a finalizer.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _isOpen = false;
                // Temp files go first; the null checks below let a solution that failed midway
                // through Open still dispose without throwing.
                Utilities.DeleteDirectory(_tempDirectory);

                if (_dataConnections != null)
                {
                    // Removing a new delegate works because delegate equality compares target and
                    // method, not instance.
                    _dataConnections.ItemAdding -= new EventHandler<CollectionEventArgs>(dataConnections_ItemAdding);
                    _dataConnections.ItemRemoving -= new EventHandler<CollectionEventArgs>(dataConnections_ItemRemoving);
                }

                if (_resourceFiles != null)
                {
                    _resourceFiles.ItemAdding -= new EventHandler<CollectionEventArgs>(resourceFiles_ItemAdding);
                    _resourceFiles.ItemRemoving -= new EventHandler<CollectionEventArgs>(resourceFiles_ItemRemoving);
                }

                if (_views != null)
                {
                    _views.ItemRemoving -= new EventHandler<CollectionEventArgs>(views_ItemRemoving);
                }

                // we ned to check for nulls here incase we have the situation where the object we are disposing is NOT
                // loaded - ie extraction error we dont want to blow out here, instead we want the exception to be raised below
                // when this object is accessed
                if (_sampleData != null)
                {
                    _sampleData.Dispose();
                }

                if (_files != null)
                {
                    _files.Dispose();
                }

                if (_dataConnections != null)
                {
                    _dataConnections.Dispose();
                }

                if (_formOptions != null)
                {
                    _formOptions.Dispose();
                }

                if (_mainDataSource != null)
                {
                    _mainDataSource.Dispose();
                }

                if (_schemas != null)
                {
                    _schemas.Dispose();
                }

                if (_template != null)
                {
                    _template.Dispose();
                }
                if (_manifest != null)
                {
                    _manifest.Dispose();
                }
            }

            // Fields are cleared even on the finalizer path, so any later access fails instead of
            // touching released objects.
            _dataAdapters = null;
            _dataConnections = null;
            _dataObjects = null;
            _files = null;
            _formOptions = null;
            _localXsnFile = null;
            _mainDataSource = null;
            _makeCabFiles = null;
            _manifest = null;
            _openException = null;
            _packageFiles = null;
            _publishFiles = null;
            _publishTemplateFile = null;
            _resourceFiles = null;
            _ruleSets = null;
            _sampleData = null;
            _saveAsFiles = null;
            _schemas = null;
            _solutionFiles = null;
            _tempDirectory = null;
            _template = null;
            _views = null;
            _xsnLocation = null;

            base.Dispose(disposing);
        }

        #endregion
    }
}
