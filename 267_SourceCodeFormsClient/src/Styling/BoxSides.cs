using System;
using System.Xml;

using SourceCode.Serialization;

namespace SourceCode.Forms.Client.Styling
{
	/// <summary>
	/// A value for all sides (Default) and one for each side of a box, any of them unset (null).
	/// In the archive each is a presence flag and the value, in the order Default, Left, Right,
	/// Top, Bottom; in XML each is a child element named after its side.
	/// </summary>
	public abstract class BoxSides<T> where T : class
	{
		private static readonly string[] Names = { "Default", "Left", "Right", "Top", "Bottom" };
		private static readonly int[] XmlOrder = { 0, 3, 4, 1, 2 };

		private readonly T[] _sides = new T[5];

		internal BoxSides()
		{
		}

		public T Default { get { return _sides[0]; } }

		public T Left { get { return _sides[1]; } }

		public T Right { get { return _sides[2]; } }

		public T Top { get { return _sides[3]; } }

		public T Bottom { get { return _sides[4]; } }

		internal abstract T LoadSide(ArchiveX ax);

		internal abstract void SaveSide(ArchiveX ax, T side);

		internal abstract T ReadSide(XmlReader reader);

		internal abstract void WriteSide(XmlWriter writer, string name, T side);

		internal abstract bool IsEmpty(T side);

		/// <summary>
		/// The merged value of one side, or null where neither side is set.
		/// </summary>
		internal abstract T MergeSide(T defaultSide, T customSide);

		internal static bool IsNullOrEmpty(BoxSides<T> sides)
		{
			return sides == null || Array.TrueForAll(sides._sides, sides.IsEmpty);
		}

		internal void Load(ArchiveX ax)
		{
			if (ax == null) throw new ArgumentNullException("ax");

			for (int i = 0; i < _sides.Length; i++)
				_sides[i] = ax.GetBool() ? LoadSide(ax) : null;
		}

		internal void Save(ArchiveX ax)
		{
			if (ax == null) throw new ArgumentNullException("ax");

			foreach (T side in _sides)
			{
				ax.AddBool(side != null);
				if (side != null)
					SaveSide(ax, side);
			}
		}

		internal void ReadXml(XmlReader reader)
		{
			if (reader == null) throw new ArgumentNullException("reader");

			string name = reader.Name;
			bool isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (isEmpty) return;

			while (reader.NodeType != XmlNodeType.EndElement || reader.Name != name)
			{
				int index = Array.IndexOf(Names, reader.Name);
				if (index < 0)
					reader.Skip();
				else
					_sides[index] = ReadSide(reader);
			}

			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null) throw new ArgumentNullException("writer");

			foreach (int index in XmlOrder)
			{
				if (_sides[index] != null)
					WriteSide(writer, Names[index], _sides[index]);
			}
		}

		/// <summary>
		/// Each side takes the merge of the default's and the custom's; a side neither sets keeps
		/// its value.
		/// </summary>
		internal void MergeStyles(BoxSides<T> defaultSides, BoxSides<T> customSides)
		{
			for (int i = 0; i < _sides.Length; i++)
			{
				T merged = MergeSide(defaultSides == null ? null : defaultSides._sides[i], customSides == null ? null : customSides._sides[i]);
				if (merged != null)
					_sides[i] = merged;
			}
		}
	}
}
