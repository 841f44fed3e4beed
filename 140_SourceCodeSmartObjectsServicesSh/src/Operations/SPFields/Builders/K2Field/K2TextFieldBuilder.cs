/*
 * Extends the base text field so that it always carries a MaxLength, defaulting to 255 when none
 * can be read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.K2Field
{
    internal class K2TextFieldBuilder : K2FieldBuilderBase
    {
        internal K2TextFieldBuilder(IK2Field k2Field, K2FieldCreationInfo k2FieldCreationInfo) : base(k2Field, k2FieldCreationInfo)
        {
        }

        public override IList<IK2Field> Create()
        {
            IK2Field k2Field = base.Create().FirstOrDefault();

            if (k2Field == null)
            {
                return null;
            }

            Int32 maxLength;
            // When TryGetProperty yields an Int32, that value is written back. Otherwise 255 is
            // stored, so later code can rely on MaxLength being set.
            if (k2Field.TryGetProperty(SharePointField.MaxLength, out maxLength))
            {
                k2Field.SetProperty(SharePointField.MaxLength, maxLength);
            }
            else
            {
                k2Field.SetProperty(SharePointField.MaxLength, 255);
            }

            return new List<IK2Field> { k2Field };
        }
    }
}
