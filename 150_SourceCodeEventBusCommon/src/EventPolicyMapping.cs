/*
 * Describes one policy attached to a custom event: the assembly, type name and method signature to
 * run, policy and executable type codes, an opaque data payload and a log ID.
 */
using System;

namespace SourceCode.EventBus.Common
{
    /// <summary>
    /// Summary description for EventPolicyMapping.
    /// </summary>
    [Serializable]
    public class EventPolicyMapping
    {
        public int ID = 0;
        public int CustomEventID = 0;
        public String AssemblyFullName;
        public String AssemblyTypeName;
        public String MethodSignature;
        public int PolicyTypeID = 0;
        public int ExecutableTypeID = 0;
        public byte[] Data;
        public int LogID = 0;

        /// <summary>
        /// The parameter LogID shares the field's name, so this.LogID is needed to reach the field;
        /// the data array is kept by reference, not copied.
        /// </summary>
        public EventPolicyMapping(int id, int customEventID, string assemblyFullName, string assemblyTypeName, string methodSignature, int policyTypeID, int executableTypeID, byte[] data, int LogID)
        {
            this.ID = id;
            this.CustomEventID = customEventID;
            this.AssemblyFullName = assemblyFullName;
            this.AssemblyTypeName = assemblyTypeName;
            this.MethodSignature = methodSignature;
            this.PolicyTypeID = policyTypeID;
            this.ExecutableTypeID = executableTypeID;
            this.Data = data;
            this.LogID = LogID;
        }
    }
}
