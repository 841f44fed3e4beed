using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Services;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using System.Reflection;
using Microsoft.IdentityModel.Claims;
using System.Security.Principal;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using System.ServiceModel;
using System.Xml.Linq;
using System.Web;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Description;
using SourceCode.SharePoint.Client.TaxonomyClientService;
using System.Xml.XPath;
using System.Globalization;

namespace SourceCode.SharePoint.Client
{
    /// <summary>
    /// Contains functionality to interact with the SharePoint Taxonomy Service
    /// </summary>
    public partial class TaxonomyFunctions
    {
        private const string WEBSVCURL = "/_vti_bin/taxonomyserviceclient.asmx";
        private Context _context;
        /// <summary>
        /// Gets the context.
        /// </summary>
        public Context Context
        {
            get { return _context; }
        }

        private ListFunctions _listFunctions;
        private List _taxonomyHiddenList;
        private CamlQueryFunctions _camlQueryFunctions = new CamlQueryFunctions();

        /// <summary>
        /// Initializes a new instance of the <see cref="TaxonomyFunctions"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public TaxonomyFunctions(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// The list is found by its fixed title, so a site where no list has that title cannot
        /// serve either GetTermItem overload.
        /// </summary>
        private void GetTaxonomyList()
        {
            _listFunctions = new ListFunctions(_context);
            _taxonomyHiddenList = _listFunctions.GetListByTitle("TaxonomyHiddenList");
        }

        /// <summary>
        /// Gets a term item from the TaxonomyHiddenList based on a string term
        /// </summary>
        /// <param name="term">The term.</param>
        /// <returns></returns>
        /// <example>Find a list item based on a string label
        /// <code>
        /// <script language="csharp" runat="server">
        /// public ListItem GetTermByLabelPath(string label)
        ///  {
        ///    TaxonomyFunctions taxonomyFunctions = new TaxonomyFunctions(Environment.Context);
        ///    return taxonomyFunctions.GetTermItem(label);
        ///  }
        /// </script>
        /// </code>
        /// </example>
        public ListItem GetTermItem(string term)
        {
            // The hidden list is looked up once, on the first lookup, and reused by later calls on
            // this instance.
            if (_listFunctions == null)
                GetTaxonomyList();

            CamlQuery itemsQuery = null;
            // A fresh query builder is created for every lookup, so no state from an earlier query
            // is carried over.
            _camlQueryFunctions = new CamlQueryFunctions();
            object termValue = term;
            Field field;

            // A value containing '|' is treated as "label|id". Only the second segment is queried
            // against IdForTerm, so "Colour|<guid>" looks up the guid. Any further segments are
            // ignored, and a null term throws here outside any catch.
            if (term.Contains('|'))
            {
                string[] terms = term.Split('|');
                field = _listFunctions.GetField(_taxonomyHiddenList, "IdForTerm");
                termValue = terms.GetValue(1);
            }
            else if (StringFunctions.IsGUID(term))
            {
                field = _listFunctions.GetField(_taxonomyHiddenList, "IdForTerm");
            }
            else
                field = _listFunctions.GetField(_taxonomyHiddenList, "Term");
            
            // The value is passed as an object, so either the whole string or the split id segment
            // can be used with the same field.
            RuntimeField[] runtimeFields = new RuntimeField[] { new RuntimeField(field, termValue) };
            itemsQuery = _camlQueryFunctions.CreateCamlQuery(1u, runtimeFields, "Contains", _taxonomyHiddenList, "", true);
            return getTermItem(itemsQuery);
        }

