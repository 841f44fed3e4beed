/*
 * Keeps a set of workflow comments as one XML string in CommentsXML, grouped into Comments
 * elements by an EventName attribute under a FormComments root. Each Add overload parses that
 * string into _xDocument. It then fills the empty template group, appends a copied group for a new
 * event, or appends a copied Comment to an existing group, and writes the document back to
 * CommentsXML. CommentsXML must therefore hold the template before the first Add. SerialNumber
 * goes into every comment written from fields and into every block from BuildCommentBlock, whose
 * output has the Comment layout that the string overload of Add reads.
 */
using System;
using System.IO;
using System.Xml;

namespace SourceCode.Workflow.Common
{
	public class CommentsCollector : IDisposable
	{
		/// <summary>
		/// Both strings start empty, so Add throws until CommentsXML is assigned.
		/// </summary>
		public CommentsCollector()
		{
			SerialNumber = string.Empty;
			CommentsXML = string.Empty;
		}

		/// <summary>
		/// Overloaded method
		/// </summary>
		public CommentsCollector(string commentsXML)
		{
			SerialNumber = string.Empty;
			CommentsXML = commentsXML;
		}

		#region Properties

		/// <summary>
		/// Gets / sets the value representing the <see cref="CommentsXML">xml contents</see> of the collection.
		/// </summary>
		public string CommentsXML { get; set; }

		/// <summary>
		/// Gets / sets the value representing the xml form serial number.
		/// </summary>
		public string SerialNumber { get; set; }

		#endregion

		#region Public Methods

		/// <summary>
		/// The document must contain a Comments element with an EventName attribute and a Comment
		/// child holding UserName, DisplayName, DateTime, Body, Action and SerialNumber elements;
		/// if any of them is absent a lookup returns null and a NullReferenceException follows.
		/// </summary>
		public void Add(string eventName, string userName, string displayName, string dateTime, string body, string action)
		{
			if (string.IsNullOrEmpty(CommentsXML))
				throw new Exception("Comments XML has not been set.");

			// CommentsXML is reparsed on every call, so the string, not _xDocument, is the state
			// each Add starts from.
			_xDocument = XmlHelper.CreateXmlDocument(CommentsXML);

			XmlNode xNode = _xDocument.SelectSingleNode("//Comments");
			// The first Comments element acts as a template: an empty EventName means nothing has
			// been recorded yet, so it is filled in place instead of copied.
			if (xNode.Attributes["EventName"].InnerText.Equals(string.Empty))
			{
				UpdateCommentsNode(eventName, userName, displayName, dateTime, body, action, xNode);
			}
			else
			{
				XmlNode cNode = FindCommentsNode(eventName);
				if (cNode == null)
				{
					// A new event gets a deep copy of the template group, which keeps all of that
					// group's Comment children; only its first Comment is rewritten.
					_xDocument.DocumentElement.AppendChild(CreateNewCommentsNode(eventName, userName, displayName, dateTime, body, action, xNode));
				}
				else
				{
					XmlNode firstCommentNode = cNode.FirstChild;

					// A call that repeats the group's first comment on user, date, body and action
					// returns without rewriting CommentsXML; later comments in the group are not
					// compared.
					if (firstCommentNode.SelectSingleNode("UserName").InnerText == userName &&
						firstCommentNode.SelectSingleNode("DateTime").InnerText == dateTime &&
						firstCommentNode.SelectSingleNode("Body").InnerText == body &&
						firstCommentNode.SelectSingleNode("Action").InnerText == action)
						return;

					// The new Comment is a copy of the group's first one with its fields replaced,
					// placed after the existing ones.
					cNode.AppendChild(CreateNewCommentNode(userName, displayName, dateTime, body, action, cNode));
				}
			}

			CommentsXML = _xDocument.OuterXml;
		}

