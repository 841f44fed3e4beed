/*
 * Builds content type fields and rewrites a built field into a content type id field. Create
 * delegates to the base builder and wraps its first result in a one-item list, or returns null if
 * the base gives nothing. K2ComputedFieldBuilder calls Create twice and passes the second result
 * to the static adjuster.
 */
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.K2Field
{
    /// <summary>
    /// <see cref="IK2FieldBuilder"/> for content type fields
    /// </summary>
    internal class K2ContentTypeFieldBuilder : K2FieldBuilderBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="k2Field">The source CALRELIO field.</param>
        /// <param name="k2FieldCreationInfo">The generation information needed to create a CALRELIO field.</param>
        internal K2ContentTypeFieldBuilder(IK2Field k2Field, K2FieldCreationInfo k2FieldCreationInfo)
            : base(k2Field, k2FieldCreationInfo) { }

        /// <summary>
        /// <see cref="IK2FieldBuilder"/>
        /// </summary>
        public override IList<IK2Field> Create()
        {
            IK2Field k2Field = base.Create().FirstOrDefault();
            if (k2Field == null)
                return null;

            // Any further results from the base builder are dropped.
            return new List<IK2Field>() { k2Field };
        }

        /// <summary>
        /// Changes the given field in place, so the caller's object becomes the id field:
        /// read-only, service-defined and typed "Computed". Only the title follows
        /// useInternalFieldNames, while the internal name is "ContentTypeId" either way.
        /// </summary>
        public static void AdjustFieldPropertiesForServiceDefinedField(IK2Field k2Field, bool useInternalFieldNames)
        {
            k2Field.SetProperty(SharePointField.Title, useInternalFieldNames ? "ContentTypeId" : "Content Type Id");
            k2Field.SetProperty(SharePointField.InternalName, "ContentTypeId");
            k2Field.SetProperty(K2Fields.ServiceDefinedField, true);
            k2Field.SetProperty(SharePointField.ReadOnlyField, true);
            k2Field.SetProperty(SharePointField.TypeAsString, "Computed");
        }
    }
}
