using System;
using SourceCode.Workflow.TaskList.Configuration;
using SourceCode.Workflow.TaskList;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace SourceCode.Workflow.TaskList.WebPart.Editors
{
    #region

    /// <summary>
    /// Provides editors to set the primary K2 settings.
    /// NOTE: There should always only be one of these for ANY viewing/editing of a worklist part!
    /// </summary>
    public class MainPropertiesEditor : EditorPart
    {
        private TextBox txtK2Server = new TextBox();
        private TextBox txtK2ServerPort = new TextBox();
        private TextBox txtPlatform = new TextBox();
        private TextBox txtK2HostServerName = new TextBox();
        private TextBox txtK2HostServerPort = new TextBox();
        private TextBox txtSecurityLabel = new TextBox();

        /// <summary>
        /// Initializes an instance of this class.
        /// </summary>
        public MainPropertiesEditor() : base()
        {
            try
            {
                ID = "MainPropertiesEditor";

                //Friendly title, used by the editor component to identify itself to the user.
                Title = "K2 Connection Settings";
            }
            catch (Exception exc)
            {
                General.EventLogFactory.WriteError("Problem initializing MainPropertiesEditor.", exc);
            }
        }

        /// <summary>
        /// Create the child controls needed to by this editor.
        /// </summary>
        protected override void CreateChildControls()
        {
            try
            {
                Table tblMain = new Table();
                Controls.Add(tblMain);

                tblMain.Rows.Add(Utils.CreateStringValueRow("Workflow Server:"));
                tblMain.Rows.Add(Utils.CreateControlRow(this.txtK2Server));
                tblMain.Rows.Add(Utils.CreateStringValueRow("Workflow Server Port:"));
                tblMain.Rows.Add(Utils.CreateControlRow(this.txtK2ServerPort));
                tblMain.Rows.Add(Utils.CreateStringValueRow("Platform:"));
                tblMain.Rows.Add(Utils.CreateControlRow(this.txtPlatform));
                tblMain.Rows.Add(Utils.CreateStringValueRow("Workflow Management Server:"));
                tblMain.Rows.Add(Utils.CreateControlRow(this.txtK2HostServerName));
                tblMain.Rows.Add(Utils.CreateStringValueRow("Workflow Management Server Port:"));
                tblMain.Rows.Add(Utils.CreateControlRow(this.txtK2HostServerPort));
                tblMain.Rows.Add(Utils.CreateStringValueRow("Security Label:"));
                tblMain.Rows.Add(Utils.CreateControlRow(this.txtSecurityLabel));

                // Only txtK2Server gets an explicit ID, and that ID is "txtPlatform"; txtPlatform
                // itself gets none.
                this.txtK2Server.ID = "txtPlatform";
                this.txtPlatform.CssClass = "UserInput";
                this.txtK2HostServerName.CssClass = "UserInput";
                this.txtK2HostServerPort.CssClass = "UserInput";
                this.txtSecurityLabel.CssClass = "UserInput";
                this.txtK2Server.CssClass = "UserInput";
                this.txtK2ServerPort.CssClass = "UserInput";
                this.txtPlatform.CssClass = "UserInput";
            }
            catch (Exception exc)
            {
                General.EventLogFactory.WriteError("Problem creating child controls in MainPropertiesEditor.", exc);
            }
        }

        public static bool IsNumber(string sItem)
        {
            // Only the success of the parse is used; the parsed value is ignored.
            double dDummy; // for whatever reason, TryParse will NOT work without 
            // a parameter to hold the result
            return Double.TryParse(sItem,
              System.Globalization.NumberStyles.Float,
              System.Globalization.NumberFormatInfo.CurrentInfo,
              out dDummy);
        }

        /// <summary>
        /// Applies the values set by the user to the bound worklist part.
        /// </summary>
        /// <returns>true if the values could be applied, false otherwise</returns>
        public override bool ApplyChanges()
        {
            try
            {
                //Need to do this first, to ensure rendering of child controls.
                EnsureChildControls();

                //Get a reference to the actual worklist part being edited.
                TaskListWebPartFactory currentPart = (TaskListWebPartFactory)this.WebPartToEdit.WebBrowsableObject;

                //Update the part with the changes
                if (currentPart != null)
                {
                    // The server and port are stored together as "server:port", so a colon in the
                    // name would break the split in SyncChanges.
                    if (this.txtK2Server.Text.Contains(":"))
                    {
                        General.EventLogFactory.WriteMessage("Didn't apply changes to MainPropertiesEditor. K2 server name contained invalid character: ':'",
                            "Changes to the MainPropertiesEditor were not applied.");
                        return false;
                    }

                    // Float parsing lets values like "1.5" or "1e3" through, which are not whole
                    // port numbers.
                    if (!IsNumber(txtK2ServerPort.Text))
                    {
                        General.EventLogFactory.WriteMessage("Didn't apply changes to MainPropertiesEditor. K2 server port must be a number",
                            "Changes to the MainPropertiesEditor were not applied.");
                        return false; 
                    }
                        
                    // Example: server "wf01" and port "5252" are stored as "wf01:5252".
                    currentPart.Configuration.K2Server = this.txtK2Server.Text.Trim() + ":" + this.txtK2ServerPort.Text.Trim();
                    currentPart.Configuration.Criteria.Platform = this.txtPlatform.Text;
                    currentPart.Configuration.K2HostServerName = this.txtK2HostServerName.Text;
                    // Not checked first; text that is not a number throws and the catch makes
                    // ApplyChanges return false.
                    currentPart.Configuration.K2HostServerPort = Convert.ToInt32(this.txtK2HostServerPort.Text);
                    currentPart.Configuration.SecurityLabel = this.txtSecurityLabel.Text;
                }
                else
                {
                    General.EventLogFactory.WriteMessage("Didn't apply changes to MainPropertiesEditor.",
                        "Changes to the MainPropertiesEditor were not applied.");
                    return false;
                }

                currentPart.SerializedConfiguration = currentPart.Configuration.Serialize();
                // Runs after the configuration is serialized so the part reconnects with the new
                // settings.
                currentPart.Reconfigure(true);

                return true;
            }
            catch (Exception exc)
            {
                General.EventLogFactory.WriteError("Problem synchronizing changes in MainPropertiesEditor.", exc);

                return false;
            }
        }

        /// <summary>
        /// Synchronize the bound part's property values with those in this editor.
        /// </summary>
        public override void SyncChanges()
        {
            try
            {
                //Need to do this first, to ensure rendering of child controls.
                EnsureChildControls();

                //Get a reference to the actual worklist part being edited.
                TaskListWebPartFactory currentPart = (TaskListWebPartFactory)this.WebPartToEdit.WebBrowsableObject;
                
                //Update the part with the changes
                if (currentPart != null)
                {
                    // A stored "server:port" is split into its two boxes; with no colon, the
                    // separate K2ServerPort value is shown.
                    if (currentPart.Configuration.K2Server.Contains(":"))
                    {
                        this.txtK2Server.Text = currentPart.Configuration.K2Server.Split(new char[] { ':' })[0];
                    }
                    else
                    {
                        this.txtK2Server.Text = currentPart.Configuration.K2Server;    
                    }

                    if (currentPart.Configuration.K2Server.Contains(":"))
                    {
                        this.txtK2ServerPort.Text = currentPart.Configuration.K2Server.Split(new char[] { ':' })[1];
                    }
                    else
                    {
                        this.txtK2ServerPort.Text = currentPart.Configuration.K2ServerPort.ToString();    
                    }
                    
                    this.txtPlatform.Text = currentPart.Configuration.Criteria.Platform;
                    this.txtK2HostServerName.Text = currentPart.Configuration.K2HostServerName;
                    this.txtK2HostServerPort.Text = currentPart.Configuration.K2HostServerPort.ToString();
                    this.txtSecurityLabel.Text = currentPart.Configuration.SecurityLabel;
                }
                else
                {
                    General.EventLogFactory.WriteMessage("Didn't synchronize changes to MainPropertiesEditor.",
                        "Values were not synchronized with the MainPropertiesEditor.");
                }
            }
            catch (Exception exc)
            {
                General.EventLogFactory.WriteError("Problem synchronizing changes in MainPropertiesEditor.", exc);
            }
        }
    }
    #endregion
}
