/*
 * Converts between the designer's email configuration model and the authoring mail objects, in
 * both directions. Deploy builds an EmailEventItem from an EmailConfiguration: it turns each
 * recipient, subject, body and attachment expression into a K2Field and takes the SMTP server from
 * the default environment field. Load goes the other way. It flattens a stored mail item into an
 * ISupportMail by reading properties by name, PopulateMailProxy turns those fields back into
 * expressions, and CreateConfig copies them onto a new EmailConfiguration. ShapesView links the
 * two directions: deploy records each recipient's internal id and dynamic flag there, and load
 * reads them back, unwrapping any Join function placed around list recipients.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using SourceCode.Framework;
using SourceCode.WebDesigner.Deployment.K2Process.SmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Email;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Design.Escalations.Action;
using SourceCode.Workflow.Design.Mail;
using SourceCode.Workflow.Design.Shapes;
using SourceCode.Workflow.Functions.Design;
using EmailEscalationAction = SourceCode.Workflow.Design.Escalations.Action.EmailEscalationAction;

namespace SourceCode.WebDesigner.Deployment.K2Process.Events.Email
{
    /// <summary>
    /// Uses Controller and ShapesView from HandlerBase; ShapesView may be null during deploy, but
    /// the recipient load path reads view items from it and needs it set.
    /// </summary>
    public class EmailEventItemHandler : HandlerBase
    {
        /// <summary>
        /// Function name given to the part that joins a list recipient into one string.
        /// </summary>
        private const string Function_Join_Name = "Join";

        /// <summary>
        /// Inner function name recognised under a Join wrapper when recipients are loaded back.
        /// </summary>
        private const string Function_Split_Name = "Split";

        private const string Function_Join_MethodDescription = "Join(Values, Seperator)";

        /// <summary>
        /// Assembly-qualified type name and method name, separated by a pipe, in the same form
        /// CreateJoinFieldPart assigns as MethodPath.
        /// </summary>
        private const string Function_Join_MethodPath = "SourceCode.Workflow.Functions.TextManipulation, SourceCode.Workflow.Functions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d|Join";

        /// <summary>
        /// Name of the Join input holding the list; on load it is read back as Inputs[0].
        /// </summary>
        private const string Function_Join_Input_Values = "Values";

        /// <summary>
        /// Name of the Join input holding the separator text.
        /// </summary>
        private const string Function_Join_Input_Seperator = "Seperator";

        public EmailEventItemHandler()
        {
        }

        public EmailEventItemHandler(ComponentController controller)
            : base(controller)
        {
        }

        /// <summary>
        /// The view passed here is the ShapesView in which ConfigureDestinationPart records
        /// recipient view items and from which LoadEmailFieldPartCollection reads them.
        /// </summary>
        public EmailEventItemHandler(ComponentController controller, ShapesView view, ProcessView processView)
            : base(controller, view, processView)
        {
        }

        /// <summary>
        /// Calls the typed overload with the handler's own Controller; a model object that is not
        /// an EmailConfiguration becomes null through the as cast, so it raises
        /// ArgumentNullException for modelItem.
        /// </summary>
        public override T Deploy<T>(object modelObject)
        {
            return (T)Deploy(Controller, modelObject as EmailConfiguration);
        }

        /// <summary>
        /// Recipients use the default arguments, so here no ";" separators or Join wrappers are
        /// added and each recipient expression becomes its own part of To, Cc or Bcc.
        /// </summary>
        public object Deploy(ComponentController controller, EmailConfiguration modelItem)
        {
            if (controller == null) { throw new ArgumentNullException("controller"); }
            if (modelItem == null) { throw new ArgumentNullException("modelItem"); }

            EmailEventItem emailEventItem = new EmailEventItem();
            // Resolved through Controller, so the controller must be set before deploy.
            emailEventItem.BaseItem.SMTPServer = GetMailServer();
            ConfigureDestinationPart(modelItem.to, emailEventItem.BaseItem.To);
            ConfigureDestinationPart(modelItem.cc, emailEventItem.BaseItem.Cc);
            ConfigureDestinationPart(modelItem.bcc, emailEventItem.BaseItem.Bcc);
            emailEventItem.BaseItem.From = CreateAuthoringModel<K2Field>(modelItem.from);
            emailEventItem.BaseItem.Subject = CreateAuthoringModel<K2Field>(modelItem.subject);
            emailEventItem.BaseItem.Body = CreateAuthoringModel<K2Field>(modelItem.body);
            PopulateAttachments(emailEventItem.BaseItem.Attachments, modelItem.attachments);
            emailEventItem.BaseItem.ToDestinationUser = modelItem.sendEmailToTaskParticipants;
            emailEventItem.BaseItem.ToOriginator = modelItem.sendEmailToWorkflowOriginator;
            // GetPriority already returns EmailPriority, so the cast changes nothing.
            emailEventItem.BaseItem.Priority = (EmailPriority)GetPriority(modelItem.mailPriority);
            return emailEventItem;
        }

        /// <summary>
        /// Passes values 1 and 2 through by number and maps every other value to 0; for example
        /// (EmailPriorityTypes)5 and (EmailPriorityTypes)0 both give (EmailPriority)0.
        /// </summary>
        private EmailPriority GetPriority(EmailPriorityTypes mailPriority)
        {
            switch (mailPriority)
            {
                case (EmailPriorityTypes)1:
                    return (EmailPriority)1;
                case (EmailPriorityTypes)2:
                    return (EmailPriority)2;
                default:
                    return (EmailPriority)0;
            }
        }

        /// <summary>
        /// Builds one K2Field with one sub-field per expression, in collection order; an empty
        /// collection gives a field with no parts. TransferToMailObjectInternal reads this shape
        /// back by taking only the parts that are K2Field.
        /// </summary>
        internal K2Field CreateMailAttachmentK2Field(VariantListCollection<Expression> expressionCollection)
        {
            if (expressionCollection == null) { throw new ArgumentNullException("expressionCollection"); }
            K2Field k2Field = new K2Field();
            foreach (Expression expression in expressionCollection)
            {
                k2Field.Parts.Add(CreateAuthoringModel<K2Field>(expression));
            }
            return k2Field;
        }

        /// <summary>
        /// Each expression becomes one attachment whose content is the converted expression and
        /// whose file name is a field holding a fixed constant value. On load, only Content is read
        /// back and the file name is dropped.
        /// </summary>
        internal MailAttachmentCollection CreateMailAttachmentCollection(PersistableContainerObject persistableContainer, VariantListCollection<Expression> expressionCollecction)
        {
            if (persistableContainer == null) { throw new ArgumentNullException("persistableContainer"); }
            if (expressionCollecction == null) { throw new ArgumentNullException("expressionCollecction"); }
            MailAttachmentCollection mailAttachmentCollection = new MailAttachmentCollection(persistableContainer);
            // An empty collection skips the loop and returns an empty collection bound to the
            // container.
            if (expressionCollecction.Count > 0)
            {
                foreach (Expression expression in expressionCollecction)
                {
                    MailAttachmentItem value = new MailAttachmentItem
                    {
                        FileName = new K2Field(new ValueTypePart("{B5EEFC50-FDC9-4AE5-BDA8-4535A414887A}")),
                        Content = CreateAuthoringModel<K2Field>(expression)
                    };
                    mailAttachmentCollection.Add(value);
                }
            }
            return mailAttachmentCollection;
        }

        /// <summary>
        /// Appends to the existing collection without clearing it first. An expression with null or
        /// empty smartFields is skipped, so blank attachment rows never reach the deployed item.
        /// </summary>
        internal void PopulateAttachments(AttachmentCollection collection, VariantListCollection<Expression> expressions)
        {
            if (collection == null) { throw new ArgumentNullException("collection"); }
            if (expressions == null) { throw new ArgumentNullException("expressions"); }
            foreach (Expression expression in expressions)
            {
                if (expression.smartFields != null && expression.smartFields.Count > 0)
                {
                    collection.Add(CreateAuthoringModel<K2Field>(expression));
                }
            }
        }

        /// <summary>
        /// Each expression becomes a part of container, in order. flag records whether a part has
        /// already been written, so a separator goes before every part except the first. For
        /// example, with includeSeparators, three recipients A, B and C give five parts: A ; B ; C.
        /// An empty collection leaves container untouched.
        /// </summary>
        internal void ConfigureDestinationPart(VariantListCollection<Expression> expressionCollection, K2Field container, bool includeSeparators = false, bool wrapInJoinFunction = false)
        {
            if (expressionCollection == null) { throw new ArgumentNullException("expressionCollection"); }
            if (container == null) { throw new ArgumentNullException("container"); }
            if (expressionCollection.Count <= 0)
            {
                return;
            }
            bool flag = false;
            foreach (Expression expression in expressionCollection)
            {
                K2Field authoringModel = CreateAuthoringModel<K2Field>(expression);
                // A field counts as a list only when every one of its parts is a list; a field
                // with no parts is never a list.
                if (IsAllListFiedParts(authoringModel))
                {
                    authoringModel.IsList = true;
                }
                if (ShapesView != null)
                {
                    // The view item is keyed to the new field and carries the expression's
                    // internalId, and its ShapeExpressionItem keeps isDynamic.
                    // LoadEmailFieldPartCollection reads both back and throws if no view item is
                    // found, so without a ShapesView here the recipients cannot be loaded again.
                    ShapeViewItem shapeViewItem = ShapesView.AddShapeViewItem("EmailK2Field", authoringModel, expression.internalId);
                    if (shapeViewItem != null)
                    {
                        shapeViewItem.ShapeExpressionItem = new ShapeExpressionItem
                        {
                            IsDynamic = expression.isDynamic
                        };
                    }
                }
                // This is the same ";" value part that LoadEmailFieldPartCollection skips, so
                // separators vanish again on load.
                if (flag && includeSeparators)
                {
                    container.Parts.Add(new ValueTypePart(";"));
                }
                // Only list fields are wrapped; with wrapping on, a scalar field is still added as
                // it is.
                if (wrapInJoinFunction && authoringModel.IsList)
                {
                    container.Parts.Add(WrapInJoin(authoringModel));
                }
                else
                {
                    container.Parts.Add(authoringModel);
                }
                flag = true;
            }
        }

        /// <summary>
        /// A non-list part comes back unchanged. A list part becomes Join(Values, ";") returning
        /// one string. Values is added before Seperator, which keeps it at Inputs[0], the position
        /// LoadFromFunctionFieldPartInput inspects.
        /// </summary>
        internal K2FieldPart WrapInJoin(K2FieldPart input)
        {
            if (input == null) { throw new ArgumentNullException("input"); }
            if (!input.IsList)
            {
                return input;
            }
            FunctionFieldPart functionFieldPart = CreateJoinFieldPart();
            SetValuesFunctionInput(functionFieldPart, input);
            SetSeperatorFunctionInput(functionFieldPart);
            return functionFieldPart;
        }

        /// <summary>
        /// The part is marked as a non-list with string value and return types, so the joined
        /// result counts as one string and not a list.
        /// </summary>
        internal FunctionFieldPart CreateJoinFieldPart()
        {
            FunctionFieldPart functionFieldPart = new FunctionFieldPart();
            functionFieldPart.WizardDefinition = new FunctionFieldPartDefinition();
            functionFieldPart.Name = "Join";
            functionFieldPart.MethodDescription = "Join(Values, Seperator)";
            functionFieldPart.ValueType = typeof(string);
            functionFieldPart.ReturnType = typeof(string);
            functionFieldPart.IsList = false;
            functionFieldPart.MethodPath = "SourceCode.Workflow.Functions.TextManipulation, SourceCode.Workflow.Functions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d|Join";
            return functionFieldPart;
        }

        /// <summary>
        /// Changes the ValueType of the caller's part to string as a side effect. The input is
        /// placed inside a new K2Field, so the wrapped field sits at Inputs[0].Value.Parts[0],
        /// which is the path used on load.
        /// </summary>
        internal void SetValuesFunctionInput(FunctionFieldPart part, K2FieldPart input)
        {
            if (part == null) { throw new ArgumentNullException("part"); }
            if (input == null) { throw new ArgumentNullException("input"); }
            input.ValueType = typeof(string);
            FunctionInput functionInput = new FunctionInput();
            functionInput.Name = "Values";
            functionInput.Type = typeof(string[]);
            functionInput.Value = new K2Field(input);
            part.Inputs.Add(functionInput);
        }

        /// <summary>
        /// The ";" separator matches the one that ConfigureDestinationPart places between
        /// recipients.
        /// </summary>
        internal void SetSeperatorFunctionInput(FunctionFieldPart part)
        {
            if (part == null) { throw new ArgumentNullException("part"); }
            FunctionInput functionInput = new FunctionInput();
            functionInput.Name = "Seperator";
            functionInput.Type = typeof(string);
            functionInput.Value = new K2Field(new ValueTypePart(";"));
            part.Inputs.Add(functionInput);
        }

        /// <summary>
        /// Returns false for null or empty parts; otherwise each part is cast to K2FieldPart, and
        /// the first non-list part ends the check with false.
        /// </summary>
        private bool IsAllListFiedParts(K2Field field)
        {
            if (field.Parts == null || (field.Parts != null && field.Parts.Count == 0))
            {
                return false;
            }
            foreach (object part in field.Parts)
            {
                if (!((K2FieldPart)part).IsList)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Uses the default environment field of SMTPField type, resolved through Controller, and
        /// returns it as a K2Field.
        /// </summary>
        private K2Field GetMailServer()
        {
            return EnvironmentFieldHandler.GetDefaultEnvironmentFieldByTypeAsK2Field(Controller, typeof(SMTPField));
        }

        /// <summary>
        /// A MailEventItem is read directly and an EmailEventItem through its BaseItem; any other
        /// object gives null. Both go through MailEventProxy, which is the only proxy type that
        /// also loads To.
        /// </summary>
        protected override object Load(PersistableObject persistableObject)
        {
            if (persistableObject == null) { throw new ArgumentNullException("persistableObject"); }
            if (persistableObject is MailEventItem)
            {
                MailEventItem mailEventItem = (MailEventItem)persistableObject;
                MailEventProxy proxy = PopulateMailProxy<MailEventProxy>(TransferToMailObject(mailEventItem));
                return CreateConfig(proxy);
            }
            if (persistableObject is EmailEventItem)
            {
                EmailEventItem emailEventItem = (EmailEventItem)persistableObject;
                MailEventProxy proxy2 = PopulateMailProxy<MailEventProxy>(TransferToMailObject(emailEventItem.BaseItem));
                return CreateConfig(proxy2);
            }
            return null;
        }

        /// <summary>
        /// A null proxy gives a configuration with every member left at its default. The body's
        /// html flag is set to the opposite of richText, so exactly one of the two is true.
        /// </summary>
        internal EmailConfiguration CreateConfig(MailEventProxy proxy)
        {
            EmailConfiguration emailConfiguration = new EmailConfiguration();
            if (proxy != null)
            {
                emailConfiguration.from = proxy.From;
                emailConfiguration.to = proxy.To;
                emailConfiguration.cc = proxy.Cc;
                emailConfiguration.bcc = proxy.Bcc;
                emailConfiguration.subject = proxy.Subject;
                emailConfiguration.body = proxy.Body;
                emailConfiguration.body.richText = proxy.Body.richText;
                emailConfiguration.body.html = !proxy.Body.richText;
                emailConfiguration.attachments = proxy.Attachments;
                emailConfiguration.mailPriority = proxy.MailPriority;
            }
            return emailConfiguration;
        }

        /// <summary>
        /// These typed overloads all share the same reflection-based copy in
        /// TransferToMailObjectInternal.
        /// </summary>
        public static ISupportMail TransferToMailObject(NotificationMessage notificationMessage)
        {
            return TransferToMailObjectInternal(notificationMessage);
        }

        public static ISupportMail TransferToMailObject(MailEventItem mailEventItem)
        {
            return TransferToMailObjectInternal(mailEventItem);
        }

        public static ISupportMail TransferToMailObject(EmailEscalationAction emailEscalationAction)
        {
            return TransferToMailObjectInternal(emailEscalationAction);
        }

        public static ISupportMail TransferToMailObject(EmailItemBase emailItemBase)
        {
            return TransferToMailObjectInternal(emailItemBase);
        }

        /// <summary>
        /// Works on any object by matching public property names exactly. A missing From, To, Cc,
        /// Bcc, Subject or Body leaves that member null, and a missing Priority leaves the default
        /// MailPriority.
        /// </summary>
        internal static ISupportMail TransferToMailObjectInternal(object mailPropertyObject)
        {
            if (mailPropertyObject == null) { throw new ArgumentNullException("mailPropertyObject"); }
            MailObject mailObject = new MailObject();
            PropertyInfo[] properties = mailPropertyObject.GetType().GetProperties();
            if (properties != null && properties.Length != 0)
            {
                mailObject.From = (K2Field)properties.FirstOrDefault((PropertyInfo p) => p.Name.Equals("From"))?.GetValue(mailPropertyObject);
                mailObject.To = (K2Field)properties.FirstOrDefault((PropertyInfo p) => p.Name.Equals("To"))?.GetValue(mailPropertyObject);
                mailObject.Cc = (K2Field)properties.FirstOrDefault((PropertyInfo p) => p.Name.Equals("Cc"))?.GetValue(mailPropertyObject);
                mailObject.Bcc = (K2Field)properties.FirstOrDefault((PropertyInfo p) => p.Name.Equals("Bcc"))?.GetValue(mailPropertyObject);
                mailObject.Subject = (K2Field)properties.FirstOrDefault((PropertyInfo p) => p.Name.Equals("Subject"))?.GetValue(mailPropertyObject);
                mailObject.Body = (K2Field)properties.FirstOrDefault((PropertyInfo p) => p.Name.Equals("Body"))?.GetValue(mailPropertyObject);
                PropertyInfo propertyInfo = properties.FirstOrDefault((PropertyInfo p) => p.Name.Equals("Priority"));
                if (propertyInfo != null)
                {
                    mailObject.MailPriority = (EmailPriorityTypes)propertyInfo.GetValue(mailPropertyObject);
                }
                // Attachments are tested against three shapes, in order, and the first match
                // returns. A MailAttachmentCollection contributes the Content of each item. A
                // K2Field contributes only those parts that are themselves K2Field. An
                // AttachmentCollection contributes each field. Any other value, or none, leaves
                // Attachments empty.
                object value = properties.FirstOrDefault((PropertyInfo p) => p.Name.Equals("Attachments"))?.GetValue(mailPropertyObject);
                MailAttachmentCollection mailAttachmentCollection = value as MailAttachmentCollection;
                if (mailAttachmentCollection != null)
                {
                    foreach (MailAttachmentItem item in mailAttachmentCollection)
                    {
                        mailObject.Attachments.Add(item.Content);
                    }
                    return mailObject;
                }
                K2Field k2Field = value as K2Field;
                if (k2Field != null)
                {
                    foreach (object part in k2Field.Parts)
                    {
                        if (part is K2Field)
                        {
                            mailObject.Attachments.Add((K2Field)part);
                        }
                    }
                    return mailObject;
                }
                AttachmentCollection attachmentCollection = value as AttachmentCollection;
                if (attachmentCollection != null)
                {
                    foreach (K2Field item2 in attachmentCollection)
                    {
                        mailObject.Attachments.Add(item2);
                    }
                }
            }
            return mailObject;
        }

        /// <summary>
        /// T decides which proxy is built, and only MailEventProxy gets To filled. Cc and Bcc are
        /// read through their Parts, so mailObject must have non-null Cc and Bcc fields.
        /// </summary>
        public T PopulateMailProxy<T>(ISupportMail mailObject) where T : IMailProxy
        {
            if (mailObject == null) { throw new ArgumentNullException("mailObject"); }
            IMailProxy mailProxy = null;
            if (typeof(T) == typeof(TaskNotificationProxy))
            {
                mailProxy = new TaskNotificationProxy();
            }
            if (typeof(T) == typeof(MailEventProxy))
            {
                mailProxy = new MailEventProxy();
                if (mailObject.To != null)
                {
                    LoadEmailFieldPartCollection(mailObject.To.Parts, ((MailEventProxy)mailProxy).To);
                }
            }
            mailProxy.From = CreateModelObject<Expression>(mailObject.From, ShapesView, null);
            LoadEmailFieldPartCollection(mailObject.Cc.Parts, mailProxy.Cc);
            LoadEmailFieldPartCollection(mailObject.Bcc.Parts, mailProxy.Bcc);
            mailProxy.Subject = CreateModelObject<Expression>(mailObject.Subject, ShapesView, null);
            foreach (K2Field attachment in mailObject.Attachments)
            {
                mailProxy.Attachments.Add(CreateModelObject<Expression>(attachment, ShapesView, null));
            }
            // The RichEditMode session flag is on only while the body is converted and is turned
            // off afterwards, so the body is converted in rich edit mode while the recipients,
            // subject and attachments before it are not.
            Controller.SessionVariable("RichEditMode", true);
            mailProxy.Body = CreateModelObject<Expression>(mailObject.Body, ShapesView, null);
            Controller.SessionVariable("RichEditMode", false);
            mailProxy.MailPriority = mailObject.MailPriority;
            return (T)mailProxy;
        }

        /// <summary>
        /// Rebuilds recipient expressions from the parts written by ConfigureDestinationPart. ";"
        /// separators are skipped, Join wrappers are unwrapped first, and any other part is
        /// converted as it is.
        /// </summary>
        internal void LoadEmailFieldPartCollection(K2FieldPartCollection k2FieldPartCollection, VariantListCollection<Expression> destination)
        {
            if (k2FieldPartCollection == null) { throw new ArgumentNullException("k2FieldPartCollection"); }
            if (destination == null) { throw new ArgumentNullException("destination"); }
            foreach (K2FieldPart item in k2FieldPartCollection)
            {
                if (item is ValueTypePart && item.Text.Equals(";"))
                {
                    continue;
                }
                Expression expression = new Expression();
                ShapeViewItem shapeViewItem = new ShapeViewItem();
                // When no wrapper is recognised, the expression and view item both come from the
                // part itself.
                if (!LoadFromFunctionFieldPartInput(item, ref expression, ref shapeViewItem))
                {
                    expression = CreateModelObject<Expression>(item, ShapesView, null);
                    shapeViewItem = ShapesView.ItemData.GetViewItem<ShapeViewItem>(item);
                }
                // Each recipient part must have a view item in ShapesView; otherwise the load
                // stops with InvalidOperationException.
                if (shapeViewItem != null)
                {
                    expression.isDynamic = shapeViewItem.ShapeExpressionItem.IsDynamic;
                    expression.internalId = shapeViewItem.InternalId;
                }
                else
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Resources.ViewDataNotSet, "EmailModelExpression"));
                }
                destination.Add(expression);
            }
        }

        /// <summary>
        /// Returns true only when fieldPart is a Join wrapper of the shape WrapInJoin produces. In
        /// that case the expression comes from the Values input, and the view item from the field
        /// inside it, which is the one ConfigureDestinationPart registered. On false, expression
        /// and shapeViewItem are left as passed in.
        /// </summary>
        internal bool LoadFromFunctionFieldPartInput(K2FieldPart fieldPart, ref Expression expression, ref ShapeViewItem shapeViewItem)
        {
            if (fieldPart is FunctionFieldPart)
            {
                FunctionFieldPart functionFieldPart = fieldPart as FunctionFieldPart;
                // Guard: the first input must hold a K2Field with at least one part, otherwise the
                // part is not treated as a wrapper. For example, a Join with no inputs returns
                // false.
                if (functionFieldPart.Inputs.Count() == 0
                    || functionFieldPart.Inputs[0].Value == null
                    || functionFieldPart.Inputs[0].Value.Parts.Count == 0
                    || !(functionFieldPart.Inputs[0].Value.Parts[0] is K2Field)
                    || (functionFieldPart.Inputs[0].Value.Parts[0] as K2Field).Parts.Count == 0)
                {
                    return false;
                }
                if (string.Equals(functionFieldPart.Name, "Join", StringComparison.OrdinalIgnoreCase)
                    && functionFieldPart.Inputs.Count() > 0
                    && functionFieldPart.Inputs[0].Value != null
                    && functionFieldPart.Inputs[0].Value.Parts.Count > 0
                    && functionFieldPart.Inputs[0].Value.Parts[0] is K2Field)
                {
                    // Join is unwrapped only when the wrapped field starts with a SmartObject,
                    // conditional or function part. A Join around a field starting with a plain
                    // value part falls through, and the whole Join is converted as it is.
                    if ((functionFieldPart.Inputs[0].Value.Parts[0] as K2Field).Parts[0] is SmartObjectFieldPart
                        || (functionFieldPart.Inputs[0].Value.Parts[0] as K2Field).Parts[0] is ConditionalFieldPart
                        || (functionFieldPart.Inputs[0].Value.Parts[0] as K2Field).Parts[0] is FunctionFieldPart)
                    {
                        expression = CreateModelObject<Expression>(functionFieldPart.Inputs[0].Value, ShapesView, null);
                        shapeViewItem = ShapesView.ItemData.GetViewItem<ShapeViewItem>(functionFieldPart.Inputs[0].Value.Parts[0]);
                        return true;
                    }
                }
                // Second pattern: a Join whose wrapped field starts with a Split function.
                if ((functionFieldPart.Inputs[0].Value.Parts[0] as K2Field).Parts[0] is FunctionFieldPart)
                {
                    FunctionFieldPart functionFieldPart2 = (functionFieldPart.Inputs[0].Value.Parts[0] as K2Field).Parts[0] as FunctionFieldPart;
                    if (string.Equals(functionFieldPart.Name, "Join", StringComparison.OrdinalIgnoreCase)
                        && string.Equals(functionFieldPart2.Name, "Split", StringComparison.OrdinalIgnoreCase)
                        && functionFieldPart.Inputs.Count() > 0
                        && functionFieldPart.Inputs[0].Value != null
                        && functionFieldPart.Inputs[0].Value.Parts.Count > 0
                        && functionFieldPart.Inputs[0].Value.Parts[0] is K2Field)
                    {
                        expression = CreateModelObject<Expression>(functionFieldPart.Inputs[0].Value, ShapesView, null);
                        shapeViewItem = ShapesView.ItemData.GetViewItem<ShapeViewItem>(functionFieldPart.Inputs[0].Value.Parts[0]);
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
