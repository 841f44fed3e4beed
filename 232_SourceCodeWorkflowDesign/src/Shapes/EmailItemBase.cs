using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Functions.Design;

namespace SourceCode.Workflow.Design.Shapes
{
	/// <summary>
	/// The base class for email design items
	/// </summary>
	public class EmailItemBase : PersistableContainerObject
	{
		#region Constants

		/// <summary>
		/// Function_Join_Name Datafield const
		/// </summary>
		const string Function_Join_Name = "Join";
		/// <summary>
		/// Function_Join_MethodPath Datafield const
		/// </summary>
		const string Function_Join_MethodPath = "SourceCode.Workflow.Functions.TextManipulation, SourceCode.Workflow.Functions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d|Join";
		/// <summary>
		/// Function_Join_MethodDescription Datafield const
		/// </summary>
		const string Function_Join_MethodDescription = "Join(Values, Seperator)";

		/// <summary>
		/// Function_Join_Input_Values Datafield const
		/// </summary>
		const string Function_Join_Input_Values = "Values";
		/// <summary>
		/// Function_Join_Input_Seperator Datafield const
		/// </summary>
		const string Function_Join_Input_Seperator = "Seperator";

		#endregion

		/// <summary>
		/// The default constructor
		/// </summary>
		public EmailItemBase()
		{
		}

		#region Public Properties

		K2Field _smtpServer;
		/// <summary>
		/// The K2Field value of the smtp server
		/// </summary>
		public K2Field SMTPServer
		{
			get
			{
				// Created lazily so callers never see null; assigning through the setter raises a
				// change notification on first read.
				if (_smtpServer == null)
					SMTPServer = new K2Field(this);

				return _smtpServer;
			}
			set { OnNotifyPropertyChanged(nameof(SMTPServer), ref _smtpServer, value); }
		}

		K2Field _from;
		/// <summary>
		/// The K2Field value of who the email is from
		/// </summary>
		public K2Field From
		{
			get
			{
				if (_from == null)
					From = new K2Field(this);

				return _from;
			}
			set { OnNotifyPropertyChanged(nameof(From), ref _from, value); }
		}

		
		K2Field _to;
		/// <summary>
		/// The K2Field value of who the email is to
		/// </summary>
		public K2Field To
		{
			get
			{
				if (_to == null)
					To = new K2Field(this);

				return _to;
			}
			set { OnNotifyPropertyChanged(nameof(To), ref _to, value); }
		}


		K2Field _cc;
		/// <summary>
		/// The K2Field value of who the email is CC'ed to
		/// </summary>
		public K2Field Cc
		{
			get
			{
				if (_cc == null)
					Cc = new K2Field(this);

				return _cc;
			}
			set { OnNotifyPropertyChanged(nameof(Cc), ref _cc, value); }
		}

		K2Field _bcc;
		/// <summary>
		/// The K2Field value of who the email is BCC'ed to
		/// </summary>
		public K2Field Bcc
		{
			get
			{
				if (_bcc == null)
					Bcc = new K2Field(this);

				return _bcc;
			}
			set { OnNotifyPropertyChanged(nameof(Bcc), ref _bcc, value); }
		}

		bool _toDestinationUser;
		/// <summary>
		/// If the destination user is to be added to the recipients
		/// </summary>
		public bool ToDestinationUser
		{
			get { return _toDestinationUser; }
			set { OnNotifyPropertyChanged(nameof(ToDestinationUser), ref _toDestinationUser, value); }
		}

		bool _toOriginator;
		/// <summary>
		/// If the originator is to be added to the recipients
		/// </summary>
		public bool ToOriginator
		{
			get { return _toOriginator; }
			set { OnNotifyPropertyChanged(nameof(ToOriginator), ref _toOriginator, value); }
		}

		K2Field _subject;
		/// <summary>
		/// The K2Field value of the emails subject
		/// </summary>
		public K2Field Subject
		{
			get
			{
				if (_subject == null)
					Subject = new K2Field(this);

				return _subject;
			}
			set { OnNotifyPropertyChanged(nameof(Subject), ref _subject, value); }
		}

		EmailPriority _priority;
		/// <summary>
		/// The EmailPriority value of the emails priority
		/// </summary>
		public EmailPriority Priority
		{
			get { return _priority; }
			set { OnNotifyPropertyChanged(nameof(Priority), ref _priority, value); }
		}

