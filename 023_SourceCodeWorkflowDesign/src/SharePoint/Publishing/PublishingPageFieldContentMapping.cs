/*
 * Maps one publishing page field, identified by Name and Title, to a K2Field. It also records that
 * field's scope (Process or Activity) and kind (DataField, XmlField or DCRField) as enum values.
 * It follows the same load, save, clone and dispose pattern as the other publishing classes:
 * constructor defaults, OnLoad overwriting only the keys present, and OnSave skipping empty
 * strings and an empty K2Field. Mappings live in the Mappings list of a parent PublishingPage,
 * where PublishingPageFieldContentMappings looks them up by Name without regard to case.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.ComponentModel;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.SharePoint.Publishing
{
	public class PublishingPageFieldContentMapping : PersistableContainerObject
	{
		#region Enums
        /// <summary>
        /// Numbering starts at 1 for both enums, so the value 0 names no member.
        /// </summary>
        public enum eK2FieldScope
        {
            Process = 1,
            Activity = 2
        }

        public enum eK2FieldType
        {
            DataField = 1,
            XmlField = 2,
            DCRField = 3
        }
        #endregion

        #region Member Variables

        private String _name;
        private String _title;
        private SourceCode.Workflow.Authoring.K2Field _k2Field;
        private eK2FieldScope _k2FieldScope;
        private eK2FieldType _k2FieldType; 
        #endregion

        #region ctor()

        public PublishingPageFieldContentMapping()
		{
			_name = String.Empty;
			_title = String.Empty;
			this.K2Field = new SourceCode.Workflow.Authoring.K2Field(this);
			// default gives 0 for both enums, so a new mapping carries an unnamed scope and type
			// until one is set or loaded.
			_k2FieldScope = default(eK2FieldScope);
			_k2FieldType = default(eK2FieldType);
        }

		public PublishingPageFieldContentMapping(PersistableContainerObject Parent) : this()
		{
			this.Container = Parent;
		}
		#endregion

		#region OnLoad()

		/// <summary>
		/// Enum values are read with GetPropertyAsEnum and cast back to the nested enum types.
		/// </summary>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty(@"Name"))
			{
				_name = content.GetPropertyAsString(@"Name");
			}

			if (content.HasProperty(@"Title"))
			{
				_title = content.GetPropertyAsString(@"Title");
			}

			if (content.HasProperty(@"K2Field"))
			{
				this.K2Field = (SourceCode.Workflow.Authoring.K2Field)content.GetPropertyAsPersistableObject(@"K2Field");
			}

			if (content.HasProperty(@"K2FieldScope"))
			{
				_k2FieldScope = (eK2FieldScope)content.GetPropertyAsEnum(@"K2FieldScope", typeof(eK2FieldScope));
			}

			if (content.HasProperty(@"K2FieldType"))
			{
				_k2FieldType = (eK2FieldType)content.GetPropertyAsEnum(@"K2FieldType", typeof(eK2FieldType));
			}
		}
		#endregion

		#region OnSave()

		/// <summary>
		/// Scope and type are always written, including the unnamed 0 default of a new mapping.
		/// Name, Title and the K2Field are skipped when empty.
		/// </summary>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			if (!string.IsNullOrEmpty(_name))
			{
				content.SetProperty(@"Name", _name);
			}
			
			if (!string.IsNullOrEmpty(_title))
			{
				content.SetProperty(@"Title", _title);
			}

			if (!SourceCode.Workflow.Authoring.K2Field.IsNullOrEmpty(_k2Field))
			{
				content.SetProperty(@"K2Field", _k2Field);
			}

			content.SetProperty(@"K2FieldScope", _k2FieldScope);
			content.SetProperty(@"K2FieldType", _k2FieldType);
		}
		#endregion

		#region Dispose

		/// <summary>
		/// Only the K2Field needs disposal; the strings are set to null, so Name and Title return
		/// null afterwards.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this._k2Field != null)
            {
                this._k2Field.Dispose();
            }

            _k2Field = null;
            _name = null;
            _title = null;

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

		public String Title
		{
			get { return (_title); }
			set
			{
				base.OnNotifyPropertyChanged<string>("Title", ref _title, value);
			}
		}

        /// <summary>
        /// Creates an empty K2Field owned by this mapping on first read, going through the setter.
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

        public eK2FieldScope K2FieldScope
        {
            get { return (_k2FieldScope); }
            set 
            {
				base.OnNotifyPropertyChanged<eK2FieldScope>("K2FieldScope", ref _k2FieldScope, value);
            }
        }

        public eK2FieldType K2FieldType
        {
            get { return (_k2FieldType); }
            set
            {
				base.OnNotifyPropertyChanged<eK2FieldType>("K2FieldType", ref _k2FieldType, value);
            }
        }
		#endregion

		#region Private Properties

		/// <summary>
		/// Returns the parent PublishingPage's Mappings, or null when the container is not a
		/// PublishingPage or reading it throws.
		/// </summary>
		protected override System.Collections.IEnumerable ContainedList
		{
			get
			{
				try
				{
					if (this.Container is PublishingPage)
					{
						return (this.Container as PublishingPage).Mappings;
					}
				}
				catch { }

				return (null);
			}
		}
		#endregion
		
		#region Clone

		/// <summary>
		/// An empty Name, Title or K2Field is not copied onto the copy made by base.Clone. Scope
		/// and type always are, so a mapping with scope Activity (2) clones with scope 2.
		/// </summary>
		public override T Clone<T>()
		{
			PublishingPageFieldContentMapping newMapping = base.Clone<PublishingPageFieldContentMapping>();

			if (!string.IsNullOrEmpty(_name))
			{
				newMapping.Name = _name;
			}

			if (!string.IsNullOrEmpty(_title))
			{
				newMapping.Title = _title;
			}

            if (!SourceCode.Workflow.Authoring.K2Field.IsNullOrEmpty(_k2Field))
            {
                newMapping.K2Field = this._k2Field.Clone<SourceCode.Workflow.Authoring.K2Field>();
            }

			newMapping.K2FieldScope = _k2FieldScope;
			newMapping.K2FieldType = _k2FieldType;

			return newMapping as T;
		} 
		#endregion
	}
}
