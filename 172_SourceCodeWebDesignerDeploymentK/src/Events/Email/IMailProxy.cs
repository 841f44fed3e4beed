using System.Collections.Generic;
using System.Linq;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;

using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Email;

namespace SourceCode.WebDesigner.Deployment.K2Process.Events.Email
{
	/// <summary>
	/// Represents the task mail object
	/// </summary> 
	public interface IMailProxy
	{
		/// <summary>
		/// Gets or sets the from.
		/// </summary>
		/// <value>The from.</value>
		Expression From { get; set; }
		/// <summary>
		/// Gets or sets the Cc.
		/// </summary>
		/// <value>The CC.</value>
		VariantListCollection<Expression> Cc { get; set; }
		/// <summary>
		/// Gets or sets the Bcc.
		/// </summary>
		/// <value>The BCC.</value>
		VariantListCollection<Expression> Bcc { get; set; }
		/// <summary>
		/// Gets or sets the subject.
		/// </summary>
		/// <value>The subject.</value>
		Expression Subject { get; set; }
		/// <summary>
		/// Gets or sets the body.
		/// </summary>
		/// <value>The body.</value>
		Expression Body { get; set; }
		/// <summary>
		/// Gets or sets the attachments.
		/// </summary>
		/// <value>The attachments.</value>
		VariantListCollection<Expression> Attachments { get; set; }
		/// <summary>
		/// Gets or sets the mail priority.
		/// </summary>
		/// <value>The mail priority.</value>
		EmailPriorityTypes MailPriority { get; set; }
	}

	/// <summary>
	/// Mail settings as authoring fields, where IMailProxy holds them as designer expressions;
	/// unlike IMailProxy this also carries a To field.
	/// </summary>
	public interface ISupportMail
	{
		/// <summary>
		/// Gets or sets the from.
		/// </summary>
		/// <value>The from.</value>
		K2Field From { get; set; }
		/// <summary>
		/// Gets or sets to.
		/// </summary>
		/// <value>To.</value>
		K2Field To { get; set; }
		/// <summary>
		/// Gets or sets the Cc
		/// </summary>
		/// <value>The Cc</value>
		K2Field Cc { get; set; }
		/// <summary>
		/// Gets or sets the Bcc.
		/// </summary>
		/// <value>The Bcc</value>
		K2Field Bcc { get; set; }
		/// <summary>
		/// Gets or sets the subject.
		/// </summary>
		/// <value>The subject.</value>
		K2Field Subject { get; set; }
		/// <summary>
		/// Gets or sets the body.
		/// </summary>
		/// <value>The body.</value>
		K2Field Body { get; set; }
		/// <summary>
		/// Gets or sets the attachments.
		/// </summary>
		/// <value>The attachments.</value>
		List<K2Field> Attachments { get; set; }
		/// <summary>
		/// Gets or sets the mail priority.
		/// </summary>
		/// <value>The mail priority.</value>
		EmailPriorityTypes MailPriority { get; set; }
	}
}
