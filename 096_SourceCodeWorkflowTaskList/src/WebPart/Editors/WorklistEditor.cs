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
    /// Provides an editor which enables the user to manage settings related to the criteria that filters the worklist, and the physical layout of the worklist.
    /// </summary>
    public class WorklistEditor : EditorPart
    {        
        private TextBox txtMaximumItems = new TextBox();
        private TextBox txtItemsPerPage = new TextBox();
        private CheckBox cbEnablePaging = new CheckBox();
        private CheckBox cbOpenInNew = new CheckBox();
        private TextBox txtRefreshInterval = new TextBox();

        /// <summary>
        /// Initializes an instance of this class.
        /// </summary>
        public WorklistEditor()
            : base()
        {
            try
            {
                ID = "WorklistEditor";

                //Friendly title, used by the editor component to identify itself to the user.
                Title = "Worklist Settings";
            }
            catch (Exception exc)
            {
                General.EventLogFactory.WriteError("Problem initializing WorklistEditor.", exc);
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

                tblMain.Rows.Add(Utils.CreateStringValueRow("Maximum Number of Items:"));
                tblMain.Rows.Add(Utils.CreateControlRow(this.txtMaximumItems));

                tblMain.Rows.Add(Utils.CreateStringValueRow("Refresh Interval"));
                // The caption says values under 30000 ms turn automatic refresh off.
                tblMain.Rows.Add(Utils.CreateStringValueRow("(milliseconds) [< 30000 - disabled]"));
                tblMain.Rows.Add(Utils.CreateControlRow(this.txtRefreshInterval));

                tblMain.Rows.Add(Utils.CreateStringValueRow("Items Per Page:"));
                tblMain.Rows.Add(Utils.CreateControlRow(this.txtItemsPerPage));
                tblMain.Rows.Add(Utils.CreateStringValueRow("Enable Paging:"));
                tblMain.Rows.Add(Utils.CreateControlRow(this.cbEnablePaging));

                tblMain.Rows.Add(Utils.CreateStringValueRow("Open Task Page in New Window:"));
                tblMain.Rows.Add(Utils.CreateControlRow(this.cbOpenInNew));

                this.txtItemsPerPage.ID = "txtItemsPerPage";
                // Any text that is not a whole number makes Convert.ToInt32 below throw, and
                // ApplyChanges returns false with nothing serialized.
                this.cbEnablePaging.ID = "txtEnablePaging";
                
                this.txtRefreshInterval.CssClass = "UserInput";
                this.txtItemsPerPage.CssClass = "UserInput";
                this.cbEnablePaging.CssClass = "UserInput";
                this.cbOpenInNew.CssClass = "UserInput";
                this.txtMaximumItems.CssClass = "UserInput";
            }
            catch (Exception exc)
            {
                General.EventLogFactory.WriteError("Problem creating child controls in WorklistEditor.", exc);
            }
        }

        public static bool IsNumber(string sItem)
        {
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
                    // Settings before a failing conversion are already written to Configuration,
                    // even though false is returned.
                    currentPart.Configuration.MaximumItems = Convert.ToInt32(this.txtMaximumItems.Text);
                    currentPart.Configuration.OpenInNewWindow = this.cbOpenInNew.Checked;

                    currentPart.Configuration.EnablePaging = this.cbEnablePaging.Checked;
                    currentPart.Configuration.ItemsPerPage = Convert.ToInt32(this.txtItemsPerPage.Text);
                    // Stored as the raw text; it is not checked here.
                    currentPart.Configuration.RefreshInterval = txtRefreshInterval.Text;
                    
                }
                else
                {
                    General.EventLogFactory.WriteMessage("Didn't apply changes to WorklistEditor.",
                        "Changes to the WorklistEditor were not applied.");
                    return false;
                }

                currentPart.SerializedConfiguration = currentPart.Configuration.Serialize();

                return true;
            }
            catch (Exception exc)
            {
                General.EventLogFactory.WriteError("Problem synchronizing changes in WorklistEditor.", exc);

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
                    this.txtMaximumItems.Text = currentPart.Configuration.MaximumItems.ToString();
                    this.cbOpenInNew.Checked = currentPart.Configuration.OpenInNewWindow;

                    this.cbEnablePaging.Checked = currentPart.Configuration.EnablePaging;
                    this.txtItemsPerPage.Text = currentPart.Configuration.ItemsPerPage.ToString();
                    this.txtRefreshInterval.Text = currentPart.Configuration.RefreshInterval.ToString();   
                }
                else
                {
                    General.EventLogFactory.WriteMessage("Didn't synchronize changes to WorklistEditor.",
                        "Values were not synchronized with the WorklistEditor.");
                }
            }
            catch (Exception exc)
            {
                General.EventLogFactory.WriteError("Problem synchronizing changes in WorklistEditor.", exc);
            }
        }
    }
    #endregion
}
