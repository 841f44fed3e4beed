// Stand-in for the CertEnroll object CObjectId: the members the installers call.
using System;
using System.Runtime.InteropServices;

namespace CERTENROLLLib
{
    [ComImport, Guid("0885A55C-490F-4018-91AB-9C6E5600E510"), CoClass(typeof(CObjectIdClass))]
    public interface CObjectId
    {
        void InitializeFromAlgorithmName(ObjectIdGroupId groupId, ObjectIdPublicKeyFlags keyFlags, AlgorithmFlags algFlags, string strAlgorithmName);
    }
}
