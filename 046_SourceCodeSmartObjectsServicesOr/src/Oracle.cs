/*
 * Connects an Oracle-backed SmartObject service to its host framework. The schema, configuration
 * and execute overrides of OracleService each build a DataAccess, which creates an
 * OracleDataConnector for the service, and pass their work to that connector. Failures are
 * recorded as error messages on the service package instead of being thrown. DataAccess.Execute
 * takes the first service object and its first method, turns their property names into Property
 * objects, hands them to the connector and then stores a decimal precision setting in the object's
 * metadata. A generated Resource class loads keys and messages lazily from an embedded resource
 * table, and two static classes add lookup, unique-naming, string-builder, configuration and XML
 * attribute helpers.
 */
namespace SourceCode.SmartObjects.Services.Oracle {
    using System;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resource {
        
        /// <summary>
        /// Cached manager, created on the first read of ResourceManager and shared by every string
        /// property below.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Culture passed to each GetString call; while it is null, the ResourceManager falls back
        /// to the current UI culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // No lock is taken, so concurrent first reads may each build a manager; the later
                // assignment replaces the earlier one, and both look up the same resource table.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must match the embedded resource's manifest name in this
                    // assembly, or lookups throw MissingManifestResourceException.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.SmartObjects.Services.Oracle.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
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
        /// Each property returns the string stored under its own name as the key; a key absent from
        /// the table yields null.
        /// </summary>
        internal static string CaseSensitiveFiltering {
            get {
                return ResourceManager.GetString("CaseSensitiveFiltering", resourceCulture);
            }
        }
        
        internal static string DecimalMaxValue {
            get {
                return ResourceManager.GetString("DecimalMaxValue", resourceCulture);
            }
        }
        
        /// <summary>
        /// Read by DataAccess.Execute as the service configuration key for the precision setting.
        /// </summary>
        internal static string DecimalPrecision {
            get {
                return ResourceManager.GetString("DecimalPrecision", resourceCulture);
            }
        }
        
        /// <summary>
        /// Fallback precision text that DataAccess.Execute uses when the configuration has no
        /// precision entry.
        /// </summary>
        internal static string DefaultDecValue {
            get {
                return ResourceManager.GetString("DefaultDecValue", resourceCulture);
            }
        }
        
        internal static string ErrorInputFormat {
            get {
                return ResourceManager.GetString("ErrorInputFormat", resourceCulture);
            }
        }
        
        internal static string IncludeHiddenColumns {
            get {
                return ResourceManager.GetString("IncludeHiddenColumns", resourceCulture);
            }
        }
        
        internal static string InvalidDecimalInputError {
            get {
                return ResourceManager.GetString("InvalidDecimalInputError", resourceCulture);
            }
        }
        
        internal static string InvalidDecimalPrecisionMessage {
            get {
                return ResourceManager.GetString("InvalidDecimalPrecisionMessage", resourceCulture);
            }
        }
        
        internal static string invalidValue {
            get {
                return ResourceManager.GetString("invalidValue", resourceCulture);
            }
        }
        
        internal static string OutsideAllowedRangeError {
            get {
                return ResourceManager.GetString("OutsideAllowedRangeError", resourceCulture);
            }
        }
        
        internal static string TrimTrailingSpaces {
            get {
                return ResourceManager.GetString("TrimTrailingSpaces", resourceCulture);
            }
        }
    }
}
namespace SourceCode.SmartObjects.Services.Oracle {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Transactions;
    using System.Xml;
    using SourceCode.SmartObjects.Services.Oracle.Data;
    using SourceCode.SmartObjects.Services.ServiceSDK;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    
    
    /// <summary>
    /// The service management object defines all required methods that allow the service to be managed
    /// </summary>
    [CLSCompliant(true)]
    public class OracleService : ServiceAssemblyBase {
        
        public OracleService() {
        }
        
