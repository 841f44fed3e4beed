/*
 * Carries a list of definition problems inside a single exception. Each
 * SmartObjectDefinitionExceptionData record holds a description, object name, category and problem
 * type, and its setters are internal, so only this assembly fills them in. Records are gathered in
 * a typed CollectionBase list. That list is handed to SmartObjectDefinitionException, which
 * exposes it as DefinitionData, while its other overrides pass straight through to
 * System.Exception.
 */
using System;
using System.Collections;

namespace SourceCode.SmartObjects.Authoring
{
	public class SmartObjectDefinitionExceptionData
	{
		private SmartObjectDefinitionExceptionType _type;
		private string _description = string.Empty;
        private string _ojbectName = string.Empty;  
        private string _category = string.Empty;  
		internal SmartObjectDefinitionExceptionData()
		{
		}

		public string Description
		{
			get
			{
				return _description;
			}
			internal set
			{
				_description = value;
			}
		}
        public string ObjectName
        {
            get
            {
                return _ojbectName;
            }
            internal set
            {
                _ojbectName = value;
            }
        }
        public string Category
        {
            get
            {
                return _category;
            }
            internal set
            {
                _category = value;
            }
        }
        public SmartObjectDefinitionExceptionType Type
		{
			get
			{
				return _type;
			}
			internal set
			{
				_type = value;
			}
		}
	}

	public class SmartObjectDefinitionExceptionDataCollection : CollectionBase
	{
		public SmartObjectDefinitionExceptionDataCollection()
		{
		}


		/// <summary>
		/// Adds through InnerList, which in CollectionBase bypasses the OnValidate/OnInsert hooks,
		/// and returns the zero-based index the record was stored at.
		/// </summary>
		public int Add(SmartObjectDefinitionExceptionData data)
		{
			return this.InnerList.Add(data);
		}

		public SmartObjectDefinitionExceptionData this[int index]
		{
			get
			{
				// The cast assumes every stored item is a SmartObjectDefinitionExceptionData; an
				// index outside 0..Count-1 throws ArgumentOutOfRangeException.
				return (SmartObjectDefinitionExceptionData)this.List[index];
			}
			set
			{
				this.List[index] = value;
			}
		}
	}
	public class SmartObjectDefinitionException : Exception
	{
		private SmartObjectDefinitionExceptionDataCollection _exceptionData;

		/// <summary>
		/// The collection is kept by reference. Because base() is given no message, Message holds
		/// the default System.Exception text, so callers must read the actual problems from
		/// DefinitionData.
		/// </summary>
		public SmartObjectDefinitionException(SmartObjectDefinitionExceptionDataCollection exceptionData)
			: base()
		{
			_exceptionData = exceptionData;
		}

        public override string Message
        {
            get { return base.Message; }
        }

        public override string Source
        {
            get
            {
                return base.Source;
            }
            set
            {
                base.Source = value;
            }
        }

        public override string StackTrace
        {
            get { return base.StackTrace; }
        }

        public override IDictionary Data
        {
            get { return base.Data; }
        }

        public SmartObjectDefinitionExceptionDataCollection DefinitionData
		{
			get
			{
				return _exceptionData;
			}
		}
        public override Exception GetBaseException()
        {
            return base.GetBaseException();
        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

    }
}
