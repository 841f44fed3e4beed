/*
 * Describes one failed operation with a numeric code, a message and a lowercase dashed
 * description, and can render itself as a feed entry. The exception constructor derives all three
 * from the exception's type and message. Send builds a failure and sets the HTTP status of the
 * current web response. ID stays zero unless a caller assigns it.
 */
#region Imports

using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.ServiceModel.Web;
using System.Text;
using System.Xml.Serialization;

#endregion

namespace SourceCode.Forms.Controls.Web.ControlPack.Service.FrameWork
{
	[DataContract(Name = "FailureResult", Namespace = "http://schemas.k2.com/framework/d1")]
	[XmlRoot(ElementName = "Failure", Namespace = "http://schemas.k2.com/framework/d1")]
	public class Failure : IConvertible<SyndicationItem>
	{
		#region Properties (4) 

		[DataMember(Name = "ID")]
		[XmlAttribute(AttributeName = "ID")]
		public int ID { get; set; }

		[DataMember(Name = "Message")]
		[XmlElement(ElementName = "Message", Namespace = "http://schemas.k2.com/framework/d1")]
		public string Message { get; set; }

		[DataMember(Name = "Description")]
		[XmlElement(ElementName = "Description", Namespace = "http://schemas.k2.com/framework/d1")]
		public string Description { get; set; }

		[DataMember(Name = "Code")]
		[XmlAttribute(AttributeName = "Code")]
		public long Code { get; set; }

		#endregion

		#region Construction (3) 

		public Failure()
		{
		}

		public Failure(string message, string description, long code)
		{
			Message = message;
			Description = description;
			Code = code;
		}

		public Failure(Exception ex)
		{
			// -1 remains the code whenever none can be taken from the exception.
			Code = -1;
			if (ex == null)
			{
				Description = "system/failure";
				Message = "An unknown error occurred.";
				return;
			}
			Message = ex.Message;
			var external = ex as ExternalException;
			// An external exception supplies its own error code, which replaces -1; its message is
			// kept as is.
			if (external != null)
				Code = external.ErrorCode;
			else
			{
				var client = ex as ClientException;
				if (client != null && client.Message != null)
				{
					// A client message may lead with a numeric code. "404 Not found" gives Code
					// 404 and Message "Not found", while "Bad input" keeps the whole message and
					// Code -1.
					var index = Message.IndexOf(' ');
					if (index >= 0)
					{
						var errorCode = Message.Substring(0, index);
						var errorMessage = Message.Substring(index + 1);
						int longCode;
						if (int.TryParse(errorCode, NumberStyles.Integer, CultureInfo.InvariantCulture, out longCode))
						{
							Code = longCode;
							Message = errorMessage;
						}
					}
				}
			}
			Description = GetDescription(ex);
		}

		#endregion

		#region Private Methods (1) 

		private static string GetDescription(Exception exception)
		{
			// Each capital that follows a lowercase letter gets a dash. So ArgumentNullException
			// becomes argument-null-failure, while IOException becomes iofailure because
			// consecutive capitals get no dash.
			var name = exception.GetType().Name.Replace("Exception", "Failure");
			var description = new StringBuilder(name.Length);
			var dash = false;
			for (var i = 0; i < name.Length; i++)
			{
				var c = name[i];
				if (c == '.')
					description.Append('/');
				if (char.IsLower(c))
				{
					dash = true;
					description.Append(c);
				}
				else if (dash)
				{
					description.Append('-');
					description.Append(char.ToLower(c));
					dash = false;
				}
				else
					description.Append(char.ToLower(c));
			}
			return description.ToString();
		}

		#endregion

		#region Public Methods (2) 

		public static Failure Send(System.Net.HttpStatusCode httpStatus, int code, string message, string description)
		{
			var failure = new Failure(message, description, code);
			// Setting the status is best effort: outside a web operation, or if the assignment
			// throws, the failure is still returned.
			try
			{
				if (WebOperationContext.Current != null && WebOperationContext.Current.OutgoingResponse != null)
				{
					WebOperationContext.Current.OutgoingResponse.StatusCode = httpStatus;
				}
			}
			catch { }
			return failure;
		}

		public void ConvertInto(ref SyndicationItem targetObject)
		{
			targetObject.Title = new TextSyndicationContent(Description);
			// Id is formatted with the invariant culture, so its digits render the same on every
			// server.
			targetObject.Id = ID.ToString(CultureInfo.InvariantCulture);
			targetObject.LastUpdatedTime = targetObject.PublishDate = DateTimeOffset.Now;
			targetObject.Summary = new TextSyndicationContent(Message);
		}

		#endregion
	}
}