		K2Field _body;
		/// <summary>
		/// The K2Field value of the emails body
		/// </summary>
		public K2Field Body
		{
			get
			{
				if (_body == null)
					Body = new K2Field(this);

				return _body;
			}
			set { OnNotifyPropertyChanged(nameof(Body), ref _body, value); }
		}

		AttachmentCollection _attachments;
		/// <summary>
		/// The collection of attachments on the email
		/// </summary>
		public AttachmentCollection Attachments
		{
			get
			{
				if (_attachments == null)
					Attachments = new AttachmentCollection(this);

				return _attachments;
			}
			set { OnNotifyPropertyChanged(nameof(Attachments), ref _attachments, value); }
		}

		#endregion

		#region Overrides of PersistableObject

		/// <summary>
		/// The design item contains no list
		/// </summary>
		protected override IEnumerable ContainedList
		{
			get { return null; }
		}

		/// <summary>
		/// Dispose of the design items resources
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Only fields already created are disposed, so disposing never forces the lazy
				// getters to allocate.
				_smtpServer?.Dispose();
				_from?.Dispose();
				_to?.Dispose();
				_cc?.Dispose();
				_bcc?.Dispose();
				_subject?.Dispose();
				_body?.Dispose();
				_attachments?.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Clone the design item
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public override T Clone<T>()
		{
			// Fields left empty or at their default are not copied, so the clone keeps its own
			// lazily created defaults for them.
			EmailItemBase obj = base.Clone<EmailItemBase>();

			if (!K2Field.IsNullOrEmpty(_smtpServer))
				obj.SMTPServer = _smtpServer.Clone<K2Field>();

			if (!K2Field.IsNullOrEmpty(_from))
				obj.From = _from.Clone<K2Field>();

			if (!K2Field.IsNullOrEmpty(_to))
				obj.To = _to.Clone<K2Field>();

			if (!K2Field.IsNullOrEmpty(_cc))
				obj.Cc = _cc.Clone<K2Field>();

			if (!K2Field.IsNullOrEmpty(_bcc))
				obj.Bcc = _bcc.Clone<K2Field>();

			if (_toDestinationUser)
				obj.ToDestinationUser = _toDestinationUser;

			if (_toOriginator)
				obj.ToOriginator = _toOriginator;

			if (!K2Field.IsNullOrEmpty(_subject))
				obj.Subject = _subject.Clone<K2Field>();

			// Normal is the default, so only a changed priority needs copying.
			if (_priority != EmailPriority.Normal)
				obj.Priority = _priority;

			if (!K2Field.IsNullOrEmpty(_body))
				obj.Body = _body.Clone<K2Field>();

			// Reading the property creates an empty collection if none exists; the clone then
			// receives a copy owned by the new object.
			if (Attachments?.Count > 0)
				obj.Attachments = _attachments.Clone(obj);

			return obj as T;
		}


		/// <summary>
		/// Load object from persistence stream
		/// </summary>
		/// <param name="content"></param>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			// Absent properties leave the lazy defaults in place, so older or sparse saved content
			// still loads.
			if (content.HasProperty("SMTPServer"))
				SMTPServer = (K2Field)content.GetPropertyAsPersistableObject("SMTPServer");

			if (content.HasProperty("From"))
				From = (K2Field)content.GetPropertyAsPersistableObject("From");

			if (content.HasProperty("To"))
				To = (K2Field)content.GetPropertyAsPersistableObject("To");

			if (content.HasProperty("Cc"))
				Cc = (K2Field)content.GetPropertyAsPersistableObject("Cc");

			if (content.HasProperty("Bcc"))
				Bcc = (K2Field)content.GetPropertyAsPersistableObject("Bcc");

			if (content.HasProperty(nameof(ToDestinationUser)))
				ToDestinationUser = content.GetPropertyAsBoolean(nameof(ToDestinationUser));

			if (content.HasProperty(nameof(ToOriginator)))
				ToOriginator = content.GetPropertyAsBoolean(nameof(ToOriginator));

			if (content.HasProperty("Subject"))
				Subject = (K2Field)content.GetPropertyAsPersistableObject("Subject");

			if (content.HasProperty(nameof(Priority)))
				Priority = (EmailPriority)content.GetPropertyAsEnum(nameof(Priority), typeof(EmailPriority));

			if (content.HasProperty("Body"))
				Body = (K2Field)content.GetPropertyAsPersistableObject("Body");

