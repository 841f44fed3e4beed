/*
 * Client view of ISession: adds disconnect flags and a Load overload that carries a caller state
 * object with the package stream.
 */
using System.IO;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.Deployment.Management;

namespace SourceCode.Deployment.Management
{
    public interface IClientSession : ISession
    {
        bool Disconnecting { get; }
        bool DisconnectOnClose { get; set; }

        SessionLoadSideEffects Load(Stream packageStream, object state);
    }
}
