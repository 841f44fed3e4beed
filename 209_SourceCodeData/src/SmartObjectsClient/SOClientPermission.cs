/*
 * Defines the code-access permission and matching attribute for the SmartObject data provider, and
 * the event argument type for its informational messages. SOClientPermission leaves storage and
 * permission logic to DBDataPermission, adding argument checks in Add and returning its own type
 * from Copy. SOClientPermissionAttribute turns itself into an SOClientPermission through the
 * attribute constructor. SOInfoMessageEventArgs wraps an SODataProviderException and exposes only
 * its message text.
 */
namespace SourceCode.Data.SmartObjectsClient {
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Security.Permissions;
    
    
    /// <summary>
    /// SOClientPermission
    /// </summary>
    [PermissionSetAttribute(SecurityAction.LinkDemand, Name="FullTrust")]
    public sealed class SOClientPermission : DBDataPermission {
        
        /// <summary>
        /// SOClientPermission
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        [Obsolete("SOClientPermission() has been deprecated.  Use the SOClientPermission(PermissionState.None) constructor. http://go.microsoft.com/fwlink/?linkid=14202", true)]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId="permission")]
        public SOClientPermission() : 
        this(PermissionState.None) {
        }
        
        /// <summary>
        /// SOClientPermission
        /// </summary>
        public SOClientPermission(PermissionState state) : 
        base(state) {
        }
        
        /// <summary>
        /// SOClientPermission
        /// </summary>
        [Obsolete("SOClientPermission(PermissionState state, Boolean allowBlankPassword) has been deprecat" +
            "ed.  Use the SOClientPermission(PermissionState.None) constructor. http://go.micros" +
            "oft.com/fwlink/?linkid=14202", true)]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId="permission")]
        public SOClientPermission(PermissionState state, bool allowBlankPassword) : 
        this(state) {
            // This constructor is marked obsolete as an error, so source that calls it will not
            // compile. Only Unrestricted and None pass; a cast value such as (PermissionState)5
            // throws, though this(state) has already handed it to the base constructor.
            if (((state != PermissionState.Unrestricted) && (state != PermissionState.None))) {
                throw new System.ComponentModel.InvalidEnumArgumentException();
            }
            // AllowBlankPassword is the DBDataPermission property, set here only after the state
            // check succeeds.
            this.AllowBlankPassword = allowBlankPassword;
        }
        
        /// <summary>
        /// SOClientPermission
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId="state")]
        internal SOClientPermission(String connectionString) : 
        base(PermissionState.None) {
            // The empty restrictions string goes straight to the base Add, since the Add override
            // below throws ArgumentNullException for empty restrictions.
            base.Add(connectionString, "", KeyRestrictionBehavior.AllowOnly);
        }
        
        /// <summary>
        /// SOClientPermission
        /// </summary>
        internal SOClientPermission(DBDataPermission permission) : 
        base(permission) {
        }
        
        /// <summary>
        /// SOClientPermission
        /// </summary>
        internal SOClientPermission(DBDataPermissionAttribute permissionAttribute) : 
        base(permissionAttribute) {
        }
        
        /// <summary>
        /// Add
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId="System.ComponentModel.DefaultValueAttribute.#ctor(System.Type,System.String)")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId="System.Data.Common.DBConnectionString.#ctor(System.String)")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public override void Add(string connectionString, string restrictions, System.Data.KeyRestrictionBehavior behavior) {
            // Null and "" are treated alike and both raise ArgumentNullException naming the
            // parameter.
            if (String.IsNullOrEmpty(connectionString)) {
                throw new ArgumentNullException("connectionString");
            }
            // An empty restrictions string is refused here, so Add("Server=x", "",
            // KeyRestrictionBehavior.AllowOnly) throws even though the connection string is valid.
            if (String.IsNullOrEmpty(restrictions)) {
                throw new ArgumentNullException("restrictions");
            }
            // Only PreventUsage and AllowOnly are accepted; any other value, including an
            // out-of-range cast, throws before the base records anything.
            if (((behavior != System.Data.KeyRestrictionBehavior.PreventUsage) && (behavior != System.Data.KeyRestrictionBehavior.AllowOnly))) {
                throw new System.ComponentModel.InvalidEnumArgumentException();
            }
            // Reached only when all three checks pass, so the base never receives an empty string
            // or an unlisted behavior from this path.
            base.Add(connectionString, restrictions, behavior);
        }
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        public override System.Security.IPermission Copy() {
            // Builds the copy through the internal DBDataPermission constructor, so the result is
            // an SOClientPermission that carries over whatever state the base constructor copies.
            return new SOClientPermission(this);
        }
    }

    /// <summary>
    /// SOClientPermissionAttribute
    /// </summary>
    [PermissionSetAttribute(SecurityAction.LinkDemand, Name="FullTrust")]
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple=true, Inherited=false)]
    public sealed class SOClientPermissionAttribute : DBDataPermissionAttribute {
        
        /// <summary>
        /// SOClientPermissionAttribute
        /// </summary>
        public SOClientPermissionAttribute(SecurityAction action) : 
        base(action) {
        }
        
        /// <summary>
        /// CreatePermission
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        public override System.Security.IPermission CreatePermission() {
            // The attribute passes itself to the internal constructor, which hands it to
            // DBDataPermission's attribute constructor, so properties set on the attribute shape
            // the resulting permission.
            return new SOClientPermission(this);
        }
    }

    /// <summary>
    /// SOInfoMessageEventArgs
    /// </summary>
    [PermissionSetAttribute(SecurityAction.LinkDemand, Name="FullTrust")]
    public sealed class SOInfoMessageEventArgs : EventArgs {
        
        /// <summary>
        /// Assigned once in the constructor and read by Message on every access.
        /// </summary>
        private SODataProviderException _exception;
        
        /// <summary>
        /// SOInfoMessageEventArgs
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1803:AvoidCostlyCallsWherePossible", MessageId="exception")]
        internal SOInfoMessageEventArgs(SODataProviderException exception) {
            // No null check is made; a null exception here surfaces as a NullReferenceException
            // only when Message or ToString is read.
            this._exception = exception;
        }
        
        /// <summary>
        /// Message
        /// </summary>
        public string Message {
            get {
                // The text is read from the exception on each access rather than stored when the
                // event args are created.
                return this._exception.Message;
            }
        }
        
        /// <summary>
        /// ToString
        /// </summary>
        public override string ToString() {
            // Returns the same text as Message, so formatting the event args shows the message
            // text.
            return this.Message;
        }
    }
}