        /// <summary>
        /// Gets a term item from the TaxonomyHiddenList based on a guid term Id
        /// </summary>
        /// <param name="termId">The term id.</param>
        /// <returns></returns>
        /// <example>Find a list item based on a term id
        /// <code>
        /// <script language="csharp" runat="server">
        /// public ListItem GetTermById(Guid id)
        ///  {
        ///    TaxonomyFunctions taxonomyFunctions = new TaxonomyFunctions(Environment.Context);
        ///    return taxonomyFunctions.GetTermItem(id);
        ///  }
        /// </script>
        /// </code>
        /// </example>
        public ListItem GetTermItem(Guid termId)
        {
            if (_listFunctions == null)
                GetTaxonomyList();

            _camlQueryFunctions = new CamlQueryFunctions();
            Field field = _listFunctions.GetField(_taxonomyHiddenList, "IdForTerm");
            RuntimeField[] runtimeFields = new RuntimeField[] { new RuntimeField(field, termId) };
            CamlQuery itemsQuery = _camlQueryFunctions.CreateCamlQuery(1u, runtimeFields, "Contains", _taxonomyHiddenList, "", true);
            return getTermItem(itemsQuery);
        }

        /// <summary>
        /// Gets the term item based on Id & local Id.
        /// </summary>
        /// <param name="termId">The term id.</param>
        /// <param name="localeId">The locale id.</param>
        public Term GetTerm(Guid termId, int localeId)
        {
            TaxonomyClientService.Taxonomywebservice webservice = new TaxonomyClientService.Taxonomywebservice();
            // Each method builds and configures its own service client from the current context.
            // No client is shared between calls.
            ServiceFunctions.CreateWSClient(webservice, this.Context, Resources.TaxonomyWebService);

            try
            {
                // Any failure in the call, the parse or a Guid conversion ends in the catch. A
                // failure therefore gives the same default(Term) result as finding no match.
                XDocument doc = XDocument.Parse(webservice.GetKeywordTermsByGuids(ParameterFormatter.TermId(termId),localeId));
                IEnumerable<Term> terms = getTerms(termId, doc);
                int count = terms.Count();

                if (count.Equals(0))
                    return default(Term);
                
                // Because of the descending sort, the first element is the default label whenever
                // the term has one.
                return terms.ToList()[0];
            }
            catch
            {
                return default(Term);
            }
        }

        /// <summary>
        /// Gets the child terms in a term set
        /// </summary>
        /// <param name="termStoreId">The term store id.</param>
        /// <param name="localeId">The locale id.</param>
        /// <param name="termSetId">The term set id.</param>
        /// <param name="parentTermId">The parent term Id.</param>
        /// <param name="labelValue">The label value.</param>
        /// <param name="defaultTerm">if set to <c>true</c> [default term].</param>
        /// <param name="hasChildTerms">if set to <c>true</c> [has child terms].</param>
        /// <returns></returns>
        /// <example>Find child terms of a term
        /// <code>
        /// <script language="csharp" runat="server">
        /// public Term[] GetChildTermsByParentId(Guid id, string labelValue, string defaultTerm, string hasChildTerms)
        ///  {
        ///    TaxonomyFunctions taxonomyFunctions = new TaxonomyFunctions(Environment.Context);
        ///       
        ///    return taxonomyFunctions.GetChildTermsInTerm(new Guid("3ce1a951-1fec-4ef9-9276-d7972c64098c"), 1033, new Guid("0cf73ca6-94a8-4fff-8ccd-3457bbf57bb5"), id, id, labelValue, defaultTerm, hasChildTerms);
        ///  }
        /// </script>
        /// </code>
        /// </example>
        public Term[] GetChildTermsInTerm(Guid termStoreId, int localeId, Guid termSetId, Guid parentTermId, Guid termId, string labelValue, string defaultTerm, string hasChildTerms)
        {
            TaxonomyClientService.Taxonomywebservice webservice = new TaxonomyClientService.Taxonomywebservice();
            ServiceFunctions.CreateWSClient(webservice, this.Context, Resources.TaxonomyWebService);

            try
            {
                // The result is materialised inside the try, so failures during the lazy filtering
                // are caught too.
                XDocument doc = XDocument.Parse(webservice.GetChildTermsInTerm(termStoreId, localeId, parentTermId, termSetId));
                IEnumerable<Term> terms = getTerms(parentTermId, termId, labelValue, defaultTerm, hasChildTerms, doc);

                return terms.ToArray();
            }
            catch
            {
                // Any failure returns an empty array, so callers cannot tell a failed call from a
                // term that has no matching children.
                return new List<Term>().ToArray();
            }
        }

