/*
 * Contract for a component that takes exceptions and publishes them.
 */
using System;

namespace SourceCode.MelneLin
{
    public interface IExceptionManager
    {
        void PublishException(Exception ex);
    }
}
