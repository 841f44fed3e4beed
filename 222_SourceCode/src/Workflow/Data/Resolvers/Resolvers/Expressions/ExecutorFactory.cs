using System;
using SourceCode.Expressions.Sceil;
using System.Collections.Generic;
using SourceCode.Expressions.Sceil.Definitions.TypeResolvers;
using SourceCode.Expressions.Sceil.Build;

using Protocol1 = SourceCode.Workflow.Data.Resolvers.Resolvers.Expressions.V1;
using Protocol2 = SourceCode.Expressions.Sceil;

namespace SourceCode.Workflow.Data.Resolvers.Resolvers.Expressions
{
    /// <summary>
    /// The executor factory will decide based on the byte code header which type of executor to deploy for the execution of the expression
    /// </summary>
    public class ExecutorFactory
    {
        static IExpressionExecutor _fallback;
        static SortedDictionary<int, List<IExpressionExecutor>> _executors;
 
        /// <summary>
        /// Static constructor to set up the default executors
        /// </summary>
        static ExecutorFactory()
        {
            // Executors are grouped by header length. The SortedDictionary makes GetExecutor try
            // shorter headers first.
            _executors = new SortedDictionary<int, List<IExpressionExecutor>>();

            //Add the default fallback (or legacy fallback)
            AddExecutor(new LegacyExecutor());
            AddExecutor(new SceilExecutor());
        }

        /// <summary>
        /// Adds an executor to the collection. Executors who return a header with a length of zero will be deemed to be the
        /// fallback executor and would usually be the executor to evaluate code older expressions
        /// </summary>
        /// <param name="executor"></param>
        public static void AddExecutor(IExpressionExecutor executor)
        {
            //We need to use a fallback if the HEADER HAS NO LENGTH
            if (executor.Header == null || executor.Header.Length == 0)
            {
                // Only one fallback is kept, so a later headerless executor replaces an earlier
                // one.
                _fallback = executor;
                return;
            }

            List<IExpressionExecutor> executors;
            if (_executors.TryGetValue(executor.Header.Length, out executors) == false)
            {
                _executors.Add(executor.Header.Length, executors = new List<IExpressionExecutor>());
            }

            executors.Add(executor);
        }

        /// <summary>
        /// Retrieves an executor based on it's byte code header - an executor rejects (or accepts) it's byte code based on its header, 
        /// therefore multiple versions of executors can be added and will only take their own unique byte code and ignore others.
        /// </summary>
        /// <param name="byteCode">Byte code, this will be checked to the configured executors based on the header data of the byte code</param>
        /// <returns></returns>
        public static IExpressionExecutor GetExecutor(System.IO.Stream byteCode)
        {
            //We need not move the position in the stream
            long origPos = byteCode.Position;

            //GO through all the configured lengths of the headers
            foreach (KeyValuePair<int, List<IExpressionExecutor>> header in _executors)
            {
                byte[] data = new byte[header.Key];

                //Move byte code back to origional position
                byteCode.Position = origPos;
                // Read may return fewer bytes than asked. The unread tail stays zero, and it is
                // still compared against the header.
                byteCode.Read(data, 0, header.Key);

                foreach (IExpressionExecutor executor in header.Value)
                {
                    bool found = true;

                    for (int i = 0; i < data.Length; i++)
                    {
                        if (data[i] != executor.Header[i])
                        {
                            found = false;
                            break;
                        }
                    }

                    //get out of outache as we have a match
                    if (found)
                        return executor.Clone();
                }
            }

            //Reset byte code position
            byteCode.Position = origPos;

            //Return fallback
            return _fallback.Clone();
        }
    }
}
