#region Namespaces.

using System.Collections.Generic;
using System.Configuration;

#endregion

namespace SourceCode.Services.Configuration
{
	/// <summary>
	/// Entries are written as &lt;include category="..."/&gt; and &lt;exclude category="..."/&gt;.
	/// The flag attributes sit on the collection element itself.
	/// </summary>
	public class InclusionConfigurationElementCollection : ConfigurationElementCollection
	{
		#region Instance Fields.

		private volatile HashSet<string> _cache;

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets a value indicating whether [hidden fields].
		/// </summary>
		/// <value><c>true</c> if [hidden fields]; otherwise, <c>false</c>.</value>
		[ConfigurationProperty("hiddenFields", DefaultValue = false)]
		public bool HiddenFields
		{
			get { return (bool)this["hiddenFields"]; }
			set { this["hiddenFields"] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [process data fields].
		/// </summary>
		/// <value><c>true</c> if [process data fields]; otherwise, <c>false</c>.</value>
		[ConfigurationProperty("processDataFields", DefaultValue = false)]
		public bool ProcessDataFields
		{
			get { return (bool)this["processDataFields"]; }
			set { this["processDataFields"] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [process XML fields].
		/// </summary>
		/// <value><c>true</c> if [process XML fields]; otherwise, <c>false</c>.</value>
		[ConfigurationProperty("processXmlFields", DefaultValue = false)]
		public bool ProcessXmlFields
		{
			get { return (bool)this["processXmlFields"]; }
			set { this["processXmlFields"] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [activity data fields].
		/// </summary>
		/// <value><c>true</c> if [activity data fields]; otherwise, <c>false</c>.</value>
		[ConfigurationProperty("activityDataFields", DefaultValue = false)]
		public bool ActivityDataFields
		{
			get { return (bool)this["activityDataFields"]; }
			set { this["activityDataFields"] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [activity XML fields].
		/// </summary>
		/// <value><c>true</c> if [activity XML fields]; otherwise, <c>false</c>.</value>
		[ConfigurationProperty("activityXmlFields", DefaultValue = false)]
		public bool ActivityXmlFields
		{
			get { return (bool)this["activityXmlFields"]; }
			set { this["activityXmlFields"] = value; }
		}

		/// <summary>
		/// Gets or sets the max worklist items.
		/// </summary>
		/// <value>The max worklist items.</value>
		[ConfigurationProperty("maxWorklistItems", DefaultValue = 0)]
		public int MaxWorklistItems
		{
			// Stored as given; any meaning of 0 is left to the code that reads it.
			get { return (int)this["maxWorklistItems"]; }
			set { this["maxWorklistItems"] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [user extended properties].
		/// </summary>
		/// <value><c>true</c> if [user extended properties]; otherwise, <c>false</c>.</value>
		[ConfigurationProperty("userExtendedProperties", DefaultValue = false)]
		public bool UserExtendedProperties
		{
			get { return (bool)this["userExtendedProperties"]; }
			set { this["userExtendedProperties"] = value; }
		}

		#endregion

		#region ConfigurationElementCollection members

		/// <summary>
		/// When overridden in a derived class, creates a new <see cref="T:System.Configuration.ConfigurationElement"/>.
		/// </summary>
		/// <returns>A new <see cref="T:System.Configuration.ConfigurationElement"/>.</returns>
		protected override ConfigurationElement CreateNewElement()
		{
			return new InclusionConfigurationElement();
		}

		/// <summary>
		/// Gets the element key for a specified configuration element when overridden in a derived class.
		/// </summary>
		/// <param name="element">The <see cref="T:System.Configuration.ConfigurationElement"/> to return the key for. </param>
		/// <returns>
		/// An <see cref="T:System.Object"/> that acts as the key for the specified <see cref="T:System.Configuration.ConfigurationElement"/>.
		/// </returns>
		protected override object GetElementKey(ConfigurationElement element)
		{
			return ((InclusionConfigurationElement)element).Category;
		}

		#endregion

		public InclusionConfigurationElementCollection()
		{
			// Replaces the standard add/remove element names. Config files must use include and
			// exclude.
			this.AddElementName = "include";
			this.RemoveElementName = "exclude";
		}

		/// <summary>
		/// Determines whether the specified category should be included.
		/// </summary>
		/// <param name="category">The category.</param>
		/// <returns>
		///   <c>true</c> if the specified category should be included; otherwise, <c>false</c>.
		/// </returns>
		public bool ShouldInclude(string category)
		{
			// No include entries means no filtering, so every category is allowed.
			if (this.Count == 0) return true;

			// Built once, on first use, from the entries present at that moment. Later changes to
			// the collection are not seen by this method.
			HashSet<string> cache = _cache;
			if (cache == null)
			{
				// Case-insensitive, so "Users" and "users" count as the same category.
				cache = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
				foreach (InclusionConfigurationElement element in this)
				{
					cache.Add(element.Category);
				}
				_cache = cache;
			}
			
			return cache.Contains(category);
		}
	}
}
