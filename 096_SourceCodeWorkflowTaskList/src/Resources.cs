/*
 * Loads the assembly's TaskList resources once per process and copies their client-side strings
 * into a page as JavaScript variables. GetAvailableResources lazily creates one shared
 * ResourceManager under a lock. TransformResourceToJSVar reads the resource set for the browser's
 * first preferred language and registers a single script block of var declarations.
 */
using System;
using System.Text;
using System.Resources;
using System.Reflection;
using System.Collections;
using System.Globalization;
using System.Web.UI;


namespace SourceCode.Workflow.TaskList
{
    public class Resources
    {

        static ResourceManager rm;
        static object _internalSyncObject;

        /// <summary>
        /// CompareExchange installs only the first object created, so racing threads all end up
        /// locking on the same instance.
        /// </summary>
        static object InternalSyncObject
        {
            get
            {
                if (_internalSyncObject == null)
                {
                    object o = new object();
                    System.Threading.Interlocked.CompareExchange(ref _internalSyncObject, o, null);
                }
                return _internalSyncObject;
            }
        }

        public static ResourceManager GetAvailableResources()
        {
            // Lazily initialize the resource manager as needed
            if (rm == null)
            {
                lock (InternalSyncObject)
                {
                    // This second null check, made inside the lock, stops two threads that both
                    // saw null from each creating a manager.
                    if (rm == null)
                    {
                        rm = new ResourceManager("SourceCode.Workflow.TaskList.Properties.TaskList", Assembly.GetExecutingAssembly());
                    }
                }
            }
            return rm;
        }

        public static void TransformResourceToJSVar(System.Web.UI.Page page)
        {
            try
            {

                //parse resource and build JS Var
                ClientScriptManager cs = page.ClientScript;
                StringBuilder jsVarScript = new StringBuilder();

                ResourceManager rmInner = GetAvailableResources();
                // Falls back to en when the browser sends no language list; an unknown culture
                // name also keeps the en culture.
                string lan = "en";
                if (page.Request.UserLanguages != null)
                    lan = page.Request.UserLanguages[0];
                CultureInfo culture = CultureInfo.CreateSpecificCulture("en");
                try
                {
                    culture = CultureInfo.CreateSpecificCulture(lan);
                }
                catch (ArgumentException)
                {
                    // unknown culture name: keep the default culture
                }
                // The arguments let the manager load the set if needed and fall back to a parent
                // culture's set when the specific one is absent.
                foreach (DictionaryEntry de in rmInner.GetResourceSet(culture, true, true))
                {
                    // The prefix match ignores case; for example, a key JS_Save with value Save
                    // becomes var Generic_JS_Save='Save';.
                    if (de.Key.ToString().ToUpper().StartsWith("JS_"))
                    {
                        // Values go inside single quotes, so backslashes, quotes and line
                        // breaks in a resource value are escaped.
                        jsVarScript.Append(string.Format("var Generic_{0}='{1}';", de.Key.ToString(), System.Web.HttpUtility.JavaScriptStringEncode(de.Value.ToString())));
                    }
                }

                // Because the key is fixed, repeated calls for one page add the block only once.
                if (!cs.IsClientScriptBlockRegistered("ResourceToJSVar_Generic"))
                {
                    cs.RegisterClientScriptBlock(page.GetType(), "ResourceToJSVar_Generic", jsVarScript.ToString(), true);
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
