/*
 * Describes one property of a publishing page field: a name, a type string, a URL flag, a K2Field
 * value and a SharePoint site string. It belongs to the PublishingPageFieldProperties list of its
 * PublishingPageField, which finds items by Name without regard to case, so "Url" and "URL" match
 * the same item. Loading overwrites only the keys present. Saving always writes IsUrl but skips
 * empty strings and an empty K2Field, and Clone copies the same members onto a copy made by the
 * base class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.ComponentModel;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SharePoint.Publishing
{
	public class PublishingPageFieldProperty : PersistableContainerObject
	{
		#region Member Variables

		private String _name;
		private bool _bIsUrl;
		private String _typeAsString;
		private SourceCode.Workflow.Authoring.K2Field _k2Field;
		private String _sharePointSite;
		#endregion

        #region ctor()

        /// <summary>
        /// Strings start as String.Empty, so their getters return empty rather than null until
        /// Dispose.
        /// </summary>
        public PublishingPageFieldProperty()
		{
            _name = String.Empty;
            _bIsUrl = false;
            _typeAsString = String.Empty;
			this.K2Field = new SourceCode.Workflow.Authoring.K2Field(this);
            _sharePointSite = String.Empty;
		}

		public PublishingPageFieldProperty(PersistableContainerObject Parent) : this()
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

			if (content.HasProperty(@"IsUrl"))
            {
                _bIsUrl = content.GetPropertyAsBoolean(@"IsUrl");
            }

			if (content.HasProperty(@"TypeAsString"))
			{
				_typeAsString = content.GetPropertyAsString(@"TypeAsString");
			}

            if (content.HasProperty(@"K2Field"))
            {
                this.K2Field = (SourceCode.Workflow.Authoring.K2Field)content.GetPropertyAsPersistableObject(@"K2Field");
            }

			if (content.HasProperty(@"SharePointSite"))
			{
				_sharePointSite = content.GetPropertyAsString(@"SharePointSite");
			}
		}
		#endregion

		#region OnSave()

		/// <summary>
		/// IsUrl is written even when false. An omitted SharePointSite reloads as the String.Empty
		/// set by the constructor.
		/// </summary>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			if (!string.IsNullOrEmpty(_name))
			{
				content.SetProperty(@"Name", _name);
			}

            content.SetProperty(@"IsUrl", _bIsUrl);

			if (!string.IsNullOrEmpty(_typeAsString))
			{
				content.SetProperty(@"TypeAsString", _typeAsString);
			}

            if (!SourceCode.Workflow.Authoring.K2Field.IsNullOrEmpty(_k2Field))
            {
                content.SetProperty(@"K2Field", _k2Field);
            }

			if (!string.IsNullOrEmpty(_sharePointSite))
			{
				content.SetProperty(@"SharePointSite", _sharePointSite);
			}
		}
		#endregion

		#region Dispose

		/// <summary>
		/// Disposes the K2Field only when disposing is true, but all four reference fields are set
		/// to null either way. After that, the K2Field getter builds a new empty one while the
		/// string getters return null.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this._k2Field != null)
            {
                this._k2Field.Dispose();
            }

            _k2Field = null;
            _name = null;
            _typeAsString = null;
            _sharePointSite = null;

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

        public bool IsUrl
        {
            get { return (_bIsUrl); }
            set
            {
                base.OnNotifyPropertyChanged<bool>("IsUrl", ref _bIsUrl, value);
            }
        }

		public String TypeAsString
		{
			get { return (_typeAsString); }
			set
			{
				base.OnNotifyPropertyChanged<string>("TypeAsString", ref _typeAsString, value);
			}
		}

        /// <summary>
        /// Creates an empty K2Field owned by this property on first read, going through the setter.
        /// </summary>
        public SourceCode.Workflow.Authoring.K2Field K2Field
        {
            get
            {
                if (this._k2Field == null)
				{
                    this.K2Field = new SourceCode.Workflow.Authoring.K2Field(this);
                }
                return (_k2Field);
            }
            set
            {
				base.OnNotifyPropertyChanged<SourceCode.Workflow.Authoring.K2Field>("K2Field", ref _k2Field, value);
            }
        }

		public string SharePointSite
		{
			get { return (_sharePointSite); }
			set
			{
				base.OnNotifyPropertyChanged<string>("SharePointSite", ref _sharePointSite, value);
			}
		}
		#endregion

		#region Private Properties

		/// <summary>
		/// Unlike the mapping and field classes, this has no type check or catch, so the container
		/// must be a PublishingPageField for the list to be returned.
		/// </summary>
		protected override System.Collections.IEnumerable ContainedList
		{
			get	{ return ((base.Container as PublishingPageField).PublishingPageFieldProperties); }
		}
		#endregion

		#region Clone

		/// <summary>
		/// Copies Name, TypeAsString and SharePointSite only when non-empty, and the K2Field only
		/// when it is not empty; IsUrl is always copied. The copy is returned with as, giving null
		/// for a T it cannot be cast to.
		/// </summary>
		public override T Clone<T>()
		{
			PublishingPageFieldProperty newProperty = base.Clone<PublishingPageFieldProperty>();

			if (!string.IsNullOrEmpty(_name))
			{
				newProperty.Name = _name;
			}

			newProperty.IsUrl = _bIsUrl;

			if (!string.IsNullOrEmpty(_typeAsString))
			{
				newProperty.TypeAsString = _typeAsString;
			}

            if (!SourceCode.Workflow.Authoring.K2Field.IsNullOrEmpty(_k2Field))
            {
                newProperty.K2Field = this._k2Field.Clone<SourceCode.Workflow.Authoring.K2Field>();
            }

			if (!string.IsNullOrEmpty(_sharePointSite))
			{
				newProperty.SharePointSite = _sharePointSite;
			}

			return newProperty as T;
		} 
		#endregion
	}
}
