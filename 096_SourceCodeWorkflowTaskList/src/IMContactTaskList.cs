/*
 * Returns HTML for a presence icon. A new GUID with its hyphens removed (32 hex characters) gives
 * the image a unique id on each call. The image loads from ImagePath plus /imnoff.png, and the
 * address is placed into im_address as given.
 */
using System;

public class IMContactTaskList
{
	public static string GeneratePresenceIcon(string MailAddress, string ImagePath)
    {
        Guid g = Guid.NewGuid();
        string arTime = g.ToString().Replace("-", "");
        return string.Format("<SPAN style=\"display: inline; display: relative\"><IMG id=\"IMContact_{0}\" onmouseover=\"IM_ShowUI()\" style=\"PADDING-RIGHT: 3px; PADDING-LEFT: 3px; PADDING-BOTTOM: 3px; VERTICAL-ALIGN: middle; PADDING-TOP: 3px; HEIGHT: 12px; WIDTH: 12px\" onmouseout=\"IM_HideUI()\" alt=\"\" src=\"{1}/imnoff.png\" im_address=\"{2}\" im_custom=\"IMContact\"/></SPAN>", arTime, ImagePath, MailAddress);
    }

}
