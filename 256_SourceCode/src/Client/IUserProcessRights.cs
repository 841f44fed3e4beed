/*
 * Answers which process instance ids the user may access, either as a full sequence or by checking
 * one id at a time.
 */
using System.Collections.Generic;

namespace SourceCode.Client
{
    /// <summary>
    /// Returns the ProcessInstance Ids the user has access to
    /// </summary>
    public interface IUserProcessRights
    {
        IEnumerable<int> GetAccisibleProcessInstanceIds();

        bool HasAccessToProcessInstance(int instanceId);
    }
}
