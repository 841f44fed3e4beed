/*
 * Event data carrying a settings payload as one XML string, set once in the constructor and
 * exposed read-only; the string is neither parsed nor checked here.
 */
using System;

namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
    public class SettingsEventArgs : EventArgs
    {

        private string settingXML;
        #region Constructors
        public SettingsEventArgs(string SettingXML)
        {
            settingXML = SettingXML;
        }
        #endregion
        #region Properties
        public string SettingXML
    {
        get 
        {
            return settingXML; 
        }
    }
        #endregion
    }
}
