using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.WebApiSettings.Extensions;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Data.Models
{
    /// <summary>
    /// A container for the SmartObject changes since the last check DateTime.
    /// </summary>
    public class SmartObjectChanges
    {
        private DateTime _lastCheck;

        public IList<Guid> Modified { get; set; }

        public IList<Guid> Deleted { get; set; }

        public DateTime LastCheck
        {
            get => _lastCheck;
            set => _lastCheck = value.EnsureUtc();
        }

        /// <summary>
        /// Both lists start empty, so a new instance reports IsEmpty as true.
        /// </summary>
        public SmartObjectChanges(DateTime lastCheckTime)
        {
            Modified = new List<Guid>();
            Deleted = new List<Guid>();
            LastCheck = lastCheckTime;
        }

        /// <summary>
        /// A helper function that determines if both lists are empty
        /// </summary>
        /// <returns><c>True</c> if both lists are empty</returns>
        public bool IsEmpty()
        {
            // A list set to null counts as empty here instead of throwing.
            return Modified?.Any() != true && Deleted?.Any() != true;
        }
    }
}
