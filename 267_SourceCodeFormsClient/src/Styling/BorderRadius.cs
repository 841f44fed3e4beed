#pragma warning disable 1591

#if !(NETFX_30 || NETFX_35)
using System;
using System.Globalization;
using System.Linq;
using System.Xml;

using SourceCode.Serialization;

namespace SourceCode.Forms.Client.Styling
{
	/// <summary>
	/// Border radii for a css style entry.
	/// </summary>
	public sealed class BorderRadius
	{
		private Unit _topLeftHorizontal;
		private Unit _topLeftVertical;
		private Unit _topRightHorizontal;
		private Unit _topRightVertical;
		private Unit _bottomLeftHorizontal;
		private Unit _bottomLeftVertical;
		private Unit _bottomRightHorizontal;
		private Unit _bottomRightVertical;

		internal BorderRadius() : base()
		{
		}
		
		internal BorderRadius(string text) : this()
		{
			FromString(text);
		}

		/// <summary>
		/// Gets or sets the value of the border-radius property.
		/// </summary>
		public string Value
		{
			get
			{
				if (All != null)
					return All.ToString();

				return this.ToString();
			}

			set
			{
				if (String.IsNullOrEmpty(value))
				{
					this.All = null;
				}
				else
				{
					try
					{
						Unit[] units = new Unit[8];
						FromString(value);
					}
					catch
					{
						this.All = null;
					}
				}
			}
		}

		/// <summary>
		/// Gets the border radius that applies to all corners of the border.
		/// </summary>
		public Unit All
		{
			get
			{
				if (Top != null && Top == Bottom && Left == Right && Top == Left)
					return this.TopLeftHorizontal;

				return null;
			}
			private set
			{
				this.Top = value;
				this.Bottom = value;
				this.Left = value;
				this.Right = value;
			}
		}

		/// <summary>
		/// Gets the left border radius.
		/// </summary>
		public Unit Left
		{
			get
			{
				if (TopLeft != null && TopLeft == BottomLeft)
					return this.TopLeftVertical;

				return null;
			}
			private set
			{
				this.TopLeft = value;
				this.BottomLeft = value;
			}
		}

		/// <summary>
		/// Gets the right border radius.
		/// </summary>
		public Unit Right
		{
			get
			{
				if (TopRight != null && TopRight == BottomRight)
					return this.TopRightVertical;
				return null;
			}
			private set
			{
				this.TopRight = value;
				this.BottomRight = value;
			}
		}

		/// <summary>
		/// Gets the top border radius.
		/// </summary>
		public Unit Top
		{
			get
			{
				if (TopLeft != null && TopLeft == TopRight)
					return this.TopLeftVertical;

				return null;
			}
			private set
			{
				TopLeft = value;
				TopRight = value;
			}
		}

		/// <summary>
		/// Gets the top-left border radius.
		/// </summary>
		public Unit TopLeft
		{
			get
			{
				if (Object.Equals(TopLeftHorizontal, TopLeftVertical))
					return this.TopLeftVertical;
				return null;
			}
			private set
			{
				TopLeftHorizontal = value;
				TopLeftVertical = value;
			}
		}

		/// <summary>
		/// Gets the top-left border radius for rounded corners that are not square.
		/// </summary>
		public Unit TopLeftHorizontal
		{
			get { return _topLeftHorizontal; }
			private set { _topLeftHorizontal = value; }
		}

		/// <summary>
		/// Gets the top-left border radius for rounded corners that are not square.
		/// </summary>
		public Unit TopLeftVertical
		{
			get { return _topLeftVertical; }
			private set { _topLeftVertical = value; }
		}

		/// <summary>
		/// Gets the top-right border radius.
		/// </summary>
		public Unit TopRight
		{
			get
			{
				if (Object.Equals(TopRightHorizontal, TopRightVertical))
					return this.TopRightVertical;
				return null;
			}
			private set
			{
				TopRightHorizontal = value;
				TopRightVertical = value;
			}
		}

		/// <summary>
		/// Gets the top-right border radius for rounded corners that are not square.
		/// </summary>
		public Unit TopRightHorizontal
		{
			get { return _topRightHorizontal; }
			private set { _topRightHorizontal = value; }
		}

