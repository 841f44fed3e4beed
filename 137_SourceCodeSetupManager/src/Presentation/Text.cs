using System.Drawing;
using System.Windows.Forms;
using SourceCode.Configuration.Checklist.View;

namespace SourceCode.SetupManager.Presentation
{
	/// <summary>
	/// A label the checklist writes lines to; IsBold switches its font between bold and regular.
	/// </summary>
	public class Text : Label, IText
	{
		public bool IsBold
		{
			get { return Font.Bold; }
			set { Font = new Font(Font, value ? FontStyle.Bold : FontStyle.Regular); }
		}
	}
}
