/*
 * Internal enum of folder kinds with fixed values; Default is zero.
 */
using System.Threading.Tasks;

namespace SourceCode.SmartObjects.Services.Exchange.Client
{
    internal enum FolderType
    {
        Default = 0,
        Note = 1,
        Task = 2,
        Appointment = 3,
        Contact = 4
    }
}