        /// <summary>
        /// Gets the term set.
        /// </summary>
        /// <param name="termStoreId">The term store id.</param>
        /// <param name="localeId">The locale id.</param>
        /// <param name="termSetId">The term set id.</param>
        public TermSet GetTermSet(Guid termStoreId, int localeId, Guid termSetId)
        {
            // The out value from GetTermSets is required by the call signature but is not used
            // afterwards.
            string dict = string.Empty;
            TaxonomyClientService.Taxonomywebservice webservice = new TaxonomyClientService.Taxonomywebservice();
            ServiceFunctions.CreateWSClient(webservice, this.Context, Resources.TaxonomyWebService);
            try
            {
                XDocument doc = XDocument.Parse(webservice.GetTermSets(ParameterFormatter.TermStoreId(termStoreId.ToString()), ParameterFormatter.TermSetId(termSetId), localeId, ParameterFormatter.Timestamp(0),ParameterFormatter.Version(0),out dict));
                // ToArray()[0] throws when the response holds no TermStore element. The catch
                // turns that into default(TermSet).
                return doc.Descendants("TermStore").Select(term => new TermSet
                {
                    Id = new Guid(term.Element("TS").Attribute("a9").Value),
                    Name = term.Element("TS").Attribute("a12").Value,
                    Description = term.Element("TS").Attribute("a11").Value,
                    SubmissionPolicy = term.Element("TS").Attribute("a16").Value == "true" ? "Open" : "Closed",
                    Contact = term.Element("TS").Attribute("a68").Value,
                    AvailableForTagging = bool.Parse(term.Element("TS").Attribute("a17").Value)
                }).ToArray()[0];
            }
            catch
            {
                return default(TermSet);
            }
        }

