/*
 * Registers the user browser with the object browser: the named images that the nodes look up by
 * key, the part type it accepts, and the root node. The image keys here have to match the strings
 * the items pass to Images[...]; an unknown key fails when the node is initialised.
 */
using System;

using SourceCode.Framework;
using SourceCode.Framework.AttachedProperties;
using SourceCode.Framework.Design;
using SourceCode.Framework.Serialization;

using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Components;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Management.Criteria;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.VisualDesigners.ProcessDesigner;
using SourceCode.Workflow.VisualDesigners.WorkflowDefinition;

using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Properties;

namespace SourceCode.Workflow.Plugins.UserBrowser {
    [PluginDescription("User Browser")]
    public class UserBrowserPlugin : ObjectBrowserPlugin {
        public UserBrowserPlugin() {
            // The Root and Role images are also tied to their node types; the others are plain
            // images looked up by key.
            Images.Add("Root", new ObjectBrowserImage(Resources.UserBrowserRoot, typeof(UserBrowserRootItem)));
            Images.Add("Role", new ObjectBrowserImage(Resources.RoleActionView, typeof(UserBrowserRoleRoot)));
            Images.Add("ClosedFolder", new ObjectBrowserImage(Resources.Folder_Closed));
            Images.Add("OpenFolder", new ObjectBrowserImage(Resources.Folder_Open));
            Images.Add("User", new ObjectBrowserImage(Resources.UserBrowserUser));
            Images.Add("Group", new ObjectBrowserImage(Resources.UserBrowserGroup));
            Images.Add("Label", new ObjectBrowserImage(Resources.UserBrowserLabel));
            Images.Add("Property", new ObjectBrowserImage(Resources.UserBrowserProperty));
            // These two keys come from resource strings rather than literals, so lookups must use
            // the same resources.
            Images.Add(Resources.String_Userbrowser_SharePointServer, new ObjectBrowserImage(Resources.SharePointServer));
            Images.Add(Resources.String_UserBrowser_SharePoint, new ObjectBrowserImage(Resources.SharePoint));

            //Set the control types accepted by this window when dropped
            ContainedTypes = new Type[] {
                    typeof(UserFieldPart)
                };
            // The root is created last, after images and contained types are in place, because
            // nodes read Images when they are built.
            RootItem = new UserBrowserRootItem(this);
        }

        /// <summary>
        /// No work is needed when the plugin is activated.
        /// </summary>
        protected override void OnActivate() {
        }
    }
}
