using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using SourceCode.Forms.Client.Styling;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.SDK.Utilities;
using SourceCode.Forms.Controls.Web.Shared;
namespace SourceCode.Forms.Controls.Web.SDK
{
	/// <summary>
	/// Base class for all server side controls rendered on the client side.
	/// </summary>
	/// <remarks>
	/// Control must be parented to a Page or NamingContainer to maintain uniqueness.
	/// </remarks>
	[DefaultBundleName("SourceCode.Forms.Controls.Web")]
	[ClientScript("SourceCode.Forms.Controls.Web.SDK.BaseControlType.js", Scope = ClientScriptAttribute.Scopes.Both, Order = -2)]
	[ClientScript("SourceCode.Forms.Controls.Web.SDK.BaseWidget.js", Scope = ClientScriptAttribute.Scopes.Both, Order = -1)]
	public abstract class BaseControl : System.Web.UI.Control, IControl
	{
		#region Static
		/// <summary>
		/// Shared across all controls; reaches per-request items, so the ensured-type record lasts
		/// one request.
		/// </summary>
		internal static IHttpContextItems _httpContextItem = new HttpContextItems();
		/// <summary>
		/// Base CSS class assigned to all controls that extend from <see cref="BaseControl" />.
		/// </summary>
		public const string ClassToken = "SFC";
		/// <summary>
		/// Style for empty content.
		/// </summary>
		public const string EmptyStyle = "<Styles><Style IsDefault=\"True\"/></Styles>";

		/// <summary>
		/// Factory for each new control's bundle collection; static and internal so it can be
		/// swapped for every control at once.
		/// </summary>
		internal static Func<IBundleInfoCollection> GetNewBundleInfoCollection { get; set; }

		private static IBundleInfoCollection DefaultGetNewBundleInfoCollection()
		{
			return new BundleInfoCollection();
		}

		static BaseControl()
		{
			GetNewBundleInfoCollection = DefaultGetNewBundleInfoCollection;
		}
		#endregion

		#region Fields

		private bool _bundleProcessingDone = false;
		private ControlState _controlState;
		private bool _applyStyle;
		/// <summary>
		/// Determines if the override for forcing <see cref="Visible"/> to always be true should be active.
		/// </summary>
		private bool _visibleOverride = true;
		private bool _visible = true;

		private Dictionary<string, string> _codePaths;
		private Dictionary<string, string> _designCodePaths;
		private Dictionary<string, string> _formattingPaths;
		private Dictionary<string, string> _designFormattingPaths;
		private Dictionary<string, string> _previewFormattingPaths;
		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="BaseControl"/> class.
		/// </summary>
		public BaseControl()
			: this("span")
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BaseControl"/> class.
		/// </summary>
		/// <param name="tagName">Html tag to render.</param>
		public BaseControl(string tagName)
		{
			ThrowHelper.CheckNullOrEmpty("tagName", tagName);

			// Bundles and ThemeResources must exist before Initialize, because AddControlResources
			// writes into both.
			Bundles = GetNewBundleInfoCollection.Invoke();
			ThemeResources = new Dictionary<string, List<string>>();

			Initialize(tagName);
		}

		/// <summary>
		/// Initializes typical default values and settings.
		/// </summary>
		/// <param name="tagName">The name of the html tag.</param>
		private void Initialize(string tagName)
		{
			ThrowHelper.CheckNullOrEmpty("tagName", tagName);
			TagName = tagName;
			Options = new Dictionary<string, object>(0);
			Enabled = true;
			base.Visible = true;
			// The public Visible setter only stores _visible; base.Visible is set as well so the
			// underlying control flag is also true.
			Visible = true;
			ReadOnly = false;
			UseJsonOptions = true;
			UseName = true;
			UseStateClasses = true;
			// Gives two classes, for example "SFC" and "My-Namespace-MyControl" for type
			// My.Namespace.MyControl.
			CssClass = new List<string>(2) { ClassToken, this.GetType().FullName.Replace('.', '-') };
			this.Attributes = new AttributeCollection(new StateBag(true));

			_codePaths = new Dictionary<string, string>();
			_designCodePaths = new Dictionary<string, string>();
			_formattingPaths = new Dictionary<string, string>();
			_designFormattingPaths = new Dictionary<string, string>();
			_previewFormattingPaths = new Dictionary<string, string>();
			// Runs last, after all path dictionaries exist, for the most derived type.
			AddControlResources(this.GetType());
		}

