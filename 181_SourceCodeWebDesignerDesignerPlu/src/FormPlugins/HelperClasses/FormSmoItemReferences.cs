/*
 * Asks the forms web service for a form's item-reference data and keeps the reply as a raw string.
 * The constructor builds the SOAP client. GetSMOItemReferencesFromWebService starts the
 * asynchronous call, and PopulateSMOItemReferencesCompleted stores the result or shows the error,
 * then raises SmoItemReferencesCompleteEvent. Dispose detaches the handler and aborts the client.
 */
using System;
using System.Xml.Linq;

using SourceCode.WebDesigner.DesignerPlugin.Forms.Service;
// ReSharper disable InconsistentNaming
using Sourcecode.WebDesigner.Designer;
// ReSharper restore InconsistentNaming

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses
{
    public class FormSmoItemReferences : IDisposable
    {
        #region Properties

        private string _formId;
        private string _formName;
        private string _smoConnection;
        private string _result = string.Empty;
        private bool _success;
        private bool _complete;

        private FormsWebServiceSoapClient _soapClient;
        private EventHandler<GetFormSmartObjectForItemReferenceCompletedEventArgs> _getFormSmartObjectForItemReferenceCompletedEventArgs;

        public delegate void FormSmoItemReferencesCompleteHandler(CallBackArgs e);

        public event FormSmoItemReferencesCompleteHandler SmoItemReferencesCompleteEvent;

        /// <summary>
        /// Returns the last reply string, which is emptied when a call fails. The setter lets
        /// callers replace it directly.
        /// </summary>
        public string  FormSmartObjectForItemReference
        {
            get { return _result; }
            set { _result = value; }
        }

        public string FormId
        {
            set { _formId = value; }
            get { return _formId; }
        }

        public string FormName
        {
            set { _formName = value; }
            get { return _formName; }
        }

        #endregion

        #region Methods

        public FormSmoItemReferences(string formId, string formName, string smoConnection, string endpointAddress)
        {
            _formId = formId;
            _formName = formName;
            _smoConnection = smoConnection;

            // ReSharper disable TooWideLocalVariableScope
            bool useHttps;
            // ReSharper restore TooWideLocalVariableScope
            var address = new System.ServiceModel.EndpointAddress(endpointAddress);

            // An address that begins with https gets transport security on the binding; any other
            // scheme gets none.
            useHttps = address.Uri.AbsoluteUri.ToLower().StartsWith("https");

            // Setup Binding
            var binding = SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers.General.GetWebServiceBinding(
                useHttps ? System.ServiceModel.BasicHttpSecurityMode.Transport : System.ServiceModel.BasicHttpSecurityMode.None);

            _soapClient = new FormsWebServiceSoapClient(binding, address);
        }

        /// <summary>
        /// Sends the request even when FormId or FormName is empty, and passes the connection
        /// string as the first argument instead of the last. The user state must be supplied and
        /// comes back in the callback arguments.
        /// </summary>
        public void GetSMOItemReferencesFromWebService(object userState)
        {
            _success = false;
            _complete = false;

            // Attaches the completion handler only once, so repeated requests do not run it
            // several times per reply, and keeps the delegate so Dispose can detach it.
            if (_getFormSmartObjectForItemReferenceCompletedEventArgs == null)
            {
                _getFormSmartObjectForItemReferenceCompletedEventArgs = new EventHandler<GetFormSmartObjectForItemReferenceCompletedEventArgs>(PopulateSMOItemReferencesCompleted);
                _soapClient.GetFormSmartObjectForItemReferenceCompleted += _getFormSmartObjectForItemReferenceCompletedEventArgs;
            }

            _soapClient.GetFormSmartObjectForItemReferenceAsync(_smoConnection, _formId, _formName, userState);
        }

        private void PopulateSMOItemReferencesCompleted(object sender, GetFormSmartObjectForItemReferenceCompletedEventArgs e)
		{
            // Either a transport error or a reply starting with <Error> counts as failure. The
            // message comes from the exception or from the Error element's text.
            if (e.Error != null || e.Result.StartsWith("<Error>"))
			{
                string message = string.Empty;
                if (e.Error != null) { message = e.Error.Message; }
                else { message = XElement.Parse(e.Result).Value; }

                // Cleared on failure, so FormSmartObjectForItemReference does not return an
                // earlier reply after a later call has failed.
                _result = string.Empty;
				Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(message, false);
			}
			else
			{
				_result = e.Result; 
				_success = true;
			}			
			// Complete is set on both paths; subscribers must check Success before reading the
			// stored reply.
			_complete = true;

            if (SmoItemReferencesCompleteEvent != null)
            {
                var args = new CallBackArgs {Success = _success, Complete = _complete, UserState = e.UserState};
                SmoItemReferencesCompleteEvent(args);
            }
		}

        /// <summary>
        /// Detaches the handler before aborting. A second call does nothing because the client is
        /// set to null.
        /// </summary>
        public void Dispose()
        {
            if (_soapClient != null)
            {
                if (_getFormSmartObjectForItemReferenceCompletedEventArgs != null) { _soapClient.GetFormSmartObjectForItemReferenceCompleted -= _getFormSmartObjectForItemReferenceCompletedEventArgs; }
                _soapClient.Abort();
                _soapClient = null;
            }
        }

        #endregion
    }
}
