/*
 * One condition of a filter: a field name, a comparison, a logical joiner, a value, an int type
 * and a counter, kept as plain data that the criteria list serializes to XML.
 */
using System;
using System.Web;
using System.Xml.Serialization;

namespace SourceCode.Workflow.TaskList.K2Factory.Serializable
{
    [Serializable()]
	public class SerializableFilterCriteriaItem
	{
		
		private string field;
		private string compare;
		private string logical;
        private object fieldValue;
        private int counter;
        private int type;

        public string Field
        {
            get { return field; }
            set { field = value; }
        }
        
        public string Compare
        {
            get { return compare; }
            set { compare = value; }
        }
        
        public string Logical
        {
            get { return logical; }
            set { logical = value; }
        }
        
        /// <summary>
        /// Typed object, so the XML serializer must recognise the runtime type of whatever is
        /// stored here when the criteria are written.
        /// </summary>
        public object FieldValue
        {
            get { return fieldValue; }
            set { fieldValue = value; }
        }
        
        public int Counter
        {
            get { return counter; }
            set { counter = value; }
        }
        
        public int Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Required by the XML serializer when reading criteria back.
        /// </summary>
        public SerializableFilterCriteriaItem()
        {
        }

		/// <summary>
		/// Sets all six values as given; nothing is checked or converted.
		/// </summary>
		public SerializableFilterCriteriaItem(int pCounter, string pField, string pCompare, string pLogical, object pFieldValue, int pType)
		{
			counter = pCounter;
			field = pField;
			compare = pCompare;
			logical = pLogical;
			fieldValue = pFieldValue;
			type = pType;
		}
	}
}
