/*
 * Exposes forms as API models: plain lists, application forms, and single forms or application
 * lists enriched with subform names, a process flag and a last-modified stamp that takes views
 * into account. Form info comes from the request's lazy FormsManager and is mapped by the
 * translator service, and Update adds the enrichment. The asdesigner routes run Update with the
 * request's own manager. The other detail routes run it through TryExecuteAsSystemUser, which uses
 * a separate connection opened under the process identity and falls back to the request's manager
 * if anything in that path throws.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Threading;
using System.Web.Http;
using System.Web.Http.Description;
using SourceCode.Client;
using SourceCode.Forms.Management;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Services.WebApi.Attributes;
using SourceCode.Services.WebApi.Models;

namespace SourceCode.Services.WebApi.Controllers.V1_1
{
    [K2WebApiAuthenticationFilter]
    public class FormController : ApiController
    {
        private readonly ITranslatorService _translatorService;
        private readonly Lazy<FormsManager> _formsManagerLazy;

        public FormController(ITranslatorService translatorService, Lazy<FormsManager> formsManagerLazy)
        {
            _translatorService = translatorService;
            _formsManagerLazy = formsManagerLazy;
        }

       [Route(ApiConstants.ApiConst + "Form")]
        [Route(ApiConstants.FedConst + "Form")]
        public FormCollection Get()
        {
            FormExplorer forms = _formsManagerLazy.Value.GetForms();
            return _translatorService.Translate<FormInfoCollection, FormCollection>(forms.Forms);
        }

        [Route(ApiConstants.ApiConst + "Form/getapplications")]
        [Route(ApiConstants.FedConst + "Form/getapplications")]
        public FormCollection GetApplicationForms()
        {
            FormExplorer formExplorer = _formsManagerLazy.Value.GetApplicationForms();
            return _translatorService.Translate<FormInfoCollection, FormCollection>(formExplorer.Forms);
        }


        [Route(ApiConstants.ApiConst + "Form/getapplicationswithdetails")]
        [Route(ApiConstants.FedConst + "Form/getapplicationswithdetails")]
        public FormCollection GetApplicationFormsWithDetails()
        {
            FormExplorer formExplorer = _formsManagerLazy.Value.GetApplicationForms();
            var formCollection = _translatorService.Translate<FormInfoCollection, FormCollection>(formExplorer.Forms);
            // The closure captures formCollection and changes its items in place, so the
            // collection returned is the one the translator produced.
            Func<FormsManager, FormCollection> function = (formManager) =>
            {
                foreach (var form in formCollection)
                {
                    Update(formManager, form);
                }
                return formCollection;
            };

            return TryExecuteAsSystemUser(function);

        }

        [Route(ApiConstants.ApiConst + "Form/getapplicationswithdetails/asdesigner")]
        [Route(ApiConstants.FedConst + "Form/getapplicationswithdetails/asdesigner")]
        public FormCollection GetApplicationFormsWithDetailsDesigner()
        {
            FormExplorer formExplorer = _formsManagerLazy.Value.GetApplicationForms();
            var formCollection = _translatorService.Translate<FormInfoCollection, FormCollection>(formExplorer.Forms);
            // Enriches with the caller's own FormsManager and without any change of identity.
            foreach (var form in formCollection)
            {
                Update(_formsManagerLazy.Value, form);
            }
            return formCollection;
        }

        /// <summary>
        /// Fills three derived fields from three separate manager calls: SubForms gets the subform
        /// names, HasProcesses is true when at least one process is linked, and ModifiedDate and
        /// ModifiedBy move to the newest view change.
        /// </summary>
        private static void Update(FormsManager fm, Form form)
        {
            List<string> subForms = new List<string>();
            FormExplorer explorer = fm.GetSubForms(form.Id);
            var formInfos = explorer.Forms;
            foreach (var formInfo in formInfos)
            {
                subForms.Add(formInfo.Name);
            }
            // The list is replaced rather than appended, so running Update twice on one form gives
            // the same SubForms.
            form.SubForms = subForms;

            var procInfoCollection = fm.GetProcessesForForm(form.Id);
            form.HasProcesses = procInfoCollection.Any();

            ViewExplorer vewExplorer = fm.GetViewsForForm(form.Id);
            foreach (var viewInfo in vewExplorer.Views)
            {
                // Views are compared in UTC; with the form at 10:00 and views changed at 09:00 and
                // 11:30 UTC, the form ends at 11:30 with that view's ModifiedBy, and the date can
                // only move later.
                DateTime viewModifiedUTCTime = viewInfo.ModifiedDate.ToUniversalTime();
                if (viewModifiedUTCTime > form.ModifiedDate)
                {
                    form.ModifiedDate = viewModifiedUTCTime;
                    form.ModifiedBy = viewInfo.ModifiedBy;
                }
            }
        }

        /// <summary>
        /// Runs function with a FormsManager on a new connection made under the process identity,
        /// and puts the caller's principal back afterwards in every case.
        /// </summary>
        private T TryExecuteAsSystemUser<T>(Func<FormsManager, T> function)
        {
            IPrincipal currentPrincipal = null;

            try
            {
                // Saved before the identity switch so the finally block can restore it.
                currentPrincipal = Thread.CurrentPrincipal;

                // Impersonate with IntPtr.Zero drops the request's impersonation for the length of
                // the using block, so WindowsIdentity.GetCurrent returns the process identity.
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // The thread principal is set to match, so code that reads
                    // Thread.CurrentPrincipal during function sees the same identity.
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                    BaseAPIConnection connection = new BaseAPI().CreateConnection();
                    try
                    {
                        // A missing connection string entry makes this line throw
                        // NullReferenceException, which sends the call to the fallback.
                        connection.Open(ConfigurationManager.ConnectionStrings["CALRELIO.HostServer"].ConnectionString);
                        FormsManager fm = new FormsManager();
                        fm.Connection = connection;


                        return function(fm);
                    }
                    finally
                    {
                        // The connection is closed even when function throws, before the exception
                        // reaches the catch below.
                        connection.Close();
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, including one thrown by function after part of its work, reruns
                // function with the request's manager; the using block has already ended, so this
                // runs under the caller's identity, and Update tolerates the rerun because it
                // replaces or only advances what it sets.
                return function(_formsManagerLazy.Value);
            }
            finally
            {
                // Runs after both the system-identity attempt and the fallback.
                if (currentPrincipal != null)
                {
                    Thread.CurrentPrincipal = currentPrincipal;
                }
            }
        }

        [Route(ApiConstants.ApiConst + "Form/{id}")]
        [Route(ApiConstants.FedConst + "Form/{id}")]
        public Form Get(string id)
        {
            // A null form info is turned into a 404 before any mapping or enrichment.
            FormInfo form = _formsManagerLazy.Value.GetForm(id);
            if (form == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            Form mappedForm = _translatorService.Translate<FormInfo, Form>(form);

            Func<FormsManager,Form> function = (formManager) => {
                Update(formManager, mappedForm);
                return mappedForm;
            };

            return TryExecuteAsSystemUser(function);
        }

        [Route(ApiConstants.ApiConst + "Form/{id}/asdesigner")]
        [Route(ApiConstants.FedConst + "Form/{id}/asdesigner")]
        public Form GetAsDesigner(string id)
        {
            FormInfo form = _formsManagerLazy.Value.GetForm(id);
            if (form == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            var mappedForm = _translatorService.Translate<FormInfo, Form>(form);
            Update(_formsManagerLazy.Value, mappedForm);
            return mappedForm;
            
        }

        [Route(ApiConstants.ApiConst + "Form/{formname}/definition")]
        [Route(ApiConstants.FedConst + "Form/{formname}/definition")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public string GetDefinition(string formname)
        {
            // Returns the definition as a raw string; a null from the manager becomes 404.
            var definition = _formsManagerLazy.Value.GetFormDefinition(formname);
            if (definition == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            return definition;
        }
    }
}
