/*
 * Models one node of a category tree that can be built from a JSON object, with child nodes held
 * in a typed list of the same class. The JSON constructor copies each scalar field from the
 * matching key. When a key is absent, it falls back to the default of the property's declared type
 * through GetDefaultValue. Child items are created by the supplied controller with this node
 * passed as owner. The parameterless constructor and a null JSON object both yield a node whose
 * only set member is an empty child list.
 */
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.Categories
{
    [Deployment.Component(0)]
    public class CategoryItem
    {
        /// <summary>
        /// Property names stay lower case so they match the JSON keys read in the constructor;
        /// renaming one breaks both that lookup and GetDefaultValue.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "name")]
        public string name { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "id")]
        public int id { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "description")]
        public string description { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "child")]
        public int childCount { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "selected")]
        public bool selected { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "items")]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public VariantListCollection<CategoryItem> items { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "path")]
        public string path { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ex")]
        public string ex { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ellipsed")]
        public string ellipsed { get; set; }

        public CategoryItem()
        {
            InitializeComponent();
        }

        public CategoryItem(ComponentController controller, dynamic parent, JObject jsonObject)
        {
            if (null != jsonObject)
            {
                // When a key is absent, the fallback is typed by reflection, so name becomes null
                // while id below becomes 0; the explicit cast converts the JSON token to the
                // property type.
                this.name = (string)(((dynamic)jsonObject).name == null ? GetDefaultValue("name") : ((dynamic)jsonObject).name);
                this.id = (int)(((dynamic)jsonObject).id == null ? GetDefaultValue("id") : ((dynamic)jsonObject).id);
                this.description = (string)(((dynamic)jsonObject).description == null ? GetDefaultValue("description") : ((dynamic)jsonObject).description);
                this.childCount = (int)(((dynamic)jsonObject).childCount == null ? GetDefaultValue("childCount") : ((dynamic)jsonObject).childCount);
                this.selected = (bool)(((dynamic)jsonObject).selected == null ? GetDefaultValue("selected") : ((dynamic)jsonObject).selected);
                // The raw items token, which may be null, goes to the controller together with
                // this node as owner.
                this.items = controller.CreateVariantList<CategoryItem>(this, ((dynamic)jsonObject).items);

                this.path = (string)(((dynamic)jsonObject).path == null ? GetDefaultValue("path") : ((dynamic)jsonObject).path);
                this.ex = (string)(((dynamic)jsonObject).ex == null ? GetDefaultValue("ex") : ((dynamic)jsonObject).ex);
                this.ellipsed = (string)(((dynamic)jsonObject).ellipsed == null ? GetDefaultValue("ellipsed") : ((dynamic)jsonObject).ellipsed);
            }
            else
            {
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            this.items = new VariantListCollection<CategoryItem>();
        }

        private dynamic GetDefaultValue(string propName)
        {
            // propName must match a public property name exactly; for a value type the
            // parameterless instance is its zero value, so int gives 0 and bool gives false.
            var t = this.GetType().GetProperty(propName).PropertyType;
            if (t.IsValueType)
            {
                return System.Activator.CreateInstance(t);
            }

            return null;
        }
    }
}
