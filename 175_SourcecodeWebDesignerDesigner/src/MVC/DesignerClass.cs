/*
 * Reads a plugin element (a File name, an optional Classes list and optional InitData children),
 * downloads the named file asynchronously and loads it as an assembly. Callers must wait for
 * PluginLoaded before calling CreateClass, which creates the first listed class from that assembly
 * as an IRibbonBarOnDemand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;

namespace Sourcecode.WebDesigner.Designer.MVC
{
	public class DesignerClass
	{
		private Assembly _assembly;
		private List<string> _classes;
		private string _initData;

		/// <summary>
		/// Event raised when the plugin has been downloaded and loaded into the Assembly object.
		/// </summary>
		public event EventHandler PluginLoaded;

        public DesignerClass(XElement element)
        {
			_classes = new List<string>();

			// Single throws unless there is exactly one File child. Its value, passed through
			// MainApplication.GetAssemblyNameWithVersion, becomes the relative download address.
			string url = MainApplication.GetAssemblyNameWithVersion(element.Elements().Single(tmp => tmp.Name == "File").Value);
			if (element.Element("Classes") != null)
			{
				foreach (XElement elem in element.Element("Classes").Elements())
					_classes.Add(elem.Value);
			}
            // Grab the initialization data of the dlr element
            XElement initEl = element.Elements().SingleOrDefault(tmp => tmp.Name == "InitData");
            // Each InitData child is appended as its XML markup, so two children give their markup
            // back to back. Without InitData the value stays empty.
            string initData = "";
            if (initEl != null)
            {
                foreach(XElement elem in initEl.Elements())
                {
                    initData += elem.ToString();
                }
            }
			_initData = initData;

			WebClient theClient = new WebClient();

			theClient.OpenReadCompleted += new OpenReadCompletedEventHandler(OnPluginLoaded);
			// The instance is passed as user state, and OnPluginLoaded casts it back to store the
			// assembly.
			theClient.OpenReadAsync(new Uri(url, UriKind.Relative), this);
        }

		private void OnPluginLoaded(object sender, OpenReadCompletedEventArgs e)
        {
			try
			{
				DesignerClass sender1 = (DesignerClass)e.UserState;

				AssemblyPart part = new AssemblyPart();
				// Reading e.Result throws when the download failed, which sends control to the
				// catch block. PluginLoaded is raised only after a successful load.
				Assembly a = part.Load(e.Result);
				sender1.Assembly = a;

				if (this.PluginLoaded != null)
					this.PluginLoaded(this, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				// Failures are shown as a message and not rethrown, so PluginLoaded does not fire
				// and Assembly stays null.
				if(e.Error != null)
                            Page.MainPage.ShowMessage(Resources.Message_UnableToLoadPlugin + "\r" +
                                ex.Message + "\r" + e.Error.Message + "\r" + (e.Error.InnerException != null ? e.Error.InnerException.Message:""), false);
				else 
                            Page.MainPage.ShowMessage(Resources.Message_UnableToLoadPlugin + "\r" +
                                ex.Message + "\r" + e.Result + "\r" + (ex.InnerException != null ? ex.InnerException.Message:""), false);
			}
        }

        /// <summary>
        /// Gets or sets the assembly.
        /// </summary>
        /// <value>The assembly.</value>
        public Assembly Assembly
        {
            get { return _assembly; }
            set { _assembly = value; }
        }

		/// <summary>
		/// Gets or sets the initialization data.
		/// </summary>
		/// <value>The initialization data.</value>
		public string InitializationData
		{
			get { return _initData; }
			set { _initData = value; }
		}


        /// <summary>
        /// Creates the class.
        /// </summary>
        /// <returns></returns>
        public IRibbonBarOnDemand CreateClass()
        {
			// Only the first listed class is created. An empty Classes list throws, and so does a
			// call made before the assembly has loaded.
			return (IRibbonBarOnDemand)_assembly.CreateInstance(_classes[0]);
        }
    }
}
