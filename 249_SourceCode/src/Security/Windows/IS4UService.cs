/*
 * Declares a WCF service contract with two logon operations, one by user principal name and one by
 * certificate bytes. Each takes a process id and returns a pointer-sized value.
 */
using System;
using System.ServiceModel;

namespace SourceCode.Security.Windows
{
  [ServiceContract(Namespace = "http://schemas.microsoft.com/ws/2008/06/identity/wts")]
  internal interface IS4UService
  {
    [OperationContract(Action = "urn:IS4UService-UpnLogon", ReplyAction = "urn:IS4UService-UpnLogon-Response")]
    IntPtr UpnLogon(string upn, int pid);

    [OperationContract(Action = "urn:IS4UService-CertificateLogon", ReplyAction = "urn:IS4UService-CertificateLogon-Response")]
    IntPtr CertificateLogon(byte[] certData, int pid);
  }
}
