// Stand-in for the creatable CertEnroll class CObjectId: creating it fails where the library is not registered.
using System;

namespace CERTENROLLLib
{
    public class CObjectIdClass : CObjectId
    {
        public CObjectIdClass()
        {
            throw CertEnroll.NotAvailable();
        }

        public void InitializeFromAlgorithmName(ObjectIdGroupId groupId, ObjectIdPublicKeyFlags keyFlags, AlgorithmFlags algFlags, string strAlgorithmName) { }
    }
}