		internal string GetDefaultBundleName(Type type)
		{
			return GetDefaultBundleName(type, type.Assembly);
		}

		private string GetDefaultBundleName(Type type, Assembly asm)
		{
			string bundleName;
			object[] attributes = type.GetCustomAttributes(typeof(DefaultBundleNameAttribute), false);
			if (attributes.Length != 0)
			{
				bundleName = (attributes[0] as DefaultBundleNameAttribute).Name;
			}
			else
			{
				// Falls back to the simple assembly name, for example "My.Lib" from "My.Lib,
				// Version=..., Culture=neutral".
				var name = asm.FullName;
				var lastPoint = name.IndexOf(',');
				bundleName = name.Substring(0, lastPoint).Trim();
			}
			return bundleName;
		}

		/// <summary>
		/// This method encapsulates all the component inspection, parsing and wiring - ensuring a control always has its dependent scripts and styles correctly injected, the method is idempotent.
		/// </summary>
		internal void AddControlResources(Type type)
		{
			// Keyed by type per request, so each control type's resources are registered on only
			// the first instance built in that request.
			var controlTypes = _httpContextItem.Items["SDKEnsuredControlTypes"] as Dictionary<Type, BaseControl>;
			if (controlTypes == null)
			{
				controlTypes = new Dictionary<Type, BaseControl>();
				_httpContextItem.Items["SDKEnsuredControlTypes"] = controlTypes;
			}

			// Already handled this request; later instances of the same type add nothing to their
			// own Bundles.
			if (controlTypes.ContainsKey(type))
				return;

			// Base types are processed first so their resources are added before the derived
			// type's; recursion stops at BaseControl.
			if (type != typeof(BaseControl))
				AddControlResources(type.BaseType);

			// Recorded before attributes are read, so a repeated call for this type returns at
			// once.
			controlTypes.Add(type, this);

			var assembly = type.Assembly;

			var bundleName = GetDefaultBundleName(type, assembly);

			foreach (var attribute in type.GetCustomAttributes(false))
			{
				var cr = attribute as ClientResourcesAttribute;
				if (cr != null)
				{
					var bn = bundleName;

					switch (cr.Scope)
					{
						// JSON resources always use the type's default bundle and order -1; any
						// scope other than Runtime or DesignTime adds both.
						case ClientResourcesAttribute.Scopes.Runtime:
							AddBundleFile(bn, BundleType.JSON | BundleType.Runtime, type, cr.FullResourceName, -1);
							break;
						case ClientResourcesAttribute.Scopes.DesignTime:
							AddBundleFile(bn, BundleType.JSON | BundleType.Designer, type, cr.FullResourceName, -1);
							break;
						default:
							AddBundleFile(bn, BundleType.JSON | BundleType.Runtime, type, cr.FullResourceName, -1);
							AddBundleFile(bn, BundleType.JSON | BundleType.Designer, type, cr.FullResourceName, -1);
							break;
					}
				}
			}

			// processing Code attribute
			// if the resource has been specified as an embedded resource then we need to include it in the setup page and it needs to be registered only once for this type
			foreach (var attribute in type.GetCustomAttributes(typeof(ClientScriptAttribute), false))
			{
				var cr = attribute as ClientScriptAttribute;
				if (cr != null)
				{
					var bn = bundleName;
					if (!String.IsNullOrEmpty(cr.BundleName))
						bn = cr.BundleName;

					switch (cr.Scope)
					{
						// Scopes other than Runtime and DesignTime register the script for both
						// designer and runtime.
						case ClientScriptAttribute.Scopes.Runtime:
							AddBundleFile(bn, BundleType.JS | BundleType.Runtime, type, cr.FullResourceName, cr.Order);
							break;
						case ClientScriptAttribute.Scopes.DesignTime:
							AddBundleFile(bn, BundleType.JS | BundleType.Designer, type, cr.FullResourceName, cr.Order);
							break;
						default:
							AddBundleFile(bn, BundleType.JS | BundleType.Designer, type, cr.FullResourceName, cr.Order);
							AddBundleFile(bn, BundleType.JS | BundleType.Runtime, type, cr.FullResourceName, cr.Order);
							break;
					}
				}
			}

			// processing Style attribute
			// if the resource has been specified as an embedded resource then we need to include it in the setup page and it needs to be registered only once for this type
			foreach (var attribute in type.GetCustomAttributes(typeof(ClientCssAttribute), false))
			{
				var cr = attribute as ClientCssAttribute;
				if (cr != null)
				{
					var bn = bundleName;
					if (!String.IsNullOrEmpty(cr.BundleName))
						bn = cr.BundleName;

					// Scopes other than the three named ones register the file for runtime,
					// designer and preview.
					switch (cr.Scope)
					{
						case ClientCssAttribute.Scopes.Runtime:
							AddBundleFile(bn, BundleType.CSS | BundleType.Runtime, type, cr.FullResourceName, cr.Order);
							break;
						case ClientCssAttribute.Scopes.DesignTime:
							AddBundleFile(bn, BundleType.CSS | BundleType.Designer, type, cr.FullResourceName, cr.Order);
							break;
						case ClientCssAttribute.Scopes.Preview:
							AddBundleFile(bn, BundleType.CSS | BundleType.Preview, type, cr.FullResourceName, cr.Order);
							break;
						default:
							AddBundleFile(bn, BundleType.CSS | BundleType.Runtime, type, cr.FullResourceName, cr.Order);
							AddBundleFile(bn, BundleType.CSS | BundleType.Designer, type, cr.FullResourceName, cr.Order);
							AddBundleFile(bn, BundleType.CSS | BundleType.Preview, type, cr.FullResourceName, cr.Order);
							break;
					}
				}
			}

			var list = ControlResourceHandler.Instance.RetrieveResourcesDefinedFromType(type);
			if (list != null)
			{
				foreach (var item in list)
				{
					var isLess = false;
					String css = item.GetVirtualPath();
					string ext = System.IO.Path.GetExtension(css);
					// Less files not natively supported by MVC
					isLess = ext.Equals(".less", StringComparison.InvariantCultureIgnoreCase);
					var isCss = isLess || ext.Equals(".css", StringComparison.InvariantCultureIgnoreCase);

					if (isLess)
					{
						isLess = true;
						css = System.IO.Path.ChangeExtension(css, "css");
					}

					// Less files in the All or Default realm go to all three CSS bundles.
					if (isLess && (item.StyleRealm.Equals(StyleRealm.All) || item.StyleRealm.Equals(StyleRealm.Default)))
					{
						AddBundleFile(bundleName, BundleType.CSS | BundleType.Runtime, css);
						AddBundleFile(bundleName, BundleType.CSS | BundleType.Designer, css);
						AddBundleFile(bundleName, BundleType.CSS | BundleType.Preview, css);
						continue;
					}

					if (isLess && item.StyleRealm.Equals(StyleRealm.Designer))
					{
						AddBundleFile(bundleName, BundleType.CSS | BundleType.Designer, css);
						continue;
					}

					// Only theme-realm CSS or Less becomes a theme file, keyed by the lower-cased
					// theme name; other combinations are skipped.
					if (isCss && item.StyleRealm.Equals(StyleRealm.Theme))
					{
						AddThemeFile(item.Theme.ToLower(), css);
					}
				}
			}
		}
		#endregion

