namespace SourceCode.Forms.Controls.Web.Shared
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Reflection;
	using System.Web.UI;

	using SourceCode.Forms.Client.Styling;

	/// <summary>
	/// Deprecated.
	/// Base control class which handles the control locations.
	/// </summary>
	[Obsolete("SourceCode.Forms.Controls.Web.Shared.BaseControl is deprecated, please use SourceCode.Forms.Controls.Web.SDK.BaseControl instead.", false)]
	public class BaseControl : Control, IControl
	{
		protected StyleCollection _styles;
		private Dictionary<string, string> _codePaths = new Dictionary<string, string>();
		private Dictionary<string, string> _formattingPaths = new Dictionary<string, string>();
		private Dictionary<string, string> _designCodePaths = new Dictionary<string, string>();
		private Dictionary<string, string> _designFormattingPaths = new Dictionary<string, string>();
		private Dictionary<string, string> _previewFormattingPaths = new Dictionary<string, string>();

		/// <summary>
		/// Controls start in design-time state until State is set.
		/// </summary>
		private ControlState _state = ControlState.Designtime;
		private string _name = "";
		private string _controlName = "";
		private string _friendlyName = "";
		private bool _applyStyle = true;
		private string _styleSheetName = "";
		private string _filePath = "";
		private bool _isParentEnabled = true;
		private bool _isEnabled = true;
		private bool _isParentVisible = true;

		/// <summary>
		/// Construct BaseControl Object.
		/// </summary>
		public BaseControl()
			: base()
		{
		}

		protected string StyleSheetName
		{
			get
			{
				return _styleSheetName;
			}
			set
			{
				_styleSheetName = value;
			}
		}

		/// <summary>
		/// Each key is looked up as a public property name with a case-sensitive match. Unknown or
		/// read-only names are skipped silently. A null dictionary throws in foreach.
		/// </summary>
		public Dictionary<string, string> PropertiesValues
		{
			set
			{
				foreach (var pair in value)
				{
					PropertyInfo prop = this.GetType().GetProperty(pair.Key);
					if (prop != null && prop.CanWrite)
					{
						// A value of "auto" becomes null, so the property receives null.
						prop.SetValue(this, Common.CoherceStringToPropertyType(this.GetType(), pair.Key, pair.Value), null);
					}
				}
			}
		}

		public string ControlID
		{
			get;
			set;
		}

		/// <summary>
		/// The client id without the "_Base" suffix.
		/// </summary>
		public string UniqueClientID
		{
			get
			{
				// Removes every "_Base", not only a trailing one. For example "Form1_Text_Base"
				// gives "Form1_Text". It pairs with PropertyConfigurationBase.ControlID, which
				// appends the suffix.
				return ClientID.Replace("_Base", "");
			}
		}

		public Dictionary<string, string> CodePaths
		{
			get
			{
				return _codePaths;
			}
		}

		public Dictionary<string, string> DesignCodePaths
		{
			get
			{
				return _designCodePaths;
			}
		}

		public Dictionary<string, string> FormattingPaths
		{
			get
			{
				return _formattingPaths;
			}
		}

		public Dictionary<string, string> DesignFormattingPaths
		{
			get
			{
				return _designFormattingPaths;
			}
		}

		public Dictionary<string, string> PreviewFormattingPaths
		{
			get
			{
				return _previewFormattingPaths;
			}
		}
		/// <summary>
		/// Control type friendly name
		/// </summary>
		public string FriendlyName
		{
			get
			{
				return _friendlyName;
			}
			protected set
			{
				_friendlyName = value;
			}
		}

		/// <summary>
		/// IControl Name property.
		/// </summary>
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		public string ControlName
		{
			get
			{
				return _controlName;
			}
			set
			{
				_controlName = value;
			}
		}

		/// <summary>
		/// Will style be applied
		/// </summary>
		public bool ApplyStyle
		{
			protected get
			{
				return _applyStyle;
			}
			set
			{
				_applyStyle = value;
			}
		}

		/// <summary>
		/// Parent control enabled
		/// </summary>
		public bool IsParentEnabled
		{
			get
			{
				return _isParentEnabled;
			}
			set
			{
				_isParentEnabled = value;
			}
		}

		/// <summary>
		/// Enabled
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				return _isEnabled;
			}
			set
			{
				_isEnabled = value;
			}
		}

		/// <summary>
		/// IControl ReadOnly
		/// </summary>
		public bool IsParentReadOnly
		{
			get;
			set;
		}

		public bool IsReadOnly
		{
			get;
			set;
		}
		/// <summary>
		/// Parent control visible
		/// </summary>
		public bool IsParentVisible
		{
			get
			{
				return _isParentVisible;
			}
			set
			{
				_isParentVisible = value;
			}
		}

		public ControlState State
		{
			get
			{
				return _state;
			}
			set
			{
				_state = value;
			}
		}

		/// <summary>
		/// Containes all Styles for a given control and control instance.
		/// </summary>
		public StyleCollection Styles
		{
			get
			{
				return _styles;
			}
			set
			{
				_styles = value;
			}
		}

		public string FilePath
		{
			get
			{
				return _filePath;
			}
			set
			{
				_filePath = value;
			}
		}

		/// <summary>
		/// Ensures the stylesheets are added to the output page.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(EventArgs e)
		{
			// Stylesheets are registered at Init, so FormattingPaths must be filled before this
			// runs.
			ControlUtils.Instance.EnsureClientStylesheets(this.Page, this.GetType(), FormattingPaths);
			base.OnInit(e);
		}

		/// <summary>
		/// Ensures the scripts are added to the output page.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreRender(EventArgs e)
		{
			// Scripts are registered at PreRender, so CodePaths entries added up to then are
			// included.
			ControlUtils.Instance.EnsureClientScripts(this.Page, this.GetType(), CodePaths);
			base.OnPreRender(e);
		}
	}

	internal class Common
	{
		/// <summary>
		/// Converts an object from the string to the actual property type
		/// </summary>
		/// <param name="CurrentControlType"></param>
		/// <param name="PropertyName"></param>
		/// <param name="Value"></param>
		/// <returns></returns>
		internal static object CoherceStringToPropertyType(Type CurrentControlType, string PropertyName, object Value)
		{
			if (Value != null)
			{
				if (Value.ToString() == "auto")
				{
					//Special case where we want the control to determine its own size
					return null;
				}
			}
			System.ComponentModel.TypeConverter converter = System.ComponentModel.TypeDescriptor.GetConverter(CurrentControlType.GetProperty(PropertyName).PropertyType);
			object result = null;

			//For all the types that we need we want to provide our own conversion otherwise we will get ConvertFromInvariantString Error
			switch (converter.GetType().FullName)
			{
				case "System.ComponentModel.BooleanConverter":
				case "System.ComponentModel.ByteConverter":
				case "System.ComponentModel.Int16Converter":
				case "System.ComponentModel.Int32Converter":
				case "System.ComponentModel.Int64Converter":
				case "System.ComponentModel.UInt16Converter":
				case "System.ComponentModel.UInt32Converter":
				case "System.ComponentModel.UInt64Converter":
				case "System.ComponentModel.DecimalConverter":
				case "System.ComponentModel.DoubleConverter":
				case "System.ComponentModel.DateTimeConverter":
				case "System.Web.UI.WebControls.UnitConverter":
					// The thread culture is forced to invariant during conversion so "1.5" reads
					// as one and a half whatever the request culture. The finally block restores
					// it even when ConvertFrom throws.
					CultureInfo originalThreadCulture = System.Globalization.CultureInfo.CurrentCulture;
					try
					{
						System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
						result = converter.ConvertFrom(Value);
					}
					finally
					{
						System.Threading.Thread.CurrentThread.CurrentCulture = originalThreadCulture;
					}
					break;
				default:
					result = converter.ConvertFrom(Value);
					break;
			}
			return result;
		}
	}
}
