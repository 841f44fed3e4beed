/*
 * Passes a multi-line text field through unchanged. The base builder's copy is wrapped in a new
 * one-item list, and null is returned when no copy is produced.
 */
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.K2Field
{
  internal class K2MultiLineFieldBuilder : K2FieldBuilderBase
  {
    internal K2MultiLineFieldBuilder(IK2Field k2Field, K2FieldCreationInfo k2FieldCreationInfo)
      : base(k2Field, k2FieldCreationInfo) { }
    
    public override IList<IK2Field> Create()
    {
      // Get the base field
      IK2Field field = base.Create().FirstOrDefault();
      if (field == null)
      {
        return null;
      }
      return new List<IK2Field>
      {
        field
      };
    }
  }
}
