/*
 * Base control for a property configuration that holds an ID, name and control type and gathers
 * client script paths from resource attributes on its class chain. The constructor fills CodePaths
 * once, from the most derived type down to this base. Setting ControlID also sets the server
 * control ID with a "_Base" suffix, so the two differ.
 */
namespace SourceCode.Forms.Controls.Web.Shared
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Reflection;
    using System.Web.UI;

    using SourceCode.Forms.Controls.Web.Shared.Attributes;

    public class PropertyConfigurationBase : Control, IPropertyConfiguration
    {
        private string _controlID;
        private string _controlName;
        private Type _controlType;

        private Dictionary<string, string> _codePaths = new Dictionary<string, string>();
        private Dictionary<string, string> _formattingPaths = new Dictionary<string, string>();

        private string _name = "";
        private string _styleSheetName = "";
        /// <summary>
        /// Construct PropertyConfigurationBase Object.
        /// </summary>
		public PropertyConfigurationBase()
			: base()
		{
			// Runs during construction, so CodePaths is already filled when the object is handed
			// out; GetType returns the most derived type, so attributes declared on subclasses are
			// read.
			PopulateCodeAndFormattingPaths(this.GetType());
		}

        protected string ControlName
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
		/// Sets the control ID and renames the control to the base control ID ("_Base" suffix).
		/// </summary>
		public string ControlID
		{
			get
			{
				return _controlID;
			}
			set
			{
				// For example, setting "Text1" gives the server ID "Text1_Base" while ControlID
				// still returns "Text1".
				ID = value + "_Base";
				_controlID = value;
			}
		}

		/// <summary>
		/// Script paths, keyed by resource name, that are loaded if the control is on the page.
		/// </summary>
		public Dictionary<string, string> CodePaths
		{
			get
			{
				return _codePaths;
			}
		}

		/// <summary>
		/// Css paths that are loaded if the control is on the page.
		/// </summary>
		public Dictionary<string, string> FormattingPaths
		{
			get
			{
				return _formattingPaths;
			}
		}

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

        public Type ControlType
        {
            get
            {
                return _controlType;
            }
            set
            {
                _controlType = value;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }

        /// <summary>
        /// Recurses to the base type first, so base class attributes are added before derived ones,
        /// and stops at PropertyConfigurationBase. GetCustomAttributes(false) reads only attributes
        /// declared on each type, so inherited ones are not read twice. Dictionary.Add throws if
        /// two types in the chain name the same resource.
        /// </summary>
        private void PopulateCodeAndFormattingPaths(Type type)
        {
            if (type != typeof(PropertyConfigurationBase))
            {
                PopulateCodeAndFormattingPaths(type.BaseType);
            }

            foreach (var attr in type.GetCustomAttributes(false))
            {
                var clientResourcesAttr = attr as ClientResourcesAttribute;
                if (clientResourcesAttr != null)
                {
                    // Builds an app-relative handler URL starting with "~" that carries the
                    // current UI culture name, the resource name, the most derived type's assembly
                    // name and its file version.
                    string path = string.Format("{0}/JsonResources.axd?scope=control&culture={1}&resources={2}&assembly={3}&_av={4}", "~", CultureInfo.CurrentUICulture.Name, clientResourcesAttr.FullResourceName, this.GetType().Assembly.GetName().Name, ControlUtils.Instance.GetAssemblyFileVersion(this.GetType()));
                    _codePaths.Add(clientResourcesAttr.FullResourceName, path);
                }
            }
        }
    }
}
