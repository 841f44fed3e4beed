/*
 * Holds the stored description of one view and moves it between three forms: the object itself, an
 * ArchiveX stream, and rows from an IDataReader. Create and Load rebuild a view from a stream, and
 * Save writes it back. Load and Save must read and write the same fields in the same order, with a
 * boolean marker before the optional Source and CheckedOutBy values. Read turns a whole result set
 * into a ViewInfoCollection owned by a new ViewExplorer, filling explorer groups when the criteria
 * ask for grouping. States is fetched through the manager on first access unless it is already
 * marked as loaded.
 */
using System;
using System.Data;
using SourceCode.Serialization;
using SourceCode.Forms.Management.Filters;

namespace SourceCode.Forms.Management
{
	[System.Diagnostics.DebuggerDisplayAttribute("{Name}, Guid={Guid}")]
	public sealed class ViewInfo : IStateContainer, IBaseNamedObject, IVersioningObject
	{
		/// <summary>
		/// Stays null until Load fills it or the States getter fetches or creates it.
		/// </summary>
		StateCollection _states;
		ViewParameterCollection _parameters;

		/// <summary>
		/// Every instance starts with a fresh random Guid, which Load or Read overwrite. The
		/// manager may be null, as Read passes, and then States never fetches.
		/// </summary>
		internal ViewInfo(FormsManager manager)
		{
			this.Guid  = Guid.NewGuid();
			this.Manager = manager;
		}

		internal FormsManager Manager {
			get;
			set;
		}

		public Guid Guid {
			get;
			internal set;
		}
		public ViewType Type {
			get;
			internal set;
		}
		public string Name {
			get;
			internal set;
		}
		public string DisplayName {
			get;
			internal set;
		}
		public string Description {
			get;
			internal set;
		}
		public string CategoryPath {
			get;
			internal set;
		}
		public SourceInfo Source {
			get;
			internal set;
		}

		public string CreatedBy {
			get;
			internal set;
		}
		public DateTime CreatedDate {
			get;
			internal set;
		}
		public string ModifiedBy {
			get;
			internal set;
		}
		public DateTime ModifiedDate {
			get;
			internal set;
		}
		
		[Obsolete]
		public ViewPermissions Permissions {
			get;
			internal set;
		}

		public int Version {
			get;
			internal set;
		}
		
		public int RenderVersion
		{
			get;
			internal set;
		}
		
		public bool IsCheckedOut {
			get;
			internal set;
		}
		public string CheckedOutBy {
			get;
			internal set;
		}

		internal ViewFlags Flags {
			get;
			set;
		}

		/// <summary>
		/// Each flag getter tests a single bit of Flags. For example, Flags = IsSystem | IsOffline
		/// makes IsSystem and IsOffline true and the others false.
		/// </summary>
		public bool IsSystem {
			get {
				return (this.Flags & ViewFlags.IsSystem) == ViewFlags.IsSystem;
			}
		}
		public bool IsInternal {
			get {
				return (this.Flags & ViewFlags.IsInternal) == ViewFlags.IsInternal;
			}
		}
		public bool IsAnonymous {
			get {
				return (this.Flags & ViewFlags.IsAnonymous) == ViewFlags.IsAnonymous;
			}
		}
		public bool AllowStandalone {
			get {
				return (this.Flags & ViewFlags.AllowStandalone) == ViewFlags.AllowStandalone;
			}
		}
		public bool IsOffline {
			get {
				return (this.Flags & ViewFlags.IsOffline) == ViewFlags.IsOffline;
			}
		}
		internal bool IsGenerated {
			get {
				return (this.Flags & ViewFlags.IsGenerated) == ViewFlags.IsGenerated;
			}
		}
		internal bool IsUserModified {
			get {
				return (this.Flags & ViewFlags.IsUserModified) == ViewFlags.IsUserModified;
			}
		}

