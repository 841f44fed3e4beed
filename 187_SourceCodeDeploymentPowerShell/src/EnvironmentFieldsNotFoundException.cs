/*
 * Defines an exception for environment fields that cannot be found, tagged with the field type
 * involved. FieldType is copied into Data on each read and formatted into the message through a
 * resource string. Serialization relies on the base Exception alone.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace SourceCode.Deployment.PowerShell
{
    [Serializable]
    public class EnvironmentFieldsNotFoundException : Exception
    {
        public string FieldType { get; set; }
        public override string Source { get { return base.Source; } set { base.Source = value; } }
        /// <summary>
        /// The base Data dictionary is always used; a FieldType is added to it.
        /// </summary>
        public override IDictionary Data
        {
            get
            {
                var data = base.Data;
                // Because this runs on every get, the entry follows FieldType while it is
                // non-empty but is not removed when FieldType is cleared.
                if (!string.IsNullOrEmpty(FieldType)) data["FieldType"] = FieldType;
                return data;
            }
        }
        /// <summary>
        /// Returns null when FieldType is null or empty; otherwise FieldType is substituted into
        /// the resource format.
        /// </summary>
        public override string Message => string.IsNullOrEmpty(FieldType) ? null : string.Format(Resources.ErrorEnvironmentFieldsNotFound, FieldType);

        public EnvironmentFieldsNotFoundException() : this(null) { }

        public EnvironmentFieldsNotFoundException(string fieldType) => FieldType = fieldType;

        protected EnvironmentFieldsNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// FieldType is not added to the SerializationInfo, so a deserialized copy has it null and
        /// reports a null Message.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context) => base.GetObjectData(info, context);
    }
}