        /// <summary>
        /// Configuration is loaded before either branch because the connector reads its settings
        /// from it; errors set IsSuccessful to false and keep the full exception text as message
        /// detail.
        /// </summary>
        public override string DescribeSchema() {
            try {
                using (DataAccess _oracle = new DataAccess(this)) {
                    _oracle.ServiceBroker = this;
                    _oracle.Connector.GetConfiguration();
                    
                    // A service with no name yet is being created, so the connector sets it up; a
                    // named service has its schema described instead.
                    if (string.IsNullOrEmpty(this.Service.Name) == true) {
                        _oracle.Connector.SetupService();
                    }
                    else {
                        _oracle.Connector.DescribeSchema();
                    }
                }
                ServicePackage.IsSuccessful = true;
            }
            catch (Exception _err) {
                ServicePackage.ServiceMessages.Add(_err.Message, SourceCode.SmartObjects.Services.ServiceSDK.Types.MessageSeverity.Error, _err.ToString());
                ServicePackage.IsSuccessful = false;
            }
            // The base result is returned whether or not the connector succeeded, so callers must
            // check the package's messages and IsSuccessful.
            return base.DescribeSchema();
        }
        
        /// <summary>
        /// Only asks the connector to set up the configuration section; unlike the other overrides
        /// it leaves IsSuccessful untouched and adds no exception detail to the message.
        /// </summary>
        public override string GetConfigSection() {
            try {
                using (DataAccess _oracle = new DataAccess(this)) {
                    _oracle.ServiceBroker = this;
                    _oracle.Connector.SetupConfiguration();
                }
            }
            catch (Exception _err) {
                ServicePackage.ServiceMessages.Add(_err.Message, SourceCode.SmartObjects.Services.ServiceSDK.Types.MessageSeverity.Error);
            }
            return base.GetConfigSection();
        }
        
        /// <summary>
        /// GetConfiguration must run before DataAccess.Execute, which reads the precision entry
        /// from the service configuration.
        /// </summary>
        public override void Execute() {
            try {
                using (DataAccess _oracle = new DataAccess(this)) {
                    _oracle.ServiceBroker = this;
                    _oracle.Connector.GetConfiguration();
                    _oracle.Execute();
                }
                ServicePackage.IsSuccessful = true;
            }
            catch (Exception _err) {
                ServicePackage.ServiceMessages.Add(_err.Message, SourceCode.SmartObjects.Services.ServiceSDK.Types.MessageSeverity.Error, _err.ToString());
                ServicePackage.IsSuccessful = false;
            }
        }
        
        public override void Extend() {
        }
        
        public override void Commit(Enlistment enlistment) {
            // Complete the transaction without checking the contents
            enlistment.Done();
        }
        
        public override void InDoubt(Enlistment enlistment) {
            // we have no way of telling so just send a done...
            enlistment.Done();
        }
        
        /// <summary>
        /// Preparation is left entirely to the base class; the other transaction callbacks just
        /// mark the enlistment done.
        /// </summary>
        public override void Prepare(PreparingEnlistment preparingEnlistment) {
            base.Prepare(preparingEnlistment);
        }
        
        public override void Rollback(Enlistment enlistment) {
            // assume the database will roll back for us, and complete the transact
            enlistment.Done();
        }
    }
    public static class ServiceSDKHelper {
        
        /// <summary>
        /// Matches display names with ordinal, case-sensitive equality and returns the first match,
        /// or null when no property matches.
        /// </summary>
        public static SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property GetProperty(this SourceCode.SmartObjects.Services.ServiceSDK.Objects.Properties properties, string displayName) {
            if ((properties == null)) {
                throw new System.ArgumentNullException("properties");
            }
            if (string.IsNullOrEmpty(displayName)) {
                throw new System.ArgumentNullException("displayName");
            }
            return properties.FirstOrDefault(i => (i.MetaData.DisplayName == displayName));
        }
        
