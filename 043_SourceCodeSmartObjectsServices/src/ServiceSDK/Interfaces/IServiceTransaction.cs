using System.Transactions;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Interfaces
{
    /// <summary>
    /// Lets a service assembly take part in the caller's transaction: brokers enlist their
    /// ServiceAssemblyBase (Service.Parent) with Transaction.EnlistVolatile.
    /// </summary>
    public interface IServiceTransaction : IEnlistmentNotification
    {
    }
}
