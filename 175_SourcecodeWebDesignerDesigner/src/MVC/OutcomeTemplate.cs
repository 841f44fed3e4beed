/*
 * Holds one outcome template's metadata for ribbon drag and drop and fetches its XML on demand
 * through the FrameworkInterop SOAP client. LoadOutcomeXml raises OutcomeXmlLoaded at once when
 * XML is already cached; otherwise it starts an async GetOutcomeXml call. The completion handler
 * parses the reply. An Error root stores a message in OutcomeXmlLoadError and raises
 * OutcomeXmlLoadedError. Any other root is cached, may override the wizard action through its
 * wizardaction attribute, and raises OutcomeXmlLoaded. Handlers should be attached before
 * LoadOutcomeXml is called, because either event can fire during that call.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Windows;

namespace Sourcecode.WebDesigner.Designer.MVC
{
	public class OutcomeTemplate : IRibbonDragDropItem
	{
		private int _id;
		private string _name;
		private string _type;
		private string _dropType;
		private string _mainIconTypeDefinition;
		private XDocument _outcomeXml;
		private string _outcomXmlLoadError;
		private bool _canGoBack;
		private string _description;
	    private OutcomeWizardActions _wizardAction;
	    private string _image;

		public event EventHandler OutcomeXmlLoaded;
		public event EventHandler OutcomeXmlLoadedError;

        public OutcomeTemplate(int id, string name, string description, string type, string dropType, bool canGoBack, string wizardAction, string image)
		{
            _image = image;
			_description = description;
			this._outcomeXml = null;
			this._id = id;
			this._name = name;
			this._type = type;
			this._dropType = dropType;
			this._canGoBack = canGoBack;

            // Load Wizard Action
            if (string.IsNullOrEmpty(wizardAction)) _wizardAction = OutcomeWizardActions.Default;
            else
            {
                // Matching ignores case: "None" gives None and "WORKFLOW" gives Workflow, while
                // any other text, like null or empty, gives Default.
                switch (wizardAction.ToLower())
                {
                    case "none":
                        _wizardAction = OutcomeWizardActions.None;
                        break;
                    case "workflow":
                        _wizardAction = OutcomeWizardActions.Workflow;
                        break;
                    default:
                        _wizardAction = OutcomeWizardActions.Default;
                        break;
                }
            }
		}

        public OutcomeWizardActions WizardAction
        {
            get { return _wizardAction; }
        }

	    public bool CanGoBack
	    {
	        get { return _canGoBack; }
	        set { _canGoBack = value; }
	    }

		public void LoadOutcomeXml()
		{
		    // Cached XML, whether loaded earlier or assigned through the OutcomeXml setter, skips
		    // the service call.
		    if (this._outcomeXml != null)
		    {
		        if (this.OutcomeXmlLoaded != null) this.OutcomeXmlLoaded(this, new EventArgs());
		        return;
		    }
		    try
			{
                Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoapClient c = Page.GetFrameworkInteropSoapClient();
			    // Each load creates its own client, so the handler is attached to that client
			    // only.
			    c.GetOutcomeXmlCompleted += c_GetOutcomeXmlCompleted;
                c.GetOutcomeXmlAsync(this._id, MainApplication.MainApplicationControl.QueryString);

			}
			catch (Exception ex)
			{
				Page.MainPage.ShowMessage(Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + ex.Message, false);
				// If the call cannot be started, the completion handler is run directly with the
				// exception set, so the same error text, load-error message and
				// OutcomeXmlLoadedError event follow as for an async failure.
				this.c_GetOutcomeXmlCompleted(null, new FrameworkInterop.GetOutcomeXmlCompletedEventArgs(new object[] { "<Error>" + ex.Message + "</Error>" }, ex, false, null));
			}
		}

		public string OutcomeXmlLoadError
		{
			get { return this._outcomXmlLoadError; }
		}

		/// <summary>
		/// A service error is wrapped in an Error element, so the same root-name check below
		/// handles both transport failures and error documents returned by the service.
		/// </summary>
		private void c_GetOutcomeXmlCompleted(object sender, Sourcecode.WebDesigner.Designer.FrameworkInterop.GetOutcomeXmlCompletedEventArgs e)
		{
			var result = string.Empty;
			if (e.Error != null)
			{
				result = "<Error>" + Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + e.Error.Message + "</Error>";
			}
			else
			{
				result = e.Result;
			}
			if (!String.IsNullOrEmpty(result))
			{
				var doc = XDocument.Parse(result);
				// The root name is checked in both lower and capitalised case, and the extracted
				// message is prefixed with the unable-to-load text and two carriage returns.
				if (doc.Root.Name == "error" || doc.Root.Name == "Error")
				{
					_outcomXmlLoadError = Page.GetErrorMessage(doc);
					string msg = this._outcomXmlLoadError;
					this._outcomXmlLoadError = Resources.Message_UnableToLoadOutcomeTemplate + "\r\r" + msg;
					if (this.OutcomeXmlLoadedError != null) this.OutcomeXmlLoadedError(this, new EventArgs());
				}
				else
				{
					this._outcomeXml = doc;
                    // A wizardaction attribute on the root replaces the value chosen in the
                    // constructor, with the same case-insensitive mapping.
                    if (doc.Root.Attributes().Count(tmp => tmp.Name == "wizardaction") > 0)
                    {
                        switch (doc.Root.Attributes().Single(tmp => tmp.Name == "wizardaction").Value.ToLower())
                        {
                            case "none":
                                _wizardAction = OutcomeWizardActions.None;
                                break;
                            case "workflow":
                                _wizardAction = OutcomeWizardActions.Workflow;
                                break;
                            default:
                                _wizardAction = OutcomeWizardActions.Default;
                                break;
                        }
                    }
				    if (this.OutcomeXmlLoaded != null) this.OutcomeXmlLoaded(this, new EventArgs());
				}
			}
			else
			{
				// For an empty result only a message is shown; neither OutcomeXmlLoaded nor
				// OutcomeXmlLoadedError is raised.
				Page.MainPage.ShowMessage(Resources.Message_UnableToLoadOutcomeXml + "\r" + e.Result, false);
			}
		}

		public XDocument OutcomeXml
		{
			get { return _outcomeXml; }
			set { _outcomeXml = value; }
		}

	    public string MainIconTypeDefinition
	    {
	        get { return _mainIconTypeDefinition; }
	        set { _mainIconTypeDefinition = value; }
	    }
		public int Id
		{
			get { return _id; }
		}

		public string Name
		{
			get { return _name; }
		}

		public string Description
		{
			get { return _description; }
		}

		public string Type
		{
			get { return this._type; }
		}

		public string DropType
		{
			get { return _dropType; }
		}

		public string Image
		{
			get { return _image; }
		}
	}
}