		/// <summary>
		/// Takes a ready-made Comment element, such as the string BuildCommentBlock returns,
		/// instead of separate fields.
		/// </summary>
		public void Add(string eventName, string commentXML)
		{
			if (string.IsNullOrEmpty(CommentsXML))
				throw new Exception("Comments XML has not been set.");

			_xDocument = XmlHelper.CreateXmlDocument(CommentsXML);

			XmlNode xNode = _xDocument.SelectSingleNode("//Comments");
			if (xNode.Attributes["EventName"].InnerText.Equals(string.Empty))
			{
				xNode.Attributes["EventName"].InnerText = eventName;
				// Replaces the template's children with the given block, so the group then holds
				// only that comment.
				xNode.InnerXml = commentXML;
			}
			else
			{
				XmlNode cNode = FindCommentsNode(eventName);
				if (cNode == null)
				{
					// Copies the template group and swaps its whole content for commentXML.
					_xDocument.DocumentElement.AppendChild(CreateNewCommentsNode(eventName, commentXML, xNode));
				}
				else
				{
					//check to block duplicate entries
					XmlDocument tmpDoc = XmlHelper.CreateXmlDocument(commentXML);
					// The incoming block is parsed separately so its fields can be compared with
					// the group's first comment.
					var tmpNode = tmpDoc.DocumentElement;
					XmlNode firstCommentNode = cNode.FirstChild;

					if (firstCommentNode.SelectSingleNode("UserName").InnerText == tmpNode.SelectSingleNode("UserName").InnerText &&
						firstCommentNode.SelectSingleNode("DateTime").InnerText == tmpNode.SelectSingleNode("DateTime").InnerText &&
						firstCommentNode.SelectSingleNode("Body").InnerText == tmpNode.SelectSingleNode("Body").InnerText &&
						firstCommentNode.SelectSingleNode("Action").InnerText == tmpNode.SelectSingleNode("Action").InnerText)
					{

						//check for serial number node, so old comments do not fail
						if (firstCommentNode.SelectSingleNode("SerialNumber") == null)
							return;

						// A match on the four fields counts as a duplicate when the first comment
						// has no SerialNumber element; otherwise the serial numbers must also
						// match, and the incoming block must then contain a SerialNumber element.
						if (firstCommentNode.SelectSingleNode("SerialNumber").InnerText == tmpNode.SelectSingleNode("SerialNumber").InnerText)
							return;

					}

					// The cloned Comment gets commentXML as its inner XML, so it wraps the block;
					// its FirstChild is the block's own Comment element, and appending that moves
					// it out of the wrapper into the group.
					XmlNode cn = CreateNewCommentNode(commentXML, cNode);
					var z = cn.FirstChild;
					cNode.AppendChild(z);
				}
			}

			CommentsXML = _xDocument.OuterXml;
		}


		public void Delete(string eventName, string userName, string dateTime)
		{
			
		}

		public void Delete(string[] fields)
		{

		}

		public void Save(string filePath)
		{
			// Writes the document parsed by the last Add; before any Add it is the empty document
			// from the field initializer.
			_xDocument.Save(filePath);
		}

		#endregion

		#region private methods

		private XmlNode FindCommentsNode(string eventName)
		{
			// The path is relative to the document, so only Comments elements directly under a
			// FormComments root are searched; a null eventName matches an empty attribute.
			XmlNodeList commentsNodes = _xDocument.SelectNodes("FormComments/Comments");
			foreach (XmlNode commentsNode in commentsNodes)
			{
				XmlAttribute eventAttribute = commentsNode.Attributes["EventName"];
				if (eventAttribute != null && eventAttribute.Value == (eventName ?? string.Empty))
					return commentsNode;
			}
			return null;
		}

		//State Comments
		private XmlNode CreateNewCommentsNode(string eventName, string userName, string displayName, string dateTime, string body, string action, XmlNode parentCommentsNode)
		{
			XmlNode cNode = parentCommentsNode.CloneNode(true);
			UpdateCommentsNode(eventName, userName, displayName, dateTime, body, action, cNode);
			return cNode;
		}

		//Event Comments
		private XmlNode CreateNewCommentsNode(string eventName, string commentXML, XmlNode parentCommentsNode)
		{
			XmlNode cNode = parentCommentsNode.CloneNode(true);
			cNode.Attributes["EventName"].InnerText = eventName;
			UpdateCommentNode(commentXML, cNode);
			return cNode;
		}

