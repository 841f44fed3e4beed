/*
 * Picks a K2 field builder for a SharePoint field type name and wires it to the field and creation
 * info given at construction. Locate matches the key's string form against fixed names, several of
 * which share a builder, and returns the new builder cast to T. Unrecognised names get the base
 * builder instead of an error, so every non-null key yields a builder.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.K2Field;

namespace SourceCode.SmartObjects.Services.SharePoint.Locators
{
    internal class K2FieldBuilderLocator : ILocator
    {
        /// <summary>
        /// Both fields are set once in the constructor, which sits at the end of the class, and are
        /// passed to each builder Locate creates.
        /// </summary>
        private readonly K2FieldCreationInfo _k2FieldCreationInfo;
        private readonly IK2Field _k2Field;

        /// <summary>
        /// A null key throws NullReferenceException at ToString. The comparison is case-sensitive,
        /// so "text" gets the default base builder rather than the text builder.
        /// </summary>
        public T Locate<T>(object fieldTypeAsString)
        {
            IK2FieldBuilder<IList<IK2Field>> builderFactory;

            switch (fieldTypeAsString.ToString())
            {
                case "Text":
                    builderFactory = new K2TextFieldBuilder(_k2Field, _k2FieldCreationInfo);
                    break;

                case "BusinessData":
                    builderFactory = new K2BusinessDataFieldBuilder(_k2Field, _k2FieldCreationInfo);
                    break;

                case "Calculated":
                    builderFactory = new K2CalculatedFieldBuilder(_k2Field, _k2FieldCreationInfo);
                    break;

                case "Computed":
                    builderFactory = new K2ComputedFieldBuilder(_k2Field, _k2FieldCreationInfo);
                    break;

                case "Currency":
                    builderFactory = new K2CurrencyFieldBuilder(_k2Field, _k2FieldCreationInfo);
                    break;


                case "File":
                    builderFactory = new K2FileFieldBuilder(_k2Field, _k2FieldCreationInfo);
                    break;

                // This is the one case built from the creation info alone; the field captured by
                // the constructor is not passed to it.
                case "Folder":
                    builderFactory = new K2FolderFieldBuilder(_k2FieldCreationInfo);
                    break;

                case "K2SpecificFields":
                    builderFactory = new K2SpecificFieldBuilder(_k2Field, _k2FieldCreationInfo);
                    break;

                case "Lookup":
                case "LookupMulti":
                    builderFactory = new K2LookupFieldBuilder(_k2Field, _k2FieldCreationInfo);
                    break;

                case "Number":
                    builderFactory = new K2NumberFieldBuilder(_k2Field, _k2FieldCreationInfo);
                    break;

                case "TaxonomyFieldType":
                case "TaxonomyFieldTypeMulti":
                    builderFactory = new K2TaxonomyFieldBuilder(_k2Field, _k2FieldCreationInfo);
                    break;

                case "User":
                case "UserMulti":
                    builderFactory = new K2UserFieldBuilder(_k2Field, _k2FieldCreationInfo);
                    break;

                // Three choice variants, including OutcomeChoice, map to one builder, in the same
                // way that the single and multi forms of lookup, taxonomy and user share builders
                // above.
                case "MultiChoice":
                case "Choice":
                case "OutcomeChoice":
                    builderFactory = new K2ChoiceFieldBuilder(_k2Field, _k2FieldCreationInfo);
                    break;

                case "Note":
                    builderFactory = new K2MultiLineFieldBuilder(_k2Field, _k2FieldCreationInfo);
                    break;

                case "DateTime":
                    builderFactory = new K2DateTimeFieldBuilder(_k2Field, _k2FieldCreationInfo);
                    break;

                case "URL":
                    builderFactory = new K2UrlFieldBuilder(_k2Field, _k2FieldCreationInfo);
                    break;

                // Any other name, for example "Guid", falls back to K2FieldBuilderBase, so this
                // switch never throws. A misspelt key therefore gets base handling without any
                // error.
                default:
                    builderFactory = new K2FieldBuilderBase(_k2Field, _k2FieldCreationInfo);
                    break;
            }

            return (T) builderFactory;
        }

        internal K2FieldBuilderLocator(IK2Field k2Field, K2FieldCreationInfo k2FieldCreationInfo)
        {
            _k2FieldCreationInfo = k2FieldCreationInfo;
            _k2Field = k2Field;
        }
    }
}
