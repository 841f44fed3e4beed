/*
 * Fetches a form's parameter settings from the forms web service asynchronously and turns the
 * reply into a ParameterSettingsClass. The constructor builds the SOAP client, and
 * GetParametersFromWebService starts the call. PopulateFormParametersCompleted parses the reply
 * and raises paramsEvent with the outcome and the caller's user state, and Dispose detaches the
 * handler and aborts the client.
 */
using System;
using System.Xml.Linq;

using SourceCode.WebDesigner.DesignerPlugin.Forms.Service;
using Sourcecode.WebDesigner.Designer;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses
{
    public class FormParameters: IDisposable
    {
        #region Properties

        private string _formId;
        private string _formName;
        private string _smoConnection;
        private string _result = "";
        private bool _success;
        private bool _complete;
        private FormsWebServiceSoapClient _soapClient;
        private EventHandler<GetFormParametersCompletedEventArgs> _getFormParametersCompletedEventArgs;

        public delegate void ParametersCompleteHandler(CallBackArgs e);

        public event ParametersCompleteHandler paramsEvent;

        public ParameterSettingsClass ParameterSettings { get; set; }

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

        public FormParameters(string formId, string formName, string smoConnection, string endpointAddress)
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
         /// Skips the service call when FormId or FormName is empty, and then paramsEvent is not
         /// raised. The completion handler is attached only on the first call, so repeat calls do
         /// not run it twice.
         /// </summary>
         public void GetParametersFromWebService(object userState = null)
         {
             _success = false;
             _complete = false;

             if (_getFormParametersCompletedEventArgs == null)
             {
                 _getFormParametersCompletedEventArgs = new EventHandler<GetFormParametersCompletedEventArgs>(PopulateFormParametersCompleted);
                 _soapClient.GetFormParametersCompleted += _getFormParametersCompletedEventArgs;
             }

             if (!string.IsNullOrEmpty(_formId) && !string.IsNullOrEmpty(_formName))
             {
                _soapClient.GetFormParametersAsync(_formId, _formName, _smoConnection, userState);
             }
         }

        private void PopulateFormParametersCompleted(object sender, GetFormParametersCompletedEventArgs e)
		{
			// Failure is either a transport error or a reply starting with <Error>. In that case
			// ParameterSettings keeps whatever it held before.
			if (e.Error != null  || e.Result.StartsWith("<Error>"))
			{
                string message = string.Empty;
                if (e.Error != null) { message = e.Error.Message; }
                else { message = XElement.Parse(e.Result).Value; }
				Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(message, false);
			}
			else
			{
				_result = e.Result;
                // The reply is wrapped in a ParameterSettings root, so a result holding several
                // top-level elements still parses as one element before it is passed to
                // GetParameterSettingsFromXml.
                ParameterSettings = ParameterSettingsClass.GetParameterSettingsFromXml(XElement.Parse("<ParameterSettings>" + e.Result + "</ParameterSettings>"));
				_success = true;
			}			
			// Set on both paths; subscribers tell the outcomes apart through Success in the
			// callback arguments.
			_complete = true;

            if (paramsEvent != null)
            {
                var args = new CallBackArgs {Success = _success, Complete = _complete, UserState = e.UserState};
                paramsEvent(args);
            }
		}

        /// <summary>
        /// Detaches the handler before aborting the client. A second call does nothing because the
        /// client is set to null.
        /// </summary>
        public void Dispose()
        {
            if (_soapClient != null)
            {
                if (_getFormParametersCompletedEventArgs != null) { _soapClient.GetFormParametersCompleted -= _getFormParametersCompletedEventArgs; }
                _soapClient.Abort();
                _soapClient = null;
            }
        }

        #endregion
    }
}