        /// <summary>
        /// Gets the child terms of a term set.
        /// </summary>
        /// <param name="termStoreId">The term store id.</param>
        /// <param name="localeId">The locale id.</param>
        /// <param name="termSetId">The term set id.</param>
        /// <param name="labelValue">The label value.</param>
        /// <param name="defaultTerm">if set to <c>true</c> [default term].</param>
        /// <param name="hasChildTerms">if set to <c>true</c> [has child terms].</param>
        /// <param name="termId">The term id.</param>
        /// <example>Find child terms of a term set based on value
        /// <code>
        /// <script language="csharp" runat="server">
        /// public Term[] GetChildTermsByParentId(Guid id, string labelValue, string defaultTerm, string hasChildTerms)
        ///  {
        ///    TaxonomyFunctions taxonomyFunctions = new TaxonomyFunctions(Environment.Context);
        ///       
        ///    return taxonomyFunctions.GetChildTermsInTermSet(new Guid("3ce1a951-1fec-4ef9-9276-d7972c64098c"), 1033, new Guid("0cf73ca6-94a8-4fff-8ccd-3457bbf57bb5"), labelValue, defaultTerm, hasChildTerms, id);
        ///  }
        /// </script>
        /// </code>
        /// </example>
        public Term[] GetChildTermsInTermSet(Guid termStoreId, int localeId, Guid termSetId, string labelValue, string defaultTerm, string hasChildTerms, Guid termId)
        {
            TaxonomyClientService.Taxonomywebservice webservice = new TaxonomyClientService.Taxonomywebservice();
            ServiceFunctions.CreateWSClient(webservice, this.Context, Resources.TaxonomyWebService);

            try
            {
                XDocument doc = XDocument.Parse(webservice.GetChildTermsInTermSet(termStoreId, localeId, termSetId));
                IEnumerable<Term> terms = getTerms(labelValue, defaultTerm, hasChildTerms, termId, doc);

                // The call to ToArray keeps enumeration inside the try, so a missing attribute met
                // while filtering still ends in the empty-array result.
                return terms.ToArray();
            }
            catch
            {
                return new List<Term>().ToArray();
            }
        }
        /// <summary>
        /// Gets all child terms based on a parent ID, label value, label term & path on a term set.
        /// </summary>
        /// <param name="termStoreId">The term store id GUID.</param>
        /// <param name="localeId">The locale id.</param>
        /// <param name="termSetId">The term set id GUID.</param>
        /// <param name="labelValue">The label value.</param>
        /// <param name="defaultTerm">if set to <c>true</c> [default term].</param>
        /// <param name="hasChildTerms">if set to <c>true</c> [has child terms].</param>
        /// <param name="termId">The term id GUID.</param>
        /// <param name="parentTermId">The parent term id GUID.</param>
        /// <param name="parentTermLabel">The parent term label.</param>
        /// <param name="path">The term path.</param>
        /// <returns></returns>
        public Term[] GetAllChildTermsInTermSet(Guid termStoreId, int localeId, Guid termSetId, string labelValue, string defaultTerm, string hasChildTerms, Guid termId, Guid parentTermId, string parentTermLabel, string path)
        {
            string dict = string.Empty;

            try
            {
                TaxonomyClientService.Taxonomywebservice serviceClient = new TaxonomyClientService.Taxonomywebservice();
                ServiceFunctions.CreateWSClient(serviceClient, this.Context, Resources.TaxonomyWebService);
                // Parsing, attribute patching and filtering all happen inside the try, so any
                // error in them gives an empty array instead of an exception.
                XDocument doc = XDocument.Parse(serviceClient.GetTermSets(ParameterFormatter.TermStoreId(termStoreId.ToString()), ParameterFormatter.TermSetId(termSetId), localeId, ParameterFormatter.Timestamp(0), ParameterFormatter.Version(0),out dict));

                IEnumerable<Term> terms = getTerms(labelValue, defaultTerm, hasChildTerms, termId, doc, parentTermId, parentTermLabel, path);

                return terms.ToArray();
            }
            catch
            {
                return new List<Term>().ToArray();
            }
        }

        private string getDisplayValue(string label, XAttribute parentTermLabel)
        {
            if (parentTermLabel == null || parentTermLabel.Value.Equals(string.Empty))
                return label;
            
            // A semicolon-separated parent label becomes a breadcrumb, for example "A;B" with
            // label "C" gives "A > B > C". An absent or empty parent label returns the label
            // unchanged.
            return parentTermLabel.Value.Replace(";", " > ") + " > " + label;
        }

        private IEnumerable<Term> getTerms(XDocument doc)
        {
            // Labels are sorted descending on the default-flag text, so "true" comes before
            // "false" and each term's default label is listed first.
            return doc.Descendants("TL").OrderByDescending(term => term.Attribute("a31").Value)
                .Select(term => new Term
                {
                    Id = new Guid(term.Parent.Parent.Attribute("a9").Value),
                    Label = term.Attribute("a32").Value,
                    TermSetId = new Guid(term.Parent.Parent.Element("TMS").Element("TM").Attribute("a24").Value),
                    HasChildTerms = term.Parent.Parent.Element("TMS").Element("TM").Attribute("a69") != null ? Convert.ToBoolean(term.Parent.Parent.Element("TMS").Element("TM").Attribute("a69").Value) : false,
                    DefaultTerm = Convert.ToBoolean(term.Attribute("a31").Value, CultureInfo.CurrentCulture),
                    ParentTermId = term.Parent.Parent.Element("TMS").Element("TM").Attribute("a25") != null ? term.Parent.Parent.Element("TMS").Element("TM").Attribute("a25").Value : "",
                    ParentTermLabel = term.Parent.Parent.Element("TMS").Element("TM").Attribute("a40") != null ? term.Parent.Parent.Element("TMS").Element("TM").Attribute("a40").Value : "",
                    Path = term.Parent.Parent.Element("TMS").Element("TM").Attribute("a45") != null ? term.Parent.Parent.Element("TMS").Element("TM").Attribute("a45").Value : ""
                });
        }

