namespace SourceCode.Forms.Controls.Web.Properties {
    using System;
    
    
    
    /// <summary>
    /// This resource class is generated from its .resx file, so changes belong in the .resx file.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Calendar {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Calendar() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // The manager is created lazily without a lock; a race only creates a second
                // equivalent instance.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must match the embedded .resources name, or every lookup
                    // throws MissingManifestResourceException.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.Forms.Controls.Web.Properties.Calendar", typeof(Calendar).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                // A null Culture means lookups follow the thread's CurrentUICulture.
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calendar Picker.
        /// </summary>
        internal static string CalendarPickerLabelText {
            get {
                // GetString returns null when a key is missing from every culture in the fallback
                // chain.
                return ResourceManager.GetString("CalendarPickerLabelText", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key names must match the .resx entries exactly, because lookup is by string key.
        /// </summary>
        internal static string ControlDisplayName {
            get {
                return ResourceManager.GetString("ControlDisplayName", resourceCulture);
            }
        }
        
        internal static string DefaultValueLabelText {
            get {
                return ResourceManager.GetString("DefaultValueLabelText", resourceCulture);
            }
        }
        
        internal static string DefaultValueSelectionText {
            get {
                return ResourceManager.GetString("DefaultValueSelectionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to First Day of Week.
        /// </summary>
        internal static string PickerFirstDayOfWeekLabelText {
            get {
                return ResourceManager.GetString("PickerFirstDayOfWeekLabelText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minute Interval.
        /// </summary>
        internal static string PickerMinIntervalLabelText {
            get {
                return ResourceManager.GetString("PickerMinIntervalLabelText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Second Interval.
        /// </summary>
        internal static string PickerSecIntervalLabelText {
            get {
                return ResourceManager.GetString("PickerSecIntervalLabelText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time Format.
        /// </summary>
        internal static string PickerTimeFormatLabelText {
            get {
                return ResourceManager.GetString("PickerTimeFormatLabelText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type something.
        /// </summary>
        internal static string WatermarkTextInitialValue {
            get {
                return ResourceManager.GetString("WatermarkTextInitialValue", resourceCulture);
            }
        }
    }
}
