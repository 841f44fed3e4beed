/*
 * Receives consistency-check feedback text through IConsistencyRecognizer and forwards it to the
 * OnGiveFeedbackToClient delegate only when one is set; as a MarshalByRefObject, it can be called
 * across application domains.
 */
using System;
using System.Xml.Serialization;
using SourceCode.ServiceObjectModel;
using SourceCode.ServiceObjectModel.Core;
using SourceCode.ServiceObjectModel.Core.Metadata;
using SourceCode.ServiceObjectModel.Core.Runtime;


namespace SourceCode.ServiceObjectModel.Core.ConsistencyCheck
{
    public class ConsistencyRecognizerClient : MarshalByRefObject, IConsistencyRecognizer
    {

        public void GiveFeedback(string Text)
        {
            if (OnGiveFeedbackToClient != null)
                OnGiveFeedbackToClient(Text);
        }

        public OnGiveFeedback OnGiveFeedbackToClient;
    }
}