		//State Comments
		private XmlNode CreateNewCommentNode(string userName, string displayName, string dateTime, string body, string action, XmlNode commentsNode)
		{
			// Only the first Comment serves as the model, so its element layout decides which
			// fields can be set.
			XmlNode commentNode = commentsNode.FirstChild.CloneNode(true);
			UpdateCommentNode(userName, displayName, dateTime, body, action, commentNode);
			return commentNode;
		}

		//Event Comments
		private XmlNode CreateNewCommentNode(string commentXML, XmlNode commentsNode)
		{
			XmlNode commentNode = commentsNode.FirstChild.CloneNode(true);
			UpdateCommentNode(commentXML, commentNode);
			return commentNode;
		}

		private void UpdateCommentsNode(string eventName, string userName, string displayName, string dateTime, string body, string action, XmlNode commentsNode)
		{
			// "Comment" selects the first Comment child only.
			XmlNode commentNode = commentsNode.SelectSingleNode("Comment");
			commentsNode.Attributes["EventName"].InnerText = eventName;
			commentNode.SelectSingleNode("UserName").InnerText = userName;
			commentNode.SelectSingleNode("DisplayName").InnerText = displayName;
			commentNode.SelectSingleNode("DateTime").InnerText = dateTime;
			commentNode.SelectSingleNode("Body").InnerText = body;
			commentNode.SelectSingleNode("Action").InnerText = action;
			commentNode.SelectSingleNode("SerialNumber").InnerText = SerialNumber;
		}

		private void UpdateCommentNode(string userName, string displayName, string dateTime, string body, string action, XmlNode commentNode)
		{
			commentNode.SelectSingleNode("UserName").InnerText = userName;
			commentNode.SelectSingleNode("DisplayName").InnerText = displayName;
			commentNode.SelectSingleNode("DateTime").InnerText = dateTime;
			commentNode.SelectSingleNode("Body").InnerText = body;
			commentNode.SelectSingleNode("Action").InnerText = action;
			commentNode.SelectSingleNode("SerialNumber").InnerText = SerialNumber;
		}

		private void UpdateCommentNode(string commentXML, XmlNode commentNode)
		{
			// Replaces all children of the node with the parsed fragment; malformed XML throws
			// here.
			commentNode.InnerXml = commentXML;
		}

		#endregion

		#region Comments Method

		//Builds a comment node based on the current comment
		public string BuildCommentBlock(string user, string action, string comments)
		{
			// Marks the author as a Windows user.
			return BuildCommentBlock(user, action, comments, true);
		}

		public string BuildCommentBlock(string user, string action, string comments, bool isWindowsUser)
		{
			StringWriter xmlStream = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(xmlStream);
			writer.WriteStartElement("Comment");
			writer.WriteStartElement("IsWindowsUser");
			// Each value is written as CDATA, so markup characters in the text are kept as text.
			writer.WriteCData(isWindowsUser.ToString());
			writer.WriteEndElement();
			writer.WriteStartElement("UserName");
			writer.WriteCData(user);
			writer.WriteEndElement();
			writer.WriteStartElement("DisplayName");
			// DisplayName repeats the user value.
			writer.WriteCData(user);
			writer.WriteEndElement();
			writer.WriteStartElement("DateTime");
			// Local time formatted with the current culture's short date and short time patterns,
			// so the text depends on the machine's culture settings.
			writer.WriteCData(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
			writer.WriteEndElement();
			writer.WriteStartElement("Body");
			writer.WriteCData(comments);
			writer.WriteEndElement();
			writer.WriteStartElement("Action");
			writer.WriteCData(action);
			writer.WriteEndElement();
			writer.WriteStartElement("SerialNumber");
			writer.WriteCData(SerialNumber);
			writer.WriteEndElement();
			writer.WriteEndElement();

			// The string is a single Comment element without an XML declaration.
			return xmlStream.ToString();
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			// Only drops the document reference; CommentsXML keeps its value.
			_xDocument = null;
		}

		#endregion

		/// <summary>
		/// Holds the most recent parse of CommentsXML; each Add replaces it.
		/// </summary>
		private XmlDocument _xDocument = new XmlDocument();
	}
}
