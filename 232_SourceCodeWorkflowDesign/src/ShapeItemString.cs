/*
 * A K2Object holding a string value with an optional unique identifier. Both are persisted as
 * optional keys, and the object reports no contained child list.
 */
using System.Collections.Generic;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{
    public class ShapeItemString : K2Object
	{
        public string UniqueIdentifier { get; set; }

        public string Value { get; set; }

		public ShapeItemString() : base() { }
        public ShapeItemString(string value) : this() { Value = value; }
        public ShapeItemString(string uniqueIdentifier, string value)
            : this()
        {
            this.UniqueIdentifier = uniqueIdentifier;
            this.Value = value;
        }

		#region PersistableObject

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// Null and empty are treated alike, so an empty identifier or value reloads as null.
			if (!string.IsNullOrEmpty(UniqueIdentifier))
				content.SetProperty("UniqueIdentifier", UniqueIdentifier);

            if (!string.IsNullOrEmpty(Value))
                content.SetProperty("Value", Value);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Read in the reverse order of saving; each key is checked on its own, so either may
            // be absent.
            if (content.HasProperty("Value"))
                Value = content.GetPropertyAsString("Value");

            if (content.HasProperty("UniqueIdentifier"))
                UniqueIdentifier = content.GetPropertyAsString("UniqueIdentifier");
        }

		/// <summary>
		/// Sealed so that subclasses cannot supply a child list of their own.
		/// </summary>
		protected sealed override System.Collections.IEnumerable ContainedList
		{
            get { return null; }
		}

		#endregion
	}
}
