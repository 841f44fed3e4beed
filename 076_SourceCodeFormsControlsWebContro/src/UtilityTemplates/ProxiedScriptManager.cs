/*
 * A ScriptManagerProxy that makes sure a ScriptManager exists. If the page has no current manager,
 * it creates one with a tick-based ID and inserts it as its own first child. The check runs in
 * both the constructor and OnInit.
 */
using System;
using System.Web;
using System.Web.UI;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{
    public class ProxiedScriptManager : ScriptManagerProxy
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProxiedScriptManager"/> class.
        /// </summary>
        public ProxiedScriptManager() 
        {
            if (Page != null && ScriptManager.GetCurrent(Page) == null)
            {
                ScriptManager manager = new ScriptManager();
                manager.ID = "sManager_" + DateTime.Now.Ticks;
                Controls.AddAt(0, manager);
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // This runs before base.OnInit, so a manager is already in the control tree when the
            // proxy's own initialization runs.
            if (ScriptManager.GetCurrent(Page) == null)
            {
                ScriptManager manager = new ScriptManager();
                manager.ID = "sManager_" + DateTime.Now.Ticks;
                Controls.AddAt(0, manager);
            }
            base.OnInit(e);
        }
    }
}