		#region IControl

		/// <summary>
		/// Sets a <see cref="BaseControl"/> property.
		/// </summary>
		/// <param name="name">Name of the property to set.</param>
		/// <param name="value">New property value.</param>
		protected virtual void SetProperty(string name, string value)
		{
			// The three flag names below also record an option, stored only when it differs from
			// its default.
			ThrowHelper.CheckNullOrEmpty("name", name);

			switch (name)
			{
				case "ControlName":
					Name = value;
					break;
				case "IsEnabled":
					if (!String.IsNullOrEmpty(value))
					{
						// XmlConvert accepts only "true", "false", "1" or "0", so other text
						// throws FormatException.
						Enabled = System.Xml.XmlConvert.ToBoolean(value.ToLowerInvariant());
						SetOption("isenabled", Enabled, true);
					}
					break;
				case "IsVisible":
					if (!String.IsNullOrEmpty(value))
					{
						Visible = System.Xml.XmlConvert.ToBoolean(value.ToLowerInvariant());
						// Stores _visible, not Visible, because the getter may still return true
						// while the override is active.
						SetOption("isvisible", this._visible, true);
					}
					break;
				case "IsReadOnly":
					if (!String.IsNullOrEmpty(value))
					{
						ReadOnly = System.Xml.XmlConvert.ToBoolean(value.ToLowerInvariant());
						SetOption("isreadonly", ReadOnly, false);
					}
					break;
				default:
					// Other names are set by reflection on a public writable property; unknown or
					// read-only names are ignored silently.
					PropertyInfo property = this.GetType().GetProperty(name);
					if (property != null && property.CanWrite)
					{
						property.SetValue(this, ControlHelper.CoherceStringToPropertyType(this.GetType(), name, value), null);
					}
					break;
			}
		}

