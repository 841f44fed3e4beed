using System;
using System.Collections.Generic;
using SourceCode.K2UMI;

namespace SQLUM
{
	/// <summary>
	/// A group of the CustomUM tables, with its name and description also kept as properties.
	/// </summary>
	public class K2Group : IK2Group2
	{
		string mName;
		string mDescription;
		Dictionary<string, object> mProperties = new Dictionary<string, object>();

		public K2Group()
		{
		}

		public K2Group(string Name, string Description)
		{
			mName = Name;
			mDescription = Description;
			mProperties.Add("Name", Name);
			mProperties.Add("Description", Description);
		}

		public string Name
		{
			get { return mName; }
			set { mName = value; }
		}

		public string Description
		{
			get { return mDescription; }
			set { mDescription = value; }
		}

		public IDictionary<string, object> Properties
		{
			get { return mProperties; }
		}
	}
}
