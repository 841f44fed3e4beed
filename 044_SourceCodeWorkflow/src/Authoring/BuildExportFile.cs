/*
 * Builds an XML export document that describes a workflow process, and registers the files it
 * depends on with a deployment package. Execute drives the work. Initialize creates a fresh
 * document with a root element and four container nodes. AddProcess then walks the process model
 * (layers, views, activities, events, actions, escalations, lines, fields and working hours) and
 * writes one element per item through the Create helpers. Execute finishes by adding destination
 * queues, root attributes and referenced or extender assemblies, then moves the References node
 * under the Proc element. Callers set Process and DeploymentPackage (and optionally
 * RevisionResult, DefaultVersion and CompressedFileName) before Execute, then read Content.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.Framework;
using SourceCode.Framework.Data;
using SourceCode.Hosting.Client;
using System.Collections;
using SourceCode.Configuration;
using System.Collections.Generic;
using SourceCode.Workflow.Authoring.Revision;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using SourceCode.Workflow.Design;
using SourceCode.Framework.Deployment;

namespace SourceCode.Workflow.Authoring
{


    /// <summary>
    /// Holds the export document and the process being exported in fields shared by every Create
    /// helper, so a single instance builds one export per Execute call. The revision result and the
    /// cached process view stay on the instance until Dispose.
    /// </summary>
    public class BuildExportFile : IDisposable
    {
        #region Declarations

        /// <summary>
        /// Replaced with a new document on every Execute call by Initialize, and set to null by
        /// Dispose. Content reads it directly, so Content only works after Execute has run and
        /// before Dispose.
        /// </summary>
        internal XmlDocument exportDocument;

        /// <summary>
        /// Collects Reference elements under the root while Execute runs. Near the end of Execute a
        /// deep copy is moved under Proc and this node is detached from the document, so references
        /// added after that point would not appear in the output.
        /// </summary>
        private XmlNode referencesNode;
        /// <summary>
        /// Layer elements are written here at the root level rather than under Proc, and each one
        /// carries the process guid to tie it back to the process.
        /// </summary>
        private XmlNode layersNode;
        /// <summary>
        /// Receives one Assembly element for each file that CreateAssembly accepts, so it stays in
        /// step with the deployment package's dependency list.
        /// </summary>
        private XmlNode assembliesNode;
        /// <summary>
        /// Filled with DestQueue elements by Execute, and only when a deployment package is set.
        /// </summary>
        private XmlNode destinationQueuesNode;

        private Process _process = null;

        /// <summary>
        /// When not null, the Create helpers add a RevisionStatus attribute to their elements, and
        /// CreateProcess writes UpdateMode as True. Assigning it through the RevisionResult
        /// property also copies its process guid.
        /// </summary>
        private RevisionResult _revisionResult;
        /// <summary>
        /// Stays Guid.Empty until the RevisionResult setter copies a guid in, or until AddProcess
        /// generates a new one. After that it is reused for the Proc Guid attribute and for every
        /// Layer ProcGuid.
        /// </summary>
        private Guid _processGuid;
        private bool _defaultVersion;

        private string _compressedFileName;

        private Framework.Deployment.DeploymentPackage _deploymentPackage;

        /// <summary>
        /// Filled lazily by GetProcessView and never reset before Dispose, so every line and
        /// activity, including those in later Execute calls, uses the first process view that was
        /// found.
        /// </summary>
        private ProcessView _procView;

        #endregion

        #region Contructor

        public BuildExportFile()
        {
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Resets the output: a fresh document with the root element, its Version, ClientVersion
        /// and TargetFramework attributes, and the References, Layers, Assemblies and
        /// DestinationQueues containers, in that order. It must run before any Create helper,
        /// because they all append to these nodes.
        /// </summary>
        private void Initialize()
        {
            exportDocument = new XmlDocument();
            exportDocument.AppendChild(exportDocument.CreateElement("K2Export"));

            XmlAttribute attribute1 = exportDocument.CreateAttribute("Version");
            attribute1.Value = "1";
            exportDocument.DocumentElement.Attributes.Append(attribute1);

            XmlAttribute attribute2 = exportDocument.CreateAttribute("ClientVersion");
            attribute2.Value = K2LicenseProvider.GetLicenseKey();
            exportDocument.DocumentElement.Attributes.Append(attribute2);

            XmlAttribute attribute3 = exportDocument.CreateAttribute("TargetFramework");
            attribute3.Value = Process.GetProjectTargetFrameworkVersion().ToString();
            exportDocument.DocumentElement.Attributes.Append(attribute3);

            // These nodes are created before AddProcess appends Proc, so Proc comes after
            // DestinationQueues in the root. References is later removed, which gives the final
            // order Layers, Assemblies, DestinationQueues, Proc, StringTables.
            referencesNode = CreateElement(exportDocument.DocumentElement, "References");
            layersNode = CreateElement(exportDocument.DocumentElement, "Layers");
            assembliesNode = CreateElement(exportDocument.DocumentElement, "Assemblies");
            destinationQueuesNode = CreateElement(exportDocument.DocumentElement, "DestinationQueues");
        }

        /// <summary>
        /// Merges the role dictionaries returned by each activity's destination rule into one map.
        /// Activities without a destination rule are skipped.
        /// </summary>
        private Dictionary<string, string> GetRolesForProcess(Process process)
        {
            Dictionary<string, string> results = new Dictionary<string, string>();

            foreach (Activity activity in process.Activities)
            {
                if (activity.DestinationRule != null)
                {
                    Dictionary<string, string> dictionarySingle = activity.DestinationRule.GetRoles();
                    foreach (string key in dictionarySingle.Keys)
                    {
                        // When two activities report the same role name, the first activity in
                        // process order wins and later data for that name is dropped. For example,
                        // if both A1 and A2 report "Managers", the value from A1 is kept.
                        if (!results.ContainsKey(key))
                        {
                            results.Add(key, dictionarySingle[key]);
                        }
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Returns the whole document as a single XML string.
        /// </summary>
        public string Content
        {
            get { return exportDocument.OuterXml; }
        }

        /// <summary>
        /// Runs the export in a fixed order. Initialize, then AddProcess, which sets the process
        /// guid and emits Proc, then the compressed process file, destination queues, root
        /// attributes, references, extender outputs, and last the relocation of References. Process
        /// must be set beforehand. The method always returns true once it completes.
        /// </summary>
        public bool Execute()
        {
            this.Initialize();
            AddProcess(exportDocument.DocumentElement, Process);
            // The compressed process definition is packaged like any other assembly. If the file
            // is missing or the name is null, CreateAssembly adds nothing.
            CreateAssembly(this.CompressedFileName);

            Dictionary<string, string> roles = GetRolesForProcess(Process);

            // Each distinct role becomes a DestQueue element with its stored data and Dynamic set
            // to False.
            if (this.DeploymentPackage != null)
            {
                foreach (KeyValuePair<string, string> pair in roles)
                {
                    XmlElement xmldest = CreateElement(destinationQueuesNode, "DestQueue");
                    CreateAttribute(xmldest, "Name", pair.Key);
                    CreateAttribute(xmldest, "Data", pair.Value);
                    CreateAttribute(xmldest, "Dynamic", "False");
                }
            }

            // Name and Desc come from the deployment package's label. They are appended to the
            // root after Proc has already been built.
            XmlAttribute attribute = exportDocument.CreateAttribute("Name");
            attribute.Value = DeploymentPackage.DeploymentLabelName;
            exportDocument.DocumentElement.Attributes.Append(attribute);

            attribute = exportDocument.CreateAttribute("Desc");
            attribute.Value = DeploymentPackage.DeploymentLabelDescription;
            exportDocument.DocumentElement.Attributes.Append(attribute);

            // Root prefers the process-set folder name and falls back to the project name. When
            // Process.Project is null the attribute is still appended, with an empty value.
            attribute = exportDocument.CreateAttribute("Root");
            if (Process.Project != null)
            {
                if (!string.IsNullOrEmpty(Process.ProcSetFolderName))
                {
                    attribute.Value = Process.ProcSetFolderName;
                }
                else
                {
                    attribute.Value = Process.Project.Name;
                }
            }

            exportDocument.DocumentElement.Attributes.Append(attribute);

            #region Project References
            // Holds lower-cased reference names so that the same library named with different
            // casing is exported only once, across both project references and extender outputs.
            List<string> references = new List<string>();
            List<string> files = new List<string>();

            foreach (Framework.IReference item in _process.References)
            {
                string libName = item.Name.ToLower();

                if (!references.Contains(libName))
                {
                    references.Add(libName);
                    string path = item.Path;

                    // Relative reference paths are resolved against the project folder before the
                    // assembly name is read and the file is packaged. For example, "lib\a.dll"
                    // becomes the project folder plus "lib\a.dll".
                    if (!System.IO.Path.IsPathRooted(path))
                    {
                        path = Path.Combine(_process.Project.FolderPath, path);
                    }

                    // Always written as not in the global assembly cache. AddReference swaps the
                    // path for the assembly's full display name when it can read the file.
                    this.AddReference(item.Name, path, false);

                    // Only references marked to copy locally are packaged with the deployment. The
                    // others are recorded as references only.
                    if (item.CopyLocal)
                    {
                        CreateAssembly(path);
                        files.Add(libName);
                    }
                }
            }
            #endregion

            #region Extender Projects

            // Each extender project contributes its build output as both a reference and a
            // packaged assembly, and is deduplicated by file name without its extension against
            // the same set as project references.
            foreach (ISubProject item in Process.ExtenderProjects)
            {
                string libPath = item.OutputPath;
                string libName = System.IO.Path.GetFileNameWithoutExtension(libPath);

                if (!references.Contains(libName.ToLower()))
                {

                    references.Add(libName.ToLower());

                    AddReference(libName, item.OutputPath, false);
                    CreateAssembly(item.OutputPath);
                    files.Add(libName.ToLower());

                    string debugType = item.GetProperty("DebugType");

                    // The debug symbols file is packaged only when the project's DebugType is full
                    // or pdbonly (compared without regard to case) and a .pdb with the same base
                    // name sits next to the output.
                    if ((string.Compare(debugType, "full", StringComparison.CurrentCultureIgnoreCase) == 0) ||
                        (string.Compare(debugType, "pdbonly", StringComparison.CurrentCultureIgnoreCase) == 0))
                    {
                        string pdbFile = System.IO.Path.ChangeExtension(libPath, "pdb");
                        if (System.IO.File.Exists(pdbFile))
                        {
                            CreateAssembly(pdbFile);
                            files.Add(System.IO.Path.GetFileName(pdbFile).ToLower());
                        }
                    }
                }
            }
            #endregion

            // Moves the collected references into Proc, after a new empty Imports element, and
            // detaches the root-level References node. SelectSingleNode finds the Proc element
            // that AddProcess created as a direct child of the root.
            XmlNode procNode = exportDocument.DocumentElement.SelectSingleNode("Proc");
            XmlNode references2 = referencesNode.CloneNode(true);
            XmlNode imports = CreateElement(procNode, "Imports");
            procNode.AppendChild(references2);
            exportDocument.DocumentElement.RemoveChild(referencesNode);

            // An empty StringTables element is appended last, after Proc.
            CreateElement(exportDocument.DocumentElement, "StringTables");

            return true;
        }

        /// <summary>
        /// If the path names an existing file, FullName holds the assembly's display name (name,
        /// version, culture, public key token). Otherwise the string passed in is kept. Any failure
        /// while reading the assembly, such as a file that is not a .NET assembly, is swallowed, so
        /// the raw path is written instead.
        /// </summary>
        private void AddReference(string name, string fullName, bool gac)
        {
            XmlElement xmlReference = CreateElement(referencesNode, "Reference");
            CreateAttribute(xmlReference, "Name", name);

            try
            {
                if (File.Exists(fullName))
                {
                    fullName = AssemblyName.GetAssemblyName(fullName).FullName;
                }
            }
            catch
            {
            }

            CreateAttribute(xmlReference, "FullName", fullName);
            CreateAttribute(xmlReference, "GlobalAssemblyCache", gac ? "True" : "False");
        }

        /// <summary>
        /// Emits one Layer element that records its parent layer's name (empty for a root layer)
        /// and one LayerEntry per executable item that has an extender.
        /// </summary>
        private XmlNode CreateLayer(XmlNode exportLayers, ExecutionLayer layer, Guid guid)
        {
            XmlElement xmlLayer = CreateElement(exportLayers, "Layer");
            CreateAttribute(xmlLayer, "Name", layer.Name);
            CreateAttribute(xmlLayer, "ProcGuid", guid.ToString("N"));

            if (layer.BaseLayer != null)
            {
                CreateAttribute(xmlLayer, "Parent", layer.BaseLayer.Name);
            }
            else
            {
                CreateAttribute(xmlLayer, "Parent", string.Empty);
            }

            CreateAttribute(xmlLayer, "Descr", layer.Description);
            CreateAttribute(xmlLayer, "MetaData", layer.MetaData);

            // Create  LayerEntries element for Layer
            XmlElement xmlLayerEntries = CreateElement(xmlLayer, "LayerEntries");

            foreach (ExecutableItem execItem in layer.ExecutableItems)
            {
                if (execItem.Extender != null)
                {
                    // Uses the same rule as GetExtenderGuid: extenders that need compilation are
                    // left out when they have no code files, so a layer can end up with an empty
                    // LayerEntries element.
                    if (!execItem.Extender.RequireCompilation || execItem.Extender.CodeFiles.Count != 0)
                    {
                        XmlElement xmlLayerEntry = CreateElement(xmlLayerEntries, "LayerEntry");
                        CreateAttribute(xmlLayerEntry, "Guid", execItem.Extender.Guid.ToString("N"));
                        CreateAttribute(xmlLayerEntry, "ExtenderName", ((IExtender)execItem.Extender).Name);
                        CreateAttribute(xmlLayerEntry, "ExtenderData", this.GetExtenderData(execItem.Extender));
                        CreateAttribute(xmlLayerEntry, "CredentialGuid", execItem.Extender.CredentialGuid.ToString("N"));

                        if (_revisionResult != null)
                        {
                            // Revision status for a layer entry is looked up by the extender guid
                            // in the same "N" format that is written to the Guid attribute.
                            RevisionStatus status = _revisionResult.GetExecutableItemRevisionStatus(execItem.Extender.Guid.ToString("N"));
                            CreateAttribute(xmlLayerEntry, "RevisionStatus", Enum.GetName(typeof(RevisionStatus), status));
                        }
                    }
                }
            }

            return xmlLayer;
        }


        /// <summary>
        /// Builds the Proc element and everything under it. Layers go to the root Layers node,
        /// while views, activities (with their events and fields), lines, process fields and
        /// working hours go under Proc, in that order.
        /// </summary>
        private void AddProcess(XmlNode exportProcesses, Process kprProcess)
        {
            // A guid already copied from RevisionResult is kept, so a revised export reuses the
            // deployed process identity. Otherwise a new one is generated on the first Execute and
            // kept for later calls on the same instance.
            if (_processGuid.Equals(Guid.Empty))
            {
                _processGuid = Guid.NewGuid();
            }

            XmlElement xmlProcess = this.CreateProcess(exportProcesses, kprProcess);

            foreach (ExecutionLayer layer in kprProcess.ExecutionLayers)
            {
                // Ignore layers with no entries.
                if (layer.ExecutableItems.Count != 0)
                {
                    this.CreateLayer(this.layersNode, layer, this._processGuid);
                }
            }

            XmlElement xmlViews = CreateElement(xmlProcess, "Views");
            // DefaultView is the current view's name, or else the first view's name. When there
            // are no views at all, the attribute is omitted.
            if (kprProcess.CurrentView != null)
            {
                CreateAttribute(xmlProcess, "DefaultView", kprProcess.CurrentView.Name);
            }
            else
            {
                if (kprProcess.Views.Count > 0)
                {
                    CreateAttribute(xmlProcess, "DefaultView", kprProcess.Views[0].Name);
                }
            }

            foreach (View file in kprProcess.Views)
            {
                this.CreateView(xmlViews, file);
            }

            XmlElement xmlActivities = CreateElement(xmlProcess, "Activities");
            foreach (Activity activity in kprProcess.Activities)
            {
                // Each Act element receives its Events, then its DataFields and XmlFields, after
                // CreateActivity has already added Escalations and Outcomes.
                XmlElement xmlActivity = this.CreateActivity(xmlActivities, activity);

                XmlElement xmlEvents = CreateElement(xmlActivity, "Events");
                foreach (Event kprEvent in activity.Events)
                {
                    this.CreateEvent(xmlEvents, kprEvent);
                }

                this.CreateFields(xmlActivity, activity);
            }

            XmlElement xmlLines = CreateElement(xmlProcess, "Lines");
            foreach (Line kprLine in kprProcess.Lines)
            {
                this.CreateLine(xmlLines, kprLine);
            }

            this.CreateFields(xmlProcess, kprProcess);
            this.CreateWorkingHours(xmlProcess, kprProcess.WorkingHours);


        }

        /// <summary>
        /// Records a view's name together with its layout name as the File attribute.
        /// </summary>
        internal XmlElement CreateView(XmlNode viewsNode, View view)
        {
            XmlElement viewNode = CreateElement(viewsNode, "View");

            CreateAttribute(viewNode, "Name", view.Name);
            CreateAttribute(viewNode, "File", view.LayoutName);

            return viewNode;
        }

        /// <summary>
        /// A WorkingHours element is always written. Its week days and exception days are filled in
        /// only when settings are present and do not defer to the parent, and otherwise the element
        /// is left empty.
        /// </summary>
        private XmlElement CreateWorkingHours(XmlNode exportParent, IWorkingHours kprWorkingHours)
        {
            XmlElement xmlWorkingHours = CreateElement(exportParent, "WorkingHours");
            if (kprWorkingHours != null && !kprWorkingHours.UseParentSettings)
            {
                XmlElement xmlWeekDays = CreateElement(xmlWorkingHours, "WeekDays");

                this.CreateWeekday(xmlWeekDays, "Sunday", kprWorkingHours.Sunday);
                this.CreateWeekday(xmlWeekDays, "Monday", kprWorkingHours.Monday);
                this.CreateWeekday(xmlWeekDays, "Tuesday", kprWorkingHours.Tuesday);
                this.CreateWeekday(xmlWeekDays, "Wednesday", kprWorkingHours.Wednesday);
                this.CreateWeekday(xmlWeekDays, "Thursday", kprWorkingHours.Thursday);
                this.CreateWeekday(xmlWeekDays, "Friday", kprWorkingHours.Friday);
                this.CreateWeekday(xmlWeekDays, "Saturday", kprWorkingHours.Saturday);

                XmlElement xmlExceptionDays = CreateElement(xmlWorkingHours, "ExcepDays");
                // Disabled exception days are skipped, so ExcepDays may be empty.
                foreach (ExceptionDay kprExceptionDay in kprWorkingHours.ExceptionDays)
                {
                    if (kprExceptionDay.Enabled)
                    {
                        this.CreateExceptionDay(xmlExceptionDays, kprExceptionDay);
                    }

                }
            }
            return xmlWorkingHours;

        }

        /// <summary>
        /// Writes the month, day and start and finish times of an exception day as plain integer
        /// strings.
        /// </summary>
        private XmlElement CreateExceptionDay(XmlNode exportExceptionDays, ExceptionDay kprExceptionDay)
        {
            XmlElement xmlExceptionDay = CreateElement(exportExceptionDays, "Excepday");
            CreateAttribute(xmlExceptionDay, "Month", kprExceptionDay.Month.ToString());
            CreateAttribute(xmlExceptionDay, "Day", kprExceptionDay.Day.ToString());
            CreateAttribute(xmlExceptionDay, "StartHour", kprExceptionDay.FromHour.ToString());
            CreateAttribute(xmlExceptionDay, "StartMinute", kprExceptionDay.FromMinute.ToString());
            CreateAttribute(xmlExceptionDay, "FinishHour", kprExceptionDay.ToHour.ToString());
            CreateAttribute(xmlExceptionDay, "FinishMinute", kprExceptionDay.ToMinute.ToString());
            return xmlExceptionDay;
        }

        /// <summary>
        /// Writes one week day, with the day's number from GetWeekDay and its start and finish
        /// times.
        /// </summary>
        private XmlElement CreateWeekday(XmlNode exportWeekDays, string dayName, WeekDay kprWeekDay)
        {
            XmlElement xmlWeekDay = CreateElement(exportWeekDays, "WeekDay");
            CreateAttribute(xmlWeekDay, "Day", this.GetWeekDay(dayName));
            CreateAttribute(xmlWeekDay, "StartHour", kprWeekDay.FromHour.ToString());
            CreateAttribute(xmlWeekDay, "StartMinute", kprWeekDay.FromMinute.ToString());
            CreateAttribute(xmlWeekDay, "FinishHour", kprWeekDay.ToHour.ToString());
            CreateAttribute(xmlWeekDay, "FinishMinute", kprWeekDay.ToMinute.ToString());
            return xmlWeekDay;
        }

        /// <summary>
        /// Maps English day names to the numbers 0 (Sunday) through 6 (Saturday), the same
        /// numbering as System.DayOfWeek. Any other name gives an empty string.
        /// </summary>
        private string GetWeekDay(string dayName)
        {
            switch (dayName)
            {
                case "Monday":
                    return "1";
                case "Tuesday":
                    return "2";
                case "Wednesday":
                    return "3";
                case "Thursday":
                    return "4";
                case "Friday":
                    return "5";
                case "Saturday":
                    return "6";
                case "Sunday":
                    return "0";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Reads ConfigurationNameAttribute from the view's runtime type, without inherited
        /// attributes, and returns its Name. Returns null when the attribute is missing.
        /// </summary>
        private string GetConfigurationName(SourceCode.Framework.View view)
        {
            object[] cnAttributes = view.GetType().GetCustomAttributes(typeof(ConfigurationNameAttribute), false);
            ConfigurationNameAttribute cn = null;
            if (cnAttributes.Length>0)
            {
                cn = cnAttributes[0] as ConfigurationNameAttribute;
            }
            
            if (cn != null)
            {
                return cn.Name;
            }
            return null;
        }

        /// <summary>
        /// Writes a Line element with its endpoints, rules and revision status. When a process view
        /// with activity layout data exists and the line has a finish activity, it also computes
        /// the geometry: a line type, a midpoint, the coordinates and the label's rectangle and
        /// offset. In every other case it writes empty label defaults.
        /// </summary>
        internal XmlElement CreateLine(XmlNode exportLines, Line kprLine)
        {
            XmlElement xmlLine = CreateElement(exportLines, "Line");
            CreateAttribute(xmlLine, "Name", kprLine.Name);
            CreateAttribute(xmlLine, "Descr", kprLine.Description);
            CreateAttribute(xmlLine, "MetaData", kprLine.MetaData);
            CreateAttribute(xmlLine, "Start", kprLine.StartActivity.Name);
            // A line without a finish activity gets an empty Finish attribute. It also skips the
            // geometry branch below, because that branch needs the target's layout.
            if (kprLine.FinishActivity != null)
            {
                CreateAttribute(xmlLine, "Finish", kprLine.FinishActivity.Name);
            }
            else
            {
                CreateAttribute(xmlLine, "Finish", string.Empty);
            }

            if (kprLine.Outcome != null)
            {
                CreateAttribute(xmlLine, "Outcome", kprLine.Outcome.Name);
            }

            // Rule and exception attributes are left out entirely when GetExtenderGuid returns an
            // empty string.
            CreateExtenderAttribute(xmlLine, "LineRule", this.GetExtenderGuid(kprLine.LineRule));
            CreateExtenderAttribute(xmlLine, "Exception", this.GetExtenderGuid(kprLine.Exception));

            if (_revisionResult != null)
            {
                RevisionStatus status = _revisionResult.GetLineRevisionStatus(kprLine.Name);
                CreateAttribute(xmlLine, "RevisionStatus", Enum.GetName(typeof(RevisionStatus), status));
            }

            // Makes sure the cached process view is loaded before its layout data is used.
            GetProcessView();

            if (_procView != null)
            {
                if (_procView.ActivitiesLayoutData.Count > 0 && kprLine.FinishActivity != null)
                {
                    ProcessViewLineLayoutData kprProcLayoutData = _procView.LineLayoutData(kprLine);
                    // Layout data is keyed by the activity guid in "B" format (with braces and
                    // hyphens). Both endpoints must have an entry for this lookup to find them.
                    ProcessViewActivityLayoutData kprProSourceLayoutData = _procView.ActivitiesLayoutData[kprLine.StartActivity.Guid.ToString("B")];
                    ProcessViewActivityLayoutData kprProTargetLayoutData = _procView.ActivitiesLayoutData[kprLine.FinishActivity.Guid.ToString("B")];

                    CreateAttribute(xmlLine, "Lbl", kprProcLayoutData.Label);

                    // The label is placed 12 units to the right of the midpoint when no explicit
                    // label location is stored.
                    int offsetLabelX = 12;
                    // Absolute endpoints are the activity's location plus the line's offset from
                    // it. For example, a source at (100,50) with start offset (40,80) gives from =
                    // (140,130), and a target at (100,250) with end offset (40,0) gives to =
                    // (140,250).
                    int fromX = kprProcLayoutData.StartOffsetMaximized.X + kprProSourceLayoutData.Location.X;
                    int fromY = kprProcLayoutData.StartOffsetMaximized.Y + kprProSourceLayoutData.Location.Y;
                    int toX = kprProcLayoutData.EndOffsetMaximized.X + kprProTargetLayoutData.Location.X;
                    int toY = kprProcLayoutData.EndOffsetMaximized.Y + kprProTargetLayoutData.Location.Y;

                    int lineType = -1;
                    Size labelSize;
                    // Measures the label in 8-point Arial on a scratch bitmap to get its width and
                    // height. The Graphics and the bitmap are disposed afterwards.
                    using (Bitmap bmp = new Bitmap(50, 50))
                    {
                        using (Graphics grp = Graphics.FromImage(bmp))
                        {
                            labelSize = grp.MeasureString(kprProcLayoutData.Label, new Font("Arial", 8)).ToSize();
                        }
                    }

                    // Chooses the line type code from the start and end directions. Straight
                    // vertical pairs give 1 and straight horizontal pairs give 0. The cornered
                    // cases depend on whether the line loops back to its own activity and, for
                    // Left or Right to Down, on the endpoint positions. Any combination not listed
                    // keeps -1.
                    if (kprProcLayoutData.StartDirectionMaximized == ProcessViewLineDirections.Down && kprProcLayoutData.EndDirectionMaximized == ProcessViewLineDirections.Up ||
                        kprProcLayoutData.StartDirectionMaximized == ProcessViewLineDirections.Up && kprProcLayoutData.EndDirectionMaximized == ProcessViewLineDirections.Down)
                    {
                        lineType = 1;
                    }
                    else if (kprProcLayoutData.StartDirectionMaximized == ProcessViewLineDirections.Left && kprProcLayoutData.EndDirectionMaximized == ProcessViewLineDirections.Right ||
                             kprProcLayoutData.StartDirectionMaximized == ProcessViewLineDirections.Right && kprProcLayoutData.EndDirectionMaximized == ProcessViewLineDirections.Left)
                    {
                        lineType = 0;
                    }
                    else if (kprProcLayoutData.StartDirectionMaximized == ProcessViewLineDirections.Up && kprProcLayoutData.EndDirectionMaximized == ProcessViewLineDirections.Left ||
                             kprProcLayoutData.StartDirectionMaximized == ProcessViewLineDirections.Down && kprProcLayoutData.EndDirectionMaximized == ProcessViewLineDirections.Left)
                    {
                        if (kprLine.StartActivity == kprLine.FinishActivity)
                            lineType = 3;
                        else
                            lineType = 4;
                    }
                    else if (kprProcLayoutData.StartDirectionMaximized == ProcessViewLineDirections.Up && kprProcLayoutData.EndDirectionMaximized == ProcessViewLineDirections.Right ||
                             kprProcLayoutData.StartDirectionMaximized == ProcessViewLineDirections.Down && kprProcLayoutData.EndDirectionMaximized == ProcessViewLineDirections.Right)
                    {
                        if (kprLine.StartActivity == kprLine.FinishActivity)
                            lineType = 3;
                        else
                            lineType = 4;
                    }
                    else if (kprProcLayoutData.StartDirectionMaximized == ProcessViewLineDirections.Left && kprProcLayoutData.EndDirectionMaximized == ProcessViewLineDirections.Up ||
                             kprProcLayoutData.StartDirectionMaximized == ProcessViewLineDirections.Right && kprProcLayoutData.EndDirectionMaximized == ProcessViewLineDirections.Up)
                    {
                        if (kprLine.StartActivity == kprLine.FinishActivity)
                            lineType = 2;
                        else
                            lineType = 5;
                    }
                    else if (kprProcLayoutData.StartDirectionMaximized == ProcessViewLineDirections.Left && kprProcLayoutData.EndDirectionMaximized == ProcessViewLineDirections.Down)
                    {
                        // For Left to Down, a target below the start or to its left gives type 5.
                        // Otherwise a self-loop gives 2 and anything else gives 3. For example,
                        // from (140,130) to (300,250) has fromY < toY, so the type is 5.
                        if (fromY < toY || fromX > toX)
                            lineType = 5;
                        else if (kprLine.StartActivity == kprLine.FinishActivity)
                            lineType = 2;
                        else
                            lineType = 3;
                    }
                    else if (kprProcLayoutData.StartDirectionMaximized == ProcessViewLineDirections.Right && kprProcLayoutData.EndDirectionMaximized == ProcessViewLineDirections.Down)
                    {
                        // Mirrors the Left to Down case, but a target to the right (fromX < toX)
                        // selects type 5.
                        if (fromY < toY || fromX < toX)
                            lineType = 5;
                        else if (kprLine.StartActivity == kprLine.FinishActivity)
                            lineType = 2;
                        else
                            lineType = 3;
                    }
                    else if (kprProcLayoutData.StartDirectionMaximized == ProcessViewLineDirections.Down && kprProcLayoutData.EndDirectionMaximized == ProcessViewLineDirections.Down ||
                             kprProcLayoutData.StartDirectionMaximized == ProcessViewLineDirections.Up && kprProcLayoutData.EndDirectionMaximized == ProcessViewLineDirections.Up)
                    {
                        lineType = 3;
                    }
                    else if (kprProcLayoutData.StartDirectionMaximized == ProcessViewLineDirections.Left && kprProcLayoutData.EndDirectionMaximized == ProcessViewLineDirections.Left ||
                             kprProcLayoutData.StartDirectionMaximized == ProcessViewLineDirections.Right && kprProcLayoutData.EndDirectionMaximized == ProcessViewLineDirections.Right)
                    {
                        lineType = 2;
                    }

                    CreateAttribute(xmlLine, "Type", lineType.ToString());

                    // The midpoint uses integer division, which truncates. With from (140,130) and
                    // to (140,250), x = 140 + 0/2 = 140 and y = 130 + 120/2 = 190.
                    int x = fromX + (toX - fromX) / 2;
                    int y = fromY + (toY - fromY) / 2;

                    string lblRect = string.Empty, lblOffset = string.Empty;
                    // With no stored label location, the label rectangle starts 12 units right of
                    // the midpoint and is raised by half its height plus 3. For a 30x12 label at
                    // midpoint (140,190) this gives "152,181,30,12", with offset xo = 0 + 12 = 12
                    // and yo = 60 + 6 + 3 = 69 from the start point.
                    if (kprProcLayoutData.LabelLocation.IsEmpty)
                    {
                        lblRect = string.Format("{0},{1},{2},{3}", x + offsetLabelX, y - labelSize.Height / 2 - 3, labelSize.Width, labelSize.Height);

                        int xo = x - fromX + offsetLabelX;
                        int yo = y - fromY + labelSize.Height / 2 + 3;

                        lblOffset = xo + "," + yo;
                    }
                    else
                    {
                        // A stored label location is used as is for the rectangle. The offset is
                        // measured from the start point, with half the label height plus 3 added
                        // to y.
                        lblRect = string.Format("{0},{1},{2},{3}", kprProcLayoutData.LabelLocation.X, kprProcLayoutData.LabelLocation.Y, labelSize.Width, labelSize.Height);

                        int xo = kprProcLayoutData.LabelLocation.X - fromX;
                        int yo = kprProcLayoutData.LabelLocation.Y - fromY + labelSize.Height / 2 + 3;

                        lblOffset = xo + "," + yo;
                    }

                    CreateAttribute(xmlLine, "LblRect", lblRect);
                    CreateAttribute(xmlLine, "LblOffset", lblOffset);

                    // Coordinates lists the start point, the midpoint and the end point as six
                    // comma-separated integers, for example "140,130,140,190,140,250".
                    CreateAttribute(xmlLine, "Coordinates", string.Format("{0},{1},{2},{3},{4},{5}", fromX, fromY, x, y, toX, toY));

                    // Orientation flags: vertical directions write "1" and horizontal ones write
                    // "0". A direction value outside these four writes no attribute.
                    switch (kprProcLayoutData.StartDirectionMaximized)
                    {
                        case ProcessViewLineDirections.Up:
                        case ProcessViewLineDirections.Down:
                            CreateAttribute(xmlLine, "LblStartOr", "1");
                            break;
                        case ProcessViewLineDirections.Left:
                        case ProcessViewLineDirections.Right:
                            CreateAttribute(xmlLine, "LblStartOr", "0");
                            break;
                    }
                    switch (kprProcLayoutData.EndDirectionMaximized)
                    {
                        case ProcessViewLineDirections.Up:
                        case ProcessViewLineDirections.Down:
                            CreateAttribute(xmlLine, "LblFinishOr", "1");
                            break;
                        case ProcessViewLineDirections.Left:
                        case ProcessViewLineDirections.Right:
                            CreateAttribute(xmlLine, "LblFinishOr", "0");
                            break;
                    }

                    CreateAttribute(xmlLine, "LblStart", "True");
                    CreateAttribute(xmlLine, "LblPos", "True");
                }
                else
                {
                    // A view without activity layout data, or a line without a finish activity,
                    // gets an empty label, a zero rectangle and offset, and LblPos False.
                    CreateAttribute(xmlLine, "Lbl", string.Empty);
                    CreateAttribute(xmlLine, "LblRect", "0,0,0,0");
                    CreateAttribute(xmlLine, "LblOffset", "0,0");
                    CreateAttribute(xmlLine, "LblStart", "True");
                    CreateAttribute(xmlLine, "LblPos", "False");
                }
            }
            else
            {
                // Same defaults as above, used when no process view was found.
                CreateAttribute(xmlLine, "Lbl", string.Empty);
                CreateAttribute(xmlLine, "LblRect", "0,0,0,0");
                CreateAttribute(xmlLine, "LblOffset", "0,0");
                CreateAttribute(xmlLine, "LblStart", "True");
                CreateAttribute(xmlLine, "LblPos", "False");
            }

            return xmlLine;
        }

        /// <summary>
        /// Emits the Proc element with the process metadata and its escalations. The Guid attribute
        /// is the export guid (_processGuid in "N" format), while DesignGuid is the design-time
        /// guid in default hyphenated format. DeploymentPackage must be set, because StringTable
        /// reads its selected environment.
        /// </summary>
        internal XmlElement CreateProcess(XmlNode exportNode, Process kprProcess)
        {
            XmlElement xmlProcess = CreateElement(exportNode, "Proc");
            CreateAttribute(xmlProcess, "StartActivity", kprProcess.StartActivity.Name);
            CreateAttribute(xmlProcess, "DefaultLayer", kprProcess.DefaultExecutionLayer.Name);
            CreateAttribute(xmlProcess, "Name", kprProcess.Name);
            CreateAttribute(xmlProcess, "Folder", kprProcess.ProcSetFolderName);
            CreateAttribute(xmlProcess, "CategoryPath", kprProcess.CategoryPath);
            CreateAttribute(xmlProcess, "DeployToCategory", kprProcess.DeployToCategory.ToString());
            CreateAttribute(xmlProcess, "Guid", this._processGuid.ToString("N"));
            CreateAttribute(xmlProcess, "DesignGuid", kprProcess.Guid.ToString());
            CreateAttribute(xmlProcess, "Descr", kprProcess.Description);
            CreateAttribute(xmlProcess, "MetaData", kprProcess.MetaData);
            CreateAttribute(xmlProcess, "Priority", kprProcess.Priority.ToString());
            // Expected durations are multiplied by 60 before writing, so 5 is exported as 300.
            // Activities and events do the same.
            CreateAttribute(xmlProcess, "ExpectedDuration", (kprProcess.ExpectedDuration * 60).ToString());
            CreateAttribute(xmlProcess, "BusinessOwner", kprProcess.BusinessOwner);
            CreateAttribute(xmlProcess, "TechnicalOwner", kprProcess.TechnicalOwner);
            CreateExtenderAttribute(xmlProcess, "StartRule", this.GetExtenderGuid(kprProcess.StartRule));
            CreateExtenderAttribute(xmlProcess, "FinishRule", this.GetExtenderGuid(kprProcess.FinishRule));
            CreateExtenderAttribute(xmlProcess, "Exception", this.GetExtenderGuid(kprProcess.Exception));
            // Any default language other than C# is written as VB.
            CreateAttribute(xmlProcess, "Language", kprProcess.DefaultLanguage == SupportedLanguages.CSharp ? "CSharp" : "VB");
            CreateAttribute(xmlProcess, "StringTable", DeploymentPackage.SelectedEnvironment);
            CreateAttribute(xmlProcess, "ProcDef", kprProcess.CompressionFileName);
            // Written from the DefaultVersion property as "True" or "False".
            CreateAttribute(xmlProcess, "DefaultVersion", _defaultVersion.ToString());

            // UpdateMode is "True" exactly when a revision result is attached, and only then does
            // the process get a RevisionStatus.
            if (_revisionResult != null)
            {
                RevisionStatus status = _revisionResult.GetProcessRevisionItemStatus();
                CreateAttribute(xmlProcess, "RevisionStatus", Enum.GetName(typeof(RevisionStatus), status));
                CreateAttribute(xmlProcess, "UpdateMode", true.ToString());
            }
            else
            {
                CreateAttribute(xmlProcess, "UpdateMode", false.ToString());
            }

            XmlNode xmlEscalations = CreateElement(xmlProcess, "Escalations");
            foreach (Escalation kprEscalation in kprProcess.Escalations)
            {
                this.CreateEscalation(xmlEscalations, kprEscalation);
            }

            return xmlProcess;
        }

        /// <summary>
        /// Returns the extender's guid in "N" format (32 hex digits, no hyphens), or an empty
        /// string when there is no item or extender, or when the extender needs compilation but has
        /// no code files. The empty result makes CreateExtenderAttribute leave the attribute out.
        /// </summary>
        private string GetExtenderGuid(ExecutableItem kprParent)
        {
            if (kprParent != null && kprParent.Extender != null)
            {
                if (!kprParent.Extender.RequireCompilation || kprParent.Extender.CodeFiles.Count > 0)
                {
                    return kprParent.Extender.Guid.ToString("N");
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the extender's runtime data, or an empty string when the extender is null or the
        /// data is only whitespace.
        /// </summary>
        private string GetExtenderData(IExtender kprExtender)
        {
            if (kprExtender != null)
            {
                string data = kprExtender.GetRuntimeData();
                if (!string.IsNullOrEmpty(data.Trim()))
                {
                    return data;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Writes an Event element with its rules, optional revision status, Actions and
        /// Escalations. The event's revision status is looked up by event name and activity name
        /// together.
        /// </summary>
        private XmlElement CreateEvent(XmlNode exportEvents, Event kprEvent)
        {
            XmlElement xmlEvent = CreateElement(exportEvents, "Event");
            CreateAttribute(xmlEvent, "Name", kprEvent.Name);
            CreateAttribute(xmlEvent, "Descr", kprEvent.Description);
            CreateAttribute(xmlEvent, "MetaData", kprEvent.MetaData);
            CreateAttribute(xmlEvent, "Priority", kprEvent.Priority.ToString());
            CreateAttribute(xmlEvent, "ExpectedDuration", (kprEvent.ExpectedDuration * 60).ToString());
            CreateAttribute(xmlEvent, "Type", this.GetEventType(kprEvent.Type));
            CreateAttribute(xmlEvent, "UseTran", kprEvent.Transaction.ToString());
            CreateExtenderAttribute(xmlEvent, "Code", this.GetExtenderGuid(kprEvent.EventItem));
            CreateExtenderAttribute(xmlEvent, "Exception", this.GetExtenderGuid(kprEvent.Exception));
            CreateExtenderAttribute(xmlEvent, "SucRule", this.GetExtenderGuid(kprEvent.SucceedingRule));

            if (_revisionResult != null)
            {
                RevisionStatus status = _revisionResult.GetEventRevisionStatus(kprEvent.Name, kprEvent.Activity.Name);
                CreateAttribute(xmlEvent, "RevisionStatus", Enum.GetName(typeof(RevisionStatus), status));
            }

            XmlElement xmlActions = CreateElement(xmlEvent, "Actions");
            foreach (EventAction kprAction in kprEvent.Actions)
            {
                this.CreateAction(xmlActions, kprAction);
            }

            XmlElement xmlEscalations = CreateElement(xmlEvent, "Escalations");
            foreach (Escalation kprEscalation in kprEvent.Escalations)
            {
                this.CreateEscalation(xmlEscalations, kprEscalation);
            }

            return xmlEvent;
        }

        /// <summary>
        /// Writes an Outcome element with its name, description, metadata and display name.
        /// </summary>
        private void CreateOutcome(XmlNode exportOutcomes, Outcome kprOutcome)
        {
            XmlElement xmlEvent = CreateElement(exportOutcomes, "Outcome");
            CreateAttribute(xmlEvent, "Name", kprOutcome.Name);
            CreateAttribute(xmlEvent, "Descr", kprOutcome.Description);
            CreateAttribute(xmlEvent, "MetaData", kprOutcome.MetaData);
            CreateAttribute(xmlEvent, "DisplayName", kprOutcome.DisplayName);
        }

        /// <summary>
        /// An action's revision status is keyed by action, event and activity names together. Its
        /// Code attribute is added last and left out when there is no usable extender.
        /// </summary>
        private void CreateAction(XmlNode exportEvent, EventAction kprAction)
        {
            XmlElement xmlAction = CreateElement(exportEvent, "Action");
            CreateAttribute(xmlAction, "Name", kprAction.Name);
            CreateAttribute(xmlAction, "MetaData", kprAction.MetaData);
            CreateAttribute(xmlAction, "Batched", kprAction.BatchProcessed.ToString());

            if (_revisionResult != null)
            {
                RevisionStatus status = _revisionResult.GetActionRevisionStatus(kprAction.Name, kprAction.Event.Name, kprAction.Event.Activity.Name);
                CreateAttribute(xmlAction, "RevisionStatus", Enum.GetName(typeof(RevisionStatus), status));
            }

            this.CreateExtenderAttribute(xmlAction, "Code", this.GetExtenderGuid(kprAction.ActionItem));
        }

        /// <summary>
        /// Searches the process views only while the cache is empty, and stops at the first view
        /// whose configuration name equals "ProcessView" (ignoring case). Views without the
        /// attribute compare unequal to it. If the match is not a ProcessView, the cache stays null
        /// and the next call searches again.
        /// </summary>
        private void GetProcessView()
        {
            if (_procView == null)
            {
                foreach (View proenu in this.Process.Views)
                {
                    if (string.Compare(GetConfigurationName(proenu), "ProcessView", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        _procView = proenu as ProcessView;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Writes an Act element: its properties, rules, revision status and layout rectangle, then
        /// its Escalations and Outcomes. DisplayName goes through CreateExtenderAttribute, so it is
        /// left out when empty.
        /// </summary>
        internal XmlElement CreateActivity(XmlNode exportActivities, Activity kprActivity)
        {
            XmlElement xmlActivity = CreateElement(exportActivities, "Act");
            CreateAttribute(xmlActivity, "Name", kprActivity.Name);
            CreateAttribute(xmlActivity, "Descr", kprActivity.Description);
            CreateAttribute(xmlActivity, "MetaData", kprActivity.MetaData);
            CreateAttribute(xmlActivity, "Priority", kprActivity.Priority.ToString());
            CreateAttribute(xmlActivity, "ExpectedDuration", (kprActivity.ExpectedDuration * 60).ToString());
            CreateAttribute(xmlActivity, "Slots", kprActivity.Slots.ToString());
            CreateAttribute(xmlActivity, "UseTran", kprActivity.Transaction.ToString());

            if (_revisionResult != null)
            {
                RevisionStatus status = _revisionResult.GetActivityRevisionStatus(kprActivity.Name);
                CreateAttribute(xmlActivity, "RevisionStatus", Enum.GetName(typeof(RevisionStatus), status));
            }

            // Activity, event and data types are written as their enum value plus one, so an enum
            // value of 0 is exported as "1".
            CreateAttribute(xmlActivity, "Type", GetActivityType(kprActivity.Type));
            CreateExtenderAttribute(xmlActivity, "PrecRule", this.GetExtenderGuid(kprActivity.PrecedingRule));
            CreateExtenderAttribute(xmlActivity, "StartRule", this.GetExtenderGuid(kprActivity.StartRule));
            CreateExtenderAttribute(xmlActivity, "DestRule", this.GetExtenderGuid(kprActivity.DestinationRule));
            CreateExtenderAttribute(xmlActivity, "SucRule", this.GetExtenderGuid(kprActivity.SucceedingRule));
            CreateExtenderAttribute(xmlActivity, "FinishRule", this.GetExtenderGuid(kprActivity.FinishRule));
            CreateExtenderAttribute(xmlActivity, "Exception", this.GetExtenderGuid(kprActivity.Exception));
            CreateExtenderAttribute(xmlActivity, "DisplayName", kprActivity.DisplayName);

            GetProcessView();

            if (_procView != null)
            {
                if (_procView.ActivitiesLayoutData.Count > 0)
                {
                    // Rect is written as left, top, right, bottom. A location of (100,50) with a
                    // user size of 120x60 gives "100,50,220,110". Maximized reflects whether the
                    // event strip is open.
                    ProcessViewActivityLayoutData kprLayoutData = _procView.ActivitiesLayoutData[kprActivity.Guid.ToString("B")];

                    CreateAttribute(xmlActivity, "Rect", string.Format("{0},{1},{2},{3}", kprLayoutData.Location.X,
                                                                           kprLayoutData.Location.Y,
                                                                           kprLayoutData.Location.X + kprLayoutData.UserSize.Width,
                                                                           kprLayoutData.Location.Y + kprLayoutData.UserSize.Height));

                    CreateAttribute(xmlActivity, "Maximized", kprLayoutData.IsEventStripOpen.ToString());
                }
                else
                {
                    // Without layout data, or without a process view, the activity gets a zero
                    // rectangle and Maximized False.
                    CreateAttribute(xmlActivity, "Rect", "0,0,0,0");
                    CreateAttribute(xmlActivity, "Maximized", "False");
                }
            }
            else
            {
                CreateAttribute(xmlActivity, "Rect", "0,0,0,0");
                CreateAttribute(xmlActivity, "Maximized", "False");
            }

            XmlNode xmlEscalations = CreateElement(xmlActivity, "Escalations");
            foreach (Escalation kprEscalation in kprActivity.Escalations)
            {
                this.CreateEscalation(xmlEscalations, kprEscalation);
            }

            XmlElement xmlOutcomes = CreateElement(xmlActivity, "Outcomes");
            foreach (Outcome kprOutcome in kprActivity.Outcomes)
            {
                this.CreateOutcome(xmlOutcomes, kprOutcome);
            }

            return xmlActivity;
        }

        /// <summary>
        /// Writes an Escalation element. Its revision status lookup depends on where the escalation
        /// belongs: activity name, event and activity names, or none for the process. Any other
        /// parent records RevisionStatus None.
        /// </summary>
        private XmlElement CreateEscalation(XmlNode exportEscalations, Escalation kprEscalation)
        {
            XmlElement xmlEscalation = CreateElement(exportEscalations, "Escalation");
            CreateAttribute(xmlEscalation, "Name", kprEscalation.Name);
            CreateAttribute(xmlEscalation, "Descr", kprEscalation.Description);
            CreateAttribute(xmlEscalation, "MetaData", kprEscalation.MetaData);
            CreateExtenderAttribute(xmlEscalation, "Rule", this.GetExtenderGuid(kprEscalation.Rule));
            CreateExtenderAttribute(xmlEscalation, "Action", this.GetExtenderGuid(kprEscalation.Action));

            if (_revisionResult != null)
            {
                RevisionStatus status = RevisionStatus.None;
                if (kprEscalation.Parent is Activity)
                {
                    status = _revisionResult.GetEscalationRevisionStatus(kprEscalation.Name, ((Activity)kprEscalation.Parent).Name);
                }
                else if (kprEscalation.Parent is Event)
                {
                    status = _revisionResult.GetEscalationRevisionStatus(kprEscalation.Name, ((Event)kprEscalation.Parent).Name, ((Event)kprEscalation.Parent).Activity.Name);
                }
                else if (kprEscalation.Parent is Process)
                {
                    status = _revisionResult.GetEscalationRevisionStatus(kprEscalation.Name);
                }
                CreateAttribute(xmlEscalation, "RevisionStatus", Enum.GetName(typeof(RevisionStatus), status));
            }

            return xmlEscalation;
        }

        /// <summary>
        /// Overload for process-level fields. It always writes both a DataFields and an XmlFields
        /// element, even when they are empty.
        /// </summary>
        private void CreateFields(XmlNode exportParent, Process kprProcess)
        {
            this.CreateDataFields(exportParent, kprProcess.DataFields);
            this.CreateXmlFields(exportParent, kprProcess.XmlFields);
        }

        /// <summary>
        /// Overload for activity-level fields, with the same output shape as the process version.
        /// </summary>
        private void CreateFields(XmlNode exportParent, Activity kprActivity)
        {
            this.CreateDataFields(exportParent, kprActivity.DataFields);
            this.CreateXmlFields(exportParent, kprActivity.XmlFields);
        }

        /// <summary>
        /// Enumerates the collection as DataField items, so a member of any other type would fail
        /// the cast during the loop.
        /// </summary>
        private void CreateDataFields(XmlNode exportParent, IEnumerable dataFields)
        {
            XmlElement xmlDataFields = CreateElement(exportParent, "DataFields");
            foreach (DataField item in dataFields)
            {
                CreateDataField(xmlDataFields, item);
            }
        }

        private void CreateXmlFields(XmlNode exportParent, IEnumerable xmlFields)
        {
            XmlElement xmlXmlFields = CreateElement(exportParent, "XmlFields");
            foreach (XmlField item in xmlFields)
            {
                CreateXmlField(xmlXmlFields, item);
            }
        }

        /// <summary>
        /// Binary data fields always export an empty Value, and a null value also becomes empty.
        /// Other values are written with ToString. ActScope is added only when the field belongs to
        /// an activity.
        /// </summary>
        private void CreateDataField(XmlNode exportDataFields, DataField kprDataField)
        {
            XmlElement xmlDataField = CreateElement(exportDataFields, "DataField");
            CreateAttribute(xmlDataField, "Name", kprDataField.Name);
            if (kprDataField.Type == DataTypes.Binary)
            {
                CreateAttribute(xmlDataField, "Value", string.Empty);
            }
            else
                if (kprDataField.Value != null)
                {
                    CreateAttribute(xmlDataField, "Value", kprDataField.Value.ToString());
                }
                else
                {
                    CreateAttribute(xmlDataField, "Value", string.Empty);
                }

            CreateAttribute(xmlDataField, "Type", GetDataType(kprDataField.Type));
            CreateAttribute(xmlDataField, "MetaData", kprDataField.MetaData);
            CreateAttribute(xmlDataField, "Hidden", kprDataField.Hidden.ToString());
            CreateAttribute(xmlDataField, "Audit", kprDataField.Audit.ToString());
            CreateAttribute(xmlDataField, "OnDemand", kprDataField.OnDemand.ToString());
            CreateAttribute(xmlDataField, "Log", kprDataField.Log.ToString());
            CreateAttribute(xmlDataField, "Category", kprDataField.Category);

            // The status stays None unless a revision result exists. In that case activity fields
            // are looked up by field and activity name, and process fields by field name alone.
            RevisionStatus status = RevisionStatus.None;

            if (kprDataField.Parent is Activity)
            {
                CreateAttribute(xmlDataField, "ActScope", (kprDataField.Scope == FieldScope.Activity) ? "True" : "False");

                if (_revisionResult != null)
                {
                    status = _revisionResult.GetDataFieldRevisionStatus(kprDataField.Name, kprDataField.Parent.Name);
                }
            }
            else
            {
                if (_revisionResult != null)
                {
                    status = _revisionResult.GetDataFieldRevisionStatus(kprDataField.Name);
                }
            }

            if (_revisionResult != null)
            {
                CreateAttribute(xmlDataField, "RevisionStatus", Enum.GetName(typeof(RevisionStatus), status));
            }
        }

        /// <summary>
        /// Adds a file to the deployment package and records it as "Bin" joined with the file name.
        /// Files that do not exist and the runtime assemblies named in IsServerDllReference are
        /// skipped without error. DeploymentPackage must be set.
        /// </summary>
        private void CreateAssembly(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }

            if (IsServerDllReference(System.IO.Path.GetFileName(path)))
            {
                return;
            }

            this.DeploymentPackage.Dependencies.Add(new DeploymentPackageDependency(path));
            CreateElement(assembliesNode, "Assembly").InnerText = System.IO.Path.Combine("Bin", Path.GetFileName(path));
        }

        /// <summary>
        /// Writes an XmlField element. Unlike data fields, a null Value leaves the attribute out
        /// instead of writing it empty.
        /// </summary>
        private void CreateXmlField(XmlNode exportXmlFields, XmlField kprXmlField)
        {
            XmlElement xmlXmlField = CreateElement(exportXmlFields, "XmlField");
            CreateAttribute(xmlXmlField, "Name", kprXmlField.Name);
            CreateAttribute(xmlXmlField, "MetaData", kprXmlField.MetaData);
            CreateAttribute(xmlXmlField, "Schema", kprXmlField.SchemaURI);
            CreateAttribute(xmlXmlField, "Xsl", kprXmlField.XslDocument);
            CreateAttribute(xmlXmlField, "Hidden", kprXmlField.Hidden.ToString());
            CreateAttribute(xmlXmlField, "Audit", kprXmlField.Audit.ToString());
            CreateAttribute(xmlXmlField, "OnDemand", kprXmlField.OnDemand.ToString());

            if (kprXmlField.Value != null)
            {
                CreateAttribute(xmlXmlField, "Value", kprXmlField.Value);
            }

            CreateAttribute(xmlXmlField, "Category", kprXmlField.Category);

            RevisionStatus status = RevisionStatus.None;


            // Same scope and revision rules as CreateDataField: ActScope and the two-name lookup
            // apply only to fields owned by an activity.
            if (kprXmlField.Parent is Activity)
            {
                CreateAttribute(xmlXmlField, "ActScope", (kprXmlField.Scope == FieldScope.Activity) ? "True" : "False");

                if (_revisionResult != null)
                {
                    status = _revisionResult.GetXmlFieldRevisionStatus(kprXmlField.Name, kprXmlField.Parent.Name);
                }
            }
            else
            {
                if (_revisionResult != null)
                {
                    status = _revisionResult.GetXmlFieldRevisionStatus(kprXmlField.Name);
                }
            }

            if (_revisionResult != null)
            {
                CreateAttribute(xmlXmlField, "RevisionStatus", Enum.GetName(typeof(RevisionStatus), status));
            }
        }

        private string GetActivityType(ActivityTypes type)
        {
            return (((int)type) + 1).ToString();
        }

        private string GetEventType(EventTypes type)
        {
            return (((int)type) + 1).ToString();
        }

        private string GetDataType(DataTypes type)
        {
            return (((int)type) + 1).ToString();
        }


        /// <summary>
        /// Compares the lower-cased file name against a fixed list of assembly names, so "KO.DLL"
        /// matches "ko.dll". A matching file is never packaged, although it can still be written as
        /// a Reference.
        /// </summary>
        private bool IsServerDllReference(string assemblyName)
        {
            string newName = assemblyName.ToLower();
            switch (newName)
            {
                case "sourcecode.workflow.runtime.dll":
                case "sourcecode.workflow.runtime.interfaces.dll":
                case "sourcecode.workflow.runtime.extenders.dll":
                case "sourcecode.workflow.client.dll":
                case "sourcecode.workflow.common.dll":
                case "sourcecode.hostclientapi.dll":
                case "sourcecode.workflow.data.resolvers.dll":
                case "ko.dll":  
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Builds the attribute from the node's own document, so it works for any node, including
        /// the detached References copy. XmlAttributeCollection.Append replaces an existing
        /// attribute with the same name.
        /// </summary>
        private static void CreateAttribute(XmlNode node, string name, string val)
        {
            XmlAttribute attribute = node.OwnerDocument.CreateAttribute(name);
            node.Attributes.Append(attribute);
            attribute.Value = val;
        }

        /// <summary>
        /// Writes the attribute only when the value is not null or empty, so an unset rule is left
        /// out instead of written empty.
        /// </summary>
        private void CreateExtenderAttribute(XmlNode node, string name, string val)
        {
            if (!string.IsNullOrEmpty(val))
            {
                XmlAttribute attribute = exportDocument.CreateAttribute(name);
                node.Attributes.Append(attribute);
                attribute.Value = val;
            }
        }

        /// <summary>
        /// Creates the element in the parent's document and appends it as the parent's last child.
        /// The Create helpers rely on this to keep sibling elements in call order.
        /// </summary>
        private static XmlElement CreateElement(XmlNode parent, string name)
        {
            XmlElement element = parent.OwnerDocument.CreateElement(name);
            parent.AppendChild(element);
            return element;
        }


        #endregion

        #region Public properties

        /// <summary>
        /// Must be set before Execute: CreateProcess, CreateAssembly and the root Name and Desc
        /// attributes all read it.
        /// </summary>
        public Framework.Deployment.DeploymentPackage DeploymentPackage
        {
            get { return _deploymentPackage; }
            set { _deploymentPackage = value; }
        }

        /// <summary>
        /// Written as the DefaultVersion attribute of Proc.
        /// </summary>
        public bool DefaultVersion
        {
            get
            {
                return _defaultVersion;
            }
            set
            {
                _defaultVersion = value;
            }
        }

        /// <summary>
        /// Path of the compressed process file that Execute packages first. Relative paths resolve
        /// against the current directory in File.Exists.
        /// </summary>
        public string CompressedFileName
        {
            get { return _compressedFileName; }
            set { _compressedFileName = value; }
        }

        /// <summary>
        /// The process model to export. Execute and GetProcessView read it, so it must be set
        /// before Execute.
        /// </summary>
        public Process Process
        {
            get { return _process; }
            set { _process = value; }
        }

        /// <summary>
        /// Setting a non-null result also copies its process guid. It should therefore be set
        /// before Execute, so that AddProcess keeps that guid instead of generating one. Setting
        /// null leaves any existing guid in place.
        /// </summary>
        public SourceCode.Workflow.Authoring.Revision.RevisionResult RevisionResult
        {
            get { return _revisionResult; }
            set
            {
                _revisionResult = value; if (_revisionResult != null)
                {
                    _processGuid = _revisionResult.ProcessGuid;
                }
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// On the finalizer path the revision result is not disposed, because it may already have
        /// been finalized, and only the references are cleared.
        /// </summary>
        ~BuildExportFile()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes this instance in calls from finalizer or manually
        /// </summary>
        /// <param name="disposing">Disposing switch, true if called manually. Release managed resources as well as unmanaged here</param>
        /// <remarks>
        /// The disposing flag is used to indicate the caller of this method disposed of the object manually (true),
        /// or by the garbage collector's finalizer (false)
        /// </remarks>
        protected virtual void Dispose(bool disposing)
        {
            // Only a manual Dispose disposes the revision result. Both paths then drop every
            // reference, so Content and Execute cannot be used afterwards.
            if (disposing && this._revisionResult != null)
            {
                this._revisionResult.Dispose();
            }

            this._revisionResult = null;
            this._compressedFileName = null;
            this._deploymentPackage = null;
            this.exportDocument = null;
            this.referencesNode = null;
            this.layersNode = null;
            this.assembliesNode = null;
            this.destinationQueuesNode = null;
            this._process = null;
            this._procView = null;
        }

        /// <summary>
        /// Default IDisposable.Dispose implementation
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Take yourself off the finalization queue
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