			// Fills the existing collection in place rather than replacing it.
			if (content.HasProperty(nameof(Attachments)))
				content.GetListProperty(nameof(Attachments), Attachments);
		}

		/// <summary>
		/// Save object to persistence stream
		/// </summary>
		/// <param name="content"></param>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// Empty fields, false flags and Normal priority are omitted from the stream; loading
			// then falls back to the same defaults.
			if (!K2Field.IsNullOrEmpty(_smtpServer))
				content.SetProperty("SMTPServer", _smtpServer);

			if (!K2Field.IsNullOrEmpty(_from))
				content.SetProperty("From", _from);

			if (!K2Field.IsNullOrEmpty(_to))
				content.SetProperty("To", _to);

			if (!K2Field.IsNullOrEmpty(_cc))
				content.SetProperty("Cc", _cc);

			if (!K2Field.IsNullOrEmpty(_bcc))
				content.SetProperty("Bcc", _bcc);

			if (_toDestinationUser)
				content.SetProperty("ToDestinationUser", _toDestinationUser);

			if (_toOriginator)
				content.SetProperty("ToOriginator", _toOriginator);

			if (!K2Field.IsNullOrEmpty(_subject))
				content.SetProperty("Subject", _subject);

			if (_priority != EmailPriority.Normal)
				content.SetProperty(nameof(Priority), _priority);

			if (!K2Field.IsNullOrEmpty(_body))
				content.SetProperty("Body", _body);

