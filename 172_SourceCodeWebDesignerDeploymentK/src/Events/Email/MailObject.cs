/*
 * Plain data holders for mail settings: MailObject keeps sender, recipients, subject, body and
 * attachments as K2Field values, while MailProxy and its subclasses keep them as Expression values
 * and lists. Each constructor creates its collections so callers can add to them at once, while
 * the single-value properties start out null. MailProxy has no To member; MailEventProxy adds a To
 * list, and TaskNotificationProxy adds nothing.
 */
using System.Collections.Generic;
using SourceCode.Workflow.Authoring;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Email;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;

namespace SourceCode.WebDesigner.Deployment.K2Process.Events.Email
{
    public class MailObject : ISupportMail
    {
        public MailObject()
        {
            // Only Attachments is a list here; To, Cc and Bcc each hold a single K2Field and start
            // as null.
            this.Attachments = new List<K2Field>();
        }
        public K2Field From { get; set; }
        public K2Field To { get; set; }
        public K2Field Cc { get; set; }
        public K2Field Bcc { get; set; }
        public K2Field Subject { get; set; }
        public K2Field Body { get; set; }
        public List<K2Field> Attachments { get; set; }
        public EmailPriorityTypes MailPriority { get; set; }
    }

    public class MailProxy : IMailProxy
    {
        public MailProxy()
        {
            Cc = new VariantListCollection<Expression>();
            Bcc = new VariantListCollection<Expression>();
            Attachments = new VariantListCollection<Expression>();
        }

        public Expression From { get; set; }
        public VariantListCollection<Expression> Cc { get; set; }
        public VariantListCollection<Expression> Bcc { get; set; }
        public Expression Subject { get; set; }
        public Expression Body { get; set; }
        public VariantListCollection<Expression> Attachments { get; set; }
        public EmailPriorityTypes MailPriority { get; set; }
    }

    public class TaskNotificationProxy : MailProxy
    {
    }

    public class MailEventProxy : MailProxy
    {
        public MailEventProxy()
        {
            To = new VariantListCollection<Expression>();
        }

        public VariantListCollection<Expression> To { get; set; }
    }
}
