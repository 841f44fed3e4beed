namespace SourceCode.EventBus.Server {
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
internal class SourceCode_EventBus_Server {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal SourceCode_EventBus_Server() {
    }
    
    /// <summary>
    ///   Returns the cached ResourceManager instance used by this class.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Resources.ResourceManager ResourceManager {
        get {
            if (object.ReferenceEquals(resourceMan, null)) {
                global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.EventBus.Server.SourceCode.EventBus.Server", typeof(SourceCode_EventBus_Server).Assembly);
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
            return resourceCulture;
        }
        set {
            resourceCulture = value;
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Activity.
    /// </summary>
    internal static string Activity {
        get {
            return ResourceManager.GetString("Activity", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Process.
    /// </summary>
    internal static string Process {
        get {
            return ResourceManager.GetString("Process", resourceCulture);
        }
    }

    /// <summary>
    ///   Looks up a localized string similar to Unauthorized Assembly.
    /// </summary>
    internal static string UnAuthorizedAssembly {
        get {
            return ResourceManager.GetString("UnAuthorizedAssembly", resourceCulture);
        }
    }
}
}
