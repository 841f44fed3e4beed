using System.Xml;

using SourceCode.Serialization;

namespace SourceCode.Forms.Client.Styling
{
	/// <summary>
	/// The borders of a style, for all sides and for each side.
	/// </summary>
	public sealed class Borders : BoxSides<Border>
	{
		internal Borders()
		{
		}

		internal override Border LoadSide(ArchiveX ax)
		{
			var border = new Border();
			border.Load(ax);
			return border;
		}

		internal override void SaveSide(ArchiveX ax, Border side)
		{
			side.Save(ax);
		}

		internal override Border ReadSide(XmlReader reader)
		{
			var border = new Border();
			border.ReadXml(reader);
			return border;
		}

		internal override void WriteSide(XmlWriter writer, string name, Border side)
		{
			writer.WriteStartElement(name);
			side.WriteXml(writer);
			writer.WriteEndElement();
		}

		internal override bool IsEmpty(Border side)
		{
			return Border.IsNullOrEmpty(side);
		}

		/// <summary>
		/// A new border merged from the two, where either is set.
		/// </summary>
		internal override Border MergeSide(Border defaultSide, Border customSide)
		{
			if (Border.IsNullOrEmpty(defaultSide) && Border.IsNullOrEmpty(customSide))
				return null;

			var border = new Border();
			border.MergeStyles(defaultSide, customSide);
			return border;
		}
	}
}
