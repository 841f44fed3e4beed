/*
 * Two parameterless serializable exception types, SkipException and ProjectRefException, carrying
 * no data beyond their type.
 */
using System;

namespace SourceCode.Runtime.Services.Workflow
{

    [Serializable()]
    internal class SkipException : Exception
    {
        // Constructors
        public SkipException()
        {
        }
    }


    [Serializable()]
    internal class ProjectRefException : Exception
    {
        // Constructors
        public ProjectRefException()
        {
        }
    }
}
