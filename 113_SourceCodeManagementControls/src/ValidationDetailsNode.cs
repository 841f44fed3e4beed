using System;
using SourceCode.ComponentModel;
using System.Drawing;
using PDResources = SourceCode.Management.Controls.Properties.Resources;

namespace SourceCode.Management.Controls
{
	//Summary
	//This class is a container of information for a conflict node. it's used by the conflicts control to populate the lists showing any errors any each package.
	public class ValidationDetailsNode : IDisposable
	{
		private Image _validationIcon;
		private string _validationMessage;
		private string _type;
		// Name of the -item- causing the error. This name might be blank, and if so the error gets the ID of the item that caused the error
		private string _errorItemName;
		// Type of the item causing the error.
		private string _errorItemType;
		private ValidationResult _underlyingResult;

		/// <summary>
		/// Both arguments are required. Display values are copied out of the result here, and only
		/// UnderlyingResult reaches the result itself later.
		/// </summary>
		public ValidationDetailsNode(ITypedItem conflictItem, ValidationResult result)
		{
			if (conflictItem == null)
			{
				throw new ArgumentNullException("conflictItemName");
			}
			if (result == null)
			{
				throw new ArgumentNullException("result");
			}

			this._underlyingResult = result;

			this._type = UIModelConstants.GetItemType(conflictItem);
			if (result.Source != null)
			{
				MemberRefBase member = result.Source as MemberRefBase;
				// Member references prefer DisplayName. Otherwise, or when DisplayName is null,
				// the source's Name is used.
				this._errorItemName = (member == null ? null : member.DisplayName) ?? result.Source.Name;
			}
			else
			{
				// With no source object, a non-zero SourceID gives e.g. "ID: 42". Zero means no
				// ID, so a fixed message is shown.
				this._errorItemName = result.SourceID != 0 ? "ID: " + result.SourceID : "Source Name or ID could not be found";
			}

			this._errorItemType = UIModelConstants.GetItemType(result.Source);
			// Any result type other than these three leaves the icon null.
			switch (result.Type)
			{
				case ValidationResultType.Ready:
					this._validationIcon = UIModelConstants.ConflictReadyImage;
					break;
				case ValidationResultType.Warning:
					this._validationIcon = UIModelConstants.ConflictWarningImage;
					break;
				case ValidationResultType.Error:
					this._validationIcon = UIModelConstants.ConflictErrorImage;
					break;
			}
			this._validationMessage = result.Message;
		}

		public Image ValidationIcon
		{
			get { return this._validationIcon; }
		}

		public string Type
		{
			get { return this._type; }
		}

		public string ErrorItemName
		{
			get { return this._errorItemName; }
		}

		public string ErrorItemType
		{
			get { return this._errorItemType; }
		}

		public string ValidationMessage
		{
			get { return this._validationMessage; }
		}

		internal ValidationResult UnderlyingResult
		{
			get { return this._underlyingResult; }
		}

		/// <summary>
		/// Every row reports a hyperlinked status.
		/// </summary>
		public bool StatusIsHyperlink
		{
			get
			{
				return true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the icon reference is cleared. The image comes from UIModelConstants and is not
		/// disposed here.
		/// </summary>
		private void Dispose(bool disposing)
		{
			_validationIcon = null;
		}
	}
}
