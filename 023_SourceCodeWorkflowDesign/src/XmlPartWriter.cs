/*
 * Builds XML as a list of K2FieldParts rather than a string, so field parts can sit inside literal
 * markup. Tags, attribute text, plain strings and ValueTypeParts whose XmlEncode is false are
 * appended to a shared text buffer. Any other part first flushes the buffer as a ValueTypePart and
 * is then added on its own. A small state machine tracks whether a start tag is still open and
 * needs its closing ">". A stack supplies the names for end tags, so start and end calls must be
 * balanced.
 */
using System;
using System.Collections.Generic;
using System.Text;

using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{
	public sealed class XmlPartWriter : IDisposable
	{
		#region Enums
		private enum State
		{
			Start,
			StartElement,
			EndElement,
			Content,
			Closed,
		}
		#endregion
		
		#region Privates

		Stack<string> _elementStack;
		List<K2FieldPart> _parts;
		State _state;
		bool _isDisposed;

		/// <summary>
		/// Starts as an empty builder, so HasBuffer is true before anything is written, and a part
		/// added first is preceded by a ValueTypePart of empty text.
		/// </summary>
		StringBuilder _valueTypeBuffer = new StringBuilder();

		#endregion

		#region Constructor

		public XmlPartWriter()
		{
			_elementStack = new Stack<string>();
			_parts = new List<K2FieldPart>();
			_state = State.Start;
		}
		#endregion

		#region Methods

		#region Add parts

		/// <summary>
		/// Start tag "a", then WriteValue(p) with p not a ValueTypePart with XmlEncode false, then
		/// an end tag: Parts returns three parts, "&lt;a&gt;", p and "&lt;/a&gt;".
		/// </summary>
		private void AddPart(K2FieldPart part)
		{
			if (part is ValueTypePart && ((ValueTypePart)part).XmlEncode == false)
			{
				AddToBuffer(part.Text);
				return;
			}
			else if (HasBuffer)
			{
				//put previous value and clear the buffer
				FlushBuffer();
			}

			//Add the part
			_parts.Add(part);
		}

		private void AddToBuffer(object value)
		{
			if (_valueTypeBuffer == null)
				_valueTypeBuffer = new StringBuilder();

			_valueTypeBuffer.Append(value);
		}

		private void AddToBufferFormat(string format, params object[] values)
		{
			if (_valueTypeBuffer == null)
				_valueTypeBuffer = new StringBuilder();

			_valueTypeBuffer.AppendFormat(format, values);
		}

		private void FlushBuffer()
		{
			if (_valueTypeBuffer != null)
			{
				_parts.Add(new ValueTypePart(_valueTypeBuffer.ToString()));
				// Setting the buffer to null rather than clearing it lets HasBuffer report whether
				// text is pending, and the next append starts a new builder.
				_valueTypeBuffer = null;
			}
		}

		private bool HasBuffer
		{
			get
			{
				return _valueTypeBuffer != null;
			}
		}
		#endregion
		#region Write

		public void WriteStartElement(string localName)
		{
			if (_state == State.StartElement)
				AddToBuffer(">");

			_elementStack.Push(localName);
			AddToBufferFormat("<{0}", localName);
			_state = State.StartElement;
		}

		public void WriteEndElement()
		{
			// Pops before writing, so an end call with no open element throws from the empty
			// stack. An element with no content is written as an empty pair such as "<a></a>".
			string localName = _elementStack.Pop();
			
			if (_state == State.StartElement)
				AddToBuffer(">");
			
			AddToBufferFormat("</{0}>", localName);
			_state = State.EndElement;
			if (_elementStack.Count == 0)
				_state = State.Closed;
		}

		public void WriteElementValue(string localName, K2FieldPart value)
		{
			WriteStartElement(localName);
			WriteValue(value);
			WriteEndElement();
		}

		public void WriteElementValue(string localName, string value)
		{
			WriteStartElement(localName);
			WriteValue(value);
			WriteEndElement();
		}

		public void WriteElementValue(string localName, string value, bool xmlEncode)
		{
			if (xmlEncode)
				WriteElementValue(localName, new ValueTypePart(value, xmlEncode));
			else
			{
				WriteStartElement(localName);
				WriteValue(value);
				WriteEndElement();
			}
		}

		public void WriteAttributeValue(string localName,  string value)
		{
			AddToBufferFormat(" {0}=\"{1}\"", localName, value);
		}

		/// <summary>
		/// Attribute calls append to the open start tag, so they belong between WriteStartElement
		/// and the first value or child.
		/// </summary>
		public void WriteAttributeValue(string localName, K2FieldPart value)
		{
			AddToBufferFormat(" {0}=\"", localName);
			AddPart(value);
			AddToBuffer("\"");
		}

		public void WriteValue(params K2FieldPart[] values)
		{
			if (_state == State.StartElement)
			{
				AddToBuffer(">");
				_state = State.Content;
			}
			foreach (K2FieldPart part in values)
				AddPart(part);
		}

		public void WriteValue(string value)
		{
			if (_state == State.StartElement)
			{
				AddToBuffer(">");
				_state = State.Content;
			}
			AddToBuffer(value);
		}
		#endregion

		#region Properties
		
		/// <summary>
		/// This will return the written parts
		/// </summary>
		public K2FieldPart[] Parts
		{
			get
			{
				// Flushes pending text first so trailing markup is included.
				if (HasBuffer)
					FlushBuffer();
				return _parts.ToArray();
			}
		}
		#endregion

		#endregion

		#region Destructor

		~XmlPartWriter()
		{
			Dispose(false);
			_isDisposed = true;
		}
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			if (_isDisposed)
				return;
			Dispose(true);
			GC.SuppressFinalize(this);
			_isDisposed = true;
		}

		private void Dispose(bool disposing)
		{
			// Disposes every collected part, including ones already handed out by Parts, because
			// that array holds the same objects.
			if (disposing)
			{
				if (_elementStack != null)
					_elementStack.Clear();
				if (_parts != null)
				{
					foreach (K2FieldPart part in _parts)
						part.Dispose();
					_parts.Clear();
				}
			}

			_elementStack = null;
			_parts = null;
			_valueTypeBuffer = null;
		}

		public bool IsDisposed
		{
			get
			{
				return _isDisposed;
			}
		}
		#endregion
	}
}
