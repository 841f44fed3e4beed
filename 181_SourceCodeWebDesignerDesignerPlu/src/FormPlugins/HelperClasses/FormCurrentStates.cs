/*
 * Fetches a form's list of states from the forms web service asynchronously and parses it into
 * StateClass objects. The constructor builds the SOAP client. GetStatesFromWebService starts the
 * call, and PopulateFormStatesCompleted receives the reply, stores the raw XML, parses it with
 * GetStates, and then raises statesEvent with the success flag, the completion flag and the
 * caller's user state. States, WorkflowTaskStateExists and FormModifiedDate are filled only by a
 * successful completion. Dispose detaches the completion handler and aborts the client.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using SourceCode.WebDesigner.DesignerPlugin.Forms.Service;
using Sourcecode.WebDesigner.Designer;

using System.Linq;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses
{
    public class FormCurrentStates: IDisposable
    {
        #region Properties

        private string _formId;
        private string _formName;
        private string _smoConnection;
        /// <summary>
        /// Holds the raw XML from the last successful call. It is empty until then, and a failed
        /// call keeps the previous value.
        /// </summary>
        private string _result = "";
        private bool _success;
        private bool _complete;

        private string _formModifiedDate;
        private bool _workflowTaskStateExists;

        private FormsWebServiceSoapClient _soapClient;
        private EventHandler<GetFormStatesXmlCompletedEventArgs> _getFormStatesXmlCompletedEventArgs;

        public delegate void StatesCompleteHandler(CallBackArgs e);

        public event StatesCompleteHandler statesEvent;

        public string FormModifiedDate
        {
            get { return _formModifiedDate; }
            private set { _formModifiedDate = value; }
        }

        public bool WorkflowTaskStateExists
        {
            get { return _workflowTaskStateExists; }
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

        public FormCurrentStates(string formId, string formName, string smoConnection, string endpointAddress)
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

        public List<StateClass> States { get; set; }

        private void GetStates()
        {
            // Expects a root element named States. Any other root, or a States root with no
            // children, gives an empty States list and leaves both flags unchanged.
            var formXml = XDocument.Parse(_result);

            // A non-empty existing list is cleared and reused, so code holding a reference to
            // States sees the new content. Otherwise a new list is assigned.
            if (States != null && States.Count() > 0)
            {
                States.Clear();
            }
            else
            {
                States = new List<StateClass>();
            }

            if (formXml.Element("States") != null && formXml.Element("States").HasElements)
            {
				// True when any State has a Name equal to the WorkflowTask resource string. Every
				// State must have a Name child at this point.
				_workflowTaskStateExists = formXml.Element("States").Elements("State").Any(x => x.Element("Name").Value == Resources.WorkflowTask);
				// Whenever the States root has child elements, it must carry a FormModifiedDate
				// attribute.
				_formModifiedDate = formXml.Element("States").Attribute("FormModifiedDate").Value;

            	StateClass stClass = null;
                foreach (XElement ix in formXml.Element("States").Elements("State"))
                {
                    stClass = new StateClass();
                    stClass.Id = ix.Attribute("id") != null ? ix.Attribute("id").Value : string.Empty;
                    stClass.Name = ix.Element("Name") != null ? ix.Element("Name").Value : string.Empty;
                    // Without an isBase attribute, IsBase keeps its StateClass default. A value
                    // that cannot be parsed, such as "yes", gives false. TryParse accepts "True"
                    // or "false" in any letter case.
                    if (ix.Attribute("isBase") != null)
                    {
                        bool b;
                        if (Boolean.TryParse(ix.Attribute("isBase").Value, out b))
                        {
                            stClass.IsBase = b;
                        }
                        else { stClass.IsBase = false; }
                    }
                    States.Add(stClass);
                }
            }
        }

        /// <summary>
        /// Resets both flags, attaches the completion handler once, and then starts the call. If
        /// FormId or FormName is empty, no request is sent and statesEvent does not fire for this
        /// call.
        /// </summary>
        public void GetStatesFromWebService(object userState = null)
        {
            _success = false;
            _complete = false;

            // The stored delegate stops repeat calls from attaching the handler again, which would
            // run it twice per reply. It also lets Dispose detach the same instance.
            if (_getFormStatesXmlCompletedEventArgs == null)
            {
                _getFormStatesXmlCompletedEventArgs = new EventHandler<GetFormStatesXmlCompletedEventArgs>(PopulateFormStatesCompleted);
                _soapClient.GetFormStatesXmlCompleted += _getFormStatesXmlCompletedEventArgs;
            }

            if (!string.IsNullOrEmpty(_formId) && !string.IsNullOrEmpty(_formName))
            {
                _soapClient.GetFormStatesXmlAsync(_formId, _formName, _smoConnection, userState);
            }
        }

        public string GetStatesXML
        {
            get { return _result; }
        }

		private void PopulateFormStatesCompleted(object sender, GetFormStatesXmlCompletedEventArgs e)
		{
			// Either a transport error or a reply starting with <Error> counts as failure. The
			// message comes from the exception or from the text content of the Error element, and
			// it is shown on the main page.
			if (e.Error != null || e.Result.StartsWith("<Error>"))
			{
                string message = string.Empty;
                if (e.Error != null) { message = e.Error.Message; }
                else {message = XElement.Parse(e.Result).Value;}
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(message, false);
			}
			else
			{
				_result = e.Result;
				GetStates();
				_success = true;
			}
			// Complete is set on both paths, so subscribers must check Success to tell the
			// outcomes apart.
			_complete = true;

            if (statesEvent != null)
            {
                var args = new CallBackArgs {Success = _success, Complete = _complete, UserState = e.UserState};
                statesEvent(args);
            }
		}

        public void Dispose()
        {
            if (_soapClient != null)
            {
                if (_getFormStatesXmlCompletedEventArgs != null){_soapClient.GetFormStatesXmlCompleted -=_getFormStatesXmlCompletedEventArgs;}
                _soapClient.Abort();
                _soapClient = null;
            }
        }

        #endregion
    }
}
