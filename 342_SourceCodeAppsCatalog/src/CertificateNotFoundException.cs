namespace SourceCode.Apps.Catalog
{
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// Represents an exception raised by a client in which a certificate is not found.
	/// </summary>
	[Serializable]
	public class CertificateNotFoundException : Exception
	{
		/// <summary>
		/// Gets or sets the thumbprint.
		/// </summary>
		/// <value>The thumbprint.</value>
		public string Thumbprint { get; set; }

		/// <summary>
		/// Gets the message that describes the current exception.
		/// </summary>
		/// <value>The message.</value>
		public override string Message
		{
			get
			{
				// The constructor rejects whitespace, so this empty branch is reachable only after
				// Thumbprint is set later or after deserialization.
				if (!string.IsNullOrEmpty(Thumbprint))
				{
					return $"{Resources.ExceptionCertNotFound}{Thumbprint}";
				}

				return $"{Resources.ExceptionCertNotFound}";
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CertificateNotFoundException"/> class.
		/// </summary>
		public CertificateNotFoundException(string thumbprint)
		{
			// Whitespace or null throws ArgumentNullException while the exception itself is being
			// built, which hides the original failure.
			if (string.IsNullOrWhiteSpace(thumbprint))
			{
				throw new ArgumentNullException(nameof(thumbprint));
			}

			this.Thumbprint = thumbprint;
		}

		/// <summary>
		/// When overridden in a derived class, sets the SerializationInfo with information about the exception.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Thumbprint is not added to the serialization info, so it is lost after
			// serialization.
			base.GetObjectData(info, context);
		}
	}
}
