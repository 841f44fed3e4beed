namespace SourceCode.Deployment.Management
{
    using System;
    using System.Runtime.Serialization;
    using SourceCode.ComponentModel;
    using SourceCode.ComponentModel.Design;

    /// <summary>
    /// The state that is called when removing the conflict of a comparison result.
    /// </summary>
    [Serializable]
    public class BeginRemoveComparisonState : SyncState
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BeginRemoveComparisonState"/> class.
        /// </summary>
        /// <param name="result">The comparison result.</param>
        public BeginRemoveComparisonState(ComparisonResult result)
        {
            // The cast to object forces a reference check that bypasses any overloaded equality
            // operator.
            if ((object)result == null)
            {
                throw new ArgumentNullException("result");
            }

            Result = result;
        }

        private BeginRemoveComparisonState(SerializationInfo info, StreamingContext context)
        {
            // The key "Result" must match the one written in GetObjectData, or a restored state
            // loses its comparison result.
            Result = (ComparisonResult)info.GetValue("Result", typeof(ComparisonResult));
        }

        public override SyncState Execute(IServiceProvider provider)
        {
            var session = provider.GetRequiredService<Session>();

            // Result has a public setter, so it can be null after construction even though the
            // constructor rejects null.
            if ((object)Result != null)
            {
                session.RemoveConflict(Result);
            }

            // Returning null means there is no next state, so the workflow ends after this step.
            return null;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Result", Result, typeof(ComparisonResult));
        }

        public ComparisonResult Result { get; set; }
    }
}
