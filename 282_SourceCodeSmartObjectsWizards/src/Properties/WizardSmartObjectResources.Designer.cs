namespace SourceCode.SmartObjects.Wizards.Properties
{
    using System.Reflection;


    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class WizardSmartObjectResources
    {

        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal WizardSmartObjectResources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    resourceMan = new System.Resources.ResourceManager("SourceCode.SmartObjects.Wizards.Properties.WizardSmartObjectResources", typeof(WizardSmartObjectResources).Assembly);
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

        internal static System.Drawing.Bitmap Add
        {
            get
            {
                object obj = ResourceManager.GetObject("Add", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap AddDim
        {
            get
            {
                object obj = ResourceManager.GetObject("AddDim", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap arrowdown
        {
            get
            {
                object obj = ResourceManager.GetObject("arrowdown", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap arrowdowndim
        {
            get
            {
                object obj = ResourceManager.GetObject("arrowdowndim", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap arrowup
        {
            get
            {
                object obj = ResourceManager.GetObject("arrowup", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap arrowupdim
        {
            get
            {
                object obj = ResourceManager.GetObject("arrowupdim", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap attention
        {
            get
            {
                object obj = ResourceManager.GetObject("attention", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap attribute
        {
            get
            {
                object obj = ResourceManager.GetObject("attribute", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Automap
        {
            get
            {
                object obj = ResourceManager.GetObject("Automap", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap AutomapDim
        {
            get
            {
                object obj = ResourceManager.GetObject("AutomapDim", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap CreateAll
        {
            get
            {
                object obj = ResourceManager.GetObject("CreateAll", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap CreateAllDim
        {
            get
            {
                object obj = ResourceManager.GetObject("CreateAllDim", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Edit
        {
            get
            {
                object obj = ResourceManager.GetObject("Edit", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap EditDim
        {
            get
            {
                object obj = ResourceManager.GetObject("EditDim", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap element
        {
            get
            {
                object obj = ResourceManager.GetObject("element", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap elementfolder
        {
            get
            {
                object obj = ResourceManager.GetObject("elementfolder", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap key1
        {
            get
            {
                object obj = ResourceManager.GetObject("key1", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Remove
        {
            get
            {
                object obj = ResourceManager.GetObject("Remove", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap RemoveAll
        {
            get
            {
                object obj = ResourceManager.GetObject("RemoveAll", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap RemoveAllDim
        {
            get
            {
                object obj = ResourceManager.GetObject("RemoveAllDim", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap RemoveDim
        {
            get
            {
                object obj = ResourceManager.GetObject("RemoveDim", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap SmartObjectAssociationWizardImage
        {
            get
            {
                object obj = ResourceManager.GetObject("SmartObjectAssociationWizardImage", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap SmartObjectMethodWizardImage
        {
            get
            {
                object obj = ResourceManager.GetObject("SmartObjectMethodWizardImage", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string WizardSmartObjectDescription
        {
            get
            {
                return ResourceManager.GetString("WizardSmartObjectDescription", resourceCulture);
            }
        }

        internal static string WizardSmartObjectDisplayName
        {
            get
            {
                return ResourceManager.GetString("WizardSmartObjectDisplayName", resourceCulture);
            }
        }


        internal static string WizardSmartObjectPropertyDescription
        {
            get
            {
                return ResourceManager.GetString("WizardSmartObjectPropertyDescription", resourceCulture);
            }
        }

        internal static string WizardSmartObjectPropertyDisplayName
        {
            get
            {
                return ResourceManager.GetString("WizardSmartObjectPropertyDisplayName", resourceCulture);
            }
        }
    }
}
