/*
 * Keeps a workflow process design as a graph of activities joined by lines, together with its data
 * fields, item references, start rights and designer settings, all stored in the property bag
 * inherited from MVCBaseObject. The static LoadProcessXml parses a saved definition, builds
 * activities with their outcomes and rules, and wires lines between them. It then settles which
 * activity is the start and walks the graph from there with ConfigureLoadedProcess to fill
 * Activities and Lines and assign levels; GetXml writes the same shape back out. The start
 * activity is always found as the first activity with Level 0, and Lines_ItemRemoved re-levels the
 * graph whenever a line is removed, while property changes mark the process dirty except while
 * IsLoading is set. The remaining methods validate the graph and walk XML fragments held by
 * activities, destinations, rules and settings to find or rewrite dropped template references and
 * data field names.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Windows;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Browser;
using System.Text;
using System.Linq;

namespace SourceCode.WebDesigner.Designer.ObjectModel
{
    /// <summary>
    /// Each instance owns its own selection and tool services, and exposes its stored collections
    /// through typed getters that read the property bag by string key.
    /// </summary>
    public class Process : MVCBaseObject
    {
        /// <summary>
        /// Created per process in the constructor; its SelectionChanged event decides whether the
        /// tool service may show properties.
        /// </summary>
        ISelectionService _selectionService;
        /// <summary>
        /// Built in the constructor from this process, the selection service and the supplied
        /// clipboard, and handed out through ToolService as the base ToolsService type.
        /// </summary>
        private ProcessToolsService _toolService;
        /// <summary>
        /// Set by the constructor and by SetContextType during a load; GetXml writes it into the
        /// ContextType element without encoding.
        /// </summary>
        string _contextType;
        /// <summary>
        /// Starts as NoShare and is only reached through the ShareType property.
        /// </summary>
        ProcessShareTypes _shareType;
        /// <summary>
        /// Visited set for ConfigureLoadedProcess: LoadProcessXml creates it just before the graph
        /// walk and clears and nulls it right after. Being static, it is one list shared by every
        /// Process instance.
        /// </summary>
        private static List<Activity> _loadedActivities;

        /// <summary>
        /// Raised by the IsDirty setter only when the stored value actually flips, so repeated
        /// edits on an already dirty process raise it once.
        /// </summary>
        public event EventHandler IsDirtyChanged;

      

        /// <summary>
        /// Initializes a new instance of the <see cref="Process"/> class.
        /// </summary>
        /// <param name="clipboard">The clipboard service.</param>   
        /// <param name="contextType">Type of the context.</param>
        /// <param name="projectName">Name of the project.</param>
        public Process(IClipboard clipboard, string contextType, string projectName)
            : base()
        {
            // The context type comes from the caller here; a load may later replace it through
            // SetContextType with the value stored in the XML.
            _contextType = contextType;
            // The selection service has to exist before the tool service, which takes it as a
            // constructor argument.
            _selectionService = new SelectionService();
            _toolService = new ProcessToolsService(this, _selectionService, clipboard);
            _selectionService.SelectionChanged += new EventHandler(_selectionService_SelectionChanged);
            _shareType = ProcessShareTypes.NoShare;
            // Every typed getter below reads the property bag by these exact string keys, so a key
            // renamed here must be renamed in its getter and setter as well; the getters cast with
            // as and would return null on a mismatch.
            SetProperty("Activities", new EventedList<Activity>(this));
            SetProperty("Lines", new EventedList<Line>(this));
            SetProperty("StartActivity", null);
            // Name and Project carry Extensive validation and Description Simple validation; what
            // each level checks is decided by the base class.
            SetProperty("Name", string.Empty, ValidationTypes.Extensive);
            SetProperty("Project", projectName, ValidationTypes.Extensive);
            // Stays -1 until LoadProcessXml assigns the processId passed to it, which it does only
            // when loadSettings is true.
            SetProperty("ID", -1L);
            SetProperty("Description", string.Empty, ValidationTypes.Simple);
            SetProperty("SettingsData", string.Empty);
            SetProperty("ContextBrowserParameters", new EventedDictionary<string, string>());
            SetProperty("RibbonBarParameters", new EventedDictionary<string, string>());
            SetProperty("StartRightsSaved", false);
            SetProperty("StartRights", new EventedList<ProcessStartRight>());
            SetProperty("DataFields", new EventedList<DataField>());
            SetProperty("ReferenceFields", new EventedList<ReferenceField>());
            // IsDirty and the two import flags start false; OnAnyPropertyChanged later turns
            // IsDirty on for any change made outside a load.
            SetProperty("IsDirty", false);
            SetProperty("IsImported", false);
            SetProperty("IsImportedProcessRightsValidated", false) ;

            // The removal handlers are attached only once both collections exist: removing a line
            // detaches it from every activity and re-levels the graph, and removing an activity
            // that carries WizardEventXml runs that activity's own cleanup.
            Lines.ItemRemoved += new EventHandler<EventedListItemRemovedEventArgs<Line>>(Lines_ItemRemoved);
            Activities.ItemRemoved += new EventHandler<EventedListItemRemovedEventArgs<Activity>>(Activities_ItemRemoved);
        }

        /// <summary>
        /// Visited line names for ValidateClientActivity. This is instance state, cleared per
        /// activity and server event before a check.
        /// </summary>
        List<string> listNames = new List<string>();
        /// <summary>
        /// The category strings start empty, are filled from WebWorkflowView during a load and are
        /// HtmlEncoded when GetXml writes them.
        /// </summary>
        string _categoryName = string.Empty;
        string _categoryDisplayName = string.Empty;
        string _categoryFullPath = string.Empty;

        /// <summary>
        /// Gets or sets the type of the share.
        /// </summary>
        /// <value>The share type.</value>
        public ProcessShareTypes ShareType
        {
            get { return _shareType; }
            set { _shareType = value; }
        }

        private static string StripDomainFromUserName(string username)
        {
            if (username.Contains('\\'))
                return username.Substring(username.IndexOf('\\') + 1);
            else
                return username;
        }

        /// <summary>
        /// Handles the ItemRemoved event of the Activities control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SourceCode.WebDesigner.Designer.ObjectModel.EventedListItemRemovedEventArgs&lt;SourceCode.WebDesigner.Designer.ObjectModel.Activity&gt;"/> instance containing the event data.</param>
        void Activities_ItemRemoved(object sender, EventedListItemRemovedEventArgs<Activity> e)
        {
            // Only activities that carry WizardEventXml clean up their item references and data
            // fields; removing any other activity runs no cleanup here.
            if (!string.IsNullOrEmpty(e.Value.WizardEventXml))
            {
                e.Value.RemoveApplicableItemReferences();
                e.Value.RemoveApplicableDataFields(); 
            }
        }
       
        /// <summary>
        /// Gets the context browser parameters.
        /// </summary>
        /// <value>The context browser parameters.</value>
        public EventedDictionary<string, string> ContextBrowserParameters
        {
            get
            {
                // The as cast yields null instead of throwing if the bag holds something else
                // under this key; the same holds for every collection getter in this class.
                return GetPropertyAsObject("ContextBrowserParameters") as EventedDictionary<string, string>;
            }
        }

        /// <summary>
        /// Gets the ribbon bar parameters.
        /// </summary>
        /// <value>The ribbon bar parameters.</value>
        public EventedDictionary<string, string> RibbonBarParameters
        {
            get
            {
                return GetPropertyAsObject("RibbonBarParameters") as EventedDictionary<string, string>;
            }
        }

        /// <summary>
        /// Gets the data fields for this.
        /// </summary>
        /// <value>The data fields.</value>
        public EventedList<DataField> DataFields
        {
            get
            {
                return GetPropertyAsObject("DataFields") as EventedList<DataField>;
            }
        }

        /// <summary>
        /// Gets the reference fields.
        /// </summary>
        /// <value>The reference fields.</value>
        public EventedList<ReferenceField> ReferenceFields
        {
            get
            {
                return GetPropertyAsObject("ReferenceFields") as EventedList<ReferenceField>;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [start rights saved].
        /// </summary>
        /// <value><c>true</c> if [start rights saved]; otherwise, <c>false</c>.</value>
        public bool StartRightsSaved 
        {
            // When true, the start rights XML writers add Saved="True" to the StartRights element;
            // a load sets it from the mere presence of that attribute.
            get { return GetPropertyAsBoolean("StartRightsSaved"); }
            set { SetProperty("StartRightsSaved", value); }
        }

        /// <summary>
        /// Gets the start rights.
        /// </summary>
        /// <value>The start rights.</value>
        public EventedList<ProcessStartRight> StartRights
        {
            get
            {
                return GetPropertyAsObject("StartRights") as EventedList<ProcessStartRight>;
            }
        }

        /// <summary>
        /// Handles the SelectionChanged event of the _selectionService control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void _selectionService_SelectionChanged(object sender, EventArgs e)
        {
            // An empty selection disables the properties view; any selection, of one item or many,
            // enables it.
            if (_selectionService.Selection.Length == 0)
            {
                _toolService.CanShowProperties = false;
                return;
            }
            _toolService.CanShowProperties = true;
        }

        /// <summary>
        /// Gets the selection service.
        /// </summary>
        /// <value>The selection service.</value>
        public ISelectionService SelectionService
        {
            get { return _selectionService; }
        }

        /// <summary>
        /// Gets the tool service.
        /// </summary>
        /// <value>The tool service.</value>
        public ToolsService ToolService
        {
            get { return _toolService; }
        }

        /// <summary>
        /// Handles the ItemRemoved event of the Lines control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SourceCode.WebDesigner.Designer.ObjectModel.EventedListItemRemovedEventArgs&lt;SourceCode.WebDesigner.Designer.ObjectModel.Line&gt;"/> instance containing the event data.</param>
        void Lines_ItemRemoved(object sender, EventedListItemRemovedEventArgs<Line> e)
        {
            // Runs after a line has left Lines. The first phase strips that line from each
            // activity's outgoing Lines and incoming FromLines. Each removal breaks out of the
            // foreach and rescans, because changing a list while a foreach enumerates it throws
            // InvalidOperationException; the scan stops only after a full pass finds no match, so
            // repeated entries of the same line are all removed.
            foreach (var act in Activities)
            {
                bool removed = true;
                while (removed)
                {
                    removed = false;
                    foreach (Line ln in act.Lines)
                        if (ln == e.Value)
                        {
                            act.Lines.Remove(ln);
                            removed = true;
                            break;
                        }
                }

                removed = true;
                while (removed)
                {
                    removed = false;
                    foreach (Line ln in act.FromLines)
                        if (ln == e.Value)
                        {
                            act.FromLines.Remove(ln);
                            removed = true;
                            break;
                        }
                }
            }

            // Second phase: repeatedly find a rooted, non-start activity that has incoming lines
            // but no predecessor at a lower level, and push it and its deeper successors down to
            // one below its deepest predecessor. After each shift the foreach is left and
            // restarted, since levels it already checked may now be stale; the loop ends after a
            // pass that shifts nothing.
            bool levelsChanged = true;
            while (levelsChanged)
            {
                levelsChanged = false;
                foreach (Activity act in Activities)
                {
                    // Activities that no longer connect back to the start activity through lower
                    // levels keep their current level. StartActivity is evaluated on every pass
                    // and throws if no Level 0 activity remains.
                    if (ActivityIsRooted(act) && act != StartActivity)
                    {
                        if (act.FromLines.Count > 0)
                        {
                            bool foundLowerLevellrigs = false;
                            long frmLevel = 0;
                            foreach (Line ln in act.FromLines)
                            {
                                // frmLevel ends as the deepest predecessor level plus one.
                                // Example: an activity at Level 2 whose remaining predecessors sit
                                // at Levels 3 and 5 takes frmLevel 4 and then 6, finds neither
                                // predecessor below 2, and is shifted by 6 - 2 = 4 to Level 6.
                                if (ln.From.Level >= frmLevel)
                                    frmLevel = ln.From.Level + 1;

                                // A single predecessor at a lower level keeps the activity where
                                // it is; the scan stops there and frmLevel is not used.
                                if (ln.From.Level < act.Level)
                                {
                                    foundLowerLevellrigs = true;
                                    break;
                                }
                            }
                            if (!foundLowerLevellrigs)
                            {
                                long lvl = frmLevel - act.Level;
                                IncreaseActivityLevelsBy(act, lvl);
                                levelsChanged = true;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when some incoming line comes straight from the start activity, or from an activity
        /// at a strictly lower level that is itself rooted. Following only strictly lower levels
        /// means each recursive step moves to a smaller Level, so a loop in the graph cannot make
        /// the recursion run forever.
        /// </summary>
        private bool ActivityIsRooted(Activity act)
        {
            foreach (Line ln in act.FromLines)
            {
                if (ln.From == StartActivity)
                    return true;
                else
                {
                    if (ln.From.Level < act.Level)
                        if (ActivityIsRooted(ln.From))
                            return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds levelDiv to act after first doing the same, recursively, for every successor whose
        /// Level is above act's. Lines without a target are skipped, and successors at the same or
        /// a lower level, such as loops back up the graph, are not moved.
        /// </summary>
        private void IncreaseActivityLevelsBy(Activity act, long levelDiv)
        {
            foreach (Line ln in act.Lines)
            {
                if (ln.To != null)
                {
                    if (ln.To.Level > act.Level)
                    {
                        IncreaseActivityLevelsBy(ln.To, levelDiv);
                    }
                }
            }
            // Raised only after the successors are handled, so the comparison above used the
            // activity's level from before the shift.
            act.Level += levelDiv;
        }

        /// <summary>
        /// Gets the activities.
        /// </summary>
        /// <value>The activities.</value>
        public EventedList<Activity> Activities
        {
            get
            {
                return GetPropertyAsObject("Activities") as EventedList<Activity>;
            }
        }

        /// <summary>
        /// Gets the lines.
        /// </summary>
        /// <value>The lines.</value>
        public EventedList<Line> Lines
        {
            get
            {
                return GetPropertyAsObject("Lines") as EventedList<Line>;
            }
        }

        /// <summary>
        /// Gets the start activity.
        /// </summary>
        /// <value>The start activity.</value>
        public Activity StartActivity
        {
            get
            {
                // The start activity is found by search, not stored: it is the first activity in
                // list order whose Level is 0. If several have Level 0 the earliest wins, and with
                // none every caller gets this exception.
                foreach (Activity ac in Activities)
                    if (ac.Level == 0)
                        return ac;

                throw new Exception("No start activity found.");
            }
        }

        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public long ID
        {
            get { return GetPropertyAsLong("ID"); }
            set { SetProperty("ID", value); }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return GetPropertyAsString("Name"); }
            // The value is trimmed before storing, so " Order " is kept as "Order"; a null value
            // throws NullReferenceException.
            set { SetProperty("Name", value.Trim()); }
        }

        /// <summary>
        /// Gets or sets the project.
        /// </summary>
        /// <value>The project.</value>
        public string Project
        {
            get { return GetPropertyAsString("Project"); }
            // Trimmed like Name; LoadProcessXml falls back to the host page user name when this
            // ends up empty.
            set { SetProperty("Project", value.Trim()); }
        }

        /// <summary>
        /// Gets the full name.
        /// </summary>
        /// <value>The full name.</value>
        public string FullName
        {
            // Example: Project "Sales" and Name "Order" give "Sales\Order"; GetHeaderXml writes
            // this as the Name attribute.
            get { return Project + "\\" + Name; }
        }

        /// <summary>
        /// Gets or sets the settings data.
        /// </summary>
        /// <value>The settings data.</value>
        public string SettingsData
        {
            // Holds the markup of the Settings child elements as one string: LoadProcessXml
            // concatenates them and GetXml writes the string back inside Settings without
            // encoding.
            get { return GetPropertyAsString("SettingsData"); }
            set { SetProperty("SettingsData", value); }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get { return GetPropertyAsString("Description"); }
            set { SetProperty("Description", value); }
        }

        /// <summary>
        /// Gets the XML representation of this <see cref="Process"/>.
        /// </summary>
        /// <returns>The XML representation of this <see cref="Process"/>.</returns>
        public string GetXml()
        {
            // Defaults to including the XML declaration and leaving out the Id attribute.
            return GetXml(true, false);
        }

        /// <summary>
        /// Gets the XML representation of this <see cref="Process"/>.
        /// </summary>
        /// <param name="addEncodingInstruction">if set to <c>true</c> [add encoding instruction].</param>
        /// <returns>The XML representation of this <see cref="Process"/>.</returns>
        public string GetXml(bool addEncodingInstruction)
        {
            return GetXml(addEncodingInstruction, false);
        }

        /// <summary>
        /// Gets the XML representation of this <see cref="Process"/>.
        /// </summary>
        /// <param name="addEncodingInstruction">if set to <c>true</c> [add encoding instruction].</param>
        /// <param name="addId">if set to <c>true</c> [add id].</param>
        /// <returns>The XML representation of this <see cref="Process"/>.</returns>
        public string GetXml(bool addEncodingInstruction, bool addId)
        {
            // Builds the document by string concatenation. Name, Description and the category
            // strings are HtmlEncoded and dictionary entries are escaped through XElement, while
            // Project, ContextType and SettingsData are appended as stored, so SettingsData must
            // already be well-formed markup for LoadProcessXml to read it back.
            System.Text.StringBuilder xmlStr = new System.Text.StringBuilder();

            if (addEncodingInstruction)
                xmlStr.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");

            if (addId)
                xmlStr.Append("<Process Id=\"" + this.ID + "\">");
            else
                xmlStr.Append("<Process>");

            // StartRights is left out when there are none; LoadProcessXml then leaves StartRights
            // and StartRightsSaved untouched.
            if (StartRights.Count > 0)
                xmlStr.Append(GetStartRightsXml());
            
            //Write activities
            xmlStr.Append("<Activities>");
            // The start activity is written first, followed by every activity with Level above 0
            // in list order; any other Level 0 activity, or one with a negative level, is not
            // written here, though its layout data still is below.
            xmlStr.Append(StartActivity.GetXml());
            foreach (Activity activity in Activities)
            {
                if (activity.Level > 0)
                    xmlStr.Append(activity.GetXml());
            }
            xmlStr.Append("</Activities>");

            //Write lines
            xmlStr.Append("<Lines>");
            foreach (Line lineOn in Lines)
                xmlStr.Append(lineOn.GetXml());
            xmlStr.Append("</Lines>");

            //Write designer properties/settings
            //Using the key name of "WebWorkflowView" to keep it compatible with existing C# .Net Wizards and to be able to open the process in the WinClient Designer.
            xmlStr.Append("<WebWorkflowView>");
            xmlStr.Append("<Guid>" + this._guid.ToString("B") + "</Guid>"); //Needs to Brackets for back compatibility ( "{"+... ,... +"}")
            xmlStr.Append("<Project>" + Project + "</Project>");
            xmlStr.Append("<Name>" + System.Windows.Browser.HttpUtility.HtmlEncode(Name) + "</Name>");
            xmlStr.Append("<ContextType>" + this._contextType + "</ContextType>");
            xmlStr.Append("<Description>" + System.Windows.Browser.HttpUtility.HtmlEncode(Description) + "</Description>");
            xmlStr.Append("<Settings>" + SettingsData + "</Settings>");
            xmlStr.Append("<CategoryName>" + System.Windows.Browser.HttpUtility.HtmlEncode(this._categoryName) + "</CategoryName>");
            xmlStr.Append("<CategoryDisplayName>" + System.Windows.Browser.HttpUtility.HtmlEncode(this._categoryDisplayName) + "</CategoryDisplayName>");
            xmlStr.Append("<CategoryFullPath>" + System.Windows.Browser.HttpUtility.HtmlEncode(this._categoryFullPath) + "</CategoryFullPath>");
            // Written as a plain number: -1 when no category was set or loaded. LoadProcessXml
            // reads it back with int.Parse.
            xmlStr.Append("<CategoryId>" + this._categoryId + "</CategoryId>");
 
            //Write context browser metadata
            xmlStr.Append("<CtxParams>");
            foreach (KeyValuePair<string, string> kvp in ContextBrowserParameters)
            {
                // Each entry becomes an element named by its key with the value as escaped text,
                // for example key "Mode" with value "a<b" gives <Mode>a&lt;b</Mode>. XName.Get
                // throws if a key is not a valid XML name, and LoadProcessXml reads the entries
                // back by element local name.
                var element = new XElement(XName.Get(kvp.Key, string.Empty));
                element.Value = kvp.Value;
                xmlStr.Append(element.ToString());
            }
            xmlStr.Append("</CtxParams>");

            //Write ribbon bar metadata
            xmlStr.Append("<RibbonBarParams>");
            foreach (KeyValuePair<string, string> kvp in RibbonBarParameters)
            {
                var  element = new XElement(XName.Get(kvp.Key, string.Empty));
                element.Value = kvp.Value;
                xmlStr.Append(element.ToString());
            }
            xmlStr.Append("</RibbonBarParams>");

            //Write activity metadata
            xmlStr.Append("<ActivitiesLayoutData>");
            // Layout data covers all activities, the start activity included.
            foreach (Activity activityOn in Activities)
            {
                xmlStr.Append(activityOn.GetLayoutXml());
            }
            xmlStr.Append("</ActivitiesLayoutData>");
            xmlStr.Append("</WebWorkflowView>");

            //Process data
            xmlStr.Append("<ProcessData>");
            // Data fields and item references are written even when there are none, as empty
            // wrapper elements that LoadProcessXml reads as no entries.
            foreach (DataField field in DataFields)
            {
                xmlStr.Append(field.GetXml());
            }
            xmlStr.Append("</ProcessData>");

            //Item references
            xmlStr.Append("<itemReferences>");
            foreach (ReferenceField field in ReferenceFields)
            {
                xmlStr.Append(field.GetXml());
            } 
            xmlStr.Append("</itemReferences>");

            // Both flags are written together and only for imported processes, because
            // LoadProcessXml reads IsImportedProcessRightsValidated whenever IsImported is
            // present.
            if (IsImported) //Don't append if unecessary
            {
                //Boolean of whether the process was imported with its masks etc. ( i.e. imported from a server as an actual designer
                //object and should be regarded as not being a clean new designer definition as if it was opened from
                //the filesystem e.g. .kprx.)
                xmlStr.Append("<IsImportedProcessRightsValidated>"+IsImportedProcessRightsValidated.ToString()+"</IsImportedProcessRightsValidated>");
                 //Brought in from imported
                xmlStr.Append("<IsImported>" + IsImported.ToString() + "</IsImported>");
            }

            xmlStr.Append("</Process>");

            return xmlStr.ToString();
        }

        /// <summary>
        /// Gets the activities with invalid destinations.
        /// </summary>
        /// <returns>List{Activity}.</returns>
        public List<Activity> GetActivitiesWithInvalidDestinations()
        {
            // An activity is reported when it is not the start activity, has no WizardEventXml,
            // does not specify users at runtime, and has either no destination set or a first
            // destination set with no destinations. Only the first destination set is examined;
            // later sets do not affect the result.
            var list = new List<Activity>();
            foreach (Activity act in Activities)
            {
                if (act != StartActivity)
                {
                    if (string.IsNullOrEmpty(act.WizardEventXml))
                    {
                        if (act.DestinationSets.Count == 0 || (act.DestinationSets.Count > 0 && act.DestinationSets[0].Destinations.Count == 0))
                        {
                            if (!act.SpecifyUsersAtRuntime)
                            {
                                if (!list.Contains(act))
                                    list.Add(act);
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Gets the activities with duplicate or invalid names.
        /// </summary>
        /// <param name="emptyNamesOnly">if set to <c>true</c> [empty names only].</param>
        /// <returns>List{Activity}.</returns>
        public List<Activity> GetActivitiesWithDuplicateOrInvalidNames(bool emptyNamesOnly)
        {
            // With emptyNamesOnly, only activities whose DisplayName is empty or all whitespace
            // are returned. Otherwise an activity is returned when its DisplayName fails Extensive
            // validation or when some other, non-start activity has the same DisplayName ignoring
            // case. Example: "Review" and "review" are both reported; the start activity is itself
            // reported if a non-start activity shares its name, but never causes another activity
            // to be reported.
            var list = new List<Activity>();
            foreach (Activity act in Activities)
            {
                if (emptyNamesOnly)
                {
                    if (string.IsNullOrEmpty(act.DisplayName.Trim()) && !list.Contains(act))
                        list.Add(act);
                }
                else
                {
                    //Invalid activity name
                    if (!act.HasValidValue("DisplayName", ValidationTypes.Extensive))
                        if (!list.Contains(act))
                            list.Add(act);
                    //Activity with same name added - we dont want to activities with the same name to be counted, one ignored, and its business as usual on a dup name checking
                    foreach (Activity temp in Activities)
                    {
                        if (temp != StartActivity && temp != act && string.Compare(temp.DisplayName, act.DisplayName, StringComparison.OrdinalIgnoreCase) == 0)
                            if (!list.Contains(act))
                                list.Add(act);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Gets the lines with empty activities.
        /// </summary>
        /// <returns>List{Line}.</returns>
        public List<Line> GetLinesWithEmptyActivities()
        {
            // Collects lines that have no target activity, such as an outcome not yet connected;
            // each line appears once.
            var list = new List<Line>();
            foreach (Line line in Lines)
            {
                if (line.To == null && !list.Contains(line))
                    list.Add(line);
            }
            return list;
        }

        /// <summary>
        /// Sets the start activity.
        /// </summary>
        /// <param name="start">The start activity.</param>
        public void SetStartActivity(Activity start)
        {
            // Because StartActivity is read first, the process must already hold a Level 0
            // activity or this throws before anything changes. The new activity is appended and
            // becomes StartActivity only if its Level is 0 and no earlier Level 0 activity
            // remains; removing the old one runs Activities_ItemRemoved.
            Activities.Remove(StartActivity);
            Activities.Add(start);
        }

        /// <summary>
        /// Validates the client activities against server activities.
        /// </summary>
        /// <param name="list">The list of server events.</param>
        /// <returns>System.String.</returns>
        public string ValidateClientActivitiesAgainstInvalidServerActivities(List<string> list)
        {
            // For every activity without WizardEventXml, checks each named server event against
            // the chain of WizardEventXml activities leading into it. Messages are appended to one
            // string, each ending with a carriage return, and an empty string means no conflict.
            // Because of the && short circuit, once a walk fails for an activity the remaining
            // event names are not walked for it.
            string result = "";

            foreach (Activity act in Activities)
            {
                if (string.IsNullOrEmpty(act.WizardEventXml))
                {
                    bool okSoFar = true;
                    foreach (string eventa in list)
                    {
                        // The visited names are reset before each walk so that one event's walk
                        // cannot hide lines from the next.
                        listNames.Clear();
                        okSoFar = okSoFar && ValidateClientActivity(ref result, act, act.FromLines, eventa);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Walks backwards from act through incoming lines. For each unvisited line whose source
        /// carries WizardEventXml, a source whose WizardEventName equals serverEvent ignoring case
        /// adds a message naming act and that source, and the walk continues into the source's own
        /// incoming lines; a source without WizardEventXml ends the walk on that path. Example:
        /// client C fed by wizard W1 (event X) fed by wizard W2 (event Y), checked against "Y": W1
        /// does not match, the walk moves on to W2, which matches, and the message says C may not
        /// appear after W2.
        /// </summary>
        private bool ValidateClientActivity(ref string result, Activity act, EventedList<Line> lines, string serverEvent)
        {
            bool okSoFar = true;

            foreach (Line line in lines)
            {
                // Lines are tracked by Name in the shared listNames list, so a line is visited
                // once per walk and two lines with the same Name count as one.
                if (!listNames.Contains(line.Name)) //Loop safety.
                {
                    listNames.Add(line.Name);
                    //from activity
                    if (!string.IsNullOrEmpty(line.From.WizardEventXml)) //if activity is a .Net wizard, skip it.
                    {
                        if (string.Compare(line.From.WizardEventName, serverEvent, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            result += "        \"" + act.DisplayName + "\" may not appear after \"" + line.From.DisplayName + "\" because no client event may appear after a \"" + serverEvent + "\" activity." + "\r";
                            okSoFar = false;
                        }
                        // Once okSoFar is false the short circuit stops further recursion, but the
                        // direct match test above still runs for the remaining lines.
                        okSoFar = okSoFar && ValidateClientActivity(ref result, act, line.From.FromLines, serverEvent);
                    }
                }
            }
            return okSoFar;
        }

        /// <summary>
        /// Gets the start rights XML.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetStartRightsXml()
        {
            // Writes every start right whatever its Action; the Saved attribute appears only when
            // StartRightsSaved is true.
            var xmlStr = new System.Text.StringBuilder();
            xmlStr.Append("<StartRights" + (this.StartRightsSaved == true ? " Saved=\"True\">" : ">"));
            foreach (ProcessStartRight right in StartRights)
                xmlStr.Append(right.GetXml());
            xmlStr.Append("</StartRights>");
            return xmlStr.ToString();
        }

        /// <summary>
        /// Gets the start rights for deployment XML.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetStartRightsForDeploymentXml()
        {
            // Keeps only rights with a non-null Action other than "deleted", parsing each right's
            // XML and stripping its action attribute before writing it, so each right's GetXml
            // must be a single well-formed element.
            StringBuilder xmlStr = new StringBuilder();
            xmlStr.Append("<StartRights" + (this.StartRightsSaved == true ? " Saved=\"True\">" : ">"));
            foreach (ProcessStartRight right in StartRights)
            {
                if (right.Action != null && right.Action != "deleted")
                {
                    var el = XElement.Parse(right.GetXml());
                    if (el.Attribute("action") != null)
                        el.Attribute("action").Remove();
                    xmlStr.Append(el.ToString());
                }
            }
            xmlStr.Append("</StartRights>");
            return xmlStr.ToString();
        }

        /// <summary>
        /// Gets the changed and deleted start rights for deployment XML.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetChangedAndDeletedStartRightsForDeploymentXml()
        {
            // Keeps only rights whose Action is "deleted" or "change" and writes them with their
            // action attribute intact, unlike GetStartRightsForDeploymentXml.
            StringBuilder xmlStr = new StringBuilder();
            xmlStr.Append("<StartRights" + (this.StartRightsSaved == true ? " Saved=\"True\">" : ">"));
            foreach (ProcessStartRight right in StartRights)
            {
                if (right.Action != null && (right.Action == "deleted" || right.Action == "change"))
                {
                    XElement el = XElement.Parse(right.GetXml());
                    xmlStr.Append(el.ToString());
                }
            }
            xmlStr.Append("</StartRights>");
            return xmlStr.ToString();
        }

        /// <summary>
        /// Loads an processs XML definition into the process object.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <param name="xml">The process XML.</param>
        /// <param name="process">The process.</param>
        /// <param name="resetLineLabelLocations">if set to <c>true</c> will reset labels for lines.</param>
        public static void LoadProcessXml(int processId, string xml, Process process, bool resetLineLabelLocations)
        {
            // Shortcut with createLinkLine false and loadSettings true.
            LoadProcessXml(processId, xml, process, false, true, resetLineLabelLocations);
        }


        /// <summary>
        /// True for the duration of LoadProcessXml; OnAnyPropertyChanged checks it so that building
        /// the process from XML does not mark it dirty.
        /// </summary>
        private bool _isLoading;

        internal bool IsLoading { get { return _isLoading; } set { _isLoading = value; } }

        /// <summary>
        /// Loads an processs XML definition into the process object.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <param name="xml">The process XML.</param>
        /// <param name="process">The process.</param>
        /// <param name="createLinkLine">if set to <c>true</c>, will attempt to link up inconsistent activities.</param>
        /// <param name="loadSettings">if set to <c>true</c> will load the process settings.</param>
        /// <param name="resetLineLabelLocations">if set to <c>true</c> will reset labels for lines.</param>
        public static void LoadProcessXml(int processId, string xml, Process process, bool createLinkLine, bool loadSettings, bool resetLineLabelLocations)
        {
            // Null or empty XML skips all parsing; only the Project fallback and the IsLoading
            // reset at the end still run.
            if (!string.IsNullOrEmpty(xml))
            {
                process.IsLoading = true;
               
                // PreserveWhitespace keeps whitespace inside text values, such as settings and
                // embedded XML, exactly as written.
                XDocument xdoc = XDocument.Parse(xml, LoadOptions.PreserveWhitespace);
                // The fallback project name comes from the value attribute of the host page
                // element with id UserName, minus any domain prefix, so the page must contain that
                // element even when the XML names a project.
                string userName = StripDomainFromUserName(HtmlPage.Document.GetElementById("UserName").GetAttribute("value"));
                // A wrapped definition has a root with Metadata and Xml children: the real process
                // XML is the text of Xml and is parsed a second time, and a ProjectName in
                // Metadata replaces the page user name as the fallback project.
                if (xdoc.Root.Element("Metadata") != null && xdoc.Root.Element("Xml") != null)
                {
                    XElement el = xdoc.Root.Element("Metadata");
                    if (el.Element("ProjectName") != null)
                        userName = StripDomainFromUserName(el.Element("ProjectName").Value);

                    xdoc = XDocument.Parse(xdoc.Root.Element("Xml").Value, LoadOptions.PreserveWhitespace);  
                }
  
                #region Process settings

                // Settings come from WebWorkflowView, the element GetXml writes; when it is
                // missing, the name, description, categories and dictionaries keep their current
                // values.
                if (loadSettings)
                {
                    //Load from WebWorkflowView as this node corresponds with other c# & WinClient client metadata, in case of ExportProcesses (compatibility with WinClient) 
                    if (xdoc.Root.Elements().Count(tmp => tmp.Name == "WebWorkflowView") > 0)
                    {
                        XElement process_xmldesignerElement = xdoc.Root.Elements().First(tmp => tmp.Name == "WebWorkflowView");
                        // Name and Description are required here: First throws
                        // InvalidOperationException if either element is missing, whereas Guid,
                        // Project, ContextType, the category elements and the dictionaries are
                        // optional.
                        process.Name = process_xmldesignerElement.Elements().First(tmp => tmp.Name == "Name").Value;
                        if (process_xmldesignerElement.Element("Guid") != null)
                            process._guid = new Guid(process_xmldesignerElement.Element("Guid").Value);
                        if (process_xmldesignerElement.Element("Project") != null)
                            process.Project = process_xmldesignerElement.Element("Project").Value;
                        else
                            process.Project = userName;
                        process.Description = process_xmldesignerElement.Elements().First(tmp => tmp.Name == "Description").Value;
                        process.SetContextType(process_xmldesignerElement.Element("ContextType") != null ? process_xmldesignerElement.Element("ContextType").Value : string.Empty);
                        if (process_xmldesignerElement.XPathSelectElement("CategoryFullPath") != null)
                            process._categoryFullPath = process_xmldesignerElement.XPathSelectElement("CategoryFullPath").Value;
                        if (process_xmldesignerElement.XPathSelectElement("CategoryName") != null)
                            process._categoryName = process_xmldesignerElement.XPathSelectElement("CategoryName").Value;
                        if (process_xmldesignerElement.XPathSelectElement("CategoryDisplayName") != null)
                            process._categoryDisplayName = process_xmldesignerElement.XPathSelectElement("CategoryDisplayName").Value;
                        // CategoryId must be an integer string or int.Parse throws; it stays at
                        // its current value when the element is absent.
                        if (process_xmldesignerElement.XPathSelectElement("CategoryId") != null)
                            process.CategoryId = int.Parse(process_xmldesignerElement.XPathSelectElement("CategoryId").Value);
                        // Single throws if Settings appears more than once. Only child elements
                        // are kept and their markup concatenated, so text placed directly inside
                        // Settings is dropped and an absent Settings yields an empty SettingsData.
                        XElement processSettingElement = process_xmldesignerElement.Elements().Count(tmp => tmp.Name == "Settings") > 0 ? process_xmldesignerElement.Elements().Single(tmp => tmp.Name == "Settings") : null;
                        string inner = "";
                        if (processSettingElement != null)
                        {
                            foreach (XElement el in processSettingElement.Elements())
                            {
                                inner += el.ToString();
                            }
                        }

                        process.SettingsData = inner;

                        //CtxParams
                        XElement ctxParamsElement = process_xmldesignerElement.Elements().Count(tmp => tmp.Name == "CtxParams") > 0 ? process_xmldesignerElement.Elements().Single(tmp => tmp.Name == "CtxParams") : null;
                        if (ctxParamsElement != null)
                        {
                            foreach (XElement el in ctxParamsElement.Elements())
                            {
                                // Entries are added to the existing dictionary without clearing it
                                // first.
                                process.ContextBrowserParameters.Add(el.Name.LocalName, el.Value);
                            }
                        }

                        //RibbonBarparams
                        XElement ribbonBarParamsElement =process_xmldesignerElement.Elements().Count(tmp => tmp.Name == "RibbonBarParams") > 0 ? process_xmldesignerElement.Elements().Single(tmp => tmp.Name == "RibbonBarParams") : null;
                        if (ribbonBarParamsElement != null)
                        {
                            foreach (XElement el in ribbonBarParamsElement.Elements())
                            {
                                process.RibbonBarParameters.Add(el.Name.LocalName, el.Value);
                            }
                        }

                    }
                }

                #endregion

                #region Start rights
                
                // ID is assigned only with loadSettings. The Saved attribute is tested for
                // presence only, so Saved="False" still sets StartRightsSaved to true, and a right
                // missing either its Destination or its Start child is skipped.
                if (loadSettings)
                {
                    process.ID = processId;
                    if (xdoc.Root.Elements().Where(tmp => tmp.Name == "StartRights").Count() > 0)
                    {
                        // More than one StartRights element makes Single throw.
                        XElement start_rightsElement = xdoc.Root.Elements().Single(tmp => tmp.Name == "StartRights");
                        process.StartRightsSaved = start_rightsElement.Attribute("Saved") == null ? false : true;
                        foreach (XElement right in start_rightsElement.Elements())
                        {
                            if (right.Element("Destination") != null && right.Element("Start") != null)
                                process.StartRights.Add(new ProcessStartRight(right));
                        }
                    }
                }
                #endregion


                #region Data fields

                // Data fields and reference fields are appended to whatever the process already
                // holds, one per child element.
                if (xdoc.Root.Element("ProcessData") != null)
                {
                    foreach (XElement dataField in xdoc.Root.Element("ProcessData").Elements())
                        process.DataFields.Add(new DataField(dataField));
                }
                #endregion 

                #region Item references

                if (xdoc.Root.Element("itemReferences") != null)
                {
                    foreach (XElement referenceField in xdoc.Root.Element("itemReferences").Elements())
                        process.ReferenceFields.Add(new ReferenceField(referenceField));
                }

                #endregion

                #region Is imported

                if (xdoc.Root.Element("IsImported") != null)
                {
                    // Convert.ToBoolean accepts the "True" and "False" text that bool.ToString
                    // writes, in any case. IsImportedProcessRightsValidated must be present
                    // whenever IsImported is, since its Value is read without a null check.
                    process.IsImported = Convert.ToBoolean(xdoc.Root.Element("IsImported").Value);
                    process.IsImportedProcessRightsValidated = Convert.ToBoolean(xdoc.Root.Element("IsImportedProcessRightsValidated").Value);
                }

                #endregion

                #region Activities and outcomes

                // loadedActivities maps each activity's Guid in braced "B" form to the activity
                // and is how line ends are resolved; dicRules maps an outcome id to its rules,
                // dicOutcomes maps an activity Name to its outcome ids, and dicOutcomeNames maps
                // "ActivityName_id" to the outcome's display name.
                Dictionary<string, Activity> loadedActivities = new Dictionary<string, Activity>();
                Dictionary<string, List<Rule>> dicRules = new Dictionary<string, List<Rule>>();
                Dictionary<string, List<string>> dicOutcomes = new Dictionary<string, List<string>>();
                Dictionary<string, string> dicOutcomeNames = new Dictionary<string, string>();
                Activity rootActivity = null;
                //Load activitiies and stop system process based empty initializations
                foreach (XElement act in xdoc.Root.Elements().Single(tmp => tmp.Name == "Activities").Elements().Where(tmp => tmp.Name == "Activity"))
                {
                    Activity loadedActivity = new Activity(process, 0, null);
                    loadedActivity.Load(act);

                    //activity appears before any activity, is root
                    if (act.Attributes().Count(tmp => tmp.Name == "root") > 0)
                    {
                        rootActivity = loadedActivity;
                    }

                    Guid g;
                    // An activity whose Name parses as a Guid takes that Guid, so its key is the
                    // braced form of its name. Two activities with the same Guid make Add throw
                    // ArgumentException.
                    if (Guid.TryParse(loadedActivity.Name, out g))
                        loadedActivity.Guid = g;
                    loadedActivities.Add(loadedActivity.Guid.ToString("B"), loadedActivity);

                    //outcomes
                    if (act.Elements().Where(tmp => tmp.Name == "Outcomes").Count() > 0)
                    {
                        foreach (XElement outcome in act.Elements().Single(tmp => tmp.Name == "Outcomes").Elements().Where(tmp => tmp.Name == "Outcome"))
                        {
                            // Outcome ids go into dicRules with Add, so an id must be unique
                            // across the whole document, not only within one activity.
                            string id = outcome.Attributes().Single(tmp => tmp.Name == "id").Value;
                            dicRules.Add(id, new List<Rule>());
                            if (!dicOutcomes.ContainsKey(loadedActivity.Name))
                                dicOutcomes.Add(loadedActivity.Name, new List<string>());
                            dicOutcomes[loadedActivity.Name].Add(id);
                            dicOutcomeNames.Add(loadedActivity.Name + "_" + id, outcome.Attributes().Single(tmp => tmp.Name == "name").Value);              
                            // Every selected element is named Rule, so the ordering key is false
                            // for each and the stable OrderBy keeps document order.
                            foreach (XElement rule in outcome.Elements().Where(tmp => tmp.Name == "Rule").OrderBy(tmp => tmp.Name == "id"))
                            {
                                // A type of "standard" makes an ActionRule and any other value a
                                // ContextRule; a Rule without a type attribute makes Single throw.
                                if (rule.Attributes().Single(tmp => tmp.Name == "type").Value == "standard")
                                {
                                    dicRules[id].Add(new ActionRule(rule));
                                }
                                else
                                {
                                    dicRules[id].Add(new ContextRule(rule));
                                }
                            }

                        }
                    }
                }

                //Load lines and create links from the activities
                List<Line> loadedLines = new List<Line>();
                Dictionary<Line, string> dicLines = new Dictionary<Line, string>();
                foreach (XElement line in xdoc.Root.Elements().Single(tmp => tmp.Name == "Lines").Elements().Where(tmp => tmp.Name == "Line"))
                {
                    IEnumerable<XAttribute> at = line.Attributes();
                    // The startactivity attribute must name a loaded activity or the indexer
                    // throws KeyNotFoundException. An empty or unknown endactivity leaves the line
                    // without a target.
                    Activity f = loadedActivities[at.Single(tmp => tmp.Name == "startactivity").Value];
                    Activity t = null;
                    string to = at.Single(tmp => tmp.Name == "endactivity").Value;
                    if (!string.IsNullOrEmpty(to) && loadedActivities.ContainsKey(to))
                    {
                        t = loadedActivities[to];
                    }
                    

                    Line target = null;
                    target = new Line(f, t);
                    target.IsIniting = true; 
                    if (t != null)
                    {
                        // The target activity records the new line as incoming, guarded against
                        // adding it twice.
                        if (!t.FromLines.Contains(target))
                            t.FromLines.Add(target);
                    }

                    loadedLines.Add(target);

                    target.Name = at.Single(tmp => tmp.Name == "name").Value;
                    target.Action = at.Single(tmp => tmp.Name == "action").Value;

                    // to load linked rule set

                    if (at.Count(tmp => tmp.Name == "linkedLine") > 0)
                    {
                        // Only the linked line's name is kept for now, since the line it names may
                        // come later in the document; the link is resolved after the graph walk.
                        dicLines.Add(target, at.Single(tmp => tmp.Name == "linkedLine").Value);
                    }

                    // endoutcome must be present, but the id used for the outcome lookups below is
                    // the line's Name. Example: a line named "3" leaving activity "A" takes its
                    // display name from dicOutcomeNames["A_3"] and its rules from dicRules["3"].
                    string outcome = at.Single(tmp => tmp.Name == "endoutcome").Value;
                    outcome = target.Name;
                    // The action text serves as the display name unless a matching outcome name
                    // replaces it below.
                    target.DisplayName = target.Action;

                    // LabelMoved requires LabelX and LabelY as well; the offsets are read only
                    // when both are present, otherwise both become long.MinValue, and LabelWidth
                    // is optional.
                    if (line.Elements().Count(tmp => tmp.Name == "LabelMoved") > 0)
                    {
                        target.LabelMoved = bool.Parse(line.Elements().Single(tmp => tmp.Name == "LabelMoved").Value);
                        target.LabelX = long.Parse(line.Elements().Single(tmp => tmp.Name == "LabelX").Value);
                        target.LabelY = long.Parse(line.Elements().Single(tmp => tmp.Name == "LabelY").Value);

                        if (line.Element("LabelOffsetX") != null && line.Element("LabelOffsetY") != null)
                        {
                            target.LabelOffsetX = long.Parse(line.Elements().Single(tmp => tmp.Name == "LabelOffsetX").Value);
                            target.LabelOffsetY = long.Parse(line.Elements().Single(tmp => tmp.Name == "LabelOffsetY").Value);
                        }
                        else
                        {
                            target.LabelOffsetX = long.MinValue;
                            target.LabelOffsetY = long.MinValue;
                        }
                        if (line.Element("LabelWidth") != null)
                        {
                            target.LabelWidth = long.Parse(line.Element("LabelWidth").Value);
                        }

                        // Resetting clears the moved flag and the position but keeps the offsets
                        // and width just read.
                        if (resetLineLabelLocations)
                        {
                            target.LabelMoved = false;
                            target.LabelX = 0;
                            target.LabelY = 0;
                        }
                    }

                    if (line.Elements().Count(tmp => tmp.Name == "Data") > 0)
                    {
                        target.PathData = line.Elements().Single(tmp => tmp.Name == "Data").Value;
                    }

                    if (dicOutcomeNames.ContainsKey(target.From.Name + "_" + outcome))
                    {
                        target.DisplayName = dicOutcomeNames[target.From.Name + "_" + outcome];
                    }
                    // Rules are copied only when the outcome id belongs to the line's own source
                    // activity; the line's existing rules are cleared first so the loaded list
                    // replaces them.
                    if (dicOutcomes.ContainsKey(target.From.Name) && dicOutcomes[target.From.Name].Contains(outcome))
                    {
                        target.Rules.Clear();
                        foreach (var rule in dicRules[outcome])
                        {
                            target.Rules.Add(rule);
                        }
                    }
                    target.IsIniting = false;
                }

                // Without createLinkLine, each line whose source activity is never the target of
                // any loaded line makes that source the start activity. Example: with lines A to B
                // and B to C, only A has no incoming line, so A is passed to SetStartActivity once
                // for each of its outgoing lines.
                if (!createLinkLine)
                {
                    // in case the imported lines have inconsistent startingpoints 
                    //eg a activity has no upside connection or an activity can't be linked up to the startpoint,
                    //we make a new startpoint and make it from the incomplete activity

                    foreach (Line ln in loadedLines)
                    {
                        Activity f = ln.From;

                        bool foundStart = true;
                        foreach (Line ln1 in loadedLines)
                        {
                            if (ln1.To == f)
                            {
                                foundStart = false;
                                break;
                            }

                        }

                        if (foundStart)
                        {
                            // SetStartActivity reads StartActivity first, so the process passed in
                            // must already hold a Level 0 activity.
                            process.SetStartActivity(f);
                        }
                    }
                }

                // When the start activity's first line is pointed at rootActivity, fromRoot and
                // target2 remember that line so it can be added back to the start activity's lines
                // after Lines is cleared.
                bool fromRoot = false;
                Line target2 = null;
                
                if (createLinkLine)
                {
                    // Linking is attempted only when the start activity's first line has no
                    // target, so the start activity must have at least one line at this point.
                    if (process.StartActivity.Lines[0].To == null)
                    {
                        //No root activity defined, so hav to go the hard route again.
                        if (rootActivity == null)
                        {
                            // With no root attribute, every source activity with no incoming line
                            // becomes the start activity, its line is moved to leave from the
                            // start activity, and the start activity's first line is pointed at
                            // that line's target.
                            foreach (Line ln in loadedLines)
                            {
                                Activity f = ln.From;

                                bool foundStart = true;
                                foreach (Line ln1 in loadedLines)
                                {
                                    if (ln1.To == f)
                                    {
                                        foundStart = false;
                                        break;
                                    }

                                }

                                if (foundStart)
                                {
                                    process.SetStartActivity(f);
                                    ln.From = process.StartActivity;
                                    process.StartActivity.Lines[0].To = ln.To;
                                }

                            }
                        }

                        // A root attribute takes precedence: the start activity's first line is
                        // pointed at the root activity and recorded among its incoming lines.
                        if (rootActivity != null)
                        {
                            fromRoot = true;
                            target2 = process.StartActivity.Lines[0];
                            process.StartActivity.Lines[0].To = rootActivity;
                            rootActivity.FromLines.Add(process.StartActivity.Lines[0]);
                        }
                    }
                }

                // Lines is rebuilt from scratch by the walk below, so only lines reachable from
                // the start activity end up in it; Activities is not cleared, and reached
                // activities are added to it.
                process.Lines.Clear();
                if (fromRoot)
                    process.StartActivity.Lines.Add(target2);

                // The static visited list exists only for this walk; it is created just before and
                // released just after.
                _loadedActivities = new List<Activity>();
                ConfigureLoadedProcess(process.StartActivity, 0, process);
                _loadedActivities.Clear();
                _loadedActivities = null;
                //Sets linked lines after all
                foreach (var kv in dicLines)
                {
                    foreach (var ln in process.Lines)
                    {
                        if (ln.Name == kv.Value)
                        {
                            kv.Key.LinkedLine = ln;
                            break;
                        }
                    }
                }
        #endregion

            }

            // Runs even for empty XML, so a process that still has no project gets the host page
            // user name without its domain.
            if (string.IsNullOrEmpty(process.Project))
                process.Project = StripDomainFromUserName(HtmlPage.Document.GetElementById("UserName").GetAttribute("value"));

            // From here on, property changes mark the process dirty again.
            process.IsLoading = false;
        }

        /// <summary>
        /// Gets the type of the context.
        /// </summary>
        /// <value>The type of the context.</value>
        public string ContextType
        {
            get { return _contextType; }
        }

        /// <summary>
        /// Gets or sets the name of the category.
        /// </summary>
        /// <value>The name of the category.</value>
        public string CategoryName
        {
            get { return _categoryName; }
            set { _categoryName = value; }
        }

        /// <summary>
        /// Gets or sets the display name of the category.
        /// </summary>
        /// <value>The display name of the category.</value>
        public string CategoryDisplayName
        {
            get { return _categoryDisplayName; }
            set { _categoryDisplayName = value; }
        }

        /// <summary>
        /// Gets or sets the full path to the category..
        /// </summary>
        /// <value>The full path to the category.</value>
        public string CategoryFullPath
        {
            get { return _categoryFullPath; }
            set { _categoryFullPath = value; }
        }

        /// <summary>
        /// -1 means no category; GetXml writes it as is.
        /// </summary>
        int _categoryId = -1;

        public int CategoryId
        {
            get { return _categoryId; }
            set { _categoryId = value; }
        }

        /// <summary>
        /// Sets the type of the context.
        /// </summary>
        /// <param name="contextType">Type of the context.</param>
        public void SetContextType(string contextType)
        {
            // Replaces the context type given to the constructor; GetXml writes the new value.
            _contextType = contextType;
        }

        /// <summary>
        /// Cleanups load.
        /// </summary>
        /// <param name="activity">The activity which we are editing.</param>
        /// <param name="level">The level.</param>
        /// <param name="_process">The _process.</param>
        private static void ConfigureLoadedProcess(Activity activity, int level, Process _process)
        {
            // Depth-first walk from the start activity along outgoing lines. A null activity, from
            // a line with no target, or one already in the visited list ends that branch, which
            // also stops cycles. Each reached activity and each of its lines is added to the
            // process if missing.
            if (activity == null)            
                return;

            if (_loadedActivities.Contains(activity))            
                return;
            
            // The level given is the depth along the first path that reaches an activity with no
            // positive level yet, not the shortest path: with Start to A to B and Start to B, B
            // gets 2 if A's branch is walked first and 1 otherwise. The start activity keeps Level
            // 0 because it enters with level 0.
            _loadedActivities.Add(activity);
            
            //Only activities without a level yet get one, as otherwise activities not in the same chain as the start activity of the process
            //would jump to some seemingly random position of 0, 40 or a multiple of 40.
            if(activity.Level <= 0)
                activity.Level = level;
            
            if (!_process.Activities.Contains(activity))
                _process.Activities.Add(activity);

            foreach (Line lineInLoop in activity.Lines)
            {
                if (!_process.Lines.Contains(lineInLoop))
                    _process.Lines.Add(lineInLoop);
                if (lineInLoop.To != null)
                {
                    // Lines leaving the start activity are not registered as incoming here; their
                    // targets received them when the lines were read or when the root activity was
                    // hooked up.
                    if (lineInLoop.From != _process.StartActivity)
                        if (!lineInLoop.To.FromLines.Contains(lineInLoop))
                            lineInLoop.To.FromLines.Add(lineInLoop);
                }

                // Depth grows by one per step even toward a null target, which simply returns.
                ConfigureLoadedProcess(lineInLoop.To, level + 1, _process);
            }
        }

        /// <summary>
        /// Gets the activities with duplicate actions or outcomes.
        /// </summary>
        /// <returns>List{Activity}.</returns>
        public List<Activity> GetActivitiesWithDuplicateActionsOrOutcomes()
        {
            // An activity is reported when two of its Actions entries, separated by carriage
            // returns, match ignoring case, or when two of its outgoing lines share a DisplayName
            // ignoring case. Example: "Approve" and "approve" separated by a carriage return
            // report it, while an empty Actions string yields one empty entry and no duplicate.
            // Each activity is added at most once.
            List<Activity> badActivities = new List<Activity>();

            foreach (Activity activityInLoop in Activities)
            {
                string[] splits = activityInLoop.Actions.Split(new char[] { '\r' });

                for (int i = 0; i < splits.Length; i++)
                {
                    bool good = true;

                    for (int j = 0; j < splits.Length; j++)
                    {
                        if ((i != j) && (string.Compare(splits[i], splits[j], StringComparison.OrdinalIgnoreCase) == 0))
                        {
                            good = false;
                            break;
                        }
                    }

                    // One duplicate pair is enough; the remaining entries are not compared.
                    if (!good)
                    {
                        badActivities.Add(activityInLoop);
                        break;
                    }
                }

                foreach (Line line1 in activityInLoop.Lines)
                {
                    bool bad = false;

                    foreach (Line line2 in activityInLoop.Lines)
                    {
                        if ((line1 != line2) && (string.Compare(line1.DisplayName, line2.DisplayName, StringComparison.OrdinalIgnoreCase) == 0))
                        {
                            bad = true;
                            // An activity already reported for its actions is not added a second
                            // time.
                            if (badActivities.Contains(activityInLoop))
                                break;
                            badActivities.Add(activityInLoop);
                            break;
                        }
                    }

                    if (bad)
                        break;
                }
            }

            return badActivities;
        }

        /// <summary>
        /// Clean up lose activities.
        /// </summary>
        public void CleanUpLoseActivities()
        {
            // Deletes every non-start activity that has no incoming lines. The foreach is left
            // after each Delete and the scan starts again, so the list is never changed under a
            // running enumerator and any activity left without incoming lines by an earlier
            // deletion is caught on a later pass; it ends after a pass that deletes nothing.
            bool deleted = true;
            while (deleted)
            {
                deleted = false;
                foreach (Activity act in Activities)
                    if ((act.FromLines.Count == 0 && act != StartActivity))
                    {
                        act.Delete(false);
                        deleted = true;
                        break;
                    }
            }
        }


        /// <summary>
        /// Get's the partial xml of the process - purely containing the id and the name of the process.
        /// </summary>
        /// <returns></returns>
        public String GetHeaderXml()
        {
            // Example: ID 12 with Project "Sales" and Name "Order" gives <Process Id="12"
            // Name="Sales\Order" />. The name is written without encoding.
            StringBuilder headerXml = new StringBuilder();
            headerXml.Append("<Process" + " Id=\"" + this.ID +
                                        "\" Name=\"" + this.FullName + "\" />");
            return headerXml.ToString();
        }

        /// <summary>
        /// Gets the data fields XML for context browser.
        /// </summary>
        /// <param name="dataFields">The data fields.</param>
        /// <returns>System.String.</returns>
        public static string GetDataFieldsXmlForContextBrowser(List<DataField> dataFields)
        {
            // List and EventedList callers are funneled into the array overload.
            return GetDataFieldsXmlForContextBrowser(dataFields.ToArray());
        }

        /// <summary>
        /// Gets the data fields XML for context browser.
        /// </summary>
        /// <param name="dataFields">The data fields.</param>
        /// <returns>System.String.</returns>
        public static string GetDataFieldsXmlForContextBrowser(EventedList<DataField> dataFields)
        {
            return GetDataFieldsXmlForContextBrowser(dataFields.ToArray());
        }

        /// <summary>
        /// Gets the data fields XML for context browser.
        /// </summary>
        /// <param name="dataFields">The data fields.</param>
        /// <returns>System.String.</returns>
        public static string GetDataFieldsXmlForContextBrowser(DataField[] dataFields)
        {
            // The context header is fixed text naming DataFieldContext as the resolve class; each
            // data field appends its own fragment inside Fields, and an empty array leaves Fields
            // empty.
            var str = new System.Text.StringBuilder();
            str.Append(@"<Root><Context>
               <ResolveAssembly>SourceCode.Workflow.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d</ResolveAssembly>
               <ResolveClass>DataFieldContext</ResolveClass>
               <Name><![CDATA[Data Fields]]></Name>
               <Image>DataField16.png</Image>
               <Description><![CDATA[List Data Field created within the process]]></Description>
               <Fields>");
            foreach (DataField dataField in dataFields)
            {
                str.Append(dataField.GetXmlForContextBrowser());
            }
            str.Append("</Fields>");
            str.Append("</Context></Root>");
            return str.ToString();
        }

        /// <summary>
        /// Gets the reference fields XML for context browser.
        /// </summary>
        /// <param name="referenceFields">The reference fields.</param>
        /// <param name="inputData">The input data.</param>
        /// <returns>System.String.</returns>
        public static string GetReferenceFieldsXmlForContextBrowser(List<ReferenceField> referenceFields, string inputData)
        {
            // List and EventedList callers are funneled into the array overload, passing inputData
            // along.
            return GetReferenceFieldsXmlForContextBrowser(referenceFields.ToArray(), inputData);
        }

        /// <summary>
        /// Gets the reference fields XML for context browser.
        /// </summary>
        /// <param name="referenceFields">The reference fields.</param>
        /// <param name="inputData">The input data.</param>
        /// <returns>System.String.</returns>
        public static string GetReferenceFieldsXmlForContextBrowser(EventedList<ReferenceField> referenceFields, string inputData)
        {
            return GetReferenceFieldsXmlForContextBrowser(referenceFields.ToArray(), inputData);
        }

        /// <summary>
        /// Gets the reference fields XML for context browser.
        /// </summary>
        /// <param name="referenceFields">The reference fields.</param>
        /// <param name="inputData">The input data.</param>
        /// <returns>System.String.</returns>
        public static string GetReferenceFieldsXmlForContextBrowser(ReferenceField[] referenceFields, string inputData)
        {
            // inputData must be XML whose root has Property children, exactly one of them with a
            // Name child of "ItemReferencesData", or Single throws; the Value element beside that
            // Name lists ContextPlugins entries. Each reference field is written once, using the
            // first ContextPlugins entry whose ContextPlugin text equals the field's Type, and
            // fields with no matching entry are left out.
            XElement xdplugin = XDocument.Parse(inputData).Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ItemReferencesData").Parent.Element("Value");
            StringBuilder str = new StringBuilder();
            str.Append(@"<Root><Context>
               <ResolveAssembly></ResolveAssembly>
               <ResolveClass></ResolveClass>
               <Name><![CDATA[" + Resource.ReferenceFieldsHeading + @"]]></Name>
               <Image></Image>
               <Description><![CDATA[]]></Description>
               ");

            int max = 0;
            foreach (ReferenceField field in referenceFields)
            {
                foreach (XElement cp in xdplugin.Elements("ContextPlugins"))
                {
                    if (cp.Element("ContextPlugin").Value == field.Type)
                    {
                        str.Append(field.GetXmlForContextBrowser(cp));
                        max++;
                        break;
                    }
                }
            }

            // max counts the fields written; when none matched, an empty Fields element is written
            // in their place.
            if (max == 0)
            {
                str.AppendLine("<Fields />");
            }

            str.Append("</Context></Root>");

            return str.ToString();
        }

        /// <summary>
        /// Gets the For Each Data Field XML for Context Browser
        /// </summary>
        /// <param name="inputData">The input data.</param>
        /// <param name="forEachName">The FOREACH Field</param>
        /// <returns>System.String.</returns>
        public static string GetForEachFieldXmlForContextBrowser(string inputData, string forEachName)
        {
            // inputData must be well-formed XML or Parse throws. The result always carries an
            // empty Fields list, with a heading built from Resource.ForEachHeading and
            // forEachName.
            XDocument xdc = XDocument.Parse(inputData);
            StringBuilder str = new StringBuilder();
            str.Append(@"<Root><Context>
               <ResolveAssembly></ResolveAssembly>
               <ResolveClass></ResolveClass>
               <Name><![CDATA[" + string.Format(Resource.ForEachHeading, forEachName) + @"]]></Name>
               <Image></Image>
               <Description><![CDATA[]]></Description>
               ");

            str.AppendLine("<Fields />");
            str.Append("</Context></Root>");

            return str.ToString();
        }


        /// <summary>
        /// Gets or sets a value indicating whether this instance is dirty.
        /// </summary>
        /// <value><c>true</c> if this instance is dirty; otherwise, <c>false</c>.</value>
        public bool IsDirty
        {
            get
            {
                return GetPropertyAsBoolean("IsDirty");
            }
            set
            {
                // The old value is read before the write so IsDirtyChanged fires only on an actual
                // change, for example false to true on the first edit, and not again while the
                // process stays dirty.
                bool before = IsDirty;

                DisablePropertyChangeNotification();
                SetProperty("IsDirty", value);
                EnablePropertyChangeNotification();
               

                if (before != value && IsDirtyChanged != null)
                    IsDirtyChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is imported.
        /// </summary>
        /// <value><c>true</c> if this instance is imported; otherwise, <c>false</c>.</value>
        public bool IsImported
        {
            get { return GetPropertyAsBoolean("IsImported"); }
            set { SetProperty("IsImported", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [process rights were imported and validated].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [process rights were imported and validated]; otherwise, <c>false</c>.
        /// </value>
        public bool IsImportedProcessRightsValidated
        {
            get { return GetPropertyAsBoolean("IsImportedProcessRightsValidated"); }
            set { SetProperty("IsImportedProcessRightsValidated", value); }
        }

        /// <summary>
        /// Called when [any property changed].
        /// </summary>
        /// <param name="object">The target.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        internal override void OnAnyPropertyChanged(MVCBaseObject @object, string propertyName, object oldValue, object newValue)
        {
            // During a load every change is ignored, the base handling included. Otherwise the
            // base class handles the change first and the process is then marked dirty, whichever
            // object reported the change.
            if (_isLoading)
                return;

            base.OnAnyPropertyChanged(@object, propertyName, oldValue, newValue);
            IsDirty = true;
        }

        /// <summary>
        /// Makes sure the start event has an outcome.
        /// </summary>
        public void EnsureStartOutcome()
        {
            Line extraLine;
            // Only a start activity with no lines gets one, created with no target and added to
            // Lines unless already present.
            if (this.StartActivity.Lines.Count == 0)
            {
                extraLine = new Line(this.StartActivity, null);
                if (!Lines.Contains(extraLine))
                  Lines.Add(extraLine);
            }
        }

        /// <summary>
        /// Exact, case-sensitive comparison against line Name, not DisplayName.
        /// </summary>
        internal bool LineNameExists(string name)
        {
            foreach (Line l in Lines)
            {
                if (l.Name == name)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Compares Name exactly and case-sensitively; DisplayName, which the duplicate-name check
        /// uses, is not consulted.
        /// </summary>
        internal bool ActivityNameExists(string name)
        {
            foreach (Activity a in Activities)
            {
                if (a.Name == name)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Matches on Guid, the value used to key activities during a load.
        /// </summary>
        internal bool ActivityGuidExists(Guid guid)
        {
            foreach (Activity a in Activities)
            {
                if (a.Guid == guid)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Reports non-start activities without WizardEventXml that have outgoing lines but no
        /// ActionRule on any of them. An activity with no outgoing lines counts as valid, and one
        /// whose lines carry only ContextRule objects is reported.
        /// </summary>
        public List<Activity> GetClientActivitiesWithNoRules()
        {
            var list = new List<Activity>();
            foreach (Activity act in Activities)
            {
                if (act != StartActivity)
                {
                    if (string.IsNullOrEmpty(act.WizardEventXml))
                    {
                        bool valid = false;
                        if (act.Lines.Count > 0)
                        {
                            foreach (Line line in act.Lines)
                            {
                                foreach (Rule rule in line.Rules)
                                {
                                    if (rule is ActionRule)
                                    {
                                        valid = true;
                                        break;
                                    }
                                }
                                if (valid)
                                    break;
                            }
                        }
                        else
                        {
                            valid = true;
                        }

                        if (!valid)
                        {
                            if (!list.Contains(act))
                                list.Add(act);
                        }
                    }
                }
            }

            return list;
        }

        #region Context browser plugin templates

        public List<DroppedTemplateMetaData> FindDroppedTemplates(string context)
        {
            var list = new List<DroppedTemplateMetaData>();
            // Each store is searched separately and tagged with its owner and kind: process
            // settings, each activity's event, email, escalation and settings data, every
            // destination and destination-set context rule, and the context rules on every line's
            // outcome.
            list.AddRange(FindTemplateReferenceForXml(this.SettingsData, context, this, DroppedTemplateMetaDataAssociatedObjectTypes.ProcessSettings));
            foreach (var activity in this.Activities)
            {
                list.AddRange(FindTemplateReferenceForXml(activity.WizardEventXml, context, activity, DroppedTemplateMetaDataAssociatedObjectTypes.ActivityServerEvent));
                list.AddRange(FindTemplateReferenceForXml(activity.FormPluginData, context, activity, DroppedTemplateMetaDataAssociatedObjectTypes.ActivityClientEvent));
                list.AddRange(FindTemplateReferenceForXml(activity.ClientEmailData, context, activity, DroppedTemplateMetaDataAssociatedObjectTypes.ActivityEmail));

                foreach (var destinationSet in activity.DestinationSets)
                {
                    foreach (Destination dest in destinationSet.Destinations)
                    {
                        // A destination is checked twice: its Data as a raw tilde-separated string
                        // and its PluginData as XML.
                        list.AddRange(FindTemplateReferenceForXmlForDestination(dest, context, dest, DroppedTemplateMetaDataAssociatedObjectTypes.ActivityDestination));
                        list.AddRange(FindTemplateReferenceForXml(dest.PluginData, context, dest, DroppedTemplateMetaDataAssociatedObjectTypes.ActivityDestination));
                    }

                    foreach (var rule in destinationSet.Rules)
                    {
                        if (rule is ContextRule)
                        {
                            var ctxRule = rule as ContextRule;
                            list.AddRange(FindTemplateReferenceForXml(ctxRule.FieldPluginData, context, ctxRule, DroppedTemplateMetaDataAssociatedObjectTypes.ActivityDestinationRule));
                            list.AddRange(FindTemplateReferenceForXml(ctxRule.Value, context, ctxRule, DroppedTemplateMetaDataAssociatedObjectTypes.ActivityDestinationRule));
                            list.AddRange(FindTemplateReferenceForXml(ctxRule.ValuePluginData, context, ctxRule, DroppedTemplateMetaDataAssociatedObjectTypes.ActivityDestinationRule));
                        }
                    }
                }

                foreach (var escalation in activity.MultiEscalations)
                {
                    list.AddRange(FindTemplateReferenceForXml(escalation.GetXml(), context, escalation, DroppedTemplateMetaDataAssociatedObjectTypes.ActivityEscalation));
                }

                list.AddRange(FindTemplateReferenceForXml(activity.SilverlightWizardXml, context, activity, DroppedTemplateMetaDataAssociatedObjectTypes.ActivityServerEvent));
                list.AddRange(FindTemplateReferenceForXml(activity.WhatData, context, activity, DroppedTemplateMetaDataAssociatedObjectTypes.ActivitySettings));
                list.AddRange(FindTemplateReferenceForXml(activity.WhereData, context, activity, DroppedTemplateMetaDataAssociatedObjectTypes.ActivitySettings));
            }

            foreach (var line in this.Lines)
            {
                foreach (var rule in line.Rules)
                {
                    if (rule is ContextRule)
                    {
                        var ctxRule = rule as ContextRule;
                        // Outcome rules are searched through the rule's own XML, reading its left
                        // and right field elements.
                        list.AddRange(FindTemplateReferenceForXmlForContextRule(ctxRule.GetXml(), context, rule, DroppedTemplateMetaDataAssociatedObjectTypes.OutcomeRule));
                    }
                }
            }

            // Removes duplicates in place. For entry i, any other entry with a matching name (the
            // same PropertyName, or one's FriendlyName equal to the other's PropertyName) and the
            // same owner object by reference, ExtraData and kind is removed, and i is checked
            // again without advancing; i moves on only after a pass finds no match. Example: two
            // identical entries at 0 and 1 leave a single entry.
            for (int i = 0; i < list.Count; )
            {
                bool isDuplicate = false;
                foreach (var existingDataPoint in list)
                {
                    if (existingDataPoint != list[i])
                    {
                        if ((existingDataPoint.PropertyName == list[i].PropertyName) || (existingDataPoint.FriendlyName == list[i].PropertyName) || existingDataPoint.PropertyName == list[i].FriendlyName)
                        {
                            if (existingDataPoint.AssociatedObject == list[i].AssociatedObject && existingDataPoint.ExtraData == list[i].ExtraData && existingDataPoint.DroppedTemplateMetaDataAssociatedObjectType == list[i].DroppedTemplateMetaDataAssociatedObjectType)
                            {
                                // The foreach is left right after Remove, before the changed list
                                // would be enumerated again.
                                list.Remove(existingDataPoint);
                                isDuplicate = true;
                                break;
                            }
                        }
                    }
                }
                if (!isDuplicate)
                {
                    i++;
                }
            }

            return list;
        }



        /// <summary>
        /// A destination counts when it has a Name and its Data splits on '~' into exactly five
        /// parts whose second equals context; the third part becomes PropertyName and the Name the
        /// friendly name. Example: "x~Ctx~Total~Total~" splits into x, Ctx, Total, Total and an
        /// empty fifth part, so with context "Ctx" it yields Total. Any exception, for instance
        /// from a null Data, leaves the list empty.
        /// </summary>
        private List<DroppedTemplateMetaData> FindTemplateReferenceForXmlForDestination(Destination destination, string context, object associatedObject, DroppedTemplateMetaDataAssociatedObjectTypes associateObjectType)
        {
            var list = new List<DroppedTemplateMetaData>();
            try
            {
                string[] body = destination.Data.Split('~');
                if (!string.IsNullOrEmpty(destination.Name) &&
                    body.Length == 5 && body[1] == context)
                {
                    list.Add(new DroppedTemplateMetaData(destination.Name, body[2], destination.Data, associatedObject, associateObjectType));
                }
            }
            catch { }

            return list;
        }


        /// <summary>
        /// Parses a context rule's XML: the left field is always considered and the right field
        /// only when its type attribute is "drop", each needing both the field and its FieldName
        /// element. XML that fails to parse gives an empty list.
        /// </summary>
        private List<DroppedTemplateMetaData> FindTemplateReferenceForXmlForContextRule(string xml, string context, object associatedObject, DroppedTemplateMetaDataAssociatedObjectTypes associateObjectType)
        {
            var list = new List<DroppedTemplateMetaData>();
            try
            {
                var xdoc = XDocument.Parse(xml);
                var name = xdoc.Root.Element("LeftFieldName");
                var data = xdoc.Root.Element("LeftField");
                if (data != null && name != null)
                {
                    this.AddDroppedTemplateFromExtraData(ref list, context, name.Value, data.Value, associatedObject, associateObjectType);
                }

                name = xdoc.Root.Element("RightFieldName");
                data = xdoc.Root.Element("RightField");
                if (data != null && name != null && data.Attribute("type") != null && data.Attribute("type").Value == "drop")
                {
                    this.AddDroppedTemplateFromExtraData(ref list, context, name.Value, data.Value, associatedObject, associateObjectType);
                }
            }
            catch { }

            return list;
        }

        /// <summary>
        /// Appends an entry only for five-part tilde data whose second part equals context. The
        /// friendly name is propertyName, or the third part when propertyName is empty.
        /// </summary>
        private void AddDroppedTemplateFromExtraData(ref List<DroppedTemplateMetaData> result, string context, string propertyName, string extraData, object associatedObject, DroppedTemplateMetaDataAssociatedObjectTypes associateObjectType)
        {
            string[] parts = extraData.Split('~');
            if (parts.Length == 5 && parts[1] == context)
            {
                result.Add(new DroppedTemplateMetaData(string.IsNullOrEmpty(propertyName) ? parts[2] : propertyName, parts[2], extraData, associatedObject, associateObjectType));
            }
        }

        /// <summary>
        /// Wrapping in a root element lets fragments with several top-level elements, or plain
        /// text, parse. Text with no elements is treated as tilde data itself and element content
        /// is walked node by node, while empty input or text that is not XML returns an empty list.
        /// </summary>
        private List<DroppedTemplateMetaData> FindTemplateReferenceForXml(string xml, string context, object associatedObject, DroppedTemplateMetaDataAssociatedObjectTypes associateObjectType)
        {
            var list = new List<DroppedTemplateMetaData>();
            if (string.IsNullOrEmpty(xml))
                return list;

            try
            {
                XElement element = XElement.Parse("<root>" + xml + "</root>");

                if (element.Elements().Count() == 0)
                {
                    if (!string.IsNullOrEmpty(element.Value))
                        this.AddDroppedTemplateFromExtraData(ref list, context, string.Empty, element.Value, associatedObject, associateObjectType);

                    return list;
                }

                list.AddRange(FindTemplateReferenceForXmlNode(element, context, associatedObject, associateObjectType));
                return list;

            }
            catch
            {
                return list;
            }
        }

        /// <summary>
        /// Two node shapes carry references: an ExpressionField of Type "template" with non-empty
        /// Text, TemplateName and Template, where Text becomes the friendly name, and a Property
        /// whose Name is "Destination", where LoadName becomes the friendly name. A leaf's text is
        /// searched again as embedded XML, and children are walked recursively.
        /// </summary>
        private List<DroppedTemplateMetaData> FindTemplateReferenceForXmlNode(XElement element, string context, object associatedObject, DroppedTemplateMetaDataAssociatedObjectTypes associateObjectType)
        {
            var list = new List<DroppedTemplateMetaData>();

            if (element.Name == "ExpressionField" && element.Attribute("Type") != null && element.Attribute("Type").Value == "template")
            {
                var text = element.Element("Text");
                var templateName = element.Element("TemplateName");
                var template = element.Element("Template");
                if (text != null && templateName != null && template != null && !string.IsNullOrEmpty(text.Value) && !string.IsNullOrEmpty(templateName.Value) && !string.IsNullOrEmpty(template.Value))
                {
                    this.AddDroppedTemplateFromExtraData(ref list, context, text.Value, template.Value, associatedObject, associateObjectType);
                }
            }
            else if (element.Name == "Property")
            {
                var property = element.Element("Name");
                var provName = element.Element("LoadName");
                var value = element.Element("Value");
                if (property != null && provName != null && value != null && property.Value == "Destination" &&
                    !string.IsNullOrEmpty(value.Value))
                {
                    this.AddDroppedTemplateFromExtraData(ref list, context, provName.Value, value.Value, associatedObject, associateObjectType);
                }
            }


            // The Template or Value child of a matching node is such a leaf, so its tilde text is
            // found a second time with the third part as friendly name; that entry comes later in
            // the list, and the de-duplication in FindDroppedTemplates removes it, keeping the
            // entry named by Text or LoadName.
            if (element.Elements().Count() == 0 && !string.IsNullOrEmpty(element.Value))
            {
                list.AddRange(FindTemplateReferenceForXml(element.Value, context, associatedObject, associateObjectType));
            }

            foreach (XElement subelement in element.Elements())
            {
                list.AddRange(FindTemplateReferenceForXmlNode(subelement, context, associatedObject, associateObjectType));
            }

            return list;
        }

        /// <summary>
        /// Sets the design-time value of every template that references fieldName in context,
        /// across the activity, destination, rule, escalation and settings stores. Each property is
        /// reassigned with the rewritten text, so a null property comes back as an empty string and
        /// text that is not XML comes back unchanged.
        /// </summary>
        public void ChangeDroppedTemplateDesigntimeValue(string context, string fieldName, string newValue)
        {
            foreach (var activity in this.Activities)
            {
                activity.WizardEventXml = this.ProcessDroppedTemplateValueChangeForXml(activity.WizardEventXml, context, fieldName, newValue);
                activity.ClientEmailData = this.ProcessDroppedTemplateValueChangeForXml(activity.ClientEmailData, context, fieldName, newValue);

                foreach (var destinationSet in activity.DestinationSets)
                {
                    foreach (Destination dest in destinationSet.Destinations)
                    {
                        dest.Data = this.ProcessDroppedTemplateValueChangeForXml(dest.Data, context, fieldName, newValue);
                        dest.PluginData = this.ProcessDroppedTemplateValueChangeForXml(dest.PluginData, context, fieldName, newValue);
                    }

                    foreach (var rule in destinationSet.Rules)
                    {
                        if (rule is ContextRule)
                        {
                            var ctxRule = rule as ContextRule;
                            ctxRule.FieldPluginData = this.ProcessDroppedTemplateValueChangeForXml(ctxRule.FieldPluginData, context, fieldName, newValue);
                            if (ctxRule.FieldTemplate != null)
                            {
                                // A rule's field template is rewritten through the field-template
                                // variant and put back with its resolver class and image name
                                // unchanged.
                                ctxRule.FieldTemplate.ReplaceXml(ctxRule.FieldTemplate.ResolverClass, ctxRule.FieldTemplate.ImageName, this.ProcessDroppedTemplateValueChangeForFieldTemplate(ctxRule.FieldTemplate.ResolverClass, context, ctxRule.FieldTemplate.Xml, fieldName, newValue));
                            }
                            ctxRule.Value = this.ProcessDroppedTemplateValueChangeForXml(ctxRule.Value, context, fieldName, newValue);
                            ctxRule.ValuePluginData = this.ProcessDroppedTemplateValueChangeForXml(ctxRule.ValuePluginData, context, fieldName, newValue);
                            if (ctxRule.ValueTemplate != null)
                            {
                                ctxRule.ValueTemplate.ReplaceXml(ctxRule.ValueTemplate.ResolverClass, ctxRule.ValueTemplate.ImageName, this.ProcessDroppedTemplateValueChangeForFieldTemplate(ctxRule.ValueTemplate.ResolverClass, context, ctxRule.ValueTemplate.Xml, fieldName, newValue));
                            }
                        }
                    }
                }

                foreach (var escalation in activity.MultiEscalations)
                {
                    // The escalation is reloaded from its rewritten XML, which must still be a
                    // single element for XElement.Parse.
                    escalation.Load(XElement.Parse(this.ProcessDroppedTemplateValueChangeForXml(escalation.GetXml(), context, fieldName, newValue)));
                }

                activity.SilverlightWizardXml = this.ProcessDroppedTemplateValueChangeForXml(activity.SilverlightWizardXml, context, fieldName, newValue);
                activity.WhatData = this.ProcessDroppedTemplateValueChangeForXml(activity.WhatData, context, fieldName, newValue);
                activity.WhereData = this.ProcessDroppedTemplateValueChangeForXml(activity.WhereData, context, fieldName, newValue);
            }

            foreach (var line in this.Lines)
            {
                foreach (var rule in line.Rules)
                {
                    if (rule is ContextRule)
                    {
                        var ctxRule = rule as ContextRule;
                        ctxRule.FieldPluginData = this.ProcessDroppedTemplateValueChangeForXml(ctxRule.FieldPluginData, context, fieldName, newValue);
                        if (ctxRule.FieldTemplate != null)
                        {
                            ctxRule.FieldTemplate.ReplaceXml(ctxRule.FieldTemplate.ResolverClass, ctxRule.FieldTemplate.ImageName, this.ProcessDroppedTemplateValueChangeForFieldTemplate(ctxRule.FieldTemplate.ResolverClass, context, ctxRule.FieldTemplate.Xml, fieldName, newValue));
                        }
                        ctxRule.Value = this.ProcessDroppedTemplateValueChangeForXml(ctxRule.Value, context, fieldName, newValue);
                        ctxRule.ValuePluginData = ProcessDroppedTemplateValueChangeForXml(ctxRule.ValuePluginData, context, fieldName, newValue);
                        if (ctxRule.ValueTemplate != null)
                        {
                            ctxRule.ValueTemplate.ReplaceXml(ctxRule.ValueTemplate.ResolverClass, ctxRule.ValueTemplate.ImageName, this.ProcessDroppedTemplateValueChangeForFieldTemplate(ctxRule.ValueTemplate.ResolverClass, context, ctxRule.ValueTemplate.Xml, fieldName, newValue));
                        }
                    }
                }
            }

            this.SettingsData = this.ProcessDroppedTemplateValueChangeForXml(this.SettingsData, context, fieldName, newValue);
        }

        /// <summary>
        /// Tries the XML as a single element first and falls back to wrapping it, returning the
        /// same shape it received. When the template's resolver is context itself and its root is a
        /// Field whose Name and Title both equal fieldName, the exception thrown below reaches the
        /// outer catch and the XML comes back unchanged.
        /// </summary>
        private string ProcessDroppedTemplateValueChangeForFieldTemplate(string resolver, string context, string xml, string fieldName, string newValue)
        {
            if (string.IsNullOrEmpty(xml))
                return string.Empty;

            try
            {
                XElement element = null;
                bool loadedRoot = false;
                try
                {
                    element = XElement.Parse(xml, LoadOptions.PreserveWhitespace);
                }
                catch
                {
                    try
                    {
                        loadedRoot = true;
                        element = XElement.Parse("<root>" + xml + "</root>", LoadOptions.PreserveWhitespace);
                    }
                    catch
                    {
                        return xml;
                    }
                }

                if (resolver == context && element.Name == "Field")
                {
                    var name = element.Element("Name");
                    var title = element.Element("Title");
                    if (name != null && title != null && name.Value == fieldName && title.Value == fieldName)
                    {
                        // Thrown only to leave through the outer catch, which returns xml
                        // untouched.
                        throw new Exception();
                    }
                }

                this.ProcessXmlNodeForDroppedTemplateValueChange(element, context, fieldName, newValue);

                // A wrapped input is returned as its concatenated child elements, without the
                // added root.
                if (loadedRoot)
                {
                    var sb = new System.Text.StringBuilder();
                    foreach (XElement elementInLoop in element.Elements())
                    {
                        sb.Append(elementInLoop.ToString());
                    }
                    return sb.ToString();
                }
                return element.ToString();
            }
            catch
            {
                return xml;
            }
        }

        /// <summary>
        /// Empty input returns an empty string, and text with no child elements, or text that fails
        /// to parse, comes back unchanged. Otherwise the fragment is wrapped, rewritten in place
        /// and returned as its concatenated top-level elements.
        /// </summary>
        private string ProcessDroppedTemplateValueChangeForXml(string xml, string context, string fieldName, string newValue)
        {
            if (string.IsNullOrEmpty(xml))
                return string.Empty;

            try
            {
                XElement element = XElement.Parse("<root>" + xml + "</root>", LoadOptions.PreserveWhitespace);

                if (element.Elements().Count() == 0)
                {
                    return xml;
                }

                this.ProcessXmlNodeForDroppedTemplateValueChange(element, context, fieldName, newValue);

                var sb = new System.Text.StringBuilder();
                foreach (XElement elementInLoop in element.Elements())
                {
                    sb.Append(elementInLoop.ToString());
                }
                return sb.ToString();
            }
            catch
            {
                return xml;
            }
        }

        /// <summary>
        /// A template ExpressionField whose TemplateName equals fieldName ignoring case gets
        /// newValue in DesigntimeValue, provided its Template splits into five tilde parts with
        /// context second and fieldName third. Leaf text is treated as possibly embedded XML and
        /// rewritten recursively, and child elements are walked.
        /// </summary>
        private void ProcessXmlNodeForDroppedTemplateValueChange(XElement element, string context, string fieldName, string newValue)
        {
            if (element.Name == "ExpressionField" && element.Attribute("Type") != null && element.Attribute("Type").Value == "template")
            {
                var templateName = element.Element("TemplateName");
                var template = element.Element("Template");
                var designtimeValue = element.Element("DesigntimeValue");

                if (designtimeValue != null && templateName != null && template != null && !string.IsNullOrEmpty(templateName.Value) && templateName.Value.Equals(fieldName, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(template.Value))
                {
                    string[] parts = template.Value.Split('~');
                    if (parts.Length == 5 && parts[1] == context && parts[2].Equals(fieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        designtimeValue.Value = newValue;
                    }
                }
            }

            if (element.Elements().Count() == 0 && !string.IsNullOrEmpty(element.Value))
            {
                // Text held in CDATA is put back as CDATA so embedded markup stays unescaped;
                // other text is set through Value, which is escaped on output.
                if (element.FirstNode is XCData)
                {
                    var value = new XCData(this.ProcessDroppedTemplateValueChangeForXml(element.Value, context, fieldName, newValue));
                    element.FirstNode.Remove();
                    element.AddFirst(value);
                }
                else
                {
                    element.Value = this.ProcessDroppedTemplateValueChangeForXml(element.Value, context, fieldName, newValue);
                }
            }

            foreach (XElement subelement in element.Elements())
            {
                this.ProcessXmlNodeForDroppedTemplateValueChange(subelement, context, fieldName, newValue);
            }
        }


        /// <summary>
        /// Tells a consumer which kind of store a found reference came from; FindDroppedTemplates
        /// tags each entry with one of these.
        /// </summary>
        public enum DroppedTemplateMetaDataAssociatedObjectTypes
        {
            NotApplicable,
            ProcessSettings,
            ActivityServerEvent,
            ActivityClientEvent,
            ActivityEmail,
            ActivityDestination,
            ActivityDestinationRule,
            ActivityEscalation,
            ActivitySettings,
            OutcomeRule
        }

        /// <summary>
        /// Read-only record of one found reference: FriendlyName is the label, PropertyName the
        /// third tilde part, ExtraData the whole tilde string, plus the owning object and its kind.
        /// FindDroppedTemplates compares these fields to drop duplicates.
        /// </summary>
        public class DroppedTemplateMetaData
        {
            private string _propertyName;
            private string _extraData;
            private object _associatedObject;
            private string _friendlyName;
            private DroppedTemplateMetaDataAssociatedObjectTypes _associatedObjectType;

            public DroppedTemplateMetaData(string friendlyName, string propertyName, string extraData, object associatedObject, DroppedTemplateMetaDataAssociatedObjectTypes associatedObjectType)
            {
                _friendlyName = friendlyName;
                _propertyName = propertyName;
                _extraData = extraData;
                _associatedObject = associatedObject;
                _associatedObjectType = associatedObjectType;
            }

            public string PropertyName
            {
                get { return _propertyName; }
            }

            public string FriendlyName
            {
                get { return _friendlyName; }
            }

            public string ExtraData
            {
                get { return _extraData; }
            }

            public object AssociatedObject
            {
                get { return _associatedObject; }
            }

            public DroppedTemplateMetaDataAssociatedObjectTypes DroppedTemplateMetaDataAssociatedObjectType
            {
                get { return _associatedObjectType; }
            }
        }



        #endregion

        #region Data field change reference ability
        /// <summary>
        /// Renames references to a data field from originalName to newName in the same stores that
        /// ChangeDroppedTemplateDesigntimeValue rewrites. Example: renaming Total to Amount updates
        /// matching template expressions, destination properties, data field parts and field
        /// templates wherever they appear, and null properties come back as empty strings.
        /// </summary>
        public void ChangeDataFieldNameReference(string originalName, string newName)
        {
            foreach (var activity in this.Activities)
            {
                activity.WizardEventXml = this.ProcessDataFieldNameReferenceChangeForXml(activity.WizardEventXml, originalName, newName);
                activity.ClientEmailData = this.ProcessDataFieldNameReferenceChangeForXml(activity.ClientEmailData, originalName, newName);

                foreach (var destinationSet in activity.DestinationSets)
                {
                    foreach (Destination dest in destinationSet.Destinations)
                    {
                        dest.Data = this.ProcessDataFieldNameReferenceChangeForXml(dest.Data, originalName, newName);
                        dest.PluginData = this.ProcessDataFieldNameReferenceChangeForXml(dest.PluginData, originalName, newName);
                    }

                    foreach (var rule in destinationSet.Rules)
                    {
                        if (rule is ContextRule)
                        {
                            var ctxRule = rule as ContextRule;
                            ctxRule.FieldPluginData = this.ProcessDataFieldNameReferenceChangeForXml(ctxRule.FieldPluginData, originalName, newName);
                            if (ctxRule.FieldTemplate != null)
                            {
                                ctxRule.FieldTemplate.ReplaceXml(ctxRule.FieldTemplate.ResolverClass, ctxRule.FieldTemplate.ImageName, this.ProcessDataFieldNameReferenceChangeForFieldTemplate(ctxRule.FieldTemplate.ResolverClass, ctxRule.FieldTemplate.Xml, originalName, newName));
                            }
                            ctxRule.Value = this.ProcessDataFieldNameReferenceChangeForXml(ctxRule.Value, originalName, newName);
                            ctxRule.ValuePluginData = this.ProcessDataFieldNameReferenceChangeForXml(ctxRule.ValuePluginData, originalName, newName);
                            if (ctxRule.ValueTemplate != null)
                            {
                                ctxRule.ValueTemplate.ReplaceXml(ctxRule.ValueTemplate.ResolverClass, ctxRule.ValueTemplate.ImageName, this.ProcessDataFieldNameReferenceChangeForFieldTemplate(ctxRule.ValueTemplate.ResolverClass, ctxRule.ValueTemplate.Xml, originalName, newName));
                            }
                        }
                    }
                }

                foreach (var escalation in activity.MultiEscalations)
                {
                    escalation.Load(XElement.Parse(this.ProcessDataFieldNameReferenceChangeForXml(escalation.GetXml(), originalName, newName)));
                }

                activity.SilverlightWizardXml = this.ProcessDataFieldNameReferenceChangeForXml(activity.SilverlightWizardXml, originalName, newName);
                activity.WhatData = this.ProcessDataFieldNameReferenceChangeForXml(activity.WhatData, originalName, newName);
                activity.WhereData = this.ProcessDataFieldNameReferenceChangeForXml(activity.WhereData, originalName, newName);
            }

            foreach (var line in this.Lines)
            {
                foreach (var rule in line.Rules)
                {
                    if (rule is ContextRule)
                    {
                        var ctxRule = rule as ContextRule;
                        ctxRule.FieldPluginData = this.ProcessDataFieldNameReferenceChangeForXml(ctxRule.FieldPluginData, originalName, newName);
                        if (ctxRule.FieldTemplate != null)
                        {
                            ctxRule.FieldTemplate.ReplaceXml(ctxRule.FieldTemplate.ResolverClass, ctxRule.FieldTemplate.ImageName, this.ProcessDataFieldNameReferenceChangeForFieldTemplate(ctxRule.FieldTemplate.ResolverClass, ctxRule.FieldTemplate.Xml, originalName, newName));
                        }
                        ctxRule.Value = this.ProcessDataFieldNameReferenceChangeForXml(ctxRule.Value, originalName, newName);
                        ctxRule.ValuePluginData = ProcessDataFieldNameReferenceChangeForXml(ctxRule.ValuePluginData, originalName, newName);
                        if (ctxRule.ValueTemplate != null)
                        {
                            ctxRule.ValueTemplate.ReplaceXml(ctxRule.ValueTemplate.ResolverClass, ctxRule.ValueTemplate.ImageName, this.ProcessDataFieldNameReferenceChangeForFieldTemplate(ctxRule.ValueTemplate.ResolverClass, ctxRule.ValueTemplate.Xml, originalName, newName));
                        }
                    }
                }
            }

            this.SettingsData = this.ProcessDataFieldNameReferenceChangeForXml(this.SettingsData, originalName, newName);
        }

        /// <summary>
        /// Parses like the design-time variant, single element first and wrapped second, but
        /// without preserving whitespace. A field template resolved by DataFieldContext whose root
        /// Field has Name and Title both equal to oldName has both renamed before the rest of the
        /// tree is walked.
        /// </summary>
        private string ProcessDataFieldNameReferenceChangeForFieldTemplate(string resolver, string xml, string oldName, string newName)
        {
            if (string.IsNullOrEmpty(xml))
                return string.Empty;

            try
            {
                XElement element = null;
                bool loadedRoot = false;
                try
                {
                    element = XElement.Parse(xml);
                }
                catch
                {
                    try
                    {
                        loadedRoot = true;
                        element = XElement.Parse("<root>" + xml + "</root>");
                    }
                    catch
                    {
                        return xml;
                    }
                }

                if (resolver == "DataFieldContext" && element.Name == "Field")
                {
                    var name = element.Element("Name");
                    var title = element.Element("Title");
                    if (name != null && title != null && name.Value == oldName && title.Value == oldName)
                    {
                        name.Value = newName;
                        title.Value = newName;
                    }
                }

                this.ProcessXmlNodeForDataFieldNameReferenceChange(element, oldName, newName);

                if (loadedRoot)
                {
                    var sb = new System.Text.StringBuilder();
                    foreach (XElement elementInLoop in element.Elements())
                    {
                        sb.Append(elementInLoop.ToString());
                    }
                    return sb.ToString();
                }
                return element.ToString();
            }
            catch
            {
                return xml;
            }
        }

        /// <summary>
        /// Follows the same shape rules as ProcessDroppedTemplateValueChangeForXml: empty in gives
        /// empty out, plain or unparseable text comes back unchanged, and otherwise the rewritten
        /// top-level elements are concatenated.
        /// </summary>
        private string ProcessDataFieldNameReferenceChangeForXml(string xml, string oldName, string newName)
        {
            if (string.IsNullOrEmpty(xml))
                return string.Empty;

            try
            {
                XElement element = XElement.Parse("<root>" + xml + "</root>");

                if (element.Elements().Count() == 0)
                {
                    return xml;
                }

                this.ProcessXmlNodeForDataFieldNameReferenceChange(element, oldName, newName);

                var sb = new System.Text.StringBuilder();
                foreach (XElement elementInLoop in element.Elements())
                {
                    sb.Append(elementInLoop.ToString());
                }
                return sb.ToString();
            }
            catch
            {
                return xml;
            }
        }

        /// <summary>
        /// Three node shapes are renamed. A template ExpressionField whose Text and TemplateName
        /// equal oldName ignoring case, with five tilde parts whose second is DataFieldContext and
        /// whose third and fourth equal oldName, gets Text, TemplateName and Template updated. A
        /// Property named Destination with LoadName exactly oldName and matching tilde Value gets
        /// LoadName and Value updated, and a DataField with Name and Text exactly oldName and
        /// Category DataFieldPart gets Name and Text renamed.
        /// </summary>
        private void ProcessXmlNodeForDataFieldNameReferenceChange(XElement element, string oldName, string newName)
        {
            if (element.Name == "ExpressionField" && element.Attribute("Type") != null && element.Attribute("Type").Value == "template")
            {
                var text = element.Element("Text");
                var templateName = element.Element("TemplateName");
                var template = element.Element("Template");

                if (text != null && templateName != null && template != null && !string.IsNullOrEmpty(text.Value) && !string.IsNullOrEmpty(templateName.Value) && text.Value.Equals(oldName, StringComparison.OrdinalIgnoreCase) && templateName.Value.Equals(oldName, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(template.Value))
                {
                    string[] parts = template.Value.Split('~');
                    if (parts.Length == 5 && parts[1] == "DataFieldContext" && parts[2].Equals(oldName, StringComparison.OrdinalIgnoreCase) && parts[3].Equals(oldName, StringComparison.OrdinalIgnoreCase))
                    {
                        text.Value = newName;
                        templateName.Value = newName;
                        // The Template is rebuilt from its first two parts and newName twice, with
                        // an empty fifth part: "p~DataFieldContext~Total~Total~" becomes
                        // "p~DataFieldContext~Amount~Amount~" when Total is renamed to Amount.
                        template.Value = parts[0] + "~" + parts[1] + "~" + newName + "~" + newName + "~";
                    }
                }
            }
            else if (element.Name == "Property")
            {
                var property = element.Element("Name");
                var provName = element.Element("LoadName");
                var value = element.Element("Value");
                if (property != null && provName != null && value != null && property.Value == "Destination" && provName.Value == oldName &&
                    !string.IsNullOrEmpty(value.Value))
                {
                    string[] parts = value.Value.Split('~');
                    if (parts.Length == 5 && parts[1] == "DataFieldContext" && parts[2].Equals(oldName, StringComparison.OrdinalIgnoreCase) && parts[3].Equals(oldName, StringComparison.OrdinalIgnoreCase))
                    {
                        provName.Value = newName;
                        value.Value = parts[0] + "~" + parts[1] + "~" + newName + "~" + newName + "~";
                    }
                }
            }
            else if (element.Name == "DataField")
            {
                var name = element.Element("Name");
                var text = element.Element("Text");
                var category = element.Element("Category");

                if (name != null && text != null && category != null && name.Value == oldName && text.Value == oldName && category.Value == "DataFieldPart")
                {
                    name.Value = newName;
                    text.Value = newName;
                }
            }

            // Leaf text is searched as embedded XML so that names inside escaped fragments are
            // renamed too.
            if (element.Elements().Count() == 0 && !string.IsNullOrEmpty(element.Value))
            {
                element.Value = this.ProcessDataFieldNameReferenceChangeForXml(element.Value, oldName, newName);
            }

            foreach (XElement subelement in element.Elements())
            {
                this.ProcessXmlNodeForDataFieldNameReferenceChange(subelement, oldName, newName);
            }
        }

        /// <summary>
        /// Generates a new designer guid.
        /// </summary>
        public void ResetGuid()
        {
            // The new Guid is written into WebWorkflowView by the next GetXml.
            _guid = System.Guid.NewGuid();
        }

        #endregion

    }
}
