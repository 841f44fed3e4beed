/*
 * Renders a contact column cell as a small presence image instead of text, and makes the cell open
 * the work item when clicked. The item's text for the column is never shown directly. It becomes
 * the image's alternate text and the argument of the image's onload script ShowManIfWeCan. Unlike
 * the base column, no filter highlighting takes place and the text overload is never called.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Workflow.TaskList.Configuration;
using SourceCode.Workflow.TaskList.K2Factory.Serializable;

namespace SourceCode.Workflow.TaskList.Tables.Columns
{
    [Serializable()]
    public class ContactColumn : ColumnInformation
    {
        public override void AddContentToCell(ref TableCell pCell, string pColumn, string pFilter, string pSelectedColumn, TaskListConfigurationProperties pConfiguration, SerializableWorkListItem pItem, string ClientID)
        {
            // This text feeds only the image attributes below, never a visible label.
            string lStringToMatch = pItem.TextForGivenColumn(pColumn, pConfiguration);

            Image lSMPImage = new Image();
            lSMPImage.BorderWidth = new Unit("0");
            lSMPImage.Height = new Unit("12");
            lSMPImage.Width = new Unit("12");
            lSMPImage.ImageUrl = pConfiguration.ImageFolderRelativePath + "imnhdr.gif";
            // A new GUID per image keeps element ids unique when many rows show the same contact.
            lSMPImage.ID = System.Guid.NewGuid().ToString();
            lSMPImage.AlternateText = lStringToMatch;
            // The escaping order matches the other builders: backslashes first, then single
            // quotes, so the value stays one quoted script argument.
            lSMPImage.Attributes.Add("onload", "ShowManIfWeCan(this, '" + lStringToMatch.Replace("\\","\\\\").Replace("'","\\'") + "')");
            lSMPImage.Attributes.Add("ShowOfflinePawn", "1");
            
            // The literal span tags are added as separate controls around the image, in this
            // order.
            pCell.Controls.Add(new LiteralControl("<span>"));
            pCell.Controls.Add(lSMPImage);
            pCell.Controls.Add(new LiteralControl("</span>"));

            pCell.Width = new Unit("50px");
            // The hover sets the row's background colour directly, rather than swapping classes as
            // the base column does.
            pCell.Attributes.Add("onmouseover", "this.parentNode.style.backgroundColor='lightblue';");

            string sOriginalDestination = "";
            // The original-destination rule is the same as in the base column: the destination is
            // sent only when it differs, ignoring case, from the managed user or, when none is
            // set, from the current user.
            if (
                (pConfiguration.Criteria.ManagedUser != null && pConfiguration.Criteria.ManagedUser != "" && pConfiguration.Criteria.ManagedUser.ToUpper() != pItem.OriginalDestination.ToUpper()) ||
                ((pConfiguration.Criteria.ManagedUser == null || pConfiguration.Criteria.ManagedUser == "") && Utils.GetCurrentUser(pConfiguration).ToUpper() != pItem.OriginalDestination.ToUpper())
               )
            {
                sOriginalDestination = pItem.OriginalDestination;
            }
            
            // Unlike the base column, which calls PerformRowAction with the cell, this calls
            // PerformAction with the item's escaped Data value as the second argument.
            pCell.Attributes.Add("onclick", "PerformAction('Open', '" + pItem.Data.Replace("\\","\\\\").Replace("'","\\'") + "', " + 
                                            (pConfiguration.OpenInNewWindow ?
                                                "'TaskWindow'" :
                                                 "'_self'") +
                                            ",'','','','','','','','','','','','" + sOriginalDestination.Replace("\\","\\\\").Replace("'","\\'") + "', '"+ (pConfiguration.Criteria.ManagedUser ?? "").Replace("\\","\\\\").Replace("'","\\'") + "');");
        }

        #region Constructors

        public ContactColumn()
        {
        }

        /// <summary>
        /// The constructors only forward to the base class; there is no variant taking just name,
        /// friendly name and visibility.
        /// </summary>
        public ContactColumn(string pName) : base(pName)
        { }

        public ContactColumn(string pName, string pFriendlyName) : base(pName, pFriendlyName)
        { }

        public ContactColumn(string pName, string pFriendlyName, bool pVisible, string pServerName) : base(pName, pFriendlyName, pVisible, pServerName)
        { }        

        #endregion
    }
}
