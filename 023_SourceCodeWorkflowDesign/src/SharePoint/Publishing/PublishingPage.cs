/*
 * Holds the design-time data of a publishing page. That data is two K2Field values, Title and
 * Description, plus a K2FieldIntegration object, and the page owns all three. OnLoad reads them
 * from an ISerializationInfo after the base class has loaded, and OnSave writes them back after
 * the base class has saved. Clone copies them onto a copy made by the base class, and Dispose
 * releases them. Each of the three getters builds an empty child on first read, so they do not
 * return null, even after Dispose has cleared the backing fields.
 */
using System.Linq.Expressions;
using System.ComponentModel;
using System.ComponentModel.Design;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SharePoint.Publishing
{
	/// <summary>
	/// Wizard definition that carries PublishingServerImage through K2Image; it adds nothing to
	/// PropertyWizardDefinition.
	/// </summary>
	[K2Image(typeof(PublishingServerImage))]
	public class PublishingServerEventPropertyWizardDefinition : PropertyWizardDefinition
	{
		public PublishingServerEventPropertyWizardDefinition() : base()
		{

		}
	}

	public class PublishingPage : PublishingPageContentBase
	{
		#region Member Variables

		private K2Field _title;
		private K2Field _description;
		private K2FieldIntegration _k2FieldIntegration;

		#endregion

		#region ctor()

		public PublishingPage()
		{
			this.Title = new K2Field( this );
			this.Description = new K2Field( this );
			this.K2FieldIntegration = new K2FieldIntegration(this);
		}

		public PublishingPage(PersistableContainerObject Parent) : this()
		{
			this.Container = Parent;
		}
		#endregion

		#region OnLoad()

		/// <summary>
		/// Keys missing from content leave in place the children the constructor built. Only
		/// K2FieldIntegration passes its current instance as a second argument to
		/// GetPropertyAsPersistableObject.
		/// </summary>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty(@"Title"))
			{
				this.Title = (K2Field)content.GetPropertyAsPersistableObject(@"Title");
			}

			if (content.HasProperty(@"Description"))
			{
				this.Description = (K2Field)content.GetPropertyAsPersistableObject(@"Description");
			}

			if (content.HasProperty(@"K2FieldIntegration"))
			{
				this.K2FieldIntegration = (K2FieldIntegration)content.GetPropertyAsPersistableObject(@"K2FieldIntegration", this.K2FieldIntegration);
			}
		}
		#endregion

		#region OnSave()

		/// <summary>
		/// An empty Title or Description is not written, so on reload it comes back as the fresh
		/// empty K2Field from the constructor.
		/// </summary>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			if (!K2Field.IsNullOrEmpty( _title ) )
			{
				content.SetProperty(@"Title", _title);
			}

			if (!K2Field.IsNullOrEmpty( _description ) )
			{
				content.SetProperty(@"Description", _description);
			}

			if (_k2FieldIntegration != null)
			{
				content.SetProperty(@"K2FieldIntegration", _k2FieldIntegration);
			}
		}
		#endregion

		#region Dispose

		/// <summary>
		/// Children are disposed only when disposing is true, but the fields are set to null in
		/// both cases before the base class runs.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_title != null)
				{
					_title.Dispose();
				}

				if (_description != null)
				{
					_description.Dispose();
				}

				if (_k2FieldIntegration != null)
				{
					_k2FieldIntegration.Dispose();
				}
			}

			_title = null;
			_description = null;
			_k2FieldIntegration = null;

			base.Dispose(disposing);
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Reads the event through the container, which must be a PublishingServerEventItem for
		/// this to return.
		/// </summary>
		public virtual PublishingServerEvent Event
		{
			get { return (base.Container as PublishingServerEventItem).Event as PublishingServerEvent; }
		}

		public K2Field Title
		{
			get
			{
				if( _title == null)
				{
					this.Title = new K2Field(this);
				}
				return (_title);
			}
			set
			{
				base.OnNotifyPropertyChanged<K2Field>("Title", ref _title, value);
			}
		}

		public K2Field Description
		{
			get
			{
				if( _description == null)
				{
					this.Description = new K2Field(this);
				}
				return (_description);
			}
			set
			{
				base.OnNotifyPropertyChanged<K2Field>("Description", ref _description, value);
			}
		}
		
        public K2FieldIntegration K2FieldIntegration
		{
			get
			{
                if (this._k2FieldIntegration == null)
				{
                    this.K2FieldIntegration = new K2FieldIntegration(this);
				}
				return (_k2FieldIntegration);
			}
			set
			{
                base.OnNotifyPropertyChanged<K2FieldIntegration>("K2FieldIntegration", ref this._k2FieldIntegration, value);
			}
		}		
		#endregion

		#region Clone()

		/// <summary>
		/// Starts from base.Clone and then sets clones of a non-empty Title and Description. Empty
		/// ones are skipped, so the copy keeps whatever base.Clone gave it. The result is cast with
		/// as, so a T the page cannot be cast to yields null.
		/// </summary>
		public override T Clone<T>()
		{
			PublishingPage cloned = base.Clone<PublishingPage>();

			if (!K2Field.IsNullOrEmpty(_title))
			{
				cloned.Title = this._title.Clone<K2Field>();
			}

			if (!K2Field.IsNullOrEmpty(_description))
			{
				cloned.Description = this._description.Clone<K2Field>();
			}

			cloned.K2FieldIntegration = this._k2FieldIntegration.Clone<K2FieldIntegration>();

			return cloned as T;
		}
		#endregion
	}
}
