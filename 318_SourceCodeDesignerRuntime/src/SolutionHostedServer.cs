namespace SourceCode.Designer.Runtime
{
    using System;
    using System.Collections.Generic;
    using SourceCode.Designer.ComponentModel;

    /// <summary>
    /// Hosts solutions and applies instructions to them.
    /// </summary>
    public class SolutionHostedServer : IDisposable
    {
        private IServiceProvider _parentServiceProvider;
        internal bool _disposed;

        /// <summary>
        /// Initializes a new instance of <see cref="SolutionHostedServer"/>
        /// </summary>
        /// <param name="serviceProvider">The service provider which is used to lookup services</param>
        public SolutionHostedServer(IServiceProvider serviceProvider)
        {
            _parentServiceProvider = serviceProvider;
        }

        /// <summary>
        /// Creates a new solution.
        /// </summary>
        /// <param name="displayName">Display name of the solution</param>
        /// <returns></returns>
        public string CreateSolution(string displayName)
        {
            // Disposing the new solution flushes it, so it is stored before its identifier is
            // returned.
            using (var solution = Solution.Create(_parentServiceProvider, displayName))
                return solution.ItemId;
        }

        /// <summary>
        /// Loads a solution from an id and return the item id.
        /// </summary>
        /// <param name="id">The id of the solution</param>
        /// <returns>The solutions item id</returns>
        public string OpenSolution(string id)
        {
            // Open returns null when the stream is absent, and that case fails here when ItemId is
            // read.
            using (var solution = Solution.Open(_parentServiceProvider, id))
                return solution.ItemId;
        }

        /// <summary>
        /// Opens the specified solution and applies the specified instructions to it.
        /// </summary>
        /// <param name="solutionId">The identifier of the solution to apply the instructions onto</param>
        /// <param name="instructions">The instructions to apply to the specified items</param>
        public void QueueInstructions(string solutionId, IEnumerable<IInstruction> instructions)
        {
            // The solution is disposed and so flushed after the instructions run, which saves
            // their changes; if an instruction throws, the changes made before it are still saved.
            using (var solution = Solution.Open(_parentServiceProvider, solutionId))
                solution.ApplyInstructions(instructions);
        }

        /// <summary>
        /// Dispose pattern
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _disposed = true;
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