		/// <summary>
		/// Gets or sets if a <see cref="BaseControl"/> instance is enabled.
		/// Enabled controls can receive user interactions; otherwise disables.
		/// </summary>
		public bool Enabled { get; set; }

		/// <summary>
		/// Gets or sets if contents of a <see cref="BaseControl"/> instance can be changed by the user.
		/// </summary>
		public bool ReadOnly { get; set; }

		/// <summary>
		/// Gets or sets if the rendered html code should not contain further content or a closing tag.
		/// </summary>
		/// <example>
		/// <![CDATA[On an Image control:
		/// SelfClosed == true will result in: <img src="" />
		/// SelfClosed == false will result in: <img src=""></img>
		/// ]]>
		/// </example>
		public bool SelfClosed { get; set; }

		/// <summary>
		/// Gets or sets the name of a <see cref="BaseControl"/> instance.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets the name of the html tag.
		/// </summary>
		public string TagName { get; set; }

		/// <summary>
		/// Gets the attribute css classes.
		/// </summary>
		public IList<string> CssClass { get; private set; }

		/// <summary>
		/// Gets properties and css classes for a <see cref="BaseControl"/> instance.
		/// </summary>
		public AttributeCollection Attributes { get; private set; }

		/// <summary>
		/// Gets options for final rendering of a <see cref="BaseControl"/> instance.
		/// </summary>
		public IDictionary<String, object> Options { get; private set; }

		/// <summary>
		/// Gets or sets state of a <see cref="BaseControl"/> instance.
		/// </summary>
		public ControlState State
		{
			// An unset state is reported as designtime.
			get { return _controlState == ControlState.Unknown ? ControlState.Designtime : _controlState; }
			set { _controlState = value; }
		}

		/// <summary>
		/// Gets or sets style information for <see cref="BaseControl"/> instance.
		/// </summary>
		/// <remarks>May change in later versions.</remarks>
		public SourceCode.Forms.Client.Styling.StyleCollection Styles { get; private set; }
		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets if the json options should be serialized to be attribute.
		/// Defaults to true. Override to change is you need to.
		/// </summary>
		protected bool UseJsonOptions { get; set; }

		/// <summary>
		/// Gets or sets if the <see cref="BaseControl.Name"/> should be used as an attribute.
		/// </summary>
		protected bool UseName { get; set; }

		/// <summary>
		/// Gets or sets if the state css classes <see cref="ControlState" /> are used include.
		/// </summary>
		protected bool UseStateClasses { get; set; }

		/// <summary>
		/// Gets or sets if the additional state css classes <see cref="ControlState" /> are used include.
		/// </summary>
		protected bool UseAdditionalStateClasses { get; set; }

		#endregion

		#region ASP.NET Methods

