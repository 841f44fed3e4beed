/*
 * Supplies the ribbon's home context and turns ribbon button clicks into application commands.
 * GetContext builds the context from a serialized resource and hooks its button events. A click on
 * a KryptonRibbonGroupButton passes the button's Tag through HandleEvent to
 * HandleGroupButtonEvent, which parses the command string into ApplicationRibbonEnums. New, open
 * and deploy go to the application manager, new folder goes to the environment service, and
 * include and exclude go to the solution explorer. The remaining commands are looked up in
 * _commands and sent as design-time command IDs. Load must run first, since every service lookup
 * goes through ApplicationManager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Diagnostics;
using System.Resources;
using SourceCode.MelneLin.Common;
using SourceCode.Framework;
using SourceCode.ProjectSystem;
using ComponentFactory.Krypton.Ribbon;
using SourceCode.MelneLin.Environment.Resources;
using SourceCode.MelneLin.Resources;

namespace SourceCode.MelneLin
{
    public partial class ApplicationRibbon :  IRibbonProvider, IPlugin, IDisposable
    {
        private K2ApplicationManager _applicationManager;
        private bool _disposed;

        #region GetContext

        public Context[] GetContext()
        {
            // The context is rebuilt from the resource on each call, so button hooks are attached
            // to a fresh object every time.
            Context homeContext = Context.Deserialize(Resource.RibbonHome);
            HookInButtonEvent(homeContext);
            return new[] {homeContext};
        }

        void GroupButton_Click(object sender, EventArgs e)
        {
            if (sender is KryptonRibbonGroupButton)
            {
                object obj =((KryptonRibbonGroupButton)sender).Tag;
                // Only the button's Tag is forwarded; the theme is passed as empty and the folder
                // as null.
                HandleEvent(obj, string.Empty, null);
            }

        }

        #endregion
        #region ContextShown

        /// <summary>
        /// Every context name is shown; the name itself is not examined.
        /// </summary>
        public ContextShowType ContextShown(string contextName)
        {
            return ContextShowType.Show;
        }

        #endregion 
        #region Name
        
        public string Name
        {
            get { return Resource2.String_Enviroment_ProcessRibbon; }
        }

        #endregion
        #region Text
        public string Text
        {
            get { return Resource2.String_Enviroment_ProcessRibbon; }
        }
        #endregion 
        #region ResourceManager
        public ResourceManager ResourceManager
        {
            get { return Resource2.ResourceManager; }
        }
        #endregion
        #region Enum ApplicationRibbonEnums

        public enum ApplicationRibbonEnums : int { HOME_PASTE, HOME_CUT, HOME_COPY, HOME_COPYIMAGE, HOME_REFERENCES, HOME_NEW, HOME_OPEN, HOME_NEWFOLDER, HOME_DEPLOY, HOME_INCLUDE, HOME_EXCLUDE, HOME_FEEDBACK, HOME_SELECTALL };
        #endregion
        #region Constructor

        /// <summary>
        /// Holds the commands handled by the default case of HandleGroupButtonEvent. The
        /// constructor fills five entries (copy image, cut, copy, paste and select all), which are
        /// exactly the enum members that have no case of their own.
        /// </summary>
        Dictionary<ApplicationRibbonEnums, CommandID> _commands = new Dictionary<ApplicationRibbonEnums, CommandID>();
        public ApplicationRibbon()
        {
            _commands.Add(ApplicationRibbonEnums.HOME_COPYIMAGE, StandardCommandIdentifiers.ToggleCollectCopyCommand);
            _commands.Add(ApplicationRibbonEnums.HOME_CUT, StandardCommands.Cut);
            _commands.Add(ApplicationRibbonEnums.HOME_COPY, StandardCommands.Copy);
            _commands.Add(ApplicationRibbonEnums.HOME_PASTE, StandardCommands.Paste);
            _commands.Add(ApplicationRibbonEnums.HOME_SELECTALL, StandardCommands.SelectAll);
        }

        #endregion
        #region .Properties

        #region SolutionExplorer
        public K2SolutionExplorer SolutionExplorer
        {

            get
            {
                // Looked up through the manager on each access, so this throws if Load has not set
                // ApplicationManager. The cast fails if the registered service is not a
                // K2SolutionExplorer.
                return (K2SolutionExplorer)ApplicationManager.GetService(typeof(ISolutionExplorer));

            }


        }
        #endregion
        #region Load

        public void Load(IApplicationManager AppManager)
        {
            // The cast requires the manager passed in to be a K2ApplicationManager; anything else
            // throws InvalidCastException.
            this.ApplicationManager = (K2ApplicationManager)AppManager;
        }
        #endregion
        #region HandleEvent
         /// <summary>
        /// This function will handle the click event of the ribbon group button
        /// </summary>
        /// <param name="obj"> object used to find ribbon group item type </param>
        /// <returns>object aginst the ribbon grou item </returns>

        public object HandleEvent(object obj,string RibbonTheme,ProjectFolder folder)
        {
            // Returns null for any other object. HandleGroupButtonEvent itself also always returns
            // null, so callers get no result either way.
            if (obj is GroupButton)
            {
                return this.HandleGroupButtonEvent(((GroupButton)obj).CommandId,RibbonTheme,folder);
            }

            return null;
        }
        #endregion
        #region k2Env

        public K2Environment K2Env
        {
            get
            {
                return (K2Environment)ApplicationManager.GetService(typeof(IK2Environment));

            }
        }
        #endregion
        #region HandleGroupButtonEvent

        /// <summary>
        /// This function will handle the rubbion group button click event 
        /// </summary>
        /// <param name="CommandId"> Name of the group item used to find the click event  </param>
        ///<returns> None</returns>
        private object HandleGroupButtonEvent(string CommandId,string RibbonTheme,ProjectFolder currentFolder)
        {
            // Enum.Parse throws on a command string that is not a member name, before any case
            // runs.
            ApplicationRibbonEnums ribbonEnum = (ApplicationRibbonEnums)Enum.Parse(typeof(ApplicationRibbonEnums), CommandId);

            switch (ribbonEnum)
            {
                case ApplicationRibbonEnums.HOME_NEW:
                    ApplicationManager.New();
                    break;
                case ApplicationRibbonEnums.HOME_OPEN:
                    ApplicationManager.Open();
                    break;
                case ApplicationRibbonEnums.HOME_NEWFOLDER:
                    K2Env.NewFolder();
                    break;
                case ApplicationRibbonEnums.HOME_DEPLOY:
                    ApplicationManager.Deploy();
                    break;
                case ApplicationRibbonEnums.HOME_INCLUDE:
                    SolutionExplorer.Include();
                    break;
                case ApplicationRibbonEnums.HOME_EXCLUDE:
                    SolutionExplorer.Exclude();
                    break;
                case ApplicationRibbonEnums.HOME_FEEDBACK:
                    this.RunFeedback();
                    break;    
                case ApplicationRibbonEnums.HOME_REFERENCES:
                    // References is accepted but does nothing.
                    break;
                default:
                    CommandID cid = null;
                    // TryGetValue leaves cid null when the key is missing, which can only happen
                    // if Commands has been replaced or changed. For example, "HOME_CUT" finds
                    // StandardCommands.Cut and sends it through Shared.SendCommand with the
                    // environment service.
                    _commands.TryGetValue(ribbonEnum, out cid);
                    if (cid == null)
                        throw new Exception();
                    Shared.SendCommand(cid, this.K2Env);
                    break;
            }
            return null;
        }
        #endregion
        #region RunFeedback

        private void RunFeedback()
        {
            try
            {
                // The resource string is appended to the startup path with no separator added, so
                // it must carry its own leading separator. The process starts with an empty
                // argument string.
                System.Diagnostics.Process.Start(Application.StartupPath + Resource2.String_Enviroment_RunFeedback, "");
            }
            catch (Exception e) { throw e; }
        }
        #endregion
        #region ApplicationManager

        public K2ApplicationManager ApplicationManager
        {
            get { return _applicationManager; }
            set { _applicationManager = value; }
        }
        #endregion
        #region Commands


        /// <summary>
        /// Replacing this dictionary changes which default-case commands are sent; a command
        /// missing from it makes HandleGroupButtonEvent throw.
        /// </summary>
        public Dictionary<ApplicationRibbonEnums, CommandID> Commands
        {
            get { return _commands; }
            set { _commands = value; }
        }
 
        #endregion
        #region Dispose

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
            }
        }
        #endregion
        #endregion
    }
}
