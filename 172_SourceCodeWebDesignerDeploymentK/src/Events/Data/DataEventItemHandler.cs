using System;
using System.Collections.Generic;
using SourceCode.Workflow.Design.Shapes;
using SourceCode.Workflow.Authoring;

namespace SourceCode.WebDesigner.Deployment.K2Process.Events.Data
{
    public class DataEventItemHandler
    {
        /// <summary>
        /// This will be hook into the Create the data (mapping) during Deploy
        /// </summary>
        /// <param name="mappingSourceDestinationDictionary"></param>
        /// <returns></returns>
        public DataTransferEventItem BuildDataEventItem(Dictionary<K2Field, K2Field> mappingSourceDestinationDictionary)
        {
            DataTransferEventItem dataEventItem = new DataTransferEventItem();
            if (mappingSourceDestinationDictionary.Count > 0)
            {
                foreach (KeyValuePair<K2Field, K2Field> mapping in mappingSourceDestinationDictionary)
                {
                    dataEventItem.Mappings.Add(this.BuildMapping(mapping.Key, mapping.Value));
                }
            }
            return dataEventItem;
        }

        /// <summary>
        /// Builds a mapping for Data fields (HL style) - Can only source to a simple destination
        /// </summary>
        /// <param name="source">A Var or Field  with no Qualified Field or Xpath expressions.</param>
        /// <param name="destination">A Var or Field  with no Qualified Field or Xpath expressions.</param>
        /// <returns>HL style data mapping object.</returns>
        internal DataMapping BuildMapping(K2Field source, K2Field destination)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (K2Field.IsNullOrEmpty(destination)) throw new ArgumentNullException("destination");

            return new DataMapping() { Source = source, Destination = destination };
        }
    }
}
