/*
 * Renders a configurable custom form control as one HTML element, and wires its properties, events
 * and script and style files to client-side behavior. The constructor feeds an XML property
 * definition into ControlProperties and into the file-name lists. GetAllScripts and GetAllStyles
 * resolve those file names against the repository's uploaded files into cached, scoped URLs.
 * During a page request, OnPreRender registers startup scripts that attach DOM event listeners and
 * push each populated property value into the client object. Render then writes the element with
 * its id, type and property-mapped attributes, followed by its children. PropertiesValues must be
 * assigned before OnPreRender, because that method iterates it without a null check.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Xml.Linq;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.SDK.CustomControls.Helpers;
using SourceCode.Forms.Controls.Web.SDK.Models;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Management;
using SI = SourceCode.Forms.Controls.Web.Shared.IControl;
using ControlTypeInfo = SourceCode.Forms.Management.ControlTypeInfo;
using Newtonsoft.Json;
using SourceCode.Forms.Client.Styling;
using SourceCode.Forms.Utilities;
using FileInfo = SourceCode.Forms.Management.FileInfo;

namespace SourceCode.Forms.Controls.Web.SDK.CustomControls
{
    /// <summary>
    /// Base server control for custom controls. It fixes ClientID and UniqueID to the plain ID, so
    /// the rendered id attribute matches the ID that the startup scripts look up.
    /// </summary>
    [ClientScript("SourceCode.Forms.Controls.Web.SDK.CustomControls.JS.CustomControlBehavior.js", Order = -1, Scope = ClientScriptAttribute.Scopes.Both)]
    public class CustomControlBase : Control, SI
    {
        /// <summary>
        /// Backing field for ControlRepository; left null until first use so that a default
        /// repository is created lazily.
        /// </summary>
        private ICustomControlRepository _controlRepository;

        /// <summary>
        /// Extra HTML attributes written after the property-mapped ones in RenderAttributes, with
        /// both key and value attribute-encoded.
        /// </summary>
        public AttributeCollection Attributes { get; set; } = new AttributeCollection(new StateBag(true));

        /// <summary>
        /// Free-form option bag that no method in this class reads.
        /// </summary>
        public IDictionary<string, object> Options { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// Script and style file names taken from the comma-separated values in PropertyDefinition;
        /// an empty entry is skipped when the files are resolved.
        /// </summary>
        public List<string> DesigntimeScriptFileNames { get; set; } = new List<string>();
        public List<string> DesigntimeStyleFileNames { get; set; } = new List<string>();
        public List<string> RuntimeStyleFileNames { get; set; } = new List<string>();
        public List<string> RuntimeScriptFileNames { get; set; } = new List<string>();
        /// <summary>
        /// Image file names parsed from PropertyDefinition; nothing in this class resolves them
        /// into URLs.
        /// </summary>
        public List<string> ImageFileNames { get; set; } = new List<string>();

        /// <summary>
        /// Property definitions keyed by Prop ID; when an ID is duplicated, the first definition is
        /// kept. OnPreRender and RenderAttributes look up PropertiesValues keys here and ignore
        /// keys that are not found.
        /// </summary>
        protected Dictionary<string, Models.Property> ControlProperties { get; set; } = new Dictionary<string, Models.Property>();
        /// <summary>
        /// Header assigned explicitly or created on demand by PageHeader; it takes precedence over
        /// Page.Header.
        /// </summary>
        private HtmlHead _header;

        /// <summary>
        /// Registers the shared behavior script under the same key for both runtime and design-time
        /// code paths, so every constructor chain includes it.
        /// </summary>
        public CustomControlBase()
        {
            CodePaths.Add("CustomControlBehavior.js", "SourceCode.Forms.Controls.Web.SDK.CustomControls.JS.CustomControlBehavior.js");
            DesignCodePaths.Add("CustomControlBehavior.js", "SourceCode.Forms.Controls.Web.SDK.CustomControls.JS.CustomControlBehavior.js");
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the behavior script is registered
        /// before the repository is stored. A null repository defers to the lazy default.
        /// </summary>
        public CustomControlBase(ICustomControlRepository customControlRepository = null)
            : this()
        {
            this.ControlRepository = customControlRepository;
        }

        public CustomControlBase(ControlTypeInfo controlType)
            : this(controlType, null)
        {
        }

        /// <summary>
        /// Name must be set before PropertyDefinition, because that setter ends in
        /// UpdateControlFiles, which looks up the control type and its files by Name through the
        /// repository.
        /// </summary>
        public CustomControlBase(ControlTypeInfo controlType, ICustomControlRepository customControlRepository = null)
            : this(customControlRepository)
        {
            this.ControlType = controlType;
            this.Name = controlType.Name;
            this.FriendlyName = controlType.DisplayName;
            this.PropertyDefinition = controlType.Properties;

            // Copies the type's declared events; OnPreRender adds Rendering and Rendered and
            // attaches a client listener for each entry.
            foreach (string ev in controlType.Events)
            {
                Events.Add(ev);
            }
        }

        public ICustomControlRepository ControlRepository
        {
            get
            {
                // Creates the default repository on first access, so a null passed to a
                // constructor or setter is replaced the next time it is read.
                if (this._controlRepository == null)
                {
                    this._controlRepository = new CustomControlRepository();
                }
                return this._controlRepository;
            }

            set
            {
                this._controlRepository = value;
            }
        }

        public HtmlHead PageHeader
        {
            get
            {
                // Resolution order is the explicitly assigned header, then the page's own header,
                // then a new HtmlHead. A new header is appended to Page.Controls and cached so
                // repeated reads return the same instance.
                HtmlHead header = this._header ?? this.Page.Header;
                if (header == null)
                {
                    header = new HtmlHead();
                    this.Page.Controls.Add(header);
                    this._header = header;
                }
                return header;
            }

            set
            {
                this._header = value;
            }
        }

        /// <summary>
        /// Property values for this control instance, keyed by property ID. They drive both the
        /// client property script and the rendered attributes.
        /// </summary>
        public Dictionary<string, string> PropertiesValues { get; set; }

        private Dictionary<string, string> _codePaths;
        /// <summary>
        /// Maps script keys to resource paths; OnPreRender passes it to the control utils so these
        /// scripts are ensured on the page. The getter creates an empty dictionary on first access.
        /// </summary>
        public Dictionary<string, string> CodePaths
        {
            get
            {
                if (this._codePaths == null)
                {
                    this._codePaths = new Dictionary<string, string>();
                }
                return this._codePaths;
            }

            set
            {
                this._codePaths = value;
            }
        }

        private Dictionary<string, string> _designCodePaths;
        /// <summary>
        /// Design-time counterpart of CodePaths, lazily created; the constructor adds the behavior
        /// script here too.
        /// </summary>
        public Dictionary<string, string> DesignCodePaths
        {
            get
            {
                if (this._designCodePaths == null)
                {
                    this._designCodePaths = new Dictionary<string, string>();
                }

                return this._designCodePaths;
            }

            set
            {
                this._designCodePaths = value;
            }
        }

        private Dictionary<string, string> _formattingPaths;
        /// <summary>
        /// Lazily created maps for formatting paths, for runtime, design and preview respectively;
        /// this class only initializes and exposes them.
        /// </summary>
        public Dictionary<string, string> FormattingPaths
        {
            get
            {
                if (this._formattingPaths == null)
                {
                    this._formattingPaths = new Dictionary<string, string>();
                }
                return this._formattingPaths;
            }

            set
            {
                this._formattingPaths = value;
            }
        }

        private Dictionary<string, string> _designFormattingPaths;
        public Dictionary<string, string> DesignFormattingPaths
        {
            get
            {
                if (this._designFormattingPaths == null)
                {
                    this._designFormattingPaths = new Dictionary<string, string>();
                }
                return this._designFormattingPaths;
            }

            set
            {
                this._designFormattingPaths = value;
            }
        }

        private Dictionary<string, string> _previewFormattingPaths;
        public Dictionary<string, string> PreviewFormattingPaths
        {
            get
            {
                if (this._previewFormattingPaths == null)
                {
                    this._previewFormattingPaths = new Dictionary<string, string>();
                }

                return this._previewFormattingPaths;
            }

            set
            {
                this._previewFormattingPaths = value;
            }
        }

        /// <summary>
        /// ID doubles as ClientID and UniqueID, so no naming-container prefix is applied. Two
        /// instances with the same ID therefore render the same element id and share script
        /// registration keys.
        /// </summary>
        public override string ID { get; set; }
        public override string ClientID => ID;

        public override string UniqueID => ID;

        /// <summary>
        /// Explicit interface mapping so that the interface's ControlID reads and writes the same
        /// ID.
        /// </summary>
        string SI.ControlID
        {
            get => ID;
            set => ID = value;
        }

        public string FriendlyName { get; set; }
        /// <summary>
        /// Set only by the ControlTypeInfo constructors; otherwise null, in which case
        /// RenderAttributes omits the controlType attribute.
        /// </summary>
        public ControlTypeInfo ControlType { get; }
        public string Name { get; set; }
        public string FilePath { get; set; }
        public StyleCollection Styles { get; set; }
        public bool IsParentEnabled { get; set; }
        public bool IsParentReadOnly { get; set; }
        public bool IsParentVisible { get; set; }
        public string TagName { get; set; }
        public string Version { get; set; }

        private string _associationSO;
        /// <summary>
        /// The association and display settings below are filled in OnPreRender from
        /// PropertiesValues entries whose keys match their property names.
        /// </summary>
        public string AssociationSO
        {
            get
            {
                return _associationSO;
            }

            set
            {
                _associationSO = value;
            }
        }

        private string _associationMethod;
        public string AssociationMethod
        {
            get
            {
                return _associationMethod;
            }

            set
            {
                _associationMethod = value;
            }
        }

        private string _valueProperty;
        public string ValueProperty
        {
            get
            {
                return _valueProperty;
            }

            set
            {
                _valueProperty = value;
            }
        }

        private string _originalProperty;
        public string OriginalProperty
        {
            get
            {
                return _originalProperty;
            }

            set
            {
                _originalProperty = value;
            }
        }

        private string _associatedJoinProperty;
        public string AssociatedJoinProperty
        {
            get
            {
                return _associatedJoinProperty;
            }

            set
            {
                _associatedJoinProperty = value;
            }
        }

        private string _displaySO;
        public string DisplaySO
        {
            get
            {
                return _displaySO;
            }

            set
            {
                _displaySO = value;
            }
        }

        private string _displayMethod;
        public string DisplayMethod
        {
            get
            {
                return _displayMethod;
            }

            set
            {
                _displayMethod = value;
            }
        }

        private string _displayJoinProperty;
        public string DisplayJoinProperty
        {
            get
            {
                return _displayJoinProperty;
            }

            set
            {
                _displayJoinProperty = value;
            }
        }

        private string _displayTemplate;
        public string DisplayTemplate
        {
            get
            {
                return _displayTemplate;
            }

            set
            {
                _displayTemplate = value;
            }
        }

        // Provides the IControlUtils instance, this provides control specific methods.
        public virtual IControlUtils GetControlUtilsProvider()
        {
            // Subclasses can override GetControlUtilsProvider to supply a different IControlUtils,
            // which OnPreRender then uses to ensure client scripts.
            return ControlUtils.Instance;
        }

        /// <summary>
        /// Builds or reuses the cached script and style lists; both methods return early with their
        /// cache once it exists.
        /// </summary>
        public void UpdateControlFiles()
        {
            this.GetAllScripts();
            this.GetAllStyles();
        }

        /// <summary>
        /// Looks up a file by its hash key and converts it to a handler URL. It returns null on an
        /// empty hash, a null or empty map, a missing key, or an extension that GetPathForFile does
        /// not route.
        /// </summary>
        public string GetCustomControlFileUrlByHash(string fileHash, Dictionary<string, FileInfo> customControlFiles)
        {
            if (string.IsNullOrEmpty(fileHash) || customControlFiles is null || customControlFiles.Count == 0)
            {
                return null;
            }

            if (!customControlFiles.TryGetValue(fileHash, out FileInfo file))
            {
                return null;
            }

            return this.GetPathForFile(file);
        }

        /// <summary>
        /// Returns the URL of the first file whose name plus extension equals fileName, ignoring
        /// case. For example, "chart.js" matches a file with Name "chart" and Extension ".js". Null
        /// entries are skipped, and null is returned when nothing matches.
        /// </summary>
        public string GetCustomControlFileUrlByName(string fileName, List<FileInfo> customControlFiles)
        {
            if (string.IsNullOrEmpty(fileName) || customControlFiles is null || customControlFiles.Count == 0)
            {
                return null;
            }

            foreach (FileInfo file in customControlFiles)
            {
                if (file is null)
                {
                    continue;
                }

                if (IgnoreCase.Equals(file.Name + file.Extension, fileName))
                {
                    return GetPathForFile(file);
                }
            }

            return null;
        }

        /// <summary>
        /// Extensions include the leading dot and are compared ignoring case, so ".PNG" routes to
        /// the image handler.
        /// </summary>
        private static readonly HashSet<string> ImageExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { ".jpeg",".jpg",".png",".svg",".gif" };
        private static readonly StringComparer IgnoreCase = StringComparer.InvariantCultureIgnoreCase;

        /// <summary>
        /// Chooses the handler method by extension: images, then .js, then .css. Any other
        /// extension, or a null extension, yields null, and callers treat that as no URL.
        /// </summary>
        private string GetPathForFile(FileInfo file)
        {   
            if (file is null || file.Extension is null)
            {
                return null;
            }

            if (ImageExtensions.Contains(file.Extension))
            {
                return GetCustomControlPath("GETCUSTOMCONTROLIMAGEFILE", Name, file.Hash);
            }

             if (IgnoreCase.Equals(file.Extension, ".js"))
            {
                return GetCustomControlPath("GETCUSTOMCONTROLSCRIPTFILE", Name, file.Hash);
            }

            if (IgnoreCase.Equals(file.Extension, ".css"))
            {
                return GetCustomControlPath("GETCUSTOMCONTROLSTYLEFILE", Name, file.Hash);
            }

            return null;
        }

        /// <summary>
        /// Builds an app-relative handler URL; the "~" is resolved later by ResolveUrl. The
        /// arguments are inserted into the query string exactly as given.
        /// </summary>
        public string GetCustomControlPath(string method, string controlName, string fileHash)
        {
            return string.Format("~/Runtime/AnonymousResources.ashx?method={0}&controlName={1}&fileHash={2}", method, controlName, fileHash);
        }

        public string GetCustomControlPathByName(string method, string controlName, string fileName)
        {
            return string.Format("~/Runtime/AnonymousResources.ashx?method={0}&controlName={1}&fileName={2}", method, controlName, fileName);
        }

        /// <summary>
        /// Resolves the design-time and runtime script names into script entries on the first call
        /// only; later calls return the same list even if the name lists change.
        /// </summary>
        public List<IScriptInfo> GetAllScripts()
        {
            if (this._scripts == null)
            {
                this._scripts = new List<IScriptInfo>();

                // Needs Name to be set so the repository can find the control type whose uploaded
                // files are searched.
                ControlTypeInfo type = this.ControlRepository.GetControlTypeByName(this.Name);
                FileInfoCollection files = this.ControlRepository.GetControlFiles(type);

                // Design-time names come first, so the order of the combined list follows that
                // concatenation; empty names left over from splitting are dropped.
                foreach (string scriptFileName in this.DesigntimeScriptFileNames.Concat(this.RuntimeScriptFileNames).Where(x => !string.IsNullOrEmpty(x)).ToList())
                {
                    string scriptUploadPath = this.GetCustomControlFileUrlByName(scriptFileName, files.ToList());
                    // Names that match no uploaded file, or whose extension is not routable,
                    // produce no entry.
                    if (!string.IsNullOrEmpty(scriptUploadPath))
                    {
                        string uri = this.ResolveUrl(scriptUploadPath);

                        // Skips a name already added by exact-case match, so a name listed in both
                        // lists yields one entry carrying both scopes.
                        if (!this._scripts.Any(x => x.Name.Equals(scriptFileName)))
                        {
                            // Scope is built from membership in each list, ignoring case. For
                            // example, "a.js" in both lists gives Runtime first, then Runtime |
                            // Designer; a name in only one list gets just that flag.
                            BundleType scope = BundleType.None;

                            if (this.RuntimeScriptFileNames is object
                                && this.RuntimeScriptFileNames.Contains(scriptFileName, StringComparer.InvariantCultureIgnoreCase))
                            {
                                if (scope == BundleType.None)
                                {
                                    scope = BundleType.Runtime;
                                }
                                else
                                {
                                    scope |= BundleType.Runtime;
                                }
                            }

                            if (this.DesigntimeScriptFileNames is object
                                && this.DesigntimeScriptFileNames.Contains(scriptFileName, StringComparer.InvariantCultureIgnoreCase))
                            {
                                if (scope == BundleType.None)
                                {
                                    scope = BundleType.Designer;
                                }
                                else
                                {
                                    scope |= BundleType.Designer;
                                }
                            }

                            IScriptInfo scriptInfo = new ScriptInfo()
                            {
                                Name = scriptFileName,
                                VirtualPath = uri,
                                Scope = scope
                            };

                            this._scripts.Add(scriptInfo);
                        }
                    }
                }
            }

            return this._scripts;
        }

        /// <summary>
        /// Same resolution as GetAllScripts but over the style-name lists, producing cached style
        /// entries with the same scope rules.
        /// </summary>
        public List<IStyleInfo> GetAllStyles()
        {
            if (this._styles == null)
            {
                this._styles = new List<IStyleInfo>();

                ControlTypeInfo type = this.ControlRepository.GetControlTypeByName(this.Name);
                FileInfoCollection files = this.ControlRepository.GetControlFiles(type);

                foreach (string cssFileName in this.DesigntimeStyleFileNames.Concat(this.RuntimeStyleFileNames).Where(x => !string.IsNullOrEmpty(x)).ToList())
                {
                    string cssUploadPath = this.GetCustomControlFileUrlByName(cssFileName, files.ToList());
                    if (!string.IsNullOrEmpty(cssUploadPath))
                    {
                        string uri = this.ResolveUrl(cssUploadPath);

                        // Exact-case duplicate check, so a stylesheet named in both lists is added
                        // once with the combined scope.
                        if (!this._styles.Any(x => x.Name.Equals(cssFileName)))
                        {
                            // A file in only the design-time list gets Designer, one in only the
                            // runtime list gets Runtime, and one in both gets Runtime | Designer.
                            BundleType scope = BundleType.None;

                            if (this.RuntimeStyleFileNames is object
                                && this.RuntimeStyleFileNames.Contains(cssFileName, StringComparer.InvariantCultureIgnoreCase))
                            {
                                if (scope == BundleType.None)
                                {
                                    scope = BundleType.Runtime;
                                }
                                else
                                {
                                    scope |= BundleType.Runtime;
                                }
                            }

                            if (this.DesigntimeStyleFileNames is object
                                && this.DesigntimeStyleFileNames.Contains(cssFileName, StringComparer.InvariantCultureIgnoreCase))
                            {
                                if (scope == BundleType.None)
                                {
                                    scope = BundleType.Designer;
                                }
                                else
                                {
                                    scope |= BundleType.Designer;
                                }
                            }

                            IStyleInfo styleInfo = new StyleInfo()
                            {
                                Name = cssFileName,
                                VirtualPath = uri,
                                Scope = scope
                            };

                            this._styles.Add(styleInfo);
                        }
                    }
                }
            }

            return this._styles;
        }

        /// <summary>
        /// Write-only property that parses the XML property definition; each call adds to
        /// ControlProperties rather than replacing it.
        /// </summary>
        public string PropertyDefinition
        {
            set
            {
                if (value == null)
                {
                    // A null definition is treated as an empty Properties element, so no
                    // properties are added but the file lists are still refreshed.
                    value = "<Properties></Properties>";
                }
                XDocument doc = XDocument.Parse(value);

                // Each Prop element must carry an ID attribute; the other attributes are optional
                // and become null when absent.
                foreach (XElement element in doc.Element("Properties").Elements("Prop"))
                {
                    Models.Property prop = new Models.Property
                    {
                        ID = element.Attribute("ID").Value,
                        AttributeName = element.Attribute("attributeName")?.Value,
                        PropertyName = element.Attribute("propertyName")?.Value,
                        Value = element.Value,
                        SetFunction = element.Attribute("setFunction")?.Value,
                        Type = element.Attribute("type")?.Value,
                    };


                    // Parsing a missing or unrecognised attributeBehavior fails, so
                    // AttributeBehavior stays unset and RenderAttributes writes the plain value.
                    if (Enum.TryParse(element.Attribute("attributeBehavior")?.Value, out BehaviorTypeFlags behavior))
                    {
                        prop.AttributeBehavior = behavior;
                    }

                    // For a duplicate ID, the first Prop stays in the dictionary, but the switch
                    // below still runs, so a later duplicate can overwrite TagName or the file
                    // lists.
                    if (!this.ControlProperties.ContainsKey(prop.ID))
                    {
                        this.ControlProperties.Add(prop.ID, prop);
                    }

                    switch (prop.ID)
                    {
                        case "TagName":
                            TagName = prop.Value;
                            break;
                        case "DesigntimeScriptFileNames":
                            // Values are split on commas without trimming. For example,
                            // "a.js,b.js" gives two names, while "a.js, b.js" gives "a.js" and "
                            // b.js".
                            DesigntimeScriptFileNames = new List<string>(prop.Value.Split(','));
                            break;
                        case "RuntimeScriptFileNames":
                            RuntimeScriptFileNames = new List<string>(prop.Value.Split(','));
                            break;
                        case "DesigntimeStyleFileNames":
                            DesigntimeStyleFileNames = new List<string>(prop.Value.Split(','));
                            break;
                        case "RuntimeStyleFileNames":
                            RuntimeStyleFileNames = new List<string>(prop.Value.Split(','));
                            break;
                        case "ImageFileNames":
                            ImageFileNames = new List<string>(prop.Value.Split(','));
                            break;
                    }

                }

                // Builds the script and style caches at construction time; because they are
                // cached, file lists set by a later call do not change them.
                this.UpdateControlFiles();
            }
        }

        /// <summary>
        /// Stored from the interface but not read elsewhere in this class.
        /// </summary>
        bool SI.ApplyStyle
        {
            set => _applyStyle = value;
        }

        protected ControlState State
        {
            get => this._controlState;

            set => this._controlState = value;
        }

        ControlState SI.State
        {
            set => this._controlState = value;
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Makes sure the CodePaths scripts, including the behavior script, are on the page
            // before the startup scripts below reference them.
            this.GetControlUtilsProvider().EnsureClientScripts(this.Page, this.GetType(), this.CodePaths);

            // Rendering and Rendered are always wired, even if the control type did not declare
            // them.
            if (!Events.Contains("Rendering"))
            {
                Events.Add("Rendering");
            }

            if (!Events.Contains("Rendered"))
            {
                Events.Add("Rendered");
            }

            Events.ForEach(ev =>
            {
                // The key combines type, ID and event name, so each control instance registers its
                // listener for each event once.
                string key = this.GetType().FullName + "." + this.ID + "." + ev;

                if (!Page.ClientScript.IsClientScriptBlockRegistered(key))
                {
                    // Attaches a DOM listener to the rendered element that forwards the event
                    // through raiseEvent with the control ID and event name.
                    ScriptManager.RegisterStartupScript(this, GetType(), key, $"document.getElementById('{ID}').addEventListener('{ev}', function(eventObj) {{ raiseEvent('{ID}', 'Control', '{ev}', null, eventObj); }});", true);
                }
            });

            // The script begins by capturing the control's runtime node markup, which every
            // set-function call receives as an argument.
            string setPropertyScript = $"var controlNodeXml = SourceCode.Forms.Controls.Web.CustomControl.GetRuntimeControlNode('{this.ID}').outerHTML;";

            // Only keys that have a definition in ControlProperties contribute; other values are
            // ignored here.
            foreach (KeyValuePair<string, string> pair in this.PropertiesValues)
            {
                if (this.ControlProperties.ContainsKey(pair.Key))
                {
                    Models.Property prop = this.ControlProperties[pair.Key];
                    string propValue = pair.Value;
                    string propType = prop.Type;
                    bool propPopulated = !string.IsNullOrEmpty(pair.Value);
                    bool propHasSetFunction = !string.IsNullOrEmpty(prop.SetFunction);
                    bool allowProperty = true;

                    switch (prop.ID)
                    {
                        // Association and display settings are copied to the matching properties
                        // whether or not they are empty, and still go through the client-setting
                        // logic below.
                        case "AssociationSO": this.AssociationSO = pair.Value; break;
                        case "AssociationMethod": this.AssociationMethod= pair.Value; break;
                        case "ValueProperty": this.ValueProperty = pair.Value; break;
                        case "OriginalProperty": this.OriginalProperty = pair.Value; break;
                        case "AssociatedJoinProperty": this.AssociatedJoinProperty = pair.Value; break;
                        case "DisplaySO": this.DisplaySO = pair.Value; break;
                        case "DisplayMethod": this.DisplayMethod = pair.Value; break;
                        case "DisplayJoinProperty": this.DisplayJoinProperty = pair.Value; break;
                        case "DisplayTemplate": this.DisplayTemplate = pair.Value; break;

                        // Replaces the raw list-part configuration with the mapping JSON from
                        // GetListPartConfigJson and forces json typing, so the value is emitted
                        // unquoted.
                        case "LISTPART_MainConfig":
                            propValue = GetListPartConfigJson(this.PropertiesValues);
                            propType = "json"; 
                            break;

                        case "FixedListItems":
                            // Fixed list items are not pushed to the client when the list is bound
                            // to a dynamic source.
                            allowProperty = !ListIsDynamic(this.PropertiesValues); break;
                    }

                    // Empty values are skipped entirely, so the client keeps its default for that
                    // property.
                    if (propPopulated && allowProperty)
                    {
                        if (propHasSetFunction)
                        {
                            string script = prop.SetFunction;
                            // JSON values are inserted raw; all other values are escaped for
                            // JavaScript and single-quoted, so quotes or line breaks in the value
                            // cannot end the string literal.
                            string propValueFormatted = propType == "json" ? propValue : $"'{HttpUtility.JavaScriptStringEncode(propValue)}'";
                            // The call passes the jQuery-wrapped element, the value, the node
                            // markup, the property ID and true. For ID "Width" with value "100px"
                            // and a set function "setW", this appends setW($('#c1'),'100px',
                            // controlNodeXml,'Width',true); for control c1.
                            setPropertyScript += script + "($('#" + this.ID + "')," + propValueFormatted + ", controlNodeXml,'" + prop.ID + "',true);";
                        }
                        else
                        {
                            string propName = prop.ID;
                            // Without a set function, a property is assigned directly only when
                            // its definition has a type; untyped properties are skipped.
                            if (!string.IsNullOrEmpty(propName) && propPopulated && prop.Type != null)
                            {
                                string propValueNew = "";

                                switch (propType.ToLower())
                                {
                                    case "bool":
                                        // Bool values are normalised so that only a
                                        // case-insensitive "true" becomes true; any other text
                                        // becomes false.
                                        propValueNew = (pair.Value?.ToLower() == "true") ? "true" : "false";
                                        break;

                                    case "json":
                                        propValueNew = pair.Value;
                                        break;

                                    default:
                                        propValueNew = "'" + HttpUtility.JavaScriptStringEncode(pair.Value) + "'";
                                        break;
                                }

                                // Assigns the value as a field on the jQuery object itself, for
                                // example $('#c1').Visible = true;.
                                setPropertyScript += "$('#" + this.ID + "')." + propName + " = " + propValueNew + ";";
                            }
                        }
                    }
                }
            }

            // Uses a separate key from the event registrations, so the property script is
            // registered once per control instance.
            string key2 = this.GetType().FullName + "_" + this.ID + ".properties";

            if (!Page.ClientScript.IsClientScriptBlockRegistered(key2))
            {
                ScriptManager.RegisterStartupScript(this, GetType(), key2, setPropertyScript, true);
            }

            base.OnPreRender(e);
        }

        /// <summary>
        /// Expects a DataSourceType entry to be present; the dictionary indexer throws
        /// KeyNotFoundException if it is missing. A null value counts as not dynamic.
        /// </summary>
        private bool ListIsDynamic(Dictionary<string, string> propertiesValues)
        {
            string dataSourceType = propertiesValues["DataSourceType"];
            return dataSourceType?.ToLower() == "smartobject";
        }

        /// <summary>
        /// The main config value is a JSON array of property names; each named property holds a
        /// JSON array whose first item is the part ID. Each part ID is mapped to its linked field:
        /// from LISTPART_{id}_SMOProperty for the dynamic source type, or from
        /// LISTPART_{id}_Property for the static source type.
        /// </summary>
        private string GetListPartConfigJson(Dictionary<string, string> propertiesValues)
        {
            List<string> listPartConfigKeys = JsonConvert.DeserializeObject<List<string>>(propertiesValues["LISTPART_MainConfig"]);
            var listConfig = new SerializableListConfig();
            listPartConfigKeys.ForEach(partConfigPropertyName =>
            {
                // these are keyed per part separately
                try 
                { 
                    // For example, the main config ["LISTPART_A"] and LISTPART_A = ["p1","Title"]
                    // with DataSourceType "static" and LISTPART_p1_Property = "Name" give
                    // {"partmappings":{"p1":"Name"}}.
                    var partConfigInfo = JsonConvert.DeserializeObject<List<string>>(propertiesValues[partConfigPropertyName]);
                    string partId = partConfigInfo[0];
                    string partTitle = partConfigInfo[1];
                    string partSmoProperty = $"LISTPART_{partId}_SMOProperty";
                    string partProperty = $"LISTPART_{partId}_Property";

                    string dataSourceType = propertiesValues["DataSourceType"];
                    if (dataSourceType is object)
                    {
                        string smoLink;
                        string sourceLink;
                        
                        if (dataSourceType.ToLower() == "smartobject"
                            && propertiesValues.TryGetValue(partSmoProperty, out smoLink))
                        {
                            // The indexer assignment overwrites any earlier mapping for the same
                            // part ID instead of throwing on a duplicate.
                            listConfig.PartMappings[partId] = smoLink;
                        }
                        
                        if (dataSourceType.ToLower() == "static"
                            && propertiesValues.TryGetValue(partProperty, out sourceLink))
                        {
                            listConfig.PartMappings[partId] = sourceLink;
                        }
                    }
                }
                catch (Exception ex) 
                {
                    // Any failure for one part, such as a missing key, invalid JSON or an array
                    // with fewer than two items, stops processing and is rethrown with the
                    // property name attached.
                    throw new ApplicationException($"Error processing ListPartConfig property '{partConfigPropertyName}'", ex); 
                }
            });

            return JsonConvert.SerializeObject(listConfig);
        }

        /// <summary>
        /// Render uses the cached file lists, so calling UpdateControlFiles here builds them only
        /// if construction did not.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            this.UpdateControlFiles();

            this.EnsureChildControls();

            // TagName is HTML-encoded before use, and falls back to div when it is empty.
            string tag = string.IsNullOrEmpty(this.TagName) ? "div" : HttpUtility.HtmlEncode(this.TagName);
            writer.WriteBeginTag(tag);
            this.RenderAttributes(writer);
            // The opening tag is closed by hand because WriteBeginTag leaves it open for the
            // attributes.
            writer.Write(Convert.ToChar('>'));

            this.RenderChildren(writer);

            writer.WriteEndTag(tag);
        }

        private void RenderAttributes(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(this.ID))
            {
                writer.WriteAttribute("id", HttpUtility.HtmlAttributeEncode(this.ID));
            }

            // The controlType attribute is written only when the control was built from a
            // ControlTypeInfo with a name.
            if (!string.IsNullOrEmpty(this.ControlType?.Name))
            {
                writer.WriteAttribute("controlType", this.ControlType.Name);
            }

            // Get the basic form attributes that are mapped from the controls properties.
            foreach (var pair in this.PropertiesValues ?? new Dictionary<string, string>())
            {
                if (this.ControlProperties.ContainsKey(pair.Key))
                {
                    Models.Property p = this.ControlProperties[pair.Key];
                    string attributeName = p.AttributeName;

                    if (!string.IsNullOrEmpty(attributeName))
                    {
                        // With no behavior flags, the value is written as a normal attribute after
                        // attribute encoding.
                        if (!p.AttributeBehavior.HasValue)
                        {
                            // Regular attribute behavior if none are defined.
                            writer.WriteAttribute(attributeName, HttpUtility.HtmlAttributeEncode(pair.Value), false);
                            continue;
                        }

                        // Empty behavior writes a valueless attribute when the value is true, or
                        // when it is false if Inverted is also set. Convert.ToBoolean throws
                        // FormatException for text other than true or false.
                        if (p.AttributeBehavior.Value.HasFlag(BehaviorTypeFlags.Empty))
                        {
                            bool boolValue = !string.IsNullOrEmpty(pair.Value) && Convert.ToBoolean(pair.Value);
                            if (p.AttributeBehavior.Value.HasFlag(BehaviorTypeFlags.Inverted) && boolValue == false
                                || (!p.AttributeBehavior.Value.HasFlag(BehaviorTypeFlags.Inverted) && boolValue == true))
                            {
                                // Empty attribute behavior with boolean value.
                                writer.WriteAttribute(attributeName, string.Empty);
                            }
                            // Empty behavior never writes a valued attribute, whether or not the
                            // boolean attribute was emitted.
                            continue;
                        }

                        // Inverted vehavior only, add the attribute with the value inverted.
                        if (p.AttributeBehavior.Value.HasFlag(BehaviorTypeFlags.Inverted))
                        {
                            // Inverted alone writes the opposite boolean, so "true" becomes
                            // "False" and an empty value becomes "True". Flags that set neither
                            // Empty nor Inverted write nothing.
                            writer.WriteAttribute(attributeName, (!string.IsNullOrEmpty(pair.Value) && Convert.ToBoolean(pair.Value)) == false ? bool.TrueString : bool.FalseString);
                        }
                    }
                }
            }

            // Get any extra attributes defined on the control, these override any previous attributes defined on the property iteration.
            foreach (string key in this.Attributes.Keys)
            {
                // Written after the property-mapped attributes, so a key already written above
                // appears again later in the same tag.
                string value = this.Attributes[key];
                writer.WriteAttribute(HttpUtility.HtmlAttributeEncode(key), HttpUtility.HtmlAttributeEncode(Convert.ToString(value)), false);
            }
        }

        /// <summary>
        /// Caches filled by GetAllScripts and GetAllStyles; null means not yet built.
        /// </summary>
        private List<IScriptInfo> _scripts;
        private List<IStyleInfo> _styles;
        private ControlState _controlState;
        private bool _applyStyle;

        /// <summary>
        /// Client event names to wire up; the setter is private, but callers can still add entries
        /// to the list.
        /// </summary>
        public List<string> Events { get; private set; } = new List<string>();

    }

    /// <summary>
    /// JSON shape sent to the list-part set function, serialized as {"partmappings":{partId:
    /// field}}.
    /// </summary>
    internal class SerializableListConfig
    {
        public SerializableListConfig()
        {
            PartMappings = new Dictionary<string, string>();
        }

        [JsonProperty("partmappings")]
        public Dictionary<string, string> PartMappings;
    }
}
