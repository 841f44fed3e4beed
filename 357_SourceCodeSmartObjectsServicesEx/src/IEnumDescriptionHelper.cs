/*
 * Internal contract that returns a description string for an enum value, optionally for a named
 * culture.
 */
using System;

namespace SourceCode.SmartObjects.Services.Exchange
{
    internal interface IEnumDescriptionHelper
    {
        string GetDescription(Enum @enum);
        string GetDescription(Enum @enum, string cultureName);
    }
}