        private IEnumerable<Term> getTerms(Guid termId, XDocument doc)
        {
            // Every label returned gets the requested termId rather than an id read from the
            // document.
            return doc.Descendants("TL").OrderByDescending(term => term.Attribute("a31").Value)
                .Select(term => new Term
                {
                    Id = termId,
                    Label = term.Attribute("a32").Value,
                    TermSetId = new Guid(term.Parent.Parent.Element("TMS").Element("TM").Attribute("a24").Value),
                    HasChildTerms = term.Parent.Parent.Element("TMS").Element("TM").Attribute("a69") != null ? Convert.ToBoolean(term.Parent.Parent.Element("TMS").Element("TM").Attribute("a69").Value) : false,
                    DefaultTerm = Convert.ToBoolean(term.Attribute("a31").Value, CultureInfo.CurrentCulture),
                    ParentTermId = term.Parent.Parent.Element("TMS").Element("TM").Attribute("a25") != null ? term.Parent.Parent.Element("TMS").Element("TM").Attribute("a25").Value : "",
                    ParentTermLabel = term.Parent.Parent.Element("TMS").Element("TM").Attribute("a40") != null ? term.Parent.Parent.Element("TMS").Element("TM").Attribute("a40").Value : "",
                    Path = term.Parent.Parent.Element("TMS").Element("TM").Attribute("a45") != null ? term.Parent.Parent.Element("TMS").Element("TM").Attribute("a45").Value : ""
                });
        }

        private IEnumerable<Term> getTerms(Guid parentTermId, Guid termId, string labelValue, string defaultTerm, string hasChildTerms, XDocument doc)
        {
            // Missing child-term attributes are filled with "false" before the query is built, so
            // the filter below can read .Value without a null reference. It must run first,
            // because the query only runs when the caller enumerates it.
            foreach (XElement eDoc in doc.Root.XPathSelectElements("/TermStore/T/TMS/TM[(not(@a69))]"))
            {
                eDoc.Add(new XAttribute("a69", "false"));
            }

            // defaultTerm and hasChildTerms are lowercased so that "True" or "TRUE" from a caller
            // match the lowercase "true" and "false" text held in the attributes.
            return doc.Descendants("TL").OrderByDescending(term => term.Attribute("a31").Value)
                .Where(term => term.Attribute("a32").Value.Equals(string.IsNullOrEmpty(labelValue) ? term.Attribute("a32").Value : labelValue) &&
                               term.Attribute("a31").Value.Equals(string.IsNullOrEmpty(defaultTerm) ? term.Attribute("a31").Value : defaultTerm.ToLower()) &&
                               term.Parent.Parent.Attribute("a9").Value.Equals(termId == Guid.Empty ? term.Parent.Parent.Attribute("a9").Value : termId.ToString()) &&
                               term.Parent.Parent.Element("TMS").Element("TM").Attribute("a69").Value.Equals(string.IsNullOrEmpty(hasChildTerms) ? term.Parent.Parent.Element("TMS").Element("TM").Attribute("a69").Value : hasChildTerms.ToLower()))
                               .Select(term => new Term
                                {
                                    Id = new Guid(term.Parent.Parent.Attribute("a9").Value),
                                    Label = term.Attribute("a32").Value,
                                    TermSetId = new Guid(term.Parent.Parent.Element("TMS").Element("TM").Attribute("a24").Value),
                                    HasChildTerms = term.Parent.Parent.Element("TMS").Element("TM").Attribute("a69") != null ? Convert.ToBoolean(term.Parent.Parent.Element("TMS").Element("TM").Attribute("a69").Value) : false,
                                    DefaultTerm = Convert.ToBoolean(term.Attribute("a31").Value, CultureInfo.CurrentCulture),
                                    ParentTermId = parentTermId.ToString(),
                                    ParentTermLabel = term.Parent.Parent.Element("TMS").Element("TM").Attribute("a40") != null ? term.Parent.Parent.Element("TMS").Element("TM").Attribute("a40").Value : "",
                                    Path = term.Parent.Parent.Element("TMS").Element("TM").Attribute("a45") != null ? term.Parent.Parent.Element("TMS").Element("TM").Attribute("a45").Value : ""
                                });
        }

