using System;
using System.Collections.Generic;

using SourceCode.WebDesigner.Deployment.K2Process.Events.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.Workflow.Design.Shapes;

namespace SourceCode.WebDesigner.Deployment.K2Process.Exceptions
{
    /// <summary>
    /// An exception to be thrown when trying to map a nonexistent environment field.
    /// </summary>
    public class EnvironmentFieldException : Exception
    {
        /// <summary>
        /// The environment field name.
        /// </summary>
        private string _environmentFieldName;

        /// <summary>
        /// The name of the parent activity.
        /// </summary>
        private string _activityCustomName;

        /// <summary>
        /// Initializes a new instance of the <see cref="EnvironmentFieldException" /> class.
        /// </summary>
        /// <param name="controller">The <see cref="ComponentController"/> instance.</param>
        /// <param name="environmentFieldName">The environment field name.</param>
        public EnvironmentFieldException(ComponentController controller, string environmentFieldName)
        {
            // The activity name shown in the message is taken from the entry at key 0 of the user
            // event lookup, so the constructor throws if that session map has no such entry.
            this._activityCustomName = controller.SessionVariable<Dictionary<int, UserTaskEvent>>(ClientEventHandler.userEventLookup)[0].DisplayName;
            this._environmentFieldName = environmentFieldName;
        }

        /// <summary>
        /// Overrides the `Message` property.
        /// </summary>
        public override string Message
        {
            get
            {
                // The message is built on each read from the resource format, with the activity
                // name as the first argument and the field name as the second.
                return string.Format(Resources.EnvironmentFieldDoesNotExist, this._activityCustomName, this._environmentFieldName);
            }
        }
    }
}