		/// <summary>
		/// Gets the top-right border radius for rounded corners that are not square.
		/// </summary>
		public Unit TopRightVertical
		{
			get { return _topRightVertical; }
			private set { _topRightVertical = value; }
		}

		/// <summary>
		/// Gets the bottom border radius.
		/// </summary>
		public Unit Bottom
		{
			get
			{
				if (BottomLeft != null && BottomLeft == BottomRight)
					return this.BottomLeftVertical;
				return null;
			}
			private set
			{
				BottomLeft = value;
				BottomRight = value;
			}
		}

		/// <summary>
		/// Gets the bottom-left border radius.
		/// </summary>
		public Unit BottomLeft
		{
			get
			{
				if (Object.Equals(BottomLeftHorizontal, BottomLeftVertical))
					return this.BottomLeftVertical;
				return null;
			}
			private set
			{
				BottomLeftHorizontal = value;
				BottomLeftVertical = value;
			}
		}

		/// <summary>
		/// Gets the bottom-left border radius for rounded corners that are not square.
		/// </summary>
		public Unit BottomLeftHorizontal
		{
			get { return _bottomLeftHorizontal; }
			private set { _bottomLeftHorizontal = value; }
		}

		/// <summary>
		/// Gets the bottom-left border radius for rounded corners that are not square.
		/// </summary>
		public Unit BottomLeftVertical
		{
			get { return _bottomLeftVertical; }
			private set { _bottomLeftVertical = value; }
		}

		/// <summary>
		/// Gets the bottom-right border radius.
		/// </summary>
		public Unit BottomRight
		{
			get
			{
				if (Object.Equals(BottomRightHorizontal, BottomRightVertical))
					return this.BottomRightVertical;
				return null;
			}
			private set
			{
				BottomRightHorizontal = value;
				BottomRightVertical = value;
			}
		}

		/// <summary>
		/// Gets the bottom-Right border radius for rounded corners that are not square.
		/// </summary>
		public Unit BottomRightHorizontal
		{
			get { return _bottomRightHorizontal; }
			private set { _bottomRightHorizontal = value; }
		}

		/// <summary>
		/// Gets the bottom-Right border radius for rounded corners that are not square.
		/// </summary>
		public Unit BottomRightVertical
		{
			get { return _bottomRightVertical; }
			private set { _bottomRightVertical = value; }
		}

		#region ArchiveX Serialization

		internal void Load(ArchiveX ax)
		{
			if (ax == null) throw new ArgumentNullException("ax");

			_topLeftHorizontal = LoadArchiveXUnitItem(ax);
			_topLeftVertical = LoadArchiveXUnitItem(ax);
			_topRightHorizontal = LoadArchiveXUnitItem(ax);
			_topRightVertical = LoadArchiveXUnitItem(ax);
			_bottomLeftHorizontal = LoadArchiveXUnitItem(ax);
			_bottomLeftVertical = LoadArchiveXUnitItem(ax);
			_bottomRightHorizontal = LoadArchiveXUnitItem(ax);
			_bottomRightVertical = LoadArchiveXUnitItem(ax);
		}

		private Unit LoadArchiveXUnitItem(ArchiveX ax)
		{
			Unit unit = null;
			bool hasItem = ax.GetBool();
			if (hasItem == true)
			{
				unit = new Unit();
				unit.Load(ax);
			}

			return unit;
		}

		internal void Save(ArchiveX ax)
		{
			if (ax == null) throw new ArgumentNullException("ax");

			SaveArchiveXUnitItem(ax, _topLeftHorizontal);
			SaveArchiveXUnitItem(ax, _topLeftVertical);
			SaveArchiveXUnitItem(ax, _topRightHorizontal);
			SaveArchiveXUnitItem(ax, _topRightVertical);
			SaveArchiveXUnitItem(ax, _bottomLeftHorizontal);
			SaveArchiveXUnitItem(ax, _bottomLeftVertical);
			SaveArchiveXUnitItem(ax, _bottomRightHorizontal);
			SaveArchiveXUnitItem(ax, _bottomRightVertical);
		}

