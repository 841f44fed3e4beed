/*
 * Loads the default start rights for the current process from the server, for use as a plugin's
 * default value. Initialize fires an asynchronous service call, and the completion handler parses
 * the returned XML, sorts the rights and stores them. Either way it then raises CallsCompleted, so
 * GetDefaultValue and Succesful are meaningful only after that event. The success flag and the
 * stored element are shared between the calling side and the completion handler.
 */
#region Using Directives

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer.FrameworkInterop;
using System.Xml.Linq;
using System.ServiceModel;

#endregion

namespace SourceCode.WebDesigner.DesignerPlugin.General.ProcessRights
{
    public class ProcessRightsAutoConfigure : IPluginAutoConfigure
    {
        #region Members
        /// <summary>
        /// Starts true and only ever turns false: on a failure to start the call, on an error
        /// result, or on a parse failure.
        /// </summary>
        private bool _successful = true;
        /// <summary>
        /// Stays null when the call fails or the server returns no rights.
        /// </summary>
        private XElement _elDefaultValue;
        #endregion

        #region IPluginAutoConfigure Members

        /// <summary>
        /// Raised once per Initialize: from the catch when the call can't start (with a null
        /// sender), otherwise from the completion handler's finally.
        /// </summary>
        public event EventHandler CallsCompleted;

        /// <summary>
        /// Gets a value indicating whether this instance contains AsyncCalls.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance contains AsyncCalls; otherwise, <c>false</c>.
        /// </value>
        public bool ContainsAsyncCalls
        {
            get
            {
                // Always true, since the rights come back only through the async completion
                // handler.
                return true;
            }
        }

        /// <summary>
        /// Gets the default value.
        /// </summary>
        public XElement GetDefaultValue()
        {
            // Returns a StartRights element whose children are sorted by the display name of their
            // Destination, or null.
            return _elDefaultValue;
        }
        #endregion


        /// <summary>
        /// Builds the binding shared by the service calls here; the security mode is passed in by
        /// the caller.
        /// </summary>
        internal static System.ServiceModel.BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            BasicHttpBinding webBinding = null;
            try
            {

                webBinding = new BasicHttpBinding(securityMode);
                // Both size limits are Int32.MaxValue (2147483647), so large rights documents are
                // not rejected for size.
                webBinding.MaxBufferSize = Int32.MaxValue;
                webBinding.MaxReceivedMessageSize = 2147483647;
                // Timeouts in minutes: close 59, open 53, receive 30, send 21.
                webBinding.CloseTimeout = new TimeSpan(0, 59, 0);
                webBinding.OpenTimeout = new TimeSpan(0, 53, 0);
                webBinding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                webBinding.SendTimeout = new TimeSpan(0, 21, 0);
                webBinding.Security.Mode = securityMode;

                return webBinding;
            }
            finally
            {
                if (webBinding != null)
                {
                    webBinding = null;
                }
            }
        }
        /// <summary>
        /// Gets the Default value from server side function.
        /// </summary>
        private void GetRightFromServer()
        {

            try
            {
                EndpointAddress endPoint = new EndpointAddress(MainApplicationControl.ServiceURL);

                FrameworkInteropSoapClient processRight = new FrameworkInteropSoapClient(GetWebServiceBinding(endPoint.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None), endPoint);
                // The handler is attached before the async call starts, so the completion cannot
                // be missed.
                processRight.GetProcessRightsFromServerCompleted += SetDefaultProcessRights;
                processRight.GetProcessRightsFromServerAsync(MainApplicationControl.Process.Name, MainApplicationControl.Process.Project, MainApplicationControl.QueryString, MainApplicationControl.InputData, !MainApplicationControl.Process.IsImported);

            }
            catch
            {
                // Only exceptions thrown while the call is being set up land here; failures of the
                // call itself come back through e.Error.
                _successful = false;
                if (CallsCompleted != null)
                {
                    CallsCompleted(null, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Sets the default Parameter from Server
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.AsyncCompletedEventArgs"/> instance containing the event data.</param>
        private void SetDefaultProcessRights(object sender, GetProcessRightsFromServerCompletedEventArgs e)
        {
            XDocument xRightResult = null;
            try
            {
                // The || short-circuits, so e.Result is not read when e.Error is set. A reply
                // starting with "<Error>" counts as a failure. The return still runs the finally,
                // so CallsCompleted fires.
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    _successful = false;
                    return;
                }
                else
                {
                    // Malformed XML, a missing StartRights root, or a child without Destination or
                    // displayname throws, and the catch then marks the call failed.
                    xRightResult = XDocument.Parse(e.Result);
                    // Deferred query: it is evaluated again by both the foreach and Count(),
                    // sorting each time.
                    var rights = (from c in xRightResult.Element("StartRights").Elements()
                                  orderby c.Element("Destination").Attribute("displayname").Value
                                  select c);
                    XElement eleTemp = new XElement("StartRights");
                    foreach (XElement c in rights)
                    {
                        // LINQ to XML clones an element that already has a parent, so the parsed
                        // document is left unchanged.
                        eleTemp.Add(c);
                    }
                    // If the server returns an empty StartRights, the default stays null rather
                    // than becoming an empty element.
                    if (rights.Count() > 0)
                        _elDefaultValue = eleTemp;
                }
            }
            catch
            {
                _successful = false;
                return;
            }
            finally
            {
                if (xRightResult != null)
                {
                    xRightResult = null;
                }
                // Set in every outcome of the handler, including errors, so the process is marked
                // validated even when no rights were loaded.
                MainApplicationControl.Process.IsImportedProcessRightsValidated = true;
                if (CallsCompleted != null)
                {
                    // Forwards the original sender and completion args, so listeners can inspect
                    // e.Error themselves.
                    CallsCompleted(sender, e);
                }

            }

        }
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Initialize()
        {
            // Returns right after starting the call; results arrive later through CallsCompleted.
            GetRightFromServer();
        }
        /// <summary>
        /// Gets a value indicating whether [succesful].
        /// </summary>
        /// <value><c>true</c> if [succesful]; otherwise, <c>false</c>.</value>
        public bool Succesful
        {
            // Reads true before the call completes, so check it only after CallsCompleted.
            get { return _successful; }
        }
    }
}
