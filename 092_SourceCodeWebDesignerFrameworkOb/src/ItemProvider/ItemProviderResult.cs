/*
 * Holds the outcome of an item provider call: one item to update, a list of items to remove, and
 * message and error strings. It is built either empty or from a JSON object, with a
 * ComponentController turning the JSON parts into typed items. An empty instance always has a
 * fresh update item and an empty remove list.
 */
#pragma warning disable 1591
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.Diagnostics.CodeAnalysis;
namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider
{
    [Component(-1)]
    public class ItemProviderResult<IImplementation> where IImplementation : class, new()
    {
        #region Constructor
        public ItemProviderResult() { InitializeComponent(); }
        public ItemProviderResult(ComponentController controller, object parent, JObject jsonObject)
        {
            if (jsonObject != null)
            {
                // If the JSON has no update member, a new default item is used. Otherwise the
                // controller builds the item, with this result passed as its owner.
                update = ((dynamic)jsonObject).update == null ? new IImplementation() : controller.GetObject<IImplementation>(this, ((dynamic)jsonObject).update);
                // The remove member goes to the controller even when it is absent.
                remove = controller.CreateVariantList<IImplementation>(this, ((dynamic)jsonObject).remove);
                // A missing message falls back to GetDefaultValue, which returns null because
                // string is not a value type.
                message = ((dynamic)jsonObject).message == null ? (string)this.GetDefaultValue("message") : ((dynamic)jsonObject).message;
                error = ((dynamic)jsonObject).error == null ? (string)this.GetDefaultValue("error") : ((dynamic)jsonObject).error;
            }
            else
                InitializeComponent();
        }
        #endregion
        #region InitializeComponent
        private void InitializeComponent()
        {
            update = new IImplementation();
            @remove = new VariantListCollection<IImplementation>();
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Finds the default by reflection on the named public property. A value type such as int
        /// gives its zero instance. A reference type gives null. The name must match a public
        /// property, or GetProperty returns null and the next line throws.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            Type propType = this.GetType().GetProperty(propName).PropertyType;
            if (propType.IsValueType)
            {
                return Activator.CreateInstance(propType);
            }
            return null;
        }
        #endregion
        #region Public Enum
        #endregion
        #region Public Properties
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "update")]
        public IImplementation update { get; set; }
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "remove")]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public VariantListCollection<IImplementation> @remove { get; set; }
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "message")]
        public string message { get; set; }
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "error")]
        public string error { get; set; }
        #endregion
        #region Protected/Internal/Obsolete Properties
        #endregion
        #region Public Events
        #endregion
        #region Public Methods
        #endregion
        #region Protected/Internal/Obsolete Methods
        #endregion
    }
}
