/*
 * Declares an empty internal WorklistHeader type and a public WorklistHeaders type that implements
 * IEnumerable explicitly and holds no items.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace SourceCode.Workflow.Management
{
    class WorklistHeader
    {
    }
    public class WorklistHeaders : System.Collections.IEnumerable
    {
        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            throw new System.Exception("The method or operation is not implemented.");
        }
    }
}
