namespace SourceCode.Forms.Controls.Web.Properties {
    using System;
    
    
    /// <summary>
    /// The strings of the pattern configuration panel, read from the embedded resource file of the same name. No part holds
    /// their texts, so the file is empty and each lookup gives null.
    /// </summary>
    internal class PatternConfigResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Forms.Controls.Web.Properties.PatternConfigResources", typeof(PatternConfigResources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string AddPattern {
            get { return ResourceManager.GetString("AddPattern", resourceCulture); }
        }

        internal static string AddPatternDesc {
            get { return ResourceManager.GetString("AddPatternDesc", resourceCulture); }
        }

        internal static string EditPattern {
            get { return ResourceManager.GetString("EditPattern", resourceCulture); }
        }

        internal static string EditPatternDesc {
            get { return ResourceManager.GetString("EditPatternDesc", resourceCulture); }
        }

        internal static string ExampleHead {
            get { return ResourceManager.GetString("ExampleHead", resourceCulture); }
        }

        internal static string ExampleLabel {
            get { return ResourceManager.GetString("ExampleLabel", resourceCulture); }
        }

        internal static string MessageHead {
            get { return ResourceManager.GetString("MessageHead", resourceCulture); }
        }

        internal static string MessageLabel {
            get { return ResourceManager.GetString("MessageLabel", resourceCulture); }
        }

        internal static string MessageValidation {
            get { return ResourceManager.GetString("MessageValidation", resourceCulture); }
        }

        internal static string NameHead {
            get { return ResourceManager.GetString("NameHead", resourceCulture); }
        }

        internal static string NameLabel {
            get { return ResourceManager.GetString("NameLabel", resourceCulture); }
        }

        internal static string NameValidation {
            get { return ResourceManager.GetString("NameValidation", resourceCulture); }
        }

        internal static string PatternDeleteConfirmation {
            get { return ResourceManager.GetString("PatternDeleteConfirmation", resourceCulture); }
        }

        internal static string PatternExistsValidation {
            get { return ResourceManager.GetString("PatternExistsValidation", resourceCulture); }
        }

        internal static string PatternHead {
            get { return ResourceManager.GetString("PatternHead", resourceCulture); }
        }

        internal static string PatternLabel {
            get { return ResourceManager.GetString("PatternLabel", resourceCulture); }
        }

        internal static string PatternValidation {
            get { return ResourceManager.GetString("PatternValidation", resourceCulture); }
        }

        internal static string PatternValidationEditWarning {
            get { return ResourceManager.GetString("PatternValidationEditWarning", resourceCulture); }
        }

        internal static string PopupHeader_AddPattern {
            get { return ResourceManager.GetString("PopupHeader_AddPattern", resourceCulture); }
        }

        internal static string PopupHeader_EditPattern {
            get { return ResourceManager.GetString("PopupHeader_EditPattern", resourceCulture); }
        }

        internal static string PopupHeader_Patterns {
            get { return ResourceManager.GetString("PopupHeader_Patterns", resourceCulture); }
        }

        internal static string RemovePattern {
            get { return ResourceManager.GetString("RemovePattern", resourceCulture); }
        }

        internal static string RemovePatternDesc {
            get { return ResourceManager.GetString("RemovePatternDesc", resourceCulture); }
        }
    }
}
