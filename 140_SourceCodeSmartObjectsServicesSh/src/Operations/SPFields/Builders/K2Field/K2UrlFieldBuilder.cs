/*
 * Extends the base URL field by turning its numeric DisplayFormat into the text stored under
 * SharePointField.DisplayFormat.
 */
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.K2Field
{
    internal class K2UrlFieldBuilder : K2FieldBuilderBase
    {
        internal K2UrlFieldBuilder(IK2Field k2Field, K2FieldCreationInfo k2FieldCreationInfo) : base(k2Field, k2FieldCreationInfo)
        {
        }

        public override IList<IK2Field> Create()
        {
            IK2Field k2Field = base.Create().FirstOrDefault();

            if (k2Field == null)
            {
                return null;
            }
            
            int displayFormat = k2Field.GetProperty<int>("DisplayFormat");
            // Only 0 maps to "hyperlink"; any other value, such as 1, maps to "image".
            k2Field.SetProperty(SharePointField.DisplayFormat, displayFormat == 0 ? "hyperlink" : "image");
            return new List<IK2Field> { k2Field };
        }
    }
}
