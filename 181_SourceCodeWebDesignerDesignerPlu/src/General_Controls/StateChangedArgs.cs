/*
 * Event data that pairs a ChangeType, settable only inside this assembly, with the changed data
 * object in Value.
 */
using System;
using SourceCode.WebDesigner.DesignerPlugin.Forms.SettingsPlugins;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.General_Controls
{

    public class StateChangedArgs : EventArgs
    {      
        public ChangeType Type {get; internal set; }
        /// <summary>
        /// The data object itself
        /// </summary>
        public object Value {get;set;}
        
    }

}
