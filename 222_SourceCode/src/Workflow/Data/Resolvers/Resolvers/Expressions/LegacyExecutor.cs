using System;
using System.IO;
using SourceCode.Workflow.Data.Resolvers.Resolvers.Expressions.V1;
using SourceCode.Expressions.Sceil;

namespace SourceCode.Workflow.Data.Resolvers.Resolvers.Expressions
{
    /// <summary>
    /// Intended for legacy deployments of expressions thanks to it having zero headers - the data will be deemeded to be the 
    /// fallback protocol that is not version specific
    /// </summary>
    public class LegacyExecutor : IExpressionExecutor
    {
        /// <summary>
        /// Events for passing place holder requests to lower parts of the system
        /// </summary>
        public event EventHandler<PlaceholderRequestEventArgs> PlaceholderRequested;

        /// <summary>
        /// Events for passing 
        /// </summary>
        public event EventHandler<FunctionCallEventArgs> FunctionCalled;

        /// <summary>
        /// We wont use headers for this executor, instead it will be a fallback
        /// </summary>
        public byte[] Header
        {
            get { return null; }
        }

        /// <summary>
        /// Executes the expression byte code
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public object Execute(Stream stream)
        {
            //read the whole thing y'all
            byte[] protocol = new byte[stream.Length - stream.Position];
            stream.Read(protocol, 0, protocol.Length);
            
            //Create an expression
            CompiledExpression expr = new CompiledExpression(protocol);

            //Fire away
            expr.RequestPlaceholder += new EventHandler<PlaceholderRequestEventArgs>(expr_RequestPlaceholder);

            try
            {
                return expr.Run();
            }
            finally
            {
                expr.RequestPlaceholder -= new EventHandler<PlaceholderRequestEventArgs>(expr_RequestPlaceholder);
            }
        }

        void expr_RequestPlaceholder(object sender, PlaceholderRequestEventArgs e)
        {
            //Pass the event back up the chain
            if (PlaceholderRequested != null)
                PlaceholderRequested(this, e);
        }

        /// <summary>
        /// Creates a new instance of this data executor
        /// </summary>
        /// <returns></returns>
        public IExpressionExecutor Clone()
        {
            return new LegacyExecutor();
        }
    }
}
