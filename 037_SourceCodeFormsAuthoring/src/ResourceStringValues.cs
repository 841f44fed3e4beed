/*
 * Maps culture names to the resource strings for a single string name.
 */
using SourceCode.Framework;

namespace SourceCode.Forms.Authoring
{
	public class ResourceStringValues : PersistableObjectDictionary<ResourceString>
	{
		private string _name;

		public ResourceStringValues(BaseObject parent, string name)
		{
			_name = name;
		}

		public string Name
		{
			get { return _name; }
		}

		public string this[string culture]
		{
			get
			{
				if (!ContainsKey(culture))
					return null;
				return base[culture].Value;
			}
			set
			{
				// A missing culture gets a new ResourceString with this name; an existing one has
				// its value replaced.
				if (!ContainsKey(culture))
					Add(culture, new ResourceString(culture, _name, value));
				else
					base[culture].Value = value;
			}
		}
	}
}
