/*
 * Describes one policy mapping with its values filled in: assembly, type name and method
 * signature, policy and executable type codes, log ID, a connection string, and its inputs and
 * return values.
 */
using System;

namespace SourceCode.EventBus.Common
{
    /// <summary>
    /// Summary description for ResolvedPolicyMapping.
    /// </summary>
    [Serializable]
    public class ResolvedPolicyMapping
    {
        public ResolvedInputs ResolvedInputs;
        public Returns Returns;
        public string policyConnectionString = "";
        public int ID = 0;
        public string AssemblyFullName = "";
        public string AssemblyTypeName = "";
        public string MethodSignature = "";
        public int PolicyTypeID = 0;
        public int ExecutableTypeID = 0;
        public int LogID = 0;

        /// <summary>
        /// Leaves ResolvedInputs and Returns null; the bool overload creates both empty only when
        /// passed true.
        /// </summary>
        public ResolvedPolicyMapping()
        {
        }

        public ResolvedPolicyMapping(bool Initialize)
        {
            if (Initialize)
            {
                ResolvedInputs = new ResolvedInputs();
                Returns = new Returns();
            }
        }
    }
}
