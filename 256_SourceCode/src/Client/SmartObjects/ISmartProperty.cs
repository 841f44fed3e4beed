/*
 * A cloneable name and string value pair, passed as list execution parameters.
 */
using System;

namespace SourceCode.Client.SmartObjects
{
    public interface ISmartProperty : ICloneable
    {
        string Name { get; set; }

        string Value { get; set; }
    }
}