        private IEnumerable<Term> getTerms(string labelValue, string defaultTerm, string hasChildTerms, Guid termId, XDocument doc)
        {
            // This filter reads a69 without first filling in missing values. A TM without that
            // attribute is treated as having no child terms.
            return doc.Descendants("TL").OrderByDescending(term => term.Attribute("a31").Value)
                .Where(term => term.Attribute("a32").Value.Equals(string.IsNullOrEmpty(labelValue) ? term.Attribute("a32").Value : labelValue) &&
                               term.Attribute("a31").Value.Equals(string.IsNullOrEmpty(defaultTerm) ? term.Attribute("a31").Value : defaultTerm.ToLower()) &&
                               (string.IsNullOrEmpty(hasChildTerms) || hasChildTerms.ToLower().Equals((string)term.Parent.Parent.Element("TMS").Element("TM").Attribute("a69") ?? "false")) &&
                               term.Parent.Parent.Attribute("a9").Value.Equals(termId == Guid.Empty ? term.Parent.Parent.Attribute("a9").Value : termId.ToString()))
                               .Select(term => new Term
                                {
                                    Id = new Guid(term.Parent.Parent.Attribute("a9").Value),
                                    Label = term.Attribute("a32").Value,
                                    TermSetId = new Guid(term.Parent.Parent.Element("TMS").Element("TM").Attribute("a24").Value),
                                    HasChildTerms = term.Parent.Parent.Element("TMS").Element("TM").Attribute("a69") != null ? Convert.ToBoolean(term.Parent.Parent.Element("TMS").Element("TM").Attribute("a69").Value) : false,
                                    DefaultTerm = Convert.ToBoolean(term.Attribute("a31").Value, CultureInfo.CurrentCulture),
                                    ParentTermId = term.Parent.Parent.Element("TMS").Element("TM").Attribute("a25") != null ? term.Parent.Parent.Element("TMS").Element("TM").Attribute("a25").Value : "",
                                    ParentTermLabel = term.Parent.Parent.Element("TMS").Element("TM").Attribute("a40") != null ? term.Parent.Parent.Element("TMS").Element("TM").Attribute("a40").Value : "",
                                    Path = term.Parent.Parent.Element("TMS").Element("TM").Attribute("a45") != null ? term.Parent.Parent.Element("TMS").Element("TM").Attribute("a45").Value : ""
                                });
        }