		private void SaveArchiveXUnitItem(ArchiveX ax, Unit unit)
		{
			if (unit != null)
			{
				ax.AddBool(true);
				unit.Save(ax);
			}
			else
			{
				ax.AddBool(false);
			}
		}

		#endregion

		#region Xml Serialization

		internal void ReadXml(XmlReader reader)
		{
			if (reader == null) throw new ArgumentNullException("reader");

			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				do
				{
					switch (reader.Name)
					{
						case "All":
							this.All = new Unit(reader.Value);
							break;
						case "Top":
							this.Top = new Unit(reader.Value);
							break;
						case "Bottom":
							this.Bottom = new Unit(reader.Value);
							break;
						case "Left":
							this.Left = new Unit(reader.Value);
							break;
						case "Right":
							this.Right = new Unit(reader.Value);
							break;
						case "TopLeft":
							this.TopLeft = new Unit(reader.Value);
							break;
						case "TopRight":
							this.TopRight = new Unit(reader.Value);
							break;
						case "BottomLeft":
							this.BottomLeft = new Unit(reader.Value);
							break;
						case "BottomRight":
							this.BottomRight = new Unit(reader.Value);
							break;
						case "TopLeftHorizontal":
							this.TopLeftHorizontal = new Unit(reader.Value);
							break;
						case "TopLeftVertical":
							this.TopLeftVertical = new Unit(reader.Value);
							break;
						case "TopRightHorizontal":
							this.TopRightHorizontal = new Unit(reader.Value);
							break;
						case "TopRightVertical":
							this.TopRightVertical = new Unit(reader.Value);
							break;
						case "BottomLeftHorizontal":
							this.BottomLeftHorizontal = new Unit(reader.Value);
							break;
						case "BottomLeftVertical":
							this.BottomLeftVertical = new Unit(reader.Value);
							break;
						case "BottomRightHorizontal":
							this.BottomRightHorizontal = new Unit(reader.Value);
							break;
						case "BottomRightVertical":
							this.BottomRightVertical = new Unit(reader.Value);
							break;
						default:
							break;
					}
				}
				while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}

			string elementName = reader.Name;
			bool isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();

			if (isEmpty) return;

			var value = reader.ReadElementString();
			this.Value = value;

