/*
 * Item template that adds one CheckBox, using the ID given to the constructor, to each container
 * it is instantiated in, and hooks that box's DataBinding event.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.SharePoint.WebControls
{
    public class SPGridViewTemplate : ITemplate
    {
        private string _controlId = string.Empty;

        public SPGridViewTemplate(string controlId)
        {
            _controlId = controlId;
        }
        /// <summary>
        /// Every instance uses the same ID. When each container is its own naming container, such
        /// as a grid row, the rendered ClientIDs still differ.
        /// </summary>
        public void InstantiateIn(Control container)
        {
            CheckBox chkBox = new CheckBox();
            chkBox.ID = _controlId;
            chkBox.DataBinding += new EventHandler(chkBox_DataBinding);
            container.Controls.Add(chkBox);
        }
        private void chkBox_DataBinding(object sender, EventArgs e)
        {
            CheckBox chkBox = sender as CheckBox;
            string value = chkBox.ID;
            string strBoundColumn = chkBox.ClientID;
        }
    }
}
