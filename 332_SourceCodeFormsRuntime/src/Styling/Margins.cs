/*
 * Holds margin widths as up to five optional Unit values (an overall default plus the four sides)
 * and moves them through a binary archive, XML, and a merge. A null side means it is not set. Save
 * and Load put a presence flag before each Unit, in the order default, left, right, top, bottom.
 * XML uses named child elements, which the reader accepts in any order. MergeStyles layers a
 * custom set over a default set, one side at a time.
 */
using System;
using System.Xml;

namespace SourceCode.Forms.Runtime.Styling
{
	internal sealed class Margins
	{
		private Unit _default = null;
		private Unit _left = null;
		private Unit _right = null;
		private Unit _top = null;
		private Unit _bottom = null;

		internal Margins()
		{
		}

		public Unit Default
		{
			get { return this._default; }
		}

		public Unit Left
		{
			get { return this._left; }
		}

		public Unit Right
		{
			get { return this._right; }
		}

		public Unit Top
		{
			get { return this._top; }
		}

		public Unit Bottom
		{
			get { return this._bottom; }
		}

		/// <summary>
		/// An instance counts as empty when it is null or when Unit.IsNullOrEmpty holds for all
		/// five sides.
		/// </summary>
		internal static Boolean IsNullOrEmpty(Margins margins)
		{
			if (margins == null)
				return true;

			return
				Unit.IsNullOrEmpty(margins.Default) &&
				Unit.IsNullOrEmpty(margins.Bottom) &&
				Unit.IsNullOrEmpty(margins.Top) &&
				Unit.IsNullOrEmpty(margins.Left) &&
				Unit.IsNullOrEmpty(margins.Right);
		}

		/// <summary>
		/// Each side is a flag followed, if true, by the Unit's own data. The order must match
		/// Save, or every later side is misread. A false flag resets the side to null, so Load
		/// replaces all earlier state.
		/// </summary>
		internal void Load(SourceCode.Serialization.ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			if (ax.GetBool())
			{
				this._default = new Unit();
				this._default.Load(ax);
			}
			else
				this._default = null;

			if (ax.GetBool())
			{
				this._left = new Unit();
				this._left.Load(ax);
			}
			else
				this._left = null;

			if (ax.GetBool())
			{
				this._right = new Unit();
				this._right.Load(ax);
			}
			else
				this._right = null;

			if (ax.GetBool())
			{
				this._top = new Unit();
				this._top.Load(ax);
			}
			else
				this._top = null;

			if (ax.GetBool())
			{
				this._bottom = new Unit();
				this._bottom.Load(ax);
			}
			else
				this._bottom = null;
		}

		internal void Save(SourceCode.Serialization.ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			if (this._default == null)
				ax.AddBool(false);
			else
			{
				ax.AddBool(true);
				this._default.Save(ax);
			}

			if (this._left == null)
				ax.AddBool(false);
			else
			{
				ax.AddBool(true);
				this._left.Save(ax);
			}

			if (this._right == null)
				ax.AddBool(false);
			else
			{
				ax.AddBool(true);
				this._right.Save(ax);
			}

			if (this._top == null)
				ax.AddBool(false);
			else
			{
				ax.AddBool(true);
				this._top.Save(ax);
			}

			if (this._bottom == null)
				ax.AddBool(false);
			else
			{
				ax.AddBool(true);
				this._bottom.Save(ax);
			}
		}

		internal void ReadXml(XmlReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			String nodeName = reader.Name;
			Boolean isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();

			if (isEmpty)
				return;

			while (reader.NodeType != XmlNodeType.EndElement || reader.Name != nodeName)
			{
				switch (reader.Name)
				{
					case "Default":
						// Each side is parsed from the element text by the Unit string
						// constructor. If an element repeats, the later one overwrites the
						// earlier.
						this._default = new Unit(reader.ReadElementString());
						break;
					case "Top":
						this._top = new Unit(reader.ReadElementString());
						break;
					case "Bottom":
						this._bottom = new Unit(reader.ReadElementString());
						break;
					case "Left":
						this._left = new Unit(reader.ReadElementString());
						break;
					case "Right":
						this._right = new Unit(reader.ReadElementString());
						break;
					// Unknown children are skipped so the loop can reach the closing tag.
					default:
						reader.Skip();
						break;
				}
			}

			reader.ReadEndElement();
		}

		/// <summary>
		/// Writes child elements only, in the order default, top, bottom, left, right; the caller
		/// supplies the enclosing element. Each Unit is written through ToString, and ReadXml
		/// parses it back with the string constructor.
		/// </summary>
		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			
			if (this._default != null)
				writer.WriteElementString("Default", this._default.ToString());

			if (this._top != null)
				writer.WriteElementString("Top", this._top.ToString());

			if (this._bottom != null)
				writer.WriteElementString("Bottom", this._bottom.ToString());

			if (this._left != null)
				writer.WriteElementString("Left", this._left.ToString());

			if (this._right != null)
				writer.WriteElementString("Right", this._right.ToString());
		}

		/// <summary>
		/// For each side, a non-empty custom Unit wins, then a non-empty default, otherwise the
		/// current value stays. The chosen Unit object is assigned, not copied, so this instance
		/// then shares it with the source. Example: if custom Left is empty and default Left is
		/// set, Left takes the default's Unit.
		/// </summary>
		internal void MergeStyles(Margins defaultMargin, Margins customMargin)
		{
			if (customMargin != null && !Unit.IsNullOrEmpty(customMargin.Bottom))
				this._bottom = customMargin.Bottom;
			else if (defaultMargin != null && !Unit.IsNullOrEmpty(defaultMargin.Bottom))
				this._bottom = defaultMargin.Bottom;

			if (customMargin != null && !Unit.IsNullOrEmpty(customMargin.Default))
				this._default = customMargin.Default;
			else if (defaultMargin != null && !Unit.IsNullOrEmpty(defaultMargin.Default))
				this._default = defaultMargin.Default;

			if (customMargin != null && !Unit.IsNullOrEmpty(customMargin.Left))
				this._left = customMargin.Left;
			else if (defaultMargin != null && !Unit.IsNullOrEmpty(defaultMargin.Left))
				this._left = defaultMargin.Left;
			
			if (customMargin != null && !Unit.IsNullOrEmpty(customMargin.Right))
				this._right = customMargin.Right;
			else if (defaultMargin != null && !Unit.IsNullOrEmpty(defaultMargin.Right))
				this._right = defaultMargin.Right;

			if (customMargin != null && !Unit.IsNullOrEmpty(customMargin.Top))
				this._top = customMargin.Top;
			else if (defaultMargin != null && !Unit.IsNullOrEmpty(defaultMargin.Top))
				this._top = defaultMargin.Top;
		}
	}
}
