/*
 * Reads a plugin description from a configuration element and starts downloading the plugin's
 * assembly as soon as it is constructed. When the download completes, OnPluginLoaded loads the
 * assembly. It then raises PluginLoaded right away, or, when AutoConfigure is configured,
 * downloads the same file again and creates the auto-configure class. In that case PluginLoaded is
 * raised only after that class's Initialize has finished, either directly or through
 * CallsCompleted. The Create methods all use the loaded Assembly, so they depend on PluginLoaded
 * having fired first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using SourceCode.WebDesigner.DesignerPlugin;
using System.Net;
using System.Reflection;
using System.ComponentModel;
using System.Linq;

namespace Sourcecode.WebDesigner.Designer.MVC
{
	public class DesignerPlugin
	{
		/// <summary>
		/// Set by LoadAssembly; null until the download has completed.
		/// </summary>
		private System.Reflection.Assembly _assembly;
		/// <summary>
		/// Popup control class names, in the order PopupPlugins children first, then the single
		/// PopupPlugin element.
		/// </summary>
		private List<string> _classes;
		private string _initData;
		private string _validatorClass;
		private string _autoConfigureClassName = string.Empty;
		private string _file = string.Empty;
		private string _tooltipServiceClass;
		private bool _autoConfigure;
		private IPluginAutoConfigure _autoConfigurePlugin;

		public event EventHandler PluginLoaded;

		public DesignerPlugin(XElement element)
		{
			// An AutoConfigure element switches on the second loading stage; its value is the
			// class to instantiate.
			if (element.Elements().Count(tmp => tmp.Name == "AutoConfigure") > 0)
			{
				_autoConfigure = true;
				_autoConfigureClassName = element.Elements().SingleOrDefault(tmp => tmp.Name == "AutoConfigure").Value;
			}

			_classes = new List<string>();

			// File is required (Single throws otherwise); the resulting name is later used as a
			// relative URI for the download.
			_file = MainApplication.GetAssemblyNameWithVersion(element.Elements().Single(tmp => tmp.Name == "File").Value);
			string validatorClass = element.Elements().Count(tmp => tmp.Name == "Validator") > 0 ? element.Elements().Single(tmp => tmp.Name == "Validator").Value : string.Empty;

			// Manage the plugin elements
			if (element.Element("PopupPlugins") != null)
			{
				foreach (XElement classElement in element.Element("PopupPlugins").Elements())
				{
					_classes.Add(classElement.Value);
				}
			}
			if (element.Element("PopupPlugin") != null)
			{
				_classes.Add(element.Element("PopupPlugin").Value);
			}
			_tooltipServiceClass = element.Element("TooltipService") != null ? element.Element("TooltipService").Value : string.Empty;

			// When Validator is absent or empty, _validatorClass stays null and both
			// CreateEnhanced methods return null.
			if (!string.IsNullOrEmpty(validatorClass))
			{
				_validatorClass = validatorClass;
			}

			// Only child elements of InitData are concatenated; text directly inside InitData is
			// dropped.
			XElement initData = element.Elements().Single(tmp => tmp.Name == "InitData");
			string initString = string.Empty;
			if (initData != null)
			{
				foreach (XElement element2 in initData.Elements())
				{
					initString += element2.ToString();
				}
			}
			_initData = initString;
			//Create a new plugin
			WebClient wc = new WebClient();
			wc.OpenReadCompleted += new OpenReadCompletedEventHandler(OnPluginLoaded);
			// The handler is attached before the request starts so the completion is caught. This
			// instance travels as the user state, and LoadAssembly casts it back to set Assembly.
			wc.OpenReadAsync(new Uri(_file, UriKind.Relative), this);
		}

		/// <summary>
		/// Second stage: loads the assembly again from the second download, then creates the
		/// auto-configure instance. If it makes async calls, the results are read in
		/// autoConfigure_CallsCompleted; otherwise they are read straight after Initialize. Each
		/// path raises PluginLoaded once.
		/// </summary>
		private void OnPluginAutoConfugreLoaded(object sender, OpenReadCompletedEventArgs e)
		{
			LoadAssembly(e.Result, e.UserState);

			// CreateInstance returns null when the type is not found, which the check below turns
			// into an exception; a type that does not implement the interface throws
			// InvalidCastException at the cast.
			_autoConfigurePlugin = (IPluginAutoConfigure)_assembly.CreateInstance(_autoConfigureClassName);
			if (_autoConfigurePlugin == null)
			{
				throw new Exception(string.Format(Resources.UnableToAutoConfigure, _autoConfigureClassName));
			}
			if (_autoConfigurePlugin.ContainsAsyncCalls)
			{
				// Subscribing before Initialize means a completion raised during Initialize is not
				// missed.
				_autoConfigurePlugin.CallsCompleted += new EventHandler(autoConfigure_CallsCompleted);
				_autoConfigurePlugin.Initialize();
			}
			else
			{
				_autoConfigurePlugin.Initialize();
				this.DefaultData = _autoConfigurePlugin.GetDefaultValue();
				this.AutoConfigureSuccess = _autoConfigurePlugin.Succesful;

				if (PluginLoaded != null)
				{
					PluginLoaded(this, EventArgs.Empty);
				}
			}
		}

		private void OnPluginLoaded(object sender, OpenReadCompletedEventArgs e)
		{
			try
			{
				// Reading e.Result throws when the download failed, which sends control to the
				// catch, where e.Error is reported.
				LoadAssembly(e.Result, e.UserState);
				DesignerPlugin thisPlugin = (DesignerPlugin)e.UserState;
				
				// Without auto-configure the event fires now; with it, firing is deferred to the
				// second stage.
				if (PluginLoaded != null && !_autoConfigure)
				{
					PluginLoaded(this, EventArgs.Empty);
				}
				else if (_autoConfigure)
				{
					// Load the autoConfigurePlugin if required!
					WebClient wc = new WebClient();
					wc.OpenReadCompleted += new OpenReadCompletedEventHandler(OnPluginAutoConfugreLoaded);
					wc.OpenReadAsync(new Uri(_file, UriKind.Relative), this);
				}
			}
			catch (Exception ex)
			{
				// Messages are joined with "\r". A download error adds its own message and inner
				// message; otherwise the result and the exception's inner message are shown.
				if (e.Error != null)
				{
					Page.MainPage.ShowMessage(Resources.Message_UnableToLoadPlugin + "\r" + ex.Message + "\r" + e.Error.Message + "\r" + (e.Error.InnerException != null ? e.Error.InnerException.Message : ""), false);
				}
				else
				{
					Page.MainPage.ShowMessage(Resources.Message_UnableToLoadPlugin + "\r" + ex.Message + "\r" + e.Result + "\r" + (ex.InnerException != null ? ex.InnerException.Message : ""), false);
				}
			}
		}

		/// <summary>
		/// Loads the assembly from the downloaded stream and stores it on the plugin passed as user
		/// state; both callers pass this instance.
		/// </summary>
		private void LoadAssembly(Stream stream, object userState)
		{
			DesignerPlugin plugin = (DesignerPlugin)userState;
			AssemblyPart assemblyPart = new AssemblyPart();
			System.Reflection.Assembly a = assemblyPart.Load(stream);
			plugin.Assembly = a;
		}

		private void autoConfigure_CallsCompleted(object sender, EventArgs e)
		{
			this.DefaultData = _autoConfigurePlugin.GetDefaultValue();
			this.AutoConfigureSuccess = _autoConfigurePlugin.Succesful;
			// Unsubscribing keeps any later CallsCompleted from raising PluginLoaded a second
			// time.
			_autoConfigurePlugin.CallsCompleted -= new EventHandler(autoConfigure_CallsCompleted);

			if (PluginLoaded != null)
			{
				PluginLoaded(this, EventArgs.Empty);
			}
		}

		public Assembly Assembly
		{
			get { return _assembly; }
			set { _assembly = value; }
		}

		public List<string> Classes
		{
			get { return _classes; }
			set { _classes = value; }
		}

		public string ValidatorClass
		{
			get { return _validatorClass; }
			set { _validatorClass = value; }
		}

		public string TooltipServiceClass
		{
			get { return _tooltipServiceClass; }
		}

		public string InitializationData
		{
			get { return _initData; }
			set { _initData = value; }
		}

		public XElement DefaultData
		{
			get;
			set;
		}

		public bool AutConfigure
		{
			get
			{
				return _autoConfigure;
			}
		}

		public bool AutoConfigureSuccess
		{
			get;
			set;
		}

		public bool HidePluginOnFirstRun
		{
			get;
			set;
		}

		/// <summary>
		/// Both validator factories use the same class name, so that class must implement whichever
		/// interface is requested, or the cast throws.
		/// </summary>
		public IPluginProcessValidator CreateEnhancedProcessValidator()
		{
			string validatorClassName = _validatorClass;
			if (string.IsNullOrEmpty(validatorClassName))
			{
				return null;
			}

			IPluginProcessValidator validator = (IPluginProcessValidator)_assembly.CreateInstance(validatorClassName);
			if (validator == null)
			{
				throw new Exception("Unable to create plugin: \"" + validatorClassName + "\"");
			}

			return validator;
		}

		public IPluginActivityValidator CreateEnhancedActivityValidator()
		{
			string validatorClassName = _validatorClass;
			if (string.IsNullOrEmpty(validatorClassName))
			{
				return null;
			}

			IPluginActivityValidator validator = (IPluginActivityValidator)_assembly.CreateInstance(validatorClassName);
			if (validator == null)
			{
				throw new Exception("Unable to create plugin: \"" + validatorClassName + "\"");
			}

			return validator;
		}

		public List<UserControl> CreatePlugin(DesignerPluginTypes type, string objectData)
		{
			return CreatePlugin(type, _initData, objectData);
		}

		public List<UserControl> CreatePlugin(DesignerPluginTypes type, string objectData, WizardContainer wizardContainer)
		{
			return CreatePlugin(type, _initData, objectData, wizardContainer);
		}

		/// <summary>
		/// Returns null when no TooltipService was configured; throws if the named class cannot be
		/// created.
		/// </summary>
		public IContextBrowserTooltipService CreateTooltipServiceClass()
		{
			if (!string.IsNullOrEmpty(_tooltipServiceClass))
			{
				IContextBrowserTooltipService tooltipService = (IContextBrowserTooltipService)_assembly.CreateInstance(_tooltipServiceClass);
				if (tooltipService == null)
				{
					throw new Exception("Unable to create tooltip service class: \"" + _tooltipServiceClass + "\"");
				}
				return tooltipService;
			}

			return null;
		}

		private UserControl CreateClass(string classToCreate)
		{
			UserControl userControl = (UserControl)_assembly.CreateInstance(classToCreate);
			if (userControl == null)
			{
				throw new Exception("Unable to create plugin: \"" + classToCreate + "\"");
			}
			return userControl;
		}

		public List<UserControl> CreatePlugin(DesignerPluginTypes type, string initData, string objectData)
		{
			return CreatePlugin(type, initData, objectData, null);
		}

		/// <summary>
		/// For Popup, each class in _classes is created in order, must implement IPlugin,
		/// optionally receives the wizard container, and is initialized with the given data.
		/// Failures are rewrapped with the class name. Any other type yields one uninitialized
		/// control created from the validator class.
		/// </summary>
		public List<UserControl> CreatePlugin(DesignerPluginTypes type, string initData, string objectData, WizardContainer wizardContainer)
		{
			List<UserControl> controls = new List<UserControl>();

			if (type == DesignerPluginTypes.Popup)
			{
				foreach (string classNames in _classes)
				{
					UserControl control = CreateClass(classNames);
					if (!(control is IPlugin))
					{
						throw new Exception("Plugin doesn't implement IPlugin: \"" + classNames + "\"");
					}
					try
					{
						if (control is IExtendedPlugin && wizardContainer != null)
						{
							(control as IExtendedPlugin).SetWizardContainer(wizardContainer);
						}
						if (control is IPluginHideOnFirstRun)
						{
							// Overwritten by each control that implements the interface, so the
							// last such control decides the value.
							this.HidePluginOnFirstRun = (control as IPluginHideOnFirstRun).HidePageOnFirstLoad;
						}
						(control as IPlugin).Initialize(initData, objectData);
					}
					catch (Exception outerEx)
					{
						throw new Exception("Unable to initialize plugin.\rClass: \"" + classNames + "\r" + outerEx.Message, outerEx);
					}
					controls.Add(control);
				}
            }
            else
            {
                string validatorClassName = _validatorClass;
                UserControl control = CreateClass(validatorClassName);
                controls.Add(control);
            }

			return controls;
		}

		/// <summary>
		/// Each class name is followed by "\r\n"; an empty list gives the empty string.
		/// </summary>
		internal string GetClass()
		{
			StringBuilder str = new StringBuilder();
			foreach (string classNames in _classes)
			{
				str.Append(classNames + "\r\n");
			}
			return str.ToString();
		}
	}
}
