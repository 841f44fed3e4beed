/*
 * Holds shared URL constants for a stylesheet and two master pages, plus static helpers that wrap
 * a title and URL in a new SPNavigationNode and insert it as the first or last child of a given
 * parent node. The helpers return the node that the child collection's add call gives back.
 */
using System;
using Microsoft.SharePoint.Navigation;

namespace SourceCode.SharePoint.UI
{
    public class Customization
    {
        /// <summary>
        /// These are static readonly fields rather than const, so other assemblies read the value
        /// at run time instead of compiling in a copy.
        /// </summary>
        public static readonly string K2CoreStyleSheetUrl = "/_layouts/Styles/K2/K2Core.css";
        public static readonly string K2CoreMasterPageUrl = "/_layouts/v4.master";
        public static readonly string K2AdminMasterPageUrl = "/_admin/admin.master";


        /// <summary>
        /// The result is whatever Children.AddAsFirst returns, not the local node instance.
        /// </summary>
        public static SPNavigationNode AddMenuItemAsFirst(SPNavigationNode parentMenuItem, String title, String url)
        {
            SPNavigationNode node = new SPNavigationNode(title, url);
            return parentMenuItem.Children.AddAsFirst(node);
        }
        /// <summary>
        /// This overload differs only in passing isExternal through to the SPNavigationNode
        /// constructor.
        /// </summary>
        public static SPNavigationNode AddMenuItemAsFirst(SPNavigationNode parentMenuItem, String title, String url, Boolean isExternal)
        {
            SPNavigationNode node = new SPNavigationNode(title, url, isExternal);
            return parentMenuItem.Children.AddAsFirst(node);
        }

        public static SPNavigationNode AddMenuItemAsLast(SPNavigationNode parentMenuItem, String title, String url)
        {
            SPNavigationNode node = new SPNavigationNode(title, url);
            return parentMenuItem.Children.AddAsLast(node);
        }
        public static SPNavigationNode AddMenuItemAsLast(SPNavigationNode parentMenuItem, String title, String url, Boolean isExternal)
        {
            SPNavigationNode node = new SPNavigationNode(title, url, isExternal);
            return parentMenuItem.Children.AddAsLast(node);
        }
    }
}
