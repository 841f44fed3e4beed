namespace SourceCode.Workflow.Wizards.Validation
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ValidationResources {

        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ValidationResources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.Workflow.Wizards.Validation.ValidationResources", typeof(ValidationResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///　Overrides the current thread's CurrentUICulture property for all
        ///　resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///　Looks up a localized string similar to Invalid Characters (&lt;,&gt;,?,{,},/,\,|,*,:) in {0} Name..
        /// </summary>
        internal static string InvalidCharactersFilenameFolder {
            get {
                return ResourceManager.GetString("InvalidCharactersFilenameFolder", resourceCulture);
            }
        }

        /// <summary>
        ///　Looks up a localized string similar to Invalid characters in path &apos;{0}&apos;.
        /// </summary>
        internal static string InvalidCharactersPath {
            get {
                return ResourceManager.GetString("InvalidCharactersPath", resourceCulture);
            }
        }

        /// <summary>
        ///　Looks up a localized string similar to A &apos;{2}&apos; with the name &apos;{1}&apos; already exists in: \n{0}.
        /// </summary>
        internal static string K2ObjectNameDuplicate {
            get {
                return ResourceManager.GetString("K2ObjectNameDuplicate", resourceCulture);
            }
        }

        /// <summary>
        ///　Looks up a localized string similar to The name of the &apos;{0}&apos; cannot be empty.
        /// </summary>
        internal static string K2ObjectNameEmpty {
            get {
                return ResourceManager.GetString("K2ObjectNameEmpty", resourceCulture);
            }
        }
    }
}
