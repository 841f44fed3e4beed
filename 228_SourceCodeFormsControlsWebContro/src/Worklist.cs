/*
 * Server-side worklist control that keeps its settings as named options through the base class's
 * GetOption and SetOption and, when its child controls are created, writes the worklist's HTML
 * shell as strings. CreateChildControls branches on State: FormEdit stamps FileVersion and
 * hostURL, then writes a main copy of the markup whose body comes from BuildTableBody and a second
 * worklistTemp copy whose body comes from BuildTableBodyTemp. Every other state writes a single
 * copy with fixed English search labels, and FormDesigner also gets a startup script and an
 * overlay panel. When ViewType is "Grid", both body builders first call
 * GenerateWorklistGridColumns, which deserializes ColumnLayoutConfigurationValueHolder, fills the
 * shared columnHeaders and rows builders, and writes a relabelled JSON array back into that same
 * option. Order matters: columnHeaders is only valid after that call, and the rewritten option is
 * what the next call reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web.Script.Serialization;
using System.Web.UI;
using SourceCode.Forms.Controls.Web.ControlPack.Common.Properties;
using SourceCode.Forms.Controls.Web.ControlPack.Properties;
using SourceCode.Forms.Controls.Web.ControlPack;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Web.Controls.Input;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    /// <summary>
    /// Represents a Worklist Control which inherits from the ControlPack base abstract class.
    /// </summary>
    [ControlTypeDefinition("SourceCode.Forms.Controls.Web.ControlPack.Worklist.Register.xml")]  
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Worklist.Resources.JS.Worklist.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.PickerCollection.Resources.JS.PickerCollectionFilterConfig.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.PickerCollection.Resources.JS.PickerCollectionRedirectConfig.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.PickerCollection.Resources.JS.PickerCollectionAddUserConfig.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.PickerCollection.Resources.JS.PickerCollectionAddOOFException.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.PickerCollection.Resources.JS.PickerCollectionShareConfig.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.PickerCollection.Resources.JS.PickerCollectionSleepConfig.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.PickerCollection.Resources.JS.PickerCollectionOOFConfig.js")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Worklist.Resources.Style.Worklist_Images.css")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Worklist.Resources.Style.Worklist.ControlPack.css")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.PickerCollection.Resources.Style.WorklistPickers.ControlPack.css")]    
    [ClientResources("SourceCode.Forms.Controls.Web.ControlPack.Properties.ReportingCommon")]
    [ClientResources("SourceCode.Forms.Controls.Web.ControlPack.Properties.Worklist")]
    [ClientResources("SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection")]
    class Worklist : ControlPackBase
    {
        // Passes "worklist" and false to ControlPackBase. It then registers the embedded
        // Designer.css resource under the "WorklistDesigner" entry of DesignFormattingPaths, which
        // it reaches through an explicit cast to Shared.IControl.
        public Worklist()
            : base("worklist", false)
        {
            ((Shared.IControl)this).DesignFormattingPaths.Add("WorklistDesigner", "SourceCode.Forms.Controls.Web.ControlPack.Worklist.Resources.Style.Designer.css");
        }

        /// <summary>
        /// IsVisible Property holds information about, if Worklist Control need to visible or not.
        /// </summary>
        [Description("Set worklist to Visible or Hidden.")]
        [DefaultValue(typeof(bool), "true")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public bool IsVisible
        {
            // Backed by option key "isVisible", whose first letter is lower case unlike the
            // property name. true is the fallback passed to both GetOption and SetOption. Renaming
            // the property does not change the stored key.
            get { return base.GetOption<bool>("isVisible", true); }
            set { base.SetOption<bool>("isVisible", value, true); }
        }

        // Read only in the FormEdit branch of CreateChildControls. There the first search bar is
        // shown only when both showSearch and enableSearch are true. The worklistTemp copy and the
        // non-FormEdit markup decide visibility from showSearch alone.
        [Description("Set search to enable or disable.")]
        [DefaultValue(typeof(bool), "true")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public bool enableSearch
        {
            get { return base.GetOption<bool>("enableSearch", true); }
            set { base.SetOption<bool>("enableSearch", value, true); }
        }

        // Option key "ArrayOfColSize". The getter's fallback is the literal string
        // "ArrayOfColSize", while the setter is given String.Empty, so a never-set option reads
        // back as that name.
        [Description("Sets the size of the columns")]        
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public string ArrayOfColSize
        {
            get { return  base.GetOption<string>("ArrayOfColSize", "ArrayOfColSize"); }
            set { base.SetOption<string>("ArrayOfColSize", value, String.Empty); }
        }

        // Option key "Rows", with the same pattern: the getter falls back to the literal "Rows"
        // and the setter is given String.Empty.
        [Description("Sets the rows of the columns")]                        
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String Rows
        {
            get { return base.GetOption<string>("Rows", "Rows"); }
            set { base.SetOption<string>("Rows", value, String.Empty); }
        }

        // Inserted as-is into the _watermark div by both BuildTableBody and BuildTableBodyTemp, so
        // the same text appears in both FormEdit copies. Empty by default.
        [Description("Gets or sets the watermark text to display when no items exist.")]
        [DefaultValue(typeof(string), "")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String WatermarkText
        {
            get { return base.GetOption<string>("WatermarkText", String.Empty); }
            set { base.SetOption<string>("WatermarkText", value, String.Empty); }
        }

        // Option "viewType", default "Grid". CreateChildControls and both body builders compare it
        // with exact, case-sensitive equality. "Grid" adds the column header table and "Simple"
        // adds the select-all row; any other value, such as "grid", gets neither.
        [Description("Gets or sets the entire worklist view style.")]
        [DefaultValue(typeof(string), "Grid")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String ViewType
        {
            get { return base.GetOption<string>("viewType", "Grid"); }
            set { base.SetOption<string>("viewType", value, "Grid"); }
        }

        // String option "ActionMenuItemData" with String.Empty as fallback for both get and set.
        [Description("Get Action Menu Item.")]
        [DefaultValue(typeof(string), " ")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String ActionMenuItemData
        {
            get { return base.GetOption<string>("ActionMenuItemData", String.Empty); }
            set { base.SetOption<string>("ActionMenuItemData", value, String.Empty); }
        }

        // Header text placed in the headerTxt span of every toolbar CreateChildControls writes.
        // Unlike most settings here, it is also offered in the Properties design mode and the View
        // and ReadOnly runtime modes.
        [Description("Gets or sets the text content of the worklist control.")]
        [DefaultValue(typeof(string), "")]
        [SupportedDesignModes(SupportedDesignModes.View | SupportedDesignModes.Properties)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit | SupportedRuntimeModes.View | SupportedRuntimeModes.ReadOnly)]
        public String Text
        {
            get { return base.GetOption<string>("text", String.Empty); }
            set { base.SetOption<string>("text", value, String.Empty); }
        }

        // Css settings
        [Description("Gets or sets the width of the worklist control. " +
            "This affects the worklist layout within the bounds of the worklist control.")]
        [DefaultValue(typeof(string), "100%")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String Width
        {
            // Used as the disabled overlay's width and as the control's own style width. Before it
            // is written into the style attribute, CreateChildControls appends "px" when the value
            // ends with neither "px" (any case) nor "%". For example, "600" becomes "600px" and
            // "100%" is kept.
            get { return base.GetOption<string>("Width", "100%"); }
            set { base.SetOption<string>("Width", value, "100%"); }
        }

        [Description("Gets or sets the height of the worklist control.")]
        [DefaultValue(typeof(string), "auto")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String Height
        {
            // Fallback "auto". Applied to the outer worklist div and the disabled overlay, and in
            // BuildTableBodyTemp to the scrolling body div. It is not given a unit the way Width
            // is.
            get { return base.GetOption<string>("Height", "auto"); }
            set { base.SetOption<string>("Height", value, "auto"); }
        }

        // When false, the FormEdit branch adds the hide-toolbars class to the OOF, search,
        // checkbox and filter buttons; the refresh button never gets it. The non-FormEdit markup
        // does not consult this flag.
        [Description("Set worklist to Hide or Show Worklist toolbar.")]
        [DefaultValue(typeof(bool), "true")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public bool showToolBar
        {
            get { return base.GetOption<bool>("showToolBar", true); }
            set { base.SetOption<bool>("showToolBar", value, true); }
        }

        // Bool option "showFilter", default true. Not consulted by the markup builders in this
        // class.
        [Description("Set worklist to Hide or Show Worklist Filter Button.")]
        [DefaultValue(typeof(bool), "true")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public bool showFilter
        {
            get { return base.GetOption<bool>("showFilter", true); }
            set { base.SetOption<bool>("showFilter", value, true); }
        }

        // Default false. In FormEdit it picks the search button class: "SearchInputOff" when true,
        // "OptionSelectBorderOff" when false. In every branch it also decides whether a search bar
        // is displayed; the first FormEdit bar additionally needs enableSearch.
        [Description("Set worklist to Hide or Show Worklist Search Button.")]
        [DefaultValue(typeof(bool), "false")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public bool showSearch
        {
            get { return base.GetOption<bool>("showSearch", false); }
            set { base.SetOption<bool>("showSearch", value, false); }
        }

        // Bool option under key "showRelease", default true; the toolbar markup in this class does
        // not read it.
        [Description("Set worklist to Hide or Show Worklist Release Button.")]
        [DefaultValue(typeof(bool), "true")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public bool ShowRelease
        {
            get { return base.GetOption<bool>("showRelease", true); }
            set { base.SetOption<bool>("showRelease", value, true); }
        }

        // Bool option under key "showSleep", default true.
        [Description("Set worklist to Hide or Show Worklist Sleep Button.")]
        [DefaultValue(typeof(bool), "true")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public bool ShowSleep
        {
            get { return base.GetOption<bool>("showSleep", true); }
            set { base.SetOption<bool>("showSleep", value, true); }
        }

        // Bool option under key "showRedirect", default true.
        [Description("Set worklist to Hide or Show Worklist Redirect Button.")]
        [DefaultValue(typeof(bool), "true")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public bool ShowRedirect
        {
            get { return base.GetOption<bool>("showRedirect", true); }
            set { base.SetOption<bool>("showRedirect", value, true); }
        }

        // Bool option under key "showShare", default true.
        [Description("Set worklist to Hide or Show Worklist Share Button.")]
        [DefaultValue(typeof(bool), "true")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public bool ShowShare
        {
            get { return base.GetOption<bool>("showShare", true); }
            set { base.SetOption<bool>("showShare", value, true); }
        }

        // String option "sharedUsers", empty by default.
        [Description("Get or set Listview sharedusers")]
        [DefaultValue(typeof(string), "")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public string SharedUsers
        {
            get { return base.GetOption<string>("sharedUsers", string.Empty); }
            set { base.SetOption<string>("sharedUsers", value, string.Empty); }
        }

        // Integer option "DisplayRowValue" with 10 as the fallback for both get and set; it is the
        // only int-typed setting on the control.
        [Description("This Property sets how many items are loaded at a time, and when [LoadMore] is pressed how many are added at a time")]
        [DefaultValue(typeof(string), "10")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public int DisplayRowValue
        {
            get { return base.GetOption<int>("DisplayRowValue", 10); }
            set { base.SetOption<int>("DisplayRowValue", value, 10); }
        }

        [Description("This Property sets The Default Server URL")]
        [DefaultValue(typeof(string), "http://")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public string ServerURL
        {
            get { return base.GetOption<string>("ServerURL", "http://"); }
            set { base.SetOption<string>("ServerURL", value, "http://"); }
        }

        // Fallback "(Default)", parentheses included, so comparisons against it must include them.
        [Description("This Property sets the grouping")]
        [DefaultValue(typeof(string), "(Default)")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public string FilterGrouping
        {
            get { return base.GetOption<string>("FilterGrouping", "(Default)"); }
            set { base.SetOption<string>("FilterGrouping", value, "(Default)"); }
        }

        // Has no DefaultValue attribute. Its fallback is computed by GetDefaultFilterString on
        // every get and set, so an unset option always reads as that method's current JSON.
        [Description("This Property sets filter And, Or, SORT etc")]        
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String FilterGroupingString
        {
            get { return base.GetOption<string>("FilterGroupingString", GetDefaultFilterString()); }
            set { base.SetOption<string>("FilterGroupingString", value, GetDefaultFilterString()); }
        }

        // Kept as a string, not a number; the fallback is the word "none".
        [Description("This property sets how often the worklist refreshes")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String RefreshInterval
        {
            get { return base.GetOption<string>("RefreshInterval", "none"); }
            set { base.SetOption<string>("RefreshInterval", value, "none"); }
        }

        // Bool option "IsShortView", default true.
        [Description("This property sets visibility of the Worklist date in compressed format")]
        [DefaultValue(typeof(string), "true")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public bool IsShortView
        {
            get { return base.GetOption<bool>("IsShortView", true); }
            set { base.SetOption<bool>("IsShortView", value, true); }
        }

        // This property and the column properties that follow, through Status, share one pattern:
        // a string option keyed by the property name in lower camel case (for example
        // "processGUID", "eventMetaData"), with "none" as fallback. Most of these keys equal the
        // GetWorklistColumns keys apart from the first letter's case. The builders in this class
        // do not read them.
        [Description("This Property holds information about, the Worklist Column to be shown is Priority")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String Priority
        {
            get { return base.GetOption<string>("priority", "none"); }
            set { base.SetOption<string>("priority", value, "none"); }
        }

        [Description("This Property holds information about, the Worklist Column to be shown is event name")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String EventName
        {
            get { return base.GetOption<string>("eventName", "none"); }
            set { base.SetOption<string>("eventName", value, "none"); }
        }

        [Description("This Property holds information about, the Worklist Column to be shown is event meta data")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String EventMetaData
        {
            get { return base.GetOption<string>("eventMetaData", "none"); }
            set { base.SetOption<string>("eventMetaData", value, "none"); }
        }

        [Description("This Property holds information about, the Worklist Column to be shown is process description")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String ProcessDescription
        {
            get { return base.GetOption<string>("processDescription", "none"); }
            set { base.SetOption<string>("processDescription", value, "none"); }
        }

        [Description("This Property holds information about, the Worklist Column to be shown is process meta data")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String ProcessMetadata
        {
            get { return base.GetOption<string>("processMetadata", "none"); }
            set { base.SetOption<string>("processMetadata", value, "none"); }
        }

        [Description("This Property holds information about, the Worklist Column to be shown is activity start date")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String ActivityStartDate
        {
            get { return base.GetOption<string>("activityStartDate", "none"); }
            set { base.SetOption<string>("activityStartDate", value, "none"); }
        }

        [Description("This Property holds information about, the Worklist Column to be shown is original destination")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String OriginalDestination
        {
            get { return base.GetOption<string>("originalDestination", "none"); }
            set { base.SetOption<string>("originalDestination", value, "none"); }
        }

        [Description("This Property holds information about, the Worklist Column to be shown is activity expected duration")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String ActivityExpectedDuration
        {
            get { return base.GetOption<string>("activityExpectedDuration", "none"); }
            set { base.SetOption<string>("activityExpectedDuration", value, "none"); }
        }

        [Description("This Property holds information about, the Worklist Column to be shown is activity instance overdue")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String ActivityInstanceOverdue
        {
            get { return base.GetOption<string>("activityInstanceOverdue", "none"); }
            set { base.SetOption<string>("activityInstanceOverdue", value, "none"); }
        }

        [Description("This Property holds information about, the Worklist Column to be shown is event description")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String EventDescription
        {
            get { return base.GetOption<string>("eventDescription", "none"); }
            set { base.SetOption<string>("eventDescription", value, "none"); }
        }

        [Description("This Property holds information about, the Worklist Column to be shown is process folder")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String ProcessFolder
        {
            get { return base.GetOption<string>("processFolder", "none"); }
            set { base.SetOption<string>("processFolder", value, "none"); }
        }

        [Description("This Property holds information about, the Worklist Column to be shown is process start date")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String ProcessStartDate
        {
            get { return base.GetOption<string>("processStartDate", "none"); }
            set { base.SetOption<string>("processStartDate", value, "none"); }
        }

        [Description("This Property holds information about, the Worklist Column to be shown is worklist item.")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String ProcessStatus
        {
            get { return base.GetOption<string>("processStatus", "none"); }
            set { base.SetOption<string>("processStatus", value, "none"); }
        }

        [Description("This Property holds information about, the Worklist Column to be shown is event priority")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String EventPriority
        {
            get { return base.GetOption<string>("eventPriority", "none"); }
            set { base.SetOption<string>("eventPriority", value, "none"); }
        }

        // Key "data"; unlike its neighbours, it has no counterpart among the GetWorklistColumns
        // keys, while that list's DueDate has no property here.
        [Description("This Property holds information about, the Worklist Column to be shown is data")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String Data
        {
            get { return base.GetOption<string>("data", "none"); }
            set { base.SetOption<string>("data", value, "none"); }
        }

        [Description("This Property holds information about, the Worklist Column to be shown is event start date")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String EventStartDate
        {
            get { return base.GetOption<string>("eventStartDate", "none"); }
            set { base.SetOption<string>("eventStartDate", value, "none"); }
        }

        [Description("This Property holds information about, the Worklist Column to be shown is process id")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String ProcessID
        {
            get { return base.GetOption<string>("processID", "none"); }
            set { base.SetOption<string>("processID", value, "none"); }
        }

        [Description("This Property holds information about, the Worklist Column to be shown is process expected duration")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String ProcessExpectedDuration
        {
            get { return base.GetOption<string>("processExpectedDuration", "none"); }
            set { base.SetOption<string>("processExpectedDuration", value, "none"); }
        }

        [Description("This Property holds information about, the Worklist Column to be shown is activity meta data")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String ActivityMetadata
        {
            get { return base.GetOption<string>("activityMetadata", "none"); }
            set { base.SetOption<string>("activityMetadata", value, "none"); }
        }

        [Description("This Property holds information about, the Worklist Column to be shown is activity instance priority")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String ActivityInstancePriority
        {
            get { return base.GetOption<string>("activityInstancePriority", "none"); }
            set { base.SetOption<string>("activityInstancePriority", value, "none"); }
        }

        [Description("This Property holds information about, the Worklist Column to be shown is serial number")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String SerialNumber
        {
            get { return base.GetOption<string>("serialNumber", "none"); }
            set { base.SetOption<string>("serialNumber", value, "none"); }
        }

        [Description("This Property holds information about, the Worklist Column to be shown is event expected duration")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String EventExpectedDuration
        {
            get { return base.GetOption<string>("eventExpectedDuration", "none"); }
            set { base.SetOption<string>("eventExpectedDuration", value, "none"); }
        }

        [Description("This Property holds information about, the Worklist Column to be shown is process full name")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String ProcessFullName
        {
            get { return base.GetOption<string>("processFullName", "none"); }
            set { base.SetOption<string>("processFullName", value, "none"); }
        }

        [Description("This Property holds information about, the Worklist Column to be shown is process guid")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String ProcessGUID
        {
            get { return base.GetOption<string>("processGUID", "none"); }
            set { base.SetOption<string>("processGUID", value, "none"); }
        }

        [Description("This Property holds information about, the Worklist Column to be shown is activity description")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String ActivityDescription
        {
            get { return base.GetOption<string>("activityDescription", "none"); }
            set { base.SetOption<string>("activityDescription", value, "none"); }
        }

        [Description("This Property holds information about, the Worklist Column to be shown is folio")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String Folio
        {
            get { return base.GetOption<string>("folio", "none"); }
            set { base.SetOption<string>("folio", value, "none"); }
        }

        [Description("This Property holds information about, the Worklist Column to be shown is process name")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String ProcessName
        {
            get { return base.GetOption<string>("processName", "none"); }
            set { base.SetOption<string>("processName", value, "none"); }
        }

        [Description("This Property holds information about, the Worklist Column to be shown is activity name")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String ActivityName
        {
            get { return base.GetOption<string>("activityName", "none"); }
            set { base.SetOption<string>("activityName", value, "none"); }
        }

        [Description("This Property holds information about, the Worklist Column to be shown is activity display name")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String ActivityDisplayName
        {
            get { return base.GetOption<string>("activityDisplayName", "none"); }
            set { base.SetOption<string>("activityDisplayName", value, "none"); }
        }

        [Description("This Property holds information about, the Worklist Column to be shown is status")]
        [DefaultValue(typeof(string), "none")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String Status
        {
            get { return base.GetOption<string>("status", "none"); }
            set { base.SetOption<string>("status", value, "none"); }
        }

        // Option key is "viewFlowUrl", cased differently from the property name. Empty by default.
        [Description("This Property holds information about, if worklist need to open forms in default view or in view specified in this property")]
        [DefaultValue(typeof(string), "")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String ViewFlowURL
        {
            get { return base.GetOption<string>("viewFlowUrl", string.Empty); }
            set { base.SetOption<string>("viewFlowUrl", value, string.Empty); }
        }

        // Plain string option with fallback "Simple". It is separate from ViewType, and nothing in
        // this class compares it.
        [Description("This Property holds information about, if startline need to seen or not")]
        [DefaultValue(typeof(string), "Simple")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String ColumnLayoutConfiguration
        {
            get { return base.GetOption<string>("columnLayoutConfiguration", "Simple"); }
            set { base.SetOption<string>("columnLayoutConfiguration", value, "Simple"); }
        }
        // JSON array of key/value/width objects. GenerateWorklistGridColumns deserializes it and
        // then overwrites it through this setter with relabelled entries. When unset, both
        // accessors fall back to GetDefualtGridLayoutConfigurationValue, whose four entries carry
        // no width.
        [Description("This Property holds information about, Worklist columns configuration")]
        
        [DefaultValue(typeof(string), "Simple")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String ColumnLayoutConfigurationValueHolder
        {
            get { return base.GetOption<string>("columnLayoutConfigurationValueHolder", GetDefualtGridLayoutConfigurationValue()); }
            set { base.SetOption<string>("columnLayoutConfigurationValueHolder", value, GetDefualtGridLayoutConfigurationValue()); }
        }

        // In FormEdit, CreateChildControls overwrites this option on every render with the value
        // GetUrlFromEnvironmentField returns for the request scheme, so a value set beforehand is
        // replaced there.
        [Description("This Property holds information about, The Default server window location protocol http or https based on the users current protocol")]
        [DefaultValue(typeof(string), "")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public String hostURL
        {
            get { return base.GetOption<string>("hostURL", string.Empty); }
            set { base.SetOption<string>("hostURL", value, string.Empty); }
        }

        // Bool option "showOOF", default true.
        [Description("This Property Sets Out of Office Button Visibility")]
        [DefaultValue(typeof(bool), "true")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public bool ShowOOF
        {
            get { return base.GetOption<bool>("showOOF", true); }
            set { base.SetOption<bool>("showOOF", value, true); }
        }

        // In FormEdit this is set on each render to the executing assembly's Version.ToString(),
        // the four-part major.minor.build.revision form, replacing any stored value.
        [Description("This Property Stores the file version")]
        [DefaultValue(typeof(bool), "")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public string FileVersion
        {
            get { return base.GetOption<string>("fileVersion", string.Empty); }
            set { base.SetOption<string>("fileVersion", value, string.Empty); }
        }

        // String option "filterBehavior" with an empty fallback and no DefaultValue attribute.
        [Description("This Proptery store the FilterBehavior ")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public string FilterBehavior
        {
            get { return base.GetOption<string>("filterBehavior", string.Empty); }
            set { base.SetOption<string>("filterBehavior", value, string.Empty); }
        }

        // Bool option "folioWatermark" whose fallback is false.
        [Description("This Proptery store the Folio watermark for the data")]
        [DefaultValue(typeof(string), "")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public bool FolioWatermark
        {
            get { return base.GetOption<bool>("folioWatermark", false); }
            set { base.SetOption<bool>("folioWatermark", value, false); }
        }

        // String option "folioWatermarkFormat" with an empty-string fallback.
        [Description("This Proptery store the Folio watermark formatt for the data")]
        [DefaultValue(typeof(string), "")]
        [SupportedDesignModes(SupportedDesignModes.View)]
        [SupportedRuntimeModes(SupportedRuntimeModes.FormEdit)]
        public string FolioWatermarkFormat
        {
            get { return base.GetOption<string>("folioWatermarkFormat", string.Empty); }
            set { base.SetOption<string>("folioWatermarkFormat", value, string.Empty); }
        }

        /// <summary>
        /// GetDefaultFilterString Method returns Default filter string for in Worklist Control
        /// </summary>
        /// <returns>String</returns>
        public String GetDefaultFilterString()
        {
            // Filter clause: WorklistItemStatus compared NotEqual against value "3" (initialValue
            // "Sleep"), typed Integer and joined with And. Operator keys appear in both casings,
            // compareOperator/compareoperator and logicalOperator/logicoperator, so both spellings
            // are present in the JSON.
            var filter = "{\"field\":\"WorklistItemStatus\",\"compareOperator\":\"NotEqual\",\"compareoperator\":\"NotEqual\",\"initialValue\":\"Sleep\",\"converted\":\"3\",\"value\":\"3\",\"logicalOperator\":\"And\",\"logicoperator\":\"And\",\"type\":\"filter\",\"dataType\":\"Integer\"}";
            // Sort clause ordering by eventStartDate descending, newest first.
            var sort = "{\"type\":\"sort\",\"sortfield\":\"eventStartDate\",\"order\":\"Descending\"}";

            // Wraps the two objects in one JSON array, filter first and then sort. The method has
            // no inputs, so every call returns an equal string.
            string output = "[" + filter + "," + sort + "]";

            return output;            
        }

        // Builds the default grid layout as a JSON array of four columns (ActivityName, Folio,
        // EventStartDate, ProcessName), each paired with its PickerCollection label. No width is
        // written, so these entries deserialize with a null width. Labels are concatenated as they
        // are, so they must contain no double quote or backslash for the JSON to parse.
        public String GetDefualtGridLayoutConfigurationValue()
        {
            // The strongly typed resource lookups use the current UI culture, so the default
            // layout text differs per language.
            string activityName = SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.ActivityName;
            string folio = SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Folio;
            string eventStartDate = SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.EventStartDate;
            string processName = SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.ProcessName;
            // With a label L for ActivityName, the first element reads
            // {"key":"ActivityName","value":"L"}; the other three follow in the same shape and
            // order.
            string output = "[{\"key\":\"ActivityName\",\"value\":\"" + activityName + "\"},{\"key\":\"Folio\",\"value\":\"" + folio + "\"},{\"key\":\"EventStartDate\",\"value\":\"" + eventStartDate + "\"},{\"key\":\"ProcessName\",\"value\":\"" + processName + "\"}]";

            return output;
        }

        // One entry of the column catalogue. key is the invariant column identifier, value its
        // localized label, and category its localized group label. As a struct, each array slot
        // holds its own copy.
        public struct WorklistColumn
        {
            public string key;
            public string value;
            public string category;
        }

        // Static catalogue of 26 selectable columns built from three parallel arrays read by the
        // same index: colValue, category and key. Index i in each array must describe the same
        // column; inserting into one array without the others shifts every later pairing.
        public static WorklistColumn[] GetWorklistColumns()
        {
            // Localized labels, in exactly the same order as the key array below.
            string[] colValue = {
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.OriginalDestination,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.ActivityDescription,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.ActivityExpectedDuration,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.ActivityInstanceOverdue,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.ActivityMetadata,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.ActivityName,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.ActivityStartDate,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.EventDescription,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.EventExpectedDuration,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.EventMetaData,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.EventName,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.EventStartDate,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Folio,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Priority,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.ProcessDescription,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.ProcessExpectedDuration,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.ProcessFolder,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.ProcessFullName,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.ProcessGUID,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.ProcessMetadata,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.ProcessName,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.ProcessStartDate,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.ProcessStatus,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.SerialNumber,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Status,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.DueDate
            };

            // Category for each position. Positions 0, 5, 6, 12 and 20 (OriginalDestination,
            // ActivityName, ActivityStartDate, Folio, ProcessName) are Popular; 1 to 4 are
            // Activity; 7 to 11 are Event; all remaining positions are Task.
            string[] category = {
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Popular,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Activity,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Activity,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Activity,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Activity,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Popular,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Popular,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Event,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Event,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Event,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Event,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Event,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Popular,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Task,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Task,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Task,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Task,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Task,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Task,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Task,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Popular,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Task,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Task,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Task,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Task,
                SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Task

            };

            // Invariant identifiers, spelled like the resource property names used for colValue.
            // GenerateWorklistGridColumns passes such names to ResourceManager.GetString to get
            // labels.
            string[] key = {
                "OriginalDestination",
                "ActivityDescription",
                "ActivityExpectedDuration",
                "ActivityInstanceOverdue",
                "ActivityMetadata",
                "ActivityName",
                "ActivityStartDate",
                "EventDescription",
                "EventExpectedDuration",
                "EventMetaData",
                "EventName",
                "EventStartDate",
                "Folio",
                "Priority",
                "ProcessDescription",
                "ProcessExpectedDuration",
                "ProcessFolder",
                "ProcessFullName",
                "ProcessGUID",
                "ProcessMetadata",
                "ProcessName",
                "ProcessStartDate",
                "ProcessStatus",
                "SerialNumber",
                "Status",
                "DueDate"
            };

              // Sized from colValue, so the loop throws IndexOutOfRangeException if key or
              // category is shorter; extra entries in a longer array are ignored.
              WorklistColumn[] list = new WorklistColumn[colValue.Length];
            for (int i = 0; i < colValue.Length; i++)
            {
                // Copies the three values at index i into one entry. For example, i = 12 gives key
                // "Folio", the Folio label and the Popular label.
                WorklistColumn singlecolumn = new WorklistColumn
                {
                    key = key[i],
                    value = colValue[i],
                    category = category[i]
                };
                list[i] = singlecolumn;
            }

            // A new array is built on every call, so changing it does not affect later callers.
            return list;
        }

        
        /// <summary>
        /// This Method Generates Grid Column String
        /// </summary>
        private void GenerateWorklistGridColumns()
        {
            //Generate Column Headers
            var serializer = new JavaScriptSerializer();
            // Reads the current option: either the JSON default or what an earlier call wrote
            // back. JavaScriptSerializer maps each object's key, value and width onto
            // WorklistGridColumns and leaves any absent property null.
            var input = ColumnLayoutConfigurationValueHolder;
            // Malformed JSON makes Deserialize throw, and the exception propagates out of
            // CreateChildControls.
            var result = serializer.Deserialize<WorklistGridColumns[]>(input);

            // All three builders are replaced on every call. FormEdit calls this twice, through
            // BuildTableBody and BuildTableBodyTemp, and each call rebuilds from scratch instead
            // of appending.
            UpdatedColumnLayoutConfigurationValueHolder = new StringBuilder();
            columnHeaders = new StringBuilder();
            rows = new StringBuilder();

            string key = "";
            string value = "";

            for (var i = 0; i < result.Length; i++)
            {
                // An entry without a key leaves result[i].key null, and ToString then throws
                // NullReferenceException.
                key = result[i].key.ToString();
                // The label is looked up by key in the PickerCollection resources for the current
                // culture, and the value stored in the JSON is discarded. An unknown key yields
                // null, which AppendFormat writes as an empty string.
                value = SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.ResourceManager.GetString(key);

                // Writes each entry with backslash-escaped quotes and a trailing comma; the outer
                // braces are doubled because this is a format string. For key Folio, label Folio
                // and width 120 the fragment is
                // {\"key\":\"Folio\",\"value\":\"Folio\",\"width\":\"120\"}, and a null width
                // yields "".
                UpdatedColumnLayoutConfigurationValueHolder.AppendFormat("{{\\\"key\\\":\\\"{0}\\\",\\\"value\\\":\\\"{1}\\\",\\\"width\\\":\\\"{2}\\\"}},", key, value, result[i].width);

                // Only the first configured column gets the extra WorklistItemFirstCell class on
                // its row cell; later columns get WorklistItemGridCell alone.
                if (i == 0)
                {
                    // data-key carries the invariant key, while title and the visible text both
                    // carry the resource label, so headers follow the current culture.
                    columnHeaders.AppendFormat(@"
			<th class='worklist-grid-column-header' unselectable='on' data-order='none' data-key='{0}' title='{1}' tabIndex='0'>
				<div class='worklist-grid-column-header-cell'>
					<span class='worklist-grid-column-header-cell-text'>{1}</span>
					<div class='worklist-grid-column-divider'></div>
				</div>
			</td>", key, SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.ResourceManager.GetString(key));
                    // rows collects one empty td per configured column, in the same order as the
                    // headers.
                    rows.Append(@"
			<td unselectable='on' class='WorklistItemFirstCell WorklistItemGridCell' ></td>");
                }
                else
                {
                    columnHeaders.AppendFormat(@"
			<th class='worklist-grid-column-header' unselectable='on' data-order='none' data-key='{0}' title='{1}' tabIndex='0'>
				<div class='worklist-grid-column-header-cell'>
					<span class='worklist-grid-column-header-cell-text'>{1}</span>
					<div class='worklist-grid-column-divider'></div>
				</div>
			</th>", key, SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.ResourceManager.GetString(key));
                    rows.Append(@"
			<td unselectable='on' class='WorklistItemGridCell' ></td>");
                }
            }
            // Turns the fragments into a JSON array. Insert adds "[" in front; Remove, whose
            // Length argument is read after the Insert, drops the trailing comma; "]" closes the
            // array; and Replace deletes every backslash so \" becomes ". Trace for columns A and
            // B: {\"…A\"},{\"…B\"}, becomes [{"…A"},{"…B"}]. Backslashes inside labels are deleted
            // too. The setter stores the result, and the next call reads it back intact because
            // each entry keeps key and width.
            ColumnLayoutConfigurationValueHolder = UpdatedColumnLayoutConfigurationValueHolder.Insert(0, "[").Remove(UpdatedColumnLayoutConfigurationValueHolder.Length - 1, 1).AppendFormat("]").ToString().Replace("\\", "");
        }

        /// <summary>
        /// raise this method in load event
        /// </summary>
        protected override void CreateChildControls()
        {
            // sets the css class for this control            
            this.CssClass.Add("ControlPack-Worklist");

            // Only FormEdit renders the full markup with tooltips, localized search options and
            // the second worklistTemp copy. Every other state, FormDesigner included, takes the
            // else branch.
            if (this.State == ControlState.FormEdit)
            {
                // The version comes from the assembly containing this class and is stored in
                // FileVersion on every FormEdit render.
                Assembly assem = Assembly.GetExecutingAssembly();
                FileVersion = assem.GetName().Version.ToString();
                //To avoid the control to go inactive on post back
                this.Enabled = true;
                // Passes the request's URL scheme (for example "https") to the base helper and
                // stores its result in the hostURL option.
                string urlFromEnvironmentField = GetUrlFromEnvironmentField(Context.Request.Url.Scheme);
                this.hostURL = urlFromEnvironmentField;
                this.CssClass.Add("runtime");
                var htmlstr = new StringBuilder();

                // Every generated element id starts with the server ID plus an underscore. For
                // example, ID "Worklist1" yields ids such as "Worklist1_searchInput" and
                // "Worklist1_OOFInput".
                string controlhashid = ID + "_";

                // Chooses the search button class: showSearch true gives SearchInputOff, false
                // gives OptionSelectBorderOff.
                var showSearchClass = (showSearch) ? "SearchInputOff" : "OptionSelectBorderOff";

                // Stays empty unless showToolBar is false. The class is then appended to every
                // toolbar button except refresh.
                var hideTools = "";
                if (!showToolBar)
                {
                    hideTools = "hide-toolbars";
                }

                // Wrapper div with class stylewrapper. All generated markup goes into its
                // InnerHtml at the end, so none of that HTML is parsed into server controls.
                var htmlGeneric = new System.Web.UI.HtmlControls.HtmlGenericControl();
                htmlGeneric.TagName = "div";
                htmlGeneric.Attributes.Add("class", "stylewrapper");
                // Placeholder map: 0 id prefix, 1 Text, 2 Width, 3 Height, 4 search class, 5
                // hide-toolbars class, 6 to 10 localized tooltips for filter, search, multiselect,
                // refresh and OOF. The SourceCodeFormsControlsWorklist div opened here stays open
                // until the WorklistItemSectionCell block appended below closes it, so these
                // appends must keep their order.
                htmlstr.AppendFormat(@"
					<div id='{0}SourceCodeFormsControlsWorklist' class='SourceCodeFormsControlsWorklist RuntimeWorklistMain' style='height:{3}'>
						<div id='{0}DisabledDivCover' class='worklistDisabledOverlay' style='width:{2}; height:{3};'></div>
						<table class='nav'>
							<tr>
								<td class='worklistToolbarHeaderTextWrapper'>
									<span class='headerTxt'>{1}</span>
								</td>
								<td class='worklistToolbarIconWrapper'>
									<input title=""{10}"" id='{0}OOFInput' type='button' value='' class='OOFInput worklist-btn {5}' >
									<input title=""{7}"" id='{0}searchInput' type='button' value='' class='SearchInput worklist-btn {4} {5}' >
									<input title=""{8}"" id='{0}checkboxInput' type='button' value='' class='CheckboxInput worklist-btn OptionSelectBorderOff {5}'>
									<input title=""{6}"" id='{0}filterInput' type='button' value='' class='FilterInput FilterInputOff worklist-btn OptionSelectBorderOff {5}'>
									<input title=""{9}"" id='{0}refreshInput' type='button' class='RefreshInput worklist-btn OptionSelectBorderOff'>
								</td>
							</tr>
						</table>",
                        controlhashid, Text, Width, Height, showSearchClass, hideTools, SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.FilterSortToolTip, SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Search, SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Multiselect, SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Refresh, SourceCode.Forms.Controls.Web.ControlPack.Properties.Worklist.OOFButtonTooltip);


                //Render Search Control
                TextWriter tw = new StringWriter();
                // Renders the search Textbox into a string through a throwaway HtmlTextWriter
                // instead of adding it to Controls; it takes part only as the markup in
                // placeholder {4}.
                HtmlTextWriter writerTemp = new HtmlTextWriter(tw);
                var searchControlField = (Control)new Textbox { ID = this.ID + "_SearchInputBox" };
                searchControlField.RenderControl(writerTemp);
                // Shows the first search bar only when both showSearch and enableSearch are true;
                // otherwise display:none hides it.
                var titleVisibility = (showSearch && enableSearch) ? "display: table;" : "display:none";

                // Placeholders 7 to 11 give the five match options localized text, while their
                // value attributes stay the fixed English strings. 12 and 13 are the Match and
                // Search labels, 6 the execute-search tooltip and 14 the expander tooltip.
                htmlstr.AppendFormat(@"
							<div class='searchBar' style='{5}; width:100%;'>
								<table style='width: 50%; float: right; margin: 5px; color: black; font-size: 11px'>
									<tr style='height: 23px'>
									  <td style='width: 50px; line-height: 0;'>{13}:</td>
									  <td style='width: 15px'><a href='javascript:void(0);'style='float: left; display:inline' id='{0}SearchSelect' class='SearchSelect worklist-search-expander' title='{14}'></a></td>
									  <td style='width: 100%'>{4}</td>
									  <td>
										<div class='WorklistThemeIconContainer worklist-execute-search-icon' title='{6}' tabIndex='0'>
											<a href='javascript:void(0);' id='{0}SearchActionButton' class='searchAdvBtn' tabIndex='-1'></a>
										</div>
									  </td>
									  <td class='SearchClearTD'>
											<div style='float: left' class='worklist-search-clear-outer-wrapper'>
												<div class='SearchBoxTD WorklistThemeIconContainer' tabIndex='0'>
													<a href='javascript:void(0);' id='{0}SearchClear' class='SearchClear' title='{2}' tabIndex='-1'></a>
												</div>
											</div>
									  </td>
									</tr>
									<tr class='matchRow' style='display: none'>
										<td style='width: 50px'>{12}:</td>
										<td style='width: 15px'></td>
										<td style='width: 100%; padding-top: 3px' colspan='3'>
											<div class='worklist-filter-dropdown-outer-wrapper' title='{3}'>
												<select id='{0}MatchTypeDrop'>
													<option value='Contains'>{7}</option>
													<option value='Begins With'>{8}</option>
													<option value='Ends With'>{9}</option>
													<option value='Equals'>{10}</option>
													<option value='Not Equals'>{11}</option>
												</select>
											</div>
										</td>
									</tr>
								</table>
							</div>
				",
                        controlhashid, Properties.PickerCollection.WorklistSearchButton, Properties.PickerCollection.WorklistClearSearchButton, Properties.PickerCollection.WorklistSearchCriteria, tw.ToString(), titleVisibility, Properties.PickerCollection.SearchAllItems, Properties.PickerCollection.Contains, Properties.PickerCollection.BeginsWith, Properties.PickerCollection.EndsWith, Properties.PickerCollection.Equal, Properties.PickerCollection.NotEquals, SourceCode.Forms.Controls.Web.ControlPack.Properties.Worklist.labelMatch, SourceCode.Forms.Controls.Web.ControlPack.Properties.Worklist.labelSearch, Properties.PickerCollection.ExpandSearchCriteria);
                // The select-all row appears only in the Simple view; Grid instead puts its
                // select-all checkbox in the header table from BuildTableBody.
                if (ViewType == "Simple")
                {
                    htmlstr.AppendFormat(@"
						<div class='SelectAllSimpleSectionRow' >
								<table class='SelectAllMainTable' cellpadding='0px' cellspacing='0px' style='display: table;'>
									<tbody>
										<tr>
											<td class='SelectAllTD'>
												<div class='SelectAllTD'>
													<div class='checkbox-outer-panel smartform-checkbox_selectall'>
														<label class='input-control checkbox' data-defaultvalue = 'false'>
															<input type='checkbox' id='{0}SelectAllSimple' class='WorklistItemCheckbox AllWorklistCheckBoxes' value tabindex='0'>
														</label>
													</div>
												</div>
												<div class='searchHeaderText'>{1}</div>
											</td>
										</tr>
									</tbody>
								</table>
						</div>", controlhashid, Properties.PickerCollection.SelectAll);
                }
                // Fills the section cell with BuildTableBody(), which in Grid view also
                // regenerates columnHeaders and rewrites ColumnLayoutConfigurationValueHolder, and
                // closes the main worklist div.
                htmlstr.AppendFormat(@"
						<div class='WorklistItemSectionCell'>
							{1}
						</div>
					</div>
				", Height, BuildTableBody());

                // Starts the second copy, marked worklistTemp, with the same id prefix as the
                // first. Its placeholder order differs: 1 is the filter tooltip, 2 Text, 3 Width,
                // 4 Height, 5 search class, 6 hide-toolbars class. The disabled overlay is styled
                // inline instead of through a class, and there is no OOF button.
                htmlstr.AppendFormat(@"<div id='{0}SourceCodeFormsControlsWorklist' class='SourceCodeFormsControlsWorklist worklistTemp' style='height:{4}'>
										<div id='{0}DisabledDivCover' style='width:{3}; height:{4}; display:none; position:absolute; top:0px;left:0px; background-color:rgb(224,224,224);filter:alpha(opacity=60);opacity:.6;'>
										</div>
										<table class='nav'>
											<tr>
												<td style='float:left; width 50%'><span class='headerTxt'> {2} </span></td>
												<td style='float:right; width 50%; padding: 5px'>
													<input title='{7}' id='{0}searchInput' type='button' value='' class='SearchInput worklist-btn {5} {6}' >
													<input title='{8}' id='{0}checkboxInput' type='button' value='' class='CheckboxInput worklist-btn OptionSelectBorderOff {6}'>
													<input title='{1}' id='{0}filterInput' type='button' value='' class='FilterInput FilterInputOff worklist-btn OptionSelectBorderOff {6}'>
													<input title='{9}' id='{0}refreshInput' type='button' class='RefreshInput worklist-btn OptionSelectBorderOff'>
												</td>
											</tr>
										</table>", controlhashid, SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.FilterSortToolTip, Text, Width, Height, showSearchClass, hideTools, SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Search, SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Multiselect, SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Refresh);


                //Render Search Mode Controls
                TextWriter tw1 = new StringWriter();
                // Renders another Textbox with the same ID for this copy, again only as markup.
                HtmlTextWriter writerTemp1 = new HtmlTextWriter(tw1);
                var searchControlField1 = (Control)new Textbox { ID = this.ID + "_SearchInputBox" };
                searchControlField1.RenderControl(writerTemp1);
                // For this copy, search bar visibility depends on showSearch alone.
                titleVisibility = (showSearch) ? "display: table;" : "display:none";

                // Same layout as the first search bar, with these differences: the execute-search
                // tooltip is the fixed text "Search All Items", the expander has no tooltip, the
                // Match label {11} gets no colon, and the Search label is {12}.
                htmlstr.AppendFormat(@"
							<div class='searchBar' style='{5}; width:100%;'>
								<table style='width: 50%; float: right; margin: 5px; color: black; font-size: 11px'>
									<tr style='height: 23px'>
									  <td style='width: 50px; line-height: 0;'>{12}:</td>
									  <td style='width: 15px'><a href='javascript:void(0);'style='float: left; display:inline' id='{0}SearchSelect' class='SearchSelect worklist-search-expander'></a></td>
									  <td style='width: 100%'>{4}</td>
									  <td>
										<div class='WorklistThemeIconContainer worklist-execute-search-icon' title='Search All Items' tabIndex='0'>
											<a href='javascript:void(0);' id='{0}SearchActionButton' class='searchAdvBtn' tabIndex='-1'></a>
										</div>
									  </td>
									  <td class='SearchClearTD'>
											<div style='float: left' class='worklist-search-clear-outer-wrapper'>
												<div class='SearchBoxTD WorklistThemeIconContainer' tabIndex='0'>
													<a href='javascript:void(0);' id='{0}SearchClear' class='SearchClear' title='{2}' tabIndex='-1'></a>
												</div>
											</div>
									  </td>
									</tr>
									<tr class='matchRow' style='display: none'>
										<td style='width: 50px'>{11}</td>
										<td style='width: 15px'></td>
										<td style='width: 100%; padding-top: 3px' colspan='3'>
											<div class='worklist-filter-dropdown-outer-wrapper' title='{3}'>
												<select id='{0}MatchTypeDrop'>
													<option value='Contains'>{6}</option>
													<option value='Begins With'>{7}</option>
													<option value='Ends With'>{8}</option>
													<option value='Equals'>{9}</option>
													<option value='Not Equals'>{10}</option>
												</select>
											</div>
										</td>
									</tr>
								</table>
							</div>
				", controlhashid, Properties.PickerCollection.WorklistSearchButton, Properties.PickerCollection.WorklistClearSearchButton, Properties.PickerCollection.WorklistSearchCriteria, tw1.ToString(), titleVisibility, Properties.PickerCollection.Contains, Properties.PickerCollection.BeginsWith, Properties.PickerCollection.EndsWith, Properties.PickerCollection.Equal, Properties.PickerCollection.NotEquals, SourceCode.Forms.Controls.Web.ControlPack.Properties.Worklist.labelMatch, SourceCode.Forms.Controls.Web.ControlPack.Properties.Worklist.labelSearch);
                // Closes both the section cell and the worklistTemp div. The body comes from
                // BuildTableBodyTemp, which in Grid view rebuilds columnHeaders from the value the
                // first call wrote back.
                htmlstr.AppendFormat(@"
						<div class='WorklistItemSectionCell'>
							{1}
						</div></div>", Height, BuildTableBodyTemp());

                // Sets all markup at once and then adds the wrapper as the only child added in
                // this branch.
                htmlGeneric.InnerHtml = htmlstr.ToString();
                // Passes the control's Styles together with the wrapper's attribute collection to
                // _outerStyleBuilder.
                _outerStyleBuilder.SetStyles(this.Styles, htmlGeneric.Attributes);
                this.Controls.Add(htmlGeneric);


                string elementWidth = Width;
                // Gives a bare number a pixel unit: "600" becomes "600px". "40PX" is kept because
                // the check lower-cases first, and "100%" is kept. Width must not be null at this
                // point.
                if (!Width.ToLower().EndsWith("px") && !Width.EndsWith("%"))
                {
                    elementWidth = Width + "px";
                }

                // Both attributes go on the control's own element, not on the wrapper div.
                this.Attributes.Add("style", string.Format("width:{0};", elementWidth));
                this.Attributes.Add("unselectable", "on");
            }
            else
            {
                // Design-time and other non-FormEdit states: no tooltips, no hide-toolbars or
                // search-button classes, and fixed English option texts in the search dropdown.
                string controlhashid = ID + "_";
                this.Attributes.CssStyle.Add("position", "relative");
                var htmlOuter = new System.Web.UI.HtmlControls.HtmlGenericControl("DIV");
                htmlOuter.Attributes.Add("id", "outerWorklistDiv");
                this.CssClass.Add("runtime");
                var html = new System.Web.UI.HtmlControls.HtmlGenericControl("div");

                var htmlstr = new StringBuilder();
                // Opens the stylewrapper and SourceCodeFormsControlsWorklist divs; both stay open
                // until the final block appended after the optional Simple section. Only
                // placeholders 0 to 3 are used.
                htmlstr.AppendFormat(@"
				<div class='stylewrapper'>
					<div id='{0}SourceCodeFormsControlsWorklist' class='SourceCodeFormsControlsWorklist'>
						<div id='{0}DisabledDivCover' class='worklistDisabledOverlay' style='width:{2}; height:{3};'>
					</div>
					<table class='nav'>
						<tr>
							<td class='worklistToolbarHeaderTextWrapper'>
								<span class='headerTxt'>{1}</span>
							</td>
							<td class='worklistToolbarIconWrapper'>
								<input id='{0}OOFInput' type='button' value='' class='OOFInput worklist-btn'>
								<input id='{0}searchInput' type='button' value='' class='SearchInput worklist-btn'>
								<input id='{0}checkboxInput' type='button' value='' class='CheckboxInput worklist-btn OptionSelectBorderOff'>
								<input id='{0}filterInput' type='button' value='' class='FilterInput FilterInputOff worklist-btn OptionSelectBorderOff'>
								<input id='{0}refreshInput' type='button' class='RefreshInput worklist-btn OptionSelectBorderOff'>
							</td>
						</tr>
					</table>", controlhashid, Text, Width, Height);

                TextWriter tw = new StringWriter();
                HtmlTextWriter writerTemp = new HtmlTextWriter(tw);
                var searchControlField = (Control)new Textbox { ID = this.ID + "_SearchInputBox" };
                searchControlField.RenderControl(writerTemp);
                // Uses inline-block instead of table when visible and ignores enableSearch.
                var titleVisibility = (showSearch) ? "display: inline-block;" : "display:none";
                // {6} is the Match label and {7} the Search label; the option values and texts are
                // literal English here.
                htmlstr.AppendFormat(@"
				<div class='searchBar' style='{5}; width:100%; height: 30px'>
					<table style='width: 50%; float: right; margin: 5px; color: black; font-size: 11px'>
						<tr style='height: 23px'>
						  <td style='width: 50px; line-height: 0;'>{7}:</td>
						  <td style='width: 15px'><a href='javascript:void(0);'style='float: left; display:inline' id='{0}SearchSelect' class='SearchSelect worklist-search-expander'></a></td>
						  <td style='width: 100%'>{4}</td>
						  <td>
							<div class='WorklistThemeIconContainer worklist-execute-search-icon' title='Search All Items' tabIndex='0'>
								<a href='javascript:void(0);' id='{0}SearchActionButton' class='searchAdvBtn' tabIndex='-1'></a>
							</div>
						  </td>
						  <td class='SearchClearTD'>
								<div style='float: left' class='worklist-search-clear-outer-wrapper'>
									<div class='SearchBoxTD WorklistThemeIconContainer' tabIndex='0'>
										<a href='javascript:void(0);' id='{0}SearchClear' class='SearchClear' title='{2}' tabIndex='-1'></a>
									</div>
								</div>
						  </td>
						</tr>
						<tr class='matchRow' style='display: none'>
							<td style='width: 50px'>{6}:</td>
							<td style='width: 15px'></td>
							<td style='width: 100%; padding-top: 3px' colspan='3'>
								<div class='worklist-filter-dropdown-outer-wrapper' title='{3}'>
									<select id='{0}MatchTypeDrop'>
										<option value='Contains'>Contains</option>
										<option value='Begins With'>Begins With</option>
										<option value='Ends With'>Ends With</option>
										<option value='Equals'>Equals</option>
										<option value='Not Equals'>Not Equals</option>
									</select>
								</div>
							</td>
						</tr>
					</table>
				</div>",
                    controlhashid, Properties.PickerCollection.WorklistSearchButton, Properties.PickerCollection.WorklistClearSearchButton, Properties.PickerCollection.WorklistSearchCriteria, tw.ToString(), titleVisibility, SourceCode.Forms.Controls.Web.ControlPack.Properties.Worklist.labelMatch, SourceCode.Forms.Controls.Web.ControlPack.Properties.Worklist.labelSearch);

                // In this branch the Simple select-all row is still emitted, but display:none
                // hides both its wrapper and its table.
                if (ViewType == "Simple")
                {
                    htmlstr.AppendFormat(@"
		<div class='SelectAllSimpleSectionRow' style='display:none'>
				<table class='SelectAllMainTable' cellpadding='0px' cellspacing='0px' style='display: none;'>
					<tbody>
						<tr>
							<td class='SelectAllTD'>
								<div class='SelectAllTD'>
									<div class='checkbox-outer-panel smartform-checkbox_selectall'>
										<label class='input-control checkbox' data-defaultvalue = 'false'>
											<input type='checkbox' id='{0}SelectAllSimple' class='WorklistItemCheckbox AllWorklistCheckBoxes' value tabindex='0'>
											<span class='input-control-img'></span>
										</label>
									</div>
								</div>
								<div class='searchHeaderText'>Select All</div>
							</td>
						</tr>
					</tbody>
				</table>
		</div>", controlhashid);
                }
                // Closes the section cell, the worklist div and stylewrapper in that order.
                // BuildTableBody(true) leaves ui-draggable off the last header divider, unlike the
                // FormEdit call.
                htmlstr.AppendFormat(@"
						<div class='WorklistItemSectionCell'>
							{1}
						</div>
					</div>
				</div>", Height, BuildTableBody(true));
                html.InnerHtml = htmlstr.ToString();

                // Nests the markup div inside htmlOuter, giving outerWorklistDiv > div >
                // stylewrapper in the output.
                htmlOuter.Controls.Add(html);
                this.Controls.Add(htmlOuter);

                // Only the form designer state gets the startup script and the disable-overlay
                // panel.
                if (this.State == ControlState.FormDesigner)
                {
                    // A new Guid gives the emitted script element a distinct id on each render;
                    // the script calls the client function
                    // SourceCode.Forms.Controls.Worklist.FormEdit().
                    string controlid = Guid.NewGuid().ToString();
                    this.Controls.Add(new LiteralControl("<script id=" + controlid + " type=\"text/javascript\">SourceCode.Forms.Controls.Worklist.FormEdit();</script>"));
                    // Added after the markup and the script, so it comes last among this branch's
                    // children.
                    SourceCode.Forms.Controls.Web.PanelInternal overLayPanel = new SourceCode.Forms.Controls.Web.PanelInternal()
                    {
                        CssClass = "disable-overlay"
                    };
                    this.Controls.Add(overLayPanel);
                }

                // Same pixel-unit rule as the FormEdit branch; here only the style attribute is
                // added, without unselectable.
                string elementWidth = Width;
                if (!Width.ToLower().EndsWith("px") && !Width.EndsWith("%"))
                {
                    elementWidth = Width + "px";
                }

                this.Attributes.Add("style", string.Format("width:{0};", elementWidth));
            }
            // The base implementation runs only after this method has added all its children to
            // Controls.
            base.CreateChildControls();
        }

        /// <summary>
        /// This Method Build TableBody based on designtime parma
        /// for Runtime loading of HTML/CSS further divided 
        /// 1. For Grid
        /// 2. For Simple Layout
        /// </summary>
        /// <param name="designtime"></param>
        /// <returns></returns>
        private string BuildTableBody(bool designtime = false)
        {
            var htmlstr = new StringBuilder();

            // Only Grid gets a header table; Simple and any other ViewType go straight to the
            // body.
            if (ViewType == "Grid")
            {
                // Must run before columnHeaders is read in the template below; it also rewrites
                // ColumnLayoutConfigurationValueHolder as a side effect.
                GenerateWorklistGridColumns();

                // Header: select-all checkbox cell, an empty icon column, the configured columns
                // from columnHeaders, then a closing system column. That last column's divider
                // gets ui-draggable unless designtime is true. {0} is the bare control ID, so ids
                // read like "Worklist1_selectAll".
                htmlstr.AppendFormat(@"
					<table class='WorkListItemTableHeader' style='white-space: nowrap; table-layout:fixed;'>
						<colgroup class='table-header-colgroup'></colgroup>
						<thead class='WorkListGridHeader'>
							<th tabIndex='0' id='{0}_gridChxBox' class='GridSelectAllCheckboxCell worklist-grid-column-system-header worklist-grid-column-system-header-selection-checkbox' >
							<div class='worklist-grid-column-header-cell checkboxheader'>		
									<div class='checkbox-outer-panel smartform-checkbox_selectall'>
										<label class='input-control checkbox' data-defaultvalue = 'false'>
											<input type='checkbox' id='{0}_selectAll' class='AllWorklistCheckBoxes'  unselectable='on' tabindex='0'>
											<span class='input-control-img'></span>
										</label>
									</div>
									<div class='worklist-grid-column-divider'></div>
							</th>
							<th class='worklist-empty-grid-header worklist-grid-column-header-icon-cell' tabIndex='0'>
								<div class='worklist-grid-column-header-cell'>
									<span class='worklist-grid-column-header-cell-text'>&nbsp;</span>
								</div>
							</th>
							{1}
							<th class='WorklistGridHeaderLast worklist-grid-column-system-header'>
								<div class='worklist-grid-column-header-cell'>
									<span class='worklist-grid-column-header-cell-text'>&nbsp;</span>
									<div class='worklist-grid-column-divider {2}'></div>
								</div>
							</th>
						</thead>
					</table>", ID, columnHeaders.ToString(), designtime ? "" : "ui-draggable");
            }

            // Body container and item table ids use the control ID plus a fixed suffix, for
            // example "Worklist1_WorkListGridTableBody".
            htmlstr.Append("<div id=\"" + this.ID + "_WorkListGridTableBody\" class=\"WorkListGridTableBody\" unselectable='on'>");
            htmlstr.Append("<table id=\"" + this.ID + "_WorkListItemTable\" class=\"WorkListItemTable\" style=\"white-space: nowrap; \" unselectable='on'>");
            htmlstr.Append("<colgroup class='table-body-colgroup'>");
            htmlstr.Append("</colgroup>");
            // The tbody carries the client binding attributes: a scroll event and a foreach over
            // items. Because it is added with Append rather than AppendFormat, its braces need no
            // doubling.
            htmlstr.Append("<tbody class=\"WorklistItemSectionDiv\" data-bind=\"event: {scroll: scroll}, foreach: items \" >");
            htmlstr.Append("</tr>");
            htmlstr.Append("</tbody>");
            htmlstr.Append("</table>");
            // Two watermark divs follow the table: one shows WatermarkText, the other the shared
            // ReportingCommon search watermark.
            htmlstr.Append("<div id=\"" + this.ID + "_watermark\" class=\"WatermarkText\" >" + WatermarkText + "</div>");
            htmlstr.Append("<div id=\"" + this.ID + "_searchWatermark\" class=\"WatermarkText\" style='text-align: center; margin: 5px;' >" + SourceCode.Forms.Controls.Web.ControlPack.Common.Properties.ReportingCommon.SearchWaterMark + "</div>");

            // labelLoadMore is concatenated into the format string itself, so it must contain no {
            // or } or AppendFormat throws FormatException.
            htmlstr.AppendFormat(@"
				<div class='loadmore' style='height:10px;text-align:center; font-size:11px; padding:5px; background: #fff'>
					<a href='javascript:void(0);' class='LoadMoreHyperlink'>" + SourceCode.Forms.Controls.Web.ControlPack.Properties.Worklist.labelLoadMore + "</a></div>", Rows.ToString());

            // Closes the WorkListGridTableBody div, which wraps the item table, both watermarks
            // and the load-more link.
            htmlstr.Append("</div>");
            return htmlstr.ToString();
        }

        /// <summary>
        /// This Method Build TableBody
        /// for Runtime loading of HTML/CSS further divided 
        /// 1. For Grid
        /// 2. For Simple Layout
        /// </summary>
        /// <returns></returns>
        private string BuildTableBodyTemp()
        {
            var htmlstr = new StringBuilder();

            // Same Grid check as BuildTableBody. In FormEdit this is the second
            // GenerateWorklistGridColumns call, and it reads the option the first call rewrote.
            if (ViewType == "Grid")
            {
                GenerateWorklistGridColumns();

                // Differs from BuildTableBody's header: the select-all cell is display:none and
                // has no tabIndex, the icon and last columns have fixed 32px and 53px widths, and
                // the divider is always ui-draggable.
                htmlstr.AppendFormat(@"
					<table class='WorkListItemTableHeader' style='white-space: nowrap; table-layout:fixed;'>
						<colgroup class='table-header-colgroup'></colgroup>
						<thead class='WorkListGridHeader'>
							<th id='{0}_gridChxBox' class='GridSelectAllCheckboxCell worklist-grid-column-system-header worklist-grid-column-system-header-selection-checkbox' style='display:none;'>
							<div class='worklist-grid-column-header-cell checkboxheader'>		
									<div class='checkbox-outer-panel smartform-checkbox_selectall'>
										<label class='input-control checkbox' data-defaultvalue = 'false'>
											<input type='checkbox' id='{0}_selectAll' class='AllWorklistCheckBoxes' unselectable='on' tabindex='0'>
											<span class='input-control-img'></span>
										</label>
									</div>
									<div class='worklist-grid-column-divider'></div>
							</th>
							<th class='worklist-empty-grid-header worklist-grid-column-header-icon-cell' style='width:32px;' tabIndex='0'>
								<div class='worklist-grid-column-header-cell'>
									<span class='worklist-grid-column-header-cell-text'> </span>
								</div>
							</th>
							{1}
							<th class='WorklistGridHeaderLast worklist-grid-column-system-header' style='width:53px'>
								<div class='worklist-grid-column-header-cell'>
									<span class='worklist-grid-column-header-cell-text'> </span>
									<div class='worklist-grid-column-divider ui-draggable'></div>
								</div>
							</th>
						</thead>
					</table>", ID, columnHeaders.ToString());
            }

            // Unlike BuildTableBody, the body div takes Height inline, and neither a search
            // watermark nor a load-more link follows the item table.
            htmlstr.Append("<div id=\"" + this.ID + "_WorkListGridTableBody\" class=\"WorkListGridTableBody\" style=\"height: " + Height + "\" unselectable='on'>");
            htmlstr.Append("<table id=\"" + this.ID + "_WorkListItemTable\" class=\"WorkListItemTable\" style=\"white-space: nowrap; \" unselectable='on'>");
            htmlstr.Append("<colgroup class='table-body-colgroup'>");
            htmlstr.Append("</colgroup>");
            htmlstr.Append("<tbody class=\"WorklistItemSectionDiv\" data-bind=\"event: {scroll: scroll}, foreach: items \" >");
            htmlstr.Append("</tr>");
            htmlstr.Append("</tbody>");
            htmlstr.Append("</table>");
            htmlstr.Append("<div id=\"" + this.ID + "_watermark\" class=\"WatermarkText\" >" + WatermarkText + "</div>");

            htmlstr.Append("</div>");
            return htmlstr.ToString();
        }        

        // Builds one td holding a two-row item template. Row one has the priority image, the event
        // name cell, a 5px spacer and the event start date; row two has the overdue image, folio,
        // a spacer and the process name. Bound cells use fadeText with $parent.match, and the
        // overdue image's visibility and title bind to priority. Only Append is used, so binding
        // braces stay literal.
        private string GenerateSimpleLayout()
        {

            var html = new StringBuilder();
            html.Append("<td class=\"SimpleLayoutCell wlsimple\" unselectable='on'>");
            // This id is ID + "SourceCodeFormsControlsWorklist" with no underscore, unlike the ids
            // CreateChildControls writes.
            html.Append("<div id=\"" + this.ID + "SourceCodeFormsControlsWorklist\" unselectable='on'>");
            html.Append("<table class=\"WorkListItemTableSimple\" style=\"white-space: nowrap; table-layout: fixed; background: #ffffff; text-decoration: inherit; margin-left: 4px\">");
            html.Append("<tr class=\"WorkListItemTableRowOne\">");
            html.Append("<td class=\"WorklistTablePriority\" style=\"white-space:nowrap;width: 13px\" >");
            html.Append("<div class=\"PriorityImageDiv\"  ></div>");            
            html.Append("</td>");
            html.Append("<td class=\"WorklistTableEventName\" style=\"white-space:nowrap;overflow:hidden;text-overflow:ellipsis;\">");            
            html.Append("</td>");
            html.Append("<td style=\"width:5px;\">");
            html.Append("<div style=\"display:table-cell;width:5px;\">");
            html.Append("&nbsp;");
            html.Append("</div>");
            html.Append("</td>");
            html.Append("<td class=\"WorklistTableEventDate shadedCol\" data-bind=\"fadeText: {columnName: eventStartDate, matchText: $parent.match}\" style=\"white-space:nowrap;overflow:hidden;text-overflow:ellipsis;\">");            
            html.Append("</td>");
            html.Append("</tr>");
            html.Append("<tr class=\"WorkListItemTableRowTwo\">");
            html.Append("<td class=\"WorklistTableOverdue\" style=\"white-space:nowrap;\" style=\"width: 13px\">");
            html.Append("<div data-bind=\"fadeVisible: priority, attr: { title: priority }\" class=\"OverdueImageDiv\"  ></div>");            
            html.Append("</td>");
            html.Append("<td class=\"WorklistTableFolio\" data-bind=\"fadeText: {columnName: folio , matchText: $parent.match}\" style=\"white-space:nowrap;overflow:hidden;text-overflow:ellipsis;\">");            
            html.Append("</td>");
            html.Append("<td style=\"width:5px;\">");
            html.Append("<div style=\"display:table-cell;width:5px;\">");
            html.Append("&nbsp;");
            html.Append("</div>");
            html.Append("</td>");
            html.Append("<td class=\"WorklistTableWorkflowName shadedCol\" data-bind=\"fadeText: {columnName: processName , matchText: $parent.match}\" style=\"white-space:nowrap;overflow:hidden;text-overflow:ellipsis;\">");            
            html.Append("</td>");
            html.Append("</tr>");
            html.Append("</table>");
            html.Append("</div>");
            html.Append("</td>");
            
            return html.ToString();
        }

        // Header cells produced by GenerateWorklistGridColumns and read by both body builders;
        // null until that method has run at least once.
        private StringBuilder columnHeaders;
        // One empty td per configured column, built alongside columnHeaders and in the same order.
        private StringBuilder rows;
        /// <summary>
        /// Grid Layout Column Key Names
        /// </summary>
        [Serializable]
        public class WorklistGridColumns
        {
            /// <summary>
            /// Property names match the JSON keys key, value and width that
            /// GenerateWorklistGridColumns reads and writes back.
            /// </summary>
            public string key
            {
                get;
                set;
            }
            public string value
            {
                get;
                set;
            }
            /// <summary>
            /// Kept as a string and echoed back unchanged, so any unit or text passes through as
            /// written; a null width is written out as an empty string.
            /// </summary>
            public string width
            {
                get;
                set;
            }
        }

        // Scratch builder for the rewritten JSON, recreated at the start of every
        // GenerateWorklistGridColumns call.
        StringBuilder UpdatedColumnLayoutConfigurationValueHolder;
    }
}