		/// <summary>
		/// When true, the States getter no longer asks the manager. Load takes this value from the
		/// stream.
		/// </summary>
		internal bool StatesLoaded {
			get;
			set;
		}
		/// <summary>
		/// The view is marked as loaded after one manager fetch even if that fetch returns null,
		/// and the null is then replaced by an empty collection. With no manager, StatesLoaded
		/// stays false, so an empty collection is returned without marking it loaded.
		/// </summary>
		public StateCollection States {
			get {
				if (!this.StatesLoaded && this.Manager != null) {
					_states        = this.Manager.GetViewStates(this);
					this.StatesLoaded = true;
				}

				if (_states == null) {
					_states = new StateCollection();
				}

				return _states;
			}
		}

		public ViewParameterCollection Parameters {
			get {
				// Read can assign _parameters directly from XML, so this only creates an empty
				// collection when nothing was set.
				if (_parameters == null) {
					_parameters  = new ViewParameterCollection();
				}

				return _parameters;
			}
		}

		public CreationMethod CreationMethod {
			get {
				// Derived only from the IsGenerated and IsUserModified bits of Flags.
				return Global.GetCreationMethod(this.IsGenerated, this.IsUserModified);
			}
		}

		internal static ViewInfo Create(ArchiveX ax, FormsManager manager)
		{
			ThrowHelper.CheckNull("ax", ax);
			
			ViewInfo view = new ViewInfo(manager);
			view.Load(ax);

			return view;
		}

		/// <summary>
		/// Field order here must match Save exactly, or every later value is read from the wrong
		/// position.
		/// </summary>
		internal void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			this.Guid	       = ax.GetGuid();
			this.Type	       = (ViewType)ax.GetInt32();
			this.Name	       = ax.GetString();
			this.DisplayName         = ax.GetString();
			this.Description         = ax.GetString();
			this.CategoryPath        = ax.GetString();
			
			// A true marker means a SourceInfo block follows, and false leaves Source null.
			if (ax.GetBool()) {
				this.Source = new SourceInfo(this);
				this.Source.Load(ax);
			} else {
				this.Source = null;
			}
			
			this.CreatedBy	       = ax.GetString();
			// Dates are kept in UTC in the stream and as local time in memory, matching the
			// ToUniversalTime calls in Save.
			this.CreatedDate         = ax.GetDateTime().ToLocalTime();
			this.ModifiedBy	       = ax.GetString();
			this.ModifiedDate        = ax.GetDateTime().ToLocalTime();
			this.Flags		       = (ViewFlags)ax.GetInt32();
			this.Version	       = ax.GetInt32();
			this.IsCheckedOut        = ax.GetBool ();
			
			// The name is only present in the stream when the checked-out flag was true.
			if (this.IsCheckedOut) {
				this.CheckedOutBy = ax.GetString ();
			} else {
				this.CheckedOutBy = null;
			}

			this.RenderVersion = ax.GetInt32();

			this.Parameters.Load(ax);
			
			// The states block is always read after this flag, because Save always writes one
			// whether or not states were loaded.
			this.StatesLoaded = ax.GetBool();
			
			_states	       = new StateCollection();
			_states.Load(ax);
		}

		/// <summary>
		/// Writes the layout that Load reads back, field for field.
		/// </summary>
		internal void Save(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			ax.AddGuid(this.Guid);
			ax.AddInt32((int)this.Type);
			ax.AddString(this.Name);
			ax.AddString(this.DisplayName);
			ax.AddString(this.Description);
			ax.AddString(this.CategoryPath);

			if (this.Source != null) {
				ax.AddBool(true);
				this.Source.Save(ax);
			} else {
				ax.AddBool(false);
			}

			ax.AddString(this.CreatedBy);
			ax.AddDateTime(this.CreatedDate.ToUniversalTime());
			ax.AddString(this.ModifiedBy);
			ax.AddDateTime(this.ModifiedDate.ToUniversalTime());
			ax.AddInt32((int)this.Flags);
			ax.AddInt32(this.Version);
			ax.AddBool (this.IsCheckedOut);

			// The name is skipped when not checked out, and Load then sets CheckedOutBy to null.
			if (this.IsCheckedOut) {
				ax.AddString (this.CheckedOutBy);
			}

			ax.AddInt32(this.RenderVersion);

			this.Parameters.Save(ax);

			ax.AddBool(this.StatesLoaded);
			// Going through the States getter means a view with a manager that has not loaded its
			// states fetches them here before writing.
			this.States.Save(ax);
		}