		/// <summary>
		/// Writes the start tag and all its attributes.
		/// </summary>
		protected virtual void RenderAttributes(HtmlTextWriter writer)
		{
			// id
			if (!String.IsNullOrEmpty(this.ID) && String.IsNullOrEmpty(this.Attributes["id"]))
				writer.WriteAttribute("id", ID, true);

			// name
			if (UseName && !String.IsNullOrEmpty(Name) && String.IsNullOrEmpty(this.Attributes["name"]))
				writer.WriteAttribute("name", Name, true);
			if (CssClass.Count > 0)
			{
				// An explicit class attribute replaces the computed classes entirely, state
				// classes included.
				if (String.IsNullOrEmpty(this.Attributes["class"]))
				{
					var enabled = this.Enabled && this.IsParentEnabled;
					var visible = this.Visible && this.IsParentVisible;
					var readOnly = this.ReadOnly || this.IsParentReadOnly;
					//add state classes
					if (UseStateClasses)
					{
						// State classes are appended to CssClass itself, so rendering twice adds
						// them twice.
						if (this.State == ControlState.Designtime)
							this.CssClass.Add("designtime");
						if (this.State == ControlState.Preview)
							this.CssClass.Add("preview");
						if (!enabled)
							this.CssClass.Add("disabled");
						// Hidden is never added at design time, so hidden controls stay visible in
						// the designer.
						if (this.State != ControlState.Designtime && !visible)
							this.CssClass.Add("hidden");
						if (readOnly)
							this.CssClass.Add("readonly");
					}

					//Add "last known" state classes
					if (UseAdditionalStateClasses)
					{
						if (this.State == ControlState.Runtime)
							this.CssClass.Add("runtime");
						if (enabled)
							this.CssClass.Add("enabled");
						if (this.State != ControlState.Designtime)
							if (visible)
								this.CssClass.Add("visible");
						if (!readOnly)
							this.CssClass.Add("editable");
					}

					// The joined class list is HTML encoded here; attributes written later by
					// Attributes.Render are encoded by that collection.
					writer.WriteAttribute("class", HttpUtility.HtmlEncode(String.Join(" ", this.CssClass.ToArray())));
				}
			}

			// options
			if (Options.Count > 0)
			{
				if (UseJsonOptions)
				{
					var _javaScriptSerializer = new JavaScriptSerializer();
					var value = _javaScriptSerializer.Serialize(Options);
					// Options go into one JSON data-options attribute, overwriting any
					// data-options already set.
					this.Attributes["data-options"] = value;
				}
				else
				{
					foreach (var option in Options)
					{
						// Null options are left out; each other option becomes a data- attribute
						// through Add, which replaces any attribute with that key.
						if (option.Value != null)
							this.Attributes.Add("data-" + option.Key, option.Value.ToString());
					}
				}
			}

			this.Attributes.Render(writer);
		}

		/// <summary>
		/// Writes all non-control elements.
		/// </summary>
		protected virtual void RenderContents(HtmlTextWriter writer)
		{
		}

		/// <summary>
		/// Prepares the markup developed for the server side rendering.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			// Child controls must exist before the start tag is written, since RenderChildren
			// follows.
			EnsureChildControls();
			writer.WriteBeginTag(TagName);
			RenderAttributes(writer);

			if (SelfClosed)
			{
				// A self-closed tag writes neither children nor contents.
				writer.Write(" />");
				return;
			}

			writer.Write(HtmlTextWriter.TagRightChar);

			RenderChildren(writer);
			RenderContents(writer);
			writer.WriteEndTag(TagName);
		}
		#endregion

		#region Methods

		/// <summary>
		/// Gets the value of a option.
		/// </summary>
		public T GetOption<T>(string name, T defaultValue)
		{
			ThrowHelper.CheckNullOrEmpty("name", name);

			object value;
			// The cast throws InvalidCastException if the stored value is not of type T.
			if (this.Options.TryGetValue(name, out value))
				return (T)value;

			return defaultValue;
		}

		/// <summary>
		/// Sets the value of a option.
		/// </summary>
		public void SetOption<T>(string name, T value, T defaultValue)
		{
			ThrowHelper.CheckNullOrEmpty("name", name);

			// A value equal to its default is removed, which keeps Options and the rendered
			// attributes small.
			if (Object.Equals(value, defaultValue))
			{
				if (this.Options.ContainsKey(name))
					this.Options.Remove(name);
			}
			else
				this.Options[name] = value;
		}

