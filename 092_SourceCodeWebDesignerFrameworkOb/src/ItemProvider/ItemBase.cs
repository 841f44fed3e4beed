/*
 * Generic item base requiring a reference type with a parameterless constructor plus a convertible
 * value type for item kinds.
 */
using System;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider
{
    [Component(0)]
    public partial class ItemBase<IItemImplementation, IItemTypeEnum> 
        where IItemImplementation : class, new()
        where IItemTypeEnum : struct, IConvertible
    {
        public ItemBase()
        {
            // All construction-time setup happens through this call.
            InitializeComponent();
        }
    }
}
