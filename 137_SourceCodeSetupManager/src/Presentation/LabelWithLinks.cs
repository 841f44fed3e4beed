/*
 * Draws wrapped text in which markup of the form "$url$target|label$url$" becomes a clickable link
 * that shows the label and opens the target. The constructor strips the markup, records each
 * link's character range, and then sets Text. The Text setter inserts a zero-width space after
 * every backslash, so the link ranges are shifted to match. On paint the control resizes its own
 * height to fit the measured text before drawing.
 */
using SourceCode.Configuration.Checklist.Presentation;
using SourceCode.Configuration.Checklist.View;
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace SourceCode.SetupManager.Presentation
{
	public class LabelWithLinks : LinkLabel, IText
	{
		/// <summary>
		/// Captures the opening marker, the shortest run up to the next marker, and that closing
		/// marker. Url_Separator is a const, so it is available to this initializer even though it
		/// is declared below.
		/// </summary>
		private static Regex UrlRegEx = new Regex(
			$@"({Regex.Escape(Url_Separator)})(.*?)(?={Regex.Escape(Url_Separator)})({Regex.Escape(Url_Separator)})",
			RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.IgnoreCase
		);

		private const string Url_Separator = "$url$";

		public override string Text
		{
			get
			{
				return base.Text;
			}

			set
			{
				// Null and empty text are both stored as a newline.
				if (value == null)
				{
					base.Text = Environment.NewLine;
				}
				else
				{
					if (value.Length == 0)
					{
						base.Text = Environment.NewLine;
					}
					else
					{
						// Each backslash gains a U+200B after it. The link offsets computed in the
						// constructor count these added characters.
						base.Text = value.Replace("\\", "\\" + '\u200B');
					}
				}
			}
		}

		public override Color ForeColor
		{
			get
			{
				return base.ForeColor;
			}
			set
			{
				base.ForeColor = value;
			}
		}

		public bool IsBold
		{
			get
			{
				return Font.Bold;
			}
			set
			{
				Font = new Font(Font, value ? FontStyle.Bold : FontStyle.Regular);
			}
		}

		public LabelWithLinks(string text)
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

			Font = new Font("Verdana", 8, FontStyle.Regular);
			TextAlign = ContentAlignment.TopLeft;
			var parseMatch = UrlRegEx.Matches(text);

			foreach (Match match in parseMatch)
			{
				// Without a '|', the target doubles as the label. With more than one '|', only the
				// first segment is used, as both target and label.
				var arr = match.Value.Split(new char[] { '|' });
				var URI = arr[0].Replace(Url_Separator, "");
				string label = null;
				if (arr.Length == 2)
				{
					label = arr[1];
				}
				else
				{
					label = arr[0];
				}
				label = label.Replace(Url_Separator, "");

				// IndexOf finds the first occurrence, but Replace swaps every identical
				// occurrence, so a repeated link gets only one link range.
				var index = text.IndexOf(match.Value);
				text = text.Replace(match.Value, label);
				// The start offset adds one for each backslash before the link, and the length
				// adds one for each backslash in the label, matching the zero-width spaces the
				// Text setter adds. A prefix such as "C:\a\b " has two backslashes; Split gives
				// three parts, so the offset grows by 2.
				Links.Add(index + text.Substring(0, index).Split('\\').Length - 1, label.Length + label.Split('\\').Length - 1).LinkData = URI;
			}

			Text = text;
			LinkVisited = false;
			LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabel1_LinkClicked);
			DisabledLinkColor = Color.Red;
			VisitedLinkColor = Color.Blue;
			LinkBehavior = LinkBehavior.HoverUnderline;
			LinkColor = Color.Blue;
		}

		private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Links[Links.IndexOf(e.Link)].Visited = true;
			System.Diagnostics.Process.Start(e.Link.LinkData as string);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			var textSize = e.Graphics.MeasureString(Text, Font, ClientSize.Width);
			// The height is the measured height × 1.2 × 1.1. A 13-pixel measurement gives 17.16,
			// stored as 17.
			var h = (int)(GetMinimumHeight(textSize.Height) * 1.1f);
			// Changing Height triggers another paint because of ResizeRedraw, so base drawing
			// happens only once the height has settled.
			if (Height != h)
			{
				Height = h;
			}
			else
			{
				base.OnPaint(e);
			}
		}

		protected virtual void OnDrawText(PaintEventArgs e)
		{
			using (SolidBrush brush = new SolidBrush(ForeColor))
				e.Graphics.DrawString(Text, Font, brush, ClientRectangle);
		}

		protected virtual float GetMinimumHeight(float textHeight)
		{
			return textHeight * 1.2f;
		}
	}
}