		/// <summary>
		/// Gets and sets the bundles of resources used by this control.
		/// </summary>
		internal IBundleInfoCollection Bundles { get; set; }

		/// <summary>
		/// Holds the names of the themes and the list of files to be used with the theme.
		/// </summary>
		public Dictionary<string, List<string>> ThemeResources { get; set; }

		/// <summary>
		/// Overriding the ID property to always return to the base ClientID
		/// all to the overriders to change this beavior
		/// </summary>
		public override string ID { get; set; }

		/// <summary>
		/// Overriding the base ClientID to insure it is never changed or referenced.
		/// </summary>
		public override string ClientID
		{
			// ClientID and UniqueID both equal ID, so the markup id is not prefixed by naming
			// containers.
			get { return ID; }
		}

		/// <summary>
		/// Overriding the base UniqueID to insure it is never changed or referenced.
		/// </summary>
		public override string UniqueID
		{
			get { return ID; }
		}

		/// <summary>
		/// Provide an override that will never return a null Page value.
		/// </summary>
		/// <remarks>
		/// This will assign a default Page instance to the Page property if no Page instance exists 
		/// and dissable event validation. This is not 'best practice' and is used
		/// for support in cases where the rendering would be preferred over having to take
		/// the necessary steps to build and track the dependencies of client controls.
		/// </remarks>
		public override Page Page
		{
			get
			{
				if (base.Page == null)
				{
					// A fresh page with event validation off is created on first access when no
					// page is set.
					var page = new Page();
					page.EnableEventValidation = false;
					base.Page = page;
				}
				return base.Page;
			}
			set
			{
				base.Page = value;
			}
		}

		/// <summary>
		/// Used to override the Visibility property on system server controls
		/// this will always make the control visible. This will allow the client controls the ability
		/// to decide if the control will be rendered or not, this will give the client developers 
		/// most control to work with the client side rendering of our design time support.
		/// </summary>
		protected bool VisibleOverride
		{
			get { return _visibleOverride; }
			set { _visibleOverride = value; }
		}

