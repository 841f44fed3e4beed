using System;
using System.Collections.Generic;
using System.Web.UI;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Controls.Web.SDK
{
	/// <summary>
	/// Base class to develop a <see cref="System.Web.UI.Control"/> that allows editing of a <see cref="IControl"/> instance's properties.
	/// </summary>
	public abstract class BasePropertyConfig : Control, IPropertyConfiguration
	{
		/// <summary>
		/// These initialisers are replaced at once by the constructor.
		/// </summary>
		private Dictionary<string, string> _codePaths = new Dictionary<string, string>();
		private Dictionary<string, string> _formattingPaths = new Dictionary<string, string>();

		/// <summary>
		/// Initializes a instance of a <see cref="BasePropertyConfig"/>.
		/// </summary>
		protected BasePropertyConfig()
		{
			_codePaths = new Dictionary<string, string>();
			_formattingPaths = new Dictionary<string, string>();

			// the JS and CSS files are now automatically loaded from the custom attributes on the control, the old manual loading method is still required until all controls have been updated
			foreach (Attribute attr in this.GetType().GetCustomAttributes(true))
			{
				if (attr is ClientScriptAttribute)
					_codePaths.Add(((ClientScriptAttribute)attr).FullResourceName, ((ClientScriptAttribute)attr).FullResourceName);
				else if (attr is ClientCssAttribute)
					_formattingPaths.Add(((ClientCssAttribute)attr).FullResourceName, ((ClientCssAttribute)attr).FullResourceName);
			}
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// Child controls must exist before base rendering writes them.
			EnsureChildControls();
			base.Render(writer);
		}

		public override string ID
		{
			get;
			set;
		}

		public override string ClientID
		{
			// Like BaseControl, client and unique ids equal ID, with no naming-container prefix.
			get { return ID; }
		}

		public override string UniqueID
		{
			get { return ID; }
		}

		public override Page Page {
			get
			{
				// Unlike BaseControl, the page created here keeps its default event validation.
				if (base.Page == null)
					base.Page = new Page();

				return base.Page;
			}
			set
			{
				base.Page = value;
			}
		}

		/// <summary>
		/// The scripts of the configuration page, which derived pages add to.
		/// </summary>
		protected Dictionary<string, string> CodePaths { get { return _codePaths; } }

		#region IPropertyConfiguration explicit implementations

		Dictionary<String, String> IPropertyConfiguration.CodePaths { get { return _codePaths; } }

		string IPropertyConfiguration.ControlID
		{
			set { ID = value; }
		}

		Type IPropertyConfiguration.ControlType
		{
			// This class does not supply a type or name; callers must not read these through the
			// interface.
			get { throw new NotSupportedException(); }
		}

		Dictionary<String, String> IPropertyConfiguration.FormattingPaths { get { return _formattingPaths; } }

		string IPropertyConfiguration.Name
		{
			get { throw new NotSupportedException(); }
		}

		#endregion
	}
}
