/*
 * Contract returning details for a list Guid as a string-keyed dictionary.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.WorkflowImporter.Interfaces
{
    public interface ISharePointProvider
    {
        Dictionary<string, object> GetSharePointListDetails(Guid listId);
    }
}
