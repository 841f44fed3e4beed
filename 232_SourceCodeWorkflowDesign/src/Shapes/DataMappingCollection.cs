using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using System.Xml.Linq;

namespace SourceCode.Workflow.Design.Shapes
{
    /// <summary>
    ///     Collection of data mappings.
    /// </summary>
    public class DataMappingCollection : PersistableObjectList<DataMapping>
    {
        /// <summary>
        /// Default Contstructor.
        /// </summary>
        /// <param name="parent"></param>
        public DataMappingCollection(DataTransferEventItem parent) : base(parent) { }
        
        /// <summary>
        ///     Converts this types contents into its XML representation.
        /// </summary>
        /// <returns></returns>
        internal K2Field ToK2Field()
        {
            // Builds <mappings><mapping><s/><d/></mapping>...</mappings>; s holds the source's
            // read data and d the destination's write data. An empty list gives just <mappings />.
            XElement mappings = new XElement("mappings");
            foreach (DataMapping map in this)
            {
                // This changes the source field itself, not a copy, so every source is left typed
                // as a single string once the build has run.
                map.Source.ValueType = typeof(string);
                map.Source.IsList = false;

                XElement mapping = new XElement("mapping",
                    new XElement("s", ((SourceCode.Framework.Data.IRuntimeDataProvider)map.Source).GetGetRuntimeData()),
                    new XElement("d", ((SourceCode.Framework.Data.IRuntimeDataProvider)map.Destination).GetSetRuntimeData())
                );
                mappings.Add(mapping);
            }
            // Formatting is turned off so the XML is stored as a single-line string value.
            return new K2Field(new ValueTypePart(mappings.ToString(SaveOptions.DisableFormatting)));
        }

        /// <summary>
        /// Cleans up allocated resources.
        /// </summary>
        /// <param name="disposing">If this method is being called from Dispose, then whatever its currently doing can be impacted safely.  If this is false, then we're in the finalizer.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The list owns its mappings and disposes each one before the base cleanup runs.
                foreach (DataMapping map in this)
                {
                    map?.Dispose();
                }
            }

            base.Dispose(disposing);
        }
    }
}
