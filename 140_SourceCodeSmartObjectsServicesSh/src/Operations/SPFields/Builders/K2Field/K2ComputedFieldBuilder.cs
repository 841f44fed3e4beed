/*
 * Expands one computed field into the list of fields to expose, choosing by the field's internal
 * name. It first runs the base builder and keeps only its first result, returning null when there
 * is none. A content type field yields two entries built by K2ContentTypeFieldBuilder, the second
 * reshaped into a content type id field. A link template name field gets a new title, and any
 * other field passes through as is.
 */
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.K2Field
{
    /// <summary>
    /// <see cref="IK2FieldBuilder"/> for computed fields
    /// </summary>
    internal class K2ComputedFieldBuilder : K2FieldBuilderBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="k2Field">The source CALRELIO field.</param>
        /// <param name="k2FieldCreationInfo">The generation information needed to create a CALRELIO field.</param>
        internal K2ComputedFieldBuilder(IK2Field k2Field, K2FieldCreationInfo k2FieldCreationInfo)
            : base(k2Field, k2FieldCreationInfo) { }

        /// <summary>
        /// <see cref="IK2FieldBuilder"/>
        /// </summary>
        public override IList<IK2Field> Create()
        {
            IK2Field k2Field = base.Create().FirstOrDefault();
            if (k2Field == null)
                return null;

            List<IK2Field> k2Builds = new List<IK2Field>();

            // The match ignores case through ToLowerInvariant, so an internal name of
            // "ContentType" reaches the first case.
            switch (k2Field.GetProperty<string>(SharePointField.InternalName).ToLowerInvariant())
            {
                case "contenttype":
                    {
                        IK2Field content = new K2ContentTypeFieldBuilder(k2Field, K2FieldCreationInfo).Create().FirstOrDefault();
                        k2Builds.Add(content);

                        // The same source field is built a second time, and this result is
                        // rewritten into the id field, so the list holds the content field
                        // followed by the id field.
                        IK2Field contentId = new K2ContentTypeFieldBuilder(k2Field, K2FieldCreationInfo).Create().FirstOrDefault();
                        K2ContentTypeFieldBuilder.AdjustFieldPropertiesForServiceDefinedField(contentId, base.K2FieldCreationInfo.UseInternalFieldNames);

                        k2Builds.Add(contentId);
                    }
                    break;
                case "linktemplatename":
                    {
                        // With internal names the title is "TemplateName", otherwise "Template
                        // Name".
                        k2Field.SetProperty(SharePointField.Title, base.K2FieldCreationInfo.UseInternalFieldNames ? "TemplateName" : "Template Name");
                        k2Builds.Add(k2Field);
                    }
                    break;
                default:
                    k2Builds.Add(k2Field);
                    break;
            }
            return k2Builds;
        }
    }
}