        /// <summary>
        /// Appends an increasing counter with no separator until the name is free; for example, if
        /// "Name" and "Name1" exist, the result is "Name2".
        /// </summary>
        public static string GetUniqueName(this SourceCode.SmartObjects.Services.ServiceSDK.Objects.Properties properties, string name) {
            if ((properties == null)) {
                throw new System.ArgumentNullException("properties");
            }
            if (string.IsNullOrEmpty(name)) {
                throw new System.ArgumentNullException("name");
            }
            if ((properties.Contains(name) == false)) {
                return name;
            }
            string _name;
            // The loop has no upper bound and ends only when an unused name is found.
            for (int _i = 1; true; _i = (_i + 1)) {
                _name = string.Concat(name, _i);
                if ((properties.Contains(_name) == false)) {
                    break;
                }
            }
            return _name;
        }
        
        /// <summary>
        /// Same numbering rule as for properties, applied to method parameters.
        /// </summary>
        public static string GetUniqueName(this SourceCode.SmartObjects.Services.ServiceSDK.Objects.MethodParameters parameters, string name) {
            if ((parameters == null)) {
                throw new System.ArgumentNullException("parameters");
            }
            if (string.IsNullOrEmpty(name)) {
                throw new System.ArgumentNullException("name");
            }
            if ((parameters.Contains(name) == false)) {
                return name;
            }
            string _name;
            for (int _i = 1; true; _i = (_i + 1)) {
                _name = string.Concat(name, _i);
                if ((parameters.Contains(_name) == false)) {
                    break;
                }
            }
            return _name;
        }
        
        /// <summary>
        /// Same numbering rule, applied to the service objects of a service.
        /// </summary>
        public static string GetUniqueName(this SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObjects serviceObjects, string name) {
            if ((serviceObjects == null)) {
                throw new System.ArgumentNullException("serviceObjects");
            }
            if (string.IsNullOrEmpty(name)) {
                throw new System.ArgumentNullException("name");
            }
            if ((serviceObjects.Contains(name) == false)) {
                return name;
            }
            string _name;
            for (int _i = 1; true; _i = (_i + 1)) {
                _name = string.Concat(name, _i);
                if ((serviceObjects.Contains(_name) == false)) {
                    break;
                }
            }
            return _name;
        }
    }
}
namespace SourceCode.SmartObjects.Services.Oracle.Data {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using SourceCode.SmartObjects.Services.Oracle;
    using SourceCode.SmartObjects.Services.Oracle.Interfaces;
    using SourceCode.SmartObjects.Services.ServiceSDK;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    
    
    [CLSCompliant(true)]
    public class DataAccess : IDisposable {
        
        /// <summary>
        /// Chosen in the constructor as an OracleDataConnector; the public setter lets callers
        /// replace it before calling Execute.
        /// </summary>
        private IDataConnector connector;
        
        private ServiceAssemblyBase serviceBroker;
        
        public IDataConnector Connector {
            get {
                return connector;
            }
            set {
                connector = value;
            }
        }
        
        public ServiceAssemblyBase ServiceBroker {
            get {
                return serviceBroker;
            }
            set {
                serviceBroker = value;
            }
        }
        
        /// <summary>
        /// The connector receives the same broker, and callers then set ServiceBroker again to that
        /// same instance.
        /// </summary>
        public DataAccess(ServiceAssemblyBase bse) {
            this.serviceBroker = bse;
            this.connector = new OracleDataConnector(this.serviceBroker);
        }
        
