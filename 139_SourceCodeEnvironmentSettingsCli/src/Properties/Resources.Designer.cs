namespace SourceCode.EnvironmentSettings.Client.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0"), global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        #region Constructor
        internal Resources()
        {
        }
        #endregion
        #region Static Properties
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.EnvironmentSettings.Client.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
        internal static string assertEnvironmentCollection
        {
            get
            {
                return ResourceManager.GetString("assertEnvironmentCollection", resourceCulture);
            }
        }

        internal static string assertField
        {
            get
            {
                return ResourceManager.GetString("assertField", resourceCulture);
            }
        }

        internal static string assertFieldCollection
        {
            get
            {
                return ResourceManager.GetString("assertFieldCollection", resourceCulture);
            }
        }

        internal static string assertFieldTypeCollection
        {
            get
            {
                return ResourceManager.GetString("assertFieldTypeCollection", resourceCulture);
            }
        }

        internal static string assertPluginTypeCollection
        {
            get
            {
                return ResourceManager.GetString("assertPluginTypeCollection", resourceCulture);
            }
        }

        internal static string assertTemplateCollection
        {
            get
            {
                return ResourceManager.GetString("assertTemplateCollection", resourceCulture);
            }
        }
        #endregion
        #region Error properties
        internal static string errorConnectionStringFormat
        {
            get
            {
                return ResourceManager.GetString("errorConnectionStringFormat", resourceCulture);
            }
        }

        internal static string errorDuplicateEnvironment
        {
            get
            {
                return ResourceManager.GetString("errorDuplicateEnvironment", resourceCulture);
            }
        }

        internal static string errorDuplicateField
        {
            get
            {
                return ResourceManager.GetString("errorDuplicateField", resourceCulture);
            }
        }

        internal static string errorDuplicateFieldType
        {
            get
            {
                return ResourceManager.GetString("errorDuplicateFieldType", resourceCulture);
            }
        }

        internal static string errorDuplicatePluginType
        {
            get
            {
                return ResourceManager.GetString("errorDuplicatePluginType", resourceCulture);
            }
        }

        internal static string errorDuplicateTemplate
        {
            get
            {
                return ResourceManager.GetString("errorDuplicateTemplate", resourceCulture);
            }
        }

        internal static string ErrorItemAlreadyExistInAnotherCollection
        {
            get
            {
                return ResourceManager.GetString("ErrorItemAlreadyExistInAnotherCollection", resourceCulture);
            }
        }

        internal static string ErrorItemNotFoundInCollection
        {
            get
            {
                return ResourceManager.GetString("ErrorItemNotFoundInCollection", resourceCulture);
            }
        }

        internal static string errorNotAuthorised
        {
            get
            {
                return ResourceManager.GetString("errorNotAuthorised", resourceCulture);
            }
        }

        internal static string errorNull
        {
            get
            {
                return ResourceManager.GetString("errorNull", resourceCulture);
            }
        }
        #endregion
        #region Generic properties
        internal static string lblDefault
        {
            get
            {
                return ResourceManager.GetString("lblDefault", resourceCulture);
            }
        }
        #endregion
    }
}
