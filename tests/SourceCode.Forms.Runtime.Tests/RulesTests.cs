/*
 * Turns search criteria into the store's SQL text through QueryBuilder and checks both the text
 * and its parameters. It then translates a view's rule texts and templates through a
 * TranslationService backed by an in-memory source and cache. Read parses the Leave fixture into a
 * view, optionally with extra view properties. ShowMessage picks out its one user action, whose
 * two parameters carry the texts under test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Management.Filters;
using SourceCode.Forms.Runtime.Eventing;
using SourceCode.Forms.Translation;
using Xunit;
using Action = SourceCode.Forms.Runtime.Eventing.Action;

namespace SourceCode.Forms.Runtime.Tests
{
    /// <summary>
    /// The rules the forms servers apply to what they are given: the designer's search criteria
    /// turned into the store's query, and a view's rules, texts and templates translated.
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void SearchCriteriaBecomeAPagedQueryWhoseValuesAreParameters()
        {
            // The name value holds a quote and a comment marker, and the test expects it to travel
            // only as a parameter.
            var filter = new And(
                new Equals(new PropertyExpression(FilterProperty.FormName), new ValueExpression("Leave' --")),
                new Contains(new PropertyExpression(FilterProperty.FormDisplayName), new ValueExpression("ave")),
                new StartsWith(new PropertyExpression(FilterProperty.FormCategoryPath), new ValueExpression("HR")));
            // A page size of 20 and an index of 1 select the second page: rows 21 to 40, whose
            // bounds are passed as parameters.
            var criteria = new Criteria(20, 1, filter);
            criteria.Sorters.Add(new Sorter(SortProperty.FormName, SortDirection.Descending));

            // The parameters come back as a flat array of name and value pairs. The user comes
            // first, then Value1 to Value3 in the order of the filter's operands, then the row
            // bounds.
            string sql = QueryBuilder.BuildCommandText("K2:ann", QueryBuilder.ResultType.Form, criteria, 0x2000000L, out object[] parameters);

            Assert.Equal(new object[] { "__UserID", "K2:ann", "Value1", "Leave' --", "Value2", "ave", "Value3", "HR", "__FirstRowNumber", 21, "__LastRowNumber", 40 }, parameters);
            // None of the values appears in the SQL text itself.
            Assert.DoesNotContain("Leave", sql);
            Assert.Contains("ROW_NUMBER() OVER (ORDER BY [Form].[Name] DESC)", sql);
            // Contains becomes CHARINDEX, and StartsWith becomes a SUBSTRING comparison over the
            // value's length.
            Assert.Contains("CHARINDEX(@Value2, [Form].[DisplayName]) > 0", sql);
            Assert.Contains("SUBSTRING([Form].[CategoryPath], 1, LEN(@Value3)) = @Value3", sql);
            Assert.Contains("BETWEEN @__FirstRowNumber AND @__LastRowNumber", sql);

            // A type filter is only known for forms and views.
            var typeOfObject = new PropertyExpression { SourceType = "ObjectMember", SourceID = "TypeID" };
            // GetColumn throws NotSupportedException for a member it has no column for.
            var unsupported = Assert.Throws<NotSupportedException>(() => QueryBuilder.GetColumn(typeOfObject));
            Assert.StartsWith("Filter property '", unsupported.Message);
        }

        [Fact]
        public void ListsSortedAndGroupedByAnyColumnTheStoreMapsBecomeQueries()
        {
            // Sorting by display name orders the query by that column, and grouping style profiles
            // by name casts the name to NVARCHAR(MAX).
            var forms = new Criteria(20, 0, null);
            forms.Sorters.Add(new Sorter(SortProperty.FormDisplayName, SortDirection.Ascending));
            forms.Groupers.Add(new Grouper(GroupProperty.FormCategoryPath));
            var styleProfiles = new Criteria(20, 0, null);
            styleProfiles.Groupers.Add(new Grouper(GroupProperty.StyleProfileName));

            Assert.Contains("ORDER BY [Form].[DisplayName]", QueryBuilder.BuildCommandText("ann", QueryBuilder.ResultType.Form, forms, 0x2000000L, out object[] parameters));
            Assert.Contains("CAST([StyleProfile].[Name] AS NVARCHAR(MAX))", QueryBuilder.BuildCommandText("ann", QueryBuilder.ResultType.StyleProfile, styleProfiles, 0x2000000L, out parameters));
        }

        /// <summary>
        /// A translation source that holds texts for fr-FR only, keyed by Translator.GetHash of the
        /// source text, so any other locale finds nothing.
        /// </summary>
        private sealed class Source : ITranslationSource
        {
            public Dictionary<string, string> Texts = new Dictionary<string, string>();
            public string Name { get { return "User"; } }
            public Dictionary<string, string> GetTranslations(string locale)
            {
                return locale == "fr-FR" ? Texts.ToDictionary(t => Translator.GetHash(t.Key), t => t.Value) : new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// The {0} slot takes optional view properties, and the template's doubled braces come out
        /// of string.Format as {0}. The ShowMessage action has two parameters with the same text,
        /// one targeting Message and one targeting Type.
        /// </summary>
        private const string Leave = @"<SourceCode.Forms><Views><View ID=""5b3c1f8e-0000-4000-8000-000000000001"" Type=""Capture""><Name>Leave request</Name>{0}
<States><State ID=""5b3c1f8e-0000-4000-8000-0000000000a1"" IsBase=""True""><Events><Event ID=""5b3c1f8e-0000-4000-8000-0000000000e1"" Type=""User"" SourceType=""View""><Name>Init</Name>
<Handlers><Handler ID=""5b3c1f8e-0000-4000-8000-0000000000f1""><Actions><Action ID=""5b3c1f8e-0000-4000-8000-0000000000b1"" Type=""ShowMessage""><Parameters>
<Parameter SourceType=""Value"" TargetType=""Value"" TargetID=""Message""><SourceValue>Saved</SourceValue></Parameter>
<Parameter SourceType=""Value"" TargetType=""Value"" TargetID=""Type""><SourceValue>Saved</SourceValue></Parameter>
</Parameters></Action></Actions></Handler></Handlers></Event></Events></State></States>
<Translations><Translation Key=""greeting"" TemplateValue=""Dear {{0}}"" TemplateDescription=""Salutation"">Dear</Translation></Translations>
</View></Views></SourceCode.Forms>";

        private static View Read(string properties = "")
        {
            var definitions = new Definitions();
            definitions.FromXml(string.Format(Leave, properties));
            return definitions.Views.Single();
        }

        /// <summary>
        /// The fixture holds exactly one user action, which Single enforces.
        /// </summary>
        private static Action ShowMessage(View view)
        {
            return view.States.FindUserActions(null, null).Single();
        }

        [Fact]
        public void AViewsRuleTextsAndTemplatesAreTranslatedUnlessBlockedOrDisallowed()
        {
            // Texts are keyed by source text, and the greeting_TemplateDescription key holds the
            // translation of the greeting template's description.
            var source = new Source { Texts = { { "Saved", "Enregistré" }, { "greeting", "Cher {0}" }, { "greeting_TemplateDescription", "Formule" } } };
            var cache = new Dictionary<string, Dictionary<string, string>>();
            // The two cache delegates keep loaded translations per locale in a plain dictionary.
            var translator = new Translator(source, source, "en-US", l => cache.TryGetValue(l, out var t) ? t : null, (l, t) => cache[l] = t);
            var service = new TranslationService();
            // The lists given to Init are the block pattern ^Draft, which matches nothing here, an
            // empty list, and fr-FR as the only available language.
            service.Init(translator, true, false, new List<string> { "^Draft" }, new List<string>(), new List<string> { "fr-FR" });

            // A Canadian French reader gets the French of France, the only French the store holds.
            View view = Read();
            service.Translate(view, "fr-CA");
            // Only the Message parameter is translated; the Type parameter with the same text
            // keeps Saved.
            Mapping[] parameters = ShowMessage(view).Parameters.ToArray();
            Assert.Equal("Enregistré", parameters[0].SourceValue);
            Assert.Equal("Saved", parameters[1].SourceValue);
            var template = view.Translations.Single();
            // The template's value and description are translated too.
            Assert.Equal(new[] { "Cher {0}", "Formule" }, new[] { template.TemplateValue, template.TemplateDescription });

            // A view whose designer disallowed translation, or whose name is blocked, keeps its texts.
            view = Read("<Properties><Property><Name>AllowTranslations</Name><Value>False</Value></Property></Properties>");
            service.Translate(view, "fr-FR");
            Assert.Equal("Saved", ShowMessage(view).Parameters.First().SourceValue);
            // Reinitialising with ^Leave blocks the view by its name, Leave request.
            service.Init(translator, true, false, new List<string> { "^Leave" }, new List<string>(), new List<string> { "fr-FR" });
            view = Read();
            service.Translate(view, "fr-FR");
            Assert.Equal("Saved", ShowMessage(view).Parameters.First().SourceValue);
        }
    }
}
