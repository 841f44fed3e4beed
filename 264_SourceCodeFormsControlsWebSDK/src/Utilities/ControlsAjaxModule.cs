using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Management;
using SourceCode.Forms.Controls.Web.Utilities;

namespace SourceCode.Forms.Controls.Web.SDK.Utilities
{
    /// <summary>
    /// HTTP application module handling client AJAX requests (client handlers) used by controls.
    /// </summary>
    public class ControlsAjaxModule : IHttpModule
    {
        /// <summary>
        /// Gets or sets the function that provides the forms manager.
        /// </summary>
        internal static Func<IFormsManager> GetFormsManager { get; set; }
        internal static IFormsManager DefaultGetFormsManager()
        {
            return ConnectionClass.GetInternalFormsManager();
        }

        /// <summary>
        /// Gets the reusable client handlers.
        /// </summary>
        /// <value>The AJAX client handlers.</value>
        internal static Dictionary<Regex, IHttpHandler> ReusableHandlers{ get; private set; }

        /// <summary>
        /// Gets the non reusable client handlers.
        /// </summary>
        /// <value>The AJAX client handlers.</value>
        internal static Dictionary<Regex, Type> NonReusableHandlers { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is initialized.
        /// </summary>
        /// <value>
        ///   <c>True</c> if this instance is initialized; otherwise, <c>False</c>.
        /// </value>
        internal static bool IsInitialized { get; set; }

        /// <summary>
        /// Sets the default provider once per AppDomain. Code in the same assembly can replace it.
        /// </summary>
        static ControlsAjaxModule()
        {
            GetFormsManager = DefaultGetFormsManager;
        }

        /// <summary>
        /// Initializes the client handlers.
        /// </summary>
        /// <param name="controlExplorer">The control explorer.</param>
        internal static void Initialize(ControlTypeExplorer controlExplorer)
        {

            // Both tables are replaced with new ones on every call, and a request is only routed
            // once IsInitialized is set at the end.
            ReusableHandlers = new Dictionary<Regex, IHttpHandler>();
            NonReusableHandlers = new Dictionary<Regex, Type>();
            List<string> assemblyNames = new List<string>();
            //Gather handlers
            foreach (ControlTypeInfo control in controlExplorer.ControlTypes)
            {
                // Only the part after the first comma of an assembly-qualified name is used. A
                // name with no comma adds no assembly.
                int index = control.FullName.IndexOf(',');
                if (index > 0)
                {
                    string assemblyName = control.FullName.Substring(index + 1).Trim();
                    if (!assemblyNames.Contains(assemblyName))
                    {
                        assemblyNames.Add(assemblyName);
                    }
                }
            }
            foreach (FileInfo file in controlExplorer.Files)
            {
                // DLL files are matched on their name without extension, so they are added only
                // when that name is not yet in the list.
                if (String.Compare(file.Extension, "dll", true) == 0 && !assemblyNames.Contains(file.Name))
                {
                    assemblyNames.Add(file.Name);
                }
            }

            // The control assemblies must be loaded before Assembly.Load resolves them by name
            // below.
            ControlUtils.Instance.EnsureControlAssembliesLoaded(controlExplorer);

            foreach (string assemblyName in assemblyNames)
            {
                Assembly assembly = Assembly.Load(assemblyName);
                if (assembly == null)
                {
                    throw new Exception(SR.GetString("ErrorCouldNotLoadAssembly", assemblyName));
                }
                foreach (Type assemblyType in assembly.GetTypes())
                {
                    Type assemblyInterface = null;
                    if(assemblyType != null)
                    {
                        // return a specific Interface only from the assembly Type.
                        assemblyInterface = assemblyType.GetInterface("IHttpHandler");
                    }

                    if (assemblyInterface != null)
                    {
                        // This needs a public parameterless constructor. Each handler type is
                        // created once here, even when it is non-reusable and has no routing
                        // attribute.
                        IHttpHandler httpHandler = Activator.CreateInstance(assemblyType) as IHttpHandler;
                        if (httpHandler != null)
                        {
                            foreach (ClientAjaxHandlerAttribute attribute in assemblyType.GetCustomAttributes(typeof(ClientAjaxHandlerAttribute), false))
                            {
                                if (httpHandler.IsReusable)
                                {
                                    // A virtual path such as "/ajax/x/" becomes the pattern
                                    // "/ajax/x$". It matches the end of the request path, ignoring
                                    // case. Two handlers with the same path make Add throw.
                                    ReusableHandlers.Add(new Regex(Regex.Escape("/" + attribute.VirtualPath.TrimStart(new char[] { '/' }).TrimEnd(new char[] { '/' })) + "$", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant), httpHandler);
                                }
                                else
                                {
                                    // For non-reusable handlers only the type is kept, and a new
                                    // instance is created for each matching request.
                                    NonReusableHandlers.Add(new Regex(Regex.Escape("/" + attribute.VirtualPath.TrimStart(new char[] { '/' }).TrimEnd(new char[] { '/' })) + "$", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant), assemblyType);
                                }
                            }
                        }
                    }
                }
            }
            IsInitialized = true;
        }

        #region IHttpModule Members

        void IHttpModule.Dispose()
        {
            //Do nothing.
        }

        void IHttpModule.Init(HttpApplication context)
        {
            // Remapping after authentication means the user is already known when the handler
            // runs.
            context.PostAuthenticateRequest += new EventHandler(OnPostAuthenticateRequest);
        }

        /// <summary>
        /// A client handler for a request url was requested.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected static void OnPostAuthenticateRequest(object sender, EventArgs e)
        {
            // Requests are passed through until Initialize has finished.
            if (!IsInitialized)
            {
                return;
            }

            HttpApplication app = (HttpApplication)sender;
            // The URL is rebuilt from RawUrl so that the path as the client sent it is matched,
            // not the rewritten one.
            Uri requestUri = new Uri(app.Request.Url.Scheme.ToString() + "://" + app.Request.Url.Host + app.Request.RawUrl);
            IHttpHandler handler = GetControlHandlerForUrlRequest(requestUri.AbsolutePath);
            if (handler != null)
            {
                app.Context.RemapHandler(handler);
            }
        }

        /// <summary>
        /// Gets the http handler that handles the specified url request.
        /// </summary>
        /// <param name="absolutePath">The absolute path of the request url.</param>
        /// <returns>The associated handler.</returns>
        public static IHttpHandler GetControlHandlerForUrlRequest(string absolutePath)
        {
            // Trailing slashes are removed so the path compares the same way as the trimmed
            // patterns. Reusable handlers take priority, and dictionary order decides between
            // overlapping matches.
            absolutePath = absolutePath.TrimEnd(new char[] { '/' });
            foreach (KeyValuePair<Regex, IHttpHandler> handlerPair in ControlsAjaxModule.ReusableHandlers)
            {
                if (handlerPair.Key.IsMatch(absolutePath))
                {
                    return handlerPair.Value;
                }
            }

            foreach (KeyValuePair<Regex, Type> handlerPair in ControlsAjaxModule.NonReusableHandlers)
            {
                if (handlerPair.Key.IsMatch(absolutePath))
                {
                    IHttpHandler handler = Activator.CreateInstance(handlerPair.Value) as IHttpHandler;
                    if (handler != null)
                    {
                        return handler;
                    }
                }
            }

            return null;
        }
        #endregion

    }
}
