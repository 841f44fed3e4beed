/*
 * Describes one field of a publishing page: a name, a title, a type string, two flags, a K2Field
 * value, a list of PublishingPageFieldProperty items, and a SharePointReusableContent with its own
 * reuse flag. The constructor fills every member with an empty default, and OnLoad overwrites only
 * the keys present in the serialized content. OnSave writes strings and the K2Field only when they
 * are non-empty, but always writes the three booleans, and Clone rebuilds a copy member by member.
 * ContainedList ties the field to the PublishingPageFields of a parent PublishingPage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SharePoint.Publishing
{
	public class PublishingPageField : PersistableContainerObject
	{
		#region Member Variables

		private string _name;
		private bool _bIsValueType;
		private bool _bRequired;
		private string _title;
		private string _typeAsString;
		private K2Field _k2Field;
		private PublishingPageFieldProperties _publishingPageFieldProperties;

		/// <summary>
		/// Flag and content for SharePoint reusable content; they are stored, saved and cloned as
		/// two separate members.
		/// </summary>
		private Boolean _bReuseInSharePoint;
		private SharePointReusableContent _sharePointReusableContent;

		#endregion

		#region ctor()

		/// <summary>
		/// Strings start as String.Empty rather than null, so Name, Title and TypeAsString return
		/// empty until set or loaded. The object members are assigned through their setters.
		/// </summary>
		public PublishingPageField()
		{
			_name = string.Empty;
			_bIsValueType = false;
			_bRequired = false;
			_title = string.Empty;
			_typeAsString = string.Empty;
			this.K2Field = new K2Field(this);
			this.PublishingPageFieldProperties = new PublishingPageFieldProperties(this);

			_bReuseInSharePoint = false;
			this.SharePointReusableContent = new SharePointReusableContent(this);
		}

		public PublishingPageField(PersistableContainerObject Parent) : this()
		{
			this.Container = Parent;
		}
		#endregion

		#region OnLoad()

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty(@"Name"))
			{
				_name = content.GetPropertyAsString(@"Name");
			}

			if (content.HasProperty(@"IsValueType"))
			{
				_bIsValueType = content.GetPropertyAsBoolean(@"IsValueType");
			}

			if (content.HasProperty(@"Required"))
			{
				_bRequired = content.GetPropertyAsBoolean(@"Required");
			}

			if (content.HasProperty(@"Title"))
			{
				_title = content.GetPropertyAsString(@"Title");
			}

			if (content.HasProperty(@"TypeAsString"))
			{
				_typeAsString = content.GetPropertyAsString(@"TypeAsString");
			}

			if (content.HasProperty(@"K2Field"))
			{
				this.K2Field = (K2Field)content.GetPropertyAsPersistableObject(@"K2Field");
			}

			// Passes the existing collection to GetListProperty instead of assigning a new one.
			// This keeps the collection object created in the constructor, whose parent is this
			// field.
			if (content.HasProperty(@"PublishingPageFieldProperties"))
			{
				content.GetListProperty(@"PublishingPageFieldProperties", this.PublishingPageFieldProperties);
			}

			if (content.HasProperty(@"ReuseInSharePoint"))
			{
				_bReuseInSharePoint = content.GetPropertyAsBoolean(@"ReuseInSharePoint");
			}

			if (content.HasProperty(@"SharePointReusableContent"))
			{
				this.SharePointReusableContent = (SharePointReusableContent)content.GetPropertyAsPersistableObject(@"SharePointReusableContent", this.SharePointReusableContent);
			}
		}
		#endregion

		#region OnSave()

		/// <summary>
		/// The booleans are written unconditionally, so a saved false is explicit. Empty strings
		/// are skipped and reload as String.Empty from the constructor. The property list is
		/// written whenever it exists, even when it has no items.
		/// </summary>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			if (!string.IsNullOrEmpty(_name))
			{
				content.SetProperty(@"Name", _name);
			}

			content.SetProperty(@"IsValueType", _bIsValueType);
			content.SetProperty(@"Required", _bRequired);

			if (!string.IsNullOrEmpty(_title))
			{
				content.SetProperty(@"Title", _title);
			}

			if (!string.IsNullOrEmpty(_typeAsString))
			{
				content.SetProperty(@"TypeAsString", _typeAsString);
			}

			if (!K2Field.IsNullOrEmpty(_k2Field))
			{
				content.SetProperty(@"K2Field", _k2Field);
			}

			if (_publishingPageFieldProperties != null)
			{
				content.SetListProperty(@"PublishingPageFieldProperties", _publishingPageFieldProperties);
			}

			content.SetProperty(@"ReuseInSharePoint", _bReuseInSharePoint);

			if (_sharePointReusableContent != null)
			{
				content.SetProperty(@"SharePointReusableContent", _sharePointReusableContent);
			}
		}
		#endregion

		#region Dispose

		/// <summary>
		/// Each property in the list is disposed and the list cleared before the K2Field and the
		/// reusable content are disposed. Strings are set to null here, so after Dispose Name,
		/// Title and TypeAsString return null, while the lazy getters for the object members build
		/// fresh instances.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_publishingPageFieldProperties != null && _publishingPageFieldProperties.Count > 0)
				{
					foreach (PublishingPageFieldProperty publishingPageFieldProperty in _publishingPageFieldProperties)
					{
						publishingPageFieldProperty.Dispose();
					}
					_publishingPageFieldProperties.Clear();
				}
				if (this._k2Field != null)
				{
					this._k2Field.Dispose();
				}
				if (_sharePointReusableContent != null)
				{
					_sharePointReusableContent.Dispose();
				}
			}

			_k2Field = null;
			_sharePointReusableContent = null;
			_publishingPageFieldProperties = null;
			_name = null;
			_title = null;
			_typeAsString = null;

			base.Dispose(disposing);
		}

		#endregion

		#region Public Properties

		public String Name
		{
			get { return (_name); }
			set
			{
				base.OnNotifyPropertyChanged<string>("Name", ref _name, value);
			}
		}

		public bool IsValueType
		{
			get { return (_bIsValueType); }
			set
			{
				base.OnNotifyPropertyChanged<bool>("IsValueType", ref _bIsValueType, value);
			}
		}

		public bool Required
		{
			get { return (_bRequired); }
			set
			{
				base.OnNotifyPropertyChanged<bool>("Required", ref _bRequired, value);
			}
		}

		public string Title
		{
			get { return (_title); }
			set
			{
				base.OnNotifyPropertyChanged<string>("Title", ref _title, value);
			}
		}

		public string TypeAsString
		{
			get { return (_typeAsString); }
			set
			{
				base.OnNotifyPropertyChanged<string>("TypeAsString", ref _typeAsString, value);
			}
		}

		/// <summary>
		/// Creates an empty K2Field owned by this field on first read, going through the setter.
		/// </summary>
		public K2Field K2Field
		{
			get
			{
				if (this._k2Field == null)
				{
					this.K2Field = new K2Field(this);
				}
				return (_k2Field);
			}
			set
			{
				base.OnNotifyPropertyChanged<K2Field>("K2Field", ref _k2Field, value);
			}
		}

		public PublishingPageFieldProperties PublishingPageFieldProperties
		{
			get
			{
				if (this._publishingPageFieldProperties == null)
				{
					this.PublishingPageFieldProperties = new PublishingPageFieldProperties(this);
				}
				return (_publishingPageFieldProperties);
			}
			set
			{
				base.OnNotifyPropertyChanged<PublishingPageFieldProperties>("PublishingPageFieldProperties", ref _publishingPageFieldProperties, value);
			}
		}

		public Boolean ReuseInSharePoint
		{
			get { return (_bReuseInSharePoint); }
			set
			{
				base.OnNotifyPropertyChanged<bool>("ReuseInSharePoint", ref _bReuseInSharePoint, value);
			}
		}

		public SharePointReusableContent SharePointReusableContent
		{
			get
			{
				if (this._sharePointReusableContent == null)
				{
					this.SharePointReusableContent = new SharePointReusableContent(this);
				}
				return (_sharePointReusableContent);
			}
			set
			{
				base.OnNotifyPropertyChanged<SharePointReusableContent>("SharePointReusableContent", ref _sharePointReusableContent, value);
			}
		}
		#endregion

		#region Private Properties

		/// <summary>
		/// Gives the list this field belongs to: the parent's PublishingPageFields when the
		/// container is a PublishingPage, and null otherwise. Any exception while reading it is
		/// caught and also yields null.
		/// </summary>
		protected override System.Collections.IEnumerable ContainedList
		{
			get
			{
				try
				{
					if (this.Container is PublishingPage)
					{
						return (this.Container as PublishingPage).PublishingPageFields;
					}
				}
				catch { }

				return (null);
			}
		}
		#endregion

		#region Clone

		/// <summary>
		/// Name, Title and TypeAsString are copied only when non-empty, and the K2Field only when
		/// it is not empty. The booleans are always copied.
		/// </summary>
		public override T Clone<T>()
		{
			PublishingPageField newField = base.Clone<PublishingPageField>();

			if (!string.IsNullOrEmpty(_name))
			{
				newField.Name = _name;
			}

			newField.IsValueType = _bIsValueType;
			newField.Required = _bRequired;

			if (!string.IsNullOrEmpty(_title))
			{
				newField.Title = _title;
			}

			if (!string.IsNullOrEmpty(_typeAsString))
			{
				newField.TypeAsString = _typeAsString;
			}

			if (!K2Field.IsNullOrEmpty(this._k2Field))
			{
				newField.K2Field = this._k2Field.Clone<K2Field>();
			}

			newField.ReuseInSharePoint = _bReuseInSharePoint;
			// The reusable content is always cloned, whatever it holds.
			newField.SharePointReusableContent = this._sharePointReusableContent.Clone<SharePointReusableContent>();

			// Each property is cloned and appended, in order, to the copy's list, which its getter
			// creates if it is null. For example, two properties on this field give two new ones
			// on the copy.
			foreach (PublishingPageFieldProperty p in this._publishingPageFieldProperties)
			{
				newField.PublishingPageFieldProperties.Add(p.Clone<PublishingPageFieldProperty>());
			}

			return newField as T;
		}
		#endregion
	}
}
