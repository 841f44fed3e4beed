using System.Xml;

using SourceCode.Serialization;

namespace SourceCode.Forms.Client.Styling
{
	/// <summary>
	/// Box sides whose values are lengths, written in XML as the css text of each.
	/// </summary>
	public abstract class UnitSides : BoxSides<Unit>
	{
		internal UnitSides()
		{
		}

		internal override Unit LoadSide(ArchiveX ax)
		{
			var unit = new Unit();
			unit.Load(ax);
			return unit;
		}

		internal override void SaveSide(ArchiveX ax, Unit side)
		{
			side.Save(ax);
		}

		internal override Unit ReadSide(XmlReader reader)
		{
			return new Unit(reader.ReadElementString());
		}

		internal override void WriteSide(XmlWriter writer, string name, Unit side)
		{
			writer.WriteElementString(name, side.ToString());
		}

		internal override bool IsEmpty(Unit side)
		{
			return Unit.IsNullOrEmpty(side);
		}

		/// <summary>
		/// The custom length where set, else the default's; the unit itself is shared.
		/// </summary>
		internal override Unit MergeSide(Unit defaultSide, Unit customSide)
		{
			if (!Unit.IsNullOrEmpty(customSide))
				return customSide;
			return Unit.IsNullOrEmpty(defaultSide) ? null : defaultSide;
		}
	}
}
