using System;
using System.IO;
using SourceCode.Expressions.Sceil;

namespace SourceCode.Workflow.Data.Resolvers.Resolvers.Expressions
{
    /// <summary>
    /// Executor for the SCEIL bytecode
    /// </summary>
    public class SceilExecutor : IExpressionExecutor
    {

        /// <summary>
        /// Streams that begin with these two bytes are routed here by ExecutorFactory.
        /// </summary>
        static readonly byte[] _header = new byte[] { 0x0C, 0x0D };


        /// <summary>
        /// Events for passing place holder requests to lower parts of the system
        /// </summary>
        public event EventHandler<PlaceholderRequestEventArgs> PlaceholderRequested;

        /// <summary>
        /// Events for passing 
        /// </summary>
        public event EventHandler<FunctionCallEventArgs> FunctionCalled;

        /// <summary>
        /// Headers for the version 2 protocol - our protocol VERSION data
        /// </summary>
        public byte[] Header{ get { return _header; } }

        /// <summary>
        /// Executes the expression byte code
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public object Execute(Stream stream)
        {
            //load the stream as a SCEIL program
            SceilProgram program = new SceilProgram();
            // Handlers are attached after Load. Any placeholder or function request made during
            // loading is not forwarded.
            program.Load(stream);
            program.PlaceholderRequested += new EventHandler<PlaceholderRequestEventArgs>(program_PlaceholderRequested);
            program.FunctionCalled += new EventHandler<FunctionCallEventArgs>(program_FunctionCalled);

            try
            {
                return program.Execute();
            }
            finally
            {
                // Detached in finally even when Execute throws.
                program.PlaceholderRequested -= new EventHandler<PlaceholderRequestEventArgs>(program_PlaceholderRequested);
                program.FunctionCalled -= new EventHandler<FunctionCallEventArgs>(program_FunctionCalled);
            }
        }

        void program_FunctionCalled(object sender, FunctionCallEventArgs e)
        {
            if (FunctionCalled != null)
                FunctionCalled(this, e);
        }

        void program_PlaceholderRequested(object sender, PlaceholderRequestEventArgs e)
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
            return new SceilExecutor();
        }
    }
}
