using System;
using System.Linq;

namespace SourceCode.Configuration.Checklist
{
    // This is used to avoid exception throwing in async/await, this will wrap
    // and suppress any exceptions and simply return default(T) from the method.
    public static class Try
    {
        public static T Run<T>(Func<T> value)
        {
            try
            {
                return value();
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// Every delegate runs, even after one succeeds. The result is the last value that did not
        /// throw, or default(T) when all throw or none are given.
        /// </summary>
        public static T Any<T>(params Func<T>[] values)
        {
            var result = default(T);

            for (int i = 0; i < values.Length; ++i)
            {
                try
                {
                    result = values[i]();
                }
                catch
                {
                }
            }

            return result;
        }
    }
}