        /// <summary>
        /// This overload's paths start at Container, while the other filtering overload starts at
        /// TermStore. Each path has to match the root of the document it is given, or nothing is
        /// selected and nothing is patched.
        /// </summary>
        private IEnumerable<Term> getTerms(string labelValue, string defaultTerm, string hasChildTerms, Guid termId, XDocument doc, Guid parentTermId, string parentTermLabel, string path)
        {
            //Gets all children & all labels
            IEnumerable<XElement> nullableChildTerm = doc.Root.XPathSelectElements(@"/Container/TermStore/T/TMS/TM[(not(@a69))]");
            //Gets all parent ID's
            IEnumerable<XElement> nullablePTermElements = doc.Root.XPathSelectElements(@"/Container/TermStore/T/TMS/TM[(not(@a25))]");

            // The a69 and a25 defaults are added in place on the parsed document. Afterwards every
            // TM can be filtered on child and parent values, and HasChildTerms reads as false
            // where the service left the attribute out.
            foreach (XElement eDoc in nullableChildTerm)
            {
                eDoc.Add(new XAttribute("a69", "false"));
            }

            // An empty a25 lets a term with no parent pass the parent filter when parentTermId is
            // Guid.Empty. With a real parentTermId such a term is then dropped instead of
            // throwing.
            foreach (XElement eDoc in nullablePTermElements)
            {
                eDoc.Add(new XAttribute("a25", ""));
            }

            // Each filter matches everything when its argument is null, empty or Guid.Empty.
            // Label, parent label and path are compared exactly and case-sensitively. Guids are
            // compared as ToString() text, for example "0cf73ca6-94a8-4fff-8ccd-3457bbf57bb5", so
            // the attribute must use the same lowercase hyphenated form.
            return doc.Descendants("TL").OrderByDescending(term => term.Attribute("a31").Value)
                .Where(term => term.Attribute("a32").Value.Equals(string.IsNullOrEmpty(labelValue) ? term.Attribute("a32").Value : labelValue) &&
                               term.Attribute("a31").Value.Equals(string.IsNullOrEmpty(defaultTerm) ? term.Attribute("a31").Value : defaultTerm.ToLower()) &&
                               term.Parent.Parent.Attribute("a9").Value.Equals(termId == Guid.Empty ? term.Parent.Parent.Attribute("a9").Value : termId.ToString()) &&
                               (string.IsNullOrEmpty(parentTermLabel) || parentTermLabel.Equals((string)term.Parent.Parent.Element("TMS").Element("TM").Attribute("a40"))) &&
                               (string.IsNullOrEmpty(path) || path.Equals((string)term.Parent.Parent.Element("TMS").Element("TM").Attribute("a45"))) &&
                               term.Parent.Parent.Element("TMS").Element("TM").Attribute("a69").Value.Equals(string.IsNullOrEmpty(hasChildTerms) ? term.Parent.Parent.Element("TMS").Element("TM").Attribute("a69").Value : hasChildTerms.ToLower()) &&
                               term.Parent.Parent.Element("TMS").Element("TM").Attribute("a25").Value.Equals(parentTermId == Guid.Empty ? term.Parent.Parent.Element("TMS").Element("TM").Attribute("a25").Value : parentTermId.ToString()))
                               .Select(term => new Term
                                {
                                    Id = new Guid(term.Parent.Parent.Attribute("a9").Value),
                                    Label = term.Attribute("a32").Value,
                                    TermSetId = new Guid(term.Parent.Parent.Element("TMS").Element("TM").Attribute("a24").Value),
                                    HasChildTerms = term.Parent.Parent.Element("TMS").Element("TM").Attribute("a69") != null ? Convert.ToBoolean(term.Parent.Parent.Element("TMS").Element("TM").Attribute("a69").Value) : false,
                                    DefaultTerm = Convert.ToBoolean(term.Attribute("a31").Value, CultureInfo.CurrentCulture),
                                    ParentTermId = term.Parent.Parent.Element("TMS").Element("TM").Attribute("a25") != null ? term.Parent.Parent.Element("TMS").Element("TM").Attribute("a25").Value : "",
                                    ParentTermLabel = term.Parent.Parent.Element("TMS").Element("TM").Attribute("a40") != null ? term.Parent.Parent.Element("TMS").Element("TM").Attribute("a40").Value : "",
                                    Path = term.Parent.Parent.Element("TMS").Element("TM").Attribute("a45") != null ? term.Parent.Parent.Element("TMS").Element("TM").Attribute("a45").Value : ""
                                });
        }
    }
}
