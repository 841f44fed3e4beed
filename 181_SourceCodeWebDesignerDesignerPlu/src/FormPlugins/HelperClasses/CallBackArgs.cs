namespace SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses
{
    using System;

    /// <summary>
    /// Arguments passed back from an asynchronous callback.
    /// </summary>
    public class CallBackArgs : EventArgs
    {
        /// <summary>Gets or sets whether the call succeeded.</summary>
        public bool Success {get; set;}

        /// <summary>Gets or sets whether the call is complete.</summary>
        public bool Complete {get; set;}

        /// <summary>Gets or sets the user state.</summary>
        public object UserState {get; set;}
    }
}
