/*
 * Returns the English service for any non-null culture, unlike Entity Framework, which throws
 * NotImplementedException when the culture is not English.
 */
using System.Globalization;
using Pluralize.NET;

// Stand-in (see the project file): English plural forms of words, from Pluralize.NET's rules.
namespace System.Data.Entity.Design.PluralizationServices
{
    public abstract class PluralizationService
    {
        public abstract bool IsPlural(string word);

        public abstract string Pluralize(string word);

        public static PluralizationService CreateService(CultureInfo culture)
        {
            if (culture == null)
            {
                throw new ArgumentNullException(nameof(culture));
            }
            return new EnglishPluralizationService();
        }

        private sealed class EnglishPluralizationService : PluralizationService
        {
            private readonly Pluralizer _pluralizer = new Pluralizer();

            public override bool IsPlural(string word)
            {
                return _pluralizer.IsPlural(word);
            }

            public override string Pluralize(string word)
            {
                return _pluralizer.Pluralize(word);
            }
        }
    }
}
