/*
 * Adapts a FormsManager to IFormsManagerWrapper. Each member passes its arguments unchanged to the
 * wrapped instance and returns its result as is. Unlike the category wrappers, results such as
 * FormInfo, FormExplorer, ViewInfo and User stay the library's own types.
 */
using SourceCode.Forms.Management;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.WebDesigner.Framework.SmartForms.Interfaces;
using System;
using System.Collections.Generic;

namespace SourceCode.WebDesigner.Framework.SmartForms.Wrappers
{
    /// <summary>
    /// Wrapper for <see cref="SourceCode.Forms.Management.FormsManager"/>
    /// </summary>
    public class FormsManagerWrapper : IFormsManagerWrapper
    {
        private readonly FormsManager _formsManager;

        public FormsManagerWrapper(FormsManager formsManager)
        {
            _formsManager = formsManager;
        }

        /// <summary>
        /// The setter writes straight to the wrapped FormsManager, and FormsServiceProvider reads
        /// the getter to share this connection with the other clients.
        /// </summary>
        public BaseAPIConnection Connection { get { return _formsManager.Connection; } set { _formsManager.Connection = value; } }
        public bool CheckFormExists(Guid guid) { return _formsManager.CheckFormExists(guid); }
        public bool CheckFormExists(string name) { return _formsManager.CheckFormExists(name); }
        public void CheckOutForm(Guid guid) { _formsManager.CheckOutForm(guid); }
        public void Deploy(string definition) { _formsManager.Deploy(definition); }
        /// <summary>
        /// Disposes the wrapped FormsManager itself; FormsServiceProvider's service container
        /// triggers this when it is disposed.
        /// </summary>
        public void Dispose() { _formsManager.Dispose(); }
        public ControlTypeExplorer GetControlTypes() { return _formsManager.GetControlTypes(); }
        public FormInfo GetForm(string name) { return _formsManager.GetForm(name); }
        public FormInfo GetForm(Guid guid) { return _formsManager.GetForm(guid); }
        public string GetFormDefinition(Guid guid) { return _formsManager.GetFormDefinition(guid); }
        public string GetFormDefinition(string name) { return _formsManager.GetFormDefinition(name); }
        public FormExplorer GetForms(IEnumerable<Guid> guids) { return _formsManager.GetForms(guids); }
        public FormExplorer GetForms(Forms.Management.Filters.Criteria criteria) { return _formsManager.GetForms(criteria); }
        /// <summary>
        /// The optional defaults are declared both here and on the interface. A call made through
        /// the interface uses the interface's defaults, because C# takes defaults from the static
        /// type.
        /// </summary>
        public User GetUser(string userFqn = null, bool includeContainers = true) { return _formsManager.GetUser(userFqn, includeContainers); }
        public ViewInfo GetView(Guid guid) { return _formsManager.GetView(guid); }
    }
}