			if (_attachments?.Count > 0)
				content.SetListProperty("Attachments", Attachments);
		}

		#endregion

		/// <summary>
		/// The method used to configure the given K2Field to be usable during the build phase 
		/// with given value type and if the its a list or not
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="field"></param>
		/// <returns></returns>
		internal K2Field PrepareField<T>(K2Field field)
		{
			return PrepareField<T>(field, false);
		}
		/// <summary>
		/// The method used to configure the given K2Field to be usable during the build phase 
		/// with given value type and if the its a list or not
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="field"></param>
		/// <param name="isList"></param>
		/// <returns></returns>
		internal K2Field PrepareField<T>(K2Field field, bool isList)
		{
			// A missing field becomes an empty field of the requested type, so the runtime
			// configuration always gets an entry.
			if (field == null)
				return new K2Field() { ValueType = typeof(T) };

			field.IsList = isList;
			field.ValueType = typeof(T);

			return field;
		}

		/// <summary>
		/// The method used to configure the given K2Field to be usable during the build phase 
		/// if the the method return value is a list and convet it to a semi comma seperated list.
		/// </summary>
		/// <param name="field">
		/// The source field
		/// </param>
		internal K2Field PrepareRecipientField(K2Field field)
		{
			// Null passes through, and the caller then turns it into an empty string field.
			if (field == null)
				return null;

			// The recipient source is marked as a string list so the Join function can take it as
			// its Values input.
			field.IsList = true;
			field.ValueType = typeof(string);

			FunctionFieldPart join = new FunctionFieldPart()
			{
				Name = Function_Join_Name,
				ValueType = typeof(string),
				MethodDescription = Function_Join_MethodDescription,
				ReturnType = typeof(string),
				IsList = false,
				MethodPath = Function_Join_MethodPath
			};

			SetValuesFunctionInput(join, field);
			SetSeperatorFunctionInput(join);

			// The returned field wraps the join call, so at run time the recipients become one
			// string separated by ';'.
			return new K2Field(join);
		}

		/// <summary>
		/// Set the FunctionInput for the functionPart that contains the ';' seperator reference object
		/// </summary>
		/// <param name="part">
		/// The functionPart object to add the input to
		/// </param>
		internal void SetSeperatorFunctionInput(FunctionFieldPart part)
		{
			if (part == null)
				throw new ArgumentNullException(nameof(part));

			FunctionInput functionInputSeperator = new FunctionInput();
			functionInputSeperator.Name = Function_Join_Input_Seperator;
			functionInputSeperator.Type = typeof(string);
			functionInputSeperator.Value = new K2Field(new ValueTypePart(";"));

			part.Inputs.Add(functionInputSeperator);
		}
		/// <summary>
		/// Set the FunctionInput for the functionPart that contains the given input as its reference object
		/// </summary>
		/// <param name="part">
		/// The functionPart object to add the input to if the reference object is not null
		/// </param>
		/// <param name="input">
		/// The reference object for the input
		/// </param>
		internal void SetValuesFunctionInput(FunctionFieldPart part, K2FieldPart input)
		{
			if (part == null)
				throw new ArgumentNullException(nameof(part));

			if (input == null)
				throw new ArgumentNullException(nameof(input));

			// The input is retyped as string even though the function input itself is declared as
			// a string array.
			input.ValueType = typeof(string);

			FunctionInput functionInputValues = new FunctionInput();
			functionInputValues.Name = Function_Join_Input_Values;
			functionInputValues.Type = typeof(string[]);
			functionInputValues.Value = new  K2Field(input);

			part.Inputs.Add(functionInputValues);
		}

		/// <summary>
		/// The method used to populate the Extender.Configuration of the given Extender object
		/// with the design items values and prepare them ready for the build process
		/// </summary>
		/// <param name="extender">
		/// The Extender object to configure
		/// </param>
		internal void PrepareConfigurationForBuild(Extender extender)
		{
			if (extender == null)
				throw new ArgumentNullException(nameof(extender));

			// Every key is always written, even for empty settings, so the runtime finds each
			// configuration entry.
			extender.Configuration[nameof(SMTPServer)] = PrepareField<string>(_smtpServer);
			extender.Configuration[nameof(To)] = PrepareField<string>(PrepareRecipientField(_to));
			extender.Configuration[nameof(Cc)] = PrepareField<string>(PrepareRecipientField(_cc));
			extender.Configuration[nameof(Bcc)] = PrepareField<string>(PrepareRecipientField(_bcc));
			extender.Configuration[nameof(ToDestinationUser)] = PrepareField<bool>(new K2Field(new ValueTypePart(_toDestinationUser)));
			extender.Configuration[nameof(ToOriginator)] = PrepareField<bool>(new K2Field(new ValueTypePart(_toOriginator)));
			extender.Configuration[nameof(From)] = PrepareField<string>(_from);
			extender.Configuration[nameof(Subject)] = PrepareField<string>(_subject);
			// Priority is passed as its integer value rather than as the enum.
			extender.Configuration[nameof(Priority)] = PrepareField<int>(new K2Field(new ValueTypePart((int)Priority)));
			extender.Configuration[nameof(Body)] = PrepareField<string>(_body);
			// Without attachments an empty string field is supplied instead of a list.
			extender.Configuration[nameof(Attachments)] = _attachments == null ?
				PrepareField<string>(null) : _attachments.AsK2Field();
		}
	}

	/// <summary>
	/// An implementation of the EmailItemBase and the base class for the event email notification shapes
	/// </summary>
	public class EmailEventItem : EventItem
	{
		/// <summary>
		/// The default constructor
		/// </summary>
		public EmailEventItem()
		{
			Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Mail.EmailEventItem));
		}

		#region Public Members

		EmailItemBase _baseItem;
		/// <summary>
		/// The EmailItem object of the shape
		/// </summary>
		public EmailItemBase BaseItem
		{
			get 
			{
				// Created lazily so the shape always has an email item to build from.
				if (_baseItem == null)
					BaseItem =  new EmailItemBase();

				return _baseItem; 
			}
			set { OnNotifyPropertyChanged(nameof(BaseItem), ref _baseItem, value); }
		}

		#endregion

		#region Overrides of PersistableObject

		/// <summary>
		/// Dispose of the object and its resources
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_baseItem?.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Clone the object
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public override T Clone<T>()
		{
			EmailEventItem obj = base.Clone<EmailEventItem>();

			if (_baseItem != null)
				obj.BaseItem = _baseItem.Clone<EmailItemBase>();

			return obj as T;
		}

		/// <summary>
		/// Load object propeties from the persistance stream
		/// </summary>
		/// <param name="content"></param>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty("BaseItem"))
				BaseItem = (EmailItemBase)content.GetPropertyAsPersistableObject(nameof(BaseItem));
		}

		/// <summary>
		/// Save the object properties to the persistance stream
		/// </summary>
		/// <param name="content"></param>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// The getter never returns null, so this always saves an item, creating an empty one
			// if none existed.
			if (BaseItem != null)
				content.SetProperty(nameof(BaseItem), BaseItem);
		}

		/// <summary>
		/// Setup the default Extender.Configuration
		/// </summary>
		protected override void PrepareConfigurationForBuild()
		{
			base.PrepareConfigurationForBuild();

			// The email settings are added after the base configuration.
			BaseItem.PrepareConfigurationForBuild(Extender);
		}

		#endregion
	}
}
