/*
 * Exposes a ServicePackage through the IServicePackageProxy interface by forwarding every property
 * and method to one wrapped instance. The proxy holds no state of its own. Any value read through
 * it is the package's current value, and any value set through it goes straight to the package. It
 * can be constructed only from inside this assembly, while callers elsewhere use it through the
 * interface.
 */
using System.Data;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.SmartBox.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.SmartBox
{
    /// <summary>
    /// Wraps a service package behind the IServicePackageProxy interface so other assemblies
    /// can retrieve or manipulate it through the interface.
    /// </summary>
    public class ServicePackageProxy : IServicePackageProxy
    {
        #region Fields
        /// <summary>
        /// The single package that every member forwards to; it is assigned once in the constructor
        /// and never replaced.
        /// </summary>
        private ServicePackage _servicePackage;
        #endregion

        #region Constructors
        /// <summary>
        /// The package must not be null. It is stored without a check and every member dereferences
        /// it, so a null would only surface later as a NullReferenceException on first use.
        /// </summary>
        internal ServicePackageProxy(ServicePackage servicePackage)
        {
            _servicePackage = servicePackage;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Get and set both pass straight through to the package's own property, with no conversion
        /// or validation in between.
        /// </summary>
        public DataTable ResultTable
        {
            get
            {
                return _servicePackage.ResultTable;
            }
            set
            {
                _servicePackage.ResultTable = value;
            }
        }
        public bool IsSuccessful
            {
                get
                {
                    return _servicePackage.IsSuccessful;
                }
                set
                {
                    _servicePackage.IsSuccessful = value;
                }
            }
        public ServiceMessages ServiceMessages
        {
            get
            {
                return _servicePackage.ServiceMessages;
            }
            set
            {
                _servicePackage.ServiceMessages = value;
            }
        }
        public bool AllowFallbackToSelf
        {
            get
            {
                return _servicePackage.AllowFallbackToSelf;
            }
            set
            {
                _servicePackage.AllowFallbackToSelf = value;
            }
        }
        public DataTable BulkInputTable
        {
            get
            {
                return _servicePackage.BulkInputTable;
            }
            set
            {
                _servicePackage.BulkInputTable = value;
            }
        }
        /// <summary>
        /// Read-only because only a getter is forwarded; the package alone decides the answer.
        /// </summary>
        public bool HasBulkInputTable
        {
            get
            {
                return _servicePackage.HasBulkInputTable;
            }
        }
        /// <summary>
        /// Paging and ordering settings are forwarded one-to-one with no range checks here, so any
        /// limits on these numbers come from the package.
        /// </summary>
        public int PageNumber
        {
            get
            {
                return _servicePackage.PageNumber;
            }
            set
            {
                _servicePackage.PageNumber = value;
            }
        }
        public int PageSize
        {
            get
            {
                return _servicePackage.PageSize;
            }
            set
            {
                _servicePackage.PageSize = value;
            }
        }
        public int StartRecord
        {
            get
            {
                return _servicePackage.StartRecord;
            }
            set
            {
                _servicePackage.StartRecord = value;
            }
        }
        public int MaxRecords
        {
            get
            {
                return _servicePackage.MaxRecords;
            }
            set
            {
                _servicePackage.MaxRecords = value;
            }
        }
        public Dictionary<string, string> OrderBy
        {
            get
            {
                return _servicePackage.OrderBy;
            }
            set
            {
                _servicePackage.OrderBy = value;
            }
        }
        public bool IncludeTotalRecordCount
        {
            get
            {
                return _servicePackage.IncludeTotalRecordCount;
            }
            set
            {
                _servicePackage.IncludeTotalRecordCount = value;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Each of these methods delegates to the package's method of the same name, leaving all
        /// behaviour to the package.
        /// </summary>
        public void ClearInputTable()
        {
            _servicePackage.ClearInputTable();
        }
        public DataTable GetResultTable()
        {
            return _servicePackage.GetResultTable();
        }
        public void SetBulkInputTable(DataTable value)
        {
            _servicePackage.SetBulkInputTable(value);
        }
        #endregion
    }
}
