using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.WebDesigner.Deployment.K2Process.ErrorLocation
{
    /// <summary>
    /// Error location helper based on the object.
    /// </summary>
    static internal class ErrorLocationHelper
    {
        /// <summary>
        /// Gets the error object description information.
        /// </summary>
        /// <param name="modelObject">The model object.</param>
        /// <returns></returns>
        static internal ErrorObjectDescriptionInfo GetErrorObjectDescriptionInfo(object modelObject)
        {
            // A null model is replaced by a plain object so GetType still works; the result then
            // has ItemType System.Object, an empty Title and no parent candidacy.
            if (modelObject == null)
            {
                modelObject = new object();
            }
            var itemDescriptionData = new ErrorObjectDescriptionInfo();
            itemDescriptionData.Title = string.Empty;
            itemDescriptionData.ItemType = modelObject.GetType();
            // These checks run in order and each later match overwrites Title, so a ConfiguredRule
            // always ends up titled with its type name.
            if (modelObject is NamedObject srcModel)
            {
                itemDescriptionData.DirectParentCandidate = true;
                // A blank title falls back to the system name.
                itemDescriptionData.Title = string.IsNullOrWhiteSpace(srcModel.title) ? srcModel.systemName : srcModel.title;
                itemDescriptionData.SystemName = srcModel.systemName;
            }
            if (modelObject is ConfiguredSmartField csfModel)
            {
                itemDescriptionData.DirectParentCandidate = true;
                itemDescriptionData.Title = string.IsNullOrWhiteSpace(csfModel.title) ? csfModel.customTitle : csfModel.title;
            }
            if (modelObject is ConfiguredRule)
            {
                itemDescriptionData.DirectParentCandidate = true;
                itemDescriptionData.Title = itemDescriptionData.ItemType.Name;
            }
            return itemDescriptionData;
        }

        /// <summary>
        /// Builds the friendly exception.
        /// </summary>
        /// <param name="exceptionMessage">The exception message.</param>
        /// <param name="validatedComponent">The validated component.</param>
        /// <param name="itemDescriptionData">The item description data.</param>
        /// <returns></returns>
        internal static string BuildFriendlyException(string exceptionMessage, ValidatedComponent validatedComponent, ErrorObjectDescriptionInfo itemDescriptionData)
        {
            if (validatedComponent == null)
            {
                throw new ArgumentNullException(nameof(validatedComponent));
            }

            var processStack = new List<ErrorObjectDescriptionInfo>();

            object currentModelObject = validatedComponent.parent;
            bool directParentAdded = false;
            // Walks upward from the component's parent until a parent is null, so processStack
            // holds ancestors nearest first.
            while (currentModelObject != null)
            {
                var currentType = currentModelObject.GetType();
                var activityItemDescriptionData = GetErrorObjectDescriptionInfo(currentModelObject);
                // Only the nearest ancestor that is a candidate is marked, so later candidates
                // further up never become the direct parent.
                if (directParentAdded == false && activityItemDescriptionData.DirectParentCandidate)
                {
                    activityItemDescriptionData.IsDirectParent = true;
                    directParentAdded = true;
                }
                processStack.Add(activityItemDescriptionData);
                currentModelObject = (currentModelObject as ValidatedComponent).parent;
            }

            // With no match, FirstOrDefault on this struct yields a default value whose ItemType
            // and Title are null, not a null reference.
            var directParentInfo = processStack.FirstOrDefault(x => x.IsDirectParent);
            var directParentTitle = directParentInfo.Title;
            var directParentType = directParentInfo.ItemTypeName;
            var currentActivity = processStack.FirstOrDefault(x => x.ItemType == typeof(Activity));
            var currentEvent = processStack.FirstOrDefault(x => x.ItemType == typeof(Event));
            // A default result has a null ItemType; the fallback then accepts types whose
            // immediate base type is Event.
            if (currentEvent.ItemType == null)
            {
                currentEvent = processStack.FirstOrDefault(x => x.ItemType.BaseType == typeof(Event));
            }
            // The reversal must follow the searches above, which rely on nearest-first order;
            // afterwards the stack reads from root down.
            processStack.Reverse();
            var stackData = string.Empty;
            // Each item renders as, for example, "Activity 'Approve'[act1] >", and the whole
            // string ends with "> Stack End.".
            processStack.ForEach(item => stackData += FormatStringTitle(item.ItemTypeName, item.Title, item.SystemName) + " >");
            stackData += " Stack End.";
            // Suppresses the direct parent when it is the same event or activity, so it is not
            // named twice. Equality compares only ItemType and Title.
            if (directParentInfo.Equals(currentEvent) || directParentInfo.Equals(currentActivity))
            {
                directParentTitle = string.Empty;
                directParentType = string.Empty;
            }

            var objectName = GetObjectNameData(itemDescriptionData);
            var eventTitle = currentEvent.Title;
            var eventSystemName = currentEvent.SystemName;
            var activityTitle = currentActivity.Title;
            var activitySystemName = currentActivity.SystemName;
            // Example result: " in Rule 'Check' in Event 'Send'[ev1] in Activity 'Approve'[act1]".
            var parentObjectName = GetParentObjectNameData(eventTitle, eventSystemName, activityTitle, activitySystemName, directParentTitle, directParentType);

            return $"Missing reference at {objectName} {parentObjectName}. Error: {exceptionMessage}. Stack Location : {stackData}";
        }

        /// <summary>
        /// Gets the name of the object.
        /// </summary>
        /// <param name="descriptionData">The description data.</param>
        /// <returns></returns>
        internal static string GetObjectNameData(ErrorObjectDescriptionInfo descriptionData)
        {
            // The struct is passed by value, so this default only affects the local copy, not the
            // caller's value.
            if (descriptionData.ItemType == null)
            {
                descriptionData.ItemType = typeof(object);
            }
            if (string.IsNullOrWhiteSpace(descriptionData.Title))
            {
                return $"{descriptionData.ItemType.Name}";
            }
            return $"{descriptionData.ItemType.Name} '{descriptionData.Title}'";
        }

        /// <summary>
        /// Gets the name of the parent object.
        /// </summary>
        /// <param name="eventTitle">The event title.</param>
        /// <param name="eventSystemName">The event system name.</param>
        /// <param name="activityTitle">The activity title.</param>
        /// <param name="activitySystemName">The activity system name.</param>
        /// <param name="directParentTitle">The direct parent title.</param>
        /// <param name="directParentType">The direct parent type.</param>
        /// <returns></returns>
        internal static string GetParentObjectNameData(string eventTitle, string eventSystemName, string activityTitle, string activitySystemName, string directParentTitle, string directParentType)
        {
            var currentActivity = string.Empty;
            var currentEvent = string.Empty;
            var currentPlusOne = string.Empty;
            var directParent = string.Empty;
            // Without an event or activity title nothing is returned, even when a direct parent is
            // known.
            if (string.IsNullOrWhiteSpace(eventTitle) && string.IsNullOrWhiteSpace(activityTitle))
            {
                return string.Empty;
            }
            if (!string.IsNullOrWhiteSpace(activityTitle))
            {
                currentActivity = FormatStringTitle(" in Activity", activityTitle, activitySystemName);
            }
            if (!string.IsNullOrWhiteSpace(eventTitle))
            {
                currentEvent = FormatStringTitle(" in Event", eventTitle, eventSystemName);
            }
            if (!string.IsNullOrWhiteSpace(directParentType))
            {
                // The direct parent is formatted without a system name.
                directParent = FormatStringTitle($" in {directParentType}", directParentTitle); ;
            }
            // Parts run from innermost to outermost: direct parent, event, then activity.
            return $"{directParent}{currentPlusOne}{currentEvent}{currentActivity}";
        }

        /// <summary>
        /// Throws the error location exception.
        /// </summary>
        /// <param name="modelObject">The model object.</param>
        /// <param name="exception">The exception.</param>
        /// <param name="controller">The controller.</param>
        /// <exception cref="Exception">
        /// </exception>
        internal static void ThrowErrorLocationException(object modelObject, Exception exception, ComponentController controller)
        {
            var itemDescriptionData = GetErrorObjectDescriptionInfo(modelObject);
            var exceptionMessage = string.Empty;
            // Only validated components get a located message; any other model rethrows the
            // original exception.
            if (modelObject is ValidatedComponent component)
            {
                exceptionMessage = BuildFriendlyException(exception.Message, component, itemDescriptionData);
            }

            if (string.IsNullOrWhiteSpace(exceptionMessage))
            {
                throw exception;
            }
            else
            {
                // The flag is set only when a wrapped exception is thrown; the original is kept as
                // the inner exception.
                controller.SessionVariables["BlockNewExceptions"] = true;
                throw new Exception($"{exceptionMessage}", exception);
            }
        }

        /// <summary>
        /// Formats the string title.
        /// </summary>
        /// <param name="originalString">The original string.</param>
        /// <param name="title">The title.</param>
        /// <param name="systemName">Name of the system.</param>
        /// <returns></returns>
        internal static string FormatStringTitle(string originalString, string title, string systemName = "")
        {
            // A blank title yields just the label and drops the system name. Example: ("Activity",
            // "Approve", "act1") gives "Activity 'Approve'[act1]".
            if (!string.IsNullOrWhiteSpace(title))
            {
                // A whitespace-only system name is still bracketed, because this check uses
                // IsNullOrEmpty.
                return $"{originalString} '{title}'{(!string.IsNullOrEmpty(systemName) ? $"[{systemName}]" : "")}";
            }
            return $"{originalString}";
        }
    }

    /// <summary>
    /// Simple structure that holds a description of an particular item.
    /// </summary>
    struct ErrorObjectDescriptionInfo : IEquatable<ErrorObjectDescriptionInfo>
    {
        /// <summary>
        /// Gets or sets the type of the item.
        /// </summary>
        /// <value>
        /// The type of the item.
        /// </value>
        public Type ItemType { get; set; }
        /// <summary>
        /// Gets the name of the item type.
        /// </summary>
        /// <value>
        /// The name of the item type.
        /// </value>
        public string ItemTypeName
        {
            get
            {
                // A default instance has no type and reports an empty name.
                if (this.ItemType != null)
                {
                    return this.ItemType.Name;
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title { get; set; }
        /// <summary>
        /// Gets or sets the name of the system.
        /// </summary>
        /// <value>
        /// The name of the system.
        /// </value>
        public string SystemName { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [direct parent candidate].
        /// </summary>
        /// <value>
        /// <c>true</c> if [direct parent candidate]; otherwise, <c>false</c>.
        /// </value>
        public bool DirectParentCandidate { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is direct parent.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is direct parent; otherwise, <c>false</c>.
        /// </value>
        public bool IsDirectParent { get; set; }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="lhs">The LHS.</param>
        /// <param name="rhs">The RHS.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator ==(ErrorObjectDescriptionInfo lhs, ErrorObjectDescriptionInfo rhs)
        {
            return lhs.Equals(rhs);
        }
        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="lhs">The LHS.</param>
        /// <param name="rhs">The RHS.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator !=(ErrorObjectDescriptionInfo lhs, ErrorObjectDescriptionInfo rhs)
        {
            return !lhs.Equals(rhs);
        }
        /// <summary>
        /// Determines whether the specified object is equal to this instance.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>
        ///   <c>true</c> if the specified object is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return obj is ErrorObjectDescriptionInfo && Equals((ErrorObjectDescriptionInfo)obj);
        }
        /// <summary>
        /// Determines whether the specified <see cref="ErrorObjectDescriptionInfo" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="ErrorObjectDescriptionInfo" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(ErrorObjectDescriptionInfo other)
        {
            // Two values with null type and null title, such as default instances, compare equal.
            if (BothNull(other))
            {
                return true;
            }
            var typeCheck = this.ItemType == other.ItemType;
            var titleCheck = this.Title == other.Title;
            return typeCheck && titleCheck;
        }
        /// <summary>
        /// Determines whether both items are null.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns></returns>
        private bool BothNull(ErrorObjectDescriptionInfo other)
        {
            bool typeCheck = false;
            bool titleCheck = false;
            if (this.ItemType == null && other.ItemType == null)
            {
                typeCheck = true;
            }
            if (this.Title == null && other.Title == null)
            {
                titleCheck = true;
            }
            if (typeCheck && titleCheck)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // The hash combines the same two fields that Equals compares, so equal values hash
            // alike.
            return (ItemType == null ? 0 : ItemType.GetHashCode()) ^ (Title == null ? 0 : Title.GetHashCode());
        }
    }
}
