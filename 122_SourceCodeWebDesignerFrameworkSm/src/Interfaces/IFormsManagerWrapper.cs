/*
 * Extends the forms management interface with disposal and a settable connection. It declares form
 * lookup by guid, name or filter criteria, form definition retrieval, checkout, deployment, view
 * lookup and user lookup.
 */
using System;
using SourceCode.Forms.Management;
using SourceCode.Forms.Management.Filters;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.WebDesigner.Framework.SmartForms.Interfaces
{
    public interface IFormsManagerWrapper: IFormsManager, IDisposable
    {
        /// <summary>
        /// FormsServiceProvider reads this property to hand the same connection object to the
        /// category and SmartObject clients.
        /// </summary>
        BaseAPIConnection Connection { get; set; }

        FormExplorer GetForms(System.Collections.Generic.IEnumerable<System.Guid> guids);

        FormExplorer GetForms(SourceCode.Forms.Management.Filters.Criteria criteria);

        string GetFormDefinition(System.Guid guid);

        FormInfo GetForm(string name);

        FormInfo GetForm(System.Guid guid);

        void CheckOutForm(System.Guid guid);

        User GetUser(string userFqn = null, bool includeContainers = true);

        void Deploy(string definition);

        ViewInfo GetView(System.Guid guid);

        bool CheckFormExists(System.Guid guid);

        bool CheckFormExists(string name);

        string GetFormDefinition(string name);
    }
}
