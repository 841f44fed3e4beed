/*
 * A flat copy of a Web Designer process record for the service layer, with enum and version values
 * carried as text. Convert maps a single record and returns null for null input. GetEnumerable
 * maps a whole sequence lazily through Convert and treats a null sequence as empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SourceCode.WebDesigner.Management;

namespace SourceCode.SmartObjects.Services.K2Management.WebDesigner.Management
{
    public class ProcessInfo
    {
        public string CreatedBy
        {
            get; set;
        }

        public DateTime CreatedDate
        {
            get; set;
        }

        public string Description
        {
            get; set;
        }

        public int ID
        {
            get; set;
        }

        public bool IsLocked
        {
            get; set;
        }

        public string LockedBy
        {
            get; set;
        }

        public string ModifiedBy
        {
            get; set;
        }

        public DateTime ModifiedDate
        {
            get; set;
        }

        public string Name
        {
            get; set;
        }

        /// <summary>
        /// Holds the source ShareType as its ToString() text.
        /// </summary>
        public string ShareType
        {
            get; set;
        }

        public string Status
        {
            get; set;
        }

        /// <summary>
        /// Holds the source Type as its ToString() text.
        /// </summary>
        public string Type
        {
            get; set;
        }

        /// <summary>
        /// Holds the source Version as its ToString() text, not as a number or version object.
        /// </summary>
        public string Version
        {
            get; set;
        }

        /// <summary>
        /// ID comes from the source's Id property. ShareType, Type and Version are converted to
        /// strings here, so callers receive their text form.
        /// </summary>
        public static ProcessInfo Convert(SourceCode.WebDesigner.Management.ProcessInfo value)
        {
            if (value == null)
            {
                return null;
            }

            return new ProcessInfo
            {
                CreatedBy = value.CreatedBy,
                CreatedDate = value.CreatedDate,
                Description = value.Description,
                ID = value.Id,
                IsLocked = value.IsLocked,
                LockedBy = value.LockedBy,
                ModifiedBy = value.ModifiedBy,
                ModifiedDate = value.ModifiedDate,
                Name = value.Name,
                ShareType = value.ShareType.ToString(),
                Status = value.Status,
                Type = value.Type.ToString(),
                Version = value.Version.ToString()
            };
        }

        /// <summary>
        /// Conversion is deferred until enumeration. A null item inside the sequence becomes a null
        /// entry, because Convert returns null for it.
        /// </summary>
        public static IEnumerable<ProcessInfo> GetEnumerable(IEnumerable<SourceCode.WebDesigner.Management.ProcessInfo> values)
        {
            foreach (var value in (values ?? Enumerable.Empty<SourceCode.WebDesigner.Management.ProcessInfo>()))
            {
                yield return Convert(value);
            }
        }
    }
}