        /// <summary>
        /// Assumes the service has at least one object with at least one method; only index 0 of
        /// each is used, and an empty collection makes the indexing fail.
        /// </summary>
        internal void Execute() {
            ServiceObject obj = serviceBroker.Service.ServiceObjects[0];
            Method method = obj.Methods[0];
            // Both arrays keep the order of the method's property name lists, so position pc in
            // each array matches entry pc in its list.
            Property[] props = new Property[method.InputProperties.Count];
            Property[] returnProps = new Property[method.ReturnProperties.Count];
            for (int pc = 0; pc < method.InputProperties.Count; pc++) {
                // The method lists only property names; each name is resolved against the object's
                // own property collection.
                props[pc] = obj.Properties[method.InputProperties[pc]];
            }
            for (int pc = 0; pc < method.ReturnProperties.Count; pc++) {
                returnProps[pc] = obj.Properties[method.ReturnProperties[pc]];
            }
            
            // The method's required properties and method type are passed along so the connector
            // can check the inputs and pick the operation.
            connector.Execute(props, method.Validation.RequiredProperties, returnProps, method.Type, obj);
            // Uses the configured precision when the key is present and otherwise the default
            // resource string.
            string precision = (serviceBroker.Service.ServiceConfiguration[Resource.DecimalPrecision] != null) ? serviceBroker.Service.ServiceConfiguration[Resource.DecimalPrecision].ToString() : Resource.DefaultDecValue;
            // Written after the connector runs, so the precision is added to the same object that
            // holds the connector's results.
            obj.MetaData.ServiceProperties.Add(Resource.DecimalMaxValue, precision);
        }
        
        /// <summary>
        /// Only clears references; the connector is not disposed, and calling Execute afterwards
        /// would fail on the null broker.
        /// </summary>
        public void Dispose() {
            connector = null;
            serviceBroker = null;
        }
    }
}
namespace SourceCode.SmartObjects.Services.Oracle.Data {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    
    
    internal static class ExtensionMethods {
        
        /// <summary>
        /// An instance call, so a null first string throws NullReferenceException, while a null
        /// second argument just returns false.
        /// </summary>
        public static bool EqualsOrdinalIgnoreCase(this string value1, string value) {
            return value1.Equals(value, StringComparison.OrdinalIgnoreCase);
        }
        
        /// <summary>
        /// Removes one trailing occurrence, ignoring case; for example, "x = 1 AND " with token "
        /// AND " becomes "x = 1".
        /// </summary>
        public static void TrimTrailingToken(this StringBuilder sb, string token) {
            if (((sb != null) 
                        && (string.IsNullOrEmpty(token) == false))) {
                // The builder must be strictly longer than the token, so a builder holding only
                // the token is left unchanged.
                if (((sb.Length > token.Length) 
                            && sb.ToString().EndsWith(token, StringComparison.OrdinalIgnoreCase))) {
                    sb.Remove((sb.Length - token.Length), token.Length);
                }
            }
        }
        
        /// <summary>
        /// A missing key or a value that bool.TryParse rejects (such as "yes") gives
        /// valueIfNotFound; "true" or "False" in any case parse normally.
        /// </summary>
        public static bool TryGetConfigBool(this ServiceConfiguration sc, string key, bool valueIfNotFound) {
            bool result;
            if (sc.Contains(key)) {
                if (bool.TryParse(((object)(sc[key])).ToString(), out result)) {
                    return result;
                }
            }
            return valueIfNotFound;
        }
        
        /// <summary>
        /// Any value that is not a parsable boolean counts as false rather than causing an error.
        /// </summary>
        public static bool IsTrue(this XmlAttribute attr) {
            bool result;
            if (bool.TryParse(attr.Value, out result)) {
                return result;
            }
            return false;
        }
        
        /// <summary>
        /// Unlike IsTrue, this throws FormatException or OverflowException when the attribute is
        /// not a valid 32-bit integer.
        /// </summary>
        public static int ToInt32(this XmlAttribute attr) {
            return int.Parse(attr.Value);
        }
        
        public static void SetAttributeBool(this XmlElement node, string name, bool value) {
            // bool.ToString writes "True" or "False", which IsTrue reads back with the same value.
            node.SetAttribute(name, value.ToString());
        }
        
        public static void SetAttributeInt32(this XmlElement node, string name, int value) {
            // The written text is what ToInt32 parses back from the attribute.
            node.SetAttribute(name, value.ToString());
        }
    }
}
