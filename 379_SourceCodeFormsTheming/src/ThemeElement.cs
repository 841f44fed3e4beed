/*
 * Names the LESS variables that hold the background colors of page parts. Each static property
 * builds a new instance, whose VariableName is looked up to choose a light or dark background
 * class.
 */
namespace SourceCode.Forms.Theming
{
	public sealed class ThemeElement
	{
		public string VariableName { get; private set; }

		private ThemeElement(string name) 
		{
			this.VariableName=name;
		}

		public static ThemeElement Page => new ThemeElement("Page-Background-Color");
		public static ThemeElement Form => new ThemeElement("Form-Background-Color");
		public static ThemeElement View => new ThemeElement("View-Background-Color");
		public static ThemeElement Toolbar => new ThemeElement("Toolbar-Background-Color");
		public static ThemeElement ListRow => new ThemeElement("List-Item-Background-Color");
	}
}
