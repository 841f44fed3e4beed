/*
 * Declares one method by which a collection reports its item Type.
 */
using System;
using SourceCode.Framework;

namespace SourceCode.SmartObjects.Authoring
{
    public interface IPersistableObjectCollection
    {
        Type GetItemType();
    }
}
