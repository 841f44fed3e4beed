/*
 * Wraps a client-library SmartObject behind ISmartObject, passing method, name and display-name
 * reads and writes straight through to it. The empty flag is copied once at construction and
 * cached locally.
 */
using SourceCode.SmartObjects.Client;
using System.IO;

namespace SourceCode.Runtime.Services.SmartObjects
{
	class ClientSmartObject : ISmartObject
	{
		SmartObject _clientSmo;
		bool _isEmpty;
		public ClientSmartObject( SmartObject smo )
		{
			_clientSmo = smo;
			_isEmpty = smo.IsEmpty;
		}

		#region SmartObject Properties

		public string MethodToExecute
		{
			get
			{
				return _clientSmo.MethodToExecute;
			}
			set
			{
				_clientSmo.MethodToExecute = value;
			}
		}

		public string Name
		{
			get
			{
				return _clientSmo.Name;
			}
		}

		public string DisplayName
		{
			get
			{
				return _clientSmo.Metadata.DisplayName;
			}
		}

		public SmartObject SmartObject
		{
			get
			{
				return _clientSmo;
			}
		}

		#endregion

		public Stream GetItemDefinition() => _clientSmo.GetItemDefinition();

		public bool IsEmpty
		{
			get
			{
				return _isEmpty;
			}
			// Writes both the cache and the wrapped object, so IsEmpty and the wrapped object's
			// own flag stay in step.
			set
			{
				_isEmpty = value;
				_clientSmo.IsEmpty = value;
			}
		}
	}
}
