using System.Collections;

using SourceCode.Framework;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// Creates a notification (email) message to be sent to a recipient.
	/// </summary>
	public class NotificationMessage : PersistableContainerObject
	{
		private K2Field _subject;
		private K2Field _body;
		private K2Field _cc;
		private K2Field _from;
		private K2Field _bcc;
		private K2Field _attachments;
		private bool _htmlEmail;
		private bool _isHTMLTemplate;

		public NotificationMessage()
		{
			// HTML is the default for new messages; OnLoad may turn it off for older custom
			// notifications that never stored the flag.
			_htmlEmail = true;
		}

		/// <summary>
		/// The subject of the email message to send to the recipient.
		/// </summary>
		/// <remarks>
		/// This property can contain references to other K2 objects in a K2 standard
		/// field part. For example, you may want the email message subject to include the
		/// the process folio: it could be something like "Task performed by: [Process.Folio]".
		/// </remarks>
		public K2Field Subject
		{
			get
			{
				// Each field is created lazily through the setter, so the new K2Field is owned by
				// this message and a change notification is raised.
				if (_subject == null)
					Subject = new K2Field(this);
				return _subject;
			}
			set => OnNotifyPropertyChanged(nameof(Subject), ref _subject, value);
		}

		/// <summary>
		/// The body text of the email message to send to the recipient.
		/// </summary>
		/// <remarks>
		/// This property can contain references to other K2 objects in a K2 standard
		/// field part. For example, you may want the email message body to include references
		/// to data fields in the process or others within the K2 system.
		/// </remarks>
		public K2Field Body
		{
			get
			{
				if (_body == null)
					Body = new K2Field(this);
				return _body;
			}
			set => OnNotifyPropertyChanged(nameof(Body), ref _body, value);
		}

		/// <summary>
		/// Property that allows the user to specify an email address which will be used to request a work item.
		/// </summary>
		public K2Field From
		{
			get
			{
				if (_from == null)
					From = new K2Field(this);
				return _from;
			}
			set => OnNotifyPropertyChanged(nameof(From), ref _from, value);
		}

		/// <summary>
		/// The Bcc (blind carbon copy) address or addresses to use when sending a notification (email).
		/// </summary>
		public K2Field Bcc
		{
			get
			{
				if (_bcc == null)
					Bcc = new K2Field(this);
				return _bcc;
			}
			set => OnNotifyPropertyChanged(nameof(Bcc), ref _bcc, value);
		}

		/// <summary>
		/// The Cc (carbon copy) address or addresses to use when sending a notification (email).
		/// </summary>
		public K2Field Cc
		{
			get
			{
				if (_cc == null)
					Cc = new K2Field(this);
				return _cc;
			}
			set => OnNotifyPropertyChanged(nameof(Cc), ref _cc, value);
		}

		/// <summary>
		/// The full path for the attachment or attachments file when mailing (email).
		/// </summary>
		public K2Field Attachments
		{
			get
			{
				if (_attachments == null)
					Attachments = new K2Field(this);
				return _attachments;
			}
			set => OnNotifyPropertyChanged(nameof(Attachments), ref _attachments, value);
		}

		/// <summary>
		/// Property that determines if email will be sent as Html formatted text. Default is true.
		/// </summary>
		public bool HTMLEmail
		{
			get => _htmlEmail;
			set => OnNotifyPropertyChanged(nameof(HTMLEmail), ref _htmlEmail, value);
		}

		/// <summary>
		/// Property that determines if email message has to treated as template that needs additional 
		/// processing.
		/// </summary>
		public bool IsHTMLTemplate
		{
			get => _isHTMLTemplate;
			set => OnNotifyPropertyChanged(nameof(IsHTMLTemplate), ref _isHTMLTemplate, value);
		}

		/// <summary>
		/// NotificationMessage can never return a contained list.
		/// </summary>
		protected override IEnumerable ContainedList => null;

		/// <summary>
		/// Overridden to save the inherent instance elements of this instance.
		/// </summary>
		/// <param name="content">The serialization info object to serialize values to.</param>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// Empty or never-created fields are not written, so loading leaves them null and the
			// getters recreate them on demand.
			if (!K2Field.IsNullOrEmpty(_subject))
				content.SetProperty(nameof(Subject), _subject);

			if (!K2Field.IsNullOrEmpty(_body))
				content.SetProperty(nameof(Body), _body);

			if (!K2Field.IsNullOrEmpty(_from))
				content.SetProperty(nameof(From), _from);

			if (!K2Field.IsNullOrEmpty(_cc))
				content.SetProperty(nameof(Cc), _cc);

			if (!K2Field.IsNullOrEmpty(_bcc))
				content.SetProperty(nameof(Bcc), _bcc);

			if (!K2Field.IsNullOrEmpty(_attachments))
				content.SetProperty(nameof(Attachments), _attachments);

			// Both flags are always written, so a saved message never falls back to the legacy
			// default below when reloaded.
			content.SetProperty(nameof(HTMLEmail), _htmlEmail);

			content.SetProperty(nameof(IsHTMLTemplate), _isHTMLTemplate); // default false
		}

		/// <summary>
		/// Overridden to load the inherent instance elements from within the <paramref name="content"/>
		/// serialization info object passed to the method.
		/// </summary>
		/// <param name="content">The serialization info object to deserialize instance elements from.</param>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty(nameof(Subject)))
				Subject = (K2Field)content.GetPropertyAsPersistableObject(nameof(Subject));

			if (content.HasProperty(nameof(Body)))
				Body = (K2Field)content.GetPropertyAsPersistableObject(nameof(Body));

			if (content.HasProperty(nameof(From)))
				From = (K2Field)content.GetPropertyAsPersistableObject(nameof(From));

			if (content.HasProperty(nameof(Cc)))
				Cc = (K2Field)content.GetPropertyAsPersistableObject(nameof(Cc));

			if (content.HasProperty(nameof(Bcc)))
				Bcc = (K2Field)content.GetPropertyAsPersistableObject(nameof(Bcc));

			if (content.HasProperty(nameof(Attachments)))
				Attachments = (K2Field)content.GetPropertyAsPersistableObject(nameof(Attachments));

			if (content.HasProperty(nameof(HTMLEmail)))
			{
				_htmlEmail = content.GetPropertyAsBoolean(nameof(HTMLEmail));
			}
			else
			{
				// If the email is a custom notification and no HTMLEmail has been specified, we
				// need to set HtmlEmail to false (which was the old behavior).
				EventItem.EventItemSerializationState state = null;
				// The enclosing event item pushes its serialization state; with no state on the
				// stack the HTML default of true is kept.
				if (EventItem.SerializationStates != null && EventItem.SerializationStates.Count > 0)
					state = EventItem.SerializationStates.Peek();

				if (state != null)
				{
					// Only set _htmlEmail = false if the serialization state has a UseCustomNotification
					// value and that value is true.
					if (state.HasUseCustomNotification && state.UseCustomNotification)
						_htmlEmail = false;
				}
			}

			if (content.HasProperty(nameof(IsHTMLTemplate)))
				_isHTMLTemplate = content.GetPropertyAsBoolean(nameof(IsHTMLTemplate));
		}

		/// <summary>
		/// Provides the implementation for cloning the instance.
		/// </summary>
		/// <typeparam name="T">The type of value to clone.</typeparam>
		/// <returns>A clone of this instance.</returns>
		public override T Clone<T>()
		{
			// Fields are deep-cloned one by one so the copy never shares K2Field instances with
			// this message.
			NotificationMessage msg = base.Clone<NotificationMessage>();

			if (!K2Field.IsNullOrEmpty(_subject))
				msg.Subject = _subject.Clone<K2Field>();

			if (!K2Field.IsNullOrEmpty(_body))
				msg.Body = _body.Clone<K2Field>();

			if (!K2Field.IsNullOrEmpty(_from))
				msg.From = _from.Clone<K2Field>();

			if (!K2Field.IsNullOrEmpty(_cc))
				msg.Cc = _cc.Clone<K2Field>();

			if (!K2Field.IsNullOrEmpty(_bcc))
				msg.Bcc = _bcc.Clone<K2Field>();

			if (!K2Field.IsNullOrEmpty(_attachments))
				msg.Attachments = _attachments.Clone<K2Field>();

			// Flags are copied through the setters, so the clone raises change notifications for
			// them.
			msg.HTMLEmail = _htmlEmail;
			msg.IsHTMLTemplate = _isHTMLTemplate;

			return msg as T;
		}
	}
}