			while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == elementName))
			{
				switch (reader.Name)
				{
					default:
						reader.Skip();
						break;
				}
			}

			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null) throw new ArgumentNullException("writer");

			if (All != null)
			{
				writer.WriteAttributeString("All", All.ToString());
			}
			else
			{
				if (TopLeft != null)
				{
					writer.WriteAttributeString("TopLeft", TopLeft.ToString());
				}
				else
				{
					if (TopLeftHorizontal != null)
						writer.WriteAttributeString("TopLeftHorizontal", TopLeftHorizontal.ToString());
					if (TopLeftVertical != null)
						writer.WriteAttributeString("TopLeftVertical", TopLeftVertical.ToString());
				}

				if (TopRight != null)
				{
					writer.WriteAttributeString("TopRight", TopRight.ToString());
				}
				else
				{
					if (TopRightHorizontal != null)
						writer.WriteAttributeString("TopRightHorizontal", TopRightHorizontal.ToString());
					if (TopRightVertical != null)
						writer.WriteAttributeString("TopRightVertical", TopRightVertical.ToString());
				}

				if (BottomLeft != null)
				{
					writer.WriteAttributeString("BottomLeft", BottomLeft.ToString());
				}
				else
				{
					if (BottomLeftHorizontal != null)
						writer.WriteAttributeString("BottomLeftHorizontal", BottomLeftHorizontal.ToString());
					if (BottomLeftVertical != null)
						writer.WriteAttributeString("BottomLeftVertical", BottomLeftVertical.ToString());
				}

				if (BottomRight != null)
				{
					writer.WriteAttributeString("BottomRight", BottomRight.ToString());
				}
				else
				{
					if (BottomRightHorizontal != null)
						writer.WriteAttributeString("BottomRightHorizontal", BottomRightHorizontal.ToString());
					if (BottomRightVertical != null)
						writer.WriteAttributeString("BottomRightVertical", BottomRightVertical.ToString());
				}
			}
		}

		#endregion



		internal void MergeStyles(BorderRadius defaultBorderRadius, BorderRadius customBorderRadius)
		{
			if (customBorderRadius != null && !Unit.IsNullOrEmpty(customBorderRadius.TopLeftHorizontal))
				_topLeftHorizontal = customBorderRadius.TopLeftHorizontal;
			else if (defaultBorderRadius != null && !Unit.IsNullOrEmpty(defaultBorderRadius.TopLeftHorizontal))
				_topLeftHorizontal = defaultBorderRadius.TopLeftHorizontal;

			if (customBorderRadius != null && !Unit.IsNullOrEmpty(customBorderRadius.TopLeftVertical))
				_topLeftVertical = customBorderRadius.TopLeftVertical;
			else if (defaultBorderRadius != null && !Unit.IsNullOrEmpty(defaultBorderRadius.TopLeftVertical))
				_topLeftVertical = defaultBorderRadius.TopLeftVertical;

			if (customBorderRadius != null && !Unit.IsNullOrEmpty(customBorderRadius.TopRightVertical))
				_topRightVertical = customBorderRadius.TopRightVertical;
			else if (defaultBorderRadius != null && !Unit.IsNullOrEmpty(defaultBorderRadius.TopRightVertical))
				_topRightVertical = defaultBorderRadius.TopRightVertical;

			if (customBorderRadius != null && !Unit.IsNullOrEmpty(customBorderRadius.TopRightHorizontal))
				_topRightHorizontal = customBorderRadius.TopRightHorizontal;
			else if (defaultBorderRadius != null && !Unit.IsNullOrEmpty(defaultBorderRadius.TopRightHorizontal))
				_topRightHorizontal = defaultBorderRadius.TopRightHorizontal;

			if (customBorderRadius != null && !Unit.IsNullOrEmpty(customBorderRadius.BottomLeftHorizontal))
				_bottomLeftHorizontal = customBorderRadius.BottomLeftHorizontal;
			else if (defaultBorderRadius != null && !Unit.IsNullOrEmpty(defaultBorderRadius.BottomLeftHorizontal))
				_bottomLeftHorizontal = defaultBorderRadius.BottomLeftHorizontal;

			if (customBorderRadius != null && !Unit.IsNullOrEmpty(customBorderRadius.BottomLeftVertical))
				_bottomLeftVertical = customBorderRadius.BottomLeftVertical;
			else if (defaultBorderRadius != null && !Unit.IsNullOrEmpty(defaultBorderRadius.BottomLeftVertical))
				_bottomLeftVertical = defaultBorderRadius.BottomLeftVertical;

			if (customBorderRadius != null && !Unit.IsNullOrEmpty(customBorderRadius.BottomRightVertical))
				_bottomRightVertical = customBorderRadius.BottomRightVertical;
			else if (defaultBorderRadius != null && !Unit.IsNullOrEmpty(defaultBorderRadius.BottomRightVertical))
				_bottomRightVertical = defaultBorderRadius.BottomRightVertical;

			if (customBorderRadius != null && !Unit.IsNullOrEmpty(customBorderRadius.BottomRightHorizontal))
				_bottomRightHorizontal = customBorderRadius.BottomRightHorizontal;
			else if (defaultBorderRadius != null && !Unit.IsNullOrEmpty(defaultBorderRadius.BottomRightHorizontal))
				_bottomRightHorizontal = defaultBorderRadius.BottomRightHorizontal;
		}

		/// <summary>
		/// Returns the value of the border radius as a string.
		/// </summary>
		/// <returns></returns>
		/// <remarks>
		/// http://www.w3.org/TR/css3-background/#border-radius ( even though this link may change,
		/// due to current spec in flux )
		/// </remarks>
		public override string ToString()
		{
			return ToString(CultureInfo.CurrentCulture);
		}

		private string ToString(CultureInfo culture)
		{
			return ToString((IFormatProvider)culture);
		}

		/// <summary>
		/// Returns the value of the border radius as a string.
		/// </summary>
		/// <returns></returns>
		/// <remarks>
		/// http://www.w3.org/TR/css3-background/#border-radius ( even though this link may change,
		/// due to current spec in flux )
		/// </remarks>
		private string ToString(IFormatProvider formatProvider)
		{
			string result = null;


			if (this.All != null)
				result = this.All.ToString();

			if (String.IsNullOrEmpty(result) && this.TopLeft != null && this.TopRight != null && this.BottomRight != null && this.BottomLeft != null)
			{
				result = this.TopLeft.ToString();
				if (this.TopRight != null)
				{
					result += String.Format(" {0}", this.TopRight);
					if (this.BottomRight != null)
					{
						result += String.Format(" {0}", this.BottomRight);
						if (this.BottomLeft != null)
						{
							result += String.Format(" {0}", this.BottomLeft);
						}
					}
				}
			}

			if (String.IsNullOrEmpty(result))
			{
				if (this.TopLeftHorizontal != null)
				{
					result = this.TopLeftHorizontal.ToString();
					if (this.TopRightHorizontal != null)
					{
						result += String.Format(" {0}", this.TopRightHorizontal);
						if (this.BottomRightHorizontal != null)
						{
							result += String.Format(" {0}", this.BottomRightHorizontal);
							if (this.BottomLeftHorizontal != null)
							{
								result += String.Format(" {0}", this.BottomLeftHorizontal);
							}
						}
					}
				}

				if (this.TopLeftVertical != null)
				{
					result += String.Format("/ {0}", this.TopLeftVertical.ToString());
					if (this.TopRightVertical != null)
					{
						result += String.Format(" {0}", this.TopRightVertical);
						if (this.BottomRightVertical != null)
						{
							result += String.Format(" {0}", this.BottomRightVertical);
							if (this.BottomLeftVertical != null)
							{
								result += String.Format(" {0}", this.BottomLeftVertical);
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Parses a string representing a <see cref="Style.BorderRadius"/> and creates a new instance of <see cref="Style.BorderRadius"/> with the result.
		/// </summary>
		/// <param name="value">The string to parse.</param>
		/// <returns>A new instance of <see cref="Style.BorderRadius"/> based on the contents of the string.</returns>
		public static BorderRadius Parse(string value)
		{
			return new BorderRadius(value);
		}

		private void FromString(string str)
		{
			var split = str.Split('/');

			if (split.Length >= 1)
			{
				var values = split[0].Trim().Split(' ');
				if (values.Length >= 1)
					this.TopLeftHorizontal = new Unit(values[0]);
				if (values.Length >= 2)
					this.TopRightHorizontal = new Unit(values[1]);
				if (values.Length >= 3)
					this.BottomRightHorizontal = new Unit(values[2]);
				if (values.Length >= 4)
					this.BottomLeftHorizontal = new Unit(values[3]);
				if (values.Length < 2)
					this.TopRightHorizontal = this.TopLeftHorizontal;
				if (values.Length < 3)
					this.BottomRightHorizontal = this.TopLeftHorizontal;
				if (values.Length < 4)
					this.BottomLeftHorizontal = this.TopRightHorizontal;
			}

			if (split.Length >= 2)
			{
				var values = split[1].Trim().Split(' ');
				if (values.Length >= 1)
					this.TopLeftVertical = new Unit(values[0]);
				if (values.Length >= 2)
					this.TopRightVertical = new Unit(values[1]);
				if (values.Length >= 3)
					this.BottomRightVertical = new Unit(values[2]);
				if (values.Length >= 4)
					this.BottomLeftVertical = new Unit(values[3]);
				if (values.Length < 2)
					this.TopRightVertical = this.TopLeftVertical;
				if (values.Length < 3)
					this.BottomRightVertical = this.TopLeftVertical;
				if (values.Length < 4)
					this.BottomLeftVertical = this.TopRightVertical;
			}
			else
			{
				this.TopLeftVertical = this.TopLeftHorizontal;
				this.TopRightVertical = this.TopRightHorizontal;
				this.BottomRightVertical = this.BottomRightHorizontal;
				this.BottomLeftVertical = this.BottomLeftHorizontal;
			}
		}
	}
}
#endif
