using SourceCode.SmartObjects.Client;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartObjectService.Web.Models
{
    /// <summary>
    /// A endpoint class designed for working with <see cref="SmartMethod"/> objects.
    /// Data is mapped from a <see cref="SmartMethod"/> object to an instance of this class,
    /// to be handled by processing.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    public class SmartMethodFacade
    {
        #region Properties

        /// <summary>
        /// Gets or sets the unique name of the method.
        /// </summary>
        /// <value>A <see cref="System.String"/> value.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a collection of names of properties returned from executing this method.
        /// </summary>
        /// <value>An <see cref="IEnumerable{T}"/> of <see cref="System.String"/> type.</value>
        public IEnumerable<string> ReturnProperties { get; set; }

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public SmartMethodFacade()
        {
            // Defaults are non-null so callers can read Name and enumerate ReturnProperties
            // without null checks, even for the empty facade.
            Name = string.Empty;
            ReturnProperties = new List<string>();
        }

        /// <summary>
        /// Initializes a new instance of <see cref="SmartMethodFacade"/> with the specified <see cref="SmartObject"/> object.
        /// </summary>
        public static SmartMethodFacade Create(SmartObject smartObject)
        {
            if (smartObject == null)
            {
                return new SmartMethodFacade();
            }

            SmartMethodFacade method = new SmartMethodFacade
            {
                Name = smartObject.MethodToExecute
            };

            // The method name is compared case-sensitively under the current culture, so a name
            // differing only in case finds no method and leaves ReturnProperties empty.
            SmartMethodBase sourceMethod = smartObject.AllMethods.FirstOrDefault(m =>
                m.Name.Equals(smartObject.MethodToExecute, StringComparison.CurrentCulture));

            if (sourceMethod == null)
            {
                return method;
            }

            try
            {
                // The Select is lazy, so the cast runs when ReturnProperties is enumerated, not
                // here; an InvalidCastException from a non-SmartProperty item would surface at
                // that later point rather than in this catch.
                method.ReturnProperties = sourceMethod.ReturnProperties == null ? new List<string>() : sourceMethod.ReturnProperties.Cast<SmartProperty>().Select(p => p.Name);
            }
            catch (InvalidCastException)
            {
                method.ReturnProperties = new List<string>();
            }

            return method;
        }
    }
}
