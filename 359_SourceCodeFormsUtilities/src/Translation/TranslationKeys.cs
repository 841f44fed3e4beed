using SourceCode.Forms.Authoring;
using SourceCode.Forms.Translation;

namespace SourceCode.Forms.Utilities.Translation
{
	/// <summary>
	/// Gives each translation of a form or view the key the translator looks its text up by: the
	/// hash of its value. A template translation keeps the key it was given.
	/// </summary>
	public static class TranslationKeys
	{
		public static void GenerateTranslationKeys(this Form form)
		{
			Generate(form.Translations);
		}

		public static void GenerateTranslationKeys(this View view)
		{
			Generate(view.Translations);
		}

		private static void Generate(TranslationCollection translations)
		{
			foreach (SourceCode.Forms.Authoring.Translation translation in translations)
			{
				if (string.IsNullOrEmpty(translation.TemplateValue) && !string.IsNullOrEmpty(translation.Value))
				{
					translation.Key = Translator.GetHash(translation.Value);
				}
			}
		}
	}
}
