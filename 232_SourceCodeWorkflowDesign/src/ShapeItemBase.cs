using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{
	/// <summary>
	/// Base implmenetation of a container designed to hold custom data.   Currently used
    /// for holding data on shapes in a process.  This is why the inheritence is set to K2Object.
    /// This data can be retrieved with the process or object engine.
	/// </summary>
	public class ShapeItemBase : K2Object
	{
        #region Properties

        /// <summary>
        /// Each character that cannot appear in a display name maps to a readable replacement. Some
        /// become several characters, so the length can change.
        /// </summary>
        private static readonly Dictionary<char, string> _invalidCharReplacements = new Dictionary<char, string>
        {
            {':', " - "},
            {'\\', " - "},
            {'/', " "},
            {'.', " "},
            {'*', " "},
            {'?', " "},
            {'\"', "\'"},
            {'<', "["},
            {'>', "]"},
            {',', " "},
            {'|', "_"},
            {'(', "["},
            {')', "]"}
        };

        internal static string SanitizeDisplayName(string displayName)
        {
            // Null and empty names are returned unchanged.
            if (string.IsNullOrEmpty(displayName))
            {
                return displayName;
            }

            // The builder is sized to the input length. Replacements such as ':' becoming " - "
            // can grow the result past that.
            StringBuilder displayNameBuilder = new StringBuilder(displayName.Length);
            for (int i = 0; i < displayName.Length; i++)
            {
                char ch = displayName[i];
                string replacement;
                // Example: "a:b/c" becomes "a - b c".
                if (_invalidCharReplacements.TryGetValue(ch, out replacement))
                {
                    displayNameBuilder.Append(replacement);
                }
                else
                {
                    displayNameBuilder.Append(ch);
                }
            }
            return displayNameBuilder.ToString();
        }

	    /// <summary>
		/// The System.Guid of the CALRELIO object that was converted to this custom convention item.
		/// </summary>
        public Guid AuthoringObjectId { get; private set; }

		/// <summary>
		/// InternalId of the shape.
		/// </summary>
		public int InternalId { get; set; }

		/// <summary>
		/// A collection for casting strong strings.
		/// </summary>
		public ShapeItemStringCollection QuickReferenceCollection { get; set; }

		/// <summary>
		/// A collection for casting strong strings.
		/// </summary>
		public ShapeItemStringCollection StringCollection { get; set; }

		public bool TitleIsEmpty { get; set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ShapeItemBase"/> class.
		/// </summary>
		public ShapeItemBase()
		{
			// Both collections always exist after construction, so OnLoad can fill them in place.
			QuickReferenceCollection = new ShapeItemStringCollection(this);
			StringCollection = new ShapeItemStringCollection(this);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ShapeItemBase"/> class.
		/// </summary>
		/// <param name="displayName"></param>
		/// <param name="persitableObject"></param>
		/// <param name="internalId"></param>
        public ShapeItemBase(string displayName, PersistableObject persitableObject, int internalId)
            : this()
        {
			InternalId = internalId;
			if (!String.IsNullOrEmpty(displayName))
            {
                // Names are cleaned before they are stored. A null or empty name leaves the base's
                // DisplayName as it was.
                this.DisplayName = SanitizeDisplayName(displayName);
            }
			// persitableObject must not be null. Its Guid becomes both the authoring id and the
			// Name, so the two always match for items built this way.
			AuthoringObjectId = persitableObject.Guid;

            this.Name = persitableObject.Guid.ToString();
        }

		#endregion

		#region PersistableObject

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// An empty Guid is not saved and loads back as Guid.Empty.
			if (AuthoringObjectId != Guid.Empty)
				content.SetProperty("AuthoringObjectId", AuthoringObjectId);

			// Only positive ids are saved. Zero or a negative id loads back as 0.
			if (InternalId > 0)
				content.SetProperty("InternalId", InternalId);

			if (QuickReferenceCollection != null)
				content.SetListProperty("QuickReferenceCollection", QuickReferenceCollection);

			if (StringCollection != null)
				content.SetListProperty("StringCollection", StringCollection);

			// Saved only when true, so a missing key means false.
			if (TitleIsEmpty)
				content.SetProperty("TitleIsEmpty", TitleIsEmpty);
        }

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty("AuthoringObjectId"))
				AuthoringObjectId = content.GetPropertyAsGuid("AuthoringObjectId");

			if (content.HasProperty("InternalId"))
				InternalId = content.GetPropertyAsInteger("InternalId");

			// The stored lists are loaded into the collections the constructor created.
			if (content.HasProperty("QuickReferenceCollection"))
				content.GetListProperty("QuickReferenceCollection", QuickReferenceCollection);

			if (content.HasProperty("StringCollection"))
				content.GetListProperty("StringCollection", StringCollection);

			if (content.HasProperty("TitleIsEmpty"))
				TitleIsEmpty = content.GetPropertyAsBoolean("TitleIsEmpty");
		}

		protected sealed override System.Collections.IEnumerable ContainedList
		{
			// Sealed so that subclasses expose no contained list. Child items are saved only
			// through the explicit list properties.
			get { return null; }
		}

		#endregion
	}
}
