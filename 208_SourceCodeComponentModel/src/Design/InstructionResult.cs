/*
 * Holds the outcome of applying or reverting one change, with a ResultStatus, a message and an
 * optional exception kept by the SyncState base. Merge folds another result into this one, and
 * Execute returns the instance unchanged.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace SourceCode.ComponentModel.Design
{
    /// <summary>
    /// Result of an Instruction
    /// </summary>
    [Serializable()]
    public class InstructionResult : SyncState
    {
        /// <summary>
        /// Initializes instance of <see cref="InstructionResult"/> class.
        /// </summary>
        /// <param name="resultStatus">Resultsratus.</param>
        public InstructionResult(ResultStatus resultStatus)
            : base(resultStatus)
        {

        }

        ///<summary>
        /// Special constructore needed for serialization.
        ///</summary>
        ///<param name="info"></param>
        ///<param name="context"></param>
        protected InstructionResult(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {

        }

        /// <summary>
        /// Initializes instance of <see cref="InstructionResult"/> class.
        /// </summary>
        /// <param name="resultStatus"><see cref="ResultStatus"/> of the <see cref="Instruction"/>.</param>
        /// <param name="message">Verbose description.</param>
        public InstructionResult(ResultStatus resultStatus, string message) : base(resultStatus, message)
        {

        }

        /// <summary>
        /// Initializes instance of <see cref="InstructionResult"/> class.
        /// </summary>
        /// <param name="resultStatus"><see cref="ResultStatus"/> of the <see cref="Instruction"/>.</param>
        /// <param name="message">Verbose description.</param>
        /// <param name="exception"><see cref="Exception"/> that might have caused the result of the <see cref="Instruction"/>.</param>
        /// <remarks>Exception can be null</remarks>
        public InstructionResult(ResultStatus resultStatus, string message, Exception exception)
            : base(resultStatus, message, exception)
        {
            
        }

        /// <summary>
        /// Merges the specified result with this one.
        /// </summary>
        /// <param name="resultResult">The result result.</param>
        public void Merge(InstructionResult resultResult)
        {
            // Error is sticky: a merged Success or Error replaces the status unless it is already
            // Error. Example: starting from None, merging Success gives Success, a later Error
            // gives Error, and a further Success leaves it Error. A merged None leaves the status
            // as it was.
            switch (resultResult.Status)
            {
                case ResultStatus.Success:
                case ResultStatus.Error:
                    //an error is never overridden
                    if (Status != ResultStatus.Error)
                        Status = resultResult.Status;
                    break;
                case ResultStatus.None:
                    //Donothing - none is default state.
                    break;
            }

            // The first non-empty message is taken as it is. After that, each merged message is
            // appended on a new line, even when that message is empty.
            if (string.IsNullOrEmpty(Message))
                Message = resultResult.Message;
            else
                Message = Message + Environment.NewLine + resultResult.Message;
        }

        /// <summary>
        /// It is only in sets we take action.
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        public override SyncState Execute(IServiceProvider provider)
        {
            // Takes no action and returns the same instance.
            return this;
        }
    }
}
