using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace SourceCode.Workflow.TaskList.WebPart.Editors
{
    #region

    /// <summary>
    /// A blank editor in case we decide to allow users to change only certain editors when looking at personalized worklist web part instances.
    /// </summary>
    public class EmptyEditor : EditorPart
    {
        /// <summary>
        /// Initializes an instance of this class.
        /// </summary>
        public EmptyEditor() : base()
        {
            // Unlike ColumnEditor, the editors in this and the other files log construction and
            // other errors without rethrowing.
            try
            {
                ID = "EmptyEditor";

                //Friendly title, used by the editor component to identify itself to the user.
                Title = "Task List Settings";
            }
            catch (Exception exc)
            {
                General.EventLogFactory.WriteError("Problem initializing EmptyEditor.", exc);   
            }
        }

        /// <summary>
        /// Create the child controls needed to by this editor.
        /// </summary>
        protected override void CreateChildControls()
        {
            try
            {
                // Shown in the personal view so users know the connection settings can only be
                // changed in the shared view.
                Literal l = new Literal();
                l.Text = "There are no K2 specific settings (e.g. K2 Server) that can be modified in the Personal View.<p />Please change to the Shared View in order to modify the K2.net specific settings, as they are shared among all users.";
                Controls.Add(l);
            }
            catch (Exception exc)
            {
                General.EventLogFactory.WriteError("Problem creating child controls in EmptyEditor.", exc);   
            }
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

                // There is nothing to apply, so it reports success whenever the controls can be
                // built.
                return true;
            }
            catch (Exception exc)
            {
                General.EventLogFactory.WriteError("Problem synchronizing changes in EmptyEditor.", exc);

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
            }
            catch (Exception exc)
            {
                General.EventLogFactory.WriteError("Problem synchronizing changes in EmptyEditor.", exc);   
            }
        }
    }
    #endregion
}