		public override bool Visible
		{
			get
			{
				// Visible reports true until OnPreRender, so the control is kept and the client
				// decides what to show.
				if (VisibleOverride)
					return true;

				return this._visible;
			}
			set
			{
				_visible = value;
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			// From pre-render on, Visible returns the stored value.
			VisibleOverride = false;
			base.OnPreRender(e);
		}

		private void ConvertLegacyControlResource(ref string bundleName, ref Type type, BundleType bundleType, Dictionary<string, string> files)
		{
			if (files.Count > 0)
			{
				// bundleName and type are passed by ref, so after the first non-empty dictionary
				// the rest reuse the name and type it chose.
				if (string.IsNullOrEmpty(bundleName))
				{
					//the real type is not known so use this control's type and its default bundle name
					type = this.GetType();
					bundleName = GetDefaultBundleName(type);
				}

				foreach (var file in files.Values)
				{
					// Legacy files get order int.MaxValue so they sort after attribute resources.
					AddBundleFile(bundleName, bundleType, type, file, int.MaxValue);
				}
				// Cleared after moving so a second call adds nothing again.
				files.Clear();
			}
		}

		internal void ConvertLegacyControlResources()
		{
			string bundleName = "";
			Type type = null;

			//We will attempt to migrate resources added by legacy methods into the new methods, however we lose the type and change the order to last.
			ConvertLegacyControlResource(ref bundleName, ref type, BundleType.JS | BundleType.Runtime, _codePaths);
			ConvertLegacyControlResource(ref bundleName, ref type, BundleType.JS | BundleType.Designer, _designCodePaths);
			ConvertLegacyControlResource(ref bundleName, ref type, BundleType.CSS | BundleType.Runtime, _formattingPaths);
			ConvertLegacyControlResource(ref bundleName, ref type, BundleType.CSS | BundleType.Designer, _designFormattingPaths);
			ConvertLegacyControlResource(ref bundleName, ref type, BundleType.CSS | BundleType.Preview, _previewFormattingPaths);
		}

		internal void ProcessBundles()
		{
			// Conversion runs once per instance; legacy paths added after the first bundle read
			// are not converted.
			if (!_bundleProcessingDone)
			{
				ConvertLegacyControlResources();

				_bundleProcessingDone = true;
			}
		}

		#endregion

		#region IControl explicit implementations

		/// <summary>
		/// Values are applied in dictionary order through SetProperty.
		/// </summary>
		Dictionary<string, string> IControl.PropertiesValues { set { foreach (var p in value) SetProperty(p.Key, p.Value); } }

		Dictionary<string, string> IControl.CodePaths
		{
			get { return _codePaths; }
		}

		Dictionary<string, string> IControl.DesignCodePaths
		{
			get { return _designCodePaths; }
		}

		Dictionary<string, string> IControl.FormattingPaths
		{
			get { return _formattingPaths; }
		}

		Dictionary<string, string> IControl.DesignFormattingPaths
		{
			get { return _designFormattingPaths; }
		}

		Dictionary<string, string> IControl.PreviewFormattingPaths
		{
			get { return _previewFormattingPaths; }
		}

		string IControl.ControlID { get { return ID; } set { ID = value; } }

		string IControl.FriendlyName { get { return this.GetType().Name; } }

		string IControl.Name { get { return this.GetType().Name; } }
		string IControl.FilePath { get; set; }
		bool IControl.ApplyStyle { set { _applyStyle = value; } }

		StyleCollection IControl.Styles { get { return Styles; } set { Styles = value; } }
		ControlState IControl.State { set { _controlState = value; } }

		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets if a <see cref="BaseControl"/> instance as a parent control is enabled.
		/// </summary>
		public bool IsParentEnabled
		{
			get { return this.GetOption<bool>("isparentenabled", true); }
			set { this.SetOption<bool>("isparentenabled", value, true); }
		}

		/// <summary>
		/// Gets or sets if a <see cref="BaseControl"/> instance as a parent control is readonly.
		/// </summary>
		public bool IsParentReadOnly
		{
			get { return this.GetOption<bool>("isparentreadonly", false); }
			set { this.SetOption<bool>("isparentreadonly", value, false); }
		}

		/// <summary>
		/// Gets or sets if a <see cref="BaseControl"/> instance as a parent control is visible.
		/// </summary>
		public bool IsParentVisible
		{
			get { return this.GetOption<bool>("isparentvisible", true); }
			set { this.SetOption<bool>("isparentvisible", value, true); }
		}
		#endregion

		#region IControl methods

		public IEnumerable<BundleInfo> GetBundleList(BundleType bundleType)
		{
			ProcessBundles();
			return Bundles.GetBundleList(bundleType);
		}

		public IEnumerable<BundleInfo> GetBundleList()
		{
			ProcessBundles();
			return Bundles.GetBundleList();
		}

		public void AddBundleFile(string bundleName, BundleType bundleType, Type type, string bundleFile, int order)
		{
			//Designer css files always go to the SDK bundle.
			if (bundleType == (BundleType.CSS | BundleType.Designer))
			{
				// Designer CSS ignores the given bundle name; other types keep theirs.
				bundleName = "SourceCode.Forms.Controls.Web.SDK";
			}
			Bundles.AddBundleFile(bundleName, bundleType, type, bundleFile, order);
		}

		public void AddBundleFile(string bundleName, BundleType bundleType, string bundleFileVirtualPath)
		{
			// No type and order -1, the same order used for JSON resources.
			AddBundleFile(bundleName, bundleType, null, bundleFileVirtualPath, -1);
		}

		public void AddThemeFile(string theme, string fileVirtualPath)
		{
			List<string> files;

			// Duplicate files under a theme are kept; nothing removes repeats.
			if (ThemeResources.ContainsKey(theme))
				files = ThemeResources[theme];
			else
			{
				files = new List<string>();
				ThemeResources.Add(theme, files);
			}
			files.Add(fileVirtualPath);
		}

		#endregion
	}
}
