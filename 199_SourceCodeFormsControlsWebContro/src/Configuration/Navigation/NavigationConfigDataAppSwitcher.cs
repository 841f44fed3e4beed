using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Xml.Serialization;

namespace SourceCode.Forms.Controls.Web.ControlPack.Configuration.Navigation
{
    /// <summary>
    /// AppSwitcherConfig is representing the data structure for
    /// the configuration of the App Switcher 
    /// Note: as the app switcher typically handles different AppStore and Workspaces
    /// It can handle different data sources
    /// </summary>
    public class AppSwitcherConfig{
        // Optional if app switcher should show apps from an AppsSource (DataSource)
        public AppsSource AppsSource { get; set; }

        // Optional if app switcher should show apps from the server workspaces / applications API
        public AppsWorkspaceSource AppsWorkspaceSource { get; set; }

      
        //Optional if app switcher should show apps from a static source
        public AppsStaticSource AppsStaticSource { get; set; }

        // Optional current app (to mark current one with a different style and text)
        public String CurrentApp { get; set; }
    }

    /// <summary>
    /// Same shape as the other sources: all strings, no defaults, null when not set. The method
    /// setting is named SmartObjectMethod here but ListMethod in the navigation sources.
    /// </summary>
    public class AppsSource
    {
        public string SmartObjectId { get; set; }
        public string SmartObjectMethod { get; set; }
        public string IconProperty { get; set; }
        public string URLProperty { get; set; }
        public string DisplayProperty { get; set; }
    }

    /// <summary>
    /// The AppsWorkspaceSource is specifying the structure how to load the
    /// app switcher links from the Workspace/Applications API
    /// </summary>
    public class AppsWorkspaceSource{
        /// <summary>
        /// Has no URL setting, unlike AppsSource; a scheme id setting takes its place.
        /// </summary>
        public string SmartObjectId { get; set; }
        public string SmartObjectMethod { get; set; }
        
        public string IconProperty { get; set; }
        public string SchemeIDProperty { get; set; }
        public string DisplayProperty { get; set; }
        /// <summary>
        /// Spelled ToolTip here but Tooltip in NavigationLinkSource, so the two names cannot be
        /// swapped.
        /// </summary>
        public string ToolTipProperty { get; set; }
     
    }

    /// <summary>
    /// AppsStaticSource is used to provide a static list of apps
    /// </summary>
    public class AppsStaticSource {
        /// <summary>
        /// Null until set and possibly empty, so check both before iterating.
        /// </summary>
        public AppsStaticItem[] AppsStaticItems { get; set; }
    }
    
    /// <summary>
    /// AppStaticItem is defining a single static app item
    /// </summary>
    public class AppsStaticItem{
        public String Display { get; set; }
        public String Url { get; set; }
        public String IconClass { get; set; }
        public String ToolTip { get; set; }
    }



}
