/*
 * Copies the identity and names of a service instance TypeRef, keeping the reference itself, so
 * mappings can compare and show source and target instances.
 */
using System;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    public class ServiceInstanceInfo
    {
        #region Constructor
        public ServiceInstanceInfo(SourceCode.ComponentModel.TypeRef serviceInstanceRef)
        {
            // A null reference is rejected at once instead of failing later when names are read.
            if (serviceInstanceRef == null)
            {
                throw new ArgumentNullException(nameof(serviceInstanceRef));
            }

            // Ids of zero are not copied, so Id stays at its default of 0 in that case.
            if (serviceInstanceRef.Id > 0)
            {
                Id = serviceInstanceRef.Id;
            }

            Reference = serviceInstanceRef;
            DisplayName = serviceInstanceRef.DisplayName;
            Name = serviceInstanceRef.Name;
        }
        #endregion Constructor

        #region Properties
        public uint Id { get; private set; }

        public string DisplayName { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// Not filled by the constructor; it stays null unless a caller sets it.
        /// </summary>
        public string Description { get; set; }

        public TypeRef Reference { get; private set; }
        #endregion Properties
    }
}
