/*
 * Carries the parsed element setting for one service type: its GUID, element id and OAuth proxy
 * name.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.SmartObjects.Services.FeatureSettings.Repository.Models
{
    public class ElementInformation
    {
        public Guid ServiceTypeGuid { get; set; }

        public string ElementId { get; set; }

        public string OAuthProxyName { get; set; }
    }
}
