/*
 * Renders a single forms view at runtime as an ASP.NET page. Page_Load reads the query string and
 * then the posted form into private fields, registers the client scripts, and sets up the load. A
 * postback runs DoLoad at once; a first request runs it on a thread-pool worker during the async
 * pre-render-complete step. DoLoad answers 304 when the browser copy is current. Otherwise it
 * fetches and authorizes the view, then fills caches of controllers, events and persisted filters
 * and parameters, runs any server events, and adds the rendered view to the form. The fields set
 * by SetRequestVariables drive every later step, so they must be read before DoLoad.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using SourceCode.Forms.Caching;
using SourceCode.Forms.Runtime.Server;
using SourceCode.Forms.Utilities;

using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Client;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Rendering.Web;
using SourceCode.Forms.Theming.Interfaces;

using SourceCode.Authorization.Interfaces;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Forms.Web.Runtime
{
	[GenerateNewAntiXSRFToken]
	public class View : BasePage
	{
		#region Properties

		/// <summary>
		/// Set in DoLoad from RenderedIndicatorMode; true when that mode contains BUSY.
		/// </summary>
		protected bool RenderedShowBusy { get; set; }

		protected bool RenderedShowOverLay { get; set; }

		/// <summary>
		/// Overlay opacity as an invariant-culture fraction, for example "0.4" for a view property
		/// of 40; it stays null when the property is missing or negative.
		/// </summary>
		protected string InitialOverlayOpacity { get; set; }

		private string RenderedIndicatorMode { get; set; }

		private string InitializeIndicatorMode { get; set; }

		/// <summary>
		/// Stays 0 unless the request supplies a value; only a request value of -1 makes DoLoad
		/// read the delay from the view property instead.
		/// </summary>
		private int InitializeIndicatorDelay { get; set; }

		#endregion

		#region Fields
		/// <summary>
		/// Passed as the right mask to IsAuthorizedForObject when checking that the user may run
		/// the view.
		/// </summary>
		private const long ExecuteRight = 128L;

		public string overFlowY;
		private string viewId;
		private string viewName;
		private string viewMode;
		private string draftId;
		private string navigateEvents;
		private Guid runtimeContextID;
		private Guid subformID;
		private Guid actionID;
		private string emptyAreaItemId;
		private FormsClient client;
		private string renderWorkflowStrip;
		private Renderer.WorkflowViewPosition workflowStripPos;
		private string theme;
		private Guid? styleProfileId;
		/// <summary>
		/// Can be preset by the _NAVIGATEDSERVEREVENTS request value; DoLoad reads it from the
		/// events XML only while it is still false.
		/// </summary>
		protected bool _hasServerEvents = false;

		/// <summary>
		/// Shared helper that decides whether the resolved theme is dynamic and builds the CSS
		/// variables for a style profile.
		/// </summary>
		private IDynamicThemeHelper dynamicThemeHelper = SourceCode.Forms.Theming.DynamicThemeHelper.HelperInstance;
		#endregion

		#region Control Declarations

		protected HtmlForm form1;
		protected Substitution OutputCacheSubstitution;
		protected Literal CustomOutputCacheSubstitution;

		#endregion

		#region Event Handlers

		protected void Page_Load(object sender, EventArgs e)
		{
			// Form values are read second, so a key sent both ways takes its posted value.
			SetRequestVariables(Request.QueryString);
			SetRequestVariables(Request.Form);
			RegisterRuntimeScripts();
			// A postback loads at once; a first request defers DoLoad to BeginAsyncLoad so it runs
			// after the pre-render step.
			if (IsPostBack)
			{
				DoLoad();
			}
			AddOnPreRenderCompleteAsync(BeginAsyncLoad, EndAsyncLoad);
			// Posts back to the same path and query, so the request parameters are read again on
			// postback.
			form1.Action = HttpContext.Current.Request.Url.PathAndQuery.ToString();
		}

		/// <summary>
		/// Runs DoLoad on a thread-pool worker for a first request and signals the result when
		/// done. A postback only completes the result, because Page_Load has already loaded it.
		/// </summary>
		protected IAsyncResult BeginAsyncLoad(object sender, EventArgs e, AsyncCallback callback, object state)
		{
			var result = new AsyncResult(callback, state);
			var context = HttpContext.Current;
			// Captured here because a thread-pool thread does not carry the request's cultures or
			// HttpContext.
			var culture = Thread.CurrentThread.CurrentCulture;
			var uiCulture = Thread.CurrentThread.CurrentUICulture;
			ThreadPool.QueueUserWorkItem(
				stateInner =>
				{
					try
					{
						Thread.CurrentThread.CurrentCulture = culture;
						Thread.CurrentThread.CurrentUICulture = uiCulture;
						HttpContext.Current = context;
						if (!IsPostBack)
						{
							DoLoad();
						}
						result.Complete(false, null);
					}
					catch (Exception ex)
					{
						// The exception is handed to the result instead of escaping the worker
						// thread, where it would go unhandled.
						result.Complete(false, ex);
					}
				});

			return result;
		}

		protected void EndAsyncLoad(IAsyncResult asyncResult)
		{
			var result = asyncResult as AsyncResult;
			result.EndRequest();
		}

		/// <summary>
		/// Builds the view output for the request. It checks the browser cache, loads and
		/// authorizes the view, registers the runtime script variables and resource URLs, fills the
		/// definition caches, runs server events, then renders. A missing or unauthorized view goes
		/// to the error page; other failures add an ErrorMessage hidden field.
		/// </summary>
		protected void DoLoad()
		{
			var redirect = false;
			var perf = new PerformanceLogger();
			perf.Log("View.Page_Load-Start");
			bool isUser = false;
			string userName;
			DateTime versionMax;

			// With an app-pool connection the version is looked up without a user name, and isUser
			// reports whether that version is user-specific.
			if (ConnectionClass.ConnectAsAppPool)
			{
				userName = ConnectionClass.GetAppPoolUser();
				isUser = false;
				versionMax = UserVersionCache.GetVersion(null, out isUser);
			}
			else
			{
				userName = ConnectionClass.GetCurrentUser();
				versionMax = UserVersionCache.GetVersion(userName, out isUser);
			}

			// Keeps separate cached copies for each value of the navigated-server-events flag.
			Response.Cache.VaryByParams["_NAVIGATEDSERVEREVENTS"] = true;

			string ifModifiedSinceHeader = Request.Headers["If-Modified-Since"];
			// If-Modified-Since carries whole seconds only. For example, versionMax 10:00:00.750
			// becomes 10:00:00, so a header of 10:00:00 counts as current.
			var reqDate = new DateTime(versionMax.Ticks - versionMax.Ticks % TimeSpan.TicksPerSecond); // truncate to whole seconds

			if (!string.IsNullOrEmpty(ifModifiedSinceHeader) && reqDate <= DateTime.Parse(ifModifiedSinceHeader, CultureInfo.InvariantCulture))
			{
				Response.StatusCode = 304;
				Response.SuppressContent = true;
				Response.Cache.SetValidUntilExpires(true);
				// Last-Modified is set only when a real version exists and it is not in the
				// future.
				if ((versionMax > DateTime.MinValue) && (versionMax.ToUniversalTime() <= DateTime.UtcNow))
				{
					Response.Cache.SetLastModified(versionMax);
				}
				perf.Log("View.Page_Load-ClientCacheCurrent");
				return;
			}
			perf.Log("View.Page_Load-ClientCacheNotCurrent");
			if (!IsPostBack)
			{
				var parameters = new OutputCacheParameters { CacheProfile = "RT Profile" };
				InitOutputCache(parameters);
			}
			perf.Log("Form.Page_Load-InitializeOutputCaching");

			// With neither an id nor a name there is nothing to render, and only the performance
			// summary is written.
			if (!string.IsNullOrEmpty(viewId) || !string.IsNullOrEmpty(viewName)) //Check if we're being asked to render something
			{
				var completed = false;

				RegisterCssBundle(Page, "~/Bundles/Css/RTCSS");
				perf.Log("View.Page_Load-Css");

				var renderer = new Renderer();
				var styleHelper = new StyleHelper();

				try
				{
					client = ConnectionClass.GetFormsClient();
					renderer.Page = Page;

					//Render the styles for this request.
					renderer.AddStyle(Page);

					Client.View view = null;
					perf.Log("View.Page_Load-OpenConnection");
					try
					{
						// A name takes precedence over an id when both are supplied.
						if (!string.IsNullOrEmpty(viewName))
							view = client.GetView(viewName);
						else
							view = client.GetView(new Guid(viewId));
					}
					catch (UnauthorizedActionException findProc)
					{
						Logging.Instance.WriteToLog(LoggingCategoryType.View, "GetView: " + findProc.Message, LogType.Error);
						view = null;
					}
					// A view the user lacks execute rights on is treated the same as a view that
					// was not found.
					if (view != null && !(ConnectionClass.GetAuthorizationClient().IsAuthorizedForObject(userName, IdentityType.User, view.Guid, ExecuteRight)))
					{
						Logging.Instance.WriteToLog(LoggingCategoryType.View, $"Unauthorized: user '{userName}' does not have execute rights to view '{view.DisplayName}'.", LogType.Error);
						view = null;
					}
					perf.Log("View.Page_Load-GetClientView");
					if (view == null)
					{
						// The redirect flag tells the catch block below to move this exception to
						// the error page instead of rendering inline.
						redirect = true;
						if (!string.IsNullOrEmpty(viewName))
							throw new Exception(string.Format(Resources.ExceptionHandler.ViewNotFoundOrCheckedIn, viewName));
						else
						{
							// The message needs a readable name, so the requested GUID is resolved
							// to the view's name.
							throw new Exception(string.Format(Resources.ExceptionHandler.ViewNotFoundOrCheckedIn, ConnectionClass.GetFormsHelper(Global.EnabledFeatures).ResolveGuidToName(new Guid(viewId), ItemType.View)));
						}
					}
					// Normalizes viewId to the view's GUID, so FormId and the URLs below use it
					// even when the view was requested by name.
					viewId = view.Guid.ToString();

					// A view that cannot stand alone may load only when the action and subform
					// identify a subtype for it; otherwise control transfers to the standalone
					// error page.
					if (!view.AllowStandalone && !client.CheckSubtypeExists(actionID, view.Guid, subformID))
					{
						HttpContext.Current.Items.Add("viewName", view.DisplayName.ToString());
						Server.Transfer("~/StandAloneErrorPage.aspx");
					}

					// Starts with the current culture and adds the cultures the view's controls
					// use; the list feeds the culture details URL below.
					var cultures = new List<string> { CultureInfo.CurrentCulture.Name };

					styleHelper.GetControlCultureIdentifiers(view.Controls, cultures);

					//Indicate the view that was loaded so localization render OOTB
					ClientScript.RegisterHiddenField("FormId", viewId);

					//Indicate the current culture so the client knows
					ClientScript.RegisterHiddenField("CurrentCulture", CultureInfo.CurrentCulture.Name);
					perf.Log("View.Page_Load-HiddenFields");

					// Overlay and busy indicator settings

					var showBusy = true;
					var showOverLay = true;

					if (string.IsNullOrEmpty(InitializeIndicatorMode))
					{
						// The request value wins, then the view property, then OVERLAYBUSY.
						InitializeIndicatorMode = view.Properties["InitializeIndicatorMode"] ?? "OVERLAYBUSY";
					}

					// Matching is by substring, so OVERLAYBUSY turns on both flags, BUSY only the
					// busy indicator, and NONE neither.
					showOverLay = InitializeIndicatorMode.IndexOf("OVERLAY", StringComparison.InvariantCultureIgnoreCase) > -1;
					showBusy = InitializeIndicatorMode.IndexOf("BUSY", StringComparison.InvariantCultureIgnoreCase) > -1;

					if (InitializeIndicatorDelay.Equals(-1))
					{
						var delay = 0;
						int.TryParse(view.Properties["InitializeIndicatorDelay"] ?? "0", out delay);
						InitializeIndicatorDelay = delay;
					}

					var _opacity = -1;
					if (int.TryParse(view.Properties["OverlayOpacity"] ?? "-1", out _opacity))
					{
						if (_opacity > -1)
						{
							InitialOverlayOpacity = (_opacity / 100.0).ToString(CultureInfo.InvariantCulture);
						}
					}

					if (string.IsNullOrEmpty(RenderedIndicatorMode))
					{
						// With an overlay and a positive delay the rendered mode defaults to NONE.
						// For example, OVERLAYBUSY with a delay of 500 gives NONE, so both
						// Rendered flags end up false.
						RenderedIndicatorMode = view.Properties["RenderedIndicatorMode"] ?? (showOverLay && (InitializeIndicatorDelay > 0) ? "NONE" : InitializeIndicatorMode);
					}

					RenderedShowOverLay = RenderedIndicatorMode.IndexOf("OVERLAY", StringComparison.InvariantCultureIgnoreCase) > -1;
					RenderedShowBusy = RenderedIndicatorMode.IndexOf("BUSY", StringComparison.InvariantCultureIgnoreCase) > -1;

					// Doubled braces in the draft info line are string.Format escapes that produce
					// a literal object.
					var runtimeIndicatorScript = @"
                            var _runtimeInitializeOverlay = {0};
                            var _runtimeInitializeBusyIndicator = {1};
                            var _runtimeInitializeIndicatorDelay = {2};
                            var _runtimeMode = '{3}';
                            var _runtimeCallerType = '{4}';
                            var _runtimeArtifactName = '{5}';
                            var _runtimeArtifactDisplayName = '{6}';
                            var _runtimeArtifactVersion = '{7}';
                            var _runtimeArtifactModifiedDateTime = '{8}';
                            var _runtimeDraftInfo = {{ id: '{9}' }};
                            var _runtimeOverlayOpacity = {10}; ";

					// The view name and display name are HTML-encoded, and the modified date is
					// written in UTC using the "u" format.
					RegisterJavaScriptBlock(string.Format(runtimeIndicatorScript, showOverLay.ToString().ToLowerInvariant(), showBusy.ToString().ToLowerInvariant(), InitializeIndicatorDelay.ToString(), viewMode, "View", string.IsNullOrEmpty(view.Name) ? string.Empty : HttpUtility.HtmlEncode(view.Name), string.IsNullOrEmpty(view.DisplayName) ? string.Empty : HttpUtility.HtmlEncode(view.DisplayName), view.Version.ToString() ?? "0", view.ModifiedDate.ToUniversalTime().ToString("u"), draftId, InitialOverlayOpacity));


					perf.Log("Form.Page_Load-OverlayAndBusyIndicatorSettings");

					// A user-specific version is cached per user scope, otherwise once for all
					// users.
					var registrationScope = isUser ? "Specific" : "All";

					var xmlEvents = Caching.Cache.GetEvents(view.Guid, string.Empty, "View", versionMax, registrationScope);
					var xmlControllers = Caching.Cache.GetControllers(view.Guid, "View", versionMax, registrationScope);
					var xmlPersistedFilters = Caching.Cache.GetPersistedFilters(view.Guid, "View", versionMax, userName);
					var xmlPersistedParams = Caching.Cache.GetPersistedParameters(view.Guid, "View", versionMax, userName);
					// Any cache miss opens one definition builder; only the missing parts are
					// built and written back under the same version key.
					if (string.IsNullOrEmpty(xmlControllers) || string.IsNullOrEmpty(xmlEvents) || string.IsNullOrEmpty(xmlPersistedFilters) || string.IsNullOrEmpty(xmlPersistedParams))
					{
						using (var viewXml = new RuntimeXMLDefinition(client, view))
						{
							if (string.IsNullOrEmpty(xmlControllers))
							{
								xmlControllers = viewXml.BuildControllers(view);
								Caching.Cache.SetControllers(view.Guid, "View", versionMax, registrationScope, xmlControllers);
							}
							if (string.IsNullOrEmpty(xmlEvents))
							{
								xmlEvents = viewXml.BuildEvents(view);
								// A request value of none is replaced by the position that the
								// definition builder reports.
								if ("none".Equals(renderWorkflowStrip, StringComparison.OrdinalIgnoreCase))
								{
									renderWorkflowStrip = viewXml.RenderWorkflowStrip;
								}
								Caching.Cache.SetEvents(view.Guid, string.Empty, "View", versionMax, registrationScope, xmlEvents);
							}
							if (string.IsNullOrEmpty(xmlPersistedFilters))
							{
								xmlPersistedFilters = viewXml.BuildPersistedFilters(view);
								Caching.Cache.SetPersistedFilters(view.Guid, "View", versionMax, userName, xmlPersistedFilters);
							}
							if (string.IsNullOrEmpty(xmlPersistedParams))
							{
								xmlPersistedParams = viewXml.BuildPersistedParameters(view);
								Caching.Cache.SetPersistedParameters(view.Guid, "View", versionMax, userName, xmlPersistedParams);
							}
						}
					}

					if (!string.IsNullOrEmpty(xmlEvents))
					{
						if ("none".Equals(renderWorkflowStrip, StringComparison.OrdinalIgnoreCase))
						{
							// On a cache hit the builder is not run, so the strip position and the
							// server-event flag are parsed from the events XML instead.
							renderWorkflowStrip = GetPropertyFromEvents(xmlEvents, "renderWorkflowStrip");
						}
						if (!_hasServerEvents)
						{
							bool.TryParse(GetPropertyFromEvents(xmlEvents, "hasServerEvent"), out _hasServerEvents);
						}
					}

					// Folder prefix for the resource handler: Shared, User for a user-specific
					// version, and Anonymous for app-pool connections, which override the other
					// two.
					var userDataFolder = "Shared";
					if (isUser)
						userDataFolder = "User";
					if (ConnectionClass.ConnectAsAppPool)
						userDataFolder = "Anonymous";

					// The folder fills {4} as a prefix, so a folder of User gives
					// UserResources.ashx. The ticks of the version change when the version
					// changes, which gives each version its own URL.
					var getControllerEventScriptUrl = "{4}Resources.ashx?method=GetControllers,GetEvents&ID={0}&State={1}&Type=View&Modified={2}&User={3}";
					RegisterJavaScript(
						string.Format(getControllerEventScriptUrl,
											view.Guid.ToString(),
											string.Empty,
											versionMax.ToUniversalTime().Ticks,
											registrationScope,
											userDataFolder));

					// Persisted filters and parameters belong to a user, so they are requested
					// only when a real user is connected.
					if (!ConnectionClass.ConnectAsAppPool)
					{
						var getUserJsonUrl = @"UserResources.ashx?method=GetPersistedFilters,GetPersistedParameters&ID={0}&Type=View&Modified={1}";
						RegisterJavaScript(
							string.Format(getUserJsonUrl,
											view.Guid.ToString(),
											versionMax.ToUniversalTime().Ticks));
					}

					//Culture Injection if not cached files
					var scriptUrl = @"AnonymousResources.ashx?method=GetCultureDetails&cultures={0}";
					RegisterJavaScript(string.Format(scriptUrl, string.Join(";", cultures.ToArray())));
					perf.Log("View.Page_Load-RegisterXmlScripts");

					// Server events run here so their results go into the output substitution
					// before the page renders.
					if (_hasServerEvents)
					{
						var serverEvents = new ServerEventRuntime();
						serverEvents.FromXml(xmlEvents);
						serverEvents.FromNavigatedXml(navigateEvents, runtimeContextID);
						serverEvents.LoadControllersFromXml(xmlControllers);
						serverEvents.LoadDefaultPersistedFiltersFromXml(xmlPersistedFilters);

						var serverData = new ServerData();

						RuntimeXMLDefinition.EnsureServerDataValues(serverData, null, view, this.Context.Request);
						serverEvents.Execute(view.Guid, "View", serverData);

						//Give the server data to the context so it can be consumed by output cache substitution
						this.Context.Items["PreRenderProperties"] = serverData.PreRenderProperties.TranslateToBase();
						CustomOutputCacheSubstitution.Text = RuntimeXMLDefinition.PerformOutputSubstitutions("View", this.Context, serverData);
					}

					//Renderer render Html
					renderer.State = ControlState.Runtime;
					renderer.FilePath = Server.MapPath("../Files");
					// AddTheme returns the theme actually applied, which is then shared through
					// the context.
					theme = renderer.AddTheme(Page, client, theme, Logging.Instance, null);
					this.Context.Items["SFTheme"] = theme;
					perf.Log("View.Page_Load-DynamicCss");
					if (dynamicThemeHelper.IsDynamicTheme(theme))
					{
						// SetDynamicThemes uses client, so it must run before the finally block
						// clears client.
						SetDynamicThemes();
					}
					if (!"none".Equals(renderWorkflowStrip, StringComparison.OrdinalIgnoreCase))
					{
						var wmsView = client.GetView("Workflow");
						if (wmsView == null)
							throw new Exception(string.Format(Resources.ExceptionHandler.ViewNotFound, "Workflow"));

						// The position is parsed case-insensitively, and rendering then embeds the
						// Workflow view at that position.
						workflowStripPos = (Renderer.WorkflowViewPosition)Enum.Parse(typeof(Renderer.WorkflowViewPosition), renderWorkflowStrip, true);
						Page.Form.Controls.Add(renderer.Render(view, Guid.Empty, view.Name, workflowStripPos, wmsView));
					}
					else
					{
						Page.Form.Controls.Add(renderer.Render(view, Guid.Empty, string.Empty, string.Empty));
					}
					perf.Log("View.Page_Load-RenderForm");

					// completed is set only after this succeeds, so the catch block knows whether
					// SDK resources still need registering.
					EnsureSDKControlResources();
					completed = true;
					perf.Log("View.Page_Load-EnsureControlSDKBundles");

					Page.Header.Title = HttpUtility.HtmlEncode(view.DisplayName);
					perf.Log("View.Page_Load-Ie10Overrides");

					// Output that depends on server events must not be cached; otherwise
					// Last-Modified is set under the same future-date guard as above.
					if (!_hasServerEvents)
					{
						if ((versionMax > DateTime.MinValue) && (versionMax.ToUniversalTime() <= DateTime.UtcNow))
						{
							Response.Cache.SetLastModified(versionMax);
						}
					}
					else
					{
						Response.Cache.SetCacheability(HttpCacheability.NoCache);
					}
				}
				catch (ThreadAbortException)
				{
					// Rethrown so that Server.Transfer and response ends are not logged as view
					// errors.
					throw;
				}
				catch (Exception ex)
				{
					Logging.Instance.LogException(ex);
					// Gives the substitution its default output when server events were expected
					// but never filled it.
					if (_hasServerEvents && string.IsNullOrEmpty(CustomOutputCacheSubstitution.Text))
					{
						CustomOutputCacheSubstitution.Text = RuntimeXMLDefinition.PerformOutputSubstitutions("View", this.Context, null);
					}

					renderer.AddTheme(Page, client, theme, Logging.Instance, null);
					// Double quotes are replaced with single quotes so that the error text
					// contains none when stored in the hidden field.
					ClientScript.RegisterHiddenField("ErrorMessage", ExceptionHandler.BuildError(ex, "Could not construct view: " + ex.Message, LoggingCategoryType.View, true, LogType.Error).Replace("\"", "'"));
					Response.Cache.SetCacheability(HttpCacheability.NoCache);

					this.Page.ClientScript.RegisterStartupScript(typeof(BasePage), "SFRuntimeBrowserDetection", "SFRuntimeBrowserDetection();", true);

					// Registration is retried only when it did not happen; a second failure is
					// logged but not rethrown.
					if (!completed)
					{
						try
						{
							EnsureSDKControlResources();
						}
						catch (Exception subToolEx)
						{
							Logging.Instance.LogException(subToolEx);
							Logging.Instance.WriteToLog(LoggingCategoryType.View, "EnsureSDKControlResources Failed: " + subToolEx.Message, LogType.Error);
						}
					}
					if (ex != null && redirect)
					{
						TransferExceptionToErrorPage(ex);
					}
				}
				finally
				{
					// Clean up
					renderer = null;
					client = null;
					styleHelper = null;
				}
			}
			perf.WriteSummary();
		}

		/// <summary>
		/// Returns the value of the first attribute written as a space, then tokenName, then =".
		/// For example, ' hasServerEvent="true"' gives "true". The leading space stops a match on a
		/// longer name ending in tokenName; an absent or empty attribute gives an empty string.
		/// </summary>
		private string GetPropertyFromEvents(string eventsValue, string tokenName)
		{
			var token = string.Format(" {0}=\"", tokenName);
			var renderWorkflowStripPos = string.Empty;
			var idxStart = eventsValue.IndexOf(token);
			if (idxStart != -1)
			{
				idxStart += token.Length;
				var idxEnd = eventsValue.IndexOf('"', idxStart);
				var circValue = eventsValue.Substring(idxStart, idxEnd - idxStart);
				if (!string.IsNullOrEmpty(circValue))
				{
					renderWorkflowStripPos = circValue;
				}
			}
			return renderWorkflowStripPos;
		}

		/// <summary>
		/// Static and taking an HttpContext, the shape a Substitution callback uses; no server data
		/// is passed.
		/// </summary>
		public static string PerformOutputSubstitutions(HttpContext context)
		{
			return RuntimeXMLDefinition.PerformOutputSubstitutions("View", context, null);
		}

		protected override HtmlTextWriter CreateHtmlTextWriter(TextWriter tw)
		{
			// When combined resources are on, the writer is wrapped and given the request's
			// scheme, host and port.
			return CombinedResourceUtility.Enabled ? base.CreateHtmlTextWriter(new CombinedResourceWriter(tw, Request.Url.GetLeftPart(UriPartial.Authority))) : base.CreateHtmlTextWriter(tw);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Registers the page's client scripts in order: the browser check first, then the common
		/// bundle, the ready handler, resource strings and the runtime bundle.
		/// </summary>
		private void RegisterRuntimeScripts()
		{
			var jsFiles = new List<string>();
			var jsCodeBlocks = new List<string>();
			var minIeSupport = "11";

			/* BEGIN JAVASCRIPT */
			if (BundlingUtility.LegacyBrowserSupport)
			{
				minIeSupport = "11";
			}

			// The injected script redirects Internet Explorer at or below minIeSupport to
			// BlockedBrowser.aspx, passing the current URL as the referrer.
			RegisterJavaScriptBlock(Page, string.Concat(@"
        function detectCompatibilityMode() 
        {
            var isIE, tmp;

            tmp = document.documentMode;
            try
            {
                document.documentMode = '';
            } catch (e) { };

            isIE = typeof document.documentMode === 'number' ||new Function('return/*@cc_on!@*/!1')();

            try
            {
                document.documentMode = tmp;
            } catch (e) { };

            if (isIE)
            {
                var e, obj = document.createElement('div'), x,
                verIE_ua = (/^(?:.*?[^a-zA-Z])??(?:MSIE|rv\s*\:)\s*(\d+\.?\d*)/i).test(navigator.userAgent || '') ?
                    parseFloat(RegExp.$1, 10) : null;
                verIEtrue = null,  // True IE version [string/null]
                verTrueFloat = null,
                docModeIE = null,
                CLASSID = [
                    '{45EA75A0-A269-11D1-B5BF-0000F8051515}',  // Internet Explorer Help
                    '{3AF36230-A269-11D1-B5BF-0000F8051515}',   // Offline Browsing Pack 
                    '{89820200-ECBD-11CF-8B85-00AA005B4383}'
                ];

                try
                {
                    obj.style.behavior = 'url(#default#clientcaps)'
                }
                catch (e) { };

                for (x = 0; x < CLASSID.length; x++)
                {
                    try
                    {
                        verIEtrue = obj.getComponentVersion(CLASSID[x], 'componentid').replace(/,/g, '.')
                    }
                    catch (e) { };
                    if (verIEtrue) break;
                };

                docModeIE = document.documentMode || ((/back/i).test(document.compatMode || '') ? 5 : verTrueFloat) ||
                    verIE_ua;

                if ((verIEtrue && (verIEtrue.substr(0, 2) <= ", minIeSupport, @")) || docModeIE <= ", minIeSupport, @")
                {
                    document.location = '", HttpContext.Current.Request.ApplicationPath, @"/BlockedBrowser.aspx?referrer='+ encodeURIComponent(document.location.href);
                }
            }
        }
        detectCompatibilityMode();"), true);

			if (!BundlingUtility.LegacyBrowserSupport)
			{
				RegisterJSBundle(Page, "Common");
			}
			else
			{
				RegisterJSBundle(Page, "CommonLegacy");
			}
			// runtimeInitialize runs on document ready, after the bundles registered around it
			// have loaded.
			RegisterJavaScriptBlock(Page, "jQuery(document).ready(function () { runtimeInitialize(); });", true);

			RegisterResourceJson(new[] { "MessageBox", "WizardButtons", "RuntimeMessages", "CommonActions", "Filtering", "CommonLabels", "CommonPhrases", "Runtime", "ContextTree--JSVAR", "ExceptionHandler", "Categories", "ObjectNames" });

			RegisterJSBundle(Page, "RT");

			WriteJavaScriptFiles(jsFiles, jsCodeBlocks);

			// A script manager is added only when the page has none, since a page may hold only
			// one.
			if (ScriptManager.GetCurrent(this) == null)
			{
				var toolkitScriptManager = new ToolkitScriptManager();
				toolkitScriptManager.ScriptMode = System.Web.UI.ScriptMode.Release;
				toolkitScriptManager.Scripts.Add(new ScriptReference("SourceCode.Forms.Controls.Web.Shared.ControlUtils.UtilitiesBehaviour.js", "SourceCode.Forms.Controls.Web.Shared"));
				toolkitScriptManager.Scripts.Add(new ScriptReference("SourceCode.Forms.Controls.Web.Utilities.TextStyleHelper.js", "SourceCode.Forms.Controls.Web"));
				Form.Controls.Add(toolkitScriptManager);
			}

			// The offline flag is true only when the _MODE request value was offline.
			BundlingUtility.AddRuntimeFilterJsFileNames(Page, (viewMode == "offline"));
		}

		/// <summary>
		/// Registers each script file and code block, then stores the handler URLs, resolved
		/// relative to this page, in hidden fields for the client.
		/// </summary>
		private void WriteJavaScriptFiles(List<string> scriptFiles, List<string> scriptCodeBlocks)
		{
			if (scriptFiles != null)
			{
				foreach (var script in scriptFiles)
				{
					RegisterJavaScript(script);
				}
			}
			if (scriptCodeBlocks != null)
			{
				foreach (var block in scriptCodeBlocks)
				{
					RegisterJavaScriptBlock(block);
				}
			}

			//Writes out global var's in the hidden field storage
			ClientScript.RegisterHiddenField("AjaxURL", ResolveUrl("AjaxCall.ashx"));
			ClientScript.RegisterHiddenField("FileURL", ResolveUrl("File.ashx"));
			ClientScript.RegisterHiddenField("CurrentURL", ResolveUrl("Form.aspx"));
			ClientScript.RegisterHiddenField("FileHandler", ResolveUrl("../Utilities/FileHandler.ashx"));
		}


		//Sets page vars from query params or form parameters
		private void SetRequestVariables(System.Collections.Specialized.NameValueCollection Collection)
		{
			foreach (string key in Collection)
			{
				var upperKey = key?.ToUpperInvariant();
				switch (upperKey)
				{
					case "_ID":
						viewId = Collection[key];
						break;
					case "_NAME":
						viewName = Collection[key];
						break;
					case "_MODE":
						var mode = Collection[key];
						// Only offline, in any case, changes viewMode; any other value leaves it
						// unchanged.
						if (string.IsNullOrEmpty(mode) || mode.ToUpperInvariant() != "OFFLINE")
						{
							break;
						}
						viewMode = "offline";
						break;
					case "_OVERFLOWY":
						overFlowY = Collection[key];
						break;
					case "_THEME":
						theme = Collection[key];
						break;
					case "_STYLEPROFILE":
						Guid styleProfile;
						// An invalid style profile value gives Guid.Empty, which SetDynamicThemes
						// treats as no profile.
						if (Guid.TryParse(Collection[key], out styleProfile))
						{
							styleProfileId = styleProfile;
						}
						else
						{
							styleProfileId = Guid.Empty;
						}
						break;
					case "_RENDEREDINDICATORMODE":
						RenderedIndicatorMode = Collection[key];
						break;
					case "_INITIALIZEINDICATORMODE":
						InitializeIndicatorMode = Collection[key];
						break;
					case "_INITIALIZEINDICATORDELAY":
						// Unlike the other values this uses int.Parse, so a non-numeric value
						// throws.
						InitializeIndicatorDelay = int.Parse(Collection[key]);
						break;
					case "_RENDERWORKFLOWSTRIP":
						renderWorkflowStrip = Collection[key];
						break;
					case "_DRAFTID":
						var _draftID = Collection[key];
						Guid draftID;
						// The draft id is stored as sent, and only when it parses as a GUID.
						if (!Guid.TryParse(_draftID, out draftID))
						{
							break;
						}
						draftId = _draftID;
						break;
					case "_NAVIGATEEVENTS":
						navigateEvents = Collection[key];
						break;
					case "_ACTIONID":
						// TryParse sets Guid.Empty when parsing fails, so an invalid value clears
						// any earlier one.
						Guid.TryParse(Collection[key], out actionID);
						break;
					case "_RUNTIMECONTEXTID":
						Guid.TryParse(Collection[key], out runtimeContextID);
						break;
					case "_SUBFORMID":
						Guid.TryParse(Collection[key], out subformID);
						break;
					case "_NAVIGATEDSERVEREVENTS":
						// An invalid value sets the flag to false.
						bool.TryParse(Collection[key], out _hasServerEvents);
						break;

				}
			}
		}

		/// <summary>
		/// Applies a style profile for a dynamic theme. A profile is fetched only when the id is
		/// not empty; its CSS variables and its enabled CSS and JavaScript files are registered.
		/// The StyleProfile hidden field is always written, holding Guid.Empty when no profile
		/// applies.
		/// </summary>
		private void SetDynamicThemes()
		{
			// This is the theme is custom one
			if (!styleProfileId.HasValue) { styleProfileId = Guid.Empty; }

			if (!styleProfileId.Value.Equals(Guid.Empty))
			{
				var styleProfile = client.GetStyleProfile(styleProfileId.Value);

				var cssOutput = dynamicThemeHelper.GetDynamicThemeVariablesCSS(styleProfile);
				if (!string.IsNullOrEmpty(cssOutput))
				{
					RegisterOrderedStyleSheetBlock(cssOutput, "");
				}
				if (styleProfile != null)
				{
					// File URLs are stored encoded and are decoded before registration; disabled
					// files are skipped.
					foreach (var customFile in styleProfile.Files.Where(f => f.IsDisabled.Equals(false) && f.Type.Equals(CustomFileType.Css)))
					{
						// External CSS Files
						RegisterExternalStyleSheet(HttpUtility.UrlDecode(customFile.Url));

					}

					foreach (var customFile in styleProfile.Files.Where(f => f.IsDisabled.Equals(false) && f.Type.Equals(CustomFileType.Js)))
					{
						// External JavaScript Files
						RegisterExternalScript(HttpUtility.UrlDecode(customFile.Url));
					}
				}
			}

			ClientScript.RegisterHiddenField("StyleProfile", styleProfileId.Value.ToString());
		}
		#endregion
	}
}
