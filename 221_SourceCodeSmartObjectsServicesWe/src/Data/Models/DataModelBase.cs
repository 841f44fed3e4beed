/*
 * Base for the data models: it keeps a LastModified timestamp normalized with EnsureUtc on every
 * assignment, and a settable set of property names in ClearProperties.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.WebApiSettings.Extensions;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Data.Models
{
    public abstract class DataModelBase
    {
        private DateTime _lastModified;

        public HashSet<string> ClearProperties { get; set; }

        public DateTime LastModified
        {
            get => _lastModified;
            set => _lastModified = value.EnsureUtc();
        }
    }
}
