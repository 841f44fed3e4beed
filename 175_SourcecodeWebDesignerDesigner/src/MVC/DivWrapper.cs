/*
 * Wraps an HTML div on the host page and its companion iframe so the Silverlight designer can
 * show, hide, place and load pages into an HTML overlay. The constructor looks up both elements
 * and throws if either is missing. It starts the wrapper collapsed and, for wizards, navigates at
 * once: non-context wizards may first preprocess their event XML and pass it as data, while
 * context wizards load a page with empty data. NavigateToUrl puts the data into the hidden field
 * named by dataField and then sets the iframe src. UpdateLocation turns Location plus an offset
 * into absolute CSS position and size, taking the size from the ServerWizardManager override or
 * from fixed defaults.
 */
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Xml.Linq;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace Sourcecode.WebDesigner.Designer.MVC
{
	public class DivWrapper
	{
		private HtmlElement _element;
		private HtmlElement _iframe;
		private Visibility _visibility;
		private bool _isContext;
		private bool _isWizard;
		private string _wizardUrl;
		private string _wizardEventXml;
		private string _dataField;
		private bool _preprocessEventXml;
		private ServerWizardManager _manager;

		public DivWrapper(string id, bool isContext, string dataField, bool preprocessEventXml, ServerWizardManager manager)
            : this(id, isContext, false, string.Empty, string.Empty, dataField, preprocessEventXml, manager)
		{
		}

		public DivWrapper(string id, bool isContext, bool isWizard, string wizardUrl, string wizardEventXml, string dataField, bool preprocessEventXml, ServerWizardManager manager)
		{
			this._manager = manager;
			this._preprocessEventXml = preprocessEventXml;
			this._dataField = dataField;
			this._wizardEventXml = wizardEventXml;
			this._wizardUrl = wizardUrl;
			this._isWizard = isWizard;
			this._isContext = isContext;
			this._element = HtmlPage.Document.GetElementById(id);
			if (_element == null)
				throw new System.Exception("Invalid element id.");
			// The iframe id is derived from the div id, so a div "wiz" needs an iframe "wizFrame".
			this._iframe = HtmlPage.Document.GetElementById(id + "Frame");
			if (_iframe == null)
				throw new System.Exception("Invalid iframe element. The id must be " + id + "Frame");
			// This goes through the property rather than the field so the hiding styles are
			// written to the element straight away.
			this.Visibility = Visibility.Collapsed;

			if (this._isWizard)
			{
				if (!this._isContext)
				{
					if (this._preprocessEventXml)
					{
						this.ProcessPrerequiredEventData(this._wizardEventXml);
					}
					// A URL starting with "http" is used as it is; any other URL is taken as
					// relative to RootURL, so "Events/Page.aspx" becomes RootURL +
					// "Events/Page.aspx".
					if (_wizardUrl.ToLower().StartsWith("http") || _wizardUrl.ToLower().StartsWith("https"))
					{
						NavigateToUrl(wizardUrl, _wizardEventXml);
					}
					else
					{
						NavigateToUrl(MainApplication.MainApplicationControl.RootURL + _wizardUrl, _wizardEventXml);
					}
				}
				else
				{
                    // A context wizard with no URL falls back to the ContextBrowser page under
                    // RootURL.
                    if (string.IsNullOrEmpty(wizardUrl))
					{
                        this.NavigateToUrl(MainApplication.MainApplicationControl.RootURL + "DynamicEvent/ContextBrowser.aspx", "");
					}
					else
					{
						// Ticket #204397, Need to allow a change to point to remote urls, including external pages starting with http(s).
						if (_wizardUrl.ToLower().StartsWith("http") || _wizardUrl.ToLower().StartsWith("https"))
						{
							NavigateToUrl(wizardUrl, "");
						}
						else
						{
							NavigateToUrl(MainApplication.MainApplicationControl.RootURL + _wizardUrl, "");
						}
						
					}
				}
			}
		}

		/// <summary>
		/// Parses the wizard event XML, whose root must have exactly one EventPageDetails child,
		/// since Single throws on none or several. When RequiredEventData is present, its text
		/// names an event. Every activity with that WizardEventName has the host's
		/// GetMetaDataFields script called with the RequiredEventDataFields XML and the activity's
		/// WizardEventXml. The last match's result, or "&lt;Properties /&gt;" if nothing matched or
		/// no fields element exists, is written into the MetaData element's value.
		/// </summary>
		private void ProcessPrerequiredEventData(string wizardEventXml)
		{
			var pageDetails = XDocument.Parse(wizardEventXml).Root.Elements().Single(tmp => tmp.Name == "EventPageDetails");

			if (pageDetails.Elements().Count(tmp => tmp.Name == "RequiredEventData") > 0)
			{
				string metaDataValue = "<Properties />";
				string eventName = pageDetails.Elements().Single(tmp => tmp.Name == "RequiredEventData").Value;
				if (pageDetails.Elements().Count(tmp => tmp.Name == "RequiredEventDataFields") > 0)
				{
					foreach (Activity activity in MainApplication.MainApplicationControl.Process.Activities)
					{
						if (activity.WizardEventName == eventName)
						{
							string requiredFields = pageDetails.Elements().Single(tmp => tmp.Name == "RequiredEventDataFields").ToString();
							string wizardXml = activity.WizardEventXml;
							metaDataValue = (string) HtmlPage.Window.Invoke("GetMetaDataFields", new object[] {requiredFields, wizardXml});
						}
					}
				}
				HtmlPage.Document.GetElementById("MetaData").SetAttribute("value", metaDataValue.ToString());
			}
		}

		public Visibility Visibility
		{
			get { return _visibility; }
			set
			{
				_visibility = value;
				// Visibility and display are set together so a hidden div also takes no layout
				// space; any value other than Visible, Hidden as well as Collapsed, hides it.
				_element.SetStyleAttribute("visibility", _visibility == Visibility.Visible ? "visible" : "hidden");
                _element.SetStyleAttribute("display", _visibility == Visibility.Visible ? "" : "none");
			}
		}

		public void NavigateToBlank()
		{
		    string url = MainApplication.MainApplicationControl.RootURL + "DynamicEvent/Blank.html";
		    NavigateToUrl(url, "");
		}

		public void NavigateToUrl(string url, string data)
		{
			// An empty URL does nothing, and the data field is left unchanged.
			if (string.IsNullOrEmpty(url)) return;
			// The data field is filled before src changes, so it already holds the data when the
			// iframe starts loading.
			if (!string.IsNullOrEmpty(this._dataField))
			{
				HtmlPage.Document.GetElementById(this._dataField).SetAttribute("value", data);
			}
			_iframe.SetAttribute("src", url);
		}

		private Point _location;
		public Point Location
		{
			get { return _location; }
			set
			{
				_location = value;
			}
		}

	    public void UpdateLocation(Point offset, bool isServer)
        {
	        // With an override, the manager's size is adjusted: RequiredWidth 600 and
	        // RequiredHeight 400 give 592 x 409. Otherwise the size is fixed: context is 193 x 292
	        // on server or 188 x 292 on client, and non-context is 552 x 303 on server or 517 x
	        // 275 on client.
	        Size dimensions = _manager != null && _manager.OverrideSize
                ? new Size(_manager.RequiredWidth - 8, _manager.RequiredHeight + 9)
                : new Size((_isContext ? (isServer ? 193 : 188) : (isServer ? 552 : 517)), (_isContext ? 292 : (isServer ? 303 : 275)) );

            this.UpdateLocation(offset, isServer, dimensions);
        }

		public void UpdateLocation(Point offset, bool isServer, Size size)
		{
		    int x, y, borderOffset;

            if (_manager != null && _manager.OverrideSize)
		    {
		        borderOffset = 2;
		    }
		    else
		    {
		        borderOffset = 0;
		    }

			// Example without override: Location.X 100 and offset.X 10 give 100 + 214 + 10 = 324
			// for a non-context div, or 131 for a context div; with override, 2 is subtracted from
			// each.
			x = (int) (_isContext ? _location.X + 21 + offset.X : _location.X + 214 + offset.X) - borderOffset;
			// Example: Location.Y 50 and offset.Y 5 give 103, or 92 for a context div after
			// subtracting 11.
			y = (int) (_location.Y + 48 + offset.Y - (_isContext ? 11 : 0)) - borderOffset;
            this._element.SetStyleAttribute("background-color", "red");
            this._element.SetStyleAttribute("width", ((int)size.Width).ToString());
            this._element.SetStyleAttribute("height", ((int)size.Height).ToString());
			this._element.SetStyleAttribute("left", x.ToString());
			this._element.SetStyleAttribute("top", y.ToString());
		}
	}
}
