/*
 * Keeps a list of validation messages, created on first use, and fills it from a JSON array.
 * TreeSource's ReadJson calls the base ReadJson when it meets a "validationMessages" key, with the
 * reader placed at the array's start.
 */
namespace SourceCode.Forms.Controls.Web.ControlPack.Analysis
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using SourceCode.Json;

	/// <summary>
	/// Validation base class.
	/// </summary>
	[DataContract]
	[KnownType(typeof(TreeSource))]
	[KnownType(typeof(TreeDataSourceTemplate))]
	[KnownType(typeof(TreeDataSourceTemplateData))]
	public class ValidationBase
	{
		private List<string> _validationMessages;

		/// <summary>
		/// Gets the validation messages.
		/// </summary>
		[DataMember(Name = "validationMessages")]
		public List<string> ValidationMessages
		{
			get
			{
				// Creating the list on first access means the getter never returns null.
				if (this._validationMessages == null)
				{
					this._validationMessages = new List<string>();
				}

				return this._validationMessages;
			}
		}

		/// <summary>
		/// Reads form JSON.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <exception cref="System.ArgumentNullException">reader</exception>
		internal virtual void ReadJson(JsonReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			reader.ReadStartArray();
			while (reader.JsonType != JsonReaderTypes.ArrayEnd)
			{
				// Messages are appended, so a second read keeps earlier entries.
				this.ValidationMessages.Add(reader.ReadString());
			}

			reader.ReadEndArray();
		}
	}
}
