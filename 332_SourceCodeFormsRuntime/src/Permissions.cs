/*
 * Declares flag sets of access rights for fields, controls, panels, forms, views, navigation and
 * sources, combined with bitwise OR and tested with AND; a right shared by several sets keeps the
 * same bit, so View is always 2 and Customize 512.
 */
using System;

namespace SourceCode.Forms.Runtime
{
    [Flags]
	internal enum FieldPermissions
	{
        None = 0,
	}

	[Flags]
	internal enum ControlPermissions
	{
        None = 0,
	}

	[Flags]
	internal enum PanelPermissions
	{
        None = 0,
        View = 2,
        Customize = 512,
	}

	[Flags]
	internal enum FormPermissions
	{
        None = 0,
        Create = 1,
        View = 2,
        Design = 4,
        Delete = 8,
        /// <summary>
        /// Create, View, Design and Delete together give 15; adding Manage and Customize gives
        /// 4623.
        /// </summary>
        Manage = 4096,
        Customize = 512,
	}

	[Flags]
	internal enum ViewPermissions
	{
        None = 0,
        Create = 1,
        View = 2,
        Design = 4,
        Delete = 8,
        Manage = 4096,
        Customize = 512,
	}

	[Flags]
	internal enum NavigationPermissions
	{
        None = 0,
        View = 2,
	}

	[Flags]
	internal enum SourcePermissions
	{
        None = 0,
        Create = 1,
        View = 2,
        Design = 4,
        Delete = 8,
        Manage = 4096,
	}
}
