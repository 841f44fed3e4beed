/*
 * Renders a rich-text editing control in one of two shapes, chosen by the control's State. In
 * designer and preview states it emits fixed markup that imitates the editor's toolbar, content
 * area and mode row, without creating a live editor. In any other state it builds a Telerik
 * RadEditor from the option-backed properties, fills its toolbar from a JSON list of tool names,
 * and wraps it with a style wrapper, a disable overlay and a lightweight pre-render placeholder.
 * Only in the View state does it also register the Telerik client scripts and a patch script with
 * the page's ScriptManager. CreateChildControls must run before OnPreRender, because it assigns
 * the editor field that OnPreRender adjusts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using SourceCode.Forms.Controls.Web.ControlPack.Common;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Shared;
using Telerik.Web.UI;
using Telerik.Web.UI.FileExplorer;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    /// <summary>
    /// HTML Editor
    /// </summary>
    [DefaultBundleName("SourceCode.Forms.Controls.Web.ControlPack.InputControls")]
    [ControlTypeDefinition("SourceCode.Forms.Controls.Web.ControlPack.Register.xml")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Resources.Style.Editor.css")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Resources.Style.EditorDef.css")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Resources.Style.HTMLEditor_Images.css")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Resources.Style.HTMLEditor.ControlPack.css")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.RichTextManager.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.OverflowDropdownGenerator.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.OverflowDropdownManager.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.TelerikHelper.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.EditableListViewHandler.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.HTMLEditorBehavior.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.EditorItemConfig.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.CustomTool.js")]
    [ClientResources("SourceCode.Forms.Controls.Web.ControlPack.Properties.HTMLEditor")]
    [ClientTemplate("ToolImageUploader")]
    [ClientTemplate("ToolHyperlink")]
    [ClientTemplate("ContentImageUploader")]
    [ClientTemplate("ContentHyperlink")]
    public class HTMLEditor : ControlPackBase
    {
        #region Member Variables
        // The live editor, assigned only in the run-time branch of CreateChildControls. It stays
        // null in designer and preview states, and OnPreRender checks for that before touching it.
        private RadEditor _editor;
        // Supplies the default tool-name JSON that the ToolbarItemsValueHolder getter falls back
        // to when no option value is stored. It is created once per control instance and is not
        // replaced afterwards.
        private readonly ToolItemManager _toolItemManager = new ToolItemManager();
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="HTMLEditor"/> class.
        /// </summary>
        public HTMLEditor()
            : base("SFCHtmlEditor", false)
        {
        }

        #region Public Properties

        /// <summary>
        /// The Id of the HTML Editor
        /// </summary>
        public string Id
        {
            // The option key is "Id" with a capital I, unlike the camel-case keys of the other
            // properties. At run time CreateChildControls copies the ASP.NET ID into this option,
            // so the value seen later in that branch is the server control ID.
            get { return GetOption("Id", string.Empty); }
            set { SetOption("Id", value, string.Empty); }
        }

        /// <summary>
        /// Control Name of the HTML Editor
        /// </summary>
        public string ControlName
        {
            // Stored under "controlName" with an empty-string default. At run time
            // CreateChildControls reads it and writes it back, which passes the current value
            // through SetOption before rendering.
            get { return GetOption("controlName", string.Empty); }
            set { SetOption("controlName", value, string.Empty); }
        }

        /// <summary>
        /// Datatype of html value, allowing customizing the edit mode tools.
        /// </summary>
        public string DataType
        {
            // Stored under "dataType" with an empty default. Nothing in this class reads it, so
            // its effect depends on the code that consumes the control's options.
            get { return GetOption("dataType", ""); }
            set { SetOption("dataType", value, ""); }
        }

        /// <summary>
        /// Value of the HTML Editor if it is a multi-line html editor
        /// </summary>
        public string Value
        {
            // At run time this string becomes the editor's initial Content, before the tools are
            // cleared and rebuilt. The designer and preview markup ignore it and always show an
            // empty content area.
            get { return GetOption("value", string.Empty); }
            set { SetOption("value", value, string.Empty); }
        }

        /// <summary>
        /// Height of the html editor
        /// </summary>
        public override string Height
        {
            // Both getter and setter pass the value through UnitHelper with the same default of
            // "250px" and the same pattern. The pattern's alternatives together match the whole
            // numbers 0 to 32767: 32760–32767, 32750–32759, 32600–32699, 30000–31999, 10000–29999,
            // 1–9999 and 0. The result is later parsed by ConvertSize, so it must be an integer
            // followed by "px" or "%". For example, "250px" becomes Unit.Pixel(250).
            get { return UnitHelper(GetOption("height", "250px"), "250px", false, "3276[0-7]|327[0-5][0-9]|32[0-6][0-9]{2}|3[0-1][0-9]{3}|[1-2][0-9]{4}|[1-9][0-9]{0,3}|[0-9]"); }
            // The setter applies UnitHelper before calling SetOption, so a value goes through the
            // same checks whether it is assigned directly or copied back by the "Height = Height"
            // step in CreateChildControls.
            set { SetOption("height", UnitHelper(value, "250px", false, "3276[0-7]|327[0-5][0-9]|32[0-6][0-9]{2}|3[0-1][0-9]{3}|[1-2][0-9]{4}|[1-9][0-9]{0,3}|[0-9]"), "250px"); }
        }

        /// <summary>
        /// If the user is not allowed to edit the text inside the control, this flag should be set to true
        /// </summary>
        public bool CustomControlReadOnly
        {
            // Stored under "customControlReadOnly" and defaults to false. Nothing in this class
            // reads it, so any read-only behaviour comes from code that consumes the option.
            get { return GetOption("customControlReadOnly", false); }
            set { SetOption("customControlReadOnly", value, false); }
        }

        /// <summary>
        /// The control is watermarked with watermark text
        /// if its value attribute is empty
        /// until the user focuses the control
        /// </summary>
        public string WatermarkText
        {
            // Stored with an empty default. The markup this class emits always contains the fixed
            // overlay text "Type a value", whatever this option holds.
            get { return GetOption("watermarkText", string.Empty); }
            set { SetOption("watermarkText", value, string.Empty); }
        }

        /// <summary>
        /// The toolbar is shown if true, otherwise
        /// it's hidden
        /// </summary>
        public bool HasToolbar
        {
            // Defaults to true. When it is false, the designer branch adds "hide" to the
            // overflow-dropdown icon container, and the run-time branch receives " toolbar-hidden"
            // from DetermineState on the pre-render placeholder.
            get { return GetOption("hasToolbar", true); }
            set { SetOption("hasToolbar", value, true); }
        }

        /// <summary>
        /// Control should be enabled
        /// </summary>
        public bool CustomControlEnabled
        {
            // Defaults to true. When it is false, the designer branch adds the "disabled" CSS
            // class. The run-time branch does not read it directly.
            get { return GetOption("customControlEnabled", true); }
            set { SetOption("customControlEnabled", value, true); }
        }

        /// <summary>
        /// Control can be edited in WYSIWYG mode
        /// </summary>
        public bool CustomControlViewDesign
        {
            // Counts as one available edit mode in DetermineState. It defaults to true.
            get { return GetOption("customControlViewDesign", true); }
            set { SetOption("customControlViewDesign", value, true); }
        }

        /// <summary>
        /// Control can be edited in HTML mode
        /// </summary>
        public bool CustomControlViewHtml
        {
            // Counts as one available edit mode in DetermineState. It defaults to true, so with
            // the defaults two modes are counted and the mode row stays visible.
            get { return GetOption("customControlViewHtml", true); }
            set { SetOption("customControlViewHtml", value, true); }
        }

        /// <summary>
        /// A preview option which shows the editor control
        /// contents in your default web browser
        /// </summary>
        public bool CustomControlViewPreview
        {
            // Counts as one available edit mode in DetermineState. It defaults to false, unlike
            // the design and HTML modes.
            get { return GetOption("customControlViewPreview", false); }
            set { SetOption("customControlViewPreview", value, false); }
        }

        /// <summary>
        /// Determines the flow of the client side JavaScript
        /// </summary>
        public bool ToolbarItemsConfigured
        {
            // Stored under "toolbarItemsConfigured" and defaults to false. This class only stores
            // it; the client scripts read it from the options.
            get { return GetOption("toolbarItemsConfigured", false); }
            set { SetOption("toolbarItemsConfigured", value, false); }
        }

        /// <summary>
        /// This holds the value that will be used on the client for generation of tool names
        /// </summary>
        public string ToolbarItemsValueHolder
        {
            // The getter falls back to the ToolItemManager's default JSON, but the setter passes
            // string.Empty as its default. So the stored value and the value returned can differ
            // when nothing was assigned. At run time the value must be a JSON array of tool-name
            // strings, because CreateChildControls deserializes it into List<string>.
            get { return GetOption("toolbarItemsValueHolder", _toolItemManager.GetDefaultToolItemJSON()); }
            set { SetOption("toolbarItemsValueHolder", value, string.Empty); }
        }

        /// <summary>
        /// This is the value holder bridging the callback gap
        /// between the user's additional tool configurations
        /// to the final (to be rendered) tool configurations using
        /// the client side "initRadTool" function
        /// </summary>
        public string ToolbarItems
        {
            // Stored with an empty default. It is not read or written anywhere in this class.
            get { return GetOption("toolbarItems", string.Empty); }
            set { SetOption("toolbarItems", value, string.Empty); }
        }

        /// <summary>
        /// The tooltip of the HTML Editor
        /// </summary>
        public string Tooltip
        {
            // The option key is "toolTip" with a capital T in the middle. It is not read elsewhere
            // in this class.
            get { return GetOption("toolTip", string.Empty); }
            set { SetOption("toolTip", value, string.Empty); }
        }

        /// <summary>
        /// HTML sanitization
        /// </summary>
        public bool SanitizeHtml
        {
            // Defaults to true. At run time, when it is set, CreateChildControls turns on the
            // editor's SanitizeHtml filter before the content is assigned.
            get { return GetOption("sanitizeHtml", true); }
            set { SetOption("sanitizeHtml", value, true); }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Called by the ASP.NET page framework to notify server controls that use composition-based 
        /// implementation to create any child controls they contain in preparation for posting back 
        /// or rendering.
        /// </summary>
        protected override void CreateChildControls()
        {
            // These attributes are added in every state, before the branch. The same
            // "SFCHtmlEditor" values also appear on the pre-render markup's root div, so client
            // code that looks elements up by data-widget finds both.
            Attributes.Add("data-widget", "SFCHtmlEditor");
            Attributes.Add("data-namespace", "SFCHtmlEditor");

            // The literal is created before the branch but is only filled and added to Controls in
            // the designer and preview path. The run-time path leaves it unused.
            var literal = new Literal();

            // Designer and Preview take the static-markup path. Every other state, including View,
            // builds a live RadEditor, but only View also registers the client scripts further
            // down.
            if (State == ControlState.Designer || State == ControlState.Preview)
            {
                // A fresh GUID is assigned on every call. In designer and preview the rendered ID
                // therefore changes each time the child controls are created, and should not be
                // relied on between requests.
                ID = Guid.NewGuid().ToString();
                // Reading the property and writing it back copies the getter's result into
                // SetOption. That result includes the default tool JSON from ToolItemManager when
                // no value was stored.
                ToolbarItemsValueHolder = ToolbarItemsValueHolder;

                // The sprite is added before the literal, so it comes first in Controls. The
                // markup's `<use href='#svg-icon-...'>` elements refer to it.
                AddSvgResource();

                // The designer markup is a fixed string and is not formatted with any property, so
                // options such as Value, Height or the mode labels do not change it.
                literal.Text = GetEditorHTMLDesigner();

                if (!HasToolbar)
                {
                    // This string replacement depends on the exact class text in
                    // GetEditorHTMLDesigner. The container's id begins "rich-text-overflow_",
                    // which does not contain the searched text, so only the class attribute
                    // matches. If that class name is renamed in the markup, hiding the toolbar
                    // silently stops working.
                    literal.Text = literal.Text.Replace("rich-text-overflow-dropdown-icon-container", "rich-text-overflow-dropdown-icon-container hide");
                }

                if (!CustomControlEnabled)
                {
                    // In the designer and preview branch, only CustomControlEnabled decides
                    // whether "disabled" is added here.
                    CssClass.Add("disabled");
                }

                Controls.Add(literal);

                if (State == ControlState.Preview)
                {
                    // In preview, an iframe is appended after the markup; its onload handler calls
                    // the client function PreviewLoad with the iframe itself. Preview is then
                    // always marked "disabled", whatever CustomControlEnabled says.
                    Controls.Add(new LiteralInternal() { Text = "<iframe class='loadEditor' onload='SourceCode.Forms.Controls.Web.HtmlEditor.PreviewLoad(this)'></iframe>" });
                    CssClass.Add("disabled");
                }
            }
            else
            {
                // Each self-assignment pushes the current value back through its setter. Id copies
                // the server ID into the "Id" option. Height is run through UnitHelper again
                // before the "height" option is set. Width goes through the base class's setter.
                Id = ID;
                Width = Width;
                Height = Height;
                ControlName = ControlName;
                // The tool JSON is read once, here, and only deserialized after the editor has
                // been configured.
                var toolItemJson = ToolbarItemsValueHolder;

                // The outer element's inline size uses the Height and Width strings exactly as
                // they are, for example "height:250px; width:100%".
                Attributes.Add("style", string.Format("height:{0}; width:{1}", Height, Width));

                // The editor starts at 100% of its container and is resized from Width and Height
                // further down. Embedded skins and scripts are turned off; in the View state the
                // scripts are registered by hand after base.CreateChildControls.
                var editor = new RadEditor
                {
                    ContentAreaMode = EditorContentAreaMode.Div,
                    EnableEmbeddedSkins = false,
                    EnableEmbeddedScripts = false,
                    EnableResize = false,
                    Width = ConvertSize("100%"),
                    Height = ConvertSize("100%"),
                    EnableTextareaMode = false
                };

                // The field keeps the instance created here so that OnPreRender can reach it
                // later. The local variable is reassigned from rec.Create below.
                _editor = editor;

                if (SanitizeHtml)
                {
                    // The filter is enabled before Content is assigned on the next lines.
                    editor.EnableFilter(EditorFilters.SanitizeHtml);
                }

                // The default toolbar is cleared so that RuntimeEditorConstruct can build the only
                // tools the editor shows, from the JSON list.
                editor.Content = Value;
                editor.Tools.Clear();

                // These configurations are needed so that the editor will insert paragraphs(<div></div>)using enter key
                // instead of linebreaks(<br>)
                editor.NewLineMode = EditorNewLineModes.Div;
                // These are names of client-side functions that the editor calls by name when a
                // command runs and when the edit mode changes.
                editor.OnClientCommandExecuted = "OnClientCommandExecuted";
                editor.OnClientModeChange = "OnClientModeChanged";

                // The image manager can browse under ~/Images and upload into ~/Images/New.
                // Deletion is limited to the Articles and News folders below ~/Images/New.
                var extensionsInRootPaths = new[] { "~/Images" };
                var uploadPaths = new[] { "~/Images/New" };
                var deletePaths = new[] { "~/Images/New/Articles", "~/Images/New/News" };

                editor.ImageManager.ViewPaths = extensionsInRootPaths;
                editor.ImageManager.UploadPaths = uploadPaths;
                editor.ImageManager.DeletePaths = deletePaths;

                // The JSON must be an array of strings, for example ["Bold","Italic"], which gives
                // a two-item list. Input that is not valid JSON, or has another shape, makes
                // JavaScriptSerializer throw, and the child controls are not created.
                var jToolsNames = new JavaScriptSerializer().Deserialize<List<string>>(toolItemJson);

                // Create RadEditor toolbar items.
                var rec = new RuntimeEditorConstruct();
                // The returned editor replaces the local variable, and every later step (hiding,
                // sizing, adding to the wrapper) uses that returned instance.
                editor = rec.Create(editor, jToolsNames);

                // visibility:hidden keeps the editor's layout space while hiding it. The
                // pre-render placeholder stands in visually until client code changes this style.
                editor.Attributes.Add("style", "visibility:hidden");

                // This is the style wrapper
                var styleWrapper = new HtmlGenericControlInternal { TagName = "div" };
                // The wrapper's classes match those in the pre-render and designer markup, so the
                // same stylesheets apply to all three shapes of the control.
                styleWrapper.Attributes.Add("class", "stylewrapper rich-text-stylewrapper");

                // The control's Styles are written onto the wrapper's attributes rather than onto
                // the editor, so outer styling stays separate from the editor's own sizing.
                _outerStyleBuilder.SetStyles(Styles, styleWrapper.Attributes);

                // This panel is the disable overlay for the entire control
                var disableOverlayPanel = new PanelInternal { CssClass = "disable-overlay disable-overlay-all" };

                // ConvertSize accepts only an integer with "%" or "px", or a bare integer. For
                // example, "100%" becomes Unit.Percentage(100) and "250px" becomes
                // Unit.Pixel(250). A value such as "12.5px" or "auto" makes Convert.ToInt32 throw
                // a FormatException.
                editor.Width = ConvertSize(Width);
                editor.Height = ConvertSize(Height);

                // This is the pre-render functionality
                // It is meant to give the user a minified version of the control
                // until the editor is loaded fully
                var preRenderElement = new HtmlGenericControlInternal { TagName = "div" };
                // With the defaults (two edit modes, toolbar shown) this returns an empty string
                // and the placeholder keeps its base classes.
                var stateClass = DetermineState();
                // The pre-render markup has no SVG sprite of its own; its `<use>` icons rely on
                // the sprite that AddSvgResource adds just below.
                preRenderElement.InnerHtml = GetPreRender(stateClass);
                preRenderElement.Attributes.Add("class", "preRenderContainer");

                // The editor is placed inside the style wrapper so that the wrapper's styles
                // surround it. The wrapper is added to Controls afterwards.
                styleWrapper.Controls.Add(editor);

                // In this branch Controls ends up in this order: sprite, style wrapper, disable
                // overlay, pre-render placeholder.
                AddSvgResource();

                Controls.Add(styleWrapper);
                Controls.Add(disableOverlayPanel);
                Controls.Add(preRenderElement);
            }

            // The base implementation runs after this control's own children have been added, in
            // both branches.
            base.CreateChildControls();

            // Only the View state registers scripts. ScriptManager.GetCurrent returns null when
            // the page has no ScriptManager, and the next call would then throw a
            // NullReferenceException.
            if (State == ControlState.View)
            {
                var sManager = ScriptManager.GetCurrent(Page);

                // Load RadEditor scripts
                sManager.Scripts.Add(new ScriptReference("Telerik.Web.UI.Common.Core.js", "Telerik.Web.UI"));
                sManager.Scripts.Add(new ScriptReference("Telerik.Web.UI.Common.jQuery.js", "Telerik.Web.UI"));
                sManager.Scripts.Add(new ScriptReference("Telerik.Web.UI.Common.jQueryPlugins.js", "Telerik.Web.UI"));
                sManager.Scripts.Add(new ScriptReference("Telerik.Web.UI.Common.ShortCutManager.ShortCutManagerScripts.js", "Telerik.Web.UI"));
                sManager.Scripts.Add(new ScriptReference("Telerik.Web.UI.Common.Widgets.Polling.js", "Telerik.Web.UI"));
                sManager.Scripts.Add(new ScriptReference("Telerik.Web.UI.Common.AnimationFramework.AnimationFramework.js", "Telerik.Web.UI"));
                sManager.Scripts.Add(new ScriptReference("Telerik.Web.UI.Common.Popup.PopupScripts.js", "Telerik.Web.UI"));
                sManager.Scripts.Add(new ScriptReference("Telerik.Web.UI.Common.Helpers.IETouchActionManager.js", "Telerik.Web.UI"));
                sManager.Scripts.Add(new ScriptReference("Telerik.Web.UI.Common.Widgets.Draggable.js", "Telerik.Web.UI"));
                sManager.Scripts.Add(new ScriptReference("Telerik.Web.UI.Common.Widgets.Resizable.js", "Telerik.Web.UI"));
                // The core RadEditor client script. The Common scripts registered before it are
                // added to the ScriptManager earlier in the list.
                sManager.Scripts.Add(new ScriptReference("Telerik.Web.UI.Editor.RadEditor.js", "Telerik.Web.UI"));
                sManager.Scripts.Add(new ScriptReference("Telerik.Web.UI.Common.LayoutBuilder.LayoutBuilderEngine.js", "Telerik.Web.UI"));
                sManager.Scripts.Add(new ScriptReference("Telerik.Web.UI.Spell.SpellCheckService.js", "Telerik.Web.UI"));
                sManager.Scripts.Add(new ScriptReference("Telerik.Web.UI.Editor.Modules.js", "Telerik.Web.UI"));
                sManager.Scripts.Add(new ScriptReference("Telerik.Web.UI.Dialogs.RadDialogOpenerScripts.js", "Telerik.Web.UI"));
                sManager.Scripts.Add(new ScriptReference("Telerik.Web.UI.Common.TouchScrollExtender.js", "Telerik.Web.UI"));
                sManager.Scripts.Add(new ScriptReference("Telerik.Web.UI.Common.Animation.AnimationScripts.js", "Telerik.Web.UI"));
                sManager.Scripts.Add(new ScriptReference("Telerik.Web.UI.Window.RadWindowScripts.js", "Telerik.Web.UI"));
                sManager.Scripts.Add(new ScriptReference("Telerik.Web.UI.Spell.RadSpell.js", "Telerik.Web.UI"));
                sManager.Scripts.Add(new ScriptReference("Telerik.Web.UI.Common.Scrolling.ScrollingScripts.js", "Telerik.Web.UI"));
                sManager.Scripts.Add(new ScriptReference("Telerik.Web.UI.Common.Navigation.OData.OData.js", "Telerik.Web.UI"));
                sManager.Scripts.Add(new ScriptReference("Telerik.Web.UI.Common.Navigation.OverlayScript.js", "Telerik.Web.UI"));
                sManager.Scripts.Add(new ScriptReference("Telerik.Web.UI.Common.Navigation.NavigationScripts.js", "Telerik.Web.UI"));
                sManager.Scripts.Add(new ScriptReference("Telerik.Web.UI.Menu.RadMenuScripts.js", "Telerik.Web.UI"));
                sManager.Scripts.Add(new ScriptReference("Telerik.Web.UI.Menu.ContextMenu.RadContextMenuScripts.js", "Telerik.Web.UI"));
                sManager.Scripts.Add(new ScriptReference("Telerik.Web.UI.Menu.MenuItem.RadMenuItem.js", "Telerik.Web.UI"));
                sManager.Scripts.Add(new ScriptReference("Telerik.Web.UI.Menu.Views.LiteView.js", "Telerik.Web.UI"));

                // Load patch script for RadEditor
                sManager.Scripts.Add(new ScriptReference("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.TelerikOverrides.js", "SourceCode.Forms.Controls.Web.ControlPack.HTMLEditor"));
            }
        }

        // Loads the embedded SVG sprite sheet, keeps only the children of its root element, and
        // re-wraps them in a new svg element with the SVG namespace. The result goes into a div
        // with the "hidden" class that is appended to Controls. It runs once per
        // CreateChildControls call, in either branch.
        private void AddSvgResource()
        {
            var document = new XmlDocument();
            // The resource is read from the executing assembly by its full embedded-resource name.
            // If that name changes, this lookup must change with it.
            var svgDocument = ControlPackUtil.ReadResource("SourceCode.Forms.Controls.Web.ControlPack.Resources.Image.RichTextEditorSpriteSheet.svg", Assembly.GetExecutingAssembly());
            // LoadXml throws an XmlException when the resource is not well-formed XML, and
            // CreateChildControls then fails in every state.
            document.LoadXml(svgDocument);

            // If there is no root element, an empty string is used, which produces an empty svg
            // element.
            var xml = document.DocumentElement?.InnerXml ?? string.Empty;
            var svgTags = new StringBuilder();
            // Only the original root's inner XML is kept, so any attributes on the original root
            // svg are not carried over to the new wrapper.
            svgTags.AppendFormat(@"<svg xmlns=""http://www.w3.org/2000/svg"">{0}</svg>", xml);

            var svgWrapper = new HtmlGenericControlInternal() { TagName = "div" };

            // The "hidden" class keeps the sprite out of view while its symbols stay in the page
            // for `<use>` references to find.
            svgWrapper.Attributes.Add("class", "html-editor-svg-wrapper hidden");
            svgWrapper.InnerHtml = svgTags.ToString();

            Controls.Add(svgWrapper);
        }

        // Builds the extra CSS classes for the pre-render placeholder from the edit-mode and
        // toolbar options. Each class is appended with a leading space. For example, with only
        // design mode enabled and the toolbar turned off, the count is 1 and the result is "
        // edit-mode-row-hidden toolbar-hidden".
        private string DetermineState()
        {
            var preRenderClass = new StringBuilder();
            // Counts how many of the three edit modes (design, HTML, preview) are enabled. The
            // count ranges from 0 to 3.
            var numOfEditModes = 0;

            if (CustomControlViewDesign)
            {
                numOfEditModes++;
            }

            if (CustomControlViewHtml)
            {
                numOfEditModes++;
            }

            if (CustomControlViewPreview)
            {
                numOfEditModes++;
            }

            // With zero or one mode there is nothing to switch between, so the mode row is hidden.
            // With the default options the count is 2 and the row stays visible.
            if (numOfEditModes <= 1)
            {
                preRenderClass.Append(" edit-mode-row-hidden");
            }

            // This mirrors the designer branch, which hides the overflow icon when HasToolbar is
            // false.
            if (!HasToolbar)
            {
                preRenderClass.Append(" toolbar-hidden");
            }

            // Returns an empty string when neither condition applies. GetPreRender places the
            // result after the control's base classes, where the placeholder already has a
            // separating space.
            return preRenderClass.ToString();
        }

        /// <summary>
        /// The OnPreRender event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRender(EventArgs e)
        {
            // _editor is assigned only in the run-time branch of CreateChildControls, so it is
            // null in designer and preview. Textarea mode is switched off again here, just before
            // rendering, after the toolbar construction and any later page code have run.
            if (_editor != null)
            {
                _editor.EnableTextareaMode = false;
            }
            // The base handler runs after the editor has been adjusted.
            base.OnPreRender(e);
        }

        // Returns placeholder markup shaped like the editor's rendered output, formatted with
        // string.Format. {0} receives the classes from DetermineState, and {1} to {3} receive the
        // localized labels for the design, HTML and preview modes. Any literal brace added to this
        // markup would make string.Format throw a FormatException, unless it is written as a
        // doubled brace. The preview mode link always carries the "hidden" class here, and the
        // watermark text is fixed.
        private string GetPreRender(string stateClass)
        {
            // WARNING!!! 
            // If any changes are made to this pre-render html, 
            // changes will have to be made in the Post-Render javascript inside of buildEditor.js.
            // 
            // Post-render code is responsible for transforming html below into something that looks more like what is
            // generated by the telerik editor
            return string.Format(@"
            <div name='Rich Text' class='prerender SFC SourceCode-Forms-Controls-Web-ControlPack-HTMLEditor {0}' data-widget='SFCHtmlEditor' data-namespace='SFCHtmlEditor'>
                <div class='stylewrapper rich-text-stylewrapper'>
                    <div class='RadEditor Default reWrapper'>
                        <table class='reLayoutWrapper control-table'>
                            <tbody>
                                <tr class='control-table-row rt-row-top'>
                                    <td class='reWrapper_corner reCorner_top_left'>&nbsp;</td>
                                    <td class='reWrapper_center reCenter_top' colspan='3'>&nbsp;</td>
                                    <td class='reWrapper_corner reCorner_top_right'>&nbsp;</td>
                                </tr>
                                <tr class='control-table-row rt-row-toolbar'>
                                    <td class='reLeftVerticalSide' rowspan='4'>&nbsp;</td>
                                    <td rowspan='4' class='reTlbVertical'></td>
                                    <td class='reToolCell' style='width: 100%;'>
                                        <div class='Default reToolbarWrapper'>
                                            <ul class='reToolbar Default'>
                                                <li class='reGrip grip_first'>&nbsp;</li>
                                                <li>
                                                    <a title='Bold' class='reTool' href='javascript:void(0);' unselectable='on' data-tool='Bold'>
                                                        <span class='Bold' unselectable='on'>&nbsp;</span>
                                                        <svg class='bold-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-bold'></use></svg>
                                                    </a>
                                                </li>
                                                <li>
                                                    <a title='Italic' class='reTool' href='javascript:void(0);' unselectable='on' data-tool='Italic'>
                                                        <span class='Italic' unselectable='on'>&nbsp;</span>
                                                        <svg class='italic-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-italic'></use></svg>
                                                    </a>
                                                </li>
                                                <li>
                                                    <a title='Underline' class='reTool' href='javascript:void(0);' unselectable='on' data-tool='Underline'>
                                                        <span class='Underline' unselectable='on'>&nbsp;</span>
                                                        <svg class='underline-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-underline'></use></svg>
                                                    </a>
                                                </li>
                                                <li class='reGrip grip_last'>&nbsp;</li>
                                            </ul>
                                            <ul class='reToolbar Default'>
                                                <li class='reGrip grip_first'>&nbsp;</li>
                                                <li>
                                                    <a title='Font Name' class='reDropdown' href='javascript:void(0);' unselectable='on' data-tool='FontName'>
                                                        <span class='FontName' unselectable='on'>Verdana</span>
                                                    </a>
                                                </li>
                                                <li>
                                                    <a title='Font Size' class='reDropdown' href='javascript:void(0);' unselectable='on' data-tool='RealFontSize'>
                                                        <span class='RealFontSize' unselectable='on'>11px</span>
                                                    </a>
                                                </li>
                                                <li class='reGrip grip_last'>&nbsp;</li>
                                            </ul>
                                            <ul class='reToolbar Default'>
                                                <li class='reGrip grip_first'>&nbsp;</li>
                                                <li>
                                                    <a title='Align Left' class='reTool' href='javascript:void(0);' unselectable='on' data-tool='JustifyLeft'>
                                                        <span class='JustifyLeft' unselectable='on'>&nbsp;</span>
                                                        <svg class='justifyLeft-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-justify-left'></use></svg>
                                                    </a>
                                                </li>
                                                <li>
                                                    <a title='Align Center' class='reTool' href='javascript:void(0);' unselectable='on' data-tool='JustifyCenter'>
                                                        <span class='JustifyCenter' unselectable='on'>&nbsp;</span>
                                                        <svg class='justifyCenter-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-justify-center'></use></svg>
                                                    </a>
                                                </li>
                                                <li>
                                                    <a title='Align Right' class='reTool' href='javascript:void(0);' unselectable='on' data-tool='JustifyRight'>
                                                        <span class='JustifyRight' unselectable='on'>&nbsp;</span>
                                                        <svg class='justifyRight-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-justify-right'></use></svg>
                                                    </a>
                                                </li>
                                                <li class='reGrip grip_last'>&nbsp;</li>
                                            </ul>
                                            <ul class='reToolbar Default'>
                                                <li class='reGrip grip_first'>&nbsp;</li>
                                                <li>
                                                    <a title='Numbered List' class='reTool' href='javascript:void(0);' unselectable='on' data-tool='InsertOrderedList'>
                                                        <span class='InsertOrderedList' unselectable='on'>&nbsp;</span>
                                                        <svg class='insertOrderedList-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-numbered-list'></use></svg>
                                                    </a>
                                                </li>
                                                <li>
                                                    <a title='Bullet List' class='reTool' href='javascript:void(0);' unselectable='on' data-tool='InsertUnorderedList'>
                                                        <span class='InsertUnorderedList' unselectable='on'>&nbsp;</span>
                                                        <svg class='insertUnorderedList-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-bullet-list'></use></svg>
                                                    </a>
                                                </li>
                                                <li>
                                                    <a title='Decrease Indent' class='reTool' href='javascript:void(0);' unselectable='on' data-tool='Outdent'>
                                                        <span class='Outdent' unselectable='on'>&nbsp;</span>
                                                        <svg class='outdent-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-decrease-indent'></use></svg>
                                                    </a>
                                                </li>
                                                <li>
                                                    <a title='Increase Indent' class='reTool' href='javascript:void(0);' unselectable='on' data-tool='Indent'>
                                                        <span class='Indent' unselectable='on'>&nbsp;</span>
                                                        <svg class='indent-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-increase-indent'></use></svg>
                                                    </a>
                                                </li>
                                                <li class='reGrip grip_last'>&nbsp;</li>
                                            </ul>
                                            <ul class='reToolbar Default'>
                                                <li class='reGrip grip_first'>&nbsp;</li>
                                                <li>
                                                    <a title='Text Highlight Color' class='reTool reSplitButton back-color-link' href='javascript:void(0);' unselectable='on' data-tool='BackColor'>
                                                        <div class='sub-wrapper'>
                                                            <span class='BackColor' unselectable='on'>&nbsp;</span>
                                                        </div>
                                                        <span class='split_arrow rich-text-tool-arrow'>&nbsp;</span>
                                                        <svg class='backColor-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-text-highlight'></use></svg>
                                                        <svg class='caret-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-caret'></use></svg>
                                                    </a>
                                                </li>
                                                <li>
                                                    <a title='Font Color' class='reTool reSplitButton fore-color-link' href='javascript:void(0);' unselectable='on' data-tool='ForeColor'>
                                                        <div class='sub-wrapper'>
                                                            <span class='ForeColor' unselectable='on'>&nbsp;</span>
                                                        </div>
                                                        <span class='split_arrow rich-text-tool-arrow'>&nbsp;</span>
                                                        <svg class='foreColor-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-font-color'></use></svg>
                                                        <svg class='caret-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-caret'></use></svg>
                                                    </a>
                                                </li>
                                                <li class='reGrip grip_last'>&nbsp;</li>
                                            </ul>
                                            <ul class='reToolbar Default'>
                                                <li class='reGrip grip_first'>&nbsp;</li>
                                                <li>
                                                    <a title='Insert Paragraph' class='reTool' href='javascript:void(0);' unselectable='on' data-tool='InsertParagraph'>
                                                        <span class='InsertParagraph' unselectable='on'>&nbsp;</span>
                                                    </a>
                                                </li>
                                                <li class='reGrip grip_last'>&nbsp;</li>
                                            </ul>
                                        </div>
                                        <div class='rich-text-overflow-dropdown-wrapper'>
                                            <div class='rich-text-overflow-dropdown-icon-container'>
                                                <span class='rich-text-overflow-dropdown-icon'></span>
                                            </div>
                                        </div>
                                        <div class='disable-overlay-toolbar disable-overlay'></div>
                                    </td>
                                    <td rowspan='4' class='reTlbVertical'></td>
                                    <td rowspan='4' class='reRightVerticalSide'>&nbsp;</td>
                                </tr>
                                <tr class='control-table-row rt-row-content'>
                                    <td class='reContentCell' style='height:100%;'>
                                        <div class='richtext-watermark-overlay'>Type a value</div>
                                        <textarea rows='4' cols='20' style='display:none;'></textarea>
                                        <div class='reContentArea reContentAreaToggle editable-area' tabindex='0' contenteditable='true'><br></div>
                                    </td>
                                </tr>
                                <tr class='control-table-row rt-row-mode'>
                                    <td class='reToolZone'>
                                        <table class='reBottomTable' style='width:100%;'>
                                            <tbody>
                                                <tr class='control-table-row'>
                                                    <td class='reEditorModesCell'>
                                                        <div class='reEditorModes'>
                                                            <ul>
                                                                <li>
                                                                    <a href='javascript:void(0);' title='{1}' class='reMode_design  reMode_selected' data-mode-identifier='design'>
                                                                        <span class='reMode_design_icon'></span>
                                                                        <svg class='Edit-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-edit'></use></svg>
                                                                        <span class='reMode_design_text reMode_text'>{1}</span>
                                                                    </a>
                                                                </li>
                                                                <li>
                                                                    <a href='javascript:void(0);' title='{2}' class='reMode_html' data-mode-identifier='html'>
                                                                        <span class='reMode_html_icon'></span>
                                                                        <svg class='HTML-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-html'></use></svg>
                                                                        <span class='reMode_html_text reMode_text'>{2}</span>
                                                                    </a>
                                                                </li>
                                                                <li>
                                                                    <a href='javascript:void(0);' title='{3}' class='reMode_preview hidden' data-mode-identifier='preview'>
                                                                        <span class='reMode_preview_icon'></span>
                                                                        <svg class='Preview-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-preview'></use></svg>
                                                                        <span class='reMode_preview_text reMode_text'>{3}</span>
                                                                    </a>
                                                                </li>
                                                            </ul>
                                                        </div>
                                                    </td>
                                                    <td class='reBottomZone'>&nbsp;</td>
                                                    <td>&nbsp;</td>
                                                </tr>
                                            </tbody>
                                        </table>
                                    </td>
                                </tr>
                                <tr class='control-table-row rt-row-extra'>
                                    <td class='reToolZone'></td>
                                </tr>
                                <tr class='control-table-row rt-row-bottom'>
                                    <td class='reWrapper_corner reCorner_bottom_left'>&nbsp;</td>
                                    <td class='reWrapper_center reCenter_bottom' colspan='3'>&nbsp;</td>
                                    <td class='reWrapper_corner reCorner_bottom_right'>&nbsp;</td>
                                </tr>
                            </tbody>
                        </table>
                    </div>
                </div>
            </div>",
            stateClass,
            Properties.HTMLEditor.editModeDesign,
            Properties.HTMLEditor.editModeHTML,
            Properties.HTMLEditor.editModePreview);
        }

        // Returns fixed markup for the designer and preview states. It is not passed to
        // string.Format, so braces are safe here, but the mode labels are plain English text
        // rather than resources. The HTML and preview mode links carry "hidden" in this markup.
        // CreateChildControls edits the overflow icon container's class string after this method
        // returns, so that class text must stay exactly as written.
        private string GetEditorHTMLDesigner()
        {
            var html =
                @"
                <div class='stylewrapper rich-text-stylewrapper'>
                    <div class='RadEditor Default reWrapper'>
                        <table class='reLayoutWrapper control-table'>
                            <tbody>
                                <tr class='control-table-row rt-row-top'>
                                    <th scope='row' style='display:none;'><span></span></th>
                                    <td class='reWrapper_corner reCorner_top_left'>&nbsp;</td>
                                    <td class='reWrapper_center reCenter_top' colspan='3'>&nbsp;</td>
                                    <td class='reWrapper_corner reCorner_top_right'>&nbsp;</td>
                                </tr>
                                <tr class='control-table-row rt-row-toolbar'>
                                    <th scope='row' style='display:none;'><span>Toolbar's wrapper</span></th>
                                    <td class='reLeftVerticalSide' rowspan='4'>&nbsp;</td>
                                    <td rowspan='4' class='reTlbVertical'></td>
                                    <td class='reToolCell'>
                                        <div class='Default reToolbarWrapper'>
                                            <ul class='reToolbar Default'>
                                                <li class='reGrip grip_first'>&nbsp;</li>
                                                <li>
                                                    <a title='Bold' class='reTool' href='javascript:void(0);' unselectable='on' data-tool='Bold'>
                                                        <span class='Bold' unselectable='on'>&nbsp;</span>
                                                        <svg class='bold-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-bold'/></svg>
                                                    </a>
                                                </li>
                                                <li>
                                                    <a title='Italic' class='reTool' href='javascript:void(0);' unselectable='on' data-tool='Italic'>
                                                        <span class='Italic' unselectable='on'>&nbsp;</span>
                                                        <svg class='italic-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-italic'/></svg>
                                                    </a>
                                                </li>
                                                <li>
                                                    <a title='Underline' class='reTool' href='javascript:void(0);' unselectable='on' data-tool='Underline'>
                                                        <span class='Underline' unselectable='on'>&nbsp;</span>
                                                        <svg class='underline-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-underline'/></svg>
                                                    </a>
                                                </li>
                                                <li class='reGrip grip_last'>&nbsp;</li>
                                            </ul>
                                            <ul class='reToolbar Default'>
                                                <li class='reGrip grip_first'>&nbsp;</li>
                                                <li>
                                                    <a title='Font Name' class='reDropdown' href='javascript:void(0);' unselectable='on' data-tool='FontName'>
                                                        <span class='FontName' unselectable='on'>Verdana</span>
                                                    </a>
                                                </li>
                                                <li>
                                                    <a title='Font Size' class='reDropdown' href='javascript:void(0);' unselectable='on' data-tool='RealFontSize'>
                                                        <span class='RealFontSize' unselectable='on'>11px</span>
                                                    </a>
                                                </li>
                                                <li class='reGrip grip_last'>&nbsp;</li>
                                            </ul>
                                            <ul class='reToolbar Default'>
                                                <li class='reGrip grip_first'>&nbsp;</li>
                                                <li>
                                                    <a title='Align Left' class='reTool' href='javascript:void(0);' unselectable='on' data-tool='JustifyLeft'>
                                                        <span class='JustifyLeft' unselectable='on'>&nbsp;</span>
                                                        <svg class='justifyLeft-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-justify-left'/></svg>
                                                    </a>
                                                </li>
                                                <li>
                                                    <a title='Align Center' class='reTool' href='javascript:void(0);' unselectable='on' data-tool='JustifyCenter'>
                                                        <span class='JustifyCenter' unselectable='on'>&nbsp;</span>
                                                        <svg class='justifyCenter-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-justify-center'/></svg>
                                                    </a>
                                                </li>
                                                <li>
                                                    <a title='Align Right' class='reTool' href='javascript:void(0);' unselectable='on' data-tool='JustifyRight'>
                                                        <span class='JustifyRight' unselectable='on'>&nbsp;</span>
                                                        <svg class='justifyRight-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-justify-right'/></svg>
                                                    </a>
                                                </li>
                                                <li class='reGrip grip_last'>&nbsp;</li>
                                            </ul>
                                            <ul class='reToolbar Default'>
                                                <li class='reGrip grip_first'>&nbsp;</li>
                                                <li>
                                                    <a title='Numbered List' class='reTool' href='javascript:void(0);' unselectable='on' data-tool='InsertOrderedList'>
                                                        <span class='InsertOrderedList' unselectable='on'>&nbsp;</span>
                                                        <svg class='insertOrderedList-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-numbered-list'/></svg>
                                                    </a>
                                                </li>
                                                <li>
                                                    <a title='Bullet List' class='reTool' href='javascript:void(0);' unselectable='on' data-tool='InsertUnorderedList'>
                                                        <span class='InsertUnorderedList' unselectable='on'>&nbsp;</span>
                                                        <svg class='insertUnorderedList-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-bullet-list'/></svg>
                                                    </a>
                                                </li>
                                                <li>
                                                    <a title='Decrease Indent' class='reTool' href='javascript:void(0);' unselectable='on' data-tool='Outdent'>
                                                        <span class='Outdent' unselectable='on'>&nbsp;</span>
                                                        <svg class='outdent-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-decrease-indent'/></svg>
                                                    </a>
                                                </li>
                                                <li>
                                                    <a title='Increase Indent' class='reTool' href='javascript:void(0);' unselectable='on' data-tool='Indent'>
                                                        <span class='Indent' unselectable='on'>&nbsp;</span>
                                                        <svg class='indent-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-increase-indent'/></svg>
                                                    </a>
                                                </li>
                                                <li class='reGrip grip_last'>&nbsp;</li>
                                            </ul>
                                            <ul class='reToolbar Default'>
                                                <li class='reGrip grip_first'>&nbsp;</li>
                                                <li>
                                                    <a title='Text Highlight Color' class='reTool reSplitButton back-color-link' href='javascript:void(0);' unselectable='on' data-tool='BackColor'>
                                                        <div class='sub-wrapper'>
                                                            <span class='BackColor' unselectable='on'>&nbsp;</span>
                                                            <svg class='backColor-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-text-highlight'/></svg>
                                                            <svg class='caret-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-caret'/></svg>
                                                        </div>
                                                        <span class='split_arrow rich-text-tool-arrow'>&nbsp;</span>
                                                    </a>
                                                </li>
                                                <li>
                                                    <a title='Font Color' class='reTool reSplitButton fore-color-link' href='javascript:void(0);' unselectable='on' data-tool='ForeColor'>
                                                        <div class='sub-wrapper'>
                                                            <span class='ForeColor' unselectable='on'>&nbsp;</span>
                                                            <svg class='foreColor-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-font-color'/></svg>
                                                            <svg class='caret-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-caret'/></svg>
                                                        </div>
                                                        <span class='split_arrow rich-text-tool-arrow'>&nbsp;</span>
                                                    </a>
                                                </li>
                                                <li class='reGrip grip_last'>&nbsp;</li>
                                            </ul>
                                            <ul class='reToolbar Default'>
                                                <li class='reGrip grip_first'>&nbsp;</li>
                                                <li>
                                                    <a title='Insert Paragraph' class='reTool' href='javascript:void(0);' unselectable='on' data-tool='InsertParagraph'>
                                                        <span class='InsertParagraph' unselectable='on'>&nbsp;</span>
                                                        <svg class='insertParagraph-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-insert-paragraph'/></svg>
                                                    </a>
                                                </li>
                                                <li class='reGrip grip_last'>&nbsp;</li>
                                            </ul>
                                            <ul class='reToolbar Default'>
                                                <li class='reGrip grip_first'>&nbsp;</li>
                                                <li>
                                                    <a title='Print' class='reTool' href='javascript:void(0);' unselectable='on' data-tool='Print'>
                                                        <span class='Print' unselectable='on'>&nbsp;</span>
                                                        <svg class='print-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-print'/></svg>
                                                    </a>
                                                </li>
                                                <li>
                                                    <a title='Insert Table' class='reTool reSplitButton insert-table-link' href='javascript:void(0);' unselectable='on' data-tool='InsertTable'>
                                                        <span class='InsertTable' unselectable='on'>&nbsp;</span>
                                                        <svg class='insertTable-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-table'/></svg>
                                                        <svg class='caret-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-caret'/></svg>
                                                        <span class='split_arrow rich-text-tool-arrow'>&nbsp;</span>
                                                    </a>
                                                </li>
                                                <li class='reGrip grip_last'>&nbsp;</li>
                                            </ul>
                                        </div>
                                        <div class='rich-text-overflow-dropdown-wrapper'>
                                            <div class='rich-text-overflow-dropdown-icon-container' id='rich-text-overflow_00000000-0000-0000-0000-000000000000_6c4457f5-e70f-7aa4-ca09-679b1e2feeb3'>
                                                <span class='rich-text-overflow-dropdown-icon'></span>
                                            </div>
                                        </div>
                                        <div class='disable-overlay-toolbar disable-overlay'></div>
                                    </td>
                                    <td rowspan='4' id='_e4a92d38-e50c-4c7a-8db9-0012829a9f28_ctl10_ctl00_ctl00_ctl02Right' class='reTlbVertical'></td>
                                    <td rowspan='4' class='reRightVerticalSide'>&nbsp;</td>
                                </tr>
                                <tr class='control-table-row rt-row-content'>
                                    <th scope='row' style='display:none;'>
                                        <span>Content area wrapper</span>
                                    </th>
                                    <td class='reContentCell'>
                                        <div class='richtext-watermark-overlay'>Type a value</div>
                                        <label for='_e4a92d38-e50c-4c7a-8db9-0012829a9f28_ctl10_ctl00_ctl00_ctl02ContentHiddenTextarea' style='display:none;'>RadEditor hidden textarea</label>
                                        <textarea name='_e4a92d38-e50c-4c7a-8db9-0012829a9f28$ctl10$ctl00$ctl00$ctl02' rows='4' cols='20' style='display:none;'></textarea>
                                        <div class='reContentArea reContentAreaToggle editable-area' tabindex='0' contenteditable='true'><br></div>
                                    </td>
                                </tr>
                                <tr class='control-table-row rt-row-mode'>
                                    <th scope='row' style='display:none;'>
                                        <span>RadEditor's bottom area: Design, Html and Preview modes, Statistics module and resize handle.</span>
                                    </th>
                                    <td class='reToolZone'>
                                        <table class='reBottomTable'>
                                            <tbody>
                                                <tr class='control-table-row'>
                                                    <td class='reEditorModesCell'>
                                                        <div class='reEditorModes' id='_e4a92d38-e50c-4c7a-8db9-0012829a9f28_ctl10_ctl00_ctl00_ctl02_ModesWrapper'>
                                                            <ul>
                                                                <li>
                                                                    <a href='javascript:void(0);' title='Design' class='reMode_design  reMode_selected' data-mode-identifier='design'>
                                                                        <span class='reMode_design_icon'></span>
                                                                        <svg class='edit-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-edit'/></svg>
                                                                        <span class='reMode_design_text reMode_text'>Design</span>
                                                                    </a>
                                                                </li>
                                                                <li>
                                                                    <a href='javascript:void(0);' title='HTML' class='reMode_html hidden' data-mode-identifier='html'>
                                                                        <span class='reMode_html_icon'></span>
                                                                        <svg class='html-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-html'/></svg>
                                                                        <span class='reMode_html_text reMode_text'>HTML</span>
                                                                    </a>
                                                                </li>
                                                                <li>
                                                                    <a href='javascript:void(0);' title='Preview' class='reMode_preview hidden' data-mode-identifier='preview'>
                                                                        <span class='reMode_preview_icon'></span>
                                                                        <svg class='preview-svg-icon' viewBox='0 0 16 16'><use href='#svg-icon-richtext-preview'/></svg>
                                                                        <span class='reMode_preview_text reMode_text'>Preview</span>
                                                                    </a>
                                                                </li>
                                                            </ul>
                                                        </div>
                                                    </td>
                                                    <td class='reBottomZone'>&nbsp;</td>
                                                    <td>&nbsp;</td>
                                                </tr>
                                            </tbody>
                                        </table>
                                        <noscript>&lt;p&gt;RadEditor - please enable JavaScript to use the rich text editor.&lt;/p&gt;</noscript>
                                    </td>
                                </tr>
                                <tr class='control-table-row rt-row-extra'>
                                    <th scope='row' style='display:none;'>
                                        <span>RadEditor's Modules - special tools used to provide extra information such as Tag Inspector, Real Time HTML Viewer, Tag Properties and other.</span>
                                    </th>
                                    <td id='_e4a92d38-e50c-4c7a-8db9-0012829a9f28_ctl10_ctl00_ctl00_ctl02Module' class='reToolZone'></td>
                                </tr>
                                <tr class='control-table-row rt-row-bottom'>
                                    <th scope='row' style='display:none;'><span></span></th>
                                    <td class='reWrapper_corner reCorner_bottom_left'>&nbsp;</td>
                                    <td class='reWrapper_center reCenter_bottom' colspan='3'>&nbsp;</td>
                                    <td class='reWrapper_corner reCorner_bottom_right'>&nbsp;</td>
                                </tr>
                        </tbody>
                    </table>
                    <input id='_e4a92d38-e50c-4c7a-8db9-0012829a9f28_ctl10_ctl00_ctl00_ctl02_ClientState' name='_e4a92d38-e50c-4c7a-8db9-0012829a9f28_ctl10_ctl00_ctl00_ctl02_ClientState' type='hidden' autocomplete='off'>
                </div>
            </div>
            <div class='disable-overlay'></div>";

            // Returns the same string on every call; nothing in it depends on the control's
            // options.
            return html;
        }

        // Turns a size string into a Unit. Any '%' anywhere in the string selects a percentage;
        // otherwise "px" is stripped and the rest is parsed as pixels. For example, "40%" becomes
        // Unit.Percentage(40), and "300" or "300px" become Unit.Pixel(300). Decimal or non-numeric
        // text makes Convert.ToInt32 throw a FormatException, and a null input throws before any
        // parsing.
        private static Unit ConvertSize(string input)
        {
            var result = input.Contains('%') ? Unit.Percentage(Convert.ToInt32(input.Replace("%", string.Empty))) : Unit.Pixel(Convert.ToInt32(input.Replace("px", string.Empty)));

            return result;
        }

        /// <summary>
        /// Describes the appearance of the editor content as it appears in "Preview" state
        /// </summary>
        public class PreviewStyle
        {
            private string width { get; set; }

            private string height { get; set; }
        }

        #endregion
    }
}
