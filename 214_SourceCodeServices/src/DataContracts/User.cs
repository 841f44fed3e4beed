using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.ServiceModel.Syndication;
using System.Xml.Serialization;
using SourceCode.Services.Configuration;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Services.DataContracts
{
	/// <summary>
	/// Represents a user in CALRELIO.
	/// </summary>
	[XmlRoot(ElementName = "User", Namespace = "http://schemas.k2.com/user/d1")]
	[DataContract(Name = "User", Namespace = "http://schemas.k2.com/user/d1")]
	public class User : IConvertible<SyndicationItem>
	{
		/// <summary>
		/// Gets or sets the username of the user.
		/// </summary>
		/// <value>
		/// The username of the user.
		/// </value>
		/// <example>
		/// john.doe
		/// </example>
		[XmlAttribute(AttributeName = "Username")]
		[DataMember(Name = "Username")]
		public string Username { get; set; }

		/// <summary>
		/// Gets or sets the fully qualified name (FQN) of the user.
		/// </summary>
		/// <value>
		/// The FQN.
		/// </value>
		/// <example>
		/// CALRELIO:DOMAIN\john.doe
		/// </example>
		[XmlAttribute(AttributeName = "Fqn")]
		[DataMember(Name = "Fqn")]
		public string Fqn { get; set; }

		/// <summary>
		/// Gets or sets the email of the user.
		/// </summary>
		/// <value>
		/// The email.
		/// </value>
		[XmlAttribute(AttributeName = "Email")]
		[DataMember(Name = "Email")]
		public string Email { get; set; }

		/// <summary>
		/// Gets or sets the manager.
		/// </summary>
		/// <value>
		/// The manager.
		/// </value>
		[XmlAttribute(AttributeName = "Manager")]
		[DataMember(Name = "Manager")]
		public string Manager { get; set; }

		/// <summary>
		/// Gets or sets the display name of the user.
		/// </summary>
		/// <value>
		/// The display name.
		/// </value>
		[XmlAttribute(AttributeName = "DisplayName")]
		[DataMember(Name = "DisplayName")]
		public string DisplayName { get; set; }

		/// <summary>
		/// Gets or sets the extended properties.
		/// </summary>
		/// <value>
		/// The extended properties.
		/// </value>
		[XmlElement(ElementName = "Property", Namespace = "http://schemas.k2.com/user/d1")]
		[DataMember(Name = "Properties")]
		public Collection<ExtendedProperty> ExtendedProperties { get; set; }

		/// <summary>
		/// Maps user properties: Email, Manager and DisplayName fill the named members, and every
		/// other key becomes an extended property only when the configuration includes them.
		/// </summary>
		public static User FromApi(IUser user)
		{
			User result = new User
			{
				Username = user.UserName,
				Fqn = user.UserID
			};

			// Property values of any type are turned into strings with Convert.ToString, so null
			// becomes an empty string.
			foreach (var extPropKv in (IDictionary<string, object>)user.Properties)
			{
				switch (extPropKv.Key)
				{
					case "Email":
						result.Email = Convert.ToString(extPropKv.Value);
						break;

					case "Manager":
						result.Manager = Convert.ToString(extPropKv.Value);
						break;

					case "DisplayName":
						result.DisplayName = Convert.ToString(extPropKv.Value);
						break;

					default:
						if (ServicesConfigurationSection.Current.Inclusions.UserExtendedProperties)
						{
							// Left null when there are no extra properties or they are excluded,
							// so the element is then absent.
							result.ExtendedProperties = result.ExtendedProperties ?? new Collection<ExtendedProperty>();
							result.ExtendedProperties.Add(new ExtendedProperty
							{
								Name = extPropKv.Key,
								Value = Convert.ToString(extPropKv.Value)
							});
						}
						break;
				}
			}

			return result;
		}

		/// <summary>
		/// Converts the current instance of <see cref="Syndication" /> into a new instance.
		/// </summary>
		/// <param name="targetObject">The target object to convert into.</param>
		public void ConvertInto(ref SyndicationItem targetObject)
		{
			// A user without a display name gets a title with no text.
			targetObject.Title = new TextSyndicationContent(this.DisplayName);
			targetObject.Id = this.Fqn;
			// Both timestamps are the conversion time, since the user carries no dates.
			targetObject.LastUpdatedTime = targetObject.PublishDate = DateTimeOffset.Now;
			var summary = new System.Text.StringBuilder();
			// Each line ends with a line break, so the summary is one "Key = value" pair per line
			// and extended properties are not listed.
			summary.AppendLine(string.Format("Username = {0}", this.Username));
			summary.AppendLine(string.Format("Fqn = {0}", this.Fqn));
			summary.AppendLine(string.Format("Email = {0}", this.Email));
			summary.AppendLine(string.Format("Manager = {0}", this.Manager));
			summary.AppendLine(string.Format("DisplayName = {0}", this.DisplayName));

			targetObject.Summary = new TextSyndicationContent(summary.ToString());
		}
	}
}
