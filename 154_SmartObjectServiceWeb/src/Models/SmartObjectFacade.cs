using System.Collections.Generic;
using System;
using System.Data.Common;
using System.Diagnostics;
using SmartObjectService.Web.Extensions;
using SourceCode.SmartObjects.Client;
using SourceCode.Web.Api.Common.Interfaces;

namespace SmartObjectService.Web.Models
{
    /// <summary>
    /// A endpoint class designed for working with <see cref="SmartObject"/> objects.
    /// Data is mapped from a <see cref="SmartObject"/> object to an instance of this class,
    /// to be handled by the data access layer of this service.
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public class SmartObjectFacade : ISmartObjectFacade
    {
        #region Properties

        /// <summary>
        /// Gets or sets the unique name of the current object.
        /// </summary>
        /// <value>A <see cref="string"/> value.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier of the current object.
        /// </summary>
        public Guid Guid { get; set; }

        /// <summary>
        /// Gets or sets the collection of associations this object has with other related objects.
        /// </summary>
        /// <value>An <see cref="IList{T}"/> of <see cref="AssociationFacade"/> type.</value>
        public IList<AssociationFacade> Associations { get; set; }

        /// <summary>
        /// Gets or sets the collection of properties.
        /// </summary>
        /// <value>An <see cref="IList{T}"/> of <see cref="SmartPropertyFacade"/> type.</value>
        public IList<SmartPropertyFacade> Properties { get; set; }

        /// <summary>
        /// Gets or sets the method that is currently executing.
        /// </summary>
        /// <value>A <see cref="SmartMethodFacade"/> object.</value>
        public SmartMethodFacade ExecutingMethod { get; set; }

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public SmartObjectFacade()
        {
            // All collections and the executing method start non-null so a facade made from a null
            // SmartObject is still safe to read.
            Associations = new List<AssociationFacade>();
            Properties = new List<SmartPropertyFacade>();
            ExecutingMethod = new SmartMethodFacade();
        }

        /// <summary>
        /// Initializes a new instance of <see cref="SmartObjectFacade"/> with the specified <see cref="SmartObject"/> object.
        /// </summary>
        public static SmartObjectFacade Create(SmartObject smartObject)
        {
            if (smartObject == null)
            {
                return new SmartObjectFacade();
            }

            SmartObjectFacade result = Initialize(
                smartObject.Name,
                smartObject.Guid,
                smartObject.GetProperties(),
                smartObject.GetAssociations());

            // With no method to execute, ExecutingMethod keeps the empty default facade.
            if (string.IsNullOrWhiteSpace(smartObject.MethodToExecute))
            {
                return result;
            }

            result.ExecutingMethod = SmartMethodFacade.Create(smartObject);
            return result;
        }

        /// <summary>
        /// Initializes a new list of <see cref="SmartObjectFacade"/> objects
        /// from the specified <see cref="DbDataReader"/> object.
        /// </summary>
        /// <param name="smartObjectReader">The <see cref="DbDataReader"/> object from which to initialize the new list.</param>
        /// <param name="smartObject">The <see cref="SmartObject"/> representing the SmartObject being queried.</param>
        /// <returns>A new instance of <see cref="List{T}"/> containing <see cref="SmartObjectFacade"/> objects.</returns>
        public static List<SmartObjectFacade> Create(SmartObjectReader smartObjectReader, SmartObject smartObject)
        {
            // -1 means no row limit.
            return Create(smartObjectReader, smartObject, -1);
        }

        /// <summary>
        /// Initializes a new list of <see cref="SmartObjectFacade"/> objects
        /// from the specified <see cref="DbDataReader"/> object.
        /// </summary>
        /// <param name="smartObjectReader">The <see cref="DbDataReader"/> object from which to initialize the new list.</param>
        /// <param name="smartObject">The <see cref="SmartObject"/> representing the SmartObject being queried.</param>
        /// <param name="maxRows">The maximum amount of rows to return from the reader.</param>
        /// <returns>A new instance of <see cref="List{T}"/> containing <see cref="SmartObjectFacade"/> objects.</returns>
        public static List<SmartObjectFacade> Create(SmartObjectReader smartObjectReader, SmartObject smartObject, int maxRows)
        {
            return Create(smartObjectReader, smartObject, maxRows, false);
        }

        /// <summary>
        /// Initializes a new list of <see cref="SmartObjectFacade"/> objects
        /// from the specified <see cref="DbDataReader"/> object.
        /// </summary>
        /// <param name="smartObjectReader">The <see cref="DbDataReader"/> object from which to initialize the new list.</param>
        /// <param name="smartObject">The <see cref="SmartObject"/> representing the SmartObject being queried.</param>
        /// <param name="maxRows">The maximum amount of rows to return from the reader.</param>
        /// <param name="mapWithColumnNames">A value indicating whether to map the column names rather then the SmartObject property names</param>
        /// <returns>A new instance of <see cref="List{T}"/> containing <see cref="SmartObjectFacade"/> objects.</returns>
        public static List<SmartObjectFacade> Create(SmartObjectReader smartObjectReader, SmartObject smartObject, int maxRows, bool mapWithColumnNames)
        {
            var collection = new List<SmartObjectFacade>();
            if (smartObjectReader == null)
            {
                return collection;
            }

            // rowCount is checked before reading properties, so with maxRows 2 the third Read
            // returns true but breaks at the check; with maxRows 0 no row is added.
            int rowCount = 1;
            while (smartObjectReader.Read())
            {
                // Any value other than -1, including other negatives, acts as a limit; a negative
                // limit other than -1 returns no rows.
                if (maxRows != -1)
                {
                    if (rowCount++ > maxRows)
                    {
                        break;
                    }
                }

                // Each row produces a facade with no associations, because row facades carry data
                // only.
                var properties = smartObjectReader.GetProperties(smartObject);
                // smartObject is dereferenced here, so it must be non-null whenever the reader has
                // a row.
                collection.Add(Create(smartObject.Name, smartObject.Guid, properties));
            }

            return collection;
        }

        /// <summary>
        /// Creates an instance of <see cref="SmartObjectFacade"/> with the specified name, guid, and collection of properties.
        /// </summary>
        /// <param name="smartObjectName">A required <see cref="SmartObject"/> name.</param>
        /// <param name="guid">A required <see cref="SmartObject"/> unique id.</param>
        /// <param name="properties">A list of <see cref="SmartPropertyFacade"/> properties.</param>
        /// <returns>An instance of <see cref="SmartObjectFacade"/>.</returns>
        public static SmartObjectFacade Create(string smartObjectName, Guid guid, IList<SmartPropertyFacade> properties)
        {
            return Initialize(smartObjectName, guid, properties, new List<AssociationFacade>());
        }

        /// <summary>
        /// Initializes a new instance of <see cref="SmartObjectFacade"/>.
        /// </summary>
        private static SmartObjectFacade Initialize(string smartObjectName, Guid guid, IList<SmartPropertyFacade> properties, IList<AssociationFacade> associations)
        {
            // Throws for empty or whitespace names, not only null, because the prefixing below
            // needs a real name.
            if (string.IsNullOrWhiteSpace(smartObjectName))
            {
                throw new ArgumentNullException(nameof(smartObjectName));
            }

            return new SmartObjectFacade
            {
                // name cannot be null
                Name = smartObjectName.PrefixInvalidODataEntityName(),
                Guid = guid,
                Properties = properties ?? new List<SmartPropertyFacade>(),
                Associations = associations ?? new List<AssociationFacade>()
            };
        }
    }
}
