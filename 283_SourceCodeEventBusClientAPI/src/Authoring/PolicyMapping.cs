using System;
using System.Collections.Generic;

namespace SourceCode.EventBus.Authoring
{
    /// <summary>
    /// One condition or action policy of a custom event, as the authoring tools send it to the
    /// event bus server: the static method it runs and how its inputs are filled. The server
    /// stores the inputs and the return as serialized mapping data.
    /// </summary>
    [Serializable]
    public class PolicyMapping
    {
        public int ID = 0;
        public string AssemblyFullName = "";
        public string AssemblyTypeName = "";
        public string MethodSignature = "";
        public int ExecutableTypeID = 0;
        public byte[] MappingData;
        /// <summary>
        /// The name of the condition's return; empty for none.
        /// </summary>
        public string Return = "";
        public List<InputMapping> InputMappings = new List<InputMapping>();
        public string PolicyConnectionString = "";

        public PolicyMapping()
        {
        }

        public PolicyMapping(int id, string assemblyFullName, string assemblyTypeName, string methodSignature)
        {
            this.ID = id;
            this.AssemblyFullName = assemblyFullName;
            this.AssemblyTypeName = assemblyTypeName;
            this.MethodSignature = methodSignature;
        }

        public PolicyMapping(int id, string methodSignature, string assemblyTypeName, int executableTypeID, string policyConnectionString)
        {
            this.ID = id;
            this.MethodSignature = methodSignature;
            this.AssemblyTypeName = assemblyTypeName;
            this.ExecutableTypeID = executableTypeID;
            this.PolicyConnectionString = policyConnectionString;
        }
    }
}
