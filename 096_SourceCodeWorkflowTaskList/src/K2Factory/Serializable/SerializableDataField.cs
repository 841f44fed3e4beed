/*
 * One named value of a workflow item with its metadata text and an optional XSLT string, in a form
 * the XML serializer can store. Value is typed object, so it accepts any type; the three-argument
 * constructor leaves XSLT null.
 */
using System;

namespace SourceCode.Workflow.TaskList.K2Factory.Serializable
{
    [Serializable()]
	public class SerializableDataField
	{
		string mMetaData;
		string mName;
		object mValue;
		string mXSLT;

        /// <summary>
        /// Needed by the XML serializer when reading fields back.
        /// </summary>
        public SerializableDataField()
        {
        }

		public SerializableDataField(string pName, object pValue, string pMetaData)
		{
			this.mName = pName;
			this.mValue = pValue;
			this.mMetaData = pMetaData;
		}

		public SerializableDataField(string pName, object pValue, string pMetaData, string pXSLT)
		{
			this.mName = pName;
			this.mValue = pValue;
			this.mMetaData = pMetaData;
			this.mXSLT = pXSLT;
		}

		public object Value
		{
			get
			{
				return this.mValue;
			}
			set
			{
				this.mValue = value;
			}
		}

		public string Name
		{
			get
			{
				return this.mName;
			}
			set
			{
				this.mName = value;
			}
		}

		public string MetaData
		{
			get
			{
				return this.mMetaData;
			}
			set
			{
				this.mMetaData = value;
			}
		}

		public string XSLT
		{
			get
			{
				return this.mXSLT;
			}
			set
			{
				this.mXSLT = value;
			}
		}
	}
}
