/*
 * Pairs an area item on a form with the view it shows. The GUID comes from the area item, or is
 * empty when there is none. The view is fetched from the area item on first read and then cached.
 */
using System;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Represents an area item and its view instance.
	/// </summary>
	public sealed class ViewInstance : IClientObjectWithGuid
	{
		Form _form;
		AreaItem _areaItem;
		View _view;

		private ViewInstance() { }

		internal ViewInstance(Form form, AreaItem areaItem)
		{
			_form = form;
			_areaItem = areaItem;
		}

		/// <summary/>
		public Guid Guid
		{
			get
			{
				if (_areaItem != null)
					return _areaItem.Guid;
				else
					return Guid.Empty;
			}
		}

		/// <summary/>
		public Form Form
		{
			get { return _form; }
		}

		/// <summary/>
		public AreaItem AreaItem
		{
			get { return _areaItem; }
		}

		/// <summary/>
		public View View
		{
			get
			{
				if (_view == null && _areaItem != null)
					_view = _areaItem.View;

				return _view;
			}
			internal set
			{
				// A view can be assigned only if its GUID matches the area item's ViewGuid. Null
				// is accepted and clears the cache, so the next read fetches the view from the
				// area item again.
				if (value != null && _areaItem.ViewGuid != value.Guid)
					ThrowHelper.ArgumentInvalid("value");

				_view = value;
			}
		}
	}
}
