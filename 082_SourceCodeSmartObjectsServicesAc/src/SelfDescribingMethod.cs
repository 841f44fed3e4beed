/*
 * Abstract base for SmartObject methods that describe themselves: the constructor records the name
 * and the custom properties, then calls six abstract builders in a fixed order and assigns each
 * result to the matching Method member.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement
{
    public abstract class SelfDescribingMethod : Method
    {
        protected IEnumerable<Property> CustomProperties { get; private set; }

        public SelfDescribingMethod(String name, IEnumerable<Property> customProperties)
        {
            // This is set first because subclass GetInputProperties reads it during the calls
            // below; null becomes an empty sequence so those loops need no check.
            CustomProperties = customProperties ?? new List<Property>().AsEnumerable();

            Name = name;
            // These overrides run before the subclass constructor body, so they must not depend on
            // subclass instance state.
            Type = GetMethodType();
            MetaData = GetMetaData();
            ReturnProperties = GetReturnProperties();
            InputProperties = GetInputProperties();
            MethodParameters = GetMethodParameters();
            Validation.RequiredProperties = GetRequiredProperties();
        }

        protected abstract MethodType GetMethodType();
        protected abstract MetaData GetMetaData();
        protected abstract ReturnProperties GetReturnProperties();
        protected abstract InputProperties GetInputProperties();
        protected abstract MethodParameters GetMethodParameters();
        protected abstract RequiredProperties GetRequiredProperties();

    }
}
