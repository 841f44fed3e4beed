/*
 * Configuration collection of category entries, plus boolean and numeric switches stored as
 * attributes on the same element. Entries are created and keyed through the two overrides.
 * ShouldInclude answers membership queries from a case-insensitive set that is built lazily and
 * shared across callers through a volatile field.
 */
#region Imports

using System.Collections.Generic;
using System.Configuration;

#endregion

namespace SourceCode.Forms.Controls.Web.ControlPack.Service.Configuration
{
	public class InclusionConfigurationElementCollection : ConfigurationElementCollection
	{
		#region Fields (1) 

		// Cache the hash for lookpus
		private volatile HashSet<string> _cache;

		#endregion

		#region Properties (7) 

		[ConfigurationProperty("hiddenFields", DefaultValue = false)]
		public bool HiddenFields
		{
			get { return (bool)base["hiddenFields"]; }
			set { base["hiddenFields"] = value; }
		}

		[ConfigurationProperty("processDataFields", DefaultValue = false)]
		public bool ProcessDataFields
		{
			get { return (bool)base["processDataFields"]; }
			set { base["processDataFields"] = value; }
		}

		[ConfigurationProperty("processXmlFields", DefaultValue = false)]
		public bool ProcessXmlFields
		{
			get { return (bool)base["processXmlFields"]; }
			set { base["processXmlFields"] = value; }
		}

		[ConfigurationProperty("activityDataFields", DefaultValue = false)]
		public bool ActivityDataFields
		{
			get { return (bool)base["activityDataFields"]; }
			set { base["activityDataFields"] = value; }
		}

		[ConfigurationProperty("activityXmlFields", DefaultValue = false)]
		public bool ActivityXmlFields
		{
			get { return (bool)base["activityXmlFields"]; }
			set { base["activityXmlFields"] = value; }
		}

		[ConfigurationProperty("maxWorklistItems", DefaultValue = 0)]
		public int MaxWorklistItems
		{
			get { return (int)base["maxWorklistItems"]; }
			set { base["maxWorklistItems"] = value; }
		}

		[ConfigurationProperty("userExtendedProperties", DefaultValue = false)]
		public bool UserExtendedProperties
		{
			get { return (bool)base["userExtendedProperties"]; }
			set { base["userExtendedProperties"] = value; }
		}

		#endregion

		#region Construction (1) 

		public InclusionConfigurationElementCollection()
		{
			// Config markup therefore uses <include category="..."/> to add an entry and <exclude
			// category="..."/> to remove an entry keyed by the same category.
			AddElementName = "include";
			RemoveElementName = "exclude";
		}

		#endregion

		#region Protected Methods (2) 

		protected override ConfigurationElement CreateNewElement()
		{
			return new InclusionConfigurationElement();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			return ((InclusionConfigurationElement)element).Category;
		}

		#endregion

		#region Public Methods (1) 

		public bool ShouldInclude(string category)
		{
			// An empty collection means no filtering, so every category passes, including null.
			if (Count == 0)
				return true; // not configured, include all

			// Reading the field once into a local means a caller sees either no set or a fully
			// built one. Two threads racing here may each build a set; the last write wins, and
			// both sets have the same contents.
			HashSet<string> cache = _cache;
			if (cache == null)
			{
				cache = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
				foreach (InclusionConfigurationElement e in this)
					cache.Add(e.Category);
				_cache = cache;
			}

			// Matching ignores case, so an entry "Sales" accepts "SALES". The set holds the
			// entries present when it was first built.
			return cache.Contains(category);
		}

		#endregion
	}
}
