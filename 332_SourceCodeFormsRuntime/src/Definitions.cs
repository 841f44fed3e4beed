/*
 * Gathers views, forms and style profiles under one root and reads and writes them as a
 * SourceCode.Forms XML document. The properties create each collection on first access. ReadXml
 * assigns a fresh collection only for each section present in the input, so a section missing from
 * the XML keeps what it held before. ToXml writes the root element with a Version attribute and
 * calls WriteXml for the ID and the non-empty sections; FromXml finds that root and hands it to
 * ReadXml.
 */
namespace SourceCode.Forms.Runtime
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Text;
	using System.Xml;

	internal class Definitions
	{
		#region Declarations

		private ViewCollection _views;
		private FormCollection _forms;
		private StyleProfileCollection _styleProfiles;

		#endregion Declarations

		#region Properties

		internal Guid Guid { get; private set; }

		/// <summary>
		/// Built lazily, so the getter never returns null; WriteXml reads the field directly, which
		/// means a collection nobody has touched is not created just to be written.
		/// </summary>
		internal ViewCollection Views
		{
			get
			{
				if (_views is null)
				{
					_views = new ViewCollection();
				}

				return _views;
			}
		}

		internal FormCollection Forms
		{
			get
			{
				if (_forms is null)
				{
					_forms = new FormCollection();
				}

				return _forms;
			}
		}

		internal StyleProfileCollection StyleProfiles
		{
			get
			{
				if (_styleProfiles is null)
				{
					_styleProfiles = new StyleProfileCollection();
				}

				return _styleProfiles;
			}
		}

		#endregion Properties

		#region Methods

		#region Batch Update Methods

		internal void Add(View view)
		{
			if (view is null)
			{
				throw new ArgumentNullException(nameof(view));
			}

			Views.Add(view);
		}

		internal void Add(Form form)
		{
			if (form is null)
			{
				throw new ArgumentNullException(nameof(form));
			}

			Forms.Add(form);
		}

		internal void Add(StyleProfile styleProfile)
		{
			if (styleProfile is null)
			{
				throw new ArgumentNullException(nameof(styleProfile));
			}

			StyleProfiles.Add(styleProfile);
		}

		/// <summary>
		/// Items are added one at a time, so a null item throws after the earlier items have
		/// already been added.
		/// </summary>
		internal void AddRange(IEnumerable<View> views)
		{
			if (views is null)
			{
				throw new ArgumentNullException(nameof(views));
			}

			foreach (View view in views)
			{
				Add(view);
			}
		}

		internal void AddRange(IEnumerable<Form> forms)
		{
			if (forms is null)
			{
				throw new ArgumentNullException(nameof(forms));
			}

			foreach (Form form in forms)
			{
				Add(form);
			}
		}

		internal void AddRange(IEnumerable<StyleProfile> styleProfiles)
		{
			if (styleProfiles is null)
			{
				throw new ArgumentNullException(nameof(styleProfiles));
			}

			foreach (StyleProfile styleProfile in styleProfiles)
			{
				Add(styleProfile);
			}
		}

		#endregion Batch Update Methods

		internal void Clear()
		{
			// Going through the properties builds any collection that does not exist yet, so Clear
			// also works on a fresh instance.
			Views.Clear();
			Forms.Clear();
			StyleProfiles.Clear();
		}

		#region Serialization Methods

		public void FromXml(string xml)
		{
			if (xml is null)
			{
				throw new ArgumentNullException(nameof(xml));
			}

			using (StringReader xmlReader = new StringReader(xml))
			{
				using (XmlReader reader = XmlHelper.CreateXmlReader(xmlReader))
				{
					// The first test passes when the reader already sits on the root. Otherwise
					// ReadToFollowing searches for the root, and if there is none, nothing is read
					// and the current contents stay.
					if (string.Equals(reader.Name, "SourceCode.Forms") || reader.ReadToFollowing("SourceCode.Forms"))
					{
						ReadXml(reader);
					}
				}
			}
		}

		public string ToXml()
		{
			StringBuilder sb = new StringBuilder();

			using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
			{
				writer.WriteStartElement("SourceCode.Forms");
				// The "0.#" format keeps at most one decimal place: a version of 5.0 is written as
				// "5" and 5.12 as "5.1". The decimal separator follows the current culture.
				writer.WriteAttributeString("Version", Global.VERSION.ToString(format: "0.#", provider: CultureInfo.CurrentCulture));

				WriteXml(writer);

				writer.WriteEndElement();
			}

			return sb.ToString();
		}

		#endregion Serialization Methods

		#region Xml Methods

		internal void ReadXml(XmlReader reader)
		{
			if (reader is null)
			{
				throw new ArgumentNullException(nameof(reader));
			}

			// Load Attributes
			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();

				do
				{
					switch (reader.Name)
					{
						case "ID":
							// The Guid constructor throws FormatException if the ID attribute is
							// malformed.
							Guid = new Guid(reader.Value);
							break;
					}
				}
				while (reader.MoveToNextAttribute());

				reader.MoveToElement();
			}

			// Load Views, Forms and StyleProfiles
			string name = reader.Name;
			bool isEmptyElement = reader.IsEmptyElement;

			reader.ReadStartElement();

			if (isEmptyElement)
			{
				return;
			}

			// The stored name stops the loop at the root's own end tag; sections may come in any
			// order, and unknown elements are skipped.
			while (reader.NodeType != XmlNodeType.EndElement || reader.Name != name)
			{
				switch (reader.Name)
				{
					case "Forms":
						// Each section replaces its collection with a new one before reading into
						// it.
						_forms = new FormCollection();
						_forms.ReadXml(reader);
						break;

					case "Views":
						_views = new ViewCollection();
						_views.ReadXml(reader);
						break;

					case "StyleProfiles":
						_styleProfiles = new StyleProfileCollection();
						_styleProfiles.ReadXml(reader);
						break;

					default:
						reader.Skip();
						break;
				}
			}

			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (writer is null)
			{
				throw new ArgumentNullException(nameof(writer));
			}

			// Save Attributes
			writer.WriteAttributeString("ID", Guid.ToString());

			// Save Views
			if (_views != null && _views.Count > 0)
			{
				// An empty section writes no element, and on reading back ReadXml then leaves that
				// collection as it was.
				writer.WriteStartElement("Views");

				_views.WriteXml(writer);

				writer.WriteEndElement();
			}

			// Save Forms
			if (_forms != null && _forms.Count > 0)
			{
				writer.WriteStartElement("Forms");

				_forms.WriteXml(writer);

				writer.WriteEndElement();
			}

			// Save StyleProfiles
			if (_styleProfiles != null && _styleProfiles.Count > 0)
			{
				writer.WriteStartElement("StyleProfiles");

				_styleProfiles.WriteXml(writer);

				writer.WriteEndElement();
			}
		}

		#endregion Xml Methods

		#endregion Methods
	}
}
