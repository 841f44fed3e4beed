/*
 * Three serializable mapping kinds, Property, Constant and Value, numbered 0 to 2.
 */
using System;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Types
{
    [Serializable]
    public enum MappingType
    {
        Property,
        Constant,
        Value
    }
}
