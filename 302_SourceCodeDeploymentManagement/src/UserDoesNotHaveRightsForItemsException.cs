/*
 * Exception that names a required right and, optionally, the items the user lacks it for. Its
 * Message lists those items, and the items survive serialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using SourceCode.ComponentModel;

namespace SourceCode.Deployment.Management
{
    [Serializable]
    public class UserDoesNotHaveRightsForItemsException : Exception
    {
        public UserDoesNotHaveRightsForItemsException(string rightRequired)
            : base(string.Format(Properties.Resources.UserDoesNotHaveRightsForItemsExceptionBaseMessage, rightRequired))
        {
        }

        public UserDoesNotHaveRightsForItemsException(string rightRequired, IEnumerable<TypeRef> items)
            : this(rightRequired)
        {
            Items = items;
        }

        protected UserDoesNotHaveRightsForItemsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Read back as List<TypeRef>, the type GetObjectData stores, so the two must stay in
            // step.
            Items = (IEnumerable<TypeRef>)info.GetValue("Items", typeof(List<TypeRef>));
        }

        public IEnumerable<TypeRef> Items
        {
            get;
            set;
        }

        public override string Message
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                builder.AppendLine(base.Message);

                // Without items the message is just the base text followed by a newline.
                if (Items != null && Items.Any())
                {
                    builder.AppendLine();
                    builder.AppendLine(Properties.Resources.UserDoesNotHaveRightsForItemsExceptionItemsHeader);

                    foreach (TypeRef item in Items)
                    {
                        // The item namespace is parsed, and its first and second parts fill the
                        // detail format along with the display name and name.
                        FormalNamespace formalNamespace = FormalNamespace.Parse(item.Namespace);
                        builder.AppendLine(string.Format(Properties.Resources.UserDoesNotHaveRightsForItemsExceptionItemsDetail, formalNamespace[0].ItemName, item.DisplayName, item.Name, formalNamespace[1].ItemName));
                    }
                }

                return builder.ToString();
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // ToList copies a lazy sequence into a concrete list the serializer can store; null
            // stays null.
            info.AddValue("Items", Items == null ? null : Items.ToList(), typeof(List<TypeRef>));
        }
    }
}