		/// <summary>
		/// Column positions are looked up once, before the loop. Rows are added to the collection
		/// of a new ViewExplorer built from the criteria.
		/// </summary>
		internal static ViewInfoCollection Read(IDataReader reader, bool readTotalResults, Criteria criteria)
		{
			ThrowHelper.CheckNull("reader", reader);

			int ID_Column             = reader.GetOrdinal("ID");
			int TypeID_Column	    = reader.GetOrdinal("TypeID");
			int Name_Column		    = reader.GetOrdinal("Name");
			int DisplayName_Column    = reader.GetOrdinal("DisplayName");
			int Description_Column    = reader.GetOrdinal("Description");
			int CategoryPath_Column   = reader.GetOrdinal("CategoryPath");
			int CreatedBy_Column	    = reader.GetOrdinal("CreatedBy");
			int CreatedDate_Column    = reader.GetOrdinal("CreatedDate");
			int ModifiedBy_Column	    = reader.GetOrdinal("ModifiedBy");
			int ModifiedDate_Column   = reader.GetOrdinal("ModifiedDate");
			int Flags_Column		    = reader.GetOrdinal("Flags");
			int Version_Column	    = reader.GetOrdinal("Version");
			int IsCheckedOut_Column   = reader.GetOrdinal("IsCheckedOut");
			int CheckedOutBy_Column   = reader.GetOrdinal("CheckedOutBy");
			int RenderVersion_Column  = reader.GetOrdinal("RenderVersion");
			int Parameters_Column	    = reader.GetOrdinal("Parameters");
			
			// The explorer has no manager, so the views built here cannot fetch their states
			// lazily.
			ViewExplorer explorer = new ViewExplorer(null, criteria);
			ViewInfoCollection result = explorer.Views;
			
			// The "__Group" column is only looked up when the criteria have at least one grouper.
			bool grouping = (criteria != null && criteria.Groupers.Count > 0);
			int Group_Column	    = (grouping ? reader.GetOrdinal("__Group") : 0);
			
			string lastGroupName = null;
			string categoryName = null;
			ViewExplorer.GroupCollection groups = (explorer != null ? explorer.Groups : null);
			ViewExplorer.Group group = null;
			
			ViewSourceType SourceType = ViewSourceType.Object;
			string SourceID = null;
			int SourceVersion = 0;
			int SourceType_Column     = reader.GetOrdinal("SourceTypeID");
			int SourceID_Column       = reader.GetOrdinal("SourceID");
			int SourceVersion_Column  = reader.GetOrdinal("SourceVersion");
			
			// Reset so that the first-row check below can tell whether a total has been read yet.
			if (criteria != null) {
				criteria.TotalResults = 0;
			}
			
			while (reader.Read()) {
				// The total is read only from the first row, because the flag is cleared after it.
				// A null total leaves 0. A missing column or a failed conversion gives -2; for
				// example, a total above int.MaxValue makes Convert.ToInt32 throw, so the result
				// is -2.
				if (readTotalResults) {
					if (criteria != null && criteria.TotalResults == 0) {
						try {
							int totalResults_Column = reader.GetOrdinal("__TotalResults");
							if (!reader.IsDBNull(totalResults_Column)) {
								criteria.TotalResults = Convert.ToInt32(reader.GetInt64(totalResults_Column));
							}
						} catch {
							criteria.TotalResults = -2;
						}
					}
					readTotalResults = false;
				}
				
				// Each field is copied only when its column is not DBNull. Otherwise the default
				// stays, so a null ID keeps the random Guid from the constructor.
				ViewInfo instance = new ViewInfo(null);

				if (!reader.IsDBNull(ID_Column)) {
					instance.Guid          = reader.GetGuid(ID_Column);
				}
				if (!reader.IsDBNull(TypeID_Column)) {
					instance.Type          = (ViewType)reader.GetInt32(TypeID_Column);
				}
				if (!reader.IsDBNull(Name_Column)) {
					instance.Name          = reader.GetString(Name_Column);
				}
				if (!reader.IsDBNull(DisplayName_Column)) {
					instance.DisplayName   = reader.GetString(DisplayName_Column);
				}
				if (!reader.IsDBNull(Description_Column)) {
					instance.Description   = reader.GetString(Description_Column);
				}
				if (!reader.IsDBNull(CategoryPath_Column)) {
					instance.CategoryPath  = reader.GetString(CategoryPath_Column);
				}
				if (!reader.IsDBNull(CreatedBy_Column)) {
					instance.CreatedBy     = reader.GetString(CreatedBy_Column);
				}
				if (!reader.IsDBNull(CreatedDate_Column)) {
					instance.CreatedDate   = reader.GetDateTime(CreatedDate_Column).ToLocalTime();
				}
				if (!reader.IsDBNull(ModifiedBy_Column)) {
					instance.ModifiedBy    = reader.GetString(ModifiedBy_Column);
				}
				if (!reader.IsDBNull(ModifiedDate_Column)) {
					instance.ModifiedDate  = reader.GetDateTime(ModifiedDate_Column).ToLocalTime();
				}
				if (!reader.IsDBNull(Flags_Column)) {
					instance.Flags		   = (ViewFlags)reader.GetInt32(Flags_Column);
				}
				if (!reader.IsDBNull(Version_Column)) {
					instance.Version	   = reader.GetInt32(Version_Column);
				}
				if (!reader.IsDBNull(IsCheckedOut_Column)) {
					instance.IsCheckedOut	   = reader.GetBoolean(IsCheckedOut_Column);
				}
				if (!reader.IsDBNull(CheckedOutBy_Column)) {
					instance.CheckedOutBy	   = reader.GetString (CheckedOutBy_Column);
				}
				if (!reader.IsDBNull(RenderVersion_Column))
				{
					instance.RenderVersion = reader.GetInt32(RenderVersion_Column);
				}
				if (!reader.IsDBNull(Parameters_Column)) {
					instance._parameters	   = ViewParameterCollection.FromXml(reader.GetString(Parameters_Column));
				}

				// Normal form management does not have information on
				// SourceType, SourceID, and SourceVersion, so we skip
				// the construction of a SourceInfo item, leaving it
				// null.
				if (!reader.IsDBNull(SourceType_Column) && !reader.IsDBNull(SourceID_Column))
				{
					// SourceVersion is the only column here that can still be null, and it falls
					// back to 0.
					SourceType = !reader.IsDBNull(SourceType_Column) ? (ViewSourceType)reader.GetInt32(SourceType_Column) : ViewSourceType.Object;
					SourceID   = !reader.IsDBNull(SourceID_Column) ? reader.GetString(SourceID_Column) : null;
					SourceVersion = !reader.IsDBNull(SourceVersion_Column) ? reader.GetInt32(SourceVersion_Column) : 0;

					instance.Source = new SourceInfo(instance) { SourceType = SourceType, SourceID = SourceID, SourceVersion = SourceVersion };
				}

				if (grouping) {
					// Rows with a null ID, or an empty group name, join no group but are still
					// added to the result.
					if (!reader.IsDBNull(ID_Column)) {
						categoryName = reader.GetValue(Group_Column).ToString();
					} else {
						categoryName = null;
					}
					
					if (!string.IsNullOrEmpty(categoryName)) {
						// lastGroupName skips the lookup while consecutive rows share a group. For
						// groups A, A, B, A the lookup runs on rows 1, 3 and 4, and row 4 finds
						// the existing A.
						if (categoryName != lastGroupName) {
							group = groups[categoryName];
							
							if (group == null) {
								group = new ViewExplorer.Group(explorer, categoryName);
								groups.Add(group);
							}
							
							lastGroupName = categoryName;
						}
						
						// The same view is not added to a group twice.
						if (!group.Members.Contains(instance.Guid)) {
							group.Members.Add(instance);
						}
					}
				}
				
				// The first row for a given Guid wins, and later duplicates are dropped.
				if (!result.Contains(instance.Guid))
					result.Add(instance);
			}

			return result;
		}
	}
}
