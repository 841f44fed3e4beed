/*
 * Defines an exception for a target item that cannot be found, optionally naming it by name and
 * namespace. When both are non-empty they are added to Data and formatted into a specific message;
 * otherwise a generic resource message is used. Serialization goes only through the base
 * Exception.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace SourceCode.Deployment.PowerShell {
    [Serializable]
    public class TargetNotFoundException : Exception {
        public string Name { get; set; }
        public string Namespace { get; set; }
        public override string Source { get { return base.Source; } set { base.Source = value; } }
        /// <summary>
        /// When both Name and Namespace are set they are written into the base dictionary; the base
        /// dictionary is always used and anything added to it is kept.
        /// </summary>
        public override IDictionary Data {
            get {
                IDictionary data = base.Data;
                // Both values are needed: a name without a namespace, or the reverse, adds neither
                // entry. An entry written earlier stays after either value is cleared.
                if (!String.IsNullOrEmpty(Name) && !String.IsNullOrEmpty(Namespace)) {
                    data["Name"] = Name;
                    data["Namespace"] = Namespace;
                }
                return data;
            }
        }
        /// <summary>
        /// For example, Name "Orders" with an empty Namespace yields the generic
        /// ErrorTargetItemNotFound text, not the formatted one.
        /// </summary>
        public override string Message => !String.IsNullOrEmpty(Name) && !String.IsNullOrEmpty(Namespace) ? String.Format(Resources.ErrorTargetItemSpecifiedNotFound, Name, Namespace) : Resources.ErrorTargetItemNotFound;

        public TargetNotFoundException() : this(null, null) { }

        public TargetNotFoundException(string name, string ns) {
            Name = name;
            Namespace = ns;
        }

        protected TargetNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Name and Namespace are not added to the SerializationInfo, so a deserialized copy has
        /// both null and reports the generic message.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
        }
    }
}
