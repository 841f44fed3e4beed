using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.PersistableObjects.Dom;

namespace SourceCode.Runtime.Services.PersistableObjects
{
	/// <summary>
	/// Represents information about the loading or saving of a PO.
	/// </summary>
	public class PoAlterInformation
	{
		private PoObject _reference;
		private PoObject _replacement;


		public PoAlterContext AlterContext { get; private set; }

		/// <summary>
		/// Gets or sets the reference <see cref="PoObject"/> in the appropriate form.
		/// </summary>
		/// <value>
		/// The reference <see cref="PoObject"/> in the appropriate form.
		/// </value>
		/// <remarks>
		/// <para>
		/// When the <see cref="PoObject"/> is null, it represents creation from
		/// scratch. When it is instantiated but not in a bag, it represents a
		/// first-time creation from an existing serialization form (just created from
		/// the XElement in the .owpx, for example). When it's in a bag, for a load operation,
		/// it represents the actual serialization form that will be used for runtime.
		/// </para>
		/// <para>
		/// If in a save operation, and it is in a bag, it will represent the actual 
		/// serialization form that will be saved. If in a save operation and it is not
		/// in a bag, it represents any sort of serialization of the PO to 
		/// be saved. It is valid to set this property to null, which will indicate a
		/// failure to create the serialization form of the PO.
		/// </para>
		/// </remarks>
		public PoObject Reference
		{
			get { return _reference; }
			// Setting a new reference discards any replacement, so a stale replacement never
			// outlives the reference it came from.
			internal set { _reference = value; _replacement = null; HasReplacement = false; }
		}

		/// <summary>
		/// Gets or sets the replacement <see cref="PoObject"/> in the appropriate form.
		/// </summary>
		/// <value>
		/// The reference <see cref="PoObject"/> in the appropriate form.
		/// </value>
		/// <remarks>
		/// The first time <see cref="Replacement"/> is called, if it has not already 
		/// been set, it is automatically initialized to the value of <see cref="Reference"/>.
		/// <para>
		/// If in a load situation, setting the replacement will cause the Reference to be 
		/// released from whatever bag or scope it was in, and then replaced with the
		/// Replacement. Setting it is optional, and if not set, the Reference will
		/// be used.
		/// </para>
		/// <para>
		/// If in a save situation, you can replace the outgoing serialization form if
		/// you like, within the Replacement.
		/// </para>
		/// </remarks>
		public PoObject Replacement
		{
			get
			{
				// First read clones Reference and stores the clone through the setter, which makes
				// HasReplacement true; merely reading it therefore counts as replacing. A null
				// Reference throws here.
				if (_replacement == null)
					Replacement = Reference.CreateClone();
				return _replacement;
			}
			set
			{
				_replacement = value;
				// Setting null clears HasReplacement, and the next read creates a fresh clone
				// again.
				HasReplacement = value != null;
			}
		}

		public bool HasReplacement { get; private set; }

		public ComplexType AssociatedParent { get; private set; }
		public ModelItemBase ChangedItem { get; private set; }
		public IModelChange Change { get; private set; }

		internal PoAlterInformation(PoAlterContext context, PoObject obj, ComplexType associatedParent, IModelChange change, ModelItemBase changedItem)
		{
			AlterContext = context;
			// Goes through the setter, so a new instance starts with no replacement.
			Reference = obj;
			AssociatedParent = associatedParent;
			Change = change;
			ChangedItem = changedItem;
		}
	}
}
